/*
 * Holds one client's contact fields and balance. SaldoFormateado puts Var.moneda before Saldo
 * formatted with two decimals and group separators, following the current culture.
 */
namespace SYNORIO.Clientes
{
    public class ECliente
    {
        public int IdCliente { get; set; }
        public string Nombre { get; set; }
        public string Nit { get; set; }
        public string Telefono { get; set; }
        public string Direccion { get; set; }
        public string Fechar { get; set; }
        public string Fechau { get; set; }
        public string Correo { get; set; }
        public double Saldo { get; set; }
        public string SaldoFormateado { get { return string.Format("{0} {1:N2}", Var.moneda, Saldo); } }

    }
}
