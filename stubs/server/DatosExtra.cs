// Stand-in server for SYNORIO's web API: the data of purchases, transfer orders between stores and
// their shipments, customer orders, cash closes and cash vouchers (more of the in-memory store
// Datos), the seed rows the client needs to load an order or a transfer order, and the helpers the
// inventory, purchase, shipment, order, report, cash close and dashboard routes share.
using System.Text.Json.Nodes;

namespace SYNORIO.Servidor
{
    /// <summary>
    /// A supplier's invoice being entered. Estado 1 sin finalizar (lines may still be added),
    /// 2 finalizada (its quantities are in stock), 0 anulada (every line voided). Mercado 1: bought
    /// without invoice, its units go to stock bucket 2.
    /// </summary>
    public class Compra
    {
        public int IdCompra { get; set; }
        public int IdTienda { get; set; }
        public int IdProveedor { get; set; }
        public string Proveedor { get; set; } = "";
        public string Factura { get; set; } = "";
        public DateTime FechaFactura { get; set; }
        public DateTime FechaIngreso { get; set; }
        public DateTime? FechaCierre { get; set; }
        public int IdUsuario { get; set; }
        public int Mercado { get; set; }
        public int Estado { get; set; } = 1;
    }

    /// <summary>
    /// A purchase line: Cantidad units at Costo each, FechaVen the expiry (1990-01-01 none).
    /// CostoAnterior/FechaVenAnterior are the inventory row's values before the purchase, put back
    /// when the line of a finalised purchase is voided. Estado 1 activa, 0 anulada.
    /// </summary>
    public class DetalleCompra
    {
        public int IdDetalleCompra { get; set; }
        public int IdCompra { get; set; }
        public int IdProducto { get; set; }
        public int IdInventario { get; set; }
        public int Cantidad { get; set; }
        public double Costo { get; set; }
        public DateTime FechaVen { get; set; } = new DateTime(1990, 1, 1);
        public double CostoAnterior { get; set; }
        public DateTime FechaVenAnterior { get; set; } = new DateTime(1990, 1, 1);
        public int Estado { get; set; } = 1;
    }

    /// <summary>
    /// A transfer order from one store to others (the client's "envio"/"idpedido" of Envios).
    /// Destinos keeps the receiving stores in the order the client lists them. Estado 1 abierta,
    /// 2 finalizada.
    /// </summary>
    public class OrdenEnvio
    {
        public int IdEnvio { get; set; }
        public int IdTiendaOrigen { get; set; }
        public List<int> Destinos { get; set; } = new List<int>();
        public int IdUsuario { get; set; }
        public DateTime FechaGeneracion { get; set; }
        public DateTime FechaEstimada { get; set; }
        public DateTime? FechaFinal { get; set; }
        public int Estado { get; set; } = 1;
    }

    /// <summary>Units of stock 1 and stock 2 one receiving store gets of an order line.</summary>
    public class CantidadDestino
    {
        public int IdTienda { get; set; }
        public int Cantidad1 { get; set; }
        public int Cantidad2 { get; set; }
    }

    /// <summary>One product of a transfer order with the units each receiving store gets.</summary>
    public class DetalleOrdenEnvio
    {
        public int IdDetalle { get; set; }
        public int IdEnvio { get; set; }
        public int IdProducto { get; set; }
        public List<CantidadDestino> Cantidades { get; set; } = new List<CantidadDestino>();
        public int Total1 => Cantidades.Sum(c => c.Cantidad1);
        public int Total2 => Cantidades.Sum(c => c.Cantidad2);
    }

    /// <summary>The shipment to one receiving store made when a transfer order is finalised.</summary>
    public class Traslado
    {
        public int IdTraslado { get; set; }
        public int IdEnvio { get; set; }
        public int IdTiendaOrigen { get; set; }
        public int IdTiendaDestino { get; set; }
        public int IdUsuario { get; set; }
        public DateTime Fecha { get; set; }
    }

