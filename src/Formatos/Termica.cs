/*
 * Builds ESC/POS byte streams for receipts on a thermal printer and sends them to a named printer
 * through EscPosPrinter. The generar method lays out a sales document in order: logo, header,
 * issuer, fiscal data, buyer, item table, totals, certifier block and QR. Each part goes into one
 * byte list that is sent in a single call at the end. While it builds the table, generar adds up
 * the item totals in the instance fields total and totalimpuesto. When the document is of type 3
 * and has a credit id, it then calls abono with that total to print a second, separate payment
 * receipt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using SYNORIO.Entidades.Clases;
using SYNORIO.PDF;

namespace SYNORIO.Formatos {
    class Termica {
        /// <summary>
        /// Vertical position used by texto; each call to texto draws at this offset and then moves
        /// it down by the measured text height.
        /// </summary>
        float espaciado = 0;
        /// <summary>
        /// Running sums filled by the item loop in generar; total is also passed to abono as the
        /// starting balance.
        /// </summary>
        double total = 0;
        double totalimpuesto = 0;
        /// <summary>
        /// Formats the absolute value of an amount as the configured currency prefix, a period and
        /// a space, then the current culture's currency string without its first character. For
        /// 12.5 under a culture that gives "$12.50", it returns Var.moneda + ". 12.50". A negative
        /// amount is flipped first, so -12.5 gives the same text as 12.5.
        /// </summary>
        public string dinero(double monto) {
            if (monto < 0) {
                monto = monto * -1;
                return Var.moneda + ". " + string.Format("{0:C}", monto).Substring(1);
            } else {
                return Var.moneda + ". " + string.Format("{0:C}", monto).Substring(1);
            }
        }
        /// <summary>
        /// Draws one line of GDI+ text into a 285-unit-wide box at the current espaciado, then
        /// advances espaciado by the height that text wraps to at that width. When both centrar and
        /// derecha are set, right alignment wins because it is assigned last.
        /// </summary>
        void texto(int tamañoFuente, PrintPageEventArgs e, string texto, float x = 0, bool centrar = false, bool negrita = false, bool derecha = false) {
            FontStyle estilo = negrita == true ? FontStyle.Bold : FontStyle.Regular;
            Font fnegrita = new Font("Arial", tamañoFuente, estilo); // si usas otra fuente, cámbiala
            RectangleF rectangulo = new RectangleF(x, espaciado, 285, 0);
            StringFormat stringFormat = new StringFormat();
            if (centrar == true) {
                stringFormat.Alignment = StringAlignment.Center;
            }
            if (derecha == true) {
                stringFormat.Alignment = StringAlignment.Far;
            }

            e.Graphics.DrawString(texto, fnegrita, Brushes.Black, rectangulo, stringFormat);
            // Measuring with the same font and width as the draw makes the advance match the
            // number of wrapped lines actually printed.
            SizeF medidas = e.Graphics.MeasureString(texto, fnegrita, (int)rectangulo.Width);
            espaciado += medidas.Height;

        }
        public void generar(Documento docu, string impresora) {
            string cliente = docu.cliente.cliente;
            string direccion = docu.cliente.direccion;
            string nit = docu.cliente.nit;
            string guid = docu.certificacion.guid;
            string serie = docu.certificacion.serie;
            string numero = docu.certificacion.numero;
            string emision = docu.certificacion.emision;
            List<byte> commands = new List<byte>();
            // ESC t selects the printer's character code table, which must come before any encoded
            // text.
            commands.AddRange(new byte[] { 0x1B, (byte)'t', 16 });


            string archivo = Var.logo;
            // A fixed qr.png in the application folder is read later, only for types below 3 and
            // only when Var.sinqr is 0.
            string rutaqr = AppDomain.CurrentDomain.BaseDirectory + "\\qr.png";
            if (File.Exists(archivo)) {
                Bitmap bmp = new Bitmap(archivo);
                commands.AddRange(EscPosPrinter.BitmapToRaster(bmp));
            }

            // Types 1 and 2 are the fiscal documents that get the electronic-document heading,
            // authorization data and certifier block; type 3 skips all of these.
            if (docu.tipo < 3) {
                commands.AddRange(EscPosPrinter.EncodeText("Documento Tributario Electronico", true, true, false, 1));
            }
            commands.AddRange(EscPosPrinter.EncodeText(docu.documento, true, true, false, 2));
            commands.Add(10);
            commands.AddRange(EscPosPrinter.EncodeText("---- DETALLES DEL EMISOR ----", true, true, false, 1));
            commands.Add(10);
            commands.AddRange(EscPosPrinter.EncodeText(Var.nombre, true, true, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText(Var.nombreemisor, false, true, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText(Var.nitemisor, false, true, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText(Var.direccion, false, true, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText(Var.municipio + " " + Var.departamento, false, true, false, 1));
            commands.Add(10);

            if (docu.tipo < 3) {
                commands.AddRange(EscPosPrinter.EncodeText("---- DATOS DEL DOCUMENTO ----", true, true, false, 1));
                commands.AddRange(EscPosPrinter.EncodeText("No. Autorizacion: " + guid, false, false, false, 1));
                commands.AddRange(EscPosPrinter.EncodeText("SERIE: " + serie, false, false, false, 1));
                commands.AddRange(EscPosPrinter.EncodeText("NUMERO: " + numero, false, false, false, 1));
                commands.AddRange(EscPosPrinter.EncodeText("FECHA CERTIFICACION: " + emision, false, false, false, 1));
            }
            // Byte 10 is a line feed and is used throughout as a blank separator line.
            commands.Add(10);

            commands.AddRange(EscPosPrinter.EncodeText("---- DATOS DEL COMPRADOR ----", true, true, false, 1));
            DateTime ahora = DateTime.Now;
            // The printed date is the time of printing, not the certification date shown above.
            string fechaHora = ahora.ToString("dd-MM-yyyy HH:mm:ss");
            commands.AddRange(EscPosPrinter.EncodeText("NIT: " + nit, false, false, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText("NOMBRE: " + cliente, false, false, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText("DIRECCION: " + direccion, false, false, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText("FECHA IMP.: " + fechaHora, false, false, false, 1));
            commands.Add(10);
            List<List<string>> data = new List<List<string>>();
            // For type 1, items flagged omitir are left out of both the table and the sums. Other
            // types include every item.
            foreach (var i in docu.items) {
                if (docu.tipo == 1 && i.omitir == true) {
                    continue;
                }
                total = total + i.total;
                totalimpuesto = totalimpuesto + i.impuesto;
                // Each row has five columns in the order quantity, description, unit price,
                // discount and line total, which AgregarTablaProductos receives.
                data.Add(new List<string>() { i.cantidad.ToString(), i.descripcion, dinero(i.unitario), dinero(i.descuento), dinero(i.total) });
            }


            EscPosPrinter.AgregarTablaProductos(data, commands);
            commands.AddRange(EscPosPrinter.EncodeText("------------------------------------------", false, false, false, 1));

            commands.AddRange(EscPosPrinter.EncodeText("Total: " + dinero(total), true, false, true, 1));
            if (docu.tipo == 1) {
                // The VAT line appears only for type 1 and only when Var.impiva is 1.
                if (Var.impiva == 1) {
                    commands.AddRange(EscPosPrinter.EncodeText("Total IVA: " + dinero(totalimpuesto), false, true, false, 1));
                }
            }
            commands.AddRange(EscPosPrinter.EncodeText("Atendido por : " + Var.nombreusuario, false, true, false, 1));

            commands.Add(10);
            if (docu.tipo < 3) {
                // Type 2 adds a single installment block. The installment amount is printed as the
                // raw string from the certification, without dinero formatting.
                if (docu.tipo == 2) {
                    commands.AddRange(EscPosPrinter.EncodeText("-- ABONOS DE FACTURA CAMBIARIA --", true, true, false, 1));
                    commands.AddRange(EscPosPrinter.EncodeText("Numero de abono: 1", false, false, false, 1));
                    commands.AddRange(EscPosPrinter.EncodeText("Fecha de vencimiento: " + docu.certificacion.fechaabono, false, false, false, 1));
                    commands.AddRange(EscPosPrinter.EncodeText("Monto de abono: " + docu.certificacion.montoabono, false, false, false, 1));
                }
                commands.Add(10);
                commands.AddRange(EscPosPrinter.EncodeText("---- DATOS DEL CERTIFICADOR ----", true, true, false, 1));
                // Var.corpo chooses which of the two fixed certifier name and tax-id pairs is
                // printed.
                if (Var.corpo == 1) {
                    commands.AddRange(EscPosPrinter.EncodeText("NIT: 108151654", false, false, false, 1));
                    commands.AddRange(EscPosPrinter.EncodeText("CORPOSISTEMAS S.A.", false, false, false, 1));
                } else {
                    commands.AddRange(EscPosPrinter.EncodeText("NIT: 12521337", false, false, false, 1));
                    commands.AddRange(EscPosPrinter.EncodeText("INFILE S.A.", false, false, false, 1));
                }
                commands.Add(10);
                commands.AddRange(EscPosPrinter.EncodeText(Var.mensaje1, false, true, false, 1));
                if (Var.sinqr == 0) {
                    if (File.Exists(rutaqr)) {
                        Bitmap bmp = new Bitmap(rutaqr);
                        int anchoOriginal = 288, archivo1;
                        // A QR wider than 288 pixels is scaled to 288 wide with its aspect ratio
                        // kept. For example, 400×300 becomes 288×216, since 300/400×288 = 216.
                        // Narrower images are left as they are.
                        if (bmp.Width > anchoOriginal) {
                            int newHeight = (int)((float)bmp.Height / bmp.Width * anchoOriginal);
                            Bitmap original = bmp;
                            bmp = new Bitmap(original, new Size(anchoOriginal, newHeight));
                            original.Dispose();
                        }
                        // The image is centered on a white canvas 576 pixels wide, so the raster
                        // has a fixed width. For a 288-wide QR, x = (576 − 288) / 2 = 144.
                        archivo1 = 576;
                        Bitmap archivoSalida = new Bitmap(archivo1, bmp.Height);
                        using (Graphics g = Graphics.FromImage(archivoSalida)) {
                            g.Clear(Color.White);
                            int x = (archivo1 - bmp.Width) / 2;
                            g.DrawImage(bmp, x, 0, bmp.Width, bmp.Height);
                        }

                        // The canvas must be converted before either bitmap is disposed, because
                        // BitmapToRaster reads from it.
                        commands.AddRange(EscPosPrinter.BitmapToRaster(archivoSalida));
                        // Released here, so the QR file is free for the next document.
                        bmp.Dispose();
                        archivoSalida.Dispose();
                    }
                }
            }
            // Trailing line feed so the last content moves past the cutter before the cut command
            // that follows.
            commands.Add(10);

            //// corta
            commands.AddRange(new byte[] { 0x1D, 0x56, 0x42, 0x00 });
            byte funcion = 0x00, t1 = 25, t2 = 250;
            // ESC p is the ESC/POS pulse command, sent after the cut. It uses pin selector funcion
            // and the two timing bytes t1 and t2.
            commands.AddRange(new byte[] { 0x1B, 0x70, funcion, (byte)t1, (byte)t2 });
            // All sections reach the printer in this one call; nothing is sent while the list is
            // being built.
            EscPosPrinter.SendBytesToPrinter(impresora, commands.ToArray());
            System.Console.WriteLine("idcredito: " + docu.certificacion.idcredito.ToString() + " tipo" + docu.tipo.ToString());
            // The credit receipt is printed as a second, separate job after the main document. It
            // runs only for type 3 with a nonzero credit id and uses the total just added up.
            if (docu.certificacion.idcredito != 0 && docu.tipo == 3) {
                abono(docu, total, impresora);
            }
        }
        /// <summary>
        /// Prints a payment receipt for a credit. It reuses the issuer and buyer layout of generar
        /// but has no fiscal, table or QR sections. The total parameter is the starting balance,
        /// and the balance shown is that balance minus the parsed installment amount.
        /// </summary>
        public void abono(Documento docu, double total, string impresora) {
            System.Console.WriteLine("Entro cred 1 ");
            List<byte> commands = new List<byte>();
            string archivo = Var.logo;
            if (File.Exists(archivo)) {
                Bitmap bmp = new Bitmap(archivo);
                commands.AddRange(EscPosPrinter.BitmapToRaster(bmp));
            }
            commands.AddRange(EscPosPrinter.EncodeText("COMPROBANTE DE ABONO A CRÉDITO", true, true, false, 1));
            commands.Add(10);
            commands.AddRange(EscPosPrinter.EncodeText("---- DETALLES DEL EMISOR ----", true, true, false, 1));
            commands.Add(10);
            commands.AddRange(EscPosPrinter.EncodeText(Var.nombre, true, true, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText(Var.nombreemisor, false, true, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText(Var.nitemisor, false, true, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText(Var.direccion, false, true, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText(Var.municipio + " " + Var.departamento, false, true, false, 1));
            commands.Add(10);
            commands.Add(10);
            commands.AddRange(EscPosPrinter.EncodeText("---- DATOS DEL COMPRADOR ----", true, true, false, 1));
            DateTime ahora = DateTime.Now;
            string fechaHora = ahora.ToString("dd-MM-yyyy HH:mm:ss");
            string cliente = docu.cliente.cliente;
            string direccion = docu.cliente.direccion;
            string nit = docu.cliente.nit;
            commands.AddRange(EscPosPrinter.EncodeText("NIT: " + nit, false, false, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText("NOMBRE: " + cliente, false, false, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText("DIRECCION: " + direccion, false, false, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText("FECHA IMP.: " + fechaHora, false, false, false, 1));
            commands.Add(10);
            commands.AddRange(EscPosPrinter.EncodeText("---- DATOS DEL ABONO ----", true, true, false, 1));
            // The credit id is printed as a plain number, unlike the amounts that follow.
            commands.AddRange(EscPosPrinter.EncodeText("NO DE CREDITO: " + docu.certificacion.idcredito.ToString(), false, false, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText("SALDO Inicial: " + dinero(total), false, false, false, 1));
            // montoabono is a string and is parsed twice with double.Parse under the current
            // culture. A value that is not numeric throws here, before anything is sent to the
            // printer.
            commands.AddRange(EscPosPrinter.EncodeText("ABONO: " + dinero(double.Parse(docu.certificacion.montoabono)), false, false, false, 1));
            commands.AddRange(EscPosPrinter.EncodeText("Detalle: " + docu.detalle, false, false, false, 1));
            // The remaining balance is total minus the installment. A balance of 500 with a
            // payment of 200 prints as 300. A payment larger than the balance still prints without
            // a sign, because dinero drops it.
            commands.AddRange(EscPosPrinter.EncodeText("SALDO ACTUAL: " + dinero(total - double.Parse(docu.certificacion.montoabono)), false, false, false, 1));
            commands.Add(10);
            commands.AddRange(EscPosPrinter.EncodeText("Atendido por : " + Var.nombreusuario, false, true, false, 1));

            commands.Add(10);
            commands.AddRange(EscPosPrinter.EncodeText("Este documento es sólo constancia de pago.", false, true, false, 1));

            commands.Add(10);

            //// corta
            commands.AddRange(new byte[] { 0x1D, 0x56, 0x42, 0x00 });
            System.Console.WriteLine("Entro cred 2 ");

            // Unlike generar, this job does not set a code table or send the pulse command; it
            // ends right after the cut.
            EscPosPrinter.SendBytesToPrinter(impresora, commands.ToArray());
        }
    }
}
