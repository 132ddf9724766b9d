// Stand-in for Excel's COM Range with its Font, Interior and Borders: only the members SYNORIO's
// Excel/ReporteExcel.cs uses, each written through to a ClosedXML range. Colors arrive as OLE
// values (0x00BBGGRR, from ColorTranslator.ToOle), as Excel takes them.
using System;
using System.Globalization;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        internal readonly IXLRange rango;

        internal Range(IXLRange rango)
        {
            this.rango = rango;
        }

        /// <summary>The cell at a 1-based row and column counted from this range's top-left
        /// cell. Setting it stores the value as Excel stores a value set through COM: null and
        /// DBNull clear the cell, a string that reads as a number becomes that number.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(Celda(RowIndex, ColumnIndex).AsRange()); }
            set { Celda(RowIndex, ColumnIndex).Value = Valor(value); }
        }

        public Font Font => new Font(rango);

        public Interior Interior => new Interior(rango);

        public Borders Borders => new Borders(rango);

        public XlHAlign HorizontalAlignment
        {
            set
            {
                switch (value)
                {
                    case XlHAlign.xlHAlignCenter:
                        rango.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                        break;
                    default:
                        throw new NotSupportedException(value.ToString());
                }
            }
        }

        /// <summary>Across true merges each row of the range on its own; false merges the whole block.</summary>
        public void Merge(bool Across)
        {
            if (Across)
            {
                foreach (IXLRangeRow fila in rango.Rows())
                {
                    fila.Merge();
                }
            }
            else
            {
                rango.Merge();
            }
        }

        /// <summary>Fits the width of each of the range's columns that holds data to its contents.</summary>
        public void AutoFit()
        {
            int primera = rango.RangeAddress.FirstAddress.ColumnNumber;
            int ultima = rango.RangeAddress.LastAddress.ColumnNumber;
            rango.Worksheet.ColumnsUsed(c => c.ColumnNumber() >= primera && c.ColumnNumber() <= ultima).AdjustToContents();
        }

        private IXLCell Celda(object fila, object columna)
        {
            return rango.Cell(Convert.ToInt32(fila), Convert.ToInt32(columna));
        }

        private static XLCellValue Valor(object valor)
        {
            if (valor == null || valor is DBNull)
            {
                return Blank.Value;
            }
            string texto = valor as string;
            if (texto != null)
            {
                double numero;
                if (double.TryParse(texto, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out numero))
                {
                    return numero;
                }
                return texto;
            }
            return XLCellValue.FromObject(valor, CultureInfo.CurrentCulture);
        }

        internal static XLColor Color(int ole)
        {
            return XLColor.FromArgb(ole & 0xFF, (ole >> 8) & 0xFF, (ole >> 16) & 0xFF);
        }
    }

    public class Font
    {
        private readonly IXLRange rango;

        internal Font(IXLRange rango)
        {
            this.rango = rango;
        }

        public bool Bold
        {
            set { rango.Style.Font.Bold = value; }
        }

        public double Size
        {
            set { rango.Style.Font.FontSize = value; }
        }

        public int Color
        {
            set { rango.Style.Font.FontColor = Range.Color(value); }
        }
    }

    public class Interior
    {
        private readonly IXLRange rango;

        internal Interior(IXLRange rango)
        {
            this.rango = rango;
        }

        /// <summary>A solid fill of this color.</summary>
        public int Color
        {
            set { rango.Style.Fill.BackgroundColor = Range.Color(value); }
        }
    }

    /// <summary>The borders of a range taken together: every outer edge and every inner line.</summary>
    public class Borders
    {
        private readonly IXLRange rango;

        internal Borders(IXLRange rango)
        {
            this.rango = rango;
        }

        /// <summary>A continuous line draws at Excel's default weight, thin.</summary>
        public XlLineStyle LineStyle
        {
            set
            {
                switch (value)
                {
                    case XlLineStyle.xlContinuous:
                        Linea(XLBorderStyleValues.Thin);
                        break;
                    default:
                        throw new NotSupportedException(value.ToString());
                }
            }
        }

        public XlBorderWeight Weight
        {
            set
            {
                switch (value)
                {
                    case XlBorderWeight.xlMedium:
                        Linea(XLBorderStyleValues.Medium);
                        break;
                    default:
                        throw new NotSupportedException(value.ToString());
                }
            }
        }

        private void Linea(XLBorderStyleValues estilo)
        {
            rango.Style.Border.OutsideBorder = estilo;
            rango.Style.Border.InsideBorder = estilo;
        }
    }
}