    /// <summary>
    /// A customer order taken by a salesperson (IdUsuario) for a store. Estado 1 vigente, 0
    /// eliminado. It counts as dispatched once an active sale carries its IdPedido (billing is
    /// vender/generarventa.php). IdRepartidor 0: no delivery person assigned.
    /// </summary>
    public class Pedido
    {
        public int IdPedido { get; set; }
        public int IdTienda { get; set; }
        public int IdUsuario { get; set; }
        public int IdCliente { get; set; }
        public string Nit { get; set; } = "";
        public string Cliente { get; set; } = "";
        public string Direccion { get; set; } = "";
        public string Telefono { get; set; } = "";
        public string Referencia { get; set; } = "";
        public DateTime Fecha { get; set; }
        public DateTime FechaEntrega { get; set; }
        public DateTime FechaAbono { get; set; }
        public double Abono { get; set; }
        public int Metodo { get; set; } = 1;
        public int IdRepartidor { get; set; }
        public int Estado { get; set; } = 1;
    }

    /// <summary>An order line: Cantidad packs of IdPresentacion plus Bonificacion free packs, Descuento per pack.</summary>
    public class DetallePedido
    {
        public int IdDetalle { get; set; }
        public int IdPedido { get; set; }
        public int IdInventario { get; set; }
        public int IdProducto { get; set; }
        public int IdPresentacion { get; set; }
        public int Cantidad { get; set; }
        public int Bonificacion { get; set; }
        public double Descuento { get; set; }
    }

    /// <summary>A cash close of a store (IdCajero 0: every cashier), made by IdUsuario.</summary>
    public class Cierre
    {
        public int IdCierre { get; set; }
        public int IdTienda { get; set; }
        public int IdUsuario { get; set; }
        public int IdCajero { get; set; }
        public DateTime Fecha { get; set; }
        public double Ventas { get; set; }
        public double Efectivo { get; set; }
        public double Vales { get; set; }
        public double Diferencia { get; set; }
    }

    /// <summary>A cash voucher paid out to a supplier; IdCierre 0 while no cash close holds it.</summary>
    public class Vale
    {
        public int IdVale { get; set; }
        public int IdTienda { get; set; }
        public int IdUsuario { get; set; }
        public string Detalle { get; set; } = "";
        public double Monto { get; set; }
        public string Proveedor { get; set; } = "";
        public DateTime Fecha { get; set; }
        public int IdCierre { get; set; }
    }

    public static partial class Datos
    {
        public static List<Compra> Compras = new List<Compra>();
        public static List<DetalleCompra> DetallesCompra = new List<DetalleCompra>();
        public static List<OrdenEnvio> OrdenesEnvio = new List<OrdenEnvio>();
        public static List<DetalleOrdenEnvio> DetallesOrdenEnvio = new List<DetalleOrdenEnvio>();
        public static List<Traslado> Traslados = new List<Traslado>();
        public static List<Pedido> Pedidos = new List<Pedido>();
        public static List<DetallePedido> DetallesPedido = new List<DetallePedido>();
        public static List<Cierre> Cierres = new List<Cierre>();
        public static List<Vale> Vales = new List<Vale>();
        /// <summary>Authorisations voided with the tax authority (informes/anularfel.php).</summary>
        public static List<string> FelAnuladas = new List<string>();

        private static bool sembrado;

        /// <summary>True when the authorisation was voided with the tax authority.</summary>
        public static bool FelAnulada(string guid) => FelAnuladas.Any(g => g.Equals(guid?.Trim(), StringComparison.OrdinalIgnoreCase));

        // ------------------------------------------------------------ seed

