// Stand-in server for SYNORIO's web API: the inventory screen (inventario/): search of a store's
// inventory (also used by the purchase screen), a product's supplier and packs, editing a product
// and its packs, stock adjustments, the kardex and the stock as it stood at a date.
namespace SYNORIO.Servidor
{
    public static class RutasInventario
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            Datos.SembrarExtra();
            api.MapGet("inventario/busqueda.php", Busqueda);
            api.MapGet("inventario/busquedastock.php", BusquedaStock);
            api.MapGet("inventario/cargar_proveedor.php", CargarProveedor);
            api.MapGet("inventario/cargarpresentaciones.php", CargarPresentaciones);
            api.MapPost("inventario/actualizarproducto.php", ActualizarProducto);
            api.MapPost("inventario/actualizarpresentaciones.php", ActualizarPresentaciones);
            api.MapPost("inventario/actualizar_stock.php", ActualizarStock);
            api.MapGet("inventario/historial.php", Historial);
            api.MapGet("inventario/inventariosfecha.php", InventariosFecha);
        }

        /// <summary>The store's inventory rows (active or not) of the company's products, with their product.</summary>
        static List<(Stock inv, Producto prod)> Filas(Sesion s, int idtienda) =>
            Datos.Stocks.Where(i => i.IdTienda == idtienda)
                .Select(i => (inv: i, prod: Datos.ProductoDe(s, i.IdProducto)))
                .Where(x => x.prod != null)
                .OrderBy(x => x.prod.Nombre, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.inv.IdInventario)
                .ToList();

        /// <summary>
        /// The row Inventario parses by hand and Compras deserialises as ProductoCompra: every key,
        /// numbers never null. stock is the total (stock 1 + stock 2), cantidad2 the stock-2 part,
        /// c1 the units missing to reach the minimum, precio the default pack's price.
        /// </summary>
        public static Dictionary<string, object> FilaInventario(Stock inv, Producto p, int categoria, int marca)
        {
            int total = inv.Total;
            return new Dictionary<string, object>
            {
                ["idinventario"] = inv.IdInventario,
                ["idproducto"] = p.IdProducto,
                ["codigo"] = p.Codigo,
                ["correlativo"] = p.Correlativo,
                ["categoria"] = Datos.CategoriaSi(p, categoria),
                ["producto"] = p.Nombre,
                ["marca"] = Datos.MarcaSi(p, marca),
                ["referencias"] = p.Referencias,
                ["peso"] = p.Peso,
                ["fecha_ven"] = Datos.Dia(inv.FechaVen),
                ["stock"] = total,
                ["cantidad2"] = inv.Cantidad2,
                ["estado"] = inv.Estado == 1 && p.Estado == 1 ? 1 : 0,
                ["stock_minimo"] = inv.StockMinimo,
                ["total"] = total,
                ["compra"] = Datos.R2(inv.Compra),
                ["precio"] = Datos.R2(Datos.PrecioPrede(p.IdProducto)),
                ["idproveedor"] = p.IdProveedor,
                ["c1"] = Math.Max(0, inv.StockMinimo - total),
                ["exento"] = p.Exento
            };
        }

        /// <summary>Text search ("" = all) over codes, category, name, brand and references of a store's inventory.</summary>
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
                string cadena = p["cadena"];
                var filas = Filas(s, idtienda)
                    .Where(x => Datos.Coincide(string.Join(" ", x.prod.Correlativo, x.prod.Codigo, Datos.NombreCategoria(x.prod.IdCategoria),
                        x.prod.Nombre, Datos.NombreMarca(x.prod.IdMarca), x.prod.Referencias), cadena))
                    .Select(x => FilaInventario(x.inv, x.prod, p.Int("categoria"), p.Int("marca")))
                    .ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// The other searches of the inventory screen, by tipo: 2 at or below the minimum stock,
        /// 3 expiring on or before the date in parametro, 4 of the category, 5 of the brand, 6 of
        /// the supplier whose id is parametro.
        /// </summary>
        static async Task<IResult> BusquedaStock(HttpRequest req)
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
                int id = p.Int("parametro");
                DateTime limite = (Datos.Fecha(p["parametro"]) ?? DateTime.Today).Date.AddDays(1);
                Func<Stock, Producto, bool> filtro = p.Int("tipo") switch
                {
                    2 => (i, x) => i.Total <= i.StockMinimo,
                    3 => (i, x) => i.FechaVen.Year >= 2000 && i.FechaVen < limite,
                    4 => (i, x) => x.IdCategoria == id,
                    5 => (i, x) => x.IdMarca == id,
                    6 => (i, x) => x.IdProveedor == id,
                    _ => (i, x) => false
                };
                var filas = Filas(s, idtienda).Where(x => filtro(x.inv, x.prod))
                    .Select(x => FilaInventario(x.inv, x.prod, p.Int("categoria"), p.Int("marca")))
                    .ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>The product's supplier (one row), or "[]" when it has none.</summary>
        static async Task<IResult> CargarProveedor(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var prod = Datos.ProductoDe(s, p.Int("idproducto"));
                var prov = prod == null ? null : Datos.Proveedores.FirstOrDefault(x => x.IdProveedor == prod.IdProveedor && x.IdEmpresa == s.IdEmpresa);
                if (prov == null)
                {
                    return Datos.Vacio();
                }
                return Datos.Json(new[]
                {
                    new Dictionary<string, object> { ["idproveedor"] = prov.IdProveedor, ["proveedor"] = prov.Nombre }
                });
            }
        }

        /// <summary>The active packs of the inventory row's product, default first.</summary>
        static async Task<IResult> CargarPresentaciones(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var inv = Datos.InventarioDe(s, p.Int("idinventario"));
                if (inv == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.PresentacionesDe(inv.IdProducto).Select(x => new Dictionary<string, object>
                {
                    ["idpresentacion"] = x.IdPresentacion,
                    ["presentacion"] = x.Nombre,
                    ["cantidad"] = x.Cantidad,
                    ["precio"] = Datos.R2(x.Precio),
                    ["prede"] = x.Prede,
                    ["descuento"] = x.Descuento,
                    ["cantidad_compra"] = x.CantidadCompra,
                    ["cantidad_boni"] = x.CantidadBoni,
                    ["estado"] = x.Estado
                }).ToList();
                return Datos.Filas(filas);
            }
        }

        static IResult Bien() => Datos.Json(new[] { new Dictionary<string, object> { ["resultado"] = "bien" } });

        /// <summary>
        /// Saves the product tab of the detail window: product data (name, codes, category, brand,
        /// weight, references, supplier) and the store's inventory row (cost, minimum, expiry,
        /// status). The window fills its "Codigo de barra" box from the row's correlativo and its
        /// "Codigo" box from codigo, and posts them back as codigo and correlativo: they are stored
        /// back where they were read from. The "Codigo" box is only shown (and posted non-empty)
        /// when the store uses internal codes. Stock is not changed here (actualizar_stock.php).
        /// </summary>
        static async Task<IResult> ActualizarProducto(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var inv = Datos.InventarioDe(s, p.Int("idinventario"));
                var prod = inv != null ? Datos.ProductoDe(s, inv.IdProducto) : Datos.ProductoDe(s, p.Int("idproducto"));
                if (prod == null)
                {
                    return Results.NotFound();
                }
                inv ??= Datos.StockDe(prod.IdProducto, s.IdTienda);
                var cfg = Datos.ConfigDe(inv?.IdTienda ?? s.IdTienda);
                if (p.Tiene("codigo"))
                {
                    prod.Correlativo = p["codigo"].Trim();
                }
                if (cfg.correlativo == 1 && p.Tiene("correlativo"))
                {
                    prod.Codigo = p["correlativo"].Trim();
                }
                if (p["producto"].Trim() != "")
                {
                    prod.Nombre = p["producto"].Trim();
                }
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
                if (p.Tiene("referencias"))
                {
                    prod.Referencias = p["referencias"];
                }
                if (p.Int("use_proveedor") == 1 && Datos.Proveedores.Any(x => x.IdProveedor == p.Int("idproveedor") && x.IdEmpresa == s.IdEmpresa))
                {
                    prod.IdProveedor = p.Int("idproveedor");
                }
                if (inv != null)
                {
                    if (p.Tiene("compra"))
                    {
                        inv.Compra = Datos.R2(Datos.Num(p["compra"]));
                    }
                    if (p.Tiene("minimo"))
                    {
                        inv.StockMinimo = Math.Max(0, p.Int("minimo"));
                    }
                    var ven = Datos.Fecha(p["fecha"]);
                    if (ven != null)
                    {
                        inv.FechaVen = ven.Value.Year < 2000 ? new DateTime(1990, 1, 1) : ven.Value.Date;
                    }
                    if (p.Tiene("estado"))
                    {
                        inv.Estado = p.Int("estado") == 1 ? 1 : 0;
                    }
                }
                return Bien();
            }
        }

        /// <summary>Replaces the packs of the inventory row's product with the rows of matriz.</summary>
        static async Task<IResult> ActualizarPresentaciones(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var inv = Datos.InventarioDe(s, p.Int("idinventario"));
                if (inv == null)
                {
                    return Results.NotFound();
                }
                if (!Datos.GuardarPresentaciones(inv.IdProducto, p.Json("matriz")))
                {
                    return Results.BadRequest();
                }
                return Bien();
            }
        }

        /// <summary>
        /// Stock adjustment: sets stock 1 to stockn and stock 2 to stock2n, moving the difference
        /// from the row's present balances (a kardex entry "ajuste"). A value left blank keeps its bucket.
        /// </summary>
        static async Task<IResult> ActualizarStock(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var inv = Datos.InventarioDe(s, p.Int("idinventario"));
                if (inv == null)
                {
                    return Results.NotFound();
                }
                int nuevo1 = p["stockn"].Trim() == "" ? inv.Cantidad1 : p.Int("stockn");
                int nuevo2 = p["stock2n"].Trim() == "" ? inv.Cantidad2 : p.Int("stock2n");
                if (nuevo1 < 0 || nuevo2 < 0)
                {
                    return Results.BadRequest();
                }
                int d1 = nuevo1 - inv.Cantidad1, d2 = nuevo2 - inv.Cantidad2;
                if (d1 != 0 || d2 != 0)
                {
                    int idusuario = Datos.UsuarioDe(p.Int("idusuario"))?.IdEmpresa == s.IdEmpresa ? p.Int("idusuario") : s.IdUsuario;
                    string detalle = "Ajuste de inventario: stock " + inv.Cantidad1 + " a " + nuevo1
                        + (d2 != 0 || inv.Cantidad2 != 0 ? ", stock 2 " + inv.Cantidad2 + " a " + nuevo2 : "");
                    Datos.MoverStock(inv.IdProducto, inv.IdTienda, d1, "ajuste", inv.IdInventario, d2, idusuario, detalle);
                }
                return Bien();
            }
        }

        /// <summary>The kardex of an inventory row: each movement with who made it, the change and the balance after it.</summary>
        static async Task<IResult> Historial(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var inv = Datos.InventarioDe(s, p.Int("idinventario"));
                if (inv == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.Movimientos.Where(m => m.IdInventario == inv.IdInventario)
                    .OrderBy(m => m.Fecha).ThenBy(m => m.IdMovimiento)
                    .Select(m => new Dictionary<string, object>
                    {
                        ["fecha"] = Datos.Texto(m.Fecha),
                        ["nombre"] = Datos.NombreUsuario(m.IdUsuario),
                        ["cantidad"] = m.Cantidad + m.Cantidad2,
                        ["cantidadactual"] = m.Saldo1 + m.Saldo2,
                        ["detalles"] = m.Detalle != "" ? m.Detalle : m.Tipo
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// Stock 1 and stock 2 of each product of the session's store as they stood before the day
        /// sent (the client sends the day after the one picked): today's balances less every
        /// movement from that day on.
        /// </summary>
        static async Task<IResult> InventariosFecha(HttpRequest req)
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
                DateTime corte = f.Value.Date;
                var filas = Filas(s, s.IdTienda).Select(x =>
                {
                    var despues = Datos.Movimientos.Where(m => m.IdInventario == x.inv.IdInventario && m.Fecha >= corte).ToList();
                    return new Dictionary<string, object>
                    {
                        ["idproducto"] = x.prod.IdProducto,
                        ["categoria"] = Datos.NombreCategoria(x.prod.IdCategoria),
                        ["producto"] = x.prod.Nombre,
                        ["marca"] = Datos.NombreMarca(x.prod.IdMarca),
                        ["stock_pasado_1"] = x.inv.Cantidad1 - despues.Sum(m => m.Cantidad),
                        ["stock_pasado_2"] = x.inv.Cantidad2 - despues.Sum(m => m.Cantidad2),
                        ["compra"] = Datos.R2(x.inv.Compra),
                        ["precio"] = Datos.R2(Datos.PrecioPrede(x.prod.IdProducto))
                    };
                }).ToList();
                return Datos.Filas(filas);
            }
        }
    }
}
