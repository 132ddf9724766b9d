// Stand-in server for SYNORIO's web API: the reports (informes/, informes/productos/,
// informes/pedidos/): sales, discounts, oversold sales, quotes, free invoices, purchases, credits
// and their payments, stock, expiry, stock value, units per month, best and unsold products, orders;
// and the actions of the invoice detail windows: the invoice and its lines, certifying a pending
// sale, voiding a sale or some of its lines (the stock goes back), voiding with the tax authority,
// voiding or certifying a free invoice and resending a document. Every answer is computed from the
// stored documents for the filter sent.
using System.Text.Json.Nodes;

namespace SYNORIO.Servidor
{
    /// <summary>
    /// Maps the report and invoice-action routes onto the given group after calling
    /// Datos.SembrarExtra, and each handler then works the same way: it reads the parameters, takes
    /// the shared Datos.Bloqueo lock, resolves the session from its code (answering SinSesion when
    /// the code is unknown) and keeps to documents of the session's company stores. Report handlers
    /// filter the in-memory collections by period, user, store, category or brand and answer rows.
    /// Action handlers change those same records in place: voids go through Datos.AnularLinea and
    /// Datos.RecalcularVenta. AnularFel adds an authorisation to Datos.FelAnuladas, which
    /// Certificar and Reenviar then check, so once a sale's authorisation is voided, Certificar can
    /// issue it a new one.
    /// </summary>
    public static class RutasInformes
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            Datos.SembrarExtra();
            api.MapPost("informes/ventas.php", InformeVentas);
            api.MapPost("informes/descuentos.php", Descuentos);
            api.MapPost("informes/sinstock.php", SinStock);
            api.MapPost("informes/compras.php", InformeCompras);
            api.MapGet("informes/detallecompra.php", DetalleCompra);
            api.MapPost("informes/cargarcreditos.php", CargarCreditos);
            api.MapPost("informes/cargarabonos.php", CargarAbonos);
            api.MapPost("informes/nuevo_abono.php", NuevoAbono);
            api.MapPost("informes/cotizaciones.php", InformeCotizaciones);
            api.MapGet("informes/detallecotizacion.php", DetalleCotizacion);
            api.MapPost("informes/facturaslibres.php", FacturasLibres);
            api.MapGet("informes/detallefacturalibre.php", DetalleFacturaLibre);
            api.MapGet("informes/cargardetallelibre.php", CargarDetalleLibre);
            api.MapPost("informes/anularfacturalibre.php", AnularFacturaLibre);
            api.MapPost("informes/certificarlibre.php", CertificarLibre);
            api.MapGet("informes/stockbajo.php", StockBajo);
            api.MapGet("informes/vencimientos.php", Vencimientos);
            api.MapGet("informes/financiero.php", Financiero);
            api.MapGet("informes/productos/productos.php", ProductosMes);
            api.MapGet("informes/productos/muertos.php", Muertos);
            api.MapGet("informes/productos/tops.php", Tops);
            api.MapGet("informes/pedidos/pedidos.php", InformePedidos);
            api.MapGet("informes/pedidos/cargar_detallespedido.php", DetallesPedido);
            api.MapGet("informes/detallefactura.php", DetalleFactura);
            api.MapGet("informes/cargardetalle.php", CargarDetalle);
            api.MapPost("informes/certificar.php", Certificar);
            api.MapPost("informes/anularfactura.php", AnularFactura);
            api.MapPost("informes/anularitems.php", AnularItems);
            api.MapPost("informes/anularfel.php", AnularFel);
            api.MapGet("informes/reenviar.php", Reenviar);
        }

        // ------------------------------------------------------------ shared

        static IResult Bien() => Datos.Json(new[] { new Dictionary<string, object> { ["resultado"] = "bien" } });

        /// <summary>
        /// The user filter of the sales reports: that user when idusuario is one of the company's,
        /// every user of the company when it is 0 (nothing picked).
        /// </summary>
        static Func<int, bool> DelUsuario(Sesion s, Peticion p)
        {
            int id = p.Int("idusuario");
            return u => id == 0 ? Datos.UsuarioDe(u)?.IdEmpresa == s.IdEmpresa : u == id;
        }

        /// <summary>Sales of the company's stores made by the user filter in the period.</summary>
        static IEnumerable<Venta> VentasPeriodo(Sesion s, Peticion p)
        {
            var tiendas = Datos.TiendasEmpresa(s);
            var (desde, hasta) = Datos.Periodo(p);
            var usuario = DelUsuario(s, p);
            return Datos.Ventas.Where(v => tiendas.Contains(v.IdTienda) && usuario(v.IdUsuario) && v.Fecha >= desde && v.Fecha < hasta)
                .OrderBy(v => v.Fecha).ThenBy(v => v.IdVenta);
        }

        /// <summary>The sales-list row (Ventas, Descuentos, SinStock).</summary>
        static Dictionary<string, object> FilaVenta(Venta v) => new Dictionary<string, object>
        {
            ["idfactura"] = v.IdVenta,
            ["fecha"] = Datos.Dia(v.Fecha),
            ["hora"] = Datos.Hora(v.Fecha),
            ["nombre"] = v.Nombre,
            ["monto"] = Datos.R2(v.Total),
            ["descuento"] = Datos.R2(v.Descuento),
            ["autorizacion"] = v.Certificacion,
            ["estado"] = v.Estado.ToString(),
            ["ganancia"] = Datos.R2(v.Ganancia),
            ["tienda"] = Datos.NombreTienda(v.IdTienda),
            ["usuario"] = Datos.NombreUsuario(v.IdUsuario)
        };

        /// <summary>A sale of the session's company, or null.</summary>
        static Venta VentaDe(Sesion s, int idventa) =>
            Datos.Ventas.FirstOrDefault(v => v.IdVenta == idventa && Datos.TiendaDeEmpresa(s, v.IdTienda));

        static FacturaLibre LibreDe(Sesion s, int id) =>
            Datos.FacturasLibres.FirstOrDefault(f => f.IdFacturaLibre == id && Datos.TiendaDeEmpresa(s, f.IdTienda));

        // ------------------------------------------------------------ sales reports

        /// <summary>The user's sales in the period (every state; the client totals the active ones).</summary>
        static async Task<IResult> InformeVentas(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                return s == null ? Datos.SinSesion() : Datos.Filas(VentasPeriodo(s, p).Select(FilaVenta).ToList());
            }
        }

        /// <summary>The user's sales in the period that carry a discount.</summary>
        static async Task<IResult> Descuentos(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                return s == null ? Datos.SinSesion()
                    : Datos.Filas(VentasPeriodo(s, p).Where(v => v.Descuento > 0).Select(FilaVenta).ToList());
            }
        }

        /// <summary>The user's sales in the period with a line sold beyond the store's stock.</summary>
        static async Task<IResult> SinStock(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                return s == null ? Datos.SinSesion()
                    : Datos.Filas(VentasPeriodo(s, p).Where(v => Datos.DetallesVenta.Any(d => d.IdVenta == v.IdVenta && d.SinStock == 1))
                        .Select(FilaVenta).ToList());
            }
        }

        /// <summary>The user's quotes in the period; ganancia is the profit of the sale a sold quote became.</summary>
        static async Task<IResult> InformeCotizaciones(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var tiendas = Datos.TiendasEmpresa(s);
                var (desde, hasta) = Datos.Periodo(p);
                var usuario = DelUsuario(s, p);
                var filas = Datos.Cotizaciones.Where(c => tiendas.Contains(c.IdTienda) && usuario(c.IdUsuario) && c.Fecha >= desde && c.Fecha < hasta)
                    .OrderBy(c => c.Fecha).ThenBy(c => c.IdCotizacion)
                    .Select(c => new Dictionary<string, object>
                    {
                        ["idcotizacion"] = c.IdCotizacion,
                        ["cliente"] = c.Cliente,
                        ["nit"] = c.Nit,
                        ["fecha"] = Datos.Texto(c.Fecha),
                        ["direccion"] = c.Direccion,
                        ["estado"] = c.Estado.ToString(),
                        ["monto"] = Datos.R2(c.Total),
                        ["ganancia"] = Datos.R2(Datos.Ventas.FirstOrDefault(v => v.IdVenta == c.IdVenta && c.IdVenta != 0)?.Ganancia ?? 0)
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>The lines of a quote, at the quoted net price per pack (price less the pack discount).</summary>
        static async Task<IResult> DetalleCotizacion(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var c = Datos.Cotizaciones.FirstOrDefault(x => x.IdCotizacion == p.Int("idcotizacion") && Datos.TiendaDeEmpresa(s, x.IdTienda));
                if (c == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.DetallesCotizacion.Where(d => d.IdCotizacion == c.IdCotizacion).OrderBy(d => d.IdDetalle).Select(d =>
                {
                    var prod = Datos.Productos.FirstOrDefault(x => x.IdProducto == d.IdProducto) ?? new Producto();
                    var inv = Datos.Stocks.FirstOrDefault(i => i.IdInventario == d.IdInventario) ?? Datos.StockDe(d.IdProducto, c.IdTienda);
                    return new Dictionary<string, object>
                    {
                        ["idproducto"] = d.IdProducto,
                        ["cantidad"] = d.Cantidad,
                        ["precio"] = Datos.R2(d.Precio - d.Descuento),
                        ["presentacion"] = Datos.Presentaciones.FirstOrDefault(x => x.IdPresentacion == d.IdPresentacion)?.Nombre ?? "",
                        ["categoria"] = Datos.CategoriaSi(prod, p.Int("categoria")),
                        ["producto"] = prod.Nombre,
                        ["marca"] = Datos.MarcaSi(prod, p.Int("marca")),
                        ["compra"] = Datos.R2(d.Compra * d.CantidadUnidad),
                        ["idpresentacion"] = d.IdPresentacion,
                        ["cantidadunidad"] = d.CantidadUnidad,
                        ["stock"] = inv?.Total ?? 0,
                        ["idinventario"] = inv?.IdInventario ?? d.IdInventario
                    };
                }).ToList();
                return Datos.Filas(filas);
            }
        }

        // ------------------------------------------------------------ free invoices

        /// <summary>The user's free invoices in the period.</summary>
        static async Task<IResult> FacturasLibres(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var tiendas = Datos.TiendasEmpresa(s);
                var (desde, hasta) = Datos.Periodo(p);
                var usuario = DelUsuario(s, p);
                var filas = Datos.FacturasLibres.Where(f => tiendas.Contains(f.IdTienda) && usuario(f.IdUsuario) && f.Fecha >= desde && f.Fecha < hasta)
                    .OrderBy(f => f.Fecha).ThenBy(f => f.IdFacturaLibre)
                    .Select(f => new Dictionary<string, object>
                    {
                        ["idfacturalibre"] = f.IdFacturaLibre,
                        ["fecha"] = Datos.Dia(f.Fecha),
                        ["hora"] = Datos.Hora(f.Fecha),
                        ["nombre"] = f.Nombre,
                        ["monto"] = Datos.R2(f.Total),
                        ["estado"] = f.Estado.ToString(),
                        ["autorizacion"] = f.Certificacion
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>The header of a free invoice (one row).</summary>
        static async Task<IResult> DetalleFacturaLibre(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var f = LibreDe(s, p.Int("idfactura"));
                if (f == null)
                {
                    return Datos.Vacio();
                }
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["nit"] = f.Nit,
                        ["serie"] = f.Serie,
                        ["nombre"] = f.Nombre,
                        ["numero"] = f.Numero,
                        ["auto"] = f.Certificacion,
                        ["direccion"] = f.Direccion,
                        ["estado"] = f.Estado,
                        ["monto"] = Datos.R2(f.Total),
                        ["fechacertificacion"] = f.FechaCertificacion == null ? "" : Datos.Texto(f.FechaCertificacion.Value),
                        ["fecha"] = Datos.Texto(f.Fecha),
                        ["telefono"] = f.Telefono
                    }
                });
            }
        }

        /// <summary>The lines of a free invoice; descuento is per unit, as the window computes (precio - descuento) × cantidad.</summary>
        static async Task<IResult> CargarDetalleLibre(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var f = LibreDe(s, p.Int("idfactura"));
                if (f == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.DetallesFacturaLibre.Where(d => d.IdFacturaLibre == f.IdFacturaLibre).OrderBy(d => d.IdDetalle)
                    .Select(d => new Dictionary<string, object>
                    {
                        ["descripcion"] = d.Descripcion,
                        ["cantidad"] = (int)Math.Round(d.Cantidad),
                        ["precio"] = Datos.R2(d.Precio),
                        ["descuento"] = d.Cantidad == 0 ? 0 : Math.Round(d.Descuento / d.Cantidad, 4),
                        ["tipo"] = d.Tipo
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>Voids a free invoice (estado 0).</summary>
        static async Task<IResult> AnularFacturaLibre(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var f = LibreDe(s, p.Int("idfactura"));
                if (f == null)
                {
                    return Results.NotFound();
                }
                f.Estado = 0;
                return Bien();
            }
        }

        /// <summary>
        /// Certifies a stored, active free invoice issued as a comprobante through the tax
        /// authority stand-in, as libre/generarfacturalibre.php does for tipo 1; fecha (the date
        /// picked) is kept as its certification date. An empty certificacion when the invoice is
        /// unknown, voided or already certified.
        /// </summary>
        static async Task<IResult> CertificarLibre(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var f = LibreDe(s, p.Int("idfactura"));
                if (f == null || f.Estado != 1 || f.Certificacion != "")
                {
                    return FalloCertificacion("La factura no existe, esta anulada o ya esta certificada");
                }
                var cert = Datos.Certificar(Datos.ConfigDe(f.IdTienda).afiliacion == "GEN" ? "FACT" : "FPEQ", f.Nit, f.Total);
                if (!cert.Ok)
                {
                    return FalloCertificacion(cert.Mensaje);
                }
                f.Tipo = 1;
                f.Certificacion = cert.Autorizacion;
                f.Serie = cert.Serie;
                f.Numero = cert.Numero;
                f.FechaCertificacion = Datos.Fecha(p["fecha"]) ?? cert.Fecha;
                f.Link = Datos.Enlace(req, "libre/documento/" + f.IdFacturaLibre + ".pdf");
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["resultado"] = "true",
                        ["certificacion"] = f.Certificacion,
                        ["serie"] = f.Serie,
                        ["numero"] = f.Numero,
                        ["fechacertificacion"] = Datos.Texto(f.FechaCertificacion.Value),
                        ["link"] = f.Link,
                        ["mensaje"] = "Factura libre No. " + f.IdFacturaLibre + " certificada"
                    }
                });
            }
        }

        // ------------------------------------------------------------ purchases

        /// <summary>The store's purchases entered in the period, with their total, state and "mercado" flag.</summary>
        static async Task<IResult> InformeCompras(HttpRequest req)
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
                var (desde, hasta) = Datos.Periodo(p);
                var filas = Datos.Compras.Where(c => c.IdTienda == idtienda && c.FechaIngreso >= desde && c.FechaIngreso < hasta)
                    .OrderBy(c => c.FechaIngreso).ThenBy(c => c.IdCompra)
                    .Select(c => new Dictionary<string, object>
                    {
                        ["id"] = c.IdCompra,
                        ["proveedor"] = c.Proveedor,
                        ["fechaingreso"] = Datos.Texto(c.FechaIngreso),
                        ["factura"] = c.Factura,
                        ["fechafactura"] = Datos.Dia(c.FechaFactura),
                        ["monto"] = RutasCompras.Monto(c),
                        ["estado"] = c.Estado.ToString(),
                        ["mercado"] = c.Mercado.ToString()
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>The lines of a purchase (as compras/cargarcompra.php).</summary>
        static async Task<IResult> DetalleCompra(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var c = RutasCompras.CompraDe(s, p.Int("idcompra"));
                return c == null ? Datos.Vacio() : Datos.Filas(RutasCompras.Lineas(c, p.Int("categoria"), p.Int("marca")));
            }
        }

        // ------------------------------------------------------------ credits

        /// <summary>The store's credits opened in the period, with the customer, seller, amount and balance.</summary>
        static async Task<IResult> CargarCreditos(HttpRequest req)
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
                var (desde, hasta) = Datos.Periodo(p);
                var filas = Datos.Creditos.Where(k => k.IdTienda == idtienda && k.Estado != 0 && k.Fecha >= desde && k.Fecha < hasta)
                    .OrderBy(k => k.Fecha).ThenBy(k => k.IdCredito)
                    .Select(k => new Dictionary<string, object>
                    {
                        ["idcredito"] = k.IdCredito,
                        ["nombre"] = Datos.Ventas.FirstOrDefault(v => v.IdVenta == k.IdVenta)?.Nombre
                            ?? Datos.Clientes.FirstOrDefault(c => c.IdCliente == k.IdCliente)?.Nombre ?? "",
                        ["fecha"] = Datos.Texto(k.Fecha),
                        ["usuario"] = Datos.NombreUsuario(k.IdUsuario),
                        ["monto"] = Datos.R2(k.Monto),
                        ["saldo"] = Datos.R2(k.Saldo),
                        ["idfactura"] = k.IdVenta
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        static Credito CreditoDe(Sesion s, int idcredito) =>
            Datos.Creditos.FirstOrDefault(k => k.IdCredito == idcredito && Datos.TiendaDeEmpresa(s, k.IdTienda));

        /// <summary>The payments of a credit.</summary>
        static async Task<IResult> CargarAbonos(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var k = CreditoDe(s, p.Int("idcredito"));
                if (k == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.Abonos.Where(a => a.IdCredito == k.IdCredito && a.Estado == 1).OrderBy(a => a.Fecha).ThenBy(a => a.IdAbono)
                    .Select(a => new Dictionary<string, object>
                    {
                        ["idabono"] = a.IdAbono,
                        ["nombre"] = Datos.NombreUsuario(a.IdUsuario),
                        ["fecha"] = Datos.Texto(a.Fecha),
                        ["detalle"] = a.Detalle,
                        ["monto"] = Datos.R2(a.Monto)
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// Records a payment on an open credit (received in the session's store) and lowers its
        /// balance; a credit paid off becomes estado 2. Answers the customer's nit, name and
        /// address for the receipt. A payment of 0 or less, or above the balance, is refused (400).
        /// </summary>
        static async Task<IResult> NuevoAbono(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var k = CreditoDe(s, p.Int("idcredito"));
                double monto = Datos.R2(p.Dbl("monto"));
                if (k == null || k.Estado != 1)
                {
                    return Results.NotFound();
                }
                if (monto <= 0 || monto > k.Saldo + 0.001)
                {
                    return Results.BadRequest();
                }
                var a = new Abono
                {
                    IdAbono = Datos.NuevoId(Datos.Abonos, x => x.IdAbono),
                    IdCredito = k.IdCredito,
                    IdUsuario = Datos.UsuarioDe(p.Int("idusuario"))?.IdEmpresa == s.IdEmpresa ? p.Int("idusuario") : s.IdUsuario,
                    IdTienda = s.IdTienda,
                    Fecha = DateTime.Now,
                    Monto = monto,
                    Detalle = p["detalle"]
                };
                Datos.Abonos.Add(a);
                k.Saldo = Datos.R2(Math.Max(0, k.Saldo - monto));
                if (k.Saldo <= 0)
                {
                    k.Estado = 2;
                }
                var v = Datos.Ventas.FirstOrDefault(x => x.IdVenta == k.IdVenta);
                var c = Datos.Clientes.FirstOrDefault(x => x.IdCliente == k.IdCliente);
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["nit"] = c?.Nit ?? v?.Nit ?? "",
                        ["nombre"] = c?.Nombre ?? v?.Nombre ?? "",
                        ["direccion"] = c?.Direccion ?? v?.Direccion ?? "",
                        ["idabono"] = a.IdAbono,
                        ["saldo"] = k.Saldo
                    }
                });
            }
        }

        // ------------------------------------------------------------ stock reports

        static List<(Stock inv, Producto prod)> FilasTienda(Sesion s, int idtienda) =>
            Datos.Stocks.Where(i => i.IdTienda == idtienda && i.Estado == 1)
                .Select(i => (inv: i, prod: Datos.ProductoDe(s, i.IdProducto)))
                .Where(x => x.prod != null && x.prod.Estado == 1)
                .OrderBy(x => x.prod.Nombre, StringComparer.OrdinalIgnoreCase).ToList();

        /// <summary>The store's products at or below their minimum stock.</summary>
        static async Task<IResult> StockBajo(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var filas = FilasTienda(s, Datos.TiendaValida(s, p.Int("idtienda"))).Where(x => x.inv.Total <= x.inv.StockMinimo)
                    .Select(x => new Dictionary<string, object>
                    {
                        ["idproducto"] = x.prod.IdProducto,
                        ["categoria"] = Datos.CategoriaSi(x.prod, p.Int("categoria")),
                        ["producto"] = x.prod.Nombre,
                        ["marca"] = Datos.MarcaSi(x.prod, p.Int("marca")),
                        ["stock"] = x.inv.Total,
                        ["stock_minimo"] = x.inv.StockMinimo
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>The store's products in stock whose expiry falls on or before fecha (a day past the month's end is the month's end).</summary>
        static async Task<IResult> Vencimientos(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var f = Datos.Fecha(p["fecha"]);
                if (f == null)
                {
                    return Datos.Vacio();
                }
                DateTime limite = f.Value.Date.AddDays(1);
                var filas = FilasTienda(s, Datos.TiendaValida(s, p.Int("idtienda")))
                    .Where(x => x.inv.FechaVen.Year >= 2000 && x.inv.FechaVen < limite && x.inv.Total > 0)
                    .OrderBy(x => x.inv.FechaVen)
                    .Select(x => new Dictionary<string, object>
                    {
                        ["idproducto"] = x.prod.IdProducto,
                        ["categoria"] = Datos.CategoriaSi(x.prod, p.Int("categoria")),
                        ["producto"] = x.prod.Nombre,
                        ["marca"] = Datos.MarcaSi(x.prod, p.Int("marca")),
                        ["fecha_ven"] = Datos.Dia(x.inv.FechaVen),
                        ["stock"] = x.inv.Total,
                        ["compra"] = Datos.R2(x.inv.Compra),
                        ["precio"] = Datos.R2(Datos.PrecioPrede(x.prod.IdProducto))
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// The store's stock to value at cost and at price. The window adds stock and cantidad2,
        /// so stock is stock 1 and cantidad2 stock 2 here.
        /// </summary>
        static async Task<IResult> Financiero(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var filas = FilasTienda(s, Datos.TiendaValida(s, p.Int("idtienda")))
                    .Select(x => new Dictionary<string, object>
                    {
                        ["idproducto"] = x.prod.IdProducto,
                        ["producto"] = string.Join(" ", new[] { Datos.CategoriaSi(x.prod, p.Int("categoria")), x.prod.Nombre, Datos.MarcaSi(x.prod, p.Int("marca")) }
                            .Where(t => t != "")),
                        ["stock"] = x.inv.Cantidad1,
                        ["cantidad2"] = x.inv.Cantidad2,
                        ["compra"] = Datos.R2(x.inv.Compra),
                        ["precio"] = Datos.R2(Datos.PrecioPrede(x.prod.IdProducto))
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        // ------------------------------------------------------------ product reports

        /// <summary>Active lines of the company's active sales in [desde, hasta), with their sale.</summary>
        static List<(Venta v, DetalleVenta d)> LineasVendidas(Sesion s, DateTime desde, DateTime hasta)
        {
            var tiendas = Datos.TiendasEmpresa(s);
            var ventas = Datos.Ventas.Where(v => v.Estado == 1 && tiendas.Contains(v.IdTienda) && v.Fecha >= desde && v.Fecha < hasta)
                .ToDictionary(v => v.IdVenta);
            return Datos.DetallesVenta.Where(d => d.Estado == 1 && ventas.ContainsKey(d.IdVenta)).Select(d => (ventas[d.IdVenta], d)).ToList();
        }

        static int Unidades(DetalleVenta d) => d.Cantidad * Math.Max(1, d.CantidadUnidad);

        /// <summary>The company's products, of a category / brand when idcategoria / idmarca is given.</summary>
        static IEnumerable<Producto> ProductosFiltro(Sesion s, Peticion p) =>
            Datos.Productos.Where(x => x.IdEmpresa == s.IdEmpresa
                && (p.Int("idcategoria") == 0 || x.IdCategoria == p.Int("idcategoria"))
                && (p.Int("idmarca") == 0 || x.IdMarca == p.Int("idmarca")));

        /// <summary>Units sold of each product in each month of the year (every store), most sold first.</summary>
        static async Task<IResult> ProductosMes(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                int anio = p.Int("year") > 0 ? p.Int("year") : DateTime.Today.Year;
                var lineas = LineasVendidas(s, new DateTime(anio, 1, 1), new DateTime(anio + 1, 1, 1));
                string[] meses = { "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" };
                var filas = new List<Dictionary<string, object>>();
                foreach (var prod in ProductosFiltro(s, p).Where(x => x.Estado == 1 || lineas.Any(l => l.d.IdProducto == x.IdProducto)))
                {
                    var fila = new Dictionary<string, object>
                    {
                        ["idproducto"] = prod.IdProducto,
                        ["categoria"] = Datos.CategoriaSi(prod, p.Int("categoria")),
                        ["NombreProducto"] = prod.Nombre,
                        ["marca"] = Datos.MarcaSi(prod, p.Int("marca"))
                    };
                    int total = 0;
                    for (int m = 0; m < 12; m++)
                    {
                        int u = lineas.Where(l => l.d.IdProducto == prod.IdProducto && l.v.Fecha.Month == m + 1).Sum(l => Unidades(l.d));
                        fila[meses[m]] = u;
                        total += u;
                    }
                    fila["TotalAnual"] = total;
                    filas.Add(fila);
                }
                return Datos.Filas(filas.OrderByDescending(f => (int)f["TotalAnual"]).ThenBy(f => (string)f["NombreProducto"]).ToList());
            }
        }

        /// <summary>The company's active products with no sale in the period, with their last sale ever and stock in every store.</summary>
        static async Task<IResult> Muertos(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var (desde, hasta) = Datos.PeriodoFiltro(p);
                var vendidos = LineasVendidas(s, desde, hasta).Select(l => l.d.IdProducto).ToHashSet();
                var todas = LineasVendidas(s, DateTime.MinValue, DateTime.MaxValue);
                var tiendas = Datos.TiendasEmpresa(s);
                var filas = ProductosFiltro(s, p).Where(x => x.Estado == 1 && !vendidos.Contains(x.IdProducto))
                    .OrderBy(x => x.Nombre, StringComparer.OrdinalIgnoreCase)
                    .Select(x =>
                    {
                        var ultima = todas.Where(l => l.d.IdProducto == x.IdProducto).Select(l => (DateTime?)l.v.Fecha).Max();
                        return new Dictionary<string, object>
                        {
                            ["idproducto"] = x.IdProducto,
                            ["categoria"] = Datos.CategoriaSi(x, p.Int("categoria")),
                            ["NombreProducto"] = x.Nombre,
                            ["marca"] = Datos.MarcaSi(x, p.Int("marca")),
                            ["UltimaVenta"] = ultima == null ? "Sin ventas" : Datos.Texto(ultima.Value),
                            ["StockTotal"] = Datos.Stocks.Where(i => i.IdProducto == x.IdProducto && tiendas.Contains(i.IdTienda)).Sum(i => i.Total).ToString()
                        };
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>The products sold in the period, most units first, with the amount they brought.</summary>
        static async Task<IResult> Tops(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var (desde, hasta) = Datos.PeriodoFiltro(p);
                var ids = ProductosFiltro(s, p).Select(x => x.IdProducto).ToHashSet();
                var filas = LineasVendidas(s, desde, hasta).Where(l => ids.Contains(l.d.IdProducto))
                    .GroupBy(l => l.d.IdProducto)
                    .Select(g => (prod: Datos.Productos.First(x => x.IdProducto == g.Key), unidades: g.Sum(l => Unidades(l.d)), monto: g.Sum(l => l.d.Subtotal)))
                    .OrderByDescending(x => x.unidades).ThenByDescending(x => x.monto)
                    .Select(x => new Dictionary<string, object>
                    {
                        ["idproducto"] = x.prod.IdProducto,
                        ["categoria"] = Datos.CategoriaSi(x.prod, p.Int("categoria")),
                        ["NombreProducto"] = x.prod.Nombre,
                        ["marca"] = Datos.MarcaSi(x.prod, p.Int("marca")),
                        ["TotalUnidadesVendidas"] = x.unidades.ToString(),
                        ["TotalRecaudado"] = Datos.R2(x.monto)
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        // ------------------------------------------------------------ orders

        /// <summary>The company's orders (not deleted) taken in the period, of one salesperson when idusuario is given.</summary>
        static async Task<IResult> InformePedidos(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var (desde, hasta) = Datos.PeriodoFiltro(p);
                int idusuario = p.Int("idusuario");
                const string ninguna = "1990-01-01 00:00:00";
                var filas = Datos.Pedidos.Where(x => x.Estado == 1 && Datos.TiendaDeEmpresa(s, x.IdTienda) && x.Fecha >= desde && x.Fecha < hasta
                        && (idusuario == 0 || x.IdUsuario == idusuario))
                    .OrderBy(x => x.Fecha).ThenBy(x => x.IdPedido)
                    .Select(x =>
                    {
                        var v = Datos.VentaDePedido(x.IdPedido);
                        double monto = v?.Total ?? Datos.DetallesPedido.Where(d => d.IdPedido == x.IdPedido)
                            .Sum(d => d.Cantidad * ((Datos.Presentaciones.FirstOrDefault(pr => pr.IdPresentacion == d.IdPresentacion)?.Precio ?? 0) - d.Descuento));
                        return new Dictionary<string, object>
                        {
                            ["idpedido"] = x.IdPedido,
                            ["idcliente"] = x.IdCliente,
                            ["nit"] = x.Nit,
                            ["fecha"] = Datos.Texto(x.Fecha),
                            ["cliente"] = x.Cliente,
                            ["direccion"] = x.Direccion,
                            ["despachado"] = v != null ? 1 : 0,
                            ["tienda"] = Datos.NombreTienda(x.IdTienda),
                            ["referencia"] = x.Referencia,
                            ["telefono"] = x.Telefono,
                            ["fechaentrega"] = Datos.Texto(x.FechaEntrega),
                            ["vendedor"] = Datos.NombreUsuario(x.IdUsuario),
                            ["despachador"] = v == null ? "" : Datos.NombreUsuario(v.IdDespachador),
                            ["repartidor"] = Datos.NombreUsuario(x.IdRepartidor),
                            ["fechacertificacion"] = v?.FechaCertificacion == null ? ninguna : Datos.Texto(v.FechaCertificacion.Value),
                            ["autorizacion"] = v?.Certificacion ?? "",
                            ["serie"] = v?.Serie ?? "",
                            ["numero"] = v?.Numero ?? "",
                            ["monto"] = Datos.R2(monto)
                        };
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>The lines of an order: the packs charged (free packs only add to the weight), peso the line's weight in whole units.</summary>
        static async Task<IResult> DetallesPedido(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var x = Datos.Pedidos.FirstOrDefault(o => o.IdPedido == p.Int("idpedido") && Datos.TiendaDeEmpresa(s, o.IdTienda));
                if (x == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.DetallesPedido.Where(d => d.IdPedido == x.IdPedido).OrderBy(d => d.IdDetalle).Select(d =>
                {
                    var prod = Datos.Productos.FirstOrDefault(pr => pr.IdProducto == d.IdProducto) ?? new Producto();
                    var pack = Datos.Presentaciones.FirstOrDefault(pr => pr.IdPresentacion == d.IdPresentacion);
                    return new Dictionary<string, object>
                    {
                        ["cantidad"] = d.Cantidad,
                        ["categoria"] = Datos.CategoriaSi(prod, p.Int("categoria")),
                        ["producto"] = prod.Nombre,
                        ["marca"] = Datos.MarcaSi(prod, p.Int("marca")),
                        ["presentacion"] = pack?.Nombre ?? "",
                        ["peso"] = (int)Math.Round(prod.Peso * (d.Cantidad + d.Bonificacion) * (pack?.Cantidad ?? 1)),
                        ["precio"] = Datos.R2(pack?.Precio ?? 0),
                        ["descuento"] = Datos.R2(d.Descuento)
                    };
                }).ToList();
                return Datos.Filas(filas);
            }
        }

        // ------------------------------------------------------------ invoice detail

        /// <summary>The header of a sale (one row).</summary>
        static async Task<IResult> DetalleFactura(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var v = VentaDe(s, p.Int("idfactura"));
                if (v == null)
                {
                    return Datos.Vacio();
                }
                bool credito = Datos.Creditos.Any(k => k.IdVenta == v.IdVenta && k.Estado != 0);
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["nit"] = v.Nit,
                        ["serie"] = v.Serie,
                        ["correo"] = v.Correo,
                        ["nombre"] = v.Nombre,
                        ["numero"] = v.Numero,
                        ["autorizacion"] = v.Certificacion,
                        ["direccion"] = v.Direccion,
                        ["tipo"] = v.TipoDocumento,
                        ["metodo"] = v.MetodoPago,
                        ["estado"] = v.Estado,
                        ["monto"] = Datos.R2(v.Total),
                        ["idcliente"] = v.IdCliente,
                        ["fechacertificacion"] = v.FechaCertificacion == null ? "" : Datos.Texto(v.FechaCertificacion.Value),
                        ["tiene_credito"] = credito ? "1" : "0",
                        ["fecha"] = Datos.Texto(v.Fecha),
                        ["telefono"] = v.Telefono,
                        ["tienda"] = Datos.NombreTienda(v.IdTienda)
                    }
                });
            }
        }

        /// <summary>The lines of a sale, active and voided; idventa is the line id the void and certify actions send back.</summary>
        static async Task<IResult> CargarDetalle(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var v = VentaDe(s, p.Int("idfactura"));
                if (v == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.DetallesVenta.Where(d => d.IdVenta == v.IdVenta).OrderBy(d => d.IdDetalle).Select(d =>
                {
                    var prod = Datos.Productos.FirstOrDefault(x => x.IdProducto == d.IdProducto) ?? new Producto { Nombre = d.Descripcion };
                    var inv = Datos.StockDe(d.IdProducto, v.IdTienda);
                    return new Dictionary<string, object>
                    {
                        ["idproducto"] = d.IdProducto,
                        ["cantidad"] = d.Cantidad,
                        ["precioventa"] = Datos.R2(d.Precio),
                        ["estado"] = d.Estado.ToString(),
                        ["ganancia"] = Datos.R2(d.Ganancia),
                        ["descuento"] = Datos.R2(d.Descuento),
                        ["presentacion"] = Datos.Presentaciones.FirstOrDefault(x => x.IdPresentacion == d.IdPresentacion)?.Nombre ?? "",
                        ["idventa"] = d.IdDetalle,
                        ["categoria"] = Datos.CategoriaSi(prod, p.Int("categoria")),
                        ["producto"] = prod.Nombre,
                        ["marca"] = Datos.MarcaSi(prod, p.Int("marca")),
                        ["compra"] = Datos.R2(d.Compra * Math.Max(1, d.CantidadUnidad)),
                        ["idpresentacion"] = d.IdPresentacion,
                        ["cantidadunidad"] = d.CantidadUnidad,
                        ["sinstock"] = d.SinStock,
                        ["stock"] = inv?.Total ?? 0,
                        ["idinventario"] = d.IdInventario,
                        ["precio"] = Datos.R2(d.PrecioLista),
                        ["cantidadtotal2"] = d.Cantidad2
                    };
                }).ToList();
                return Datos.Filas(filas);
            }
        }

        static IResult FalloCertificacion(string mensaje) => Datos.Json(new[]
        {
            new Dictionary<string, object>
            {
                ["resultado"] = "false", ["certificacion"] = "", ["serie"] = "", ["numero"] = "", ["link"] = "", ["mensaje"] = mensaje
            }
        });

        /// <summary>
        /// Certifies a stored sale that has no valid authorisation (never certified, or its
        /// authorisation voided with anularfel before some lines were voided): for the customer
        /// sent in cliente (nit, Base64 name, address), over the sale's active lines. The tax
        /// authority stand-in issues the authorisation, series and number, kept on the sale.
        /// </summary>
        static async Task<IResult> Certificar(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var v = VentaDe(s, p.Int("idfactura"));
                if (v == null || v.Estado != 1)
                {
                    return FalloCertificacion("La venta no existe o esta anulada");
                }
                if (v.Certificacion != "" && !Datos.FelAnulada(v.Certificacion))
                {
                    return FalloCertificacion("La venta ya esta certificada");
                }
                var cli = p.Json("cliente");
                string nit = Datos.Txt(cli, "nit").Trim();
                string nombre = Datos.DesdeBase64(Datos.Txt(cli, "cliente"));
                if (nombre == "")
                {
                    nombre = Datos.DesdeBase64(Datos.Txt(cli, "nombre"));
                }
                if (nit == "")
                {
                    nit = v.Nit;
                }
                if (nombre == "")
                {
                    nombre = Datos.EsCF(nit) ? "Consumidor Final" : v.Nombre;
                }
                string direccion = Datos.Txt(cli, "direccion");
                if (!Datos.DetallesVenta.Any(d => d.IdVenta == v.IdVenta && d.Estado == 1))
                {
                    return FalloCertificacion("La venta no tiene lineas activas");
                }
                var cfg = Datos.ConfigDe(v.IdTienda);
                string tipoDte = v.MetodoPago == 3 ? "FCAM" : cfg.afiliacion == "GEN" ? "FACT" : "FPEQ";
                var cert = Datos.Certificar(tipoDte, nit, v.Total);
                if (!cert.Ok)
                {
                    return FalloCertificacion(cert.Mensaje);
                }
                var cliente = Datos.ClienteDocumento(s, Datos.JInt(cli, "idcliente"), nit, nombre, direccion, v.Telefono, Datos.Txt(cli, "correo"));
                v.IdCliente = cliente.IdCliente;
                v.Nit = Datos.EsCF(nit) ? "CF" : nit;
                v.Nombre = nombre;
                v.Direccion = direccion != "" ? direccion : v.Direccion;
                v.TipoDocumento = 1;
                v.TipoDte = tipoDte;
                v.Certificacion = cert.Autorizacion;
                v.Serie = cert.Serie;
                v.Numero = cert.Numero;
                v.FechaCertificacion = cert.Fecha;
                v.Link = Datos.Enlace(req, "vender/documento/" + v.IdVenta + ".pdf");
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["resultado"] = "true",
                        ["certificacion"] = v.Certificacion,
                        ["serie"] = v.Serie,
                        ["numero"] = v.Numero,
                        ["link"] = v.Link,
                        ["mensaje"] = "Venta No. " + v.IdVenta + " certificada",
                        ["total"] = v.Total
                    }
                });
            }
        }

        /// <summary>Voids a sale: its active lines give their units back to the store and its credit is cancelled.</summary>
        static async Task<IResult> AnularFactura(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var v = VentaDe(s, p.Int("idfactura"));
                if (v == null)
                {
                    return Results.NotFound();
                }
                int idusuario = Datos.UsuarioDe(p.Int("idusuario"))?.IdEmpresa == s.IdEmpresa ? p.Int("idusuario") : s.IdUsuario;
                foreach (var d in Datos.DetallesVenta.Where(d => d.IdVenta == v.IdVenta && d.Estado == 1).ToList())
                {
                    Datos.AnularLinea(v, d, idusuario);
                }
                v.Estado = 0;
                foreach (var k in Datos.Creditos.Where(k => k.IdVenta == v.IdVenta))
                {
                    k.Estado = 0;
                    k.Saldo = 0;
                }
                return Bien();
            }
        }

        /// <summary>
        /// Voids the lines whose ids are in cadena (a comma list with empty slots, ",12,,"): their
        /// units go back to the store and the sale's amounts (and credit) are recomputed; a sale
        /// left without active lines is voided.
        /// </summary>
        static async Task<IResult> AnularItems(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var v = VentaDe(s, p.Int("idfactura"));
                if (v == null)
                {
                    return Results.NotFound();
                }
                var ids = p["cadena"].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Datos.Ent).Where(i => i > 0).ToHashSet();
                int anuladas = 0;
                foreach (var d in Datos.DetallesVenta.Where(d => d.IdVenta == v.IdVenta && d.Estado == 1 && ids.Contains(d.IdDetalle)).ToList())
                {
                    Datos.AnularLinea(v, d, s.IdUsuario);
                    anuladas++;
                }
                if (anuladas > 0)
                {
                    Datos.RecalcularVenta(v);
                }
                return Datos.Json(new[]
                {
                    new Dictionary<string, object> { ["resultado"] = "bien", ["anuladas"] = anuladas, ["monto"] = v.Total, ["estado"] = v.Estado }
                });
            }
        }

        /// <summary>
        /// Voids an electronic document (a sale or free invoice of the company with that
        /// authorisation) with the tax authority stand-in; the local void follows from the client.
        /// </summary>
        static async Task<IResult> AnularFel(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                string guid = p["certificacion"].Trim();
                var tiendas = Datos.TiendasEmpresa(s);
                bool existe = guid != "" && (Datos.Ventas.Any(v => tiendas.Contains(v.IdTienda) && v.Certificacion.Equals(guid, StringComparison.OrdinalIgnoreCase))
                    || Datos.FacturasLibres.Any(f => tiendas.Contains(f.IdTienda) && f.Certificacion.Equals(guid, StringComparison.OrdinalIgnoreCase)));
                string resultado, descripcion;
                if (!existe)
                {
                    resultado = "false";
                    descripcion = "No existe un documento con la autorizacion " + guid;
                }
                else if (Datos.FelAnulada(guid))
                {
                    resultado = "false";
                    descripcion = "El documento ya fue anulado";
                }
                else
                {
                    Datos.FelAnuladas.Add(guid);
                    resultado = "true";
                    descripcion = "Documento " + guid + " anulado";
                }
                return Datos.Json(new[] { new Dictionary<string, object> { ["resultado"] = resultado, ["descripcion"] = descripcion } });
            }
        }

        /// <summary>
        /// Resending a certified document to a phone (8 digits): the stand-in finds the company's
        /// active, not voided document with that authorisation and answers its link and the phone
        /// (no messaging service is reached).
        /// </summary>
        static async Task<IResult> Reenviar(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                string guid = p["guid"].Trim();
                string telefono = p["telefono"].Trim();
                var tiendas = Datos.TiendasEmpresa(s);
                bool Es(string c) => guid != "" && c.Equals(guid, StringComparison.OrdinalIgnoreCase);
                var v = Datos.Ventas.FirstOrDefault(x => tiendas.Contains(x.IdTienda) && Es(x.Certificacion));
                var f = Datos.FacturasLibres.FirstOrDefault(x => tiendas.Contains(x.IdTienda) && Es(x.Certificacion));
                string link = v?.Link ?? f?.Link;
                bool activo = (v?.Estado ?? f?.Estado ?? 0) == 1 && !Datos.FelAnulada(guid);
                bool telefonoValido = telefono.Length == 8 && telefono.All(char.IsDigit);
                string mensaje = link == null ? "Documento no encontrado" : !activo ? "El documento esta anulado"
                    : !telefonoValido ? "Telefono no valido" : "Documento enviado";
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["resultado"] = link != null && activo && telefonoValido ? "true" : "false",
                        ["telefono"] = telefono,
                        ["link"] = link ?? "",
                        ["mensaje"] = mensaje
                    }
                });
            }
        }
    }
}