        /// <summary>
        /// Seeds, once and only where the data file brought none, what the client can load but not
        /// create: customer orders (taken by salespeople elsewhere) and one open transfer order. They
        /// are built from the company's stores, users, customers and inventory rows. Called from the
        /// Mapear of each route file of this part, i.e. after Cargar.
        /// </summary>
        public static void SembrarExtra()
        {
            lock (Bloqueo)
            {
                if (sembrado)
                {
                    return;
                }
                sembrado = true;
                var emp = Empresas.OrderBy(e => e.IdEmpresa).FirstOrDefault();
                if (emp == null)
                {
                    return;
                }
                var tiendas = Tiendas.Where(t => t.IdEmpresa == emp.IdEmpresa).OrderBy(t => t.IdTienda).ToList();
                var usuarios = Usuarios.Where(u => u.IdEmpresa == emp.IdEmpresa && u.Estado == 1).OrderBy(u => u.IdUsuario).ToList();
                var clientes = Clientes.Where(c => c.IdEmpresa == emp.IdEmpresa && c.IdCliente != 1).OrderBy(c => c.IdCliente).ToList();
                if (tiendas.Count == 0 || usuarios.Count == 0)
                {
                    return;
                }
                DateTime hoy = DateTime.Today;

                if (Pedidos.Count == 0)
                {
                    int n = 0;
                    foreach (var t in tiendas)
                    {
                        var filas = Stocks.Where(i => i.IdTienda == t.IdTienda && i.Estado == 1 && i.Total > 0
                            && Productos.Any(x => x.IdProducto == i.IdProducto && x.IdEmpresa == emp.IdEmpresa && x.Estado == 1)
                            && PresentacionesDe(i.IdProducto).Count > 0).OrderBy(i => i.IdInventario).ToList();
                        var vendedores = usuarios.Where(u => u.IdTienda == t.IdTienda).ToList();
                        if (vendedores.Count == 0)
                        {
                            vendedores = usuarios;
                        }
                        // Two orders in the first store (two salespeople when there are), one in each other store.
                        int cuantos = t == tiendas[0] ? 2 : 1;
                        for (int k = 0; k < cuantos && filas.Count > 0; k++, n++)
                        {
                            var vendedor = k < usuarios.Count && t == tiendas[0] ? usuarios[k] : vendedores[0];
                            var cli = clientes.Count > 0 ? clientes[n % clientes.Count] : null;
                            var ped = new Pedido
                            {
                                IdPedido = NuevoId(Pedidos, x => x.IdPedido),
                                IdTienda = t.IdTienda,
                                IdUsuario = vendedor.IdUsuario,
                                IdCliente = cli?.IdCliente ?? 1,
                                Nit = cli?.Nit ?? "CF",
                                Cliente = cli?.Nombre ?? "Consumidor Final",
                                Direccion = cli?.Direccion ?? "Ciudad",
                                Telefono = cli?.Telefono ?? "",
                                Referencia = k == 0 ? "Entregar por la mañana" : "Llamar antes de entregar",
                                Fecha = hoy.AddHours(8 + k).AddMinutes(15),
                                FechaEntrega = hoy.AddDays(1).AddHours(10),
                                FechaAbono = k == 1 ? hoy.AddDays(15) : hoy,
                                Metodo = k == 1 ? 3 : 1,
                                Abono = k == 1 ? 50 : 0
                            };
                            Pedidos.Add(ped);
                            // Two lines from the store's stock: k=0 the first two rows, k=1 the next two.
                            for (int j = 0; j < 2; j++)
                            {
                                var inv = filas[(k * 2 + j) % filas.Count];
                                if (DetallesPedido.Any(d => d.IdPedido == ped.IdPedido && d.IdInventario == inv.IdInventario))
                                {
                                    continue;
                                }
                                var pack = PresentacionesDe(inv.IdProducto)[0];
                                DetallesPedido.Add(new DetallePedido
                                {
                                    IdDetalle = NuevoId(DetallesPedido, x => x.IdDetalle),
                                    IdPedido = ped.IdPedido,
                                    IdInventario = inv.IdInventario,
                                    IdProducto = inv.IdProducto,
                                    IdPresentacion = pack.IdPresentacion,
                                    Cantidad = Math.Max(1, Math.Min(5 + j * 5, inv.Total / Math.Max(1, pack.Cantidad) / 4)),
                                    Bonificacion = j == 0 && k == 0 ? 1 : 0,
                                    Descuento = j == 1 ? 0.5 : 0
                                });
                            }
                        }
                    }
                }

                if (OrdenesEnvio.Count == 0 && tiendas.Count > 1)
                {
                    var origen = tiendas[0];
                    var destino = tiendas[1];
                    var filas = Stocks.Where(i => i.IdTienda == origen.IdTienda && i.Estado == 1 && i.Cantidad1 >= 4
                        && Productos.Any(x => x.IdProducto == i.IdProducto && x.IdEmpresa == emp.IdEmpresa && x.Estado == 1))
                        .OrderBy(i => i.IdInventario).Take(2).ToList();
                    if (filas.Count > 0)
                    {
                        var orden = new OrdenEnvio
                        {
                            IdEnvio = NuevoId(OrdenesEnvio, x => x.IdEnvio),
                            IdTiendaOrigen = origen.IdTienda,
                            Destinos = new List<int> { destino.IdTienda },
                            IdUsuario = (usuarios.FirstOrDefault(u => u.IdTienda == origen.IdTienda) ?? usuarios[0]).IdUsuario,
                            FechaGeneracion = hoy.AddHours(8),
                            FechaEstimada = hoy.AddDays(2)
                        };
                        OrdenesEnvio.Add(orden);
                        foreach (var inv in filas)
                        {
                            DetallesOrdenEnvio.Add(new DetalleOrdenEnvio
                            {
                                IdDetalle = NuevoId(DetallesOrdenEnvio, x => x.IdDetalle),
                                IdEnvio = orden.IdEnvio,
                                IdProducto = inv.IdProducto,
                                Cantidades = new List<CantidadDestino>
                                {
                                    new CantidadDestino { IdTienda = destino.IdTienda, Cantidad1 = Math.Min(24, inv.Cantidad1 / 4), Cantidad2 = 0 }
                                }
                            });
                        }
                    }
                }
            }
        }

