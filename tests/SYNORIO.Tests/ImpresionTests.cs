using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SYNORIO.Entidades.Clases;
using SYNORIO.Formatos;
using SYNORIO.PDF;
using Xunit;

namespace SYNORIO.Tests
{
    // The print formats go to the CUPS queue "PDF" (cups-pdf), which writes $HOME/PDF/*.pdf;
    // each test reads the text back with pdftotext. Under Mono, libgdiplus puts text at 96/72 of
    // its place on an A4 page (lines land right), so only text above ~840 and left of ~590 page
    // units is on the paper, and text drawn into a rectangle with a height is clipped away: the
    // asserts look at that part of each page.
    public class ImpresionTests
    {
        const string cola = "PDF";

        public ImpresionTests()
        {
            Var.moneda = "Q";
            Var.nombreemisor = "Emisora de Prueba S.A.";
            Var.nombre = "Tienda Central";
            Var.nitemisor = "7654321";
            Var.direccion = "4a Calle 1-23 Zona 1";
            Var.municipio = "Guatemala";
            Var.departamento = "Guatemala";
            Var.telefonos = "5555-0000";
            Var.mensaje1 = "Sujeto a pagos trimestrales ISR";
            Var.nombreusuario = "ana";
            Var.logo = "";
            Var.logocolor = "";
            Var.corpo = 1;
            Var.sinqr = 0;
            Var.impiva = 1;
            // the formats read the QR from BaseDirectory + "\\qr.png" (a file of that name here)
            using (Bitmap qr = new Bitmap(120, 120))
            {
                qr.Save(AppDomain.CurrentDomain.BaseDirectory + "\\qr.png", ImageFormat.Png);
            }
        }

        // Runs the print and returns the text of the PDF that cups-pdf writes after it and that holds marca.
        static string Imprimir(Action imprimir, string marca)
        {
            string carpeta = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            DateTime inicio = DateTime.UtcNow.AddSeconds(-1);
            imprimir();
            Stopwatch reloj = Stopwatch.StartNew();
            while (reloj.Elapsed.TotalSeconds < 90)
            {
                Thread.Sleep(500);
                if (!Directory.Exists(carpeta)) continue;
                foreach (FileInfo f in new DirectoryInfo(carpeta).GetFiles("*.pdf").Where(f => f.LastWriteTimeUtc >= inicio).OrderByDescending(f => f.LastWriteTimeUtc))
                {
                    string texto = PdfTexto(f.FullName);
                    if (texto.Contains(marca)) return texto;
                }
            }
            throw new TimeoutException("no PDF holding " + marca + " in " + carpeta);
        }

        // Runs the print on a thread of its own, so a job that never ends fails the test instead of
        // holding up the run.
        static void ConLimite(Action imprimir)
        {
            Exception error = null;
            Thread hilo = new Thread(() => { try { imprimir(); } catch (Exception ex) { error = ex; } }) { IsBackground = true };
            hilo.Start();
            Assert.True(hilo.Join(TimeSpan.FromSeconds(120)), "the print job does not end");
            if (error != null) throw error;
        }

        static string PdfTexto(string archivo)
        {
            ProcessStartInfo info = new ProcessStartInfo("pdftotext", "-layout \"" + archivo + "\" -") { RedirectStandardOutput = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8 };
            using (Process p = Process.Start(info))
            {
                string salida = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return salida;
            }
        }

        static Documento Documento(int tipo, string cliente, params Item[] items)
        {
            return new Documento
            {
                tipo = tipo,
                numero = "45",
                cliente = new Cliente { cliente = cliente, nit = "9876543-2", direccion = "Avenida Reforma 10-00", tienda = "", telefono = "2222-3333", referencia = "" },
                certificacion = new Certificacion { guid = "A1B2C3D4-1111-2222-3333-444455556666", serie = "A1B2C3D4", numero = "286331153", certificacion = "2026-01-15T10:00:00", emision = "15/01/2026" },
                items = items.ToList()
            };
        }

