// Stand-in for Excel's COM Application, its Workbooks collection and its Window: only the members
// SYNORIO's Excel/ReporteExcel.cs uses. Workbooks are kept in memory through ClosedXML.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        internal readonly List<Workbook> abiertos = new List<Workbook>();
        internal Workbook activo;

        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; }

        /// <summary>The window of the active workbook; its settings act on that workbook's active sheet.</summary>
        public Window ActiveWindow => activo?.ventana;

        /// <summary>Closes every workbook still open, without saving.</summary>
        public void Quit()
        {
            foreach (Workbook libro in abiertos.ToArray())
            {
                libro.Close(false);
            }
        }
    }

    public class Workbooks
    {
        private readonly Application aplicacion;

        internal Workbooks(Application aplicacion)
        {
            this.aplicacion = aplicacion;
        }

        /// <summary>A new blank workbook holding one sheet, which becomes the active workbook.
        /// The template argument is Type.Missing at every call, meaning Excel's default workbook.</summary>
        public Workbook Add(object Template)
        {
            Workbook libro = new Workbook(aplicacion);
            aplicacion.abiertos.Add(libro);
            aplicacion.activo = libro;
            return libro;
        }
    }

    public class Window
    {
        private readonly Workbook libro;

        internal Window(Workbook libro)
        {
            this.libro = libro;
        }

        /// <summary>The number of rows above the split.</summary>
        public int SplitRow { get; set; }

        /// <summary>True freezes the rows above SplitRow on the active sheet; false unfreezes.</summary>
        public bool FreezePanes
        {
            set { libro.activa.SheetView.FreezeRows(value ? SplitRow : 0); }
        }
    }
}
