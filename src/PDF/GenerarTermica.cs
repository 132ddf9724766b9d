using System;
using System.Collections.Generic;
using System.Linq;

// Necesario para generar QR
using QRCoder;

// Necesario para enviar a imprimir
using System.Drawing.Printing;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using SYNORIO.Entidades;

namespace SYNORIO.PDF
{
    /*
     * Esta clase se encarga de imprimir la factura en el papel
     */
    internal class GenerarTermica
    {
        // variable que va incrementando para poner los elementos uno por debajo del otro
        // y no sobrepongan con los demas
        private float espaciado = 0;

        // suma total del comprobante
        private double total = 0;

        // impresora a seleccionar
        public string impresora;

        // datos del cliente
        public List<string> datas;

        public string tipodoc;
        public string fechabono;
        public string montobono;
        public double montofactura;


        // documento a generar
        private PrintDocument document;

        /// <summary>
        /// Pads only single-digit values with a leading zero, so day, month and time parts always
        /// print with two digits, e.g. 7 gives "07" and 12 gives "12".
        /// </summary>
        private string cero(int v)
        {
            string a = "";
            if (v < 10)
            {
                a = "0" + v.ToString();
            }
            else
            {
                a = v.ToString();
            }
            return a;
        }

        /// <summary>
        /// Prints the absolute value, so a negative amount looks the same as a positive one. The
        /// currency string is formatted with the current culture.
        /// </summary>
        public string dinero(double monto)
        {
            if (monto < 0)
            {
                monto = monto * -1;
                // Substring(1) removes the first character of the culture currency string. The
                // result is only clean digits when that symbol is one character long. For example,
                // "Q1,234.50" becomes Var.moneda + ". 1,234.50".
                return Var.moneda + ". " + String.Format("{0:C}", monto).Substring(1);
            } else
            {
                return Var.moneda + ". " + String.Format("{0:C}", monto).Substring(1);
            }
        }

        /// <summary>
        /// Esta función la use para no repetir código a cada rato
        /// cada que se quiera imprimir un texto se invoca esta función
        /// espaciado nos mueve la ubicación del texto y el tamaño fuente nos ajusta el tamaña de los caracteres
        /// </summary>
        private void texto(int tamañoFuente, PrintPageEventArgs e, string texto, float x = 0, bool centrar = false, bool negrita = false, bool derecha = false)
        {
            // Every call draws one block at the current espaciado and then moves espaciado down by
            // the measured height. The order of the calls is therefore the top-to-bottom order on
            // paper.
            FontStyle fuentegris = negrita ? FontStyle.Bold : FontStyle.Regular;
            // objeto fuente que le envía el tamaño de fuente (tamañoFuente) a la función
            Font fuente = new Font("Arial", tamañoFuente, fuentegris);

            // lo que se imrpime se guarda en un rectangulo a ese rectangulo luego le enviamos un tamaño de texto
            // punto de inicio tipo de letra y estilo.
            // el "espaciado" sirve para bajar línea por línea de arriba a abajo, con el fin de que vayan en un orden
            // y no sobrepongan los textos
            RectangleF areaTexto = new RectangleF(x, espaciado, 285, 0);

            // si mandamos la variable centrar con el valor true este texto se centra
            StringFormat formatoTexto = new StringFormat();

            if (centrar)
            {
                formatoTexto.Alignment = StringAlignment.Center;
            }

            // This is checked after centrar, so when both flags are true the text is
            // right-aligned.
            if (derecha)
            {
                formatoTexto.Alignment = StringAlignment.Far;
            }

            // Se dibuja el texto con la fuente indicada dentro del rectangulo
            e.Graphics.DrawString(texto, fuente, Brushes.Black, areaTexto, formatoTexto);

            // Se mide el texto para saber si el texto es de de 1 linea o 2 o mas con eso añadimos espaciado para mover hacia
            // abajo el espaciado no deberia de superar el 990 ya que la hoja es de 1000 pixeles de altura
            SizeF dimenciones = e.Graphics.MeasureString(texto, fuente, (int)areaTexto.Width);
            espaciado += dimenciones.Height; // aqui sumamos
        }

