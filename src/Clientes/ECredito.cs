/*
 * Holds one credito record. MontoFormateado and SaldoFormateado each put Var.moneda before their
 * value, formatted with N2; for example, 50 becomes "50.00".
 */
namespace SYNORIO.Clientes
{
    public class ECredito
    {
        public int IdCredito { get; set; }
        public string Nombre { get; set; }
        public double Monto { get; set; }
        public double Saldo { get; set; }
        public string Fecha { get; set; }
        public string Usuario { get; set; }
        public string MontoFormateado { get { return string.Format("{0} {1:N2}", Var.moneda, Monto); } }
        public string SaldoFormateado { get { return string.Format("{0} {1:N2}", Var.moneda, Saldo); } }
    }
}
