/*
 * Holds one abono record. MontoFormateado puts Var.moneda before Monto formatted with N2, so
 * 1234.5 gives "1,234.50" under en-US culture.
 */
namespace SYNORIO.Clientes
{
    public class EAbono
    {
        public int IdAbono { get; set; }
        public string Fecha { get; set; }
        public double Monto { get; set; }
        public string Nombre { get; set; }
        public string Detalle { get; set; }
        public string MontoFormateado { get { return string.Format("{0} {1:N2}", Var.moneda, Monto); } }

    }
}