        // ------------------------------------------------------------ company and names

        /// <summary>True when the store belongs to the session's company.</summary>
        public static bool TiendaDeEmpresa(Sesion s, int idtienda) => TiendaDe(idtienda)?.IdEmpresa == s.IdEmpresa;

        /// <summary>Ids of the stores of the session's company.</summary>
        public static HashSet<int> TiendasEmpresa(Sesion s) =>
            Tiendas.Where(t => t.IdEmpresa == s.IdEmpresa).Select(t => t.IdTienda).ToHashSet();

        /// <summary>A product of the session's company, or null.</summary>
        public static Producto ProductoDe(Sesion s, int idproducto) =>
            Productos.FirstOrDefault(x => x.IdProducto == idproducto && x.IdEmpresa == s.IdEmpresa);

        /// <summary>An inventory row of a store of the session's company, or null.</summary>
        public static Stock InventarioDe(Sesion s, int idinventario)
        {
            var inv = Stocks.FirstOrDefault(i => i.IdInventario == idinventario);
            return inv != null && TiendaDeEmpresa(s, inv.IdTienda) && ProductoDe(s, inv.IdProducto) != null ? inv : null;
        }

        /// <summary>Category name when the flag is 1, else "" (as the client asks with categoria=0/1).</summary>
        public static string CategoriaSi(Producto p, int flag) => flag == 1 ? NombreCategoria(p.IdCategoria) : "";
        public static string MarcaSi(Producto p, int flag) => flag == 1 ? NombreMarca(p.IdMarca) : "";

        /// <summary>The default pack's price of a product (the first active pack when none is default).</summary>
        public static double PrecioPrede(int idproducto) => PresentacionesDe(idproducto).FirstOrDefault()?.Precio ?? 0;

        /// <summary>Text of a value for a row of the dashboard, whose parser splits the body on "[".</summary>
        public static string SinCorchete(string texto) => (texto ?? "").Replace('[', '(');

        // ------------------------------------------------------------ report periods

        /// <summary>
        /// The standard report filter: tipo 1 the day of fecha, 2 the month of fecha, 3 fecha to
        /// fecha2 (both days included). Dates come unpadded ("2024-3-5"). Gives [desde, hasta).
        /// A date that does not parse gives an empty period.
        /// </summary>
        public static (DateTime desde, DateTime hasta) Periodo(Peticion p)
        {
            var f1 = Fecha(p["fecha"]);
            if (f1 == null)
            {
                return (DateTime.MaxValue, DateTime.MaxValue);
            }
            DateTime d = f1.Value.Date;
            switch (p.Int("tipo"))
            {
                case 2:
                    var ini = new DateTime(d.Year, d.Month, 1);
                    return (ini, ini.AddMonths(1));
                case 3:
                    var f2 = Fecha(p["fecha2"]);
                    DateTime fin = (f2 ?? f1.Value).Date;
                    if (fin < d)
                    {
                        (d, fin) = (fin, d);
                    }
                    return (d, fin.AddDays(1));
                default:
                    return (d, d.AddDays(1));
            }
        }