        [Fact]
        public void CartaNuevo_FacturaCertificadaConVariosItems()
        {
            Documento doc = Documento(1, "Cliente Carta Nuevo",
                new Item { tipo = "B", cantidad = 2, descripcion = "Cemento gris 42.5 kg", unitario = 85.50, descuento = 0, total = 171.00, impuesto = 18.32 },
                new Item { tipo = "B", cantidad = 10, descripcion = "Varilla de hierro 3/8", unitario = 32.25, descuento = 5, total = 317.50, impuesto = 34.02 },
                new Item { tipo = "S", cantidad = 1, descripcion = "Flete a domicilio", unitario = 150, descuento = 0, total = 150, impuesto = 16.07 });
            // the format's own logo, while the store's (Var.logo) is unset
            string logo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logoformato.png");
            using (Bitmap b = new Bitmap(40, 20))
            {
                b.Save(logo, ImageFormat.Png);
            }
            Formato formato = new Formato { fuente = 10, numero = 1, descuento = 1, impuesto = 1, logo = logo };

            string texto = Imprimir(() => new Carta_Nuevo().generar(cola, doc, formato), "Cliente Carta Nuevo");

            Assert.Contains("Factura", texto);
            Assert.Contains("Documento Tributario Electrónico", texto);
            Assert.Contains("9876543-2", texto);
            Assert.Contains("Avenida Reforma 10-00", texto);
            Assert.Matches(@"1\s+2\s+Cemento gris 42.5 kg\s+Q 85.50\s+Q 0.00", texto);
            Assert.Matches(@"2\s+10\s+Varilla de hierro 3/8\s+Q 32.25\s+Q 5.00", texto);
            Assert.Matches(@"3\s+1\s+Flete a domicilio\s+Q 150.00", texto);
        }

        [Fact]
        public void Max_Pedido()
        {
            Documento doc = Documento(3, "Cliente Pedido Max",
                new Item { cantidad = 3, peso = 1.5, descripcion = "Pintura blanca galon", unitario = 120, descuento = 10, total = 350 },
                new Item { cantidad = 1, peso = 0.25, descripcion = "Brocha 4 pulgadas", unitario = 25, descuento = 0, total = 25 });
            doc.cliente.tienda = "Sucursal Norte";

            string texto = Imprimir(() => new Max().generar(cola, doc, "\\qr45.png"), "Cliente Pedido Max");

            Assert.Contains("Comprobante", texto);
            Assert.Matches(@"Tienda: Sucursal Norte\s+Telefono: 2222-3333", texto);
            Assert.Matches(@"3\s+Pintura blanca galon\s+1.50\s+Q 120.00", texto);
            Assert.Matches(@"1\s+Brocha 4 pulgadas\s+0.25\s+Q 25.00", texto);
        }