        /*
         * Genera un abono a la deuda
         */
        public void abono(List<string> valores)
        {
            // creamos el documento a imprimir
            document = new PrintDocument();

            // tamaño del papel que se va a imprimir
            PaperSize paperSize = new PaperSize("Custom", 280, 1000);
            // The custom 280x1000 size is applied first. Only the name of that size object is
            // changed afterward; its dimensions stay the same.
            document.DefaultPageSettings.PaperSize = paperSize;
            document.DefaultPageSettings.PaperSize.PaperName = "A4";

            // especificar margenes 0,0,0,0
            document.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

            // Indexing throws if valores has fewer than 8 items.
            string nit = valores[0];
            string nombre = valores[1];
            string direccion = valores[2];
            string credito = valores[3];
            string saldoant = valores[4];
            string abono = valores[5];
            string saldoac = valores[6];
            string detalle = valores[7];

            // The handler runs when Print is called. All drawing uses espaciado, which is not
            // reset here, so it continues from the value it currently holds.
            document.PrintPage += (sender, e) =>
            {// Imprimir en la impresora especificada
                string logofile = Var.logo;
                string qr = AppDomain.CurrentDomain.BaseDirectory + "\\qr.png";

                if (File.Exists(logofile))
                {
                    Image logo = Image.FromFile(logofile);
                    RectangleF logocon = new RectangleF(0, 0, 290, 100);
                    e.Graphics.DrawImage(logo, logocon);
                    // The logo takes a fixed 100-unit band at the top, so the text starts below
                    // it. Without a logo the text starts at the current espaciado.
                    espaciado += 100;
                }
                texto(10, e, "COMPROBANTE DE ABONO A CRÉDITO",0, true, true);
                espaciado+=10;
                texto(10, e, "---- DETALLES DEL EMISOR ----", 0, true, true);
                texto(10, e, Var.nombreemisor, 0, true);
                texto(10, e, Var.nombre, 0, true);
                texto(10, e, Var.nitemisor, 0, true);
                texto(10, e, Var.direccion, 0, true);
                texto(10, e, Var.municipio + " " + Var.departamento, 0, true);
                espaciado += 10;

                texto(10, e, "---- DATOS DEL RECEPTOR ----", 0, true, true);
                texto(10, e, "NIT: " + nit);
                texto(10, e, "NOMBRE: " + nombre);
                texto(10, e, "DIRECCION: " + direccion);

                string fecha = cero(DateTime.Now.Day) + "-" + cero(DateTime.Now.Month) + "-" + DateTime.Now.Year;
                fecha = fecha + " " + cero(DateTime.Now.Hour) + ":" + cero(DateTime.Now.Minute) + ":" + cero(DateTime.Now.Second);
                texto(10, e, "FECHA IMPRESION: " + fecha);

                espaciado += 10;

                texto(10, e, "---- DATOS DEL ABONO ----", 0, true, true);
                texto(10, e, "NO DE CREDITO: " + credito);
                // The balances are parsed with the current culture. A value that is not numeric
                // throws inside the print handler.
                texto(10, e, "SALDO ANTERIOR: " + dinero(double.Parse(saldoant)));
                texto(10, e, "ABONO: " + dinero(double.Parse(abono)));
                texto(10, e, "Detalle: " + detalle);
                texto(10, e, "SALDO ACTUAL: " + dinero(double.Parse(saldoac)));

                espaciado += 10;
                texto(10, e, "ATENDIDO POR: " + Var.nombreusuario.ToUpper());

                espaciado += 10;
                texto(10, e, "Este comprobante es sólo constancia de pago.", 0, true, true);

                // A lone dot is printed as the last line so that the vertical space used by the
                // preceding text ends with something printed.
                texto(10, e, ".", 0, true);
            };


            try
            {
                // Any failure is only written to the console, so the caller is not told that
                // printing failed.
                document.PrinterSettings.PrinterName = impresora;
                document.Print();

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al imprimir: " + ex.Message);
            }
        }

