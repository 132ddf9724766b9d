/*
 * Writes a DataTable to a new Excel workbook through COM interop and saves it at ruta. Callers
 * fill ruta, extras (at least the title), columnas and datos before calling Generar. The sheet
 * gets a merged title, then one merged line per further extra. After a gap come a styled header
 * row from columnas and data rows with every other row shaded, followed by borders, frozen rows
 * above the data and auto-fitted columns. The finally block closes the workbook and quits Excel
 * even when a step throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYNORIO.PDF;
using System.Data;

namespace SYNORIO.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    class ReporteExcel
    {
        Excel.Worksheet wSheet;
        public string ruta = "";
        public List<string> extras;
        public List<Columna> columnas;
        public DataTable datos;
        public void Generar()
        {
            Excel.Application excelApp = new Excel.Application();
            Excel.Workbook workbook = null;
            try
            {

            workbook = excelApp.Workbooks.Add(Type.Missing);
            workbook.Sheets.Add();
            wSheet = workbook.Worksheets[1];
            wSheet.Name = "Reporte";

            // ENCABEZADO PRINCIPAL
            wSheet.Cells[2,2] =extras[0];
            wSheet.Range[wSheet.Cells[2, 2], wSheet.Cells[2, 7]].Merge(true);
            wSheet.Range[wSheet.Cells[2, 2], wSheet.Cells[2, 7]].Font.Bold = true;
            wSheet.Range[wSheet.Cells[2, 2], wSheet.Cells[2, 7]].Font.Size = 22;
            wSheet.Range[wSheet.Cells[2, 2], wSheet.Cells[2, 7]].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;

            // Next free row. Example: three extras put the title on row 2 and extras on rows 3 and
            // 4, leaving cfilas at 5; the step below moves the header to row 7, after two blank
            // rows.
            int cfilas = 3;
            if (extras.Count>1) {
                // VALORES EXTRAS
                for (int i = 1;i<extras.Count;i++) {
                    wSheet.Cells[cfilas, 2] = extras[i];
                    string rangoCompleto = "B" + cfilas + ":B" + cfilas;
                    wSheet.Range[rangoCompleto].Font.Size = 15;
                    
                    // Merge(true) merges each row of B:G on its own, centering the extra line
                    // under the title.
                    wSheet.Range[rangoCompleto, "G"+ cfilas].Merge(true);
                    wSheet.Range[rangoCompleto, "G" + cfilas].HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                    cfilas++;
                }
            }

            cfilas += 2; //NUEVA LINEA


            // CABECERAS

            for (int p = 0; p < columnas.Count; p++)
            {
                // Header and data start at column A while the title block spans B to G.
                wSheet.Cells[cfilas, 1 + p] = columnas[p].Nombre;
            }

            // Last column letter, used for the header, shading and border ranges.
            string columnaletra = ColumnaLetra(columnas.Count);
            Excel.Range headerRange = (Excel.Range)wSheet.Range[$"A{cfilas}", $"{columnaletra}{cfilas}"];
            headerRange.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(0, 112, 192)); // Color de fondo
            headerRange.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.White); // Color de fuente
            headerRange.Font.Bold = true; // Negrilla
            headerRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            int cfilas2 = cfilas + 1;

            //DATOS
            for (int i = 0; i < datos.Rows.Count; i++)
            {
                for (int j = 0; j < columnas.Count; j++)
                {
                    // Cells are read by position, so datos needs at least as many columns as
                    // columnas, in the same order.
                    wSheet.Cells[cfilas2, 1 + j] = datos.Rows[i].ItemArray[j];
                }

                // i counts from 0, so the first, third, fifth data rows are shaded.
                if (i % 2 == 0)
                {
                    Excel.Range row1 = (Excel.Range)wSheet.Range[$"A{cfilas2}", $"{columnaletra}{cfilas2}"];
                    row1.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(242, 242, 242)); // Color de fondo
                }
                cfilas2++;
            }

            // Añadir bordes a la tabla
            Excel.Range dataRange = (Excel.Range)wSheet.Range[$"A{cfilas}", $"{columnaletra}{cfilas2 - 1}"];
            dataRange.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            dataRange.Borders.Weight = Excel.XlBorderWeight.xlMedium;

            // CONFIGURACION ADICIONAL
            wSheet.Application.ActiveWindow.SplitRow = cfilas;
            wSheet.Application.ActiveWindow.FreezePanes = true;
            wSheet.Columns.AutoFit();

            workbook.SaveAs(ruta);
            }
            finally
            {
                if (workbook != null)
                {
                    // Passing false closes without saving again, since SaveAs has already written
                    // the file.
                    workbook.Close(false);
                    ReleaseObject(workbook);
                }
                excelApp.Quit();
                ReleaseObject(excelApp);
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Calls ReleaseComObject until the reference count reaches zero; any exception is ignored.
        /// </summary>
        private void ReleaseObject(object o)
        {
            try
            {
                while (System.Runtime.InteropServices.Marshal.ReleaseComObject(o) > 0) { };
            }
            catch (Exception)
            {
            }
            finally
            {
                o = null;
            }
        }
        

        // El metodo convierte un numero en su valor correspondiente de letra Excel
        private string ColumnaLetra(int indice)
        {
            string columnaLetra = "";
            // Converts a 1-based column number to letters in base 26 with no zero digit. Example:
            // 28 gives remainder 1, so "B", then (28-1)/26 = 1 gives "A", so "AB"; 26 gives "Z"; 0
            // or less gives an empty string.
            while (indice > 0)
            {
                int residuo = (indice - 1) % 26;
                columnaLetra = (char)('A' + residuo) + columnaLetra;
                indice = (indice - residuo) / 26;
            }
            return columnaLetra;
        }
    }
}