        [Fact]
        public void Max_FilaMasAltaQueLaPaginaYSubtotalesPorPagina()
        {
            // a first row too tall for any page, then enough rows of Q 1.00 for three pages
            List<Item> items = new List<Item> { new Item { cantidad = 1, descripcion = string.Join(" ", Enumerable.Repeat("Descripcion larga del producto", 100)), unitario = 1, total = 1 } };
            for (int i = 1; i <= 80; i++)
            {
                items.Add(new Item { cantidad = 1, descripcion = "Articulo " + i, unitario = 1, total = 1 });
            }
            Documento doc = Documento(3, "Cliente Max Paginas", items.ToArray());
            Max max = new Max();

            string texto = Imprimir(() => ConLimite(() => max.generar(cola, doc, "\\qr45.png")), "Cliente Max Paginas");

            Assert.True(texto.Split('\f').Count(p => p.Contains("Cliente Max Paginas")) >= 3);
            // the subtotal is reset after each page's Subtotales row, so at the end it holds the last page alone
            double total = (double)typeof(Max).GetField("total", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(max);
            double subtotal = (double)typeof(Max).GetField("subtotal", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(max);
            Assert.Equal(81, total);
            Assert.InRange(subtotal, 1, 60);
        }

        [Fact]
        public void GenerarCarta_Cotizacion()
        {
            GenerarCarta carta = new GenerarCarta
            {
                impresora = cola,
                datas = new List<string> { "Cliente Cotizacion", "Calzada Roosevelt 5-55", "1234567-8", "15", "1", "2026", 1234.5.ToString() },
                items = new List<List<string>>
                {
                    new List<string> { "4", "Tubo PVC 1/2 pulgada", "Q. 23.00", "92", "Q. 0.00" },
                    new List<string> { "2", "Llave de paso bronce", "Q. 571.25", "1142.5", "Q. 0.00" }
                }
            };

            string texto = Imprimir(() => carta.Generar("COTIZACION", false), "Cliente Cotizacion");

            Assert.Contains("COTIZACION", texto);
            Assert.Contains("NIT: 1234567-8", texto);
            Assert.Contains("Fecha: 15/1/2026", texto);
            Assert.Matches(@"4\s+Tubo PVC 1/2 pulgada\s+Q. 23.00", texto);
            Assert.Matches(@"2\s+Llave de paso bronce\s+Q. 571.25", texto);
            Assert.Contains("Total: Q " + 1234.5.ToString("N2"), texto);
            Assert.DoesNotContain("Documento Tributario", texto);
        }

        [Fact]
        public void Reportes_TablaDeVariasPaginas()
        {
            Reportes reporte = new Reportes { impresora = cola };
            reporte.detalles = new List<string> { "Reporte Ventas Varias Paginas", "Del 01/01/2026 al 31/01/2026" };
            reporte.columnas = new List<Columna> { new Columna { Nombre = "Documento", Ancho = 1 }, new Columna { Nombre = "Cliente", Ancho = 2 }, new Columna { Nombre = "Total", Ancho = 1 } };
            reporte.elementos.Columns.Add("a");
            reporte.elementos.Columns.Add("b");
            reporte.elementos.Columns.Add("c");
            for (int i = 1; i <= 70; i++)
            {
                reporte.elementos.Rows.Add("Fila" + i, "Cliente numero " + i, (i * 10) + ".00");
            }

            // landscape, as Exportacion prints it; under Mono the cells themselves are clipped and the
            // right-aligned page number shows on the first page only
            string texto = Imprimir(() => reporte.Generar(true), "Reporte Ventas Varias Paginas");

            string[] paginas = texto.Split('\f').Where(p => p.Trim().Length > 0).ToArray();
            Assert.True(paginas.Length >= 2, texto);
            Assert.Contains("Pagina 1", paginas[0]);
            Assert.All(paginas, p => Assert.Contains("Reporte Ventas Varias Paginas", p));
            Assert.All(paginas, p => Assert.Contains("Del 01/01/2026 al 31/01/2026", p));
        }

        [Fact]
        public void Reportes_FilaMasAltaQueLaPaginaNoDetieneLaImpresion()
        {
            Reportes reporte = new Reportes { impresora = cola };
            reporte.detalles = new List<string> { "Reporte Fila Alta" };
            reporte.columnas = new List<Columna> { new Columna { Nombre = "Documento", Ancho = 1 }, new Columna { Nombre = "Observaciones", Ancho = 1 } };
            reporte.elementos.Columns.Add("a");
            reporte.elementos.Columns.Add("b");
            reporte.elementos.Rows.Add("Fila1", string.Join(" ", Enumerable.Repeat("observacion larga", 400)));
            reporte.elementos.Rows.Add("Fila2", "corta");

            string texto = Imprimir(() => ConLimite(() => reporte.Generar(false)), "Reporte Fila Alta");

            Assert.True(texto.Split('\f').Count(p => p.Contains("Reporte Fila Alta")) >= 2);
        }

        [Fact]
        public void GenerarTermica_Envio()
        {
            GenerarTermica termica = new GenerarTermica { impresora = cola };
            List<string> tiendas = new List<string> { "Bodega Central", "Calle 1", "Guatemala", "Guatemala", "2222-0000" };
            List<string> tiendae = new List<string> { "Sucursal Envio Sur", "Calle 9" };
            List<List<string>> productos = new List<List<string>> { new List<string> { "5", "Cable THHN 12" }, new List<string> { "12", "Tomacorriente doble" } };

            string texto = Imprimir(() => termica.envio(tiendas, tiendae, "15-01-2026", "8.5 lb", productos, "77"), "Sucursal Envio Sur");

            Assert.Contains("Envio No. 77", texto);
            Assert.Contains("Bodega Central", texto);
            Assert.Matches(@"5\s+Cable THHN 12", texto);
            Assert.Matches(@"12\s+Tomacorriente doble", texto);
            Assert.Contains("Total de peso: 8.5 lb", texto);
            Assert.Contains("Generado por : ana", texto);
        }

        [Fact]
        public void EscPos_TicketCorto()
        {
            // the ticket as Termica/GenerarTermica build it: code page 16 first, then text and table
            string larga = "Descripcion muy larga de un producto que no cabe en una linea";
            List<byte> comandos = new List<byte> { 0x1B, 0x74, 0x10 };
            comandos.AddRange(EscPosPrinter.EncodeText("Crédito", true, true, false, 2));
            EscPosPrinter.AgregarTablaProductos(new List<List<string>>
            {
                new List<string> { "2", "Cafe molido", "Q. 45.00", "Q. 0.00", "Q. 90.00" },
                new List<string> { "1", larga, "Q. 1,250.00", "Q. 10.00", "Q. 1,240.00" }
            }, comandos);
            byte[] b = comandos.ToArray();

            // ESC t 16, centre, bold, double size, "Crédito" with é = 0xE9, LF, then back to normal left
            byte[] titulo = { 0x1B, 0x74, 0x10, 0x1B, 0x61, 1, 0x1B, 0x45, 1, 0x1D, 0x21, 0x11, 0x43, 0x72, 0xE9, 0x64, 0x69, 0x74, 0x6F, 0x0A, 0x1B, 0x45, 0, 0x1D, 0x21, 0, 0x1B, 0x61, 0 };
            Assert.Equal(titulo, b.Take(titulo.Length).ToArray());

            // table lines without the control sequences: at most 42 columns, amounts right-aligned
            string plano = Regex.Replace(Encoding.GetEncoding(1252).GetString(b, titulo.Length, b.Length - titulo.Length), "(\x1B[aE]|\x1D!).", "");
            string[] lineas = plano.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.All(lineas, l => Assert.True(l.Length <= 42, l));
            Assert.Contains("2    Cafe molido", lineas);
            Assert.Contains("      Q. 45.00       Q. 0.00      Q. 90.00", lineas);
            Assert.Contains("1    " + larga.Substring(0, 37), lineas);
            Assert.Contains("     " + larga.Substring(37), lineas);
            Assert.Contains("   Q. 1,250.00      Q. 10.00   Q. 1,240.00", lineas);
        }

        [Fact]
        public void Termica_TotalIvaSumaElImpuestoDeTodosLosItems()
        {
            Termica termica = new Termica();
            Documento doc = Documento(1, "Cliente Termica",
                new Item { cantidad = 1, descripcion = "Uno", unitario = 20, total = 20, impuesto = 2.14 },
                new Item { cantidad = 1, descripcion = "Dos", unitario = 5, total = 5, impuesto = 0.54 });
            // the RAW send needs Windows' winspool.drv; here it throws after the ticket is built
            try { termica.generar(doc, "Termica"); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { }

            double iva = (double)typeof(Termica).GetField("totalimpuesto", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(termica);
            Assert.Equal(2.68, iva, 2);
        }

        [Fact]
        public void Peldevo_SaltoDePaginaNoPierdeNiRepiteFilas()
        {
            // Peldevo draws the background image "Peldevo.dll" from the working directory
            string fondo = Path.Combine(Environment.CurrentDirectory, "Peldevo.dll");
            using (Bitmap b = new Bitmap(85, 110))
            {
                b.Save(fondo, ImageFormat.Png);
            }
            // short and long rows in turn, each with its own total, over several pages
            List<Item> items = new List<Item>();
            for (int i = 1; i <= 40; i++)
            {
                string descripcion = i % 2 == 0 ? "Largo" + i + " descripcion que ocupa varias lineas en la columna angosta de la tabla" : "Corto" + i;
                items.Add(new Item { tipo = "B", cantidad = 1, descripcion = descripcion, unitario = i, total = i, impuesto = 0 });
            }
            Documento doc = Documento(1, "Cliente Peldevo", items.ToArray());
            Peldevo peldevo = new Peldevo();
            try
            {
                string texto = Imprimir(() => peldevo.generar(cola, doc), "Cliente Peldevo");

                Assert.True(texto.Split('\f').Count(p => p.Contains("Cliente Peldevo")) >= 2);
                // the rows that page breaks fall on are below the part Mono puts on paper; the
                // invoice total is the sum of the rows drawn, so a lost or repeated row changes it
                double total = (double)typeof(Peldevo).GetField("total", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(peldevo);
                Assert.Equal(items.Sum(i => i.total), total);
            }
            finally
            {
                File.Delete(fondo);
            }
        }

        [Fact]
        public void Peldevo_FilaMasAltaQueLaPaginaTerminaYLlevaLosTotalesAOtraPagina()
        {
            string fondo = Path.Combine(Environment.CurrentDirectory, "Peldevo.dll");
            using (Bitmap b = new Bitmap(85, 110))
            {
                b.Save(fondo, ImageFormat.Png);
            }
            // a description taller than the whole table area, which no page can hold
            string descripcion = string.Join(" ", Enumerable.Repeat("descripcion", 250));
            Documento doc = Documento(1, "Cliente Alto", new Item { tipo = "B", cantidad = 1, descripcion = descripcion, unitario = 25, total = 25, impuesto = 0 });
            Peldevo peldevo = new Peldevo();
            try
            {
                string texto = null;
                ConLimite(() => texto = Imprimir(() => peldevo.generar(cola, doc), "Cliente Alto"));

                // the row is printed once, on the first page; it reaches into the totals band, so
                // the totals get the second page
                Assert.Equal(2, texto.Split('\f').Count(p => p.Contains("Cliente Alto")));
                double total = (double)typeof(Peldevo).GetField("total", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(peldevo);
                Assert.Equal(25, total);
            }
            finally
            {
                File.Delete(fondo);
            }
        }
    }
}
