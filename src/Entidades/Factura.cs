/*
 * Declares an internal Factura type that has no members.
 */
namespace SYNORIO.Entidades
{
    class Factura
    {
    }
}
