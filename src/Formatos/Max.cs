/*
 * Prints a sales document (invoice, quote or receipt, chosen by the document's type) straight to a
 * named printer, one page at a time. The public entry point builds a print job whose page handler
 * draws a header, an item table, totals or page subtotals, and a colored footer band. The handler
 * runs once per page: the instance fields remember which item comes next and the running totals,
 * and the handler asks for another page while items remain. Every piece of text goes through one
 * helper that draws at a shared vertical cursor and then moves that cursor down by the text's
 * measured height plus a gap.
 */
using SYNORIO.Entidades.Clases;
using System;
using System.IO;

namespace SYNORIO.Formatos
{
    internal class Max
    {

        /// <summary>
        /// Vertical cursor shared by every drawing helper. The text helpers draw at this y and then
        /// advance it, so callers save it and restore it to put several texts on one line.
        /// </summary>
        private float espaciado = 0;
        /// <summary>
        /// Index of the next item to print. It lives across page-handler calls, so each new page
        /// resumes where the previous page's loop stopped.
        /// </summary>
        private int indice = 0;
        private int num = 1;
        /// <summary>
        /// Grand totals (discount and amount) accumulate over every page and are printed only on
        /// the last page.
        /// </summary>
        private double totaldescuento = 0;
        private double total = 0;
        /// <summary>
        /// Per-page subtotals, printed at the bottom of each non-final page and reset to zero after
        /// that.
        /// </summary>
        private double subtotaldescuento = 0;
        private double subtotal = 0;
 
        private System.Drawing.Printing.PrintDocument document;

