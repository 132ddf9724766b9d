/*
 * Prints a Documento page by page through a System.Drawing PrintPageEventArgs handler, which lays
 * out a header, an item table and totals. generar attaches the handler and starts printing, and
 * the printing system raises the handler once per page for as long as it sets HasMorePages to
 * true. Each call draws the logo, footer bar, header block and column headings, then places items
 * starting from the indice field. The espaciado field is a vertical cursor that texto moves down
 * after every string, so callers reset it to a saved row top when cells share one row. A page
 * whose items run out ends with totals and the closing block; any other page ends with subtotals
 * and requests another page.
 */
using SYNORIO.Entidades.Clases;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

namespace SYNORIO.Formatos
{
    internal class Carta_Nuevo
    {

        /// <summary>
        /// Vertical cursor in page units, hundredths of an inch by default for print graphics.
        /// texto reads it as the top of the next string and then adds that string's height plus its
        /// spacing argument.
        /// </summary>
        private float espaciado = 0f;
        /// <summary>
        /// Index of the next item to print. Because it is a field, it keeps its value between
        /// PrintPage calls, which lets each page resume where the last one stopped. Skipped items
        /// also advance it.
        /// </summary>
        private int indice = 0;
        private int num = 1;
        private Color color = ColorTranslator.FromHtml("#003E5F");
        /// <summary>
        /// Running sums added for every printed item. The subtotal fields grow alongside the totals
        /// and are not reset per page in this class, so a page's Subtotales row shows the sum of
        /// all items printed up to that page.
        /// </summary>
        private double totaldescuento = 0, total = 0, totalimpuesto = 0, subtotaldescuento = 0, subtotal = 0, subtotalimpuesto = 0;
        PrintDocument document;
        /// <summary>
        /// Builds the print job and prints it to the named printer. Print raises the PrintPage
        /// handler below once per page until the handler sets HasMorePages to false.
        /// </summary>
        public void generar(string impresora, Documento docu, Formato formato)
        {
            int fuente = formato.fuente;
            document = new PrintDocument();
            // With zero margins, every coordinate below is measured from the page edge.
            document.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            double pesototal = 0;
            // pagina and pesototal are locals captured by the handler, so their values carry over
            // from one page to the next.
            int pagina = 1;
            document.PrintPage += delegate (object sender, PrintPageEventArgs e)
            {
                // Each page restarts the cursor 50 units from the top. indice and the totals are
                // not reset here.
                espaciado = 50;
                Brush negro = new SolidBrush(color);
                string titulo = "";
                string nu = "";
                int tipo = docu.tipo;
                if (docu.numero != null)
                {
                    nu = "No. " + docu.numero;
                }
                // Existence is checked on formato.logo, and the image is loaded from the same path.
                if (File.Exists(formato.logo))
                {
                    // The logo fills a 200 by 100 box at the top right, at x 600 to 800 and y 30
                    // to 130, and is stretched to that box.
                    Image image = Image.FromFile(formato.logo);
                    RectangleF drawRect = new RectangleF(600, 30, 200, 100);
                    e.Graphics.DrawImage(image, drawRect);
                }
                // The footer bar is drawn before everything else, so the white telephone and page
                // text drawn at y 1030 at the end of the handler appear on top of it.
                footer(e);
                // A tipo outside 1 to 4 leaves the title empty. For 3 and 4, nu is empty when
                // docu.numero is null, so only the word is printed.
                switch (tipo)
                {
                    case 1:
                        titulo = "Factura";
                        break;
                    case 2:
                        titulo = "Factura Cambiaria";
                        break;
                    case 3:
                        titulo = "Comprobante " + nu;
                        break;
                    case 4:
                        titulo = "Cotizacion " + nu;
                        break;
                }
                this.texto(e, Brushes.Black, 15, titulo, 50, 450, 0, false, true);
                if (tipo == 1)
                {
                    this.texto(e, Brushes.Black, 12, "Documento Tributario Electrónico", 50, 450, 0, false);
                }
                else
                {
                    this.texto(e, Brushes.Black, 12, "", 50, 450, 0, false);
                }
                espaciado += 20;
                if (tipo == 1)
                {
                    // The left column starts at x 50 and is 450 wide. Right-column strings start
                    // at x 450, are 350 wide and right-aligned, so they end at x 800. A negative
                    // last argument pulls the cursor back up after a left string, so the following
                    // right-column string lands on about the same row.
                    this.texto(e, Brushes.Black, 10, Var.nombreemisor, 50, 450, 0, false, true);
                    this.texto(e, Brushes.Black, 10, Var.nombre, 50, 450, -18);
                    this.texto(e, Brushes.Black, 10, "Numero de Autorizacion", 450, 350, 0, false, false, true);
                    this.texto(e, Brushes.Black, 10, Var.nitemisor, 50, 450, -18, false, true);
                    this.texto(e, Brushes.Black, 10, docu.certificacion.guid, 450, 350, 0, false, false, true);
                    this.texto(e, Brushes.Black, 10, Var.direccion, 50, 450, -18);
                    this.texto(e, Brushes.Black, 10, "Serie: " + docu.certificacion.serie + "   Numero:" + docu.certificacion.numero, 450, 350, 10, false, false, true);
                    this.texto(e, Brushes.Black, 10, docu.cliente.nit, 50, 450, 0, false, true);
                    this.texto(e, Brushes.Black, 10, docu.cliente.cliente, 50, 450, -12, false, true);
                    this.texto(e, Brushes.Black, 10, "Certificado:" +docu.certificacion.certificacion, 450, 350, -5, false, false, true);
                    this.texto(e, Brushes.Black, 10, docu.cliente.direccion, 50, 450, -12, false, true);
                    this.texto(e, Brushes.Black, 10, "Emitido:" + docu.certificacion.emision, 450, 350, 10, false, false, true);
                }
                else
                {
                    // This block has a single column apart from the emission line. Every line
                    // stacks below the previous one, with an extra 10 units after the issuer
                    // address to separate the issuer from the client.
                    this.texto(e, Brushes.Black, 10, Var.nombreemisor, 50, 450, 0, false, true);
                    this.texto(e, Brushes.Black, 10, Var.nombre, 50, 450, 0);
                    this.texto(e, Brushes.Black, 10, Var.nitemisor, 50, 450, 0);
                    this.texto(e, Brushes.Black, 10, Var.direccion, 50, 450, 10);
                    this.texto(e, Brushes.Black, 10, docu.cliente.nit, 50, 450, 0, false, true);
                    this.texto(e, Brushes.Black, 10, docu.cliente.cliente, 50, 450, 0, false, true);
                    this.texto(e, Brushes.Black, 10, docu.cliente.direccion, 50, 450, -12, false, true);               
                    this.texto(e, Brushes.Black, 10, "Emitido:" + docu.certificacion.emision, 450, 350, 10, false, false, true);

                }

                // The divider line follows the header, so its y depends on how tall the header
                // text measured.
                linea(e, 50, espaciado, 750, 0.5f, negro);
                espaciado += 20;
                // alt is the table height measured from ini, the current cursor. So the table
                // bottom ini + alt is y 870 for tipo 1, or 940 for the others, which lack the QR
                // block.
                float alt = 870 - espaciado;
                if (tipo != 1)
                {
                    alt += 70;
                }
                float ini = espaciado;
                espaciado += 5;
                float misma = espaciado;
                // Headings for the optional left columns advance pos rightward by each column's
                // width: No. 30, Tipo 42, Cant. 55. Then comes Descripcion. Every heading resets
                // espaciado to misma so all of them share one row.
                int pos = 52;
                if (formato.numero == 1)
                {
                    this.texto(e, Brushes.Black, 10, "No.", pos, 450, 0,false,true);
                    espaciado = misma;
                    pos += 30;
                }
                if (formato.bs==1)
                {
                    this.texto(e, Brushes.Black, 10, "Tipo", pos, 450, 0, false, true);
                    espaciado = misma;
                    pos += 42;
                }
                
                    this.texto(e, Brushes.Black, 10, "Cant.", pos, 450, 0, false, true);
                    espaciado = misma;
                    pos += 55;

                this.texto(e, Brushes.Black, 10, "Descripcion", pos, 450, 0, false, true);
                espaciado = misma;
                // Right-side headings are placed from x 730 leftward in steps of 95, 95, 87 and
                // 55. With every option on, Impuesto is at 710, Total at 635, Descuento at 540, P.
                // Unitario at 453 and Peso at 398.
                pos = 730;
                if (formato.impuesto == 1)
                {
                    this.texto(e, Brushes.Black, 10, "Impuesto", pos -20, 450, 0, false, true);
                    espaciado = misma;
                    pos -= 95;
                }
                
                this.texto(e, Brushes.Black, 10, "Total", pos, 450, 0, false, true);
                espaciado = misma;
                pos -= 95;
                if (formato.descuento == 1)
                {
                    this.texto(e, Brushes.Black, 10, "Descuento", pos, 450, 0, false, true);
                    espaciado = misma;
                    pos -= 87;
                }
                this.texto(e, Brushes.Black, 10, "P. Unitario", pos, 90, 0, false, true);
                espaciado = misma;
                pos -= 55;
                if (formato.peso == 1)
                {
                    this.texto(e, Brushes.Black, 10, "Peso", pos, 150, 0, false, true);
                    espaciado = misma;
                }

                // The first item row starts 35 units below ini for tipo 1, or 55 for the others,
                // which clears the header line that caja_tabla draws at ini + 30.
                if (tipo == 1)
                {
                    espaciado += 30;
                }
                else
                {
                    espaciado += 50;
                }
                // posicion descripcion +largo
                int poslarg = 530;
                // The Descripcion width starts at 530, and each enabled optional column takes part
                // of it. With all five on: 530 - 28 - 40 - 95 - 82 - 60 = 225.
                if (formato.numero==1)
                {
                    poslarg -= 28;
                }
                if(formato.bs==1)
                {
                    poslarg -= 40;
                }
                if (formato.impuesto == 1)
                {
                    poslarg -= 95;
                }
                if (formato.descuento == 1)
                {
                    poslarg -= 82;
                }
                if (formato.peso == 1)
                {
                    poslarg -= 60;
                }
                // The loop starts at indice, not 0, so a later page continues with the first item
                // that did not fit on the page before.
                for (int r = indice; r < docu.items.Count; r++)
                {
                    SYNORIO.Entidades.Clases.Item item = docu.items[r];
                    // For tipo 1, items flagged omitir are skipped, but indice still moves past
                    // them. The No. column shows indice + 1, so its numbering counts skipped items
                    // too.
                    if (docu.tipo == 1 && item.omitir)
                    {
                        indice++;
                        continue;
                    }
                    misma = espaciado;
                    // Row height comes from wrapping the description at 11 points in the
                    // description width. The same height advances the cursor after the row,
                    // whatever fuente is used for drawing.
                    float valortext = medirTexto(e, 11, item.descripcion, poslarg);
                    float sumaalt = espaciado + valortext;
                    // The limit for a row's bottom edge: for a non-last item it is 30 below the
                    // table bottom, which is 900 for tipo 1. The last item must end above ini +
                    // alt, which is 870 for tipo 1 and 940 otherwise.
                    float diferencialt = ini + alt + 30;
                    bool ultimo = false;
                    if (r == docu.items.Count - 1)
                    {
                        ultimo = true;
                        diferencialt = ini + alt;
                    }
                    // First placement test. The columns use the same x steps as the headings: from
                    // 50 rightward by 28, 40 and 55, and from 730 leftward by 95, 95, 87 and 55.
                    if (sumaalt < diferencialt)
                    {
                        
                        // Each cell resets espaciado to misma so all cells sit on the row's top
                        // line. The row then advances by valortext alone.
                        pos = 50;
                        if (formato.numero==1)
                        {
                            texto(e, Brushes.Black, fuente, (indice + 1).ToString(), pos, 30, 0, true);
                            espaciado = misma;
                            pos += 28;
                        }
                        if(formato.bs==1)
                        {
                            texto(e, Brushes.Black, fuente, item.tipo, pos, 30, 0, true);
                            espaciado = misma;
                            pos+= 40;
                        }
                        
                            texto(e, Brushes.Black, fuente, item.cantidad.ToString(), pos, 50, 0, true);
                            espaciado = misma;
                            pos += 55;
                        
                        this.texto(e, Brushes.Black, fuente, item.descripcion, pos, poslarg, 0);
                        
                        espaciado = misma;
                        // Money cells are positioned from their left x with width 450. They are
                        // not right-aligned under their headings.
                        pos = 730;
                        if (formato.impuesto== 1)
                        {
                            this.texto(e, Brushes.Black, fuente, dinero(item.impuesto), pos, 450, 0);
                            espaciado = misma;
                            pos -= 95;
                        }
                        this.texto(e, Brushes.Black, fuente, dinero(item.total), pos, 450, 0);
                        espaciado = misma;
                        pos -= 95;
                        if (formato.descuento == 1)
                        {
                            this.texto(e, Brushes.Black, fuente, dinero(item.descuento), pos, 450, 0);
                            espaciado = misma;
                            pos -= 87;
                        }
                        this.texto(e, Brushes.Black, fuente, dinero(item.unitario), pos, 450, 0);
                        espaciado = misma;
                        pos -= 55;
                        if (formato.peso == 1)
                        {
                            this.texto(e, Brushes.Black, fuente, item.peso.ToString("F2"), pos, 450, 0);
                            espaciado = misma;
                        }
                        // Totals, subtotals, the weight total and indice are updated only when a
                        // row is actually drawn. A row that breaks to the next page is counted
                        // once, on the page where it prints.
                        espaciado += valortext;
                        totaldescuento += item.descuento;
                        subtotaldescuento += item.descuento;
                        total += item.total;
                        subtotal += item.total;
                        totalimpuesto += item.impuesto;
                        subtotalimpuesto += item.impuesto;
                        indice++;
                        num++;
                        pesototal += item.peso;
                    }
                    else
                    {
                        // Second test for a row that missed the first limit: a non-last item may
                        // still extend to y 970, just above the subtotal row at 990 to 1020 on a
                        // continuing page. The last item is never let through here, so it moves to
                        // a new page rather than overlap the totals row.
                        float valortext2 = medirTexto(e, 11, item.descripcion, poslarg);
                        float sumaalt2 = espaciado + valortext2;
                        // Example for tipo 1: a non-last row from 880 to 940 fails the limit of
                        // 900 but passes 970 and is drawn. A last row ending at 880 fails both
                        // tests, so the loop breaks and indice stays below the item count.
                        if (sumaalt2 < 970 && !ultimo)
                        {
                            pos = 50;
                            if (formato.numero == 1)
                            {
                                texto(e, Brushes.Black, fuente, (indice + 1).ToString(), pos, 30, 0, true);
                                espaciado = misma;
                                pos += 28;
                            }
                            if (formato.bs == 1)
                            {
                                texto(e, Brushes.Black, fuente, item.tipo, pos, 30, 0, true);
                                espaciado = misma;
                                pos += 40;
                            }

                            texto(e, Brushes.Black, fuente, item.cantidad.ToString(), pos, 50, 0, true);
                            espaciado = misma;
                            pos += 55;

                            this.texto(e, Brushes.Black, fuente, item.descripcion, pos, poslarg, 0);

                            espaciado = misma;
                            pos = 730;
                            if (formato.impuesto == 1)
                            {
                                this.texto(e, Brushes.Black, fuente, dinero(item.impuesto), pos, 450, 0);
                                espaciado = misma;
                                pos -= 95;
                            }
                            this.texto(e, Brushes.Black, fuente, dinero(item.total), pos, 450, 0);
                            espaciado = misma;
                            pos -= 95;
                            if (formato.descuento == 1)
                            {
                                this.texto(e, Brushes.Black, fuente, dinero(item.descuento), pos, 450, 0);
                                espaciado = misma;
                                pos -= 87;
                            }
                            this.texto(e, Brushes.Black, fuente, dinero(item.unitario), pos, 450, 0);
                            espaciado = misma;
                            pos -= 55;
                            if (formato.peso == 1)
                            {
                                this.texto(e, Brushes.Black, fuente, item.peso.ToString("F2"), pos, 450, 0);
                                espaciado = misma;
                            }
                            espaciado += valortext;
                            totaldescuento += item.descuento;
                            subtotaldescuento += item.descuento;
                            total += item.total;
                            subtotal += item.total;
                            totalimpuesto += item.impuesto;
                            subtotalimpuesto += item.impuesto;
                            indice++;
                            num++;
                            pesototal += item.peso;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // The page is final only when every item, skipped ones included, has been consumed
                // by the loop.
                bool pagfin = indice >= docu.items.Count;
                if (pagfin)
                {
                    // On the final page the table ends at ini + alt, and its bottom 30 units form
                    // the totals row. For tipo 1 that row is 840 to 870, with text at 845. For the
                    // others it is 910 to 940, with text at 917.
                    caja_tabla(formato, e, 50, ini, 750, alt, negro, 1, tipo);

                    if (tipo == 1)
                    {
                        // The totals sit in the same right-side x positions as the item cells,
                        // from 730 leftward in steps of 95. The Impuesto total is drawn only when
                        // that column is enabled.
                        espaciado = 845;
                        misma = espaciado;
                        this.texto(e, Brushes.Black, 11, "Totales", 60, 450, 0, false, true);
                        espaciado = misma;
                        pos = 730;
                        if (formato.impuesto == 1)
                        {
                            this.texto(e, Brushes.Black, 11, dinero(totalimpuesto), pos, 450, 0, false, true);
                            espaciado = misma;
                            pos -= 95;
                        }
                        this.texto(e, Brushes.Black, 11, dinero(total), pos, 450, 0, false, true);
                        espaciado = misma;
                        if (formato.descuento == 1)
                        {
                            
                            pos -= 95;
                            this.texto(e, Brushes.Black, 11, dinero(totaldescuento), pos, 450, 0, false, true);
                            espaciado = misma;
                        }
                        


                        // The QR image is read from qr.png in the application base directory every
                        // time a final tipo 1 page prints. It is drawn as a 130 by 130 square at x
                        // 50, y 890.
                        using (Image imag2 = Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + "\\qr.png"))
                        {
                            RectangleF drawRect12 = new RectangleF(50, 890, 130, 130);
                            e.Graphics.DrawImage(imag2, drawRect12);
                        }
                        // Framed box to the right of the QR, at x 200 to 800 and y 900 to 980,
                        // with an inner line at y 930. The message line goes above that inner
                        // line, and the certifier lines go below it.
                        caja_abajo(e, 200, 900, 600, 80, negro, 1);
                        espaciado = 905;
                        texto(e, Brushes.Black, 12, Var.mensaje1, 210, 450, 0, false, true);
                        espaciado += 10;
                        // Var.corpo chooses which of two fixed certifier name and NIT pairs is
                        // printed. The -18 spacing keeps each left string on the same row as the
                        // right-column string that follows it.
                        if (Var.corpo == 1)
                        {
                            texto(e, Brushes.Black, 10, "Certifcador: CORPOSISTEMAS S.A", 210, 450, -18);
                            texto(e, Brushes.Black, 10, "Generado por:", 580, 250, 0);
                            texto(e, Brushes.Black, 10, "NIT: 108151654", 210, 450, -18);
                            texto(e, Brushes.Black, 10, Var.nombreusuario, 580, 250, 0);
                        }
                        else
                        {
                            texto(e, Brushes.Black, 10, "Certifcador: INFILE S.A.", 210, 450, -18);
                            texto(e, Brushes.Black, 10, "Generado por:", 580, 250, 0);
                            texto(e, Brushes.Black, 10, "NIT: 12521337", 210, 450, -18);
                            texto(e, Brushes.Black, 10, Var.nombreusuario, 580, 250, 0);
                        }
                        espaciado += 20;
                        texto(e, Brushes.Black, 10, "Peso Total: " + pesototal.ToString("F2"), 210, 450, 0);

                    }
                    else
                    {
                        // Non-tipo 1 documents have no Totales label or QR block. Their totals row
                        // sits lower, matching the table that is 70 units taller.
                        espaciado = 917;
                        misma = espaciado;
                        
                        pos = 730;
                        if (formato.impuesto == 1)
                        {
                            this.texto(e, Brushes.Black, 11, dinero(totalimpuesto), pos, 450, 0, false, true);
                            espaciado = misma;
                            pos -= 95;
                        }
                        this.texto(e, Brushes.Black, 11, dinero(total), pos, 450, 0, false, true);
                        espaciado = misma;
                        if (formato.descuento == 1)
                        {
                            pos -= 95;
                            this.texto(e, Brushes.Black, 11, dinero(totaldescuento), pos, 450, 0, false, true);
                            espaciado = misma;
                        }
                        // The closing lines stack from y 950 downward.
                        espaciado = 950;
                        texto(e, Brushes.Black, 10, "Generado por: ", 50, 450, 0);
                        texto(e, Brushes.Black, 10, Var.nombreusuario, 50, 450, 0);
                        texto(e, Brushes.Black, 13, "Peso Total: " + pesototal.ToString("F2"), 50, 450, 0);

                    }
                    // Ends the job after this page.
                    e.HasMorePages = false;
                }
                else
                {
                    if (tipo == 1)
                    {
                        // Continuing pages stretch the table to y 1020 in both cases: 870 + 150
                        // for tipo 1, and 940 + 80 for the others. This puts the subtotal row at
                        // 990 to 1020, directly above the footer bar.
                        caja_tabla(formato, e, 50, ini, 750, alt + 150, negro,1,tipo);
                    }
                    else
                    {
                        caja_tabla(formato, e, 50, ini, 750, alt + 80, negro,1, tipo);
                    }
                        // The Subtotales label and its amounts share row 997 and use the same
                        // right-side x steps as the totals.
                        espaciado = 997;
                    misma = espaciado;
                    pos = 730;
                    this.texto(e, Brushes.Black, 11, "Subtotales", 60, 450, 0, false, true);
                    espaciado = misma;
                    if (formato.impuesto == 1)
                    {
                        this.texto(e, Brushes.Black, 11, dinero(subtotalimpuesto), pos, 450, 0, false, true);
                        espaciado = misma;
                        pos -= 95;
                    }
                    this.texto(e, Brushes.Black, 11, dinero(subtotal), pos, 450, 0, false, true);
                    espaciado = misma;
                    if (formato.descuento == 1)
                    {
                        pos -= 95;
                        this.texto(e, Brushes.Black, 11, dinero(subtotaldescuento), pos, 450, 0, false, true);
                        espaciado = misma;
                    }
                    // Requests another PrintPage call, which resumes from indice.
                    e.HasMorePages = true;
                }
                espaciado = 1030;
                
                // The telephone text is drawn in white on the dark footer bar, and only when
                // Var.telefonos has text.
                if (!Var.telefonos.Equals(""))
                {
                    this.texto(e, Brushes.White, 11,
                 "Telefono: " + Var.telefonos, 50, 450, 0);
                    espaciado = misma;
                }
                // The page number is drawn at x 720 on the footer bar.
                espaciado = 1030;
                this.texto(e, Brushes.White, 11,
                 "Pagina " + pagina, 720, 450, 0);
                espaciado = misma;
                pagina++;
            };
            // The printer name is set before Print starts, which is when the pages are produced.
            document.PrinterSettings.PrinterName = impresora;
            document.Print();
        }

        /// <summary>
        /// Fills the footer band from x 0 to 950 and y 1020 to 1070 with the same #003E5F color as
        /// the color field.
        /// </summary>
        private void footer(PrintPageEventArgs e)
        {

            Graphics g = e.Graphics;    
            Color hd = ColorTranslator.FromHtml("#003E5F");
            using (SolidBrush b = new SolidBrush(hd))
            {
                int x = 0;
                int y = 1020;
                int width = 950;
                int height = 50;
                g.FillRectangle(b, x, y, width, height);
            }

        }
        /// <summary>
        /// Draws a rectangle with top-left (x, y) and size w by h, plus a horizontal divider 30
        /// units below the top edge.
        /// </summary>
        public void caja_abajo(PrintPageEventArgs e, float x, float y, float w, float h, Brush color, float grosor = 1)
        {
            this.linea(e, x, y, w, grosor, color);
            this.linea(e, x, y + 30, w, grosor, color);
            this.linea(e, x, y + h, w, grosor, color);
            this.lineaV(e, x, y, h, grosor, color);
            this.lineaV(e, x + w, y, h, grosor, color);
        }
        /// <summary>
        /// Draws the item table frame. Horizontal lines run at the top, under the headings (y +
        /// 30), at the top of the totals row (y + h - 30) and at the bottom. Line width is fixed at
        /// 2.
        /// </summary>
        public void caja_tabla(Formato formato, PrintPageEventArgs e, float x, float y, float w, float h, Brush color, float grosor = 1, int tipo = 1)
        {
            grosor = 2;
            this.linea(e, x, y, w, 2, color);
            this.linea(e, x, y + 30, w, 2, color);
            this.linea(e, x, y + h - 30, w, 2, color);
            this.linea(e, x, y + h, w, 2, color);
            this.lineaV(e, x, y, h, 2, color);
            // Left dividers stop at y + h - 30, so the totals row is open across the No., Tipo and
            // Cant. columns. Each x is x plus the widths so far: 30 for No., 35 for Tipo, 50 for
            // Cant.
            int dato = 0;
            if(formato.numero == 1)
            {
                dato += 30;
                this.lineaV(e, x+ dato, y, h-30, 2, color);
            }
            if (formato.bs==1)
            {
                dato += 35;
                this.lineaV(e, x + dato, y, h - 30, 2, color);
            }
            dato += 50;
            this.lineaV(e, x+dato, y, h - 30, grosor, color);
            // Right dividers are placed at w - dato. With impuesto on, dato becomes 45, giving a
            // line at 705. Without it, dato is -50, and the next step makes it 35, giving a line
            // at 785.
            dato = -50;
            if(formato.impuesto == 1)
            {
                dato = 45;
                this.lineaV(e, w-dato, y, h, 2, color);
            }
            // Each +85 step moves one column left. With impuesto and descuento on, the lines fall
            // at 705, 620 and 535, then 450 for P. Unitario, and 390 for Peso. The money-column
            // lines run the full height so the totals row is split under them.
            dato += 85;
            this.lineaV(e, w-dato, y, h, 2, color);
            if (formato.descuento == 1)
            {
                dato += 85;
                this.lineaV(e, w - dato, y, h, 2, color);
            }
            dato += 85;
            this.lineaV(e, w - dato, y, h-30, 2, color);
            if (formato.peso == 1)
            {
                dato += 60;
                this.lineaV(e, w - dato, y, h - 30, 2, color);
            }
            this.lineaV(e, x + w, y, h, 2, color);
        }
        /// <summary>
        /// Draws a vertical line down from (x, y) with a black pen of the given width. Inset
        /// alignment keeps the stroke inside the line's nominal position.
        /// </summary>
        public void lineaV(PrintPageEventArgs e, float x, float y, float alto, float grosor = 1, Brush color = null)
        {
            using (Pen pen = new Pen(System.Drawing.Color.Black, grosor))
            {
                pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset; 
                e.Graphics.DrawLine(pen, x, y, x, y + alto);
            }
        }
        /// <summary>
        /// Draws a horizontal line from (x, y) to the right, with a pen built from the given brush,
        /// or black when the brush is null.
        /// </summary>
        private void linea(PrintPageEventArgs e, float x, float y, float ancho, float grosor = 1, Brush color = null)
        {
            Pen pen = new Pen(color ?? Brushes.Black, grosor);
            e.Graphics.DrawLine(pen, x, y, x + ancho, y);
        }
        
        /// <summary>
        /// Draws a string in Arial at (x, espaciado) inside a box ancho wide, letting it wrap to
        /// that width. It then measures the wrapped height and adds it, plus es, to espaciado. When
        /// centrar and derecha are both true, right alignment applies, because it is set last.
        /// </summary>
        private void texto(PrintPageEventArgs e, Brush color, int tamañoFuente, string texto, float x = 0, float ancho = 0, float es = 20, bool centrar = false, bool negrita = false, bool derecha = false)
        {
            FontStyle fuente = negrita ? FontStyle.Bold : FontStyle.Regular;
            Font font = new Font("Arial", tamañoFuente, fuente);
            RectangleF layoutRectangle = new RectangleF(x, espaciado, ancho, 0);
            StringFormat format = new StringFormat();
            if (centrar)
            {
                format.Alignment = StringAlignment.Center;
            }
            if(derecha)
            {
                format.Alignment = StringAlignment.Far;
            }
            e.Graphics.DrawString(texto, font, color, layoutRectangle, format);
            // The measurement uses the same font and width as the drawing, so the cursor moves by
            // exactly the number of lines drawn. A negative es lets the next string overlap this
            // row.
            SizeF textSize = e.Graphics.MeasureString(texto, font, (int)layoutRectangle.Width);
            espaciado += textSize.Height + es;
        }
        /// <summary>
        /// Returns the wrapped height of a string in regular Arial at the given size and width,
        /// without drawing anything.
        /// </summary>
        private float medirTexto(PrintPageEventArgs e, int tamañoFuente, string texto, float ancho)
        {
            Font font = new Font("Arial", tamañoFuente, FontStyle.Regular);
            RectangleF layoutRectangle = new RectangleF(0, 0, ancho, 0);
            // Null or blank text is measured as one space, so an empty description still takes up
            // one line's height.
            string msg = string.IsNullOrWhiteSpace(texto) ? " " : texto;
            SizeF size = e.Graphics.MeasureString(msg, font, (int)layoutRectangle.Width);
            return size.Height;
        }
        /// <summary>
        /// Formats an amount as the Var.moneda prefix, a space, and the number with group
        /// separators and two decimals, using the current culture. Under en-US, 1234.5 becomes
        /// "1,234.50".
        /// </summary>
        public string dinero(double monto)
        {
            return Var.moneda + " " + monto.ToString("N2");
        }
    }

}
