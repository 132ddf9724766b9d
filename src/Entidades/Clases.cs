/*
 * Defines the data types that the program's screens, reports and JSON payloads pass around:
 * customers, products with their presentations, orders, per-store quantities, users, stores and
 * report rows. Most types only hold properties. The computed properties turn codes into labels and
 * format names, amounts and dates for display, reading flags, the currency symbol and the user and
 * store lists from Var each time they are read. Producto keeps its presentations twice: as JSON
 * text, which RawJsonStringConverter reads and writes, and as a list built lazily from that text.
 * Prede, PredePedido, Subtotal and PesoTotal all work from that list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows.Documents;

namespace SYNORIO.Entidades
{
    /// <summary>
    /// Esta clase contiene los objetos que definen a un producto, una factura, cliente, proveedores, etc. 
    /// </summary>
    namespace Clases
    {
        /// <summary>
        /// Customer record. Pedido repeats the same contact fields inline next to its own
        /// idcliente.
        /// </summary>
        public class Cliente
        {
            public int idcliente{ get; set; }
            public string cliente { get; set; }
            public string nit { get; set; }
            public string direccion { get; set; }
            public string telefono { get; set; }
            public string referencia { get; set; }
            public string tienda { get; set; }
        }

        /// <summary>
        /// Line keyed by inventory row and presentation, with a quantity and a discount. Each value
        /// starts at 0. descuento is a decimal here, while Producto and Item use double, so moving
        /// a discount between them needs an explicit conversion.
        /// </summary>
        public class Guardado
        {
            public int idinventario { get; set; } = 0;
            public int cantidad { get; set; } = 0;
            public int idpresentacion { get; set; } = 0;
            public decimal descuento { get; set; } = 0;
        }
        /// <summary>
        /// Holds a document's guid, serie, numero and certificacion text along with the abono
        /// amount, date and id. Every one of these is a string, so montoabono must be parsed before
        /// any arithmetic. idcredito is the only numeric field and starts at 0.
        /// </summary>
        public class Certificacion
        {
            public string guid { get; set; }
            public string serie { get; set; }
            public string numero { get; set; }
            public string emision { get; set; }
            public string certificacion { get; set; }
            public string montoabono { get; set; }
            public string fechaabono { get; set; }
            public string link { get; set; }
            public string idabono { get; set; }
            public int idcredito { get; set; } = 0;
        }
        /// <summary>
        /// Line of a Documento. Its totals and tax are stored as given: nothing here recomputes
        /// total from cantidad, unitario or descuento.
        /// </summary>
        public class Item
        {
            public string tipo { get; set; }        // "B" o "S"
            public int cantidad { get; set; }       // Unidades vendidas
            public double peso { get; set; }        // Peso por unidad
            public string descripcion { get; set; } // Nombre del producto
            public double unitario { get; set; }    // Precio unitario sin impuestos
            public double descuento { get; set; }   // Descuento aplicado
            public double total { get; set; }
            public double impuesto { get; set; }
            public bool omitir { get; set; } = false;
        }
        /// <summary>
        /// Groups one customer, one certification and the item list. None of them is initialised,
        /// so items stays null until a caller assigns a list.
        /// </summary>
        public class Documento
        {
            public string documento { get; set; }
            public int tipo { get; set; }
            public string detalle { get; set; }
            public string numero { get; set; }
            public Cliente cliente { get; set; }
            public Certificacion certificacion { get; set; }
            public List<Item> items { get; set; }
        }
        public class Proveedor
        {
            public int idproveedor { get; set; }
            public string proveedor { get; set; }
            public string direccion { get; set; }
            public string nit { get; set; }
            public string telefono { get; set; }
            public int estado { get; set; }

            /// <summary>
            /// Maps estado to a label: 1 gives Activo, 2 gives Inactivo, and any other value,
            /// including the default 0, gives an empty string.
            /// </summary>
            public string Estado
            {
                get
                {
                    switch (estado)
                    {
                        case 1: return "Activo";
                        case 2: return "Inactivo";
                    }
                    return "";
                }
            }


        }
        public class Marca
        {
            public int idMarca { get; set; }
            public string marca { get; set; }
            public int estado { get; set; }

            /// <summary>
            /// Same mapping as Proveedor.Estado: 1 gives Activo, 2 gives Inactivo, anything else
            /// gives an empty string.
            /// </summary>
            public string Estado
            {
                get
                {
                    switch (estado)
                    {
                        case 1: return "Activo";
                        case 2: return "Inactivo";
                    }
                    return "";
                }
            }


        }
        public class Categoria
        {
            public int idcategoria { get; set; }
            public string categoria { get; set; }
            public int estado { get; set; }

            /// <summary>
            /// Same mapping: 1 gives Activo, 2 gives Inactivo, and 0 or any other code gives an
            /// empty string.
            /// </summary>
            public string Estado
            {
                get
                {
                    switch (estado)
                    {
                        case 1: return "Activo";
                        case 2: return "Inactivo";
                    }
                    return "";
                }
            }
        }
        /// <summary>
        /// One presentation of a product. prede equal to 1 marks the entry that Producto.Prede
        /// returns and moves. ProductoEnvio prices with precio, while Producto.Subtotal uses
        /// preciosel. cantidad is the multiplier in Producto.PesoTotal.
        /// </summary>
        public class Presentacion
        {
            public int idpresentacion { get; set; }
            public string presentacion { get; set; }
            public int estado { get; set; }
            public int prede { get; set; }
            public double precio { get; set; }
            public double preciosel { get; set; }
            public int cantidad { get; set; }

            /// <summary>
            /// Integer discount with default 0, unlike the double discounts on Producto and
            /// ProductoEnvio.
            /// </summary>
            public int descuento { get; set; } = 0;
            /// <summary>
            /// Same status mapping as the other catalog types: 1 gives Activo, 2 gives Inactivo,
            /// otherwise an empty string.
            /// </summary>
            public string Estado
            {
                get
                {
                    switch (estado)
                    {
                        case 1: return "Activo";
                        case 2: return "Inactivo";
                    }
                    return "";
                }
            }
        }
        /// <summary>
        /// Product line. The presentaciones string is the serialized form and Presentaciones is the
        /// working list built from it. Edits made to entries in the list reach the string only
        /// through the Presentaciones setter or ActualizarStringBase64.
        /// </summary>
        public class Producto
        {

            /// <summary>
            /// Backing list for Presentaciones. Null means it has not yet been built. Once set, it
            /// is returned as is and the presentaciones string is not read again, so assigning new
            /// text to presentaciones later does not refresh it.
            /// </summary>
            private List<Presentacion> _presentacionesCache;

            public string codigo { get; set; }
            public string correlativo { get; set; }
            public string categoria { get; set; }
            public string producto { get; set; }
            public string marca { get; set; }
            public int stock { get; set; }
            public int cantidad1 { get; set; }
            public int cantidad2 { get; set; }
            public double compra { get; set; }
            public int idinventario { get; set; }
            public int idproducto { get; set; }


            /// <summary>
            /// With this converter the property can be read from either a JSON string or an inline
            /// array or object, and it is written back as raw JSON instead of a quoted string.
            /// </summary>
            [Newtonsoft.Json.JsonConverter(typeof(RawJsonStringConverter))]
            public string presentaciones { get; set; }
            public bool omitido { get; set; } = false;
            public int cantidad { get; set; }
            public string fecha_ven { get; set; }
            public int iddetalle { get; set; }
            /// <summary>
            /// Per-unit amount that Subtotal subtracts from Prese.preciosel.
            /// </summary>
            public double descuento { get; set; } = 0.0;
            public int bonificacion { get; set; } = 0;
            /// <summary>
            /// Weight that PesoTotal multiplies by cantidad and by the chosen presentation's
            /// cantidad.
            /// </summary>
            public double peso { get; set; } = 0.0;


            /// <summary>
            /// Returns the first entry whose prede is 1. When none is marked or the list is empty,
            /// it returns a new Presentacion with zeroed fields that belongs to no list.
            /// </summary>
            public Presentacion Prede
            {
                get
                {
                    return Presentaciones
                        .FirstOrDefault(item => item.prede == 1) ?? new Presentacion();
                }
                // Clears the flag on every marked entry, then marks the entry whose idpresentacion
                // matches value, so at most one stays marked. If nothing matches, none is marked.
                // Only the list objects change; presentaciones keeps its old text until
                // ActualizarStringBase64 runs.
                set
                {
                    foreach (var presentacion in Presentaciones)
                    {
                        if (presentacion.prede == 1)
                        {
                            presentacion.prede = 0;
                        }
                    }

                    var itemPrede = Presentaciones
                        .FirstOrDefault(item => item.idpresentacion == value.idpresentacion);
                    if (itemPrede != null)
                    {
                        itemPrede.prede = 1;
                    }
                }
            }

            /// <summary>
            /// Presentation chosen for this line, which Subtotal and Impresion read. It is a
            /// separate property: setting it does not change Prede or any prede flag.
            /// </summary>
            public Clases.Presentacion Prese { get; set; }

            /// <summary>
            /// Builds the display name from Var.mostrarcategoria and Var.mostrarmarca. With
            /// categoria Cat, producto Prod and marca Mar, both flags at 1 give Cat Prod Mar, only
            /// the category flag gives Cat Prod, only the brand flag gives Prod Mar, and anything
            /// else gives Prod. The flags are read on each access, so changing them affects objects
            /// already loaded.
            /// </summary>
            public string Detalle
            {
                get
                {
                    string nombre = "";

                    if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                    {
                        nombre = $"{categoria} {producto} {marca}";
                    }
                    else
                    {
                        if (Var.mostrarcategoria == 1)
                        {
                            nombre = $"{categoria} {producto}";
                        }
                        else
                        {
                            if (Var.mostrarmarca == 1)
                            {
                                nombre = $"{producto} {marca}";
                            }
                            else
                            {
                                nombre = $"{producto}";
                            }
                        }
                    }
                    return nombre;
                }
            }
            /// <summary>
            /// Printed name. It uses the same layout as Detalle, driven by Var.impcat and
            /// Var.impmar instead.
            /// </summary>
            public string Impresion
            {
                get
                {
                    string nombre = "";

                    if (Var.impcat == 1 && Var.impmar == 1)
                    {
                        nombre = $"{categoria} {producto} {marca}";
                    }
                    else
                    {
                        if (Var.impcat == 1)
                        {
                            nombre = $"{categoria} {producto}";
                        }
                        else
                        {
                            if (Var.impmar == 1)
                            {
                                nombre = $"{producto} {marca}";
                            }
                            else
                            {
                                nombre = $"{producto}";
                            }
                        }
                    }
                    // When Var.impprese is 1 and Prese is set, the presentation name is appended
                    // after a space, so Prod with presentation Caja becomes Prod Caja. Without
                    // Prese, the name stays as built.
                    if (Var.impprese == 1)
                    {
                        if (Prese != null)
                        {
                            nombre = $"{nombre} {Prese.presentacion}";
                        }

                    }
                    return nombre;

                }
            }

            public List<Presentacion> Presentaciones
            {
                // On first read, deserializes presentaciones into the cache. When the string is
                // null or empty, it caches an empty list instead, so callers never get null and
                // entries added to that list stay on the object.
                get
                {
                    if (_presentacionesCache == null && !string.IsNullOrEmpty(presentaciones))
                    {
                        _presentacionesCache = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Clases.Presentacion>>(presentaciones);                 

                    }

                    return _presentacionesCache ?? (_presentacionesCache = new List<Presentacion>());

                }
                // Replaces the cache and then rewrites presentaciones at once, so right after
                // assignment the string and the list match.
                set
                {
                    _presentacionesCache = value;
                    ActualizarStringBase64();
                }
            }

            /// <summary>
            /// Serializes the current cache to plain JSON text and stores it in presentaciones. If
            /// the cache has never been built, it does nothing and the string keeps its value. Call
            /// it after editing entries in place, for example through Prede, so the serialized form
            /// catches up.
            /// </summary>
            public void ActualizarStringBase64()
            {
                if (_presentacionesCache != null)
                {
                    var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(_presentacionesCache);
                    presentaciones = jsonString;
                }
            }

            /// <summary>
            /// Line total: cantidad times Prese.preciosel minus the per-unit descuento. For
            /// example, preciosel 10.50, descuento 0.50 and cantidad 3 give 3 × 10.00 = 30.00.
            /// Prese must be set before this is read.
            /// </summary>
            public double Subtotal
            {
                get
                {
                    double Nprecio = Prese.preciosel - descuento;
                    return (cantidad * Nprecio);
                }
            }


            /// <summary>
            /// Presentation id chosen for an order line. PredePedido and PesoTotal look it up in
            /// Presentaciones.
            /// </summary>
            public int idpresentacion { get; set; }

            public int exento { get; set; } = 0;
            /// <summary>
            /// Scans the whole list and keeps the last entry whose idpresentacion matches. With no
            /// match, it returns a new Presentacion whose numeric fields are 0.
            /// </summary>
            public Presentacion PredePedido
            {
                get
                {
                    Presentacion predePedido = new Presentacion();
                    foreach (var item in Presentaciones)
                    {
                        if (item.idpresentacion == idpresentacion)
                        {

                            predePedido = item;
                        }
                    }
                    return predePedido;
                }
            }
            /// <summary>
            /// Line weight is peso × cantidad × units in the chosen presentation, so 0.5 × 4 × 12 =
            /// 24. An unmatched idpresentacion gives a presentation cantidad of 0, so the result is
            /// 0.
            /// </summary>
            public double PesoTotal
            {
                get
                {
                    return peso * cantidad * PredePedido.cantidad;
                }
            }

        }
        public class Pedido
        {
            public int idpedido { get; set; }
            public int idcliente { get; set; }
            public string nit { get; set; }
            public string cliente { get; set; }
            public string direccion { get; set; }
            public string telefono { get; set; }
            public string referencia { get; set; }

            public string fechaabono { get; set; }
            public double abono { get; set; }
            public int metodo { get; set; }
            public string tienda { get; set; }
            public string fecha { get; set; }
            public int estado { get; set; }
            public int idusuario { get; set; }

            /// <summary>
            /// Reformats fecha as dd-MM-yyyy HH:mm:ss. fecha must hold a value DateTime.Parse
            /// accepts under the current culture, or the getter throws.
            /// </summary>
            public string Fecha
            {
                get
                {
                    return DateTime.Parse(fecha).ToString("dd-MM-yyyy HH:mm:ss");
                }
            }

            /// <summary>
            /// Finds idusuario in Var.usuarios and returns nombre and apellido joined by a space.
            /// If several users match, the last one wins; if none matches, the result is empty.
            /// </summary>
            public string Vendedor
            {
                get
                {
                    string Nombre = "";
                    foreach (var item in Var.usuarios)
                    {
                        if (item.idusuario == idusuario)
                        {
                            Nombre = item.nombre + " " + item.apellido;
                        }
                    }
                    return Nombre;
                }
            }

            /// <summary>
            /// Serialized list. Productos wraps it so readers get an empty list instead of null,
            /// creating and storing that list on first access.
            /// </summary>
            public List<Producto> productos { get; set; }

            public List<Producto> Productos
            {
                get
                {
                    if (productos == null)
                    {
                        productos = new List<Producto>();
                    }
                    return productos;
                }
                set
                {
                    productos = value;
                }

            }
        }
        /// <summary>
        /// Two quantities tied to one store, kept per product in ProductoEnvio.Cantidades.
        /// </summary>
        public class CantidadesEnvio
        {
            public int Cantidad1 { get; set; }
            public int Cantidad2 { get; set; }
            public int IdTienda { get; set; }
        }
        /// <summary>
        /// Product line that carries Detalle and Impresion as plain strings instead of computing
        /// them, holds per-store quantities, and prices itself from its own presentation list.
        /// </summary>
        public class ProductoEnvio
        {
            public string Codigo { get; set; }
            public string Categoria { get; set; }
            public string Producto { get; set; }
            public string Marca { get; set; }
            public int Cantidad1 { get; set; }
            public int Cantidad2 { get; set; }
            public double Compra { get; set; }
            public double descuento { get; set; }
            public int Idinventario { get; set; }
            public int Idproducto { get; set; }
            public int idpresentacion { get; set; }
            public List<CantidadesEnvio> Cantidades { get; set; }
            public string Detalle { get; set; }
            public string Impresion { get; set; }
            public string Fecha { get; set; }
            /// <summary>
            /// Uses precio of the matched presentation, where Producto.Subtotal uses preciosel. It
            /// subtracts descuento and multiplies by SubCantidad1, so precio 20, descuento 2 and
            /// SubCantidad1 5 give 90.
            /// </summary>
            public double Sub
            {
                get
                {
                    return (PredePedido.precio - descuento) * SubCantidad1;
                }
            }
            public int SubCantidad1 { get; set; }
            public int SubCantidad2 { get; set; }
            public string Estado { get; set; }

            public string SCanti { get; set; }

            /// <summary>
            /// Currency symbol from Var.moneda, a space, then the amount with two decimals and
            /// current-culture grouping. Under an English culture, 1234.5 becomes 1,234.50.
            /// </summary>
            public string SubFormateado => string.Format("{0} {1:N2}", Var.moneda, Sub);
            public string CompraFormateado => string.Format("{0} {1:N2}", Var.moneda, Compra);

            /// <summary>
            /// A plain list here, not JSON text as in Producto. Presentaciones creates it on first
            /// read.
            /// </summary>
            public List<Presentacion> presentaciones { get; set; }
            public List<Presentacion> Presentaciones
            {
                get
                {
                    if (presentaciones == null)
                    {
                        presentaciones = new List<Presentacion>();
                    }
                    return presentaciones;
                }
                set
                {
                    presentaciones = value;
                }

            }
            /// <summary>
            /// Same lookup as Producto.PredePedido: the last match by idpresentacion, or an empty
            /// Presentacion whose precio is 0 and whose presentacion is null.
            /// </summary>
            public Presentacion PredePedido
            {
                get
                {
                    Presentacion predePedido = new Presentacion();
                    foreach (var item in Presentaciones)
                    {
                        if (item.idpresentacion == idpresentacion)
                        {

                            predePedido = item;
                        }
                    }
                    return predePedido;
                }
            }

            /// <summary>
            /// presentacion and Precio both go through PredePedido, so each read scans the list
            /// again.
            /// </summary>
            public string presentacion
            {
                get
                {
                    return PredePedido.presentacion;
                }
            }
            public double Precio
            {
                get
                {
                    return PredePedido.precio;
                }
            }
        }

        public class E_L_Autoinicio
        {
            public string Nit { get; set; }
            public string Usuario { get; set; }
            public string Password { get; set; }
        }
        public class Impresora
        {
            public string impresora { get; set; }
            public bool termica { get; set; }
        }
        /// <summary>
        /// Format settings. Apart from Nombre, mensaje1 and logo, every field is an int that starts
        /// at 0.
        /// </summary>
        public class Formato
        {
            public string Nombre { get; set; }
            public int numero { get; set; } = 0;
            public int tipo { get; set; } = 0;
            public int bs { get; set; } = 0;
            public int peso { get; set; } = 0;
            public int descuento { get; set; } = 0;
            public int impuesto { get; set; } = 0;
            public int fuente { get; set; } = 0;
            public int pesototal { get; set; } = 0;
            public int imprimir_marca { get; set; } = 0;
            public int imprimir_categoria { get; set; } = 0;
            public int imprimir_presentacion { get; set; } = 0;
            public string mensaje1 { get; set; }
            public string logo { get; set; }

        }
        public class Permiso
        {
            /// <summary>
            /// idpermiso.
            /// </summary>
            public int Idpermiso { get; set; }
            /// <summary>
            /// Si el permiso es 0 o 2 info para reportes, si es 1 info para el modulo o menu.
            /// </summary>
            public int Modulo { get; set; }
            public int Estado { get; set; }
        }
        public class Modulos
        {
            public int Idmodulo { get; set; }
            public string Modulo { get; set; }
            public int Estado { get; set; }
        }
        /// <summary>
        /// Report row with one int column per month plus TotalAnual. Nothing here checks that
        /// TotalAnual equals the sum of the months.
        /// </summary>
        public class Informeproducto
        {
            public int idproducto { get; set; }
            public string categoria { get; set; }
            public string NombreProducto { get; set; }
            public string marca { get; set; }
            public int Enero { get; set; }
            public int Febrero { get; set; }
            public int Marzo { get; set; }
            public int Abril { get; set; }
            public int Mayo { get; set; }
            public int Junio { get; set; }
            public int Julio { get; set; }
            public int Agosto { get; set; }
            public int Septiembre { get; set; }
            public int Octubre { get; set; }
            public int Noviembre { get; set; }
            public int Diciembre { get; set; }
            public int TotalAnual { get; set; }
            /// <summary>
            /// Same composition as Producto.Detalle, but keyed to Var.categoria and Var.marca.
            /// Those flags differ from the ones Detalle reads, so report names and line names can
            /// differ for the same product.
            /// </summary>
            public string ProductoFormateado
            {
                get
                {
                    string nombre = "";

                    if (Var.categoria == 1 && Var.marca == 1)
                    {
                        nombre = $"{categoria} {NombreProducto} {marca}";
                    }
                    else
                    {
                        if (Var.categoria == 1)
                        {
                            nombre = $"{categoria} {NombreProducto}";
                        }
                        else
                        {
                            if (Var.marca == 1)
                            {
                                nombre = $"{NombreProducto} {marca}";
                            }
                            else
                            {
                                nombre = $"{NombreProducto}";
                            }
                        }
                    }
                    return nombre;
                }
            }
        }
        public class InformePedidos
        {
            public int idpedido { get; set; }
            public int idcliente { get; set; }
            public string nit { get; set; }
            public string fecha { get; set; }
            public string cliente { get; set; }
            public string direccion { get; set; }
            public int despachado { get; set; }
            public string tienda { get; set; }
            public string referencia { get; set; }
            public string telefono { get; set; }
            public string fechaentrega { get; set; }
            public string vendedor { get; set; }
            public string despachador { get; set; }
            public string repartidor { get; set; }
            public string fechacertificacion { get; set; }
            public string autorizacion { get; set; }
            public string serie { get; set; }
            public string numero { get; set; }
            public double monto { get; set; }
            /// <summary>
            /// This getter and the next two reformat their string to dd-MM-yyyy HH:mm:ss. Each
            /// needs a value DateTime.Parse can read, or it throws.
            /// </summary>
            public string Fecha
            {
                get
                {
                    return DateTime.Parse(fecha).ToString("dd-MM-yyyy HH:mm:ss");
                }
            }
            public string FechaCertificacion
            {
                get
                {
                    return DateTime.Parse(fechacertificacion).ToString("dd-MM-yyyy HH:mm:ss");
                }
            }
            public string FechaEntrega
            {
                get
                {
                    return DateTime.Parse(fechaentrega).ToString("dd-MM-yyyy HH:mm:ss");
                }
            }
            /// <summary>
            /// Currency symbol, a space, then monto with two decimals and current-culture grouping.
            /// </summary>
            public string Monto => string.Format("{0} {1:N2}", Var.moneda, monto);
            /// <summary>
            /// Only 1 reads as Si; 0 and every other value read as No.
            /// </summary>
            public string Despachado
            {
                get
                {
                    if (despachado == 1)
                    {
                        return "Si";
                    }
                    else
                    {
                        return "No";
                    }
                }
            }
        }

        /// <summary>
        /// TotalUnidadesVendidas is a string while TotalRecaudado is a double, so numeric
        /// comparison on units needs parsing first.
        /// </summary>
        public class InformeTops
        {
            public int idproducto { get; set; }
            public string categoria { get; set; }
            public string NombreProducto { get; set; }
            public string marca { get; set; }

            public string TotalUnidadesVendidas { get; set; }
            public double TotalRecaudado { get; set; }

            /// <summary>
            /// Same flags and layout as Informeproducto.ProductoFormateado.
            /// </summary>
            public string ProductoFormateado
            {
                get
                {
                    string nombre = "";

                    if (Var.categoria == 1 && Var.marca == 1)
                    {
                        nombre = $"{categoria} {NombreProducto} {marca}";
                    }
                    else
                    {
                        if (Var.categoria == 1)
                        {
                            nombre = $"{categoria} {NombreProducto}";
                        }
                        else
                        {
                            if (Var.marca == 1)
                            {
                                nombre = $"{NombreProducto} {marca}";
                            }
                            else
                            {
                                nombre = $"{NombreProducto}";
                            }
                        }
                    }
                    return nombre;
                }
            }
        }

        public class InformeMuertos
        {
            public int idproducto { get; set; }
            public string categoria { get; set; }
            public string NombreProducto { get; set; }
            public string marca { get; set; }

            /// <summary>
            /// Both values are strings and are shown as received, with no date or number formatting
            /// here.
            /// </summary>
            public string UltimaVenta { get; set; }
            public string StockTotal { get; set; }

            /// <summary>
            /// Same flags and layout as Informeproducto.ProductoFormateado.
            /// </summary>
            public string ProductoFormateado
            {
                get
                {
                    string nombre = "";

                    if (Var.categoria == 1 && Var.marca == 1)
                    {
                        nombre = $"{categoria} {NombreProducto} {marca}";
                    }
                    else
                    {
                        if (Var.categoria == 1)
                        {
                            nombre = $"{categoria} {NombreProducto}";
                        }
                        else
                        {
                            if (Var.marca == 1)
                            {
                                nombre = $"{NombreProducto} {marca}";
                            }
                            else
                            {
                                nombre = $"{NombreProducto}";
                            }
                        }
                    }
                    return nombre;
                }
            }
        }
        public class DetallePedido
        {
            public int cantidad { get; set; }
            public string categoria { get; set; }
            public string producto { get; set; }
            public string marca { get; set; }

            public string presentacion { get; set; }

            /// <summary>
            /// peso is an int here, while Producto and ProductoCompra hold it as a double.
            /// </summary>
            public int peso { get; set; }
            public double precio { get; set; }
            public double descuento { get; set; }

            /// <summary>
            /// (precio − descuento) × cantidad as N2 text. For example, precio 15, descuento 1.25
            /// and cantidad 2 give 27.50. Unlike the currency-formatted properties, it has no
            /// currency symbol.
            /// </summary>
            public string Subtotal
            {
                get
                {
                    return ((precio - descuento) * cantidad).ToString("N2");
                }
            }



            /// <summary>
            /// Same composition as Informeproducto.ProductoFormateado, using Var.categoria and
            /// Var.marca.
            /// </summary>
            public string ProductoFormateado
            {
                get
                {
                    string nombre = "";

                    if (Var.categoria == 1 && Var.marca == 1)
                    {
                        nombre = $"{categoria} {producto} {marca}";
                    }
                    else
                    {
                        if (Var.categoria == 1)
                        {
                            nombre = $"{categoria} {producto}";
                        }
                        else
                        {
                            if (Var.marca == 1)
                            {
                                nombre = $"{producto} {marca}";
                            }
                            else
                            {
                                nombre = $"{producto}";
                            }
                        }
                    }
                    return nombre;
                }
            }
        }
        public class ProductoCompra
        {
            public string codigo { get; set; }
            public string categoria { get; set; }
            public string producto { get; set; }
            public string marca { get; set; }
            public int stock { get; set; }
            public int c1 { get; set; }

            /// <summary>
            /// Este valor solo se obtiene en la consulta, solo para mostrar la cant total para llegar al stock minimo.
            /// </summary>
            public int cantidad1 { get { return c1; } }
            public int idinventario { get; set; }
            public int idproducto { get; set; }
            public string correlativo { get; set; }

            public int stock_minimo { get; set; }
            public double compra { get; set; }
            public int estado { get; set; }
            public string fecha_ven { get; set; }
            public int cantidad2 { get; set; }
            public string referencias { get; set; }
            /// <summary>
            /// Var.moneda followed directly by the amount in F2, with no space and no digit
            /// grouping, so 1234.5 gives the symbol then 1234.50. This differs from the N2 formats
            /// used elsewhere in these types.
            /// </summary>
            public string Compra
            {
                get
                {
                    return Var.moneda + compra.ToString("F2");
                }
            }

            public double peso { get; set; }
            public int exento { get; set; }
            /// <summary>
            /// Same composition as Producto.Detalle, driven by Var.mostrarcategoria and
            /// Var.mostrarmarca.
            /// </summary>
            public string Detalle
            {
                get
                {
                    string nombre = "";

                    if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                    {
                        nombre = $"{categoria} {producto} {marca}";
                    }
                    else
                    {
                        if (Var.mostrarcategoria == 1)
                        {
                            nombre = $"{categoria} {producto}";
                        }
                        else
                        {
                            if (Var.mostrarmarca == 1)
                            {
                                nombre = $"{producto} {marca}";
                            }
                            else
                            {
                                nombre = $"{producto}";
                            }
                        }
                    }
                    return nombre;
                }
            }
        }
        /// <summary>
        /// Menu entry. Its view is created only when CrearVista is invoked. IdModulo is nullable,
        /// so an entry can exist without a module.
        /// </summary>
        public class OpcionMenu
        {
            public string Titulo { get; set; }
            public int IdPermiso { get; set; }
            public int? IdModulo { get; set; }
            public Func<object> CrearVista { get; set; }
        }
        public class Usuario
        {
            public int idusuario { get; set; }
            public string usuario { get; set; }
            public string nombre { get; set; }
            public string apellido { get; set; }
            public string password { get; set; }
            public int nivel { get; set; }
            public int estado { get; set; }
            public int idtienda { get; set; }

            /// <summary>
            /// Maps nivel 1 to 5 to Administrador, Cajero, Bodeguero, Vendedor and Repartidor. Any
            /// other value gives an empty string.
            /// </summary>
            public string Nivel
            {
                get
                {
                    switch (nivel)
                    {
                        case 1: return "Administrador";
                        case 2: return "Cajero";
                        case 3: return "Bodeguero";
                        case 4: return "Vendedor";
                        case 5: return "Repartidor";
                        default: return "";
                    }
                }
            }

            /// <summary>
            /// Here 0 means Inactivo, whereas the catalog types use 2 for that label. Any other
            /// value gives an empty string.
            /// </summary>
            public string Estado
            {
                get
                {
                    switch (estado)
                    {
                        case 1: return "Activo";
                        case 0: return "Inactivo";
                    }
                    return "";
                }
            }
            /// <summary>
            /// Name of the store in Var.tiendas whose IdTienda matches idtienda. If several match,
            /// the last one wins; if none matches, the result is empty.
            /// </summary>
            public string Tienda
            {
                get
                {
                    string tienda = "";
                    foreach (Tiendas item in Var.tiendas)
                    {
                        if (item.IdTienda == idtienda)
                        {
                            tienda = item.Tienda;
                        }
                    }
                    return tienda;
                }
            }
        }
        public class Tiendas
        {
            public int IdTienda { get; set; }
            public string Tienda { get; set; }
            public string Emisor { get; set; }
            public string Establecimiento { get; set; }
            public string Nit { get; set; }
            public string Direccion { get; set; }
            public string Municipio { get; set; }
            public string Departamento { get; set; }
        }
        /// <summary>
        /// Lets a string property carry raw JSON text through Newtonsoft serialization.
        /// </summary>
        public class RawJsonStringConverter : Newtonsoft.Json.JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(string);

            /// <summary>
            /// A JSON null gives null and a JSON string gives its text unchanged. Any other token,
            /// such as an array, is loaded whole and rewritten compactly, so [ {"a": 1} ] becomes
            /// the text [{"a":1}].
            /// </summary>
            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                if (reader.TokenType == Newtonsoft.Json.JsonToken.Null) return null;
                if (reader.TokenType == Newtonsoft.Json.JsonToken.String) return reader.Value.ToString();
                var token = Newtonsoft.Json.Linq.JToken.Load(reader);
                return token.ToString(Newtonsoft.Json.Formatting.None);
            }

            /// <summary>
            /// Tries to parse the string as JSON and writes the resulting token inline, so
            /// [{"a":1}] is emitted as an array instead of a quoted string. A numeric string such
            /// as 123 also parses and is written as a number. Text that does not parse, such as
            /// abc, falls back to an ordinary string value.
            /// </summary>
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                }
                else
                {

                    try
                    {
                        Newtonsoft.Json.Linq.JToken token = Newtonsoft.Json.Linq.JToken.Parse(value.ToString());
                        token.WriteTo(writer);
                    }
                    catch
                    {
                        writer.WriteValue(value);
                    }
                }

            }
        }

        public class Cotizacion
        {
            public int idcotizacion { get; set; }
            public string nit { get; set; }
            public string cliente { get; set; }
            public string direccion { get; set; }
            public string fecha { get; set; }
            public string usuario { get; set; }

            /// <summary>
            /// Reformats fecha as dd-MM-yyyy HH:mm:ss. fecha must be readable by DateTime.Parse, or
            /// the getter throws.
            /// </summary>
            public string Fecha
            {
                get
                {
                    return DateTime.Parse(fecha).ToString("dd-MM-yyyy HH:mm:ss");
                }
            }
        }
        
       
    }       
}
