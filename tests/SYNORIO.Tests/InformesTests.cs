/*
 * Each test exports a DataTable through ReporteExcel to its own temporary .xlsx file, opens it
 * again with ClosedXML and checks the sheet cell by cell. The checks cover the extra lines merged
 * across B:G from row 2, two empty rows, a bold blue header row starting in column A, the data
 * rows in table order, and the frozen header. Exportar must set every property before Generar
 * runs, and each test deletes the file in a finally block so a failed assert leaves nothing
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using SYNORIO.Excel;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using Xunit;

namespace SYNORIO.Tests
{
    /// <summary>
    /// The Excel file a report exports (Informes/* → Utilidades/Exportacion → Excel/ReporteExcel),
    /// read back with ClosedXML.
    /// </summary>
    public class InformesTests
    {
        /// <summary>
        /// Used only to build Columna objects with nueva(name, width).
        /// </summary>
        Conexion bases = new Conexion();

        /// <summary>
        /// Fills extras, columnas, datos and ruta, then calls Generar, which writes to ruta. The
        /// Guid in the name keeps parallel tests off each other's files. The caller owns the
        /// returned path and deletes it.
        /// </summary>
        private string Exportar(List<string> extras, List<Columna> columnas, DataTable datos)
        {
            string ruta = Path.Combine(Path.GetTempPath(), "informe-" + Guid.NewGuid().ToString("N") + ".xlsx");
            ReporteExcel reporte = new ReporteExcel();
            reporte.extras = extras;
            reporte.columnas = columnas;
            reporte.datos = datos;
            reporte.ruta = ruta;
            reporte.Generar();
            return ruta;
        }

        /// <summary>
        /// Builds a four-column table of strings. Rows.Add maps values by position, so each array
        /// must follow the order Id, Fecha, Cliente, Monto.
        /// </summary>
        private static DataTable Ventas(params string[][] filas)
        {
            DataTable tabla = new DataTable();
            tabla.Columns.Add("Id");
            tabla.Columns.Add("Fecha");
            tabla.Columns.Add("Cliente");
            tabla.Columns.Add("Monto");
            foreach (string[] fila in filas)
            {
                tabla.Rows.Add(fila);
            }
            return tabla;
        }

        [Fact]
        public void Generar_EscribeTituloLineaExtraCabeceraYFilasEnOrden()
        {
            List<Columna> columnas = new List<Columna> { bases.nueva("Id", 60), bases.nueva("Fecha", 90), bases.nueva("Cliente", 200), bases.nueva("Monto", 90) };
            DataTable datos = Ventas(
                new[] { "101", "05-03-2024", "Consumidor Final", "Q 150.00" },
                new[] { "102", "05-03-2024", "Ana Lopez", "Q 20.50" },
                new[] { "103", "06-03-2024", "Tienda Sur", "Q 7.25" });
            // The header row depends on how many extra lines there are: 2 + 2 extras + 2 empty
            // rows gives 6. With one extra, as in the next test, it lands on row 5.
            string ruta = Exportar(new List<string> { "Informe de Ventas", "Informe del 05/03/2024" }, columnas, datos);
            try
            {
                using (XLWorkbook libro = new XLWorkbook(ruta))
                {
                    IXLWorksheet hoja = libro.Worksheet("Reporte");
                    // The report sheet must be named Reporte and come first in the workbook.
                    Assert.Equal(1, hoja.Position);

                    // The title in B2, merged across B:G; the extra line below it in B3.
                    Assert.Equal("Informe de Ventas", hoja.Cell(2, 2).GetString());
                    Assert.True(hoja.Cell(2, 2).Style.Font.Bold);
                    Assert.Equal("B2:G2", hoja.Cell(2, 2).MergedRange().RangeAddress.ToString());
                    Assert.Equal("Informe del 05/03/2024", hoja.Cell(3, 2).GetString());
                    Assert.Equal("B3:G3", hoja.Cell(3, 2).MergedRange().RangeAddress.ToString());

                    // Two rows left after the last extra line (4 and 5), then the header in row 6 from column A.
                    Assert.True(hoja.Row(4).IsEmpty() && hoja.Row(5).IsEmpty());
                    Assert.Equal(new[] { "Id", "Fecha", "Cliente", "Monto" }, Enumerable.Range(1, 4).Select(c => hoja.Cell(6, c).GetString()));
                    Assert.True(hoja.Cell(6, 4).Style.Font.Bold);
                    Assert.Equal(XLColor.FromArgb(0, 112, 192), hoja.Cell(6, 4).Style.Fill.BackgroundColor);
                    // E6 is empty, which shows the header ends at the fourth column, the column
                    // count.
                    Assert.True(hoja.Cell(6, 5).IsEmpty());

                    // The rows follow in the table's order, one cell per column.
                    for (int i = 0; i < datos.Rows.Count; i++)
                    {
                        // Values are compared as formatted text, so whatever type Generar writes,
                        // the sheet must show exactly each DataTable value's ToString, such as "Q
                        // 150.00".
                        Assert.Equal(datos.Rows[i].ItemArray.Select(v => v.ToString()), Enumerable.Range(1, 4).Select(c => hoja.Cell(7 + i, c).GetFormattedString()));
                    }
                    // Three data rows fill rows 7 to 9, so row 10 is the first row after the data.
                    Assert.True(hoja.Row(10).IsEmpty());
                    // SplitRow 6 freezes the sheet at the header row, so the header stays in view
                    // while scrolling.
                    Assert.Equal(6, hoja.SheetView.SplitRow);
                }
            }
            finally
            {
                File.Delete(ruta);
            }
        }

        [Fact]
        public void Generar_SoloTitulo_CabeceraEnLaFila5()
        {
            DataTable datos = Ventas(new[] { "7", "01-02-2024", "Consumidor Final", "Q 5.00" }, new[] { "8", "01-02-2024", "Ana Lopez", "Q 9.00" });
            string ruta = Exportar(new List<string> { "Informe de Descuentos" }, new List<Columna> { bases.nueva("Id", 60), bases.nueva("Fecha", 90), bases.nueva("Cliente", 200), bases.nueva("Monto", 90) }, datos);
            try
            {
                using (XLWorkbook libro = new XLWorkbook(ruta))
                {
                    IXLWorksheet hoja = libro.Worksheet("Reporte");
                    Assert.Equal("Informe de Descuentos", hoja.Cell(2, 2).GetString());
                    // With one extra line, the title sits in row 2, rows 3 and 4 stay empty, the
                    // header is in row 5 and the data starts in row 6.
                    Assert.True(hoja.Row(3).IsEmpty() && hoja.Row(4).IsEmpty());
                    Assert.Equal("Id", hoja.Cell(5, 1).GetString());
                    Assert.Equal("Monto", hoja.Cell(5, 4).GetString());
                    Assert.Equal("Consumidor Final", hoja.Cell(6, 3).GetString());
                    Assert.Equal("Q 9.00", hoja.Cell(7, 4).GetString());
                }
            }
            finally
            {
                File.Delete(ruta);
            }
        }

        [Fact]
        public void Generar_MasDe26Columnas_LaCabeceraLlegaHastaAA()
        {
            List<Columna> columnas = new List<Columna>();
            DataTable datos = new DataTable();
            // Twenty-seven columns go one past Z, so the last column's address is AA, the first
            // two-letter address.
            for (int c = 1; c <= 27; c++)
            {
                columnas.Add(bases.nueva("C" + c, 40));
                datos.Columns.Add("C" + c);
            }
            datos.Rows.Add(Enumerable.Range(1, 27).Select(c => (object)("v" + c)).ToArray());
            string ruta = Exportar(new List<string> { "Informe de Stock" }, columnas, datos);
            try
            {
                using (XLWorkbook libro = new XLWorkbook(ruta))
                {
                    IXLWorksheet hoja = libro.Worksheet("Reporte");
                    // Column 27 is AA: its header is styled like the rest and its value is written.
                    Assert.Equal("C27", hoja.Cell("AA5").GetString());
                    Assert.True(hoja.Cell("AA5").Style.Font.Bold);
                    Assert.Equal(XLColor.FromArgb(0, 112, 192), hoja.Cell("AA5").Style.Fill.BackgroundColor);
                    Assert.Equal("v27", hoja.Cell("AA6").GetString());
                    // The last column's data cell has a medium right border, the outer edge of the
                    // table.
                    Assert.Equal(XLBorderStyleValues.Medium, hoja.Cell("AA6").Style.Border.RightBorder);
                    // AB is past the last column and gets no header styling.
                    Assert.False(hoja.Cell("AB5").Style.Font.Bold);
                }
            }
            finally
            {
                File.Delete(ruta);
            }
        }
    }
}
