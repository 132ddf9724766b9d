/*
 * Prints a sales document to a named printer through System.Drawing.Printing, spreading its item
 * rows over as many pages as they need. generar attaches a PrintPage handler that runs once per
 * page. Each time it paints a full-page background image, the issuer and client header, and a
 * bordered item table. It then prints either running subtotals, when rows remain, or the final
 * totals and footer. All layout moves one vertical cursor, espaciado, which texto draws at and
 * then advances; callers save it in plinea2 and restore it so several cells share one row.
 * Progress between pages is kept in instance fields: indice marks the next item, num the printed
 * row number, and the total and subtotal fields collect amounts as rows are drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using SYNORIO.Entidades.Clases;
using System.Windows.Shapes;
using Path = System.IO.Path;
using System.Data.SqlClient;


namespace SYNORIO.Formatos
{
    public class Peldevo
    {
        /// <summary>
        /// Created again on each generar call and printed right away.
        /// </summary>
        private System.Drawing.Printing.PrintDocument document;
        /// <summary>
        /// Vertical cursor in page units. texto and cursiva draw at it and push it down; the
        /// handler resets it to 50 at the start of every page.
        /// </summary>
        private float espaciado = 0;
        /// <summary>
        /// Index into docu.items of the next row to print. It grows only when a row is actually
        /// drawn, and it persists between PrintPage calls, so each new page resumes at the first
        /// row the previous page could not hold.
        /// </summary>
        private Int32 indice = 0;
        /// <summary>
        /// Row number shown in the No. column, starting at 1 and continuing across pages.
        /// </summary>
        private int num = 1;
        /// <summary>
        /// Grand totals summed over every row drawn so far; they are printed only once the last row
        /// is out.
        /// </summary>
        private double totaldescuento = 0;
        private double total = 0;
        private double totalimpuesto = 0;
        /// <summary>
        /// These grow alongside the grand totals and are never cleared in this class, so each
        /// page's Subtotales row shows the running sum of all rows printed up to that page.
        /// </summary>
        double subtotaldescuento = 0;
        double subtotal = 0;
        double subtotalimpuesto = 0;

        /// <summary>
        /// Print() raises PrintPage repeatedly for as long as the handler sets HasMorePages to
        /// true; the handler reads docu and the instance fields on every call.
        /// </summary>
        public void generar(string impresora, Documento docu)
        {
            // 1. Crear documento de impresión
            document = new PrintDocument();

            // MUY IMPORTANTE: margins aquí (NO en la Image)
            document.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

            // 2. Evento para dibujar
            document.PrintPage += (sender, e) =>
            {
                // Restarting at 50 makes the whole header repeat on every page.
                espaciado = 50;
                //  CARGAR IMAGEN
                Color PRIMARY_BLUE = ColorTranslator.FromHtml("#232D59");
                // Used for the horizontal rules drawn by linea.
                Brush LIGHT_BLUE = new SolidBrush(PRIMARY_BLUE);
                // The relative path resolves against the process's current directory, whereas
                // qr.png below is built from the application base directory. The image is
                // stretched over PageBounds and drawn first, so everything after it lands on top;
                // using disposes it after each page.
                using (Image img = Image.FromFile("Peldevo.dll"))
                {
                    // Dibujar la imagen sobre toda la página
                    e.Graphics.DrawImage(img, e.PageBounds);
                }

                string docVenta = "";
                string ts = "";
                // Type 1 gets the certification block, the Impuesto column, the QR code and the
                // footer box. Every other value gets the simpler layout.
                int t = (int)docu.tipo;
                if (docu.numero != null)
                {
                    // Only the type 2 title uses this number text.
                    ts = "No. " + docu.numero;
                }
                // Any value other than 1 to 3 leaves the title empty, but it is still drawn.
                switch (t)
                {
                    case 1:
                        docVenta = "Factura";
                        break;
                    case 2:
                        docVenta = "Cotizacion " + ts;
                        break;
                    case 3:
                        docVenta = "Comprobante";
                        break;
                }
                this.texto(e, Brushes.Black, 15, docVenta, 50, 450, 0, false, true, false);
                if (t == 1)
                {
                    this.texto(e, Brushes.Black, 12, "Documento Tributario Electrónico", 50, 450, 0, false, false, false);
                }
                else
                {
                    this.texto(e, Brushes.Black, 12, "", 50, 450, 0, false, false, false);
                }


                this.espaciado = espaciado + 20;
                // Two columns: left lines at x 50, and right lines at x 450 with width 350,
                // right-aligned so they end at x 800. A left line ending with es -18 pulls the
                // cursor back up about one line, so the next right-column call lands on roughly
                // the same row.
                if (t == 1)
                {

                    this.texto(e, Brushes.Black, 10, Var.nombreemisor, 50, 450, 0, false, true, false);
                    this.texto(e, Brushes.Black, 10, Var.nombre, 50, 450, -18, false, false, false);
                    texto(e, Brushes.Black, 10, "Numero de Autorizacion", 450, 350, 0, false, false, true);

                    this.texto(e, Brushes.Black, 10, Var.nitemisor, 50, 450, -18, false, false, false);
                    texto(e, Brushes.Black, 10, docu.certificacion.guid, 450, 350, 0, false, false, true);

                    this.texto(e, Brushes.Black, 10, Var.direccion, 50, 450, -18, false, false, false);

                    // The positive es of 10 leaves a small gap after the serie line, before the
                    // client block.
                    texto(e, Brushes.Black, 10, "Serie: " + docu.certificacion.serie + "   Numero:" + docu.certificacion.numero, 450, 350, 10f, false, false, true);

                    this.texto(e, Brushes.Black, 10, docu.cliente.nit, 50, 450, 0, false, true, false);
                    this.texto(e, Brushes.Black, 10, docu.cliente.cliente, 50, 450, -12, false, true, false);

                    texto(e, Brushes.Black, 10, "Certificado:" + docu.certificacion.certificacion, 450, 350, -5f, false, false, true);

                    this.texto(e, Brushes.Black, 10, docu.cliente.direccion, 50, 450, -12, false, true, false);

                    texto(e, Brushes.Black, 10, "Emitido:" + docu.certificacion.emision, 450, 350, 10f, false, false, true);
                }
                else
                {
                    // Single column, with only the emission date on the right.
                    this.texto(e, Brushes.Black, 10, Var.nombreemisor, 50, 450, 0, false, true, false);
                    this.texto(e, Brushes.Black, 10, Var.nombre, 50, 450, 0, false, false, false);

                    this.texto(e, Brushes.Black, 10, Var.nitemisor, 50, 450, 0, false, false, false);

                    this.texto(e, Brushes.Black, 10, Var.direccion, 50, 450, 10, false, false, false);


                    this.texto(e, Brushes.Black, 10, docu.cliente.nit, 50, 450, 0, false, true, false);
                    this.texto(e, Brushes.Black, 10, docu.cliente.cliente, 50, 450, 0, false, true, false);

                    this.texto(e, Brushes.Black, 10, docu.cliente.direccion, 50, 450, -12, false, true, false);
                    texto(e, Brushes.Black, 10, "Emitido:" + docu.certificacion.emision, 450, 350, 10f, false, false, true);
                }



                // Separator from x 50 to x 800 (width 750), half a unit thick.
                this.linea(e, 50, espaciado, 750, 0.5f, LIGHT_BLUE);

                this.espaciado = espaciado + 20;
                // ultimaposy is the table box height, chosen so the box bottom sits at a fixed y.
                // linea1 is taken from this same espaciado, so bottom = linea1 + 870 - linea1 =
                // 870. For example, a cursor at 300 gives a height of 570 and a bottom at 870.
                float ultimaposy = 870 - espaciado;
                if (t != 1)
                {
                    // Non-invoice pages have no QR code or footer box, so their table reaches y
                    // 940 instead.
                    ultimaposy += 70;

                }

                // linea1 is the top edge of the table box; the header labels sit 5 below it, at
                // plinea2.
                float linea1 = espaciado;
                espaciado = espaciado + 5;
                float plinea2 = espaciado;
                // With no Impuesto column, the price columns move right by 100. This matches
                // caja_tabla, which drops the divider at x 400 for tipo other than 1.
                int cori = 0;
                if (t != 1)
                {
                    cori = 100;

                }

                // Each header cell is drawn at plinea2 and the cursor is then restored, so all
                // labels share one row.
                this.texto(e, Brushes.Black, 11, "No.", 55, 450, 0, false, true, false);
                espaciado = plinea2;

                this.texto(e, Brushes.Black, 11, "B/S.", 120, 450, 0, false, true, false);
                espaciado = plinea2;
                this.texto(e, Brushes.Black, 11, "Cant.", 180, 450, -12, false, true, false);
                espaciado = plinea2;
                this.texto(e, Brushes.Black, 11, "Descripcion", 250, 450, 0, false, true, false);
                espaciado = plinea2;
                this.texto(e, Brushes.Black, 11, "P. Unitario", 410 + cori, 450, 0, false, true, false);
                espaciado = plinea2;
                this.texto(e, Brushes.Black, 11, "Descuento", 510 + cori, 450, 0, false, true, false);
                espaciado = plinea2;
                this.texto(e, Brushes.Black, 11, "Total", 610 + cori, 450, 0, false, true, false);
                espaciado = plinea2;
                if (t == 1)
                {
                    this.texto(e, Brushes.Black, 11, "Impuesto", 710, 450, 0, false, true, false);
                }
                // In an invoice, the Impuesto label has already advanced the cursor by its own
                // height without a restore, so only 20 is added. Other types are still at plinea2
                // and add 40. Both land the first row below the header line at linea1 + 40.
                if (t == 1)
                {
                    espaciado = espaciado + 20;

                }
                else
                {
                    espaciado = espaciado + 40;
                }



                // AGREGAR ITEMS || ARTICULOS FACTURADOS
                int des = 180;
                // Description column width: 180 between the dividers at 230 and 400 for invoices,
                // and 280 up to 500 otherwise.
                if (t != 1)
                {
                    des = 280;
                }
                // The first item index on this page, used by the overflow rule below.
                int primero = this.indice;
                for (int item = this.indice; item < docu.items.Count; item++)
                {
                    Item doc = docu.items[item];

                    plinea2 = espaciado;
                    // Row height is the wrapped description height, since the description is the
                    // cell expected to span several lines. tes is where the row would end.
                    float ncm = medirTexto(e, 11, doc.descripcion, des);
                    float tes = espaciado + ncm;
                    // apTabla is the box bottom plus 30: 900 for invoices and 970 otherwise. For
                    // example, an invoice row starting at 820 with a 40-high description ends at
                    // 860 and is printed.
                    float apTabla = ultimaposy + linea1 + 30;


                    // Every numeric cell is drawn at plinea2. The description goes last, so its
                    // wrapped height is what moves espaciado to the next row's top.
                    if (tes < apTabla)
                    {
                        cori = 0;
                        if (t != 1)
                        {
                            cori = 100;
                        }
                        this.texto(e, Brushes.Black, 11, num.ToString(), 60, 450, 0, false, false, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, doc.tipo, 130, 450, 0, false, false, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, doc.cantidad.ToString(), 190, 450, -12, false, false, false);

                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(doc.unitario), 410 + cori, 450, 0, false, false, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(doc.descuento), 510 + cori, 450, 0, false, false, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(doc.total), 610 + cori, 450, 0, false, false, false);
                        espaciado = plinea2;
                        if (t == 1)
                        {
                            this.texto(e, Brushes.Black, 11, dinero(doc.impuesto), 710, 450, 0, false, false, false);
                            espaciado = plinea2;
                        }

                        // Must stay the last call in the row; moving it earlier would leave later
                        // cells starting below the description.
                        this.texto(e, Brushes.Black, 11, doc.descripcion, 232f, des, 0, false, false, false);
                        // Amounts are added only when a row is drawn, so a row deferred to the
                        // next page is counted once.
                        totaldescuento += doc.descuento;
                        subtotaldescuento += doc.descuento;

                        total += doc.total;
                        subtotal += doc.total;

                        totalimpuesto += doc.impuesto;
                        subtotalimpuesto += doc.impuesto;


                        // Advancing indice marks this row as done for the following pages.
                        indice++;
                        num++;

                    }
                    else
                    {
                        // Past the normal limit, a row is still printed if it ends above 970, or
                        // if it is the first row of the page, which no page can hold. Any other
                        // row that does not fit leaves indice unchanged, so it is printed on the
                        // next page.
                        if (tes < 970 || item == primero)
                        {

                            // Same drawing and accumulation as the fitting branch above.
                            cori = 0;
                            if (t != 1)
                            {
                                cori = 100;
                            }
                            this.texto(e, Brushes.Black, 11, num.ToString(), 60, 450, 0, false, false, false);
                            espaciado = plinea2;
                            this.texto(e, Brushes.Black, 11, doc.tipo, 130, 450, 0, false, false, false);
                            espaciado = plinea2;
                            this.texto(e, Brushes.Black, 11, doc.cantidad.ToString(), 190, 450, -12, false, false, false);

                            espaciado = plinea2;
                            this.texto(e, Brushes.Black, 11, dinero(doc.unitario), 410 + cori, 450, 0, false, false, false);
                            espaciado = plinea2;
                            this.texto(e, Brushes.Black, 11, dinero(doc.descuento), 510 + cori, 450, 0, false, false, false);
                            espaciado = plinea2;
                            this.texto(e, Brushes.Black, 11, dinero(doc.total), 610 + cori, 450, 0, false, false, false);
                            espaciado = plinea2;

                            if (t == 1)
                            {
                                this.texto(e, Brushes.Black, 11, dinero(doc.impuesto), 710, 450, 0, false, false, false);
                                espaciado = plinea2;
                            }
                            this.texto(e, Brushes.Black, 11, doc.descripcion, 232f, des, 0, false, false, false);
                            totaldescuento += doc.descuento;
                            subtotaldescuento += doc.descuento;

                            total += doc.total;
                            subtotal += doc.total;

                            totalimpuesto += doc.impuesto;
                            subtotalimpuesto += doc.impuesto;

                            indice++;
                            num++;
                        }
                        else
                        {
                            // Stops filling this page; indice still points at this row, so the
                            // next PrintPage call starts with it.
                            break;
                        }

                    }


                }


                // VERIFICAR CANTIDAD DE ARTICULOS FACTURADOS
                // Rows that end inside the totals band (40 above the box bottom) send the totals
                // to a page of their own.
                bool nx = indice >= docu.items.Count && espaciado <= ultimaposy + linea1 - 40;
                // The limit ultimaposy + linea1 - 40 is 830 for invoices and 900 otherwise, the
                // top of the totals band that caja_tabla draws. For example, if an invoice's last
                // row ends at 845, nx is false and this page prints subtotals. The next page then
                // prints only the header, the loop draws nothing, and the totals appear there.
                if (nx)
                {
                    caja_tabla(e, 50, linea1, 750, ultimaposy, LIGHT_BLUE, 1, t);
                    if (t == 1)
                    {
                        // 838 falls inside the 830 to 870 totals band.
                        espaciado = 838;

                        plinea2 = espaciado;
                        // The label sits under P. Unitario, and the sums line up under Descuento,
                        // Total and Impuesto.
                        this.texto(e, Brushes.Black, 11, "Totales", 410, 450, 0, false, true, false);

                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(totaldescuento), 510, 450, 0, false, true, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(total), 610, 450, 0, false, true, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(totalimpuesto), 710, 450, 0, false, true, false);


                        // Cargar imagen
                        using (System.Drawing.Image imeg = System.Drawing.Image.FromFile(
                System.AppDomain.CurrentDomain.BaseDirectory + "\\qr.png"
))
                        {
                            // Rectángulo destino (x, y, ancho, alto)
                            RectangleF destRect = new RectangleF(50, 890, 130, 130);

                            // Dibujar imagen
                            e.Graphics.DrawImage(imeg, destRect);
                        }

                        // Dibujar caja inferior
                        caja_abajo(e, 200, 900, 600, 80, LIGHT_BLUE);


                        // 905 puts the first footer line in the top strip, 900 to 930, of the box
                        // drawn just above.
                        espaciado = 905;

                        this.texto(e, Brushes.Black, 12, Var.mensaje1, x: 210, ancho: 450, es: 0, centrar: false, negrita: true, derecha: false);

                        espaciado = espaciado + 10;
                        // Var.corpo equal to 1 picks one certifier name and NIT pair, and any
                        // other value picks the other. The layout is the same in both: a left line
                        // with es -18, then a right-column line at x 580 on the same row.
                        if (Var.corpo == 1)
                        {
                            this.texto(e, Brushes.Black, 10, "Certifcador: CORPOSISTEMAS S.A", x: 210, ancho: 450, es: -18, centrar: false, negrita: false, derecha: false);

                            this.texto(e, Brushes.Black, 10, "Generado por:", x: 580, ancho: 250, es: 0, centrar: false, negrita: false, derecha: false);
                            this.texto(e, Brushes.Black, 10, "NIT: 108151654", x: 210, ancho: 450, es: -18, centrar: false, negrita: false, derecha: false);
                            this.texto(e, Brushes.Black, 10, Var.nombreusuario, x: 580, ancho: 250, es: 0, centrar: false, negrita: false, derecha: false);

                        }
                        else
                        {
                            this.texto(e, Brushes.Black, 10, "Certifcador: INFILE S.A.", x: 210, ancho: 450, es: -18, centrar: false, negrita: false, derecha: false);

                            this.texto(e, Brushes.Black, 10, "Generado por:", x: 580, ancho: 250, es: 0, centrar: false, negrita: false, derecha: false);
                            this.texto(e, Brushes.Black, 10, "NIT: 12521337", x: 210, ancho: 450, es: -18, centrar: false, negrita: false, derecha: false);
                            this.texto(e, Brushes.Black, 10, Var.nombreusuario, x: 580, ancho: 250, es: 0, centrar: false, negrita: false, derecha: false);

                        }
                        // Extra gap before the two notice lines.
                        espaciado = espaciado + 20;
                        this.texto(e, Brushes.Black, 10, "NO SE ACEPTAN CAMBIOS O DEVOLUCIÓNES. ", x: 210, ancho: 450, es: 0, centrar: false, negrita: false, derecha: false);

                        this.texto(e, Brushes.Black, 10, "NO CUBRIMOS GARANTÍA POR PRODUCTOS ELECTRICOS.", x: 210, ancho: 650, es: 0, centrar: false, negrita: false, derecha: false);


                    }
                    else
                    {
                        // 910 falls inside the 900 to 940 band; the sums shift one column right
                        // because there is no tax column.
                        espaciado = 910;

                        plinea2 = espaciado;
                        this.texto(e, Brushes.Black, 11, "Totales", 510, 450, 0, false, true, false);

                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(totaldescuento), 610, 450, 0, false, true, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(total), 710, 450, 0, false, true, false);


                        // Footer lines stack downward from 950 at x 50, each advancing by its own
                        // height.
                        espaciado = 950;


                        this.texto(e, Brushes.Black, 10, "Generado por: ", x: 50, ancho: 450, es: 0, centrar: false, negrita: false, derecha: false);
                        this.texto(e, Brushes.Black, 10, Var.nombreusuario, x: 50, ancho: 450, es: 0, centrar: false, negrita: false, derecha: false);


                        this.texto(e, Brushes.Black, 10, "NO SE ACEPTAN CAMBIOS O DEVOLUCIÓNES. ", x: 50, ancho: 450, es: 0, centrar: false, negrita: false, derecha: false);

                        this.texto(e, Brushes.Black, 10, "NO CUBRIMOS GARANTÍA POR PRODUCTOS ELECTRICOS.", x: 50, ancho: 650, es: 0, centrar: false, negrita: false, derecha: false);

                        // The italic note is added for every type except 2, including values
                        // outside 1 to 3.
                        if (t != 2)
                        {
                            cursiva(e, Brushes.Black, 10, "Documento provisional, Exija su factura al cancelar la totalidad de su producto o servicios", x: 50, ancho: 650, es: 0, centrar: false);

                        }

                    }



                    // Ends the print job after the page that carries the totals.
                    e.HasMorePages = false;
                }
                else
                {
                    // Continuation pages use a taller box. Invoices get ultimaposy + 150 (bottom
                    // 870 + 150 = 1020) and other types ultimaposy + 80 (940 + 80 = 1020). Both
                    // put the band line at 980, so the subtotal row at 990 falls inside it.
                    if (t == 1)
                    {
                        caja_tabla(e, 50, linea1, 750, ultimaposy + 150, LIGHT_BLUE, 1, t);

                    }
                    else
                    {
                        caja_tabla(e, 50, linea1, 750, ultimaposy + 80, LIGHT_BLUE, 1, t);
                    }

                    espaciado = 990;
                    plinea2 = espaciado;
                    if (t == 1)
                    {
                        this.texto(e, Brushes.Black, 11, "Subtotales", 410, 450, 0, false, true, false);

                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(subtotaldescuento), 510, 450, 0, false, true, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(subtotal), 610, 450, 0, false, true, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(subtotalimpuesto), 710, 450, 0, false, true, false);
                    }
                    else
                    {
                        this.texto(e, Brushes.Black, 11, "Subtotales", 510, 450, 0, false, true, false);

                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(subtotaldescuento), 610, 450, 0, false, true, false);
                        espaciado = plinea2;
                        this.texto(e, Brushes.Black, 11, dinero(subtotal), 710, 450, 0, false, true, false);
                        espaciado = plinea2;

                    }
                    // Requests another page; the handler runs again and resumes from indice.
                    e.HasMorePages = true;
                }
            };

            // 3. Escoger impresora
            document.PrinterSettings.PrinterName = impresora;

            // 4. Imprimir
            document.Print();
        }




        // METOD || CUADRO ABAJO
        public void caja_abajo(PrintPageEventArgs e, float x, float y, float w, float h, Brush color, float grosor = 1)
        {
            // Three horizontals: the top edge, a divider 30 below it marking a header strip, and
            // the bottom at y + h, plus the two sides. The footer call spans x 200 to 800 and y
            // 900, 930 and 980.
            linea(e, x, y, w, grosor, color);
            linea(e, x, y + 30, w, grosor, color);
            linea(e, x, y + h, w, grosor, color);

            // Líneas verticales
            lineaV(e, x, y, h, grosor, color);
            lineaV(e, x + w, y, h, grosor, color);

        }

        // METOD || CUADRO TABLA
        public void caja_tabla(PrintPageEventArgs e, float x, float y, float w, float h, Brush color, float grosor = 1, int tipo = 1)
        {
            // Horizontals at the top, at y + 40 under the header labels, at y + h - 40 on top of
            // the totals band, and at the bottom.
            linea(e, x, y, w, grosor, color);
            linea(e, x, y + 40, w, grosor, color);
            linea(e, x, y + h - 40, w, grosor, color);
            linea(e, x, y + h, w, grosor, color);

            // Líneas verticales
            lineaV(e, x, y, h, grosor, color);
            // With x at 50 these dividers fall at 110, 170 and 230, bounding the No., B/S. and
            // Cant. columns.
            lineaV(e, x + 60, y, h, grosor, color);
            lineaV(e, x + 120, y, h, grosor, color);
            lineaV(e, x + 180, y, h, grosor, color);
            if (tipo == 1)
            {
                // These positions come from w alone, not x + w. With the w of 750 used here they
                // give 400, 500, 600 and 700, matching the text columns. Only tipo 1 gets the 400
                // divider that closes the narrower description column.
                lineaV(e, w - 350, y, h, grosor, color);

            }
            lineaV(e, w - 250, y, h, grosor, color);
            lineaV(e, w - 150, y, h, grosor, color);
            lineaV(e, w - 50, y, h, grosor, color);
            lineaV(e, x + w, y, h, grosor, color);

        }
        /// <summary>
        /// Vertical line from y down to y + alto, drawn with a pen that is disposed after the call.
        /// </summary>
        public void lineaV(PrintPageEventArgs e, float x, float y, float alto, float grosor = 1, Brush color = null)
        {
            using (Pen pen = new Pen(System.Drawing.Color.Black, grosor))
            {
                pen.Alignment = PenAlignment.Inset; // evita desbordes
                e.Graphics.DrawLine(pen, x, y, x, y + alto);
            }
        }
        /// <summary>
        /// Horizontal line from x to x + ancho; a null brush falls back to black.
        /// </summary>
        private void linea(PrintPageEventArgs e, float x, float y, float ancho, float grosor = 1, Brush color = null)
        {
            Pen pen = new Pen(color ?? Brushes.Black, grosor);
            e.Graphics.DrawLine(pen, x, y, x + ancho, y);
        }

        // METOD TEXTO DE IMPRESION
        private void texto(PrintPageEventArgs e, Brush color, int tamañoFuente, string texto,
            float x = 0, float ancho = 0, float es = 20, bool centrar = false, bool negrita = false, bool derecha = false)
        {
            // Arial at the given size, bold when negrita is set.
            FontStyle fontS = negrita ? FontStyle.Bold : FontStyle.Regular;
            Font fuente = new Font("Arial", tamañoFuente, fontS);
            // The width ancho is the wrapping width and x is the left edge; the top is the current
            // cursor.
            RectangleF rect = new RectangleF(x, espaciado, ancho, 0);
            StringFormat format = new StringFormat();
            if (centrar)
            {
                format.Alignment = StringAlignment.Center;
            }
            // Checked after centrar, so right alignment wins when both flags are set.
            if (derecha)
            {
                format.Alignment = StringAlignment.Far;
            }

            e.Graphics.DrawString(texto, fuente, color, rect, format);

            // Measured at the same width as the drawing, so wrapped text advances the cursor by
            // all its lines. es is then added: a positive value adds a gap, a negative one pulls
            // the next line back up.
            SizeF textSize = e.Graphics.MeasureString(texto, fuente, (int)rect.Width);
            espaciado += textSize.Height + es;
        }
        private float medirTexto(PrintPageEventArgs e, int tamañoFuente, string texto, float ancho)
        {
            // Same font and width rule as a regular texto call, so the measured height matches how
            // the description is later drawn.
            Font fuente = new Font("Arial", tamañoFuente, FontStyle.Regular);
            RectangleF rect = new RectangleF(0, 0, ancho, 0);
            // A blank description is measured as a single space, so it still reserves one line of
            // height.
            return e.Graphics.MeasureString(string.IsNullOrWhiteSpace(texto) ? " " : texto, fuente, (int)rect.Width).Height;
        }
        // METOD TEXTO DE IMPRESION
        private void cursiva(PrintPageEventArgs e, Brush color, int tamañoFuente, string texto,
            float x = 0, float ancho = 0, float es = 20, bool centrar = false)
        {
            // Italic counterpart of texto, with no right-alignment option; it advances the cursor
            // the same way.
            FontStyle fontS = FontStyle.Italic;
            Font fuente = new Font("Arial", tamañoFuente, fontS);
            RectangleF rect = new RectangleF(x, espaciado, ancho, 0);
            StringFormat format = new StringFormat();
            if (centrar)
            {
                format.Alignment = StringAlignment.Center;
            }

            e.Graphics.DrawString(texto, fuente, color, rect, format);

            SizeF textSize = e.Graphics.MeasureString(texto, fuente, (int)rect.Width);
            espaciado += textSize.Height + es;
        }



        // METOD DINERO || RETORNAR FORMATO ECUARIO DECIMALES Y MONEDA
        public string dinero(double monto)
        {
            // Two fixed decimals with no grouping, prefixed by Var.moneda and a space. For
            // example, 1234.5 becomes the currency text followed by 1234.50, using the current
            // culture's decimal separator.
            return Var.moneda + " " + monto.ToString("F2");
        }
    }
}
