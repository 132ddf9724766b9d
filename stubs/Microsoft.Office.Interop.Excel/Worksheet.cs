// Stand-in for Excel's COM Worksheet: only the members SYNORIO's Excel/ReporteExcel.cs uses, acting
// on a ClosedXML worksheet. Range[...] is an indexed property in COM; here Range returns a small
// indexer object so that wSheet.Range[a] and wSheet.Range[a, b] read the same way.
using System;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        private readonly Workbook libro;
        internal readonly IXLWorksheet hoja;

        internal Worksheet(Workbook libro, IXLWorksheet hoja)
        {
            this.libro = libro;
            this.hoja = hoja;
        }

        public string Name
        {
            get { return hoja.Name; }
            set { hoja.Name = value; }
        }

        public Application Application => libro.aplicacion;

        /// <summary>Every cell of the sheet; Cells[row, column] is one cell, 1-based.</summary>
        public Range Cells => new Range(Todo());

        /// <summary>Every column of the sheet.</summary>
        public Range Columns => new Range(Todo());

        public RangeIndexer Range => new RangeIndexer(hoja);

        private IXLRange Todo()
        {
            return hoja.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber);
        }

        public class RangeIndexer
        {
            private readonly IXLWorksheet hoja;

            internal RangeIndexer(IXLWorksheet hoja)
            {
                this.hoja = hoja;
            }

            /// <summary>Cell1 alone, or the smallest block holding Cell1 and Cell2. Each is an
            /// A1 address ("B3", "B3:B3") or a Range.</summary>
            public Range this[object Cell1, object Cell2 = null]
            {
                get
                {
                    IXLRangeAddress a = Direccion(Cell1);
                    if (Cell2 == null)
                    {
                        return new Range(hoja.Range(a));
                    }
                    IXLRangeAddress b = Direccion(Cell2);
                    return new Range(hoja.Range(
                        Math.Min(a.FirstAddress.RowNumber, b.FirstAddress.RowNumber),
                        Math.Min(a.FirstAddress.ColumnNumber, b.FirstAddress.ColumnNumber),
                        Math.Max(a.LastAddress.RowNumber, b.LastAddress.RowNumber),
                        Math.Max(a.LastAddress.ColumnNumber, b.LastAddress.ColumnNumber)));
                }
            }

            private IXLRangeAddress Direccion(object celda)
            {
                Range r = celda as Range;
                return r != null ? r.rango.RangeAddress : hoja.Range((string)celda).RangeAddress;
            }
        }
    }
}