        /// <summary>
        /// Calling Print fires the page handler once per page until it sets HasMorePages to false.
        /// The page number and total weight are locals captured by the handler, so they carry
        /// across its page calls.
        /// </summary>
        public void generar(string impresora, Documento docu, string qra)
        {

            document = new System.Drawing.Printing.PrintDocument();
            // Zero margins let the hard-coded coordinates below work as absolute page positions,
            // measured in the graphics' default units.
            document.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
            double pesototal = 0;
            int pagina = 1;
            document.PrintPage += new System.Drawing.Printing.PrintPageEventHandler((sender, e) =>
            {

                // Each page restarts its layout at y = 50.
                espaciado = 50;


                System.Drawing.Color colorhex = System.Drawing.ColorTranslator.FromHtml("#003E5F");
                System.Drawing.Brush miColor = new System.Drawing.SolidBrush(colorhex);

                string factura = "";
                string numero = "";
                int tipos = docu.tipo;
                if (docu.numero != null)
                {
                    numero = "No. " + docu.numero;
                }
                //imagen
                string dir = Var.logo;

                if (File.Exists(dir))
                {
                    System.Drawing.Image imagen = System.Drawing.Image.FromFile(dir);
                    System.Drawing.RectangleF rect = new System.Drawing.RectangleF(600, 20, 200, 100);
                    e.Graphics.DrawImage(imagen, rect);
                }


                // The footer band is filled before any other content, so the white footer text
                // drawn at the end shows on top of it.
                footer(e);

                // Type 1 is an invoice, type 2 a quote carrying its number when one is set, and
                // type 3 a receipt. Any other value leaves the title empty.
                switch (tipos)
                {
                    case 1: factura = "Factura"; break;
                    case 2: factura = "Cotizacion " + numero; break;
                    case 3: factura = "Comprobante"; break;
                }

                texto(e, System.Drawing.Brushes.Black, 15, factura, 50, 450, 0, false, true);

                if (tipos == 1)
                {
                    texto(e, System.Drawing.Brushes.Black, 12, "Documento Tributario Electrónico", 50, 450);
                }
                else
                {
                    // Drawing an empty line here still advances the cursor by its measured height
                    // plus the default gap. This keeps the block below at about the same height as
                    // the invoice subtitle does.
                    texto(e, System.Drawing.Brushes.Black, 12, "", 50, 450);
                }

                espaciado += 20;

                if (tipos == 1)
                {
                    texto(e, System.Drawing.Brushes.Black, 10, Var.nombreemisor, 50, 450, 0, false, true);
                    // A gap of -18 cancels most of this line's advance, so the right-column text
                    // drawn next lands on about the same line as the left-column text.
                    texto(e, System.Drawing.Brushes.Black, 10, Var.nombre, 50, 450, -18);
                    texto(e, System.Drawing.Brushes.Black, 10, "Numero de Autorizacion", 450, 350, 0, false, false, true);

                    texto(e, System.Drawing.Brushes.Black, 10, Var.nitemisor, 50, 450, -18);
                    texto(e, System.Drawing.Brushes.Black, 10, docu.certificacion.guid, 450, 350, 0, false, false, true);

                    texto(e, System.Drawing.Brushes.Black, 10, Var.direccion, 50, 450, -18);
                    texto(e, System.Drawing.Brushes.Black, 10, "Serie: " + docu.certificacion.serie + "   Numero:" + docu.certificacion.numero, 450, 350, 10, false, false, true);

                    texto(e, System.Drawing.Brushes.Black, 10, docu.cliente.nit, 50, 450, 0, false, true);
                    texto(e, System.Drawing.Brushes.Black, 10, docu.cliente.cliente, 50, 450, -12, false, true);
                    texto(e, System.Drawing.Brushes.Black, 10, "Certificado:" + docu.certificacion.certificacion, 450, 350, -5, false, false, true);
                    texto(e, System.Drawing.Brushes.Black, 10, docu.cliente.direccion, 50, 450, -12, false, true);
                    texto(e, System.Drawing.Brushes.Black, 10, "Emitido:" + docu.certificacion.emision, 450, 350, 10, false, false, true);

                    string datoscliente = "";
                    // Only the non-empty store, phone and reference values are appended, and the
                    // second and third are each preceded by spaces, so all three can share one
                    // line up to 700 wide.
                    if (!docu.cliente.tienda.Equals("")) { datoscliente = datoscliente + "Tienda: " + docu.cliente.tienda; }
                    if (!docu.cliente.telefono.Equals("")) { datoscliente = datoscliente + "    Telefono: " + docu.cliente.telefono; }
                    if (!docu.cliente.referencia.Equals("")) { datoscliente = datoscliente + "    Referencia: " + docu.cliente.referencia; }

                    texto(e, System.Drawing.Brushes.Black, 10, datoscliente, 50, 700, 0, false, true);
                }
                else
                {

                    texto(e, System.Drawing.Brushes.Black, 10, Var.nombreemisor, 50, 450, 0, false, true);
                    texto(e, System.Drawing.Brushes.Black, 10, Var.nombre, 50, 450);
                    texto(e, System.Drawing.Brushes.Black, 10, Var.nitemisor, 50, 450);
                    texto(e, System.Drawing.Brushes.Black, 10, Var.direccion, 50, 450, 10);
                    texto(e, System.Drawing.Brushes.Black, 10, docu.cliente.nit, 50, 450, 0, false, true);
                    texto(e, System.Drawing.Brushes.Black, 10, docu.cliente.cliente, 50, 450, 0, false, true);
                    texto(e, System.Drawing.Brushes.Black, 10, docu.cliente.direccion, 50, 450, -12, false, true);
                    texto(e, System.Drawing.Brushes.Black, 10, "Emitido:" + docu.certificacion.emision, 450, 350, 10, false, false, true);

                    string datoscliente = "";
                    if (!docu.cliente.tienda.Equals("")) { datoscliente = datoscliente + "Tienda: " + docu.cliente.tienda; }
                    if (!docu.cliente.telefono.Equals("")) { datoscliente = datoscliente + "    Telefono: " + docu.cliente.telefono; }
                    if (!docu.cliente.referencia.Equals("")) { datoscliente = datoscliente + "    Referencia: " + docu.cliente.referencia; }
                    texto(e, System.Drawing.Brushes.Black, 10, datoscliente, 50, 700, 0, false, true);

                }
                espaciado += 20;


                // The table box starts at the current cursor (t1) and is sized so its bottom sits
                // at y = 870. For example, a cursor of 250 gives CajaH = 620 and a box from 250 to
                // 870. Non-invoices have a shorter header, so their box is 70 taller and ends at
                // 940.
                float CajaH = 870 - espaciado;
                if (tipos != 1)
                {
                    CajaH = CajaH + 70;
                }
                float t1 = espaciado;
                espaciado += 5;
                // Each column header is drawn from the same saved y, so all six share one line.
                float anterior=espaciado;
                texto(e, System.Drawing.Brushes.Black, 11, "Cant.", 55, 450, 0, false, true,false);
                espaciado = anterior;
                texto(e, System.Drawing.Brushes.Black, 11, "Descripcion", 150, 450,0,false,true,false);
                espaciado = anterior;
                texto(e, System.Drawing.Brushes.Black, 11, "Peso(lb)", 435, 150, 0, false, true, false);
                espaciado = anterior;
                texto(e, System.Drawing.Brushes.Black, 11, "P. Unitario", 510, 450, 0, false, true,false);
                espaciado = anterior;
                texto(e, System.Drawing.Brushes.Black, 11, "Descuento", 610, 450, 0, false, true, false);
                espaciado = anterior;
                // After the headers the cursor drops below the header divider that the table box
                // draws 40 below its top. Invoices add 20 to the advanced cursor, and other types
                // reset and add 40.
                if (tipos == 1) { texto(e, System.Drawing.Brushes.Black, 11, "Total", 710, 450, 0, false, true, false); espaciado += 20; }
                else { texto(e, System.Drawing.Brushes.Black, 11, "Total", 710, 450, 0, false, true, false); espaciado = anterior; espaciado += 40; }



                int anchoarticulos = 280;
                // Remembers the first item on this page, so that item is printed even when it
                // overflows.
                int inicio = indice;
                //factura
                for (int i = indice; i < docu.items.Count; i++)
                {

                    Item d = docu.items[i];
                    anterior = espaciado;
                    // Measures the description at the description column's width of 280, because
                    // this wrapped height decides how tall the row is.
                    float desa = medirTexto(e, 11, d.descripcion, anchoarticulos);
                    // Predicted bottom of the row: the cursor plus the description height plus the
                    // 20 gap that the description draw will add. With the cursor at 700 and a
                    // 36-high description this gives 756.
                    float peso = espaciado+ desa+20;
                    // Normal limit is 30 below the box bottom. The last item must
                    // end above the box bottom itself, leaving room for the totals band inside the
                    // box.
                    float totaltop = CajaH + t1 +30;
                    bool ult = (i == docu.items.Count-1);
                    if (ult) { totaltop = CajaH + t1; }

                    if (peso < totaltop)
                    {
                        // Each numeric column is drawn from the saved row top, and the description
                        // is drawn last. Only the description's advance moves the cursor to the
                        // next row, which matches the prediction in peso.
                        texto(e, System.Drawing.Brushes.Black, 11, (d.cantidad).ToString() + "", 60, 450);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, d.peso.ToString("F2"), 450, 450);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(d.unitario), 510, 450);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(d.descuento), 610, 450);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(d.total), 710, 450);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, d.descripcion, 120, anchoarticulos);
                        // Page subtotals and grand totals are both updated, and indice moves past
                        // this item so a later page does not repeat it.
                        totaldescuento = totaldescuento + d.descuento;
                        subtotaldescuento = subtotaldescuento + d.descuento;
                        total = total + d.total;
                        subtotal = subtotal + d.total;
                        indice = indice + 1;
                        num = num + 1;
                        pesototal = pesototal + d.peso;

                    }
                    else
                    {
                        // Overflow allowance. A row past the normal limit is still printed while
                        // it ends above 970, except for the last item, which must go to a
                        // new page with the totals. The first row of a page is always printed,
                        // as it would not fit on a new page either. Otherwise the loop stops and
                        // the remaining items move to the next page.
                        if ((peso < 970 && !ult) || i == inicio)
                        {
                            texto(e, System.Drawing.Brushes.Black, 11, (d.cantidad).ToString() + "", 60, 450);
                            espaciado = anterior;
                            texto(e, System.Drawing.Brushes.Black, 11, d.peso.ToString("F2"), 450, 450);
                            espaciado = anterior;
                            texto(e, System.Drawing.Brushes.Black, 11, dinero(d.unitario), 510, 450);
                            espaciado = anterior;
                            texto(e, System.Drawing.Brushes.Black, 11, dinero(d.descuento), 610, 450);
                            espaciado = anterior;
                            texto(e, System.Drawing.Brushes.Black, 11, dinero(d.total), 710, 450);
                            espaciado = anterior;
                            texto(e, System.Drawing.Brushes.Black, 11, d.descripcion, 120, anchoarticulos);
                            totaldescuento = totaldescuento + d.descuento;
                            subtotaldescuento = subtotaldescuento + d.descuento;
                            total = total + d.total;
                            subtotal = subtotal + d.total;
                            indice = indice + 1;
                            num = num + 1;
                            pesototal = pesototal + d.peso;
                        }
                        else
                        {
                            break;
                        }

                    }

                }



                // The page is the last one once every item has been placed.
                bool verificarpagina = indice >= docu.items.Count;
                if (verificarpagina)
                {
                    // On the last page the box's bottom 40 units form the totals band. For an
                    // invoice that band runs from 830 to 870, which is why the totals are drawn at
                    // 838.
                    caja_tabla(e, 50, t1, 750, CajaH, miColor, 1, tipos);
                    if (tipos == 1)
                    {
                        espaciado = 838;
                        anterior = espaciado;
                        texto(e, System.Drawing.Brushes.Black, 11, "Totales", 510, 450, 0, false, true);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(totaldescuento), 610, 450, 0, false, true);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(total), 710, 450, 0, false, true);

                        // The QR image path is resolved against the application's base directory.
                        // The using block releases the image file after it is drawn.
                        using (System.Drawing.Image qrimage = System.Drawing.Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + qra))
                        {
                            System.Drawing.RectangleF rect2 = new System.Drawing.RectangleF(50, 890, 130, 130);
                            e.Graphics.DrawImage(qrimage, rect2);
                        }




                        caja_abajo(e, 200, 900, 600, 80, miColor);
                        espaciado = 905;
                        texto(e, System.Drawing.Brushes.Black, 12, Var.mensaje1, 210, 450,0,false,true);
                        espaciado = espaciado + 10;
                        // The certifier name and tax number printed here depend on this setting.
                        // Either branch lays them out the same way, with the generating user's
                        // name in a right-hand column.
                        if (Var.corpo == 1)
                        {
                            texto(e, System.Drawing.Brushes.Black, 10, "Certifcador: CORPOSISTEMAS S.A", 210, 450, -18);
                            texto(e, System.Drawing.Brushes.Black, 10, "Generado por:", 580, 250);
                            texto(e, System.Drawing.Brushes.Black, 10, "NIT: 108151654", 210, 450, -18);
                            texto(e, System.Drawing.Brushes.Black, 10, Var.nombreusuario, 580, 250);
                        }
                        else
                        {
                            texto(e, System.Drawing.Brushes.Black, 10, "Certifcador: INFILE S.A.", 210, 450, -18);
                            texto(e, System.Drawing.Brushes.Black, 10, "Generado por:", 580, 250);
                            texto(e, System.Drawing.Brushes.Black, 10, "NIT: 12521337", 210, 450, -18);
                            texto(e, System.Drawing.Brushes.Black, 10, Var.nombreusuario, 580, 250);
                        }
                        espaciado += 20;
                        texto(e, System.Drawing.Brushes.Black, 10, "Peso Total: " + pesototal.ToString("F2"), 210, 450);
                    }
                    else
                    {

                        // Non-invoice boxes end at 940, so their totals band is 900 to 940 and the
                        // totals sit at 910, with the user and total weight below them.
                        espaciado = 910;
                        anterior = espaciado;
                        texto(e, System.Drawing.Brushes.Black, 11, "Totales", 510, 450, 0, false, true);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(totaldescuento), 610, 450, 0, false, true);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(total), 710, 450, 0, false, true);
                        espaciado = 950;

                        texto(e, System.Drawing.Brushes.Black, 10, "Generado por: ", 50, 450);
                        texto(e, System.Drawing.Brushes.Black, 10, Var.nombreusuario, 50, 450);
                        texto(e, System.Drawing.Brushes.Black, 13, "Peso Total: " + pesototal.ToString("F2"), 50, 450);
                    }
                    e.HasMorePages = false;


                }
                else
                {

                    if (tipos == 1)
                    {
                        // Both branches stretch the box so it ends at y = 1020, just above the
                        // footer band. For an invoice that is 870 + 150, and for other types 940 +
                        // 80. The subtotals then sit in the 980 to 1020 band.
                        caja_tabla(e, 50, t1, 750, CajaH+150, miColor, 1, tipos);
                    }
                    else {
                        caja_tabla(e, 50, t1, 750, CajaH+80, miColor, 1, tipos);
                    }

                    espaciado = 990;
                    anterior = espaciado;
                    if (tipos == 1)
                    {
                        // On invoices the label starts further left, at 300, than the "Subtotales"
                        // label for other types, which starts at 510.
                        texto(e, System.Drawing.Brushes.Black, 11, "Subtotales", 300, 450, 0, false, true);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(subtotaldescuento), 610, 450, 0, false, true);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(subtotal), 710, 450, 0, false, true);
                        espaciado = anterior;
                    }
                    else
                    {

                        texto(e, System.Drawing.Brushes.Black, 11, "Subtotales", 510, 450, 0, false, true);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(subtotaldescuento), 610, 450, 0, false, true);
                        espaciado = anterior;
                        texto(e, System.Drawing.Brushes.Black, 11, dinero(subtotal), 710, 450, 0, false, true);
                        espaciado = anterior;


                    }
                    // Subtotals restart for the next page. The grand totals keep accumulating.
                    subtotal = 0;
                    subtotaldescuento = 0;
                    e.HasMorePages = true;
                }
                // White text at 1030 is written over the footer band filled from 1020 to 1070.
                espaciado = 1030;
                //footer
                if (!Var.telefonos.Equals(""))
                {
                    texto(e, System.Drawing.Brushes.White, 11, "Telefono: "+Var.telefonos, 50, 450);
                    espaciado = anterior;
                }
                //footer
                espaciado = 1030;
                texto(e, System.Drawing.Brushes.White, 11, "Pagina " + pagina.ToString(), 650, 450);
                espaciado = anterior;
                pagina = pagina + 1;
            });

            // Definir la impresora
            document.PrinterSettings.PrinterName = impresora;

            // Imprimir
            document.Print();
        }

        /// <summary>
        /// Fills a full-width band 50 high starting at y = 1020, in a fixed color. The brush is
        /// disposed once the band is filled.
        /// </summary>
        private void footer( System.Drawing.Printing.PrintPageEventArgs e) {
            
            System.Drawing.Graphics graphics = e.Graphics;

            System.Drawing.Color colorhex = System.Drawing.ColorTranslator.FromHtml("#003E5F");
            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(colorhex))
            {
                // Parámetros del rectángulo: X, Y, ancho, alto
                int x = 0;
                int y = 1020;
                int width = 950;
                int height = 50;
                graphics.FillRectangle(brush, x, y, width, height);
            }
        }

        /// <summary>
        /// Draws a rectangle with an extra horizontal divider 30 below its top edge. Its vertical
        /// sides are drawn by lineaV, which uses its own pen.
        /// </summary>
        public void caja_abajo(System.Drawing.Printing.PrintPageEventArgs e, float x, float y, float w, float h, System.Drawing.Brush color, float grosor = 1)
        {
            linea(e, x, y, w, grosor, color);
            linea(e, x, y + 30, w, grosor, color);
            linea(e, x, y + h, w, grosor, color);
            lineaV(e, x, y, h, grosor, color);
            lineaV(e, x + w, y, h, grosor, color);
        }

        /// <summary>
        /// Draws the item table frame at a fixed thickness of 2, whatever thickness is passed in.
        /// It has a header divider 40 below the top and a band divider 40 above the bottom. The
        /// inner column lines are offsets from w rather than x + w. With x = 50 and w = 750 they
        /// fall at 110, 430, 500, 600 and 700, with the outer sides at 50 and 800, matching the
        /// quantity, description, weight, unit price, discount and total columns.
        /// </summary>
        public void caja_tabla(System.Drawing.Printing.PrintPageEventArgs e, float x, float y, float w, float h, System.Drawing.Brush color, float grosor = 1,int tipo=1)
        {
            grosor = 2;
            linea(e, x, y, w, grosor, color);
            linea(e, x, y + 40, w, grosor, color);
            linea(e, x, y + h-40, w, grosor, color);
            linea(e, x, y + h, w, grosor, color);
            lineaV(e, x, y, h, grosor, color);
            lineaV(e, x + 60, y, h, grosor, color);
            lineaV(e, w-320, y, h, grosor, color);
            lineaV(e, w-250, y, h, grosor, color);
            lineaV(e, w-150, y, h, grosor, color);
            lineaV(e, w-50, y, h, grosor, color);
            lineaV(e, x+w, y, h, grosor, color);
        }

        public void lineaV(System.Drawing.Printing.PrintPageEventArgs e, float x, float y, float alto, float grosor = 1, System.Drawing.Brush color = null)
        {
            // Vertical lines are always drawn with a black pen of the given thickness, and the pen
            // is disposed after use.
            using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black, grosor))
            {
                pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                e.Graphics.DrawLine(pen, x, y, x, y + alto);
            }
        }
        private void linea(System.Drawing.Printing.PrintPageEventArgs e, float x, float y, float ancho, float grosor = 1, System.Drawing.Brush color = null)
        {
            // Uses the given brush for the line, or black when none is passed.
            var pen = new System.Drawing.Pen(color ?? System.Drawing.Brushes.Black, grosor);
            e.Graphics.DrawLine(pen, x, y, x + ancho, y);
        }

        /// <summary>
        /// Draws text at (x, current cursor) inside a box of the given width, then advances the
        /// cursor by the wrapped height plus es. A negative es pulls the next text back up onto
        /// about the same line. When both alignment flags are set, right alignment wins because it
        /// is applied last.
        /// </summary>
        private void texto(System.Drawing.Printing.PrintPageEventArgs e, System.Drawing.Brush color, int tamañoFuente, string texto, float x = 0, float ancho = 0, float es = 20, bool centrar = false, bool negrita = false, bool derecha = false)
        {

            var estilo = negrita ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular;
            System.Drawing.Font fuente = new System.Drawing.Font("Arial", tamañoFuente, estilo);

            System.Drawing.RectangleF rect = new System.Drawing.RectangleF(x, espaciado, ancho, 0);
            System.Drawing.StringFormat formato = new System.Drawing.StringFormat();

            if (centrar)
            {
                formato.Alignment = System.Drawing.StringAlignment.Center;
            }
            if (derecha)
            {
                formato.Alignment = System.Drawing.StringAlignment.Far;
            }

            e.Graphics.DrawString(texto, fuente, color, rect, formato);

            // The height is measured at the same width as the draw, so multi-line wrapped text
            // advances the cursor by its full height.
            System.Drawing.SizeF tam = e.Graphics.MeasureString(texto, fuente, (int)rect.Width);
            espaciado += tam.Height + es;
        }

        /// <summary>
        /// Returns the wrapped height of text at a width, in the regular Arial style that item
        /// descriptions use. A null or blank description is measured as a single space, so it still
        /// counts as one line rather than zero.
        /// </summary>
        private float medirTexto(System.Drawing.Printing.PrintPageEventArgs e, int tamañoFuente, string texto, float ancho)
        {
            var fuente = new System.Drawing.Font("Arial", tamañoFuente, System.Drawing.FontStyle.Regular);
            var rect = new System.Drawing.RectangleF(0, 0, ancho, 0); // el alto lo dejamos libre
            var tam = e.Graphics.MeasureString(string.IsNullOrWhiteSpace(texto) ? " " : texto, fuente, (int)rect.Width);
            return tam.Height;
        }
        /// <summary>
        /// Italic counterpart of texto with only center alignment. It advances the shared cursor
        /// the same way.
        /// </summary>
        private void cursiva(System.Drawing.Printing.PrintPageEventArgs e, System.Drawing.Brush color, int tamañoFuente, string texto, float x = 0, float ancho = 0, float es = 20, bool centrar = false)
        {

            System.Drawing.Font fuente = new System.Drawing.Font("Arial", tamañoFuente, System.Drawing.FontStyle.Italic);
            System.Drawing.RectangleF rect = new System.Drawing.RectangleF(x, espaciado, ancho, 0);
            System.Drawing.StringFormat formato = new System.Drawing.StringFormat();

            if (centrar)
            {
                formato.Alignment = System.Drawing.StringAlignment.Center;
            }

            e.Graphics.DrawString(texto, fuente, color, rect, formato);

            System.Drawing.SizeF tam = e.Graphics.MeasureString(texto, fuente, (int)rect.Width);
            espaciado += tam.Height + es;
        }

        /// <summary>
        /// Formats an amount with the configured currency prefix and exactly two decimals, in the
        /// current culture's number format. For example, 1234.5 becomes the prefix, a space and
        /// "1234.50".
        /// </summary>
        public string dinero(double monto)
        {

            return Var.moneda + " " + monto.ToString("F2");
        }
    }
}