        /*
         * Genera un ticket/envio
         */
        public void envio(List<string> tiendas, List<string> tiendae, string fecha, string peso, List<List<string>> productos, string id)
        {
            // The QR file name includes id, so each shipment keeps its own image in the qr folder.
            // That folder must exist, or Save throws.
            string rutaa = AppDomain.CurrentDomain.BaseDirectory + "\\qr\\qr" + id + ".png";
            // Instanciar la clase
            QRCodeGenerator QG = new QRCodeGenerator();
            // Crear el QR
            QRCodeData QI = QG.CreateQrCode(id, QRCodeGenerator.ECCLevel.L);
            QRCode DrawQR = new QRCode(QI);
            // 20 pixels per module gives a large bitmap. It is scaled down later when it is drawn
            // into a 150x150 area.
            Bitmap qra = DrawQR.GetGraphic(20);

            // GUARDAR comprobante
            qra.Save(rutaa, ImageFormat.Png);

            // creamos el documento a imprimir
            document = new PrintDocument();

            // tamaño del papel que se va a imprimir
            PaperSize paperSize = new PaperSize("Custom", 280, 1000);
            document.DefaultPageSettings.PaperSize = paperSize;
            document.DefaultPageSettings.PaperSize.PaperName = "A4";

            // especificar margenes 0,0,0,0
            document.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

            // The QR is read back from the file saved above, so the file must still be there when
            // the page is printed.
            document.PrintPage += (sender, e) =>
            {// Imprimir en la impresora especificada
                string logofile = Var.logo;

                string qr = AppDomain.CurrentDomain.BaseDirectory + "\\qr.png";
                if (File.Exists(logofile))
                {
                    Image logo = Image.FromFile(logofile);
                    RectangleF logocon = new RectangleF(0, 0, 290, 100);
                    e.Graphics.DrawImage(logo, logocon);
                    espaciado += 100;
                }
                texto(15, e, "Envio No. " + id, 0, true,true);
                espaciado += 10;
                texto(10, e, "---- DETALLES DEL EMISOR ----", 0, true, true);
                texto(10, e, tiendas[0], 0, true);
                texto(10, e, tiendas[1], 0, true);
                texto(10, e, tiendas[2], 0, true);
                texto(10, e, tiendas[3], 0, true);
                texto(10, e, tiendas[4], 0, true);
                espaciado += 10;

                texto(10, e, "---- DATOS DEL RECEPTOR ----", 0, true, true);
                texto(10, e, "TIENDA: " + tiendae[0]);
                texto(10, e, "DIRECCION: " + tiendae[1]);
                texto(10, e, "FECHA IMP.: " + fecha);

                espaciado += 10;

                // The header does not move espaciado. The table starts with its own 20-unit step
                // so the first row sits below the header.
                ImprimirEncabezadoEnvio(e);
                ImprimirTablaEnvio(e,productos);

                espaciado += 10;
                texto(10, e, "Total de peso: " + peso, 0, true);

                espaciado += 10;
                texto(10, e, "Generado por : " + Var.nombreusuario);

                espaciado += 10;
                texto(10, e, ".", 0, true);
                using (Image qr1 = Image.FromFile(rutaa))
                {
                    // The QR is drawn last at the current espaciado, centered as (300-150)/2 on a page
                    // width of about 300. It is not added to espaciado.
                    RectangleF impqr = new RectangleF(75, espaciado, 150, 150);

                    e.Graphics.DrawImage(qr1, impqr);
                }

            };

            // This is not wrapped in try/catch like abono, so printing errors propagate to the
            // caller.
            document.PrinterSettings.PrinterName = impresora;
            document.Print();
        }


        /*
         * Esta función dibuja los títulos de las columnas al imprimir el envío
         */
        private void ImprimirEncabezadoEnvio(PrintPageEventArgs e)
        {
            // Encabezados de columna
            Font fontEncabezado = new Font("Arial", 10);

            // All three strings share one y. The underscore line is drawn over the titles and acts
            // as an underline.
            e.Graphics.DrawString("Cant", fontEncabezado, Brushes.Black, 0, espaciado);
            e.Graphics.DrawString("Producto", fontEncabezado, Brushes.Black, 90, espaciado);
            e.Graphics.DrawString("__________________________________", fontEncabezado, Brushes.Black, 0, espaciado);
        }

