/*
 * N_Facturas holds a customer's Nit, Nombre and Direccion with Autorizacion, Serie, Numero and
 * Fecha as strings and monto as a double. N_Respuesta carries resultado, Guid, Serie, Numero and
 * Link, all strings.
 */
using System;

namespace SYNORIO.Entidades
{
    public class N_Facturas
    {
        public int IdCliente { get; set; }
        public string Nit { get; set; }

        public string Nombre { get; set; }

        public string Direccion { get; set; }
        public string Autorizacion { get; set; }

        public string Serie { get; set; }

        public string Numero { get; set; }

        public string Fecha { get; set; }

        public double monto { get; set; }

        public int IdFactura { get; set; }

    }

    class N_Respuesta
    {
        public string resultado { get; set; }
        public string Guid { get; set; }
        public string Serie { get; set; }
        public string Numero { get; set; }
        public string Link { get; set; }

    }


}
