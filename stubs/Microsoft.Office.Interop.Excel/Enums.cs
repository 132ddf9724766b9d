// Stand-in for the Excel COM enumerations SYNORIO's Excel/ReporteExcel.cs uses, with Excel's own values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign
    {
        xlHAlignCenter = -4108
    }

    public enum XlLineStyle
    {
        xlContinuous = 1
    }

    public enum XlBorderWeight
    {
        xlMedium = -4138
    }
}