        /*
         * está función dibuja la tabla de los productos
         */
        private void ImprimirTablaEnvio(PrintPageEventArgs e, List<List<string>> productos)
        {
            Console.WriteLine(productos);
            // This moves past the header row drawn at the same espaciado.
            espaciado += 20f;

            Font productoFont = new Font("Arial", 10);

            // Dibujar filas de la tabla
            for (int i = 0; i < productos.Count; i++)
            {
                List<string> producto = productos[i];
                string cantidad = producto[0];
                string nombreProducto = producto[1];
                RectangleF productoTexto = new RectangleF(50, espaciado, 260, 0);
                SizeF productomed = e.Graphics.MeasureString(nombreProducto, productoFont, 260);
                // Each row takes at least 20 units. Names that wrap make the row taller, measured
                // at the same 260 width used for drawing.
                float productoHeight = Math.Max(20, productomed.Height);

                e.Graphics.DrawString(cantidad, productoFont, Brushes.Black, 0, espaciado);
                e.Graphics.DrawString(nombreProducto, productoFont, Brushes.Black, productoTexto);

                // The separator goes 5 units above the row bottom, and then the row ends 15 below
                // it. A one-line row therefore advances 20 - 5 + 15 = 30.
                espaciado += productoHeight - 5f;
                e.Graphics.DrawString("__________________________________", productoFont, Brushes.Black, 0, espaciado);
                espaciado += 15;
            }
        }

