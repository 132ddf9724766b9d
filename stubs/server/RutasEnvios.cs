// Stand-in server for SYNORIO's web API: shipments between stores (envios/): the open transfer
// orders and their lines, product lookups in the sending store, recording a product's units per
// receiving store, and finalising an order (the units leave the sending store and enter each
// receiving store, one shipment number per receiving store).
using System.Text.Json.Nodes;

namespace SYNORIO.Servidor
{
    public static class RutasEnvios
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            Datos.SembrarExtra();
            api.MapGet("envios/cargar_ordenes.php", CargarOrdenes);
            api.MapGet("envios/cargar_orden.php", CargarOrden);
            api.MapGet("envios/codigo.php", Codigo);
            api.MapGet("envios/busqueda.php", Busqueda);
            api.MapGet("envios/detalle.php", Detalle);
            api.MapGet("envios/finalizar_envio.php", FinalizarEnvio);
        }

        /// <summary>
        /// A product row typed by the client as ProductoEnvio: the product row of the store plus
        /// Fecha (expiry), Estado and an empty Cantidades list.
        /// </summary>
        static Dictionary<string, object> FilaEnvio(Stock inv, int categoria, int marca)
        {
            var fila = Datos.FilaProducto(inv, categoria, marca);
            fila["Fecha"] = Datos.Dia(inv.FechaVen);
            fila["Estado"] = "Correcto";
            fila["Cantidades"] = new List<object>();
            fila["SubCantidad1"] = 0;
            fila["SubCantidad2"] = 0;
            fila["SCanti"] = Datos.Base64("[]");
            return fila;
        }

        /// <summary>The store's active rows of the company's active products.</summary>
        static IEnumerable<Stock> Activos(Sesion s, int idtienda) =>
            Datos.Stocks.Where(i => i.IdTienda == idtienda && i.Estado == 1 && Datos.ProductoDe(s, i.IdProducto)?.Estado == 1);

        static OrdenEnvio OrdenDe(Sesion s, int idenvio) =>
            Datos.OrdenesEnvio.FirstOrDefault(o => o.IdEnvio == idenvio && Datos.TiendaDeEmpresa(s, o.IdTiendaOrigen));

        /// <summary>
        /// The open transfer orders of the company as the object {"envios": Base64 of the array of
        /// orders}; each order has its id, sending store name, Base64 list of receiving stores,
        /// creation date, creator and estimated date. "[]" when there is none.
        /// </summary>
        static async Task<IResult> CargarOrdenes(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var ordenes = Datos.OrdenesEnvio.Where(o => o.Estado == 1 && Datos.TiendaDeEmpresa(s, o.IdTiendaOrigen))
                    .OrderBy(o => o.IdEnvio)
                    .Select(o => new Dictionary<string, object>
                    {
                        ["idpedido"] = o.IdEnvio,
                        ["tienda"] = Datos.NombreTienda(o.IdTiendaOrigen),
                        ["idtiendas"] = Datos.Base64(Datos.Serializar(o.Destinos.Select(d => new Dictionary<string, object> { ["idtienda"] = d }).ToList())),
                        ["generacion"] = Datos.Texto(o.FechaGeneracion),
                        ["nombre"] = Datos.NombreUsuario(o.IdUsuario),
                        ["estimada"] = Datos.Dia(o.FechaEstimada),
                        ["productos"] = Datos.DetallesOrdenEnvio.Count(d => d.IdEnvio == o.IdEnvio)
                    }).ToList();
                if (ordenes.Count == 0)
                {
                    return Datos.Vacio();
                }
                return Datos.Json(new Dictionary<string, object> { ["envios"] = Datos.Base64(Datos.Serializar(ordenes)) });
            }
        }

        /// <summary>
        /// The lines of a transfer order as ProductoEnvio rows: the sending store's stock 1 and 2,
        /// the units asked in total (SubCantidad1/2) and per receiving store (SCanti, Base64 of
        /// [{Cantidad1, Cantidad2, IdTienda}] in the order of the order's receiving stores), and
        /// Estado "Correcto" or, when the sending store no longer has the units, "Stock insuficiente".
        /// </summary>
        static async Task<IResult> CargarOrden(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var orden = OrdenDe(s, p.Int("idenvio"));
                if (orden == null || orden.Estado != 1)
                {
                    return Datos.Vacio();
                }
                var filas = new List<Dictionary<string, object>>();
                foreach (var d in Datos.DetallesOrdenEnvio.Where(x => x.IdEnvio == orden.IdEnvio).OrderBy(x => x.IdDetalle))
                {
                    var inv = Datos.StockDe(d.IdProducto, orden.IdTiendaOrigen);
                    if (inv == null || Datos.ProductoDe(s, d.IdProducto) == null)
                    {
                        continue;
                    }
                    var cantidades = orden.Destinos.Select(t =>
                    {
                        var c = d.Cantidades.FirstOrDefault(x => x.IdTienda == t);
                        return new Dictionary<string, object>
                        {
                            ["Cantidad1"] = c?.Cantidad1 ?? 0,
                            ["Cantidad2"] = c?.Cantidad2 ?? 0,
                            ["IdTienda"] = t
                        };
                    }).ToList();
                    var fila = FilaEnvio(inv, p.Int("categoria"), p.Int("marca"));
                    fila["SubCantidad1"] = d.Total1;
                    fila["SubCantidad2"] = d.Total2;
                    fila["Cantidades"] = cantidades;
                    fila["SCanti"] = Datos.Base64(Datos.Serializar(cantidades));
                    fila["Estado"] = d.Total1 <= inv.Cantidad1 && d.Total2 <= inv.Cantidad2 ? "Correcto" : "Stock insuficiente";
                    filas.Add(fila);
                }
                return Datos.Filas(filas);
            }
        }

        /// <summary>The product of the sending store whose barcode or internal code is the text typed.</summary>
        static async Task<IResult> Codigo(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                string codigo = p["codigo"].Trim();
                int idtienda = Datos.TiendaValida(s, p.Int("idtienda"));
                var filas = codigo == "" ? new List<Dictionary<string, object>>()
                    : Activos(s, idtienda).Where(i =>
                        {
                            var x = Datos.ProductoDe(s, i.IdProducto);
                            return x.Codigo.Equals(codigo, StringComparison.OrdinalIgnoreCase) || x.Correlativo.Equals(codigo, StringComparison.OrdinalIgnoreCase);
                        })
                        .Select(i => FilaEnvio(i, p.Int("categoria"), p.Int("marca"))).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>Text search over the products of the store sent (the session's store, as the client sends it).</summary>
        static async Task<IResult> Busqueda(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                int idtienda = Datos.TiendaValida(s, p.Int("idtienda"));
                var filas = Activos(s, idtienda)
                    .Select(i => (inv: i, prod: Datos.ProductoDe(s, i.IdProducto)))
                    .Where(x => Datos.Coincide(string.Join(" ", x.prod.Correlativo, x.prod.Codigo, Datos.NombreCategoria(x.prod.IdCategoria),
                        x.prod.Nombre, Datos.NombreMarca(x.prod.IdMarca), x.prod.Referencias), p["cadena"]))
                    .OrderBy(x => x.prod.Nombre, StringComparer.OrdinalIgnoreCase)
                    .Select(x => FilaEnvio(x.inv, p.Int("categoria"), p.Int("marca"))).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// Records one product of a transfer order: idenvio 0 (or an order no longer open) opens a
        /// new order from the sending store idtienda to the stores of idtiendas (Base64 of
        /// [{"id":N}]) with the estimated date; an open order gets those stores and date again.
        /// The product's line is replaced by the units of cantidades (Base64 of
        /// [{"id","cant1","cant2"}]). The client sends the product id under the name idinventario
        /// (an inventory id of the sending store is accepted too). Answers the order id as plain
        /// text; "[]" when the product has no row in the sending store.
        /// </summary>
        static async Task<IResult> Detalle(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                int origen = Datos.TiendaValida(s, p.Int("idtienda"));
                int valor = p.Int("idinventario");
                var prod = Datos.ProductoDe(s, valor);
                var inv = prod == null ? null : Datos.StockDe(prod.IdProducto, origen);
                if (inv == null)
                {
                    var otro = Datos.InventarioDe(s, valor);
                    inv = otro == null ? null : Datos.StockDe(otro.IdProducto, origen);
                }
                if (inv == null)
                {
                    return Datos.Vacio();
                }

                var destinos = new List<int>();
                foreach (var o in Datos.Objetos(p.Base64Json("idtiendas")))
                {
                    int t = Datos.JInt(o, "id");
                    if (t != origen && Datos.TiendaDeEmpresa(s, t) && !destinos.Contains(t))
                    {
                        destinos.Add(t);
                    }
                }
                var cantidades = new List<CantidadDestino>();
                foreach (var o in Datos.Objetos(p.Base64Json("cantidades")))
                {
                    int t = Datos.JInt(o, "id");
                    if (t == origen || !Datos.TiendaDeEmpresa(s, t) || cantidades.Any(c => c.IdTienda == t))
                    {
                        continue;
                    }
                    cantidades.Add(new CantidadDestino
                    {
                        IdTienda = t,
                        Cantidad1 = Math.Max(0, Datos.JInt(o, "cant1")),
                        Cantidad2 = Math.Max(0, Datos.JInt(o, "cant2"))
                    });
                    if (!destinos.Contains(t))
                    {
                        destinos.Add(t);
                    }
                }
                if (destinos.Count == 0)
                {
                    return Datos.Vacio();
                }

                var orden = OrdenDe(s, p.Int("idenvio"));
                int idusuario = Datos.UsuarioDe(p.Int("idusuario"))?.IdEmpresa == s.IdEmpresa ? p.Int("idusuario") : s.IdUsuario;
                var estimada = Datos.Fecha(p["estimada"]);
                if (orden == null || orden.Estado != 1 || orden.IdTiendaOrigen != origen)
                {
                    orden = new OrdenEnvio
                    {
                        IdEnvio = Datos.NuevoId(Datos.OrdenesEnvio, x => x.IdEnvio),
                        IdTiendaOrigen = origen,
                        IdUsuario = idusuario,
                        FechaGeneracion = DateTime.Now
                    };
                    Datos.OrdenesEnvio.Add(orden);
                }
                orden.Destinos = destinos;
                orden.FechaEstimada = (estimada ?? DateTime.Today).Date;

                Datos.DetallesOrdenEnvio.RemoveAll(d => d.IdEnvio == orden.IdEnvio && d.IdProducto == inv.IdProducto);
                Datos.DetallesOrdenEnvio.Add(new DetalleOrdenEnvio
                {
                    IdDetalle = Datos.NuevoId(Datos.DetallesOrdenEnvio, x => x.IdDetalle),
                    IdEnvio = orden.IdEnvio,
                    IdProducto = inv.IdProducto,
                    Cantidades = cantidades
                });
                return Results.Text(orden.IdEnvio.ToString(), "text/plain; charset=utf-8");
            }
        }

        static IResult Fallo(string detalle) => Datos.Json(new[]
        {
            new Dictionary<string, object> { ["resultado"] = "false", ["idenvio"] = "", ["detalle"] = detalle }
        });

        /// <summary>
        /// Finalises a transfer order: checks that the sending store has every line's units, then
        /// makes one shipment per receiving store that gets units, moving them out of the sending
        /// store and into the receiving one (stock 1 and stock 2 apart), and closes the order.
        /// Answers one row: resultado "true" with idenvio = Base64 of [{"idtienda","idenvio"}]
        /// (the shipment number of each receiving store), or "false" with the reason.
        /// </summary>
        static async Task<IResult> FinalizarEnvio(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var orden = OrdenDe(s, p.Int("idenvio"));
                if (orden == null)
                {
                    return Fallo("La orden no existe");
                }
                if (orden.Estado != 1)
                {
                    return Fallo("La orden ya fue finalizada");
                }
                var lineas = Datos.DetallesOrdenEnvio.Where(d => d.IdEnvio == orden.IdEnvio && d.Total1 + d.Total2 > 0)
                    .OrderBy(d => d.IdDetalle).ToList();
                if (lineas.Count == 0)
                {
                    return Fallo("La orden no tiene productos con cantidades");
                }
                foreach (var d in lineas)
                {
                    var inv = Datos.StockDe(d.IdProducto, orden.IdTiendaOrigen);
                    string nombre = Datos.Productos.FirstOrDefault(x => x.IdProducto == d.IdProducto)?.Nombre ?? "";
                    if (inv == null || d.Total1 > inv.Cantidad1 || d.Total2 > inv.Cantidad2)
                    {
                        return Fallo("Stock insuficiente de " + nombre + " en " + Datos.NombreTienda(orden.IdTiendaOrigen)
                            + ": hay " + (inv?.Cantidad1 ?? 0) + "/" + (inv?.Cantidad2 ?? 0) + ", se envian " + d.Total1 + "/" + d.Total2);
                    }
                }
                var numeros = new List<Dictionary<string, object>>();
                foreach (int destino in orden.Destinos)
                {
                    var envian = lineas.Select(d => (d, c: d.Cantidades.FirstOrDefault(x => x.IdTienda == destino)))
                        .Where(x => x.c != null && x.c.Cantidad1 + x.c.Cantidad2 > 0).ToList();
                    if (envian.Count == 0)
                    {
                        continue;
                    }
                    var t = new Traslado
                    {
                        IdTraslado = Datos.NuevoId(Datos.Traslados, x => x.IdTraslado),
                        IdEnvio = orden.IdEnvio,
                        IdTiendaOrigen = orden.IdTiendaOrigen,
                        IdTiendaDestino = destino,
                        IdUsuario = s.IdUsuario,
                        Fecha = DateTime.Now
                    };
                    Datos.Traslados.Add(t);
                    foreach (var (d, c) in envian)
                    {
                        Datos.MoverStock(d.IdProducto, orden.IdTiendaOrigen, -c.Cantidad1, "envio", t.IdTraslado, -c.Cantidad2, s.IdUsuario,
                            "Envio No. " + t.IdTraslado + " a " + Datos.NombreTienda(destino));
                        Datos.MoverStock(d.IdProducto, destino, c.Cantidad1, "envio", t.IdTraslado, c.Cantidad2, s.IdUsuario,
                            "Envio No. " + t.IdTraslado + " desde " + Datos.NombreTienda(orden.IdTiendaOrigen));
                    }
                    numeros.Add(new Dictionary<string, object> { ["idtienda"] = destino, ["idenvio"] = t.IdTraslado });
                }
                orden.Estado = 2;
                orden.FechaFinal = DateTime.Now;
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["resultado"] = "true",
                        ["idenvio"] = Datos.Base64(Datos.Serializar(numeros)),
                        ["detalle"] = ""
                    }
                });
            }
        }
    }
}