        /// <summary>
        /// The product reports' filter: tipo_filtro=dia&amp;fecha, =mes&amp;mes&amp;year,
        /// =rango&amp;fecha_inicio&amp;fecha_fin (both days included). Gives [desde, hasta); an
        /// unknown or unparsable filter gives the current month.
        /// </summary>
        public static (DateTime desde, DateTime hasta) PeriodoFiltro(Peticion p)
        {
            switch (p["tipo_filtro"].Trim().ToLowerInvariant())
            {
                case "dia":
                    var f = Fecha(p["fecha"]);
                    if (f != null)
                    {
                        return (f.Value.Date, f.Value.Date.AddDays(1));
                    }
                    break;
                case "mes":
                    int mes = p.Int("mes"), anio = p.Int("year");
                    if (mes >= 1 && mes <= 12 && anio > 0)
                    {
                        var ini = new DateTime(anio, mes, 1);
                        return (ini, ini.AddMonths(1));
                    }
                    break;
                case "rango":
                    var a = Fecha(p["fecha_inicio"]);
                    var b = Fecha(p["fecha_fin"]);
                    if (a != null && b != null)
                    {
                        DateTime x = a.Value.Date, y = b.Value.Date;
                        if (y < x)
                        {
                            (x, y) = (y, x);
                        }
                        return (x, y.AddDays(1));
                    }
                    break;
            }
            var hoy = DateTime.Today;
            var primero = new DateTime(hoy.Year, hoy.Month, 1);
            return (primero, primero.AddMonths(1));
        }

        // ------------------------------------------------------------ presentations

        /// <summary>
        /// Replaces a product's packs with the rows of a matriz object {"1":[id, presentacion,
        /// cantidad, precio, prede, descuento, venta, bonificacion], ...} (values as strings or
        /// numbers). A row whose id is a pack of the product updates it; a row with id 0 or -1 (new)
        /// updates the product's pack of the same name if there is one, else inserts a pack; a blank
        /// venta or bonificacion keeps the pack's value; the product's packs missing from the matriz
        /// are deactivated. Nothing changes when the matriz holds no valid row. Call inside the lock.
        /// </summary>
        public static bool GuardarPresentaciones(int idproducto, JsonNode matriz)
        {
            var filas = new List<JsonArray>();
            if (matriz is JsonObject obj)
            {
                foreach (var kv in obj.OrderBy(kv => Ent(kv.Key)))
                {
                    if (kv.Value is JsonArray a && a.Count >= 4)
                    {
                        filas.Add(a);
                    }
                }
            }
            else if (matriz is JsonArray arr)
            {
                foreach (var x in arr)
                {
                    if (x is JsonArray a && a.Count >= 4)
                    {
                        filas.Add(a);
                    }
                }
            }
            string V(JsonArray a, int i) => i < a.Count && a[i] != null
                ? (a[i] is JsonValue v && v.TryGetValue<string>(out var s) ? s : a[i].ToJsonString()) : "";
            var validas = filas.Where(a => V(a, 1).Trim() != "" && Ent(V(a, 2)) > 0).ToList();
            if (validas.Count == 0)
            {
                return false;
            }
            var guardadas = new List<int>();
            foreach (var a in validas)
            {
                int id = Ent(V(a, 0));
                string nombre = V(a, 1).Trim();
                var pres = id > 0 ? Presentaciones.FirstOrDefault(x => x.IdPresentacion == id && x.IdProducto == idproducto) : null;
                pres ??= Presentaciones.FirstOrDefault(x => x.IdProducto == idproducto && !guardadas.Contains(x.IdPresentacion)
                    && x.Nombre.Trim().Equals(nombre, StringComparison.OrdinalIgnoreCase));
                if (pres == null)
                {
                    pres = new Presentacion { IdPresentacion = NuevoId(Presentaciones, x => x.IdPresentacion), IdProducto = idproducto };
                    Presentaciones.Add(pres);
                }
                pres.Nombre = nombre;
                pres.Cantidad = Ent(V(a, 2));
                pres.Precio = R2(Num(V(a, 3)));
                pres.Prede = Ent(V(a, 4)) == 1 ? 1 : 0;
                pres.Descuento = Ent(V(a, 5)) == 1 ? 1 : 0;
                // The purchase screen sends venta and bonificacion blank: a blank keeps the pack's values.
                if (V(a, 6).Trim() != "")
                {
                    pres.CantidadCompra = Ent(V(a, 6));
                }
                if (V(a, 7).Trim() != "")
                {
                    pres.CantidadBoni = Ent(V(a, 7));
                }
                pres.Estado = 1;
                guardadas.Add(pres.IdPresentacion);
            }
            foreach (var x in Presentaciones.Where(x => x.IdProducto == idproducto && !guardadas.Contains(x.IdPresentacion)))
            {
                x.Estado = 0;
                x.Prede = 0;
            }
            // Exactly one default pack: the last one marked, else the first saved.
            var activas = Presentaciones.Where(x => x.IdProducto == idproducto && x.Estado == 1).ToList();
            var prede = activas.LastOrDefault(x => x.Prede == 1) ?? activas.First(x => x.IdPresentacion == guardadas[0]);
            foreach (var x in activas)
            {
                x.Prede = x == prede ? 1 : 0;
            }
            return true;
        }

