/*
 * Row of display values. Every field, Monto and Color included, is a string, so amounts and
 * colours must be turned into text before assignment.
 */
using SYNORIO.Entidades;

namespace SYNORIO.Entidades
{
    public class Tableros
    {
        public string Hora { get; set; }
        public string Idventa { get; set; }
        public string Cliente { get; set; }
        public string Monto { get; set; }
        public string Certificado { get; set; }
        public string Tienda { get; set; }
        public string Estado { get; set; }

        public string Color { get; set; }
    }
}
