/*
 * Holds one detail line: product text and double quantity, discount, price and subtotal. The
 * subtotal is stored, not computed.
 */
namespace SYNORIO.Entidades
{
    class DetalleFactura
    {
        public string Producto { get; set; }
        public double cantidad { get; set; }
        public double descuento { get; set; }
        public double precio { get; set; }
        public double subtotal { get; set; }
    }
}
