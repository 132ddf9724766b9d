// Stand-in for Excel's COM Workbook and Sheets collection: only the members SYNORIO's
// Excel/ReporteExcel.cs uses, backed by a ClosedXML workbook that SaveAs writes as a real .xlsx.
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        internal readonly XLWorkbook libro = new XLWorkbook();
        internal readonly Application aplicacion;
        internal readonly Window ventana;
        internal IXLWorksheet activa;

        internal Workbook(Application aplicacion)
        {
            this.aplicacion = aplicacion;
            ventana = new Window(this);
            activa = libro.Worksheets.Add("Sheet1");
            activa.SetTabActive();
        }

        public Sheets Sheets => new Sheets(this);

        public Sheets Worksheets => new Sheets(this);

        public void SaveAs(string Filename)
        {
            libro.SaveAs(Filename);
        }

        /// <summary>Closes the workbook; SaveChanges false drops whatever was not saved.</summary>
        public void Close(bool SaveChanges)
        {
            if (SaveChanges)
            {
                libro.Save();
            }
            libro.Dispose();
            aplicacion.abiertos.Remove(this);
            if (aplicacion.activo == this)
            {
                aplicacion.activo = null;
            }
        }
    }

    public class Sheets
    {
        private readonly Workbook libro;

        internal Sheets(Workbook libro)
        {
            this.libro = libro;
        }

        /// <summary>The sheet at a 1-based position.</summary>
        public Worksheet this[int Index] => new Worksheet(libro, libro.libro.Worksheet(Index));

        /// <summary>As Excel does with no arguments: a new sheet in front of the active one,
        /// named with the next free "SheetN", which becomes the active sheet.</summary>
        public Worksheet Add()
        {
            int n = libro.libro.Worksheets.Count + 1;
            while (libro.libro.Worksheets.Contains("Sheet" + n))
            {
                n++;
            }
            IXLWorksheet hoja = libro.libro.Worksheets.Add("Sheet" + n, libro.activa.Position);
            hoja.SetTabActive();
            libro.activa = hoja;
            return new Worksheet(libro, hoja);
        }
    }
}
