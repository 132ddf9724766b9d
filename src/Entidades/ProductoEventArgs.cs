/*
 * Event data that carries one ProductosBusqueda value, set by its constructor.
 */
using System;

namespace SYNORIO.Entidades
{
    public class ProductoEventArgs : EventArgs
    {
        public ProductosBusqueda Valor { get; set; }
        public ProductoEventArgs(ProductosBusqueda valor)
        {
            Valor = valor;
        }
    }
}