        // ------------------------------------------------------------ sales

        /// <summary>True when an active sale was made from the order (it has been dispatched).</summary>
        public static Venta VentaDePedido(int idpedido) =>
            Ventas.LastOrDefault(v => v.IdPedido == idpedido && idpedido != 0 && v.Estado == 1);

        /// <summary>
        /// Gives back to the store the units of a sale line and marks it voided. Call inside the lock.
        /// </summary>
        public static void AnularLinea(Venta v, DetalleVenta d, int idusuario)
        {
            if (d.Estado == 0)
            {
                return;
            }
            d.Estado = 0;
            if (d.Cantidad1 != 0 || d.Cantidad2 != 0)
            {
                MoverStock(d.IdProducto, v.IdTienda, d.Cantidad1, "anulacion", v.IdVenta, d.Cantidad2, idusuario,
                    "Anulacion de la venta No. " + v.IdVenta);
            }
        }

        /// <summary>Recomputes a sale's amounts from its active lines (after voiding some).</summary>
        public static void RecalcularVenta(Venta v)
        {
            var activas = DetallesVenta.Where(d => d.IdVenta == v.IdVenta && d.Estado == 1).ToList();
            double antes = v.Total;
            v.Total = R2(activas.Sum(d => d.Subtotal));
            v.Descuento = R2(activas.Sum(d => d.Descuento));
            v.Ganancia = R2(activas.Sum(d => d.Ganancia));
            double pro = 0, ser = 0;
            foreach (var d in activas)
            {
                int unidades = Math.Max(1, d.Cantidad1 + d.Cantidad2);
                ser += d.Subtotal * d.Cantidad2 / unidades;
                pro += d.Subtotal - d.Subtotal * d.Cantidad2 / unidades;
            }
            v.MontoPro = R2(pro);
            v.MontoSer = R2(ser);
            // A credit of the sale falls by what was voided.
            double quitado = R2(antes - v.Total);
            foreach (var k in Creditos.Where(k => k.IdVenta == v.IdVenta && k.Estado != 0))
            {
                k.Monto = R2(Math.Max(0, k.Monto - quitado));
                k.Saldo = R2(Math.Max(0, k.Saldo - quitado));
                k.Estado = activas.Count == 0 ? 0 : k.Saldo <= 0 ? 2 : 1;
            }
            if (activas.Count == 0)
            {
                v.Estado = 0;
            }
        }
    }
}
