/*
 * Property bag that pairs a data string with two flags, Estado and Vacio, all freely settable.
 */
namespace SYNORIO.Entidades
{
    class Reader
    {
        string data;
        bool estado;
        bool vacio;

        public string Data { get => data; set => data = value; }
        public bool Estado { get => estado; set => estado = value; }
        public bool Vacio { get => vacio; set => vacio = value; }
    }
}
