/*
 * Covers two parts of the sales screen. The saved-sale store is run inside EnCarpetaTemporal,
 * because SQLLite opens its file relative to the working directory. Producto rules are checked by
 * deserializing the row that Fila builds, with the packs given either as a JSON array or as a
 * string that holds that array.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SYNORIO;
using SYNORIO.Utilidades;
using Xunit;
using Producto = SYNORIO.Entidades.Clases.Producto;

namespace SYNORIO.Tests
{
    /// <summary>
    /// The sales screen's WPF-free pieces: the saved-sale store (SQLLite, table tbguardados) and the
    /// product rules the cart rests on (Entidades.Clases.Producto as vender/codigo.php answers it).
    /// </summary>
    public class VentasTests
    {
        /// <summary>
        /// SQLLite opens "Data Source=CryptInput.dll" relative to the working directory, so each
        /// store test works in a fresh temporary folder of its own.
        /// </summary>
        static void EnCarpetaTemporal(Action<string> prueba)
        {
            // The old directory is kept so the finally block can restore it even if prueba throws.
            // The working directory is shared by the whole process, so leaving it changed would
            // point later tests at a deleted folder.
            string anterior = Environment.CurrentDirectory;
            string carpeta = Path.Combine(Path.GetTempPath(), "synorio-ventas-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            try
            {
                Environment.CurrentDirectory = carpeta;
                prueba(carpeta);
            }
            finally
            {
                Environment.CurrentDirectory = anterior;
                // An IOException while deleting the folder is ignored, so a leftover folder does
                // not fail the test.
                try { Directory.Delete(carpeta, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void Guardados_GuardarDosVecesDejaUnaFilaConLoUltimoYSeLeeConDescuento()
        {
            EnCarpetaTemporal(carpeta =>
            {
                using (var bd = new SQLLite())
                {
                    // Both calls use idinventario 15, so the second replaces the first and leaves
                    // cantidad 4, idpresentacion 7 and descuento 2.5. Wait() makes both writes
                    // finish before ReadData runs.
                    bd.SaveOrUpdateAsync(15, 1, 3, 0).Wait();
                    bd.SaveOrUpdateAsync(15, 4, 7, 2.5).Wait();

                    var filas = bd.ReadData();
                    var fila = Assert.Single(filas);
                    Assert.Equal(15, fila.idinventario);
                    Assert.Equal(4, fila.cantidad);
                    Assert.Equal(7, fila.idpresentacion);
                    // The discount is passed as a double but read back as a decimal.
                    Assert.Equal(2.5m, fila.descuento);
                }
                // The store is the file in the working directory, and a new instance reads it back.
                Assert.True(File.Exists(Path.Combine(carpeta, "CryptInput.dll")));
                // A new instance, created after the first is disposed, reads the same file.
                using (var bd = new SQLLite())
                {
                    Assert.Equal(4, Assert.Single(bd.ReadData()).cantidad);
                }
            });
        }

        [Fact]
        public void Guardados_EliminarFilaQuitaSoloEsaYEliminarVaciaLaTabla()
        {
            EnCarpetaTemporal(carpeta =>
            {
                using (var bd = new SQLLite())
                {
                    bd.SaveOrUpdateAsync(15, 2, 3, 1).Wait();
                    bd.SaveOrUpdateAsync(16, 5, 8, 0).Wait();
                    bd.SaveOrUpdateAsync(17, 1, 9, 0.75).Wait();

                    // Removes only the row with idinventario 16 and leaves rows 15 and 17.
                    bd.EliminarFilaAsync(16).Wait();
                    var filas = bd.ReadData().OrderBy(f => f.idinventario).ToList();
                    Assert.Equal(new[] { 15, 17 }, filas.Select(f => f.idinventario));
                    Assert.Equal(0.75m, filas[1].descuento);

                    // Empties the whole table. The very next read must find no rows.
                    bd.eliminar();
                    Assert.Empty(bd.ReadData());
                }
            });
        }

        // Two packs of one product, as FilaProducto in vender/codigo.php gives them.
        const string Packs = "[{\"idpresentacion\":3,\"presentacion\":\"Unidad\",\"estado\":1,\"prede\":0,\"precio\":5.5,\"preciosel\":5.5,\"cantidad\":1,\"descuento\":0},"
                           + "{\"idpresentacion\":4,\"presentacion\":\"Caja\",\"estado\":1,\"prede\":1,\"precio\":60,\"preciosel\":60,\"cantidad\":12,\"descuento\":0}]";

        /// <summary>
        /// A fixed product row with idinventario 15, stock 30 and idpresentacion 4. The packs are
        /// inserted exactly as given, so the caller chooses array or string form.
        /// </summary>
        static string Fila(string presentaciones) =>
            "{\"correlativo\":\"P-001\",\"codigo\":\"7401000000017\",\"categoria\":\"Bebidas\",\"producto\":\"Agua\",\"marca\":\"Pura\","
            + "\"stock\":30,\"cantidad1\":25,\"cantidad2\":5,\"idinventario\":15,\"idproducto\":9,\"compra\":3.25,\"idpresentacion\":4,"
            + "\"descuento\":0,\"exento\":0,\"peso\":0.5,\"fecha_ven\":\"\",\"presentaciones\":" + presentaciones + "}";

        [Fact]
        public void Producto_DeCodigoPhp_PackPredeterminadoConArregloYConTexto()
        {
            // JsonConvert.ToString wraps the array in a quoted JSON string. Both passes must give
            // the same two packs.
            foreach (string presentaciones in new[] { Packs, JsonConvert.ToString(Packs) })
            {
                var p = JsonConvert.DeserializeObject<Producto>(Fila(presentaciones));

                Assert.Equal(2, p.Presentaciones.Count);
                // Prede is the pack marked prede 1: the Caja pack, with id 4, cantidad 12 and
                // precio 60.
                Assert.Equal(4, p.Prede.idpresentacion);
                Assert.Equal(12, p.Prede.cantidad);
                Assert.Equal(60, p.Prede.precio);
                Assert.Equal(15, p.idinventario);
                Assert.Equal(30, p.stock);
            }
        }

        [Fact]
        public void Producto_Prede_SinPackPredeterminadoDaUnoVacioYAsignarloMueveLaMarca()
        {
            // When no pack is marked, Prede gives an empty pack with id and price 0 instead of
            // null.
            var sinPrede = JsonConvert.DeserializeObject<Producto>(Fila(Packs.Replace("\"prede\":1", "\"prede\":0")));
            Assert.Equal(0, sinPrede.Prede.idpresentacion);
            Assert.Equal(0, sinPrede.Prede.precio);

            var p = JsonConvert.DeserializeObject<Producto>(Fila(Packs));
            // Assigning Prede moves the mark: Unidad becomes 1 and Caja becomes 0.
            p.Prede = p.Presentaciones[0];
            Assert.Equal(3, p.Prede.idpresentacion);
            Assert.Equal(new[] { 1, 0 }, p.Presentaciones.Select(x => x.prede));

            // The sale's own path (quote reload, resume): the pack named by idpresentacion becomes
            // the default, then the selected one, priced from it.
            p.idpresentacion = 4;
            // PredePedido is the pack that idpresentacion names, here 4 (Caja), so the mark moves
            // back to it.
            p.Prede = p.PredePedido;
            p.Prese = p.PredePedido;
            p.Prese.preciosel = p.Prede.precio;
            p.cantidad = 2;
            Assert.Equal(new[] { 0, 1 }, p.Presentaciones.Select(x => x.prede));
            // Subtotal is 2 × preciosel 60 = 120 when the discount is 0.
            Assert.Equal(120, p.Subtotal);
        }

        [Fact]
        public void Producto_Detalle_SigueMostrarCategoriaYMarca()
        {
            var p = JsonConvert.DeserializeObject<Producto>(Fila(Packs));
            // Var holds shared static settings, so the values are saved here and restored in
            // finally.
            int cat = Var.mostrarcategoria, mar = Var.mostrarmarca;
            try
            {
                Var.mostrarcategoria = 1; Var.mostrarmarca = 1;
                // Detalle joins the parts with spaces in the order category, product, brand, and
                // leaves out each flag that is 0.
                Assert.Equal("Bebidas Agua Pura", p.Detalle);
                Var.mostrarcategoria = 1; Var.mostrarmarca = 0;
                Assert.Equal("Bebidas Agua", p.Detalle);
                Var.mostrarcategoria = 0; Var.mostrarmarca = 1;
                Assert.Equal("Agua Pura", p.Detalle);
                Var.mostrarcategoria = 0; Var.mostrarmarca = 0;
                Assert.Equal("Agua", p.Detalle);
            }
            finally
            {
                Var.mostrarcategoria = cat; Var.mostrarmarca = mar;
            }
        }
    }
}
