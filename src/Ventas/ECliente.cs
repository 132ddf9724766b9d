/*
 * Holds the identifier, tax number, name, address and phone of a customer.
 */
namespace SYNORIO.Ventas
{
    public class ECliente
    {
        public string idcliente { get; set; }

        public string nit { get; set; }

        public string nombre { get; set; }

        public string direccion { get; set; }

        public string telefono { get; set; }
    }
}
