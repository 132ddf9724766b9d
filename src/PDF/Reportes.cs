using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Data;

namespace SYNORIO.PDF
{
    /// <summary>
    /// Prints a table report across as many pages as it needs. detalles[0] is the title and must
    /// exist. The remaining detalles entries print as subtitle lines.
    /// </summary>
    internal class Reportes
    {
        public string impresora = "Microsoft Print to PDF";
        public List<Columna> columnas = new List<Columna>();
        public List<string> detalles = new List<string>();
        public DataTable elementos = new DataTable();

        // variable que va incrementando para poner los elementos uno por debajo del otro
        // y no sobrepongan con los demas
        private float espaciado = 0;

        private string rutalogo = Var.logocolor;

        private PrintDocument document;

        private int filaActual = 1;
        private int pagina = 1;

        /// <summary>
        /// The row cursor and page number are reset on each call, so the same instance can print
        /// again from the first row.
        /// </summary>
        public void Generar(bool land)
        {
            filaActual = 0;
            pagina = 1;
            // creamos el documento a imprimir
            document = new PrintDocument();
            document.DefaultPageSettings.Landscape = land;

            // especificar margenes 0,0,0,0
            document.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

            // PrintPage fires once per page. espaciado is reset so that every page repeats the
            // logo, the headings and the column titles from the top.
            document.PrintPage += (sender, e) =>
            {
                // Imprimir en la impresora especificada
                espaciado = 0;

                if (System.IO.File.Exists(rutalogo))
                {
                    Image logo = Image.FromFile(rutalogo);
                    RectangleF logocon = new RectangleF(30, 10, 200, 100);
                    e.Graphics.DrawImage(logo, logocon);
                }
                espaciado += 20;

                texto(10, e, Var.nombreemisor, 100f, 700f, true, true);
                // The page number is drawn at the same height as the issuer name. The 10-unit step
                // back keeps the next line from dropping too far.
                texto(12, e, "Pagina " + pagina.ToString(), 0, 780f, false,true,true);
                espaciado -= 10;

                texto(10, e, Var.nombre, 100f, 700f, true, true);
                texto(10, e, Var.direccion + ", " + Var.municipio + ", " + Var.departamento, 100f, 700f, true, true);
                espaciado += 10;

                texto(14, e, detalles[0], 100f, 700f, true, true);
                espaciado += 5;

                for (int i = 1; i < this.detalles.Count; i++)
                {
                    texto(10, e, detalles[i], 50f, 700f,false,false);
                }

                espaciado += 5;

                // documento sets HasMorePages and moves filaActual forward, which controls whether
                // this handler runs again for another page.
                documento(sender, e);

                espaciado = 1050;

            };
            document.PrinterSettings.PrinterName = impresora;
            document.Print();
        }

