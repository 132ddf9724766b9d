/*
 * Pairs a string key with a string value, both supplied through its only constructor.
 */
namespace SYNORIO.Entidades
{
    public class ParametroApi
    {
        public string Llave { get; set; }
        public string Valor { get; set; }
        public ParametroApi(string llave, string valor)
        {
            Llave = llave;
            Valor = valor;
        }
    }
}
