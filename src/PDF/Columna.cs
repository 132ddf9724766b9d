namespace SYNORIO.PDF
{
    /// <summary>
    /// A report column: its header text and its width, as PDF/Reportes and Excel/ReporteExcel draw it.
    /// </summary>
    public class Columna
    {
        public string Nombre { get; set; }
        public float Ancho { get; set; }
    }
}
