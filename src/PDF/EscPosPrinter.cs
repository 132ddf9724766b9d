using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace SYNORIO.PDF
{
    /*
     * Arma los comandos ESC/POS de la impresora termica de 80 mm (576 puntos, 42 columnas)
     * y los envia crudos (RAW) a la cola de Windows por el spooler
     */
    internal static class EscPosPrinter
    {
        // columnas de la impresora termica
        private const int columnas = 42;
        // ancho de impresion en puntos
        private const int anchopuntos = 576;

        /// <summary>
        /// Una linea de texto terminada en LF, en la pagina de codigos 1252 que el llamador
        /// selecciona con ESC t 16. Si centrar y derecha vienen juntos, gana derecha. El tamaño 2
        /// es doble alto y doble ancho. Al final deja alineacion izquierda, sin negrita y tamaño 1.
        /// </summary>
        public static byte[] EncodeText(string text, bool bold, bool center, bool right, int size)
        {
            List<byte> bytes = new List<byte>();
            byte alineacion = 0;
            if (center)
            {
                alineacion = 1;
            }
            if (right)
            {
                alineacion = 2;
            }
            bytes.AddRange(new byte[] { 0x1B, 0x61, alineacion });
            bytes.AddRange(new byte[] { 0x1B, 0x45, (byte)(bold ? 1 : 0) });
            bytes.AddRange(new byte[] { 0x1D, 0x21, (byte)((size - 1) * 0x11) });
            bytes.AddRange(Encoding.GetEncoding(1252).GetBytes(text ?? ""));
            bytes.Add(0x0A);
            bytes.AddRange(new byte[] { 0x1B, 0x45, 0x00, 0x1D, 0x21, 0x00, 0x1B, 0x61, 0x00 });
            return bytes.ToArray();
        }

        /// <summary>
        /// Imagen como GS v 0: cada fila son (ancho+7)/8 bytes, el bit mas alto a la izquierda y 1
        /// es punto negro. Una imagen mas ancha que 576 puntos se reduce a 576 con su proporcion.
        /// </summary>
        public static byte[] BitmapToRaster(Bitmap bmp)
        {
            if (bmp.Width > anchopuntos)
            {
                int alto = (int)((float)bmp.Height / bmp.Width * anchopuntos);
                bmp = new Bitmap(bmp, new Size(anchopuntos, alto));
            }
            int bytesfila = (bmp.Width + 7) / 8;
            List<byte> bytes = new List<byte> { 0x1D, 0x76, 0x30, 0x00, (byte)(bytesfila % 256), (byte)(bytesfila / 256), (byte)(bmp.Height % 256), (byte)(bmp.Height / 256) };
            for (int y = 0; y < bmp.Height; y++)
            {
                byte[] fila = new byte[bytesfila];
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    // lo transparente es papel, lo oscuro es punto
                    if (c.A >= 128 && (c.R * 299 + c.G * 587 + c.B * 114) / 1000 < 128)
                    {
                        fila[x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
                bytes.AddRange(fila);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Agrega la tabla de productos en 42 columnas. Cada fila es {cantidad, descripcion,
        /// unitario, descuento, total} con los montos ya formateados: primero la cantidad y la
        /// descripcion (partida en lineas de 37), debajo los tres montos en columnas de 14 a la derecha.
        /// </summary>
        public static void AgregarTablaProductos(List<List<string>> rows, List<byte> commands)
        {
            commands.AddRange(EncodeText(Fila("Cant", "Descripcion"), true, false, false, 1));
            commands.AddRange(EncodeText(Montos("P. Unitario", "Descuento", "Total"), true, false, false, 1));
            commands.AddRange(EncodeText(new string('-', columnas), false, false, false, 1));
            foreach (List<string> row in rows)
            {
                string descripcion = row[1] ?? "";
                int ancho = columnas - 5;
                for (int i = 0; i == 0 || i < descripcion.Length; i += ancho)
                {
                    string parte = descripcion.Substring(i, Math.Min(ancho, descripcion.Length - i));
                    commands.AddRange(EncodeText(Fila(i == 0 ? row[0] : "", parte), false, false, false, 1));
                }
                commands.AddRange(EncodeText(Montos(row[2], row[3], row[4]), false, false, false, 1));
            }
        }

        private static string Fila(string cantidad, string descripcion)
        {
            return (cantidad ?? "").PadRight(4) + " " + descripcion;
        }

        private static string Montos(string unitario, string descuento, string total)
        {
            int ancho = columnas / 3;
            return (unitario ?? "").PadLeft(ancho) + (descuento ?? "").PadLeft(ancho) + (total ?? "").PadLeft(ancho);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO pDocInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// Manda los bytes como un solo trabajo RAW a la impresora de Windows con ese nombre, en
        /// una sola escritura. Devuelve true si se escribieron todos.
        /// </summary>
        public static bool SendBytesToPrinter(string printerName, byte[] data)
        {
            IntPtr impresora;
            if (!OpenPrinter(printerName, out impresora, IntPtr.Zero))
            {
                return false;
            }
            bool listo = false;
            DOCINFO doc = new DOCINFO { pDocName = "SYNORIO", pDataType = "RAW" };
            if (StartDocPrinter(impresora, 1, doc))
            {
                if (StartPagePrinter(impresora))
                {
                    IntPtr datos = Marshal.AllocCoTaskMem(data.Length);
                    Marshal.Copy(data, 0, datos, data.Length);
                    int escritos;
                    listo = WritePrinter(impresora, datos, data.Length, out escritos) && escritos == data.Length;
                    Marshal.FreeCoTaskMem(datos);
                    EndPagePrinter(impresora);
                }
                EndDocPrinter(impresora);
            }
            ClosePrinter(impresora);
            return listo;
        }
    }
}