        /*
        ** La funcion toma los datos del cliente y arma los comandos ESC/POS del documento
        ** Estos comandos se envian directo a la impresora, no se muestran ni se guardan
        */
        public void generarESC_POS(List<DetalleFactura> detalles, bool comprobante = false)
        {
            string nombrec = datas[0];
            string direccionc = datas[1];
            string nitc = datas[2];
            string autorizacion = datas[3];
            string serie = datas[4];
            string numero = datas[5];
            string fechai = datas[6];

            List<byte> comandos = new List<byte>();

            // This is the first command in the buffer, so it comes before any text that is encoded
            // afterward.
            comandos.AddRange(new byte[] { 0x1B, 0x74, 0x10 });

            string logofile = Var.logo;
            string qr = AppDomain.CurrentDomain.BaseDirectory + "\\qr.png";
            if (File.Exists(logofile))
            {
                Bitmap imagen = new Bitmap(logofile);
                comandos.AddRange(EscPosPrinter.BitmapToRaster(imagen));
            }

            // The heading is only printed when the ticket is a certified document.
            if (comprobante)
            {
                comandos.AddRange(EscPosPrinter.EncodeText("Documento Tributario Electronico", true, true, false, 1));
            }

            //datos del emisor
            if (Var.omitirdatos == 0)
            {
                comandos.AddRange(EscPosPrinter.EncodeText(tipodoc, true, true, false, 2));
                comandos.Add(0x0A);

                comandos.AddRange(EscPosPrinter.EncodeText("---- DETALLES DEL EMISOR ----", true, true, false, 1));
                comandos.Add(0x0A);

                comandos.AddRange(EscPosPrinter.EncodeText(Var.nombre, true, true, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText(Var.nombreemisor, false, true, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText(Var.nitemisor, false, true, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText(Var.direccion, false, true, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText(Var.municipio + " " + Var.departamento, false, true, false, 1));
                comandos.Add(0x0A);
            }
            else
            {
                if (!tipodoc.ToLower().Equals("comprobante"))
                {
                    comandos.AddRange(EscPosPrinter.EncodeText(tipodoc, true, true, false, 2));
                    comandos.Add(0x0A);

                    comandos.AddRange(EscPosPrinter.EncodeText("---- DETALLES DEL EMISOR ----", true, true, false, 1));
                    comandos.Add(0x0A);

                    comandos.AddRange(EscPosPrinter.EncodeText(Var.nombre, true, true, false, 1));
                    comandos.AddRange(EscPosPrinter.EncodeText(Var.nombreemisor, false, true, false, 1));
                    comandos.AddRange(EscPosPrinter.EncodeText(Var.nitemisor, false, true, false, 1));
                    comandos.AddRange(EscPosPrinter.EncodeText(Var.direccion, false, true, false, 1));
                    comandos.AddRange(EscPosPrinter.EncodeText(Var.municipio + " " + Var.departamento, false, true, false, 1));
                    comandos.Add(0x0A);
                }
            }

            if (comprobante)
            {
                comandos.AddRange(EscPosPrinter.EncodeText("---- DATOS DEL DOCUMENTO ----", true, true, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText("No. Autorizacion: " + autorizacion, false, false, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText("SERIE: " + serie, false, false, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText("NUMERO: " + numero, false, false, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText("FECHA CERTIFICACION: " + fechai, false, false, false, 1));
            }
            

            comandos.Add(0x0A);

            // Comprador
            comandos.AddRange(EscPosPrinter.EncodeText("---- DATOS DEL COMPRADOR ----", true, true, false, 1));

            string fechamos = cero(DateTime.Now.Day) + "-" + cero(DateTime.Now.Month) + "-" + DateTime.Now.Year;
            fechamos = fechamos + " " + cero(DateTime.Now.Hour) + ":" + cero(DateTime.Now.Minute) + ":" + cero(DateTime.Now.Second);

            comandos.AddRange(EscPosPrinter.EncodeText("NIT: " + nitc, false, false,false,1));
            comandos.AddRange(EscPosPrinter.EncodeText("NOMBRE: " + nombrec, false, false, false, 1));
            comandos.AddRange(EscPosPrinter.EncodeText("DIRECCION: " + direccionc, false, false, false, 1));
            comandos.AddRange(EscPosPrinter.EncodeText("FECHA IMP.: " + fechamos, false, false, false, 1));

            comandos.Add(0x0A);
            // Columnas
            List<List<string>> listaItemsDetalle = new List<List<string>>();
            // total is a field and is never reset in this method, so a second call on the same
            // instance adds to the earlier sum.
            foreach (DetalleFactura itemDetalle in detalles)
            {
                total = total + itemDetalle.subtotal;
                listaItemsDetalle.Add(new List<string> { itemDetalle.cantidad.ToString(), itemDetalle.Producto, dinero(itemDetalle.precio) ,dinero(itemDetalle.descuento) ,dinero(itemDetalle.subtotal) });
            }

            EscPosPrinter.AgregarTablaProductos(listaItemsDetalle, comandos);

            comandos.AddRange(EscPosPrinter.EncodeText("------------------------------------------", false, false, false, 1));
            // When the line subtotals add up to zero or less, for example with no detail lines,
            // the total falls back to montofactura.
            if (total > 0)
            {
                comandos.AddRange(EscPosPrinter.EncodeText("Total: " + dinero(total), true, false, true,1));
                
            } else
            {
                comandos.AddRange(EscPosPrinter.EncodeText("Total: " + dinero(montofactura), true, false, true,1));
            }

            if (comprobante)
            {
                if (Var.impiva == 1)
                {
                    // Tax included at 12%: the net amount is montofactura / 1.12, and the tax is
                    // the difference. For example, 112.00 gives 100.00 net and 12.00 tax. This is
                    // based on montofactura, not on the summed total.
                    double iva = (montofactura / 1.12);
                    iva = montofactura - iva;
                    comandos.AddRange(EscPosPrinter.EncodeText("Total IVA: " + dinero(iva), false, true, false, 1));

                }
            }

            comandos.AddRange(EscPosPrinter.EncodeText("Atendido por : " + Var.nombreusuario, false, true, false, 1));
            

            comandos.Add(0x0A);

            if (comprobante)
            {
                // The check is case-sensitive and needs "CAMBIARIA" in upper case. Only one
                // instalment is printed, using fechabono and montobono exactly as given.
                if (this.tipodoc.Contains("CAMBIARIA"))
                {
                    comandos.AddRange(EscPosPrinter.EncodeText("-- ABONOS DE FACTURA CAMBIARIA --", true, true, false, 1));
                    comandos.AddRange(EscPosPrinter.EncodeText("Numero de abono: 1", false, false, false, 1));
                    comandos.AddRange(EscPosPrinter.EncodeText("Fecha de vencimiento: " + this.fechabono, false, false	,false , 1));
                    comandos.AddRange(EscPosPrinter.EncodeText("Monto de abono: " + this.montobono, false, false, false, 1));
                }
                comandos.Add(0x0A);

                comandos.AddRange(EscPosPrinter.EncodeText("---- DATOS DEL CERTIFICADOR ----", true, true, false, 1));
                if (Var.corpo==1)
                {
                    comandos.AddRange(EscPosPrinter.EncodeText("NIT: 108151654", false, false, false, 1));
                    comandos.AddRange(EscPosPrinter.EncodeText("CORPOSISTEMAS S.A.", false, false, false, 1));
                }
                else
                {
                    comandos.AddRange(EscPosPrinter.EncodeText("NIT: 12521337", false, false, false, 1));
                    comandos.AddRange(EscPosPrinter.EncodeText("INFILE S.A.", false, false, false, 1));
                }



                comandos.Add(0x0A);
                comandos.AddRange(EscPosPrinter.EncodeText(Var.mensaje1, false, true, false, 1));

                // The QR is printed only when sinqr is 0 and the qr.png image exists. Otherwise it
                // is skipped without any message.
                if (Var.sinqr == 0)
                {
                    if (File.Exists(qr))
                    {
                        Bitmap imagenqr = new Bitmap(qr);

                        // Redimensiona la imagen a 288 píxeles de ancho si el ancho es mayor a 288 píxeles
                        int nuevoAnchoqr = 288;
                        if (imagenqr.Width > nuevoAnchoqr)
                        {
                            // The height is scaled by the same ratio as the width so the QR keeps
                            // its shape. For example, 400x400 becomes 288x288.
                            int nuevoAltoqr = (int)((float)imagenqr.Height / imagenqr.Width * nuevoAnchoqr);
                            Bitmap original = imagenqr;
                            imagenqr = new Bitmap(original, new Size(nuevoAnchoqr, nuevoAltoqr));
                            original.Dispose();
                        }

                        // para centrar el qr se crea una imagen de 576 de ancho para encajar
                        int anchoImagenFinalqr = 576;
                        // The image is placed on a white canvas 576 dots wide so the raster goes
                        // across the full print line. For example, a 288-wide QR is drawn at x =
                        // (576 - 288) / 2 = 144.
                        Bitmap imagenFinalqr = new Bitmap(anchoImagenFinalqr, imagenqr.Height);
                        using (Graphics g = Graphics.FromImage(imagenFinalqr))
                        {
                            g.Clear(Color.White);
                            int x = (anchoImagenFinalqr - imagenqr.Width) / 2; // Calcular la posición X para centrar la imagen
                            g.DrawImage(imagenqr, x, 0, imagenqr.Width, imagenqr.Height);
                        }
                        comandos.AddRange(EscPosPrinter.BitmapToRaster(imagenFinalqr));
                        // Released here, so the QR file is free for the next document.
                        imagenqr.Dispose();
                        imagenFinalqr.Dispose();
                    }
                }
            }

            // These return and provisional-document notices are added only for this one issuer
            // NIT. The provisional text also depends on tipodoc containing "compro", compared
            // without regard to case.
            if (Var.nitemisor.Equals("120042991"))
            {
                comandos.AddRange(EscPosPrinter.EncodeText("NO SE ACEPTAN CAMBIOS O DEVOLUCIÓNES.", false, false, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText("NO CUBRIMOS GARANTÍA POR PRODUCTOS", false, false, false, 1));
                comandos.AddRange(EscPosPrinter.EncodeText( "ELECTRICOS.", false, false, false, 1));

                comandos.Add(0x0A);

                if (this.tipodoc.ToLower().Contains("compro"))
                {
                    comandos.AddRange(EscPosPrinter.EncodeText("Documento provisional, Exija su factura al", false, false, false,1));
                    comandos.AddRange(EscPosPrinter.EncodeText("cancelar la totalidad de su producto o", false, false, false, 1));
                    comandos.AddRange(EscPosPrinter.EncodeText("servicios", false, false, false, 1));
                }

            }

            // This is appended after all content, so it acts on the finished ticket before the
            // drawer pulse that follows.
            comandos.AddRange(new byte[] { 0x1D, 0x56, 0x42, 0x00 });

            // Parámetros del pulso para abrir la gaveta de dinero
            byte valor1 = 0;   // Conector de la gaveta
            byte valor2 = 25;   // Tiempo de encendido
            byte valor3 = 250;   // Tiempo de apagado
            
            // The drawer pulse is the last command, so the drawer opens only after the ticket data
            // has been sent in the same buffer.
            comandos.AddRange(new byte[] { 0x1B, 0x70, valor1, valor2, valor3 });

            EscPosPrinter.SendBytesToPrinter(impresora, comandos.ToArray());
        }

    }

}
