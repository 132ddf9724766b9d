// Stand-in server for SYNORIO's web API: the in-memory data store. It holds the entity classes,
// one public static List per entity (seeded from datos.json beside the program), the lock every
// handler takes, and the helpers the Rutas* files share: session lookup, request values (the last
// value of a repeated key), Base64 with "+" restored from spaces, lenient dates, JSON answers, the
// product row the client parses, stock moves with their kardex entry, the tax authority's
// certification stand-in and a small PDF writer for the documents the server serves.
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SYNORIO.Servidor
{
    // ---------------------------------------------------------------- company, stores, settings

    public class Empresa
    {
        public int IdEmpresa { get; set; }
        public string Nit { get; set; } = "";
        public string Nombre { get; set; } = "";
        /// <summary>false: login answers Codigo "Inactivo" (service unpaid).</summary>
        public bool Activa { get; set; } = true;
        /// <summary>The account's "tipo", returned by login and set by panel/updatetipo.php.</summary>
        public int Tipo { get; set; }
        /// <summary>Size of the electronic invoice plan (config key planfel).</summary>
        public int PlanFel { get; set; }
    }

    public class Tienda
    {
        public int IdTienda { get; set; }
        public int IdEmpresa { get; set; }
        public string Nombre { get; set; } = "";
        public string Emisor { get; set; } = "";
        public string Establecimiento { get; set; } = "";
        public string Nit { get; set; } = "";
        public string Direccion { get; set; } = "";
        public string Municipio { get; set; } = "";
        public string Departamento { get; set; } = "";
    }

    /// <summary>
    /// Settings of one store. The lower-case members carry the names of the keys of the login's
    /// config section; establecimiento, nit, emisor, direccion, municipio and departamento come from
    /// the store, planfel from the company and felusadas is counted from the certified documents.
    /// </summary>
    public class Config
    {
        public int IdTienda { get; set; }
        public int vencimiento { get; set; }
        public int categoria { get; set; }
        public int marca { get; set; }
        public int impcat { get; set; }
        public int impmar { get; set; }
        public int mostrarcategoria { get; set; }
        public int mostrarmarca { get; set; }
        public int descuento { get; set; }
        public int sinstock { get; set; }
        public int documento { get; set; } = 1;
        public string telefonos { get; set; } = "";
        public string mensaje1 { get; set; } = "";
        public string mensaje2 { get; set; } = "";
        public int correlativo { get; set; }
        public double bloqueo { get; set; }
        public int cantidad2 { get; set; }
        public int impdescuento { get; set; }
        public int confirmacion { get; set; }
        public int certificador { get; set; }
        public string afiliacion { get; set; } = "GEN";
        public int preimpresion { get; set; }
        public string logo { get; set; } = "";
        public string moneda { get; set; } = "Q";
        public int impiva { get; set; }
        public int ver_total { get; set; }
        public int mantener_busqueda { get; set; }
        public int omitirdatos { get; set; }
        public int cambio_precio { get; set; }
        public int sinqr { get; set; }
        public int desbloquearcompra { get; set; }
        public int imppresentacion { get; set; } = 1;
        public int formato { get; set; } = 1;
        public int use_proveedor { get; set; }
        public int imagenes { get; set; }
    }

    /// <summary>Print format; the lower-case members are the keys of the login's formatos section.</summary>
    public class Formato
    {
        public int IdFormato { get; set; }
        public int IdEmpresa { get; set; }
        public string Nombre { get; set; } = "";
        public int numero { get; set; }
        public int tipo { get; set; }
        public int bs { get; set; }
        public int peso { get; set; }
        public int descuento { get; set; }
        public int impuesto { get; set; }
        public int fuente { get; set; }
        public int pesototal { get; set; }
        public int imprimir_marca { get; set; }
        public int imprimir_categoria { get; set; }
        public int imprimir_presentacion { get; set; }
        public string mensaje1 { get; set; } = "";
        public string logo { get; set; } = "";
    }

    // ---------------------------------------------------------------- users and permissions

    public class Usuario
    {
        public int IdUsuario { get; set; }
        public int IdEmpresa { get; set; }
        public int IdTienda { get; set; }
        /// <summary>Login name (the client's "usuario").</summary>
        public string Login { get; set; } = "";
        public string Nombre { get; set; } = "";
        public string Apellido { get; set; } = "";
        public string Password { get; set; } = "";
        /// <summary>0 owner/administrator, 1 Administrador, 2 Cajero, 3 Bodeguero, 4 Vendedor, 5 Repartidor.</summary>
        public int Nivel { get; set; }
        /// <summary>1 Activo, 0 Inactivo.</summary>
        public int Estado { get; set; } = 1;
        public string NombreCompleto => (Nombre + " " + Apellido).Trim();
    }

    /// <summary>
    /// One permission of the catalogue. Ids are numbered from 1 inside each module, as the client
    /// numbers them: module 1 (menu) 1..13, 2 (sales) 1..2, 3 (inventory) 1..3, 4 (reports) 1..14.
    /// </summary>
    public class Permiso
    {
        public int IdPermiso { get; set; }
        public int Modulo { get; set; }
        public string Nombre { get; set; } = "";
    }

    /// <summary>A user's grant of one permission (Estado 1) or its denial (0).</summary>
    public class PermisoUsuario
    {
        public int IdUsuario { get; set; }
        public int IdPermiso { get; set; }
        public int Modulo { get; set; }
        public int Estado { get; set; }
    }

    /// <summary>A module of the company's plan (Estado 1 = in the plan).</summary>
    public class Modulo
    {
        public int IdModulo { get; set; }
        public int IdEmpresa { get; set; }
        public string Nombre { get; set; } = "";
        public int Estado { get; set; } = 1;
    }

    public class Sesion
    {
        public string Code { get; set; } = "";
        public int IdEmpresa { get; set; }
        public int IdTienda { get; set; }
        public int IdUsuario { get; set; }
        public DateTime Inicio { get; set; }
    }

    // ---------------------------------------------------------------- catalogue

    /// <summary>Estado 1 Activo, 2 Inactivo (the client shows 1/2; it posts 0 for inactive).</summary>
    public class Categoria
    {
        public int IdCategoria { get; set; }
        public int IdEmpresa { get; set; }
        public string Nombre { get; set; } = "";
        public int Estado { get; set; } = 1;
    }

    public class Marca
    {
        public int IdMarca { get; set; }
        public int IdEmpresa { get; set; }
        public string Nombre { get; set; } = "";
        public int Estado { get; set; } = 1;
    }

    public class Proveedor
    {
        public int IdProveedor { get; set; }
        public int IdEmpresa { get; set; }
        public string Nombre { get; set; } = "";
        public string Direccion { get; set; } = "";
        public string Nit { get; set; } = "";
        public string Telefono { get; set; } = "";
        public int Estado { get; set; } = 1;
    }

    /// <summary>Product master data, shared by the company's stores.</summary>
    public class Producto
    {
        public int IdProducto { get; set; }
        public int IdEmpresa { get; set; }
        /// <summary>Barcode (the client's "codigo").</summary>
        public string Codigo { get; set; } = "";
        /// <summary>Internal code (the client's "correlativo").</summary>
        public string Correlativo { get; set; } = "";
        public string Nombre { get; set; } = "";
        public int IdCategoria { get; set; }
        public int IdMarca { get; set; }
        public int IdProveedor { get; set; }
        public double Peso { get; set; }
        public string Referencias { get; set; } = "";
        public string Imagen { get; set; } = "";
        public int Exento { get; set; }
        public int Estado { get; set; } = 1;
    }

    /// <summary>Sale pack of a product: Cantidad units for Precio; Prede 1 marks the default pack.</summary>
    public class Presentacion
    {
        public int IdPresentacion { get; set; }
        public int IdProducto { get; set; }
        public string Nombre { get; set; } = "";
        public int Cantidad { get; set; } = 1;
        public double Precio { get; set; }
        public int Prede { get; set; }
        /// <summary>1 = a discount may be given on this pack.</summary>
        public int Descuento { get; set; } = 1;
        public int CantidadCompra { get; set; }
        public int CantidadBoni { get; set; }
        public int Estado { get; set; } = 1;
    }

    /// <summary>
    /// The inventory row of one product in one store (the client's "idinventario"). Units are kept
    /// in two buckets: Cantidad1 (stock 1) and Cantidad2 (stock 2, the "sin factura" bucket used
    /// when the config key cantidad2 is 1). The client's "stock" is their sum. Change the buckets
    /// only through Datos.MoverStock.
    /// </summary>
    public class Stock
    {
        public int IdInventario { get; set; }
        public int IdProducto { get; set; }
        public int IdTienda { get; set; }
        public int Cantidad1 { get; set; }
        public int Cantidad2 { get; set; }
        /// <summary>Unit cost.</summary>
        public double Compra { get; set; }
        public int StockMinimo { get; set; }
        /// <summary>Expiry date; 1990-01-01 means none.</summary>
        public DateTime FechaVen { get; set; } = new DateTime(1990, 1, 1);
        public int Estado { get; set; } = 1;
        public int Total => Cantidad1 + Cantidad2;
    }

    /// <summary>
    /// Kardex entry written by Datos.MoverStock: Cantidad/Cantidad2 are the signed changes of the
    /// two buckets, Saldo1/Saldo2 the balances after it. Tipo is venta, compra, ajuste, envio or
    /// anulacion; Documento the id of the sale, purchase, shipment... that caused it.
    /// </summary>
    public class Movimiento
    {
        public int IdMovimiento { get; set; }
        public int IdProducto { get; set; }
        public int IdInventario { get; set; }
        public int IdTienda { get; set; }
        public DateTime Fecha { get; set; }
        public int Cantidad { get; set; }
        public int Cantidad2 { get; set; }
        public string Tipo { get; set; } = "";
        public int Documento { get; set; }
        public int IdUsuario { get; set; }
        public int Saldo1 { get; set; }
        public int Saldo2 { get; set; }
        public string Detalle { get; set; } = "";
    }

    /// <summary>IdCliente 1 is "Consumidor Final" (NIT CF), which the client uses without asking.</summary>
    public class Cliente
    {
        public int IdCliente { get; set; }
        public int IdEmpresa { get; set; }
        public string Nit { get; set; } = "";
        public string Nombre { get; set; } = "";
        public string Direccion { get; set; } = "";
        public string Telefono { get; set; } = "";
        public string Correo { get; set; } = "";
        public DateTime FechaRegistro { get; set; }
    }

    // ---------------------------------------------------------------- documents

    /// <summary>
    /// A sale. TipoDocumento 1 factura (certified), 3 comprobante, 4 N.A.; MetodoPago 1 efectivo,
    /// 2 tarjeta, 3 credito; Estado 1 activa, 0 anulada; IdCierre 0 while no cash close holds it.
    /// TipoDte is the certified DTE type (FACT, FPEQ, FCAM) or "". A sale made from an order keeps
    /// IdPedido and the dispatcher in IdDespachador.
    /// </summary>
    public class Venta
    {
        public int IdVenta { get; set; }
        public int IdTienda { get; set; }
        public int IdUsuario { get; set; }
        public int IdCliente { get; set; }
        public string Nit { get; set; } = "";
        public string Nombre { get; set; } = "";
        public string Direccion { get; set; } = "";
        public string Telefono { get; set; } = "";
        public string Correo { get; set; } = "";
        public DateTime Fecha { get; set; }
        public int TipoDocumento { get; set; }
        public string TipoDte { get; set; } = "";
        public int MetodoPago { get; set; }
        public double Total { get; set; }
        public double Descuento { get; set; }
        public double Ganancia { get; set; }
        public double MontoPro { get; set; }
        public double MontoSer { get; set; }
        public int Estado { get; set; } = 1;
        public string Certificacion { get; set; } = "";
        public string Serie { get; set; } = "";
        public string Numero { get; set; } = "";
        public DateTime? FechaCertificacion { get; set; }
        public string Link { get; set; } = "";
        public int IdCierre { get; set; }
        public int IdCotizacion { get; set; }
        public int IdPedido { get; set; }
        public int IdDespachador { get; set; }
        public string Observacion { get; set; } = "";
    }

    /// <summary>
    /// A sale line: Cantidad packs of IdPresentacion (CantidadUnidad units each) at Precio per pack,
    /// Descuento the line's total discount; Cantidad1/Cantidad2 the units taken from each bucket;
    /// SinStock 1 when more units were sold than the store had; Estado 1 activa, 0 anulada.
    /// </summary>
    public class DetalleVenta
    {
        public int IdDetalle { get; set; }
        public int IdVenta { get; set; }
        public int IdProducto { get; set; }
        public int IdInventario { get; set; }
        public int IdPresentacion { get; set; }
        public string Descripcion { get; set; } = "";
        public int Cantidad { get; set; }
        public int CantidadUnidad { get; set; } = 1;
        public double Precio { get; set; }
        public double PrecioLista { get; set; }
        public double Descuento { get; set; }
        public double Compra { get; set; }
        public double Ganancia { get; set; }
        public double Iva { get; set; }
        public int Cantidad1 { get; set; }
        public int Cantidad2 { get; set; }
        public int SinStock { get; set; }
        public int Estado { get; set; } = 1;
        public double Subtotal => Math.Round(Cantidad * Precio - Descuento, 2);
    }

    /// <summary>Credit opened by a sale paid with method 3; Saldo falls with each Abono.</summary>
    public class Credito
    {
        public int IdCredito { get; set; }
        public int IdVenta { get; set; }
        public int IdCliente { get; set; }
        public int IdTienda { get; set; }
        public int IdUsuario { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime FechaLimite { get; set; }
        public double Monto { get; set; }
        public double Saldo { get; set; }
        public int Estado { get; set; } = 1;
    }

    /// <summary>A payment on a credit; IdCierre 0 while no cash close holds it.</summary>
    public class Abono
    {
        public int IdAbono { get; set; }
        public int IdCredito { get; set; }
        public int IdUsuario { get; set; }
        public int IdTienda { get; set; }
        public DateTime Fecha { get; set; }
        public double Monto { get; set; }
        public string Detalle { get; set; } = "";
        public int IdCierre { get; set; }
        public int Estado { get; set; } = 1;
    }

    /// <summary>A quote. Estado 1 pendiente, 2 vendida (IdVenta set), 0 anulada.</summary>
    public class Cotizacion
    {
        public int IdCotizacion { get; set; }
        public int IdTienda { get; set; }
        public int IdUsuario { get; set; }
        public int IdCliente { get; set; }
        public string Nit { get; set; } = "";
        public string Cliente { get; set; } = "";
        public string Direccion { get; set; } = "";
        public DateTime Fecha { get; set; }
        public double Total { get; set; }
        public int Estado { get; set; } = 1;
        public int IdVenta { get; set; }
    }

    /// <summary>A quote line: Cantidad packs at Precio each, Descuento per pack.</summary>
    public class DetalleCotizacion
    {
        public int IdDetalle { get; set; }
        public int IdCotizacion { get; set; }
        public int IdInventario { get; set; }
        public int IdProducto { get; set; }
        public int IdPresentacion { get; set; }
        public int Cantidad { get; set; }
        public int CantidadUnidad { get; set; } = 1;
        public double Precio { get; set; }
        public double Descuento { get; set; }
        public double Compra { get; set; }
    }

    /// <summary>Free-text invoice (no stock). Tipo 1 certified factura, 0 comprobante; Estado 1/0.</summary>
    public class FacturaLibre
    {
        public int IdFacturaLibre { get; set; }
        public int IdTienda { get; set; }
        public int IdUsuario { get; set; }
        public int IdCliente { get; set; }
        public string Nit { get; set; } = "";
        public string Nombre { get; set; } = "";
        public string Direccion { get; set; } = "";
        public string Correo { get; set; } = "";
        public string Telefono { get; set; } = "";
        public DateTime Fecha { get; set; }
        public int Tipo { get; set; }
        public int MetodoPago { get; set; }
        public double Total { get; set; }
        public double Descuento { get; set; }
        public int Estado { get; set; } = 1;
        public string Certificacion { get; set; } = "";
        public string Serie { get; set; } = "";
        public string Numero { get; set; } = "";
        public DateTime? FechaCertificacion { get; set; }
        public string Link { get; set; } = "";
        public int IdCierre { get; set; }
    }

    /// <summary>Free invoice line; Descuento is the line's total discount.</summary>
    public class DetalleFacturaLibre
    {
        public int IdDetalle { get; set; }
        public int IdFacturaLibre { get; set; }
        public string Tipo { get; set; } = "B";
        public double Cantidad { get; set; }
        public string Descripcion { get; set; } = "";
        public double Precio { get; set; }
        public double Descuento { get; set; }
        public double Subtotal { get; set; }
        public double Iva { get; set; }
    }

    /// <summary>Credit (TipoNota 1, NCRE) or debit (2, NDEB) note against a certified sale.</summary>
    public class Nota
    {
        public int IdNota { get; set; }
        public int TipoNota { get; set; }
        public int IdVenta { get; set; }
        public int IdFacturaLibre { get; set; }
        public int IdTienda { get; set; }
        public int IdUsuario { get; set; }
        public DateTime Fecha { get; set; }
        public string Nit { get; set; } = "";
        public string Nombre { get; set; } = "";
        public string Direccion { get; set; } = "";
        public string Motivo { get; set; } = "";
        public string AutorizacionOrigen { get; set; } = "";
        public string SerieOrigen { get; set; } = "";
        public string NumeroOrigen { get; set; } = "";
        public double Total { get; set; }
        public string Certificacion { get; set; } = "";
        public string Serie { get; set; } = "";
        public string Numero { get; set; } = "";
        public DateTime? FechaCertificacion { get; set; }
        public string Link { get; set; } = "";
        public int Estado { get; set; } = 1;
    }

    public class DetalleNota
    {
        public int IdDetalle { get; set; }
        public int IdNota { get; set; }
        public string Tipo { get; set; } = "B";
        public double Cantidad { get; set; }
        public string Descripcion { get; set; } = "";
        public double Precio { get; set; }
        public double Descuento { get; set; }
    }

    /// <summary>Answer of the certification stand-in.</summary>
    public class Certificado
    {
        public bool Ok { get; set; }
        public string Mensaje { get; set; } = "";
        public string Autorizacion { get; set; } = "";
        public string Serie { get; set; } = "";
        public string Numero { get; set; } = "";
        public DateTime Fecha { get; set; }
    }

    // ---------------------------------------------------------------- request values

    /// <summary>
    /// The values of one request, query and form together, read as PHP read them: a repeated key
    /// gives its last value, a missing key gives "".
    /// </summary>
    public class Peticion
    {
        private readonly Dictionary<string, List<string>> valores = new Dictionary<string, List<string>>();

        public void Agregar(string clave, string valor)
        {
            if (!valores.TryGetValue(clave, out var lista))
            {
                lista = new List<string>();
                valores[clave] = lista;
            }
            lista.Add(valor ?? "");
        }

        public string this[string clave] =>
            valores.TryGetValue(clave, out var lista) && lista.Count > 0 ? lista[lista.Count - 1] : "";

        public bool Tiene(string clave) => valores.ContainsKey(clave);
        public int Int(string clave) => Datos.Ent(this[clave]);
        public double Dbl(string clave) => Datos.Num(this[clave]);
        /// <summary>The session token: the last "code" sent.</summary>
        public string Code => this["code"];
        /// <summary>The value parsed as JSON (object or array), or null.</summary>
        public JsonNode Json(string clave) => Datos.LeerJson(this[clave]);
        /// <summary>The value Base64-decoded (spaces back to "+") and parsed as JSON, or null.</summary>
        public JsonNode Base64Json(string clave) => Datos.LeerJson(Datos.DesdeBase64(this[clave]));
    }

    // ---------------------------------------------------------------- the store

    public static partial class Datos
    {
        /// <summary>Every handler reads and changes the lists only inside lock (Datos.Bloqueo).</summary>
        public static readonly object Bloqueo = new object();

        /// <summary>The first line of the client's version.dat; login answers it as Version.</summary>
        public static string Version = "2.52";

        // Each public static List is seeded from the datos.json key of the same name (any case),
        // so a list declared in another partial file of Datos is loaded the same way.
        public static List<Empresa> Empresas = new List<Empresa>();
        public static List<Tienda> Tiendas = new List<Tienda>();
        public static List<Config> Configs = new List<Config>();
        public static List<Formato> Formatos = new List<Formato>();
        public static List<Usuario> Usuarios = new List<Usuario>();
        public static List<Permiso> Permisos = new List<Permiso>();
        public static List<PermisoUsuario> PermisosUsuario = new List<PermisoUsuario>();
        public static List<Modulo> Modulos = new List<Modulo>();
        public static List<Sesion> Sesiones = new List<Sesion>();
        public static List<Categoria> Categorias = new List<Categoria>();
        public static List<Marca> Marcas = new List<Marca>();
        public static List<Proveedor> Proveedores = new List<Proveedor>();
        public static List<Producto> Productos = new List<Producto>();
        public static List<Presentacion> Presentaciones = new List<Presentacion>();
        public static List<Stock> Stocks = new List<Stock>();
        public static List<Movimiento> Movimientos = new List<Movimiento>();
        public static List<Cliente> Clientes = new List<Cliente>();
        public static List<Venta> Ventas = new List<Venta>();
        public static List<DetalleVenta> DetallesVenta = new List<DetalleVenta>();
        public static List<Credito> Creditos = new List<Credito>();
        public static List<Abono> Abonos = new List<Abono>();
        public static List<Cotizacion> Cotizaciones = new List<Cotizacion>();
        public static List<DetalleCotizacion> DetallesCotizacion = new List<DetalleCotizacion>();
        public static List<FacturaLibre> FacturasLibres = new List<FacturaLibre>();
        public static List<DetalleFacturaLibre> DetallesFacturaLibre = new List<DetalleFacturaLibre>();
        public static List<Nota> Notas = new List<Nota>();
        public static List<DetalleNota> DetallesNota = new List<DetalleNota>();

        /// <summary>Folder of the data file; the logos are served from its "logos" subfolder.</summary>
        public static string Carpeta = AppContext.BaseDirectory;

        private static readonly JsonSerializerOptions Entrada = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
        };

        private static readonly JsonSerializerOptions Salida = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>Fills every public static List of Datos from the file's key of the same name.</summary>
        public static void Cargar(string archivo)
        {
            Carpeta = Path.GetDirectoryName(Path.GetFullPath(archivo));
            using var doc = JsonDocument.Parse(File.ReadAllText(archivo),
                new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var raiz = doc.RootElement;
            foreach (var prop in raiz.EnumerateObject())
            {
                if (prop.Name.Equals("version", StringComparison.OrdinalIgnoreCase))
                {
                    Version = prop.Value.GetString();
                }
            }
            foreach (var campo in typeof(Datos).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!campo.FieldType.IsGenericType || campo.FieldType.GetGenericTypeDefinition() != typeof(List<>))
                {
                    continue;
                }
                foreach (var prop in raiz.EnumerateObject())
                {
                    if (prop.Name.Equals(campo.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        var lista = (System.Collections.IList)campo.GetValue(null);
                        var leidos = (System.Collections.IList)prop.Value.Deserialize(campo.FieldType, Entrada);
                        foreach (var x in leidos)
                        {
                            lista.Add(x);
                        }
                    }
                }
            }
        }

        /// <summary>Next id of a list: one more than the largest, 1 for an empty list.</summary>
        public static int NuevoId<T>(List<T> lista, Func<T, int> id) => lista.Count == 0 ? 1 : lista.Max(id) + 1;

        // ------------------------------------------------------------ session

        /// <summary>Starts a session for a user and returns its code.</summary>
        public static Sesion NuevaSesion(Usuario u)
        {
            var s = new Sesion
            {
                Code = Guid.NewGuid().ToString("N"),
                IdEmpresa = u.IdEmpresa,
                IdTienda = u.IdTienda,
                IdUsuario = u.IdUsuario,
                Inicio = DateTime.Now
            };
            Sesiones.Add(s);
            return s;
        }

        /// <summary>The session of a code (company, store, user), or null for an unknown code.</summary>
        public static Sesion Sesion(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }
            return Sesiones.LastOrDefault(s => s.Code == code.Trim());
        }

        /// <summary>Reads query and form of a request into a Peticion (last value of a key wins).</summary>
        public static async Task<Peticion> Leer(HttpRequest req)
        {
            var p = new Peticion();
            foreach (var kv in req.Query)
            {
                foreach (var v in kv.Value)
                {
                    p.Agregar(kv.Key, v);
                }
            }
            if (req.HasFormContentType)
            {
                var form = await req.ReadFormAsync();
                foreach (var kv in form)
                {
                    foreach (var v in kv.Value)
                    {
                        p.Agregar(kv.Key, v);
                    }
                }
            }
            return p;
        }

        // ------------------------------------------------------------ answers

        /// <summary>200 with the object serialised as JSON, the names exactly as given.</summary>
        public static IResult Json(object valor) =>
            Results.Content(JsonSerializer.Serialize(valor, Salida), "application/json; charset=utf-8");

        /// <summary>The object as JSON text, the names exactly as given (as Json answers it).</summary>
        public static string Serializar(object valor) => JsonSerializer.Serialize(valor, Salida);

        /// <summary>200 with "[]": nothing found.</summary>
        public static IResult Vacio() => Results.Content("[]", "application/json; charset=utf-8");

        /// <summary>401 for a missing or unknown session code (the client shows a connection error).</summary>
        public static IResult SinSesion() => Results.StatusCode(401);

        /// <summary>A list of rows, or "[]" when it is empty.</summary>
        public static IResult Filas<T>(List<T> filas) => filas.Count == 0 ? Vacio() : Json(filas);

        // ------------------------------------------------------------ text, numbers, dates

        public static string Base64(string texto) => Convert.ToBase64String(Encoding.UTF8.GetBytes(texto ?? ""));

        /// <summary>
        /// Decodes Base64 sent unencoded in a query or form: a "+" that arrived as a space is put
        /// back, missing padding is added. Invalid text gives "".
        /// </summary>
        public static string DesdeBase64(string texto)
        {
            if (string.IsNullOrEmpty(texto))
            {
                return "";
            }
            string t = texto.Trim().Replace(' ', '+').Replace("\r", "").Replace("\n", "");
            while (t.Length % 4 != 0)
            {
                t += "=";
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(t));
            }
            catch (FormatException)
            {
                return "";
            }
        }

        /// <summary>JSON text to a node (keys matched in any case), or null when it is not JSON.</summary>
        public static JsonNode LeerJson(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                return null;
            }
            try
            {
                return JsonNode.Parse(texto, new JsonNodeOptions { PropertyNameCaseInsensitive = true },
                    new JsonDocumentOptions { AllowTrailingCommas = true });
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>The objects of a JSON array, or the object itself when a single object came.</summary>
        public static List<JsonObject> Objetos(JsonNode nodo)
        {
            var lista = new List<JsonObject>();
            if (nodo is JsonArray arr)
            {
                foreach (var x in arr)
                {
                    if (x is JsonObject o)
                    {
                        lista.Add(o);
                    }
                }
            }
            else if (nodo is JsonObject obj)
            {
                lista.Add(obj);
            }
            return lista;
        }

        /// <summary>A key of a JSON object as text, whether it came as string, number or bool; "" if absent.</summary>
        public static string Txt(JsonNode nodo, string clave)
        {
            if (nodo is not JsonObject o || !o.TryGetPropertyValue(clave, out var v) || v == null)
            {
                return "";
            }
            if (v is JsonValue val)
            {
                if (val.TryGetValue<string>(out var s))
                {
                    return s;
                }
                return val.ToJsonString();
            }
            return v.ToJsonString();
        }

        public static int JInt(JsonNode nodo, string clave) => Ent(Txt(nodo, clave));
        public static double JDbl(JsonNode nodo, string clave) => Num(Txt(nodo, clave));

        /// <summary>Lenient number: "." or a lone "," as decimal point; "" or text gives 0.</summary>
        public static double Num(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                return 0;
            }
            string t = texto.Trim().Trim('"');
            if (t.Contains(',') && !t.Contains('.'))
            {
                t = t.Replace(',', '.');
            }
            else
            {
                t = t.Replace(",", "");
            }
            return double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        }

        /// <summary>Lenient whole number ("3", "3.0", " 3 "); anything else gives 0.</summary>
        public static int Ent(string texto) => (int)Math.Round(Num(texto));

        public static double R2(double x) => Math.Round(x, 2, MidpointRounding.AwayFromZero);

        /// <summary>Amount with two decimals and a point ("1234.50"), for documents.</summary>
        public static string Dinero(double x) => R2(x).ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Parses the dates the client sends: "2024-03-05T14:07:09-06:00" (the clock part is kept as
        /// written), "2024-3-5", "2024-3-5 9:7:2", "05/03/2024", "05-03-2024 14:07:09". A day past
        /// the month's end (2025-2-31) becomes the month's last day. Null when nothing parses.
        /// </summary>
        public static DateTime? Fecha(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                return null;
            }
            string t = texto.Trim();
            int iT = t.IndexOf('T');
            if (iT == 10)
            {
                string hora = t.Substring(11);
                int corte = hora.IndexOfAny(new[] { '+', '-', 'Z' });
                if (corte > 0)
                {
                    hora = hora.Substring(0, corte);
                }
                t = t.Substring(0, 10) + " " + hora;
            }
            string[] partes = t.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string[] f = partes[0].Split('-', '/', '.');
            if (f.Length != 3)
            {
                return null;
            }
            int a, m, d;
            if (f[0].Length == 4)
            {
                a = Ent(f[0]); m = Ent(f[1]); d = Ent(f[2]);
            }
            else
            {
                d = Ent(f[0]); m = Ent(f[1]); a = Ent(f[2]);
            }
            if (a < 1 || m < 1 || m > 12 || d < 1)
            {
                return null;
            }
            d = Math.Min(d, DateTime.DaysInMonth(a, m));
            int h = 0, mi = 0, s = 0;
            if (partes.Length > 1)
            {
                string[] r = partes[1].Split(':');
                h = Ent(r[0]);
                if (r.Length > 1) mi = Ent(r[1]);
                if (r.Length > 2) s = (int)Math.Floor(Num(r[2]));
                if (h > 23 || mi > 59 || s > 59 || h < 0 || mi < 0 || s < 0)
                {
                    h = mi = s = 0;
                }
            }
            return new DateTime(a, m, d, h, mi, s);
        }

        /// <summary>"yyyy-MM-dd HH:mm:ss", the form every date is answered in.</summary>
        public static string Texto(DateTime f) => f.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        public static string Dia(DateTime f) => f.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        public static string Hora(DateTime f) => f.ToString("HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>NIT for comparing: no dashes or spaces, upper case ("1234567-k" → "1234567K").</summary>
        public static string Nit(string nit) => (nit ?? "").Replace("-", "").Replace(" ", "").Trim().ToUpperInvariant();

        public static bool EsCF(string nit)
        {
            string n = Nit(nit);
            return n == "" || n == "CF" || n == "C/F";
        }

        /// <summary>Lower case without accents, for searches ("Montaña" → "montana").</summary>
        public static string Plano(string texto)
        {
            var sb = new StringBuilder();
            foreach (char c in (texto ?? "").Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(char.ToLowerInvariant(c));
                }
            }
            return sb.ToString();
        }

        /// <summary>True when every word of cadena is in texto (accents and case ignored); "" matches all.</summary>
        public static bool Coincide(string texto, string cadena)
        {
            string t = Plano(texto);
            return Plano(cadena).Split(' ', StringSplitOptions.RemoveEmptyEntries).All(w => t.Contains(w));
        }

        // ------------------------------------------------------------ lookups

        public static Empresa EmpresaDe(Sesion s) => Empresas.FirstOrDefault(e => e.IdEmpresa == s.IdEmpresa);
        public static Usuario UsuarioDe(int idusuario) => Usuarios.FirstOrDefault(u => u.IdUsuario == idusuario);
        public static Tienda TiendaDe(int idtienda) => Tiendas.FirstOrDefault(t => t.IdTienda == idtienda);
        public static string NombreUsuario(int idusuario) => UsuarioDe(idusuario)?.NombreCompleto ?? "";
        public static string NombreTienda(int idtienda) => TiendaDe(idtienda)?.Nombre ?? "";
        public static string NombreCategoria(int id) => Categorias.FirstOrDefault(c => c.IdCategoria == id)?.Nombre ?? "";
        public static string NombreMarca(int id) => Marcas.FirstOrDefault(c => c.IdMarca == id)?.Nombre ?? "";
        public static string NombreProveedor(int id) => Proveedores.FirstOrDefault(c => c.IdProveedor == id)?.Nombre ?? "";

        /// <summary>
        /// A store of the session's company: the id given when it is one, else the session's store.
        /// </summary>
        public static int TiendaValida(Sesion s, int idtienda)
        {
            var t = TiendaDe(idtienda);
            return t != null && t.IdEmpresa == s.IdEmpresa ? idtienda : s.IdTienda;
        }

        /// <summary>Settings of a store (a new default row when the store has none).</summary>
        public static Config ConfigDe(int idtienda)
        {
            var c = Configs.FirstOrDefault(x => x.IdTienda == idtienda);
            if (c == null)
            {
                c = new Config { IdTienda = idtienda };
                Configs.Add(c);
            }
            return c;
        }

        /// <summary>Certified documents of a company so far (the config key felusadas).</summary>
        public static int FelUsadas(int idempresa)
        {
            var tiendas = Tiendas.Where(t => t.IdEmpresa == idempresa).Select(t => t.IdTienda).ToHashSet();
            return Ventas.Count(v => tiendas.Contains(v.IdTienda) && v.Certificacion != "")
                + FacturasLibres.Count(v => tiendas.Contains(v.IdTienda) && v.Certificacion != "")
                + Notas.Count(v => tiendas.Contains(v.IdTienda) && v.Certificacion != "");
        }

        /// <summary>
        /// The customer a document is made out to: Consumidor Final (id 1) for a CF or empty NIT;
        /// else the given id when it is a customer of the company; else the company's customer with
        /// that NIT; else a new customer with the document's data. Call inside the lock.
        /// </summary>
        public static Cliente ClienteDocumento(Sesion s, int idcliente, string nit, string nombre, string direccion,
            string telefono = "", string correo = "")
        {
            if (EsCF(nit))
            {
                return Clientes.FirstOrDefault(c => c.IdCliente == 1)
                    ?? AgregarCliente(s.IdEmpresa, "CF", "Consumidor Final", "Ciudad", "", "");
            }
            var cli = Clientes.FirstOrDefault(c => c.IdCliente == idcliente && c.IdCliente != 1 && c.IdEmpresa == s.IdEmpresa)
                ?? Clientes.LastOrDefault(c => c.IdEmpresa == s.IdEmpresa && Nit(c.Nit) == Nit(nit));
            return cli ?? AgregarCliente(s.IdEmpresa, nit.Trim(), nombre, direccion, telefono, correo);
        }

        public static Cliente AgregarCliente(int idempresa, string nit, string nombre, string direccion, string telefono, string correo)
        {
            var c = new Cliente
            {
                IdCliente = NuevoId(Clientes, x => x.IdCliente),
                IdEmpresa = idempresa,
                Nit = nit ?? "",
                Nombre = nombre ?? "",
                Direccion = direccion ?? "",
                Telefono = telefono ?? "",
                Correo = correo ?? "",
                FechaRegistro = DateTime.Now
            };
            Clientes.Add(c);
            return c;
        }

        /// <summary>Active packs of a product, default first.</summary>
        public static List<Presentacion> PresentacionesDe(int idproducto) =>
            Presentaciones.Where(p => p.IdProducto == idproducto && p.Estado == 1)
                .OrderByDescending(p => p.Prede).ThenBy(p => p.IdPresentacion).ToList();

        public static Stock StockDe(int idproducto, int idtienda) =>
            Stocks.FirstOrDefault(s => s.IdProducto == idproducto && s.IdTienda == idtienda);

        /// <summary>
        /// The product row the client parses (vender/codigo, busqueda, guardados, the quote lines;
        /// also typed as ProductoEnvio and Producto): every key present, presentaciones a real array.
        /// With the flag categoria/marca at 0 the category/brand names are sent empty.
        /// idpresentacion is the given pack, or the default one.
        /// </summary>
        public static Dictionary<string, object> FilaProducto(Stock inv, int categoria, int marca, int idpresentacion = 0)
        {
            var p = Productos.First(x => x.IdProducto == inv.IdProducto);
            var packs = PresentacionesDe(p.IdProducto);
            int prede = packs.FirstOrDefault(x => x.Prede == 1)?.IdPresentacion ?? packs.FirstOrDefault()?.IdPresentacion ?? 0;
            return new Dictionary<string, object>
            {
                ["correlativo"] = p.Correlativo,
                ["codigo"] = p.Codigo,
                ["categoria"] = categoria == 1 ? NombreCategoria(p.IdCategoria) : "",
                ["producto"] = p.Nombre,
                ["marca"] = marca == 1 ? NombreMarca(p.IdMarca) : "",
                ["stock"] = inv.Total,
                ["cantidad1"] = inv.Cantidad1,
                ["cantidad2"] = inv.Cantidad2,
                ["idinventario"] = inv.IdInventario,
                ["idproducto"] = p.IdProducto,
                ["compra"] = R2(inv.Compra),
                ["idpresentacion"] = idpresentacion != 0 ? idpresentacion : prede,
                ["descuento"] = 0,
                ["exento"] = p.Exento,
                ["peso"] = p.Peso,
                ["fecha_ven"] = Dia(inv.FechaVen),
                ["presentaciones"] = packs.Select(x => new Dictionary<string, object>
                {
                    ["idpresentacion"] = x.IdPresentacion,
                    ["presentacion"] = x.Nombre,
                    ["estado"] = x.Estado,
                    ["prede"] = x.Prede,
                    ["precio"] = R2(x.Precio),
                    ["preciosel"] = R2(x.Precio),
                    ["cantidad"] = x.Cantidad,
                    ["descuento"] = x.Descuento
                }).ToList()
            };
        }

        // ------------------------------------------------------------ stock

        /// <summary>
        /// The one way stock changes: adds cantidad (signed) to bucket 1 and cantidad2 to bucket 2
        /// of the product's row in the store (creating the row, with the cost of another store's
        /// row, when the store has none) and writes the Movimiento with the balances after it.
        /// Call it inside lock (Datos.Bloqueo). Returns the row.
        /// </summary>
        public static Stock MoverStock(int idproducto, int idtienda, int cantidad, string tipo, int documento,
            int cantidad2 = 0, int idusuario = 0, string detalle = "")
        {
            var inv = StockDe(idproducto, idtienda);
            if (inv == null)
            {
                var otro = Stocks.FirstOrDefault(s => s.IdProducto == idproducto);
                inv = new Stock
                {
                    IdInventario = NuevoId(Stocks, s => s.IdInventario),
                    IdProducto = idproducto,
                    IdTienda = idtienda,
                    Compra = otro?.Compra ?? 0,
                    StockMinimo = otro?.StockMinimo ?? 0,
                    FechaVen = otro?.FechaVen ?? new DateTime(1990, 1, 1)
                };
                Stocks.Add(inv);
            }
            inv.Cantidad1 += cantidad;
            inv.Cantidad2 += cantidad2;
            Movimientos.Add(new Movimiento
            {
                IdMovimiento = NuevoId(Movimientos, m => m.IdMovimiento),
                IdProducto = idproducto,
                IdInventario = inv.IdInventario,
                IdTienda = idtienda,
                Fecha = DateTime.Now,
                Cantidad = cantidad,
                Cantidad2 = cantidad2,
                Tipo = tipo,
                Documento = documento,
                IdUsuario = idusuario,
                Saldo1 = inv.Cantidad1,
                Saldo2 = inv.Cantidad2,
                Detalle = detalle ?? ""
            });
            return inv;
        }

        // ------------------------------------------------------------ certification stand-in

        /// <summary>
        /// Stand-in for the tax authority's certifier: it checks what the authority checks of the
        /// data it gets (a positive total, a NIT or CUI from Q 2,500 on, a known DTE type) and
        /// issues a new GUID as the authorisation, its first 8 hex digits as the series and the next
        /// 8 as the number, as the authority derives them.
        /// </summary>
        public static Certificado Certificar(string tipoDte, string nitReceptor, double total)
        {
            var validos = new[] { "FACT", "FPEQ", "FCAM", "NCRE", "NDEB" };
            if (!validos.Contains(tipoDte))
            {
                return new Certificado { Mensaje = "Tipo de documento no valido: " + tipoDte };
            }
            if (total <= 0)
            {
                return new Certificado { Mensaje = "El total del documento debe ser mayor a cero" };
            }
            if (EsCF(nitReceptor) && total >= 2500 && tipoDte != "NCRE" && tipoDte != "NDEB")
            {
                return new Certificado { Mensaje = "Las ventas mayores a Q. 2500 requieren NIT o CUI del receptor" };
            }
            string guid = Guid.NewGuid().ToString().ToUpperInvariant();
            string hex = guid.Replace("-", "");
            return new Certificado
            {
                Ok = true,
                Autorizacion = guid,
                Serie = hex.Substring(0, 8),
                Numero = Convert.ToUInt32(hex.Substring(8, 8), 16).ToString(CultureInfo.InvariantCulture),
                Fecha = DateTime.Now
            };
        }

        /// <summary>Absolute URL of a document served under /api/v12/.</summary>
        public static string Enlace(HttpRequest req, string ruta) =>
            req.Scheme + "://" + req.Host.Value + "/api/v12/" + ruta;

        // ------------------------------------------------------------ PDF

        /// <summary>A one-page (or more) PDF with the lines in Helvetica, 10 pt.</summary>
        public static byte[] Pdf(IEnumerable<string> lineas)
        {
            var todas = lineas.ToList();
            const int porPagina = 60;
            int paginas = Math.Max(1, (todas.Count + porPagina - 1) / porPagina);
            var latin = Encoding.Latin1;
            var objetos = new List<byte[]>();
            // 1 catalog, 2 pages, 3 font, then page/content pairs.
            var kids = new StringBuilder();
            for (int i = 0; i < paginas; i++)
            {
                kids.Append(4 + i * 2).Append(" 0 R ");
            }
            objetos.Add(latin.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"));
            objetos.Add(latin.GetBytes("<< /Type /Pages /Kids [" + kids + "] /Count " + paginas + " >>"));
            objetos.Add(latin.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));
            for (int i = 0; i < paginas; i++)
            {
                var c = new StringBuilder("BT /F1 10 Tf 50 800 Td 13 TL\n");
                foreach (var l in todas.Skip(i * porPagina).Take(porPagina))
                {
                    var esc = new StringBuilder();
                    foreach (char ch in l)
                    {
                        char x = ch > 255 ? '?' : ch;
                        if (x == '(' || x == ')' || x == '\\')
                        {
                            esc.Append('\\');
                        }
                        esc.Append(x);
                    }
                    c.Append('(').Append(esc).Append(") Tj T*\n");
                }
                c.Append("ET");
                byte[] contenido = latin.GetBytes(c.ToString());
                objetos.Add(latin.GetBytes("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents "
                    + (5 + i * 2) + " 0 R >>"));
                var flujo = new List<byte>();
                flujo.AddRange(latin.GetBytes("<< /Length " + contenido.Length + " >>\nstream\n"));
                flujo.AddRange(contenido);
                flujo.AddRange(latin.GetBytes("\nendstream"));
                objetos.Add(flujo.ToArray());
            }
            var salida = new MemoryStream();
            void Escribir(string s) { var b = latin.GetBytes(s); salida.Write(b, 0, b.Length); }
            Escribir("%PDF-1.4\n");
            var posiciones = new List<long>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posiciones.Add(salida.Position);
                Escribir((i + 1) + " 0 obj\n");
                salida.Write(objetos[i], 0, objetos[i].Length);
                Escribir("\nendobj\n");
            }
            long xref = salida.Position;
            Escribir("xref\n0 " + (objetos.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var pos in posiciones)
            {
                Escribir(pos.ToString("D10") + " 00000 n \n");
            }
            Escribir("trailer\n<< /Size " + (objetos.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return salida.ToArray();
        }
    }
}
