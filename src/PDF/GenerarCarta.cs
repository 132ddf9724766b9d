using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

namespace SYNORIO.PDF
{
    /*
     * Imprime la factura, comprobante o cotizacion en hoja carta con los datos ya armados
     * datas certificado: 0 nombre, 1 direccion, 2 nit, 3 autorizacion, 4 serie, 5 numero, 6 fecha certificacion, 7 dia, 8 mes, 9 año, 10 total
     * datas sin certificar: 0 nombre, 1 direccion, 2 nit, 3 dia, 4 mes, 5 año, 6 total
     * items: {cantidad, descripcion, precio unitario, subtotal, descuento} tal como se imprimen
     */
    internal class GenerarCarta
    {
        // variable que va incrementando para poner los elementos uno por debajo del otro
        private float espaciado = 0;

        // siguiente fila de items a imprimir, sigue entre paginas
        private int indice = 0;

        // impresora a seleccionar
        public string impresora;

        // datos del cliente
        public List<string> datas;

        // filas de productos
        public List<List<string>> items;

        private PrintDocument document;

        public void Generar(string tipodoc, bool certificado)
        {
            int f = certificado ? 7 : 3;
            int pagina = 1;
            indice = 0;
            document = new PrintDocument();
            document.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            document.PrintPage += (sender, e) =>
            {
                espaciado = 50;
                Brush azul = new SolidBrush(ColorTranslator.FromHtml("#003E5F"));
                if (File.Exists(Var.logo))
                {
                    e.Graphics.DrawImage(Image.FromFile(Var.logo), new RectangleF(600, 30, 200, 100));
                }
                texto(e, 15, tipodoc, 50, 450, true);
                texto(e, 12, certificado ? "Documento Tributario Electrónico" : "", 50, 450);
                espaciado += 20;

                // emisor a la izquierda, autorizacion a la derecha
                float arriba = espaciado;
                texto(e, 10, Var.nombreemisor, 50, 400, true);
                texto(e, 10, Var.nombre, 50, 400);
                texto(e, 10, "NIT: " + Var.nitemisor, 50, 400);
                texto(e, 10, Var.direccion, 50, 400);
                float izquierda = espaciado;
                espaciado = arriba;
                if (certificado)
                {
                    texto(e, 10, "Numero de Autorizacion", 450, 350, true, true);
                    texto(e, 10, datas[3], 450, 350, false, true);
                    texto(e, 10, "Serie: " + datas[4] + "   Numero: " + datas[5], 450, 350, false, true);
                    texto(e, 10, "Certificado: " + datas[6], 450, 350, false, true);
                }
                espaciado = Math.Max(espaciado, izquierda) + 10;

                texto(e, 10, "Nombre: " + datas[0], 50, 750, true);
                texto(e, 10, "Direccion: " + datas[1], 50, 750);
                texto(e, 10, "NIT: " + datas[2], 50, 400);
                texto(e, 10, "Fecha: " + datas[f] + "/" + datas[f + 1] + "/" + datas[f + 2], 50, 400);
                espaciado += 10;

                // encabezado de la tabla
                linea(e, espaciado, azul);
                espaciado += 5;
                fila(e, new List<string> { "Cant.", "Descripcion", "P. Unitario", "Subtotal", "Descuento" }, true);
                linea(e, espaciado, azul);
                espaciado += 5;

                // los certificados dejan abajo lugar para el QR y el certificador
                float limite = certificado ? 860 : 960;
                while (indice < items.Count && espaciado + medirTexto(e, celda(items[indice], 1)) <= limite)
                {
                    fila(e, items[indice], false);
                    indice++;
                }

                if (indice < items.Count)
                {
                    e.HasMorePages = true;
                }
                else
                {
                    linea(e, espaciado, azul);
                    espaciado += 5;
                    texto(e, 12, "Total: " + dinero(double.Parse(datas[f + 3])), 450, 350, true);
                    if (certificado)
                    {
                        string qr = AppDomain.CurrentDomain.BaseDirectory + "\\qr.png";
                        if (Var.sinqr == 0 && File.Exists(qr))
                        {
                            using (Image imagenqr = Image.FromFile(qr))
                            {
                                e.Graphics.DrawImage(imagenqr, new RectangleF(50, 890, 130, 130));
                            }
                        }
                        espaciado = 905;
                        texto(e, 12, Var.mensaje1, 210, 590, true);
                        texto(e, 10, Var.corpo == 1 ? "Certificador: CORPOSISTEMAS S.A.   NIT: 108151654" : "Certificador: INFILE S.A.   NIT: 12521337", 210, 590);
                        texto(e, 10, "Generado por: " + Var.nombreusuario, 210, 590);
                    }
                    else
                    {
                        texto(e, 10, "Generado por: " + Var.nombreusuario, 50, 450);
                    }
                    e.HasMorePages = false;
                }
                espaciado = 1040;
                texto(e, 10, "Pagina " + pagina, 650, 150, false, true);
                pagina++;
            };
            document.PrinterSettings.PrinterName = impresora;
            document.Print();
        }

        /// <summary>
        /// Una fila de la tabla: cantidad, descripcion (partida a su ancho), unitario, descuento y
        /// subtotal; la fila baja lo que ocupe la descripcion.
        /// </summary>
        private void fila(PrintPageEventArgs e, List<string> valores, bool negrita)
        {
            float inicio = espaciado;
            float alto = medirTexto(e, celda(valores, 1));
            texto(e, 10, celda(valores, 0), 50, 50, negrita);
            espaciado = inicio;
            texto(e, 10, celda(valores, 1), 110, 340, negrita);
            espaciado = inicio;
            texto(e, 10, celda(valores, 2), 450, 110, negrita, true);
            espaciado = inicio;
            texto(e, 10, celda(valores, 4), 560, 110, negrita, true);
            espaciado = inicio;
            texto(e, 10, celda(valores, 3), 670, 130, negrita, true);
            espaciado = inicio + alto + 4;
        }

        // una fila mas corta que cinco se imprime con las celdas que faltan vacias
        private string celda(List<string> valores, int i)
        {
            return i < valores.Count ? valores[i] : "";
        }

        private void linea(PrintPageEventArgs e, float y, Brush color)
        {
            e.Graphics.DrawLine(new Pen(color, 1), 50, y, 800, y);
        }

        private void texto(PrintPageEventArgs e, int tamañoFuente, string texto, float x, float ancho, bool negrita = false, bool derecha = false)
        {
            Font fuente = new Font("Arial", tamañoFuente, negrita ? FontStyle.Bold : FontStyle.Regular);
            StringFormat formato = new StringFormat();
            if (derecha)
            {
                formato.Alignment = StringAlignment.Far;
            }
            e.Graphics.DrawString(texto, fuente, Brushes.Black, new RectangleF(x, espaciado, ancho, 0), formato);
            espaciado += e.Graphics.MeasureString(texto, fuente, (int)ancho).Height;
        }

        private float medirTexto(PrintPageEventArgs e, string texto)
        {
            return e.Graphics.MeasureString(string.IsNullOrWhiteSpace(texto) ? " " : texto, new Font("Arial", 10), 340).Height;
        }

        public string dinero(double monto)
        {
            return Var.moneda + " " + monto.ToString("N2");
        }
    }
}
