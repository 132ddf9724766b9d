// Stand-in server for SYNORIO's web API: the purchase screen (compras/): barcode check, adding a
// line (and a new or edited product) to the open invoice of a supplier, its lines, finalising it
// (its units go into stock and set the cost), voiding a line, and the open invoices.
namespace SYNORIO.Servidor
{
    public static class RutasCompras
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            Datos.SembrarExtra();
            api.MapGet("compras/verificar.php", Verificar);
            api.MapPost("compras/agregarcompra.php", AgregarCompra);
            api.MapGet("compras/cargarcompra.php", CargarCompra);
            api.MapPost("compras/guardarcompra.php", GuardarCompra);
            api.MapGet("compras/anularcompra.php", AnularCompra);
            api.MapGet("compras/cargarcompras.php", CargarCompras);
        }

        /// <summary>A purchase of a store of the session's company, or null.</summary>
        public static Compra CompraDe(Sesion s, int idcompra) =>
            Datos.Compras.FirstOrDefault(c => c.IdCompra == idcompra && Datos.TiendaDeEmpresa(s, c.IdTienda));

        /// <summary>Total of a purchase's active lines.</summary>
        public static double Monto(Compra c) =>
            Datos.R2(Datos.DetallesCompra.Where(d => d.IdCompra == c.IdCompra && d.Estado == 1).Sum(d => d.Cantidad * d.Costo));

        /// <summary>The lines of a purchase as Ver_compra and DetalleCompra read them.</summary>
        public static List<Dictionary<string, object>> Lineas(Compra c, int categoria, int marca) =>
            Datos.DetallesCompra.Where(d => d.IdCompra == c.IdCompra && d.Estado == 1).OrderBy(d => d.IdDetalleCompra)
                .Select(d =>
                {
                    var prod = Datos.Productos.FirstOrDefault(x => x.IdProducto == d.IdProducto) ?? new Producto();
                    return new Dictionary<string, object>
                    {
                        ["iddetallecompra"] = d.IdDetalleCompra,
                        ["idproducto"] = d.IdProducto,
                        ["categoria"] = Datos.CategoriaSi(prod, categoria),
                        ["producto"] = prod.Nombre,
                        ["marca"] = Datos.MarcaSi(prod, marca),
                        ["cantidad"] = d.Cantidad,
                        ["compra"] = Datos.R2(d.Costo),
                        ["fecha"] = Datos.Dia(d.FechaVen)
                    };
                }).ToList();

        /// <summary>Products of the company that already carry the barcode (or internal code); "[]" when it is free.</summary>
        static async Task<IResult> Verificar(HttpRequest req)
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
                var filas = codigo == "" ? new List<Dictionary<string, object>>()
                    : Datos.Productos.Where(x => x.IdEmpresa == s.IdEmpresa
                            && (x.Codigo.Equals(codigo, StringComparison.OrdinalIgnoreCase) || x.Correlativo.Equals(codigo, StringComparison.OrdinalIgnoreCase)))
                        .Select(x => new Dictionary<string, object>
                        {
                            ["idproducto"] = x.IdProducto,
                            ["codigo"] = x.Codigo,
                            ["correlativo"] = x.Correlativo,
                            ["producto"] = x.Nombre
                        }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// Adds a line to the supplier's open invoice of the store, found by supplier, invoice
        /// number, invoice date and the "mercado" flag (the client sends no purchase id), or opened
        /// here. nuevo=1 creates the product (codes, name, category, brand, weight, supplier), its
        /// packs from matriz and its inventory row in the store with the cost, minimum and expiry;
        /// nuevo=0 updates them. The units enter stock when the invoice is finalised
        /// (guardarcompra.php). Answers the purchase id.
        /// </summary>
        static async Task<IResult> AgregarCompra(HttpRequest req)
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
                int cantidad = p.Int("cantidadnueva");
                string nombre = p["producto"].Trim();
                var fechaFactura = Datos.Fecha(p["fechafactura"]);
                var prov = Datos.Proveedores.FirstOrDefault(x => x.IdProveedor == p.Int("idproveedor") && x.IdEmpresa == s.IdEmpresa);
                var matriz = p.Json("matriz");
                if (cantidad <= 0 || nombre == "" || fechaFactura == null || prov == null)
                {
                    return Results.BadRequest();
                }
                var cfg = Datos.ConfigDe(idtienda);
                double costo = Datos.R2(Datos.Num(p["compra"]));
                var ven = Datos.Fecha(p["fecha"]);
                DateTime fechaVen = ven == null || ven.Value.Year < 2000 ? new DateTime(1990, 1, 1) : ven.Value.Date;

                // The product and its inventory row in the store.
                Producto prod;
                Stock inv;
                if (p.Int("nuevo") == 1)
                {
                    prod = new Producto
                    {
                        IdProducto = Datos.NuevoId(Datos.Productos, x => x.IdProducto),
                        IdEmpresa = s.IdEmpresa,
                        IdProveedor = prov.IdProveedor
                    };
                    if (!Datos.GuardarPresentaciones(prod.IdProducto, matriz))
                    {
                        return Results.BadRequest();
                    }
                    Datos.Productos.Add(prod);
                    inv = null;
                }
                else
                {
                    inv = Datos.InventarioDe(s, p.Int("idinventario"));
                    prod = Datos.ProductoDe(s, inv?.IdProducto ?? p.Int("idproducto"));
                    if (prod == null)
                    {
                        return Results.NotFound();
                    }
                    if (inv == null || inv.IdTienda != idtienda)
                    {
                        inv = Datos.StockDe(prod.IdProducto, idtienda);
                    }
                    Datos.GuardarPresentaciones(prod.IdProducto, matriz);
                }
                prod.Codigo = p["codigo"].Trim();
                if (cfg.correlativo == 1 || p.Int("nuevo") == 1)
                {
                    prod.Correlativo = p["correlativo"].Trim();
                }
                prod.Nombre = nombre;
                if (Datos.Categorias.Any(c => c.IdCategoria == p.Int("idcategoria") && c.IdEmpresa == s.IdEmpresa))
                {
                    prod.IdCategoria = p.Int("idcategoria");
                }
                if (Datos.Marcas.Any(c => c.IdMarca == p.Int("idmarca") && c.IdEmpresa == s.IdEmpresa))
                {
                    prod.IdMarca = p.Int("idmarca");
                }
                if (p.Tiene("peso"))
                {
                    prod.Peso = Datos.Num(p["peso"]);
                }
                if (p.Int("use_proveedor") == 1)
                {
                    prod.IdProveedor = prov.IdProveedor;
                }
                if (inv == null)
                {
                    // A product new to the store gets its row (no units yet: they come with the invoice's close).
                    inv = new Stock
                    {
                        IdInventario = Datos.NuevoId(Datos.Stocks, x => x.IdInventario),
                        IdProducto = prod.IdProducto,
                        IdTienda = idtienda,
                        Compra = costo,
                        FechaVen = fechaVen
                    };
                    Datos.Stocks.Add(inv);
                }
                inv.StockMinimo = Math.Max(0, p.Int("minimo"));
                inv.Estado = 1;

                // The open invoice, or a new one.
                string factura = p["factura"].Trim();
                int mercado = p.Int("mercado") == 1 ? 1 : 0;
                var compra = Datos.Compras.LastOrDefault(c => c.Estado == 1 && c.IdTienda == idtienda && c.IdProveedor == prov.IdProveedor
                    && c.Factura == factura && c.FechaFactura.Date == fechaFactura.Value.Date && c.Mercado == mercado);
                if (compra == null)
                {
                    compra = new Compra
                    {
                        IdCompra = Datos.NuevoId(Datos.Compras, x => x.IdCompra),
                        IdTienda = idtienda,
                        IdProveedor = prov.IdProveedor,
                        Proveedor = prov.Nombre,
                        Factura = factura,
                        FechaFactura = fechaFactura.Value.Date,
                        FechaIngreso = DateTime.Now,
                        IdUsuario = Datos.UsuarioDe(p.Int("idusuario"))?.IdEmpresa == s.IdEmpresa ? p.Int("idusuario") : s.IdUsuario,
                        Mercado = mercado
                    };
                    Datos.Compras.Add(compra);
                }
                Datos.DetallesCompra.Add(new DetalleCompra
                {
                    IdDetalleCompra = Datos.NuevoId(Datos.DetallesCompra, x => x.IdDetalleCompra),
                    IdCompra = compra.IdCompra,
                    IdProducto = prod.IdProducto,
                    IdInventario = inv.IdInventario,
                    Cantidad = cantidad,
                    Costo = costo,
                    FechaVen = fechaVen
                });
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["resultado"] = "bien",
                        ["idcompra"] = compra.IdCompra,
                        ["idproducto"] = prod.IdProducto,
                        ["idinventario"] = inv.IdInventario
                    }
                });
            }
        }

        /// <summary>The active lines of a purchase.</summary>
        static async Task<IResult> CargarCompra(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var c = CompraDe(s, p.Int("idcompra"));
                return c == null ? Datos.Vacio() : Datos.Filas(Lineas(c, p.Int("categoria"), p.Int("marca")));
            }
        }

        /// <summary>
        /// Finalises an open purchase: each active line's units go into the store's stock (stock 2
        /// for a "mercado" purchase), the line's cost becomes the row's cost and its expiry the
        /// row's expiry. A purchase that is not open answers 409 (the client shows an error).
        /// </summary>
        static async Task<IResult> GuardarCompra(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var c = CompraDe(s, p.Int("idcompra"));
                if (c == null)
                {
                    return Results.NotFound();
                }
                if (c.Estado != 1)
                {
                    return Results.StatusCode(409);
                }
                var lineas = Datos.DetallesCompra.Where(d => d.IdCompra == c.IdCompra && d.Estado == 1).OrderBy(d => d.IdDetalleCompra).ToList();
                foreach (var d in lineas)
                {
                    var inv = Datos.StockDe(d.IdProducto, c.IdTienda);
                    d.CostoAnterior = inv?.Compra ?? d.Costo;
                    d.FechaVenAnterior = inv?.FechaVen ?? new DateTime(1990, 1, 1);
                    inv = Datos.MoverStock(d.IdProducto, c.IdTienda, c.Mercado == 1 ? 0 : d.Cantidad, "compra", c.IdCompra,
                        c.Mercado == 1 ? d.Cantidad : 0, s.IdUsuario, "Compra No. " + c.IdCompra + ", factura " + c.Factura + " de " + c.Proveedor);
                    d.IdInventario = inv.IdInventario;
                    inv.Compra = d.Costo;
                    if (d.FechaVen.Year >= 2000)
                    {
                        inv.FechaVen = d.FechaVen;
                    }
                }
                c.Estado = lineas.Count > 0 ? 2 : 0;
                c.FechaCierre = DateTime.Now;
                return Datos.Json(new[]
                {
                    new Dictionary<string, object> { ["resultado"] = "bien", ["idcompra"] = c.IdCompra, ["monto"] = Monto(c) }
                });
            }
        }

        /// <summary>
        /// Voids one purchase line. When its purchase was already finalised the units leave the
        /// store's stock again and the row gets back its cost and expiry from before the purchase.
        /// A purchase left without lines is voided.
        /// </summary>
        static async Task<IResult> AnularCompra(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var d = Datos.DetallesCompra.FirstOrDefault(x => x.IdDetalleCompra == p.Int("iddetalle") && x.Estado == 1);
                var c = d == null ? null : CompraDe(s, d.IdCompra);
                if (c == null)
                {
                    return Datos.Json(new[] { new Dictionary<string, object> { ["resultado"] = "no existe" } });
                }
                d.Estado = 0;
                if (c.Estado == 2)
                {
                    int idusuario = Datos.UsuarioDe(p.Int("idusuario"))?.IdEmpresa == s.IdEmpresa ? p.Int("idusuario") : s.IdUsuario;
                    var inv = Datos.MoverStock(d.IdProducto, c.IdTienda, c.Mercado == 1 ? 0 : -d.Cantidad, "anulacion", c.IdCompra,
                        c.Mercado == 1 ? -d.Cantidad : 0, idusuario, "Anulacion de la compra No. " + c.IdCompra + ", factura " + c.Factura);
                    if (Math.Abs(inv.Compra - d.Costo) < 0.005)
                    {
                        inv.Compra = d.CostoAnterior;
                    }
                    if (inv.FechaVen == d.FechaVen)
                    {
                        inv.FechaVen = d.FechaVenAnterior;
                    }
                }
                if (!Datos.DetallesCompra.Any(x => x.IdCompra == c.IdCompra && x.Estado == 1))
                {
                    c.Estado = 0;
                }
                return Datos.Json(new[] { new Dictionary<string, object> { ["resultado"] = "bien", ["idcompra"] = c.IdCompra } });
            }
        }

        /// <summary>The company's purchases still open (estado 1), so more lines can be added.</summary>
        static async Task<IResult> CargarCompras(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var filas = Datos.Compras.Where(c => c.Estado == 1 && Datos.TiendaDeEmpresa(s, c.IdTienda))
                    .OrderByDescending(c => c.FechaIngreso)
                    .Select(c => new Dictionary<string, object>
                    {
                        ["id"] = c.IdCompra,
                        ["proveedor"] = c.Proveedor,
                        ["factura"] = c.Factura,
                        ["fechafactura"] = Datos.Dia(c.FechaFactura),
                        ["monto"] = Monto(c),
                        ["tienda"] = Datos.NombreTienda(c.IdTienda),
                        ["mercado"] = c.Mercado
                    }).ToList();
                return Datos.Filas(filas);
            }
        }
    }
}
