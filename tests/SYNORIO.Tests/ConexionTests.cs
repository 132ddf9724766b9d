/*
 * Exercises Conexion helpers that work from Var state without a server. It covers permission and
 * module checks over lists placed in Var, spelling amounts in words, taking the included 12
 * percent tax out of an amount, and a printer list saved to and read from a file beside the
 * executable. The permission and module tests overwrite Var lists. The printer test writes,
 * rereads and finally empties that file, so its steps depend on the order written.
 */
using System.Collections.Generic;
using SYNORIO;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using Xunit;

// Var holds process-wide state that several tests set, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYNORIO.Tests
{
    public class ConexionTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own Conexion.
        /// </summary>
        Conexion bases = new Conexion();

        [Fact]
        public void Permiso_LeeLaListaDeSuTipoYSoloConcedeEstado1()
        {
            Var.permisosmodulos = new List<Permiso> { new Permiso { Idpermiso = 5, Modulo = 1, Estado = 1 }, new Permiso { Idpermiso = 6, Modulo = 1, Estado = 0 } };
            Var.permisosventas = new List<Permiso> { new Permiso { Idpermiso = 7, Modulo = 2, Estado = 1 } };
            Var.permisosinformes = new List<Permiso> { new Permiso { Idpermiso = 8, Modulo = 4, Estado = 1 } };
            Var.permisosinventario = new List<Permiso> { new Permiso { Idpermiso = 9, Modulo = 3, Estado = 1 } };

            // The first argument picks the list: 1 modules, 2 sales, 3 reports, 4 inventory. The
            // id must be found in that list with Estado 1, so id 6 (Estado 0) and id 7 asked of
            // list 1 are refused, and list 9 matches none.
            Assert.True(bases.obtener_permiso(1, 5));
            Assert.False(bases.obtener_permiso(1, 6));
            Assert.False(bases.obtener_permiso(1, 7));
            Assert.True(bases.obtener_permiso(2, 7));
            Assert.True(bases.obtener_permiso(3, 8));
            Assert.True(bases.obtener_permiso(4, 9));
            Assert.False(bases.obtener_permiso(4, 8));
            Assert.False(bases.obtener_permiso(9, 5));
        }

        [Fact]
        public void Modulo_SoloConcedeEstado1()
        {
            Var.modulos = new List<Modulos> { new Modulos { Idmodulo = 4, Estado = 1 }, new Modulos { Idmodulo = 7, Estado = 0 } };
            Assert.True(bases.obtener_modulo(4));
            Assert.False(bases.obtener_modulo(7));
            Assert.False(bases.obtener_modulo(13));
            // A null module list refuses the id rather than throwing; the empty list set
            // afterwards leaves Var non-null for later tests.
            Var.modulos = null;
            Assert.False(bases.obtener_modulo(4));
            Var.modulos = new List<Modulos>();
        }

        [Fact]
        public void Numeros_EscribeElMontoEnLetras()
        {
            // Only the whole part is spelled out, so 0.75 reads CERO; thousands take the UN MIL
            // form.
            Assert.Equal("CERO", bases.numeros(0.75));
            Assert.Equal("DIECISEIS", bases.numeros(16));
            Assert.Equal("VEINTIUNO", bases.numeros(21));
            Assert.Equal("CUARENTA Y CINCO", bases.numeros(45));
            Assert.Equal("CIENTO UNO", bases.numeros(101));
            Assert.Equal("QUINIENTOS", bases.numeros(500));
            Assert.Equal("SETECIENTOS OCHENTA Y NUEVE", bases.numeros(789));
            Assert.Equal("UN MIL DOSCIENTOS", bases.numeros(1200));
            Assert.Equal("TREINTA Y DOS MIL", bases.numeros(32000));
            Assert.Equal("UN MILLON", bases.numeros(1000000));
        }

        [Fact]
        public void Iva_ExtraeEl12PorCientoIncluido()
        {
            Assert.Equal(12.00M, bases.Iva(112.00M));
            // The tax is 12/112 of the amount, rounded to cents: 10 × 12 / 112 = 1.0714, so 1.07;
            // 112 gives exactly 12; the double version turns 1.00 into 0.107, so 0.11.
            Assert.Equal(1.07M, bases.Iva(10.00M));
            Assert.Equal(12.00, bases.ObtenerIvaIncluidoSeguro(112.00));
            Assert.Equal(0.11, bases.ObtenerIvaIncluidoSeguro(1.00));
        }

        [Fact]
        public void Impresoras_LeeLoQueSeGuardoYSinArchivoDaListaVacia()
        {
            // A new install reads the file shipped beside the exe (under the name the code builds):
            // the sales printer, not thermal, and the reports printer.
            string dir = System.AppDomain.CurrentDomain.BaseDirectory;
            System.IO.File.Copy(System.IO.Path.Combine(dir, "System.Runtime.CompilerProcess.Safe.dll"), dir + @"\System.Runtime.CompilerProcess.Safe.dll", true);
            var nueva = bases.impresoras();
            Assert.Equal(2, nueva.Count);
            Assert.Equal(new[] { "Microsoft Print to PDF", "0" }, nueva[0]);
            Assert.Equal(new[] { "Microsoft Print to PDF", "100" }, nueva[1]);

            // Each entry is a printer name and a flag; the saved entries are read back unchanged
            // and in the same order.
            bases.actualizarimpresoras(new List<List<string>> { new List<string> { "PDF", "1" }, new List<string> { "Caja 2", "0" } });
            var leidas = bases.impresoras();
            Assert.Equal(2, leidas.Count);
            Assert.Equal(new[] { "PDF", "1" }, leidas[0]);
            Assert.Equal(new[] { "Caja 2", "0" }, leidas[1]);

            // An empty list deletes the file and writes nothing back.
            bases.actualizarimpresoras(new List<List<string>>());
            Assert.Empty(bases.impresoras());
        }
    }
}