        private void documento(object sender, PrintPageEventArgs e)
        {
            // Column widths are treated as relative weights and spread across the page width minus
            // 100. For example, weights 1, 2 and 1 on 700 become 175, 350 and 175. After the first
            // page they already add up to the available width, so scaling again on later pages
            // keeps the same result.
            float anchototal = e.MarginBounds.Width-100;
            float totalrelativo = columnas.Sum(c => c.Ancho);

            foreach (Columna columna in columnas)
            {
                columna.Ancho = anchototal * (columna.Ancho / totalrelativo);
            }
            

            Font printFont = new Font("Arial", 10);
            Font printFontT = new Font("Arial", 10, FontStyle.Bold);

            float y = espaciado;
            float left = e.MarginBounds.Left+50;
            float padding = 4;
            Pen pen = Pens.Black;

            // Calculamos el alto máximo de la celda dependiendo del alto del texto
            float x = left;
            // The title row is as tall as the tallest wrapped column name plus padding, so every
            // title cell has the same height.
            float altoFilaMaxT = 0;
            for (int j = 0; j < columnas.Count; j++)
            {
                RectangleF areaTextoo = new RectangleF(x, y, columnas[j].Ancho, 0);
                SizeF dimenciones1o = e.Graphics.MeasureString(columnas[j].Nombre, printFontT, (int)columnas[j].Ancho);
                altoFilaMaxT = Math.Max(altoFilaMaxT, dimenciones1o.Height + 2 * padding);
            }
            
            x = left;
            for (int i = 0; i < columnas.Count; i++)
            {
                //cuadrito donde imprimimnos las celdasS

                RectangleF celdai = new RectangleF(x, y, columnas[i].Ancho, altoFilaMaxT);
                e.Graphics.DrawRectangle(pen, celdai.X, celdai.Y, celdai.Width, celdai.Height);
                e.Graphics.DrawString(columnas[i].Nombre,printFontT,Brushes.Black,new RectangleF(celdai.X+padding,celdai.Y+padding,celdai.Width-(2*padding), celdai.Height));

                x += columnas[i].Ancho;
            }

            y += altoFilaMaxT;
            float yInicio = y;
            while (this.filaActual < this.elementos.Rows.Count)
            {
                float altoFilaMax = 0;
                // Every row value indexes columnas[j], so a row must not have more values than
                // there are columns.
                for (int j = 0; j < elementos.Rows[filaActual].ItemArray.Length; j++)
                {
                    string linea = elementos.Rows[filaActual].ItemArray[j].ToString();
                    int elanchooo = (int)columnas[j].Ancho;
                    SizeF dimenciones1o = e.Graphics.MeasureString(linea, printFont, elanchooo);
                    altoFilaMax = Math.Max(altoFilaMax, dimenciones1o.Height + 2 * padding);
                }

                // A row that does not fit, unless it is the first on the page, is left for the next page. filaActual is not moved
                // forward, so the next page starts again at this same row, under new column
                // titles.
                if (y + altoFilaMax > e.MarginBounds.Bottom-40 && y > yInicio)
                {
                    e.HasMorePages = true;
                    pagina++;
                    return;
                }

                x = left;
                for (int j = 0; j < this.elementos.Rows[filaActual].ItemArray.Length; j++)
                {
                    RectangleF celda = new RectangleF(x, y, this.columnas[j].Ancho, altoFilaMax);
                    e.Graphics.DrawRectangle(pen, celda.X, celda.Y, celda.Width, celda.Height);
                    e.Graphics.DrawString(elementos.Rows[filaActual].ItemArray[j].ToString(), printFont, Brushes.Black, new RectangleF(celda.X + padding, celda.Y + padding, celda.Width - (2 * padding), celda.Height));

                    x += columnas[j].Ancho;
                }

                y += altoFilaMax;
                this.filaActual++;
            }
            
            // This is reached only after the last row is drawn, which ends the print job.
            e.HasMorePages = false;
        }

        /// <summary>
        /// Same as the receipt version, but the wrap width is passed in. A width of 0 means the
        /// text is not wrapped.
        /// </summary>
        private void texto(int tamañoFuente, PrintPageEventArgs e, string texto, float x = 0, float ancho = 0, bool centrar = false, bool negrita = false, bool derecha = false)
        {
            FontStyle fuentegris = negrita ? FontStyle.Bold : FontStyle.Regular;
            // objeto fuente que le envía el tamaño de fuente (tamañoFuente) a la función
            Font fuente = new Font("Arial", tamañoFuente, fuentegris);

            // lo que se imrpime se guarda en un rectangulo a ese rectangulo luego le enviamos un tamaño de texto
            // punto de inicio tipo de letra y estilo.
            // el "espaciado" sirve para bajar línea por línea de arriba a abajo, con el fin de que vayan en un orden
            // y no sobrepongan los textos
            RectangleF areaTexto = new RectangleF(x, espaciado, ancho, 0);

            // si mandamos la variable centrar con el valor true este texto se centra
            StringFormat formatoTexto = new StringFormat();

            if (centrar)
            {
                formatoTexto.Alignment = StringAlignment.Center;
            }

            if (derecha)
            {
                formatoTexto.Alignment = StringAlignment.Far;
            }

            // Se dibuja el texto con la fuente indicada dentro del rectangulo
            e.Graphics.DrawString(texto, fuente, Brushes.Black, areaTexto, formatoTexto);

            // Se mide el texto para saber si el texto es de de 1 linea o 2 o mas con eso añadimos espaciado para mover hacia abajo
            SizeF dimenciones = e.Graphics.MeasureString(texto, fuente, (int)areaTexto.Width);
            espaciado += dimenciones.Height; // aqui sumamos
        }
    }

}
