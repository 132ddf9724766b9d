/*
 * Checks two display properties of purchase lines and the role name of a user. Each test that
 * changes the shared Var settings or the thread culture saves them first and restores them in a
 * finally block, so later tests start from the values they had.
 */
using System.Globalization;
using System.Threading;
using SYNORIO;
using SYNORIO.Entidades.Clases;
using Xunit;

namespace SYNORIO.Tests
{
    public class ComprasUsuariosTests
    {
        [Fact]
        public void ProductoCompra_Compra_MonedaPegadaYDosDecimalesSinMiles()
        {
            CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
            string moneda = Var.moneda;
            try
            {
                // Invariant culture makes the decimal separator a point, so the expected text does
                // not depend on the machine's regional settings.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Var.moneda = "Q";
                // 1234.5 with symbol Q reads Q1234.50: the symbol is attached, there are two
                // decimals and there is no thousands separator.
                Assert.Equal("Q1234.50", new ProductoCompra { compra = 1234.5 }.Compra);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
                Var.moneda = moneda;
            }
        }

        [Theory]
        [InlineData(1, 1, "Bebidas Agua Pura Salvavidas")]
        [InlineData(1, 0, "Bebidas Agua Pura")]
        [InlineData(0, 1, "Agua Pura Salvavidas")]
        [InlineData(0, 0, "Agua Pura")]
        public void ProductoCompra_Detalle_SumaCategoriaYMarcaSegunLoQueSeMuestra(int mostrarcategoria, int mostrarmarca, string esperado)
        {
            int categoria = Var.mostrarcategoria, marca = Var.mostrarmarca;
            try
            {
                Var.mostrarcategoria = mostrarcategoria;
                Var.mostrarmarca = mostrarmarca;
                // With both flags at 1 the text is category, product and brand joined by spaces;
                // each flag at 0 drops its own part.
                ProductoCompra p = new ProductoCompra { categoria = "Bebidas", producto = "Agua Pura", marca = "Salvavidas" };
                Assert.Equal(esperado, p.Detalle);
            }
            finally
            {
                Var.mostrarcategoria = categoria;
                Var.mostrarmarca = marca;
            }
        }

        [Theory]
        [InlineData(1, "Administrador")]
        [InlineData(2, "Cajero")]
        [InlineData(3, "Bodeguero")]
        [InlineData(4, "Vendedor")]
        [InlineData(5, "Repartidor")]
        [InlineData(0, "")]
        [InlineData(6, "")]
        public void Usuario_Nivel_NombraElRolDelNivel(int nivel, string esperado)
        {
            // Levels 1 to 5 each name a role; 0 and 6, outside that range, give an empty string.
            Assert.Equal(esperado, new Usuario { nivel = nivel }.Nivel);
        }
    }
}
