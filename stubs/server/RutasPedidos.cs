// Stand-in server for SYNORIO's web API: customer orders (pedidos/): the store's pending orders
// with their lines, deleting an order, changing or adding a line, and a product lookup by code.
// Billing an order is vender/generarventa.php, which marks it dispatched (the sale keeps IdPedido).
namespace SYNORIO.Servidor
{
    public static class RutasPedidos
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            Datos.SembrarExtra();
            api.MapGet("pedidos/cargar_todos.php", CargarTodos);
            api.MapGet("pedidos/delete_pedido.php", DeletePedido);
            api.MapGet("pedidos/update_item.php", UpdateItem);
            api.MapGet("pedidos/additem.php", AddItem);
            api.MapGet("pedidos/codigo.php", Codigo);
        }

        /// <summary>An order of a store of the session's company, still pending (not deleted, not billed).</summary>
        static Pedido Pendiente(Sesion s, int idpedido) =>
            Datos.Pedidos.FirstOrDefault(x => x.IdPedido == idpedido && x.Estado == 1 && Datos.TiendaDeEmpresa(s, x.IdTienda)
                && Datos.VentaDePedido(x.IdPedido) == null);

        /// <summary>
        /// An order as Clases.Pedido (typed): header keys and productos, each line the product row
        /// of the store (stock, packs...) with the ordered pack, packs (cantidad), free packs
        /// (bonificacion), discount per pack and the line id.
        /// </summary>
        static Dictionary<string, object> FilaPedido(Pedido x, int categoria, int marca)
        {
            var productos = new List<Dictionary<string, object>>();
            foreach (var d in Datos.DetallesPedido.Where(d => d.IdPedido == x.IdPedido).OrderBy(d => d.IdDetalle))
            {
                var inv = Datos.Stocks.FirstOrDefault(i => i.IdInventario == d.IdInventario) ?? Datos.StockDe(d.IdProducto, x.IdTienda);
                if (inv == null || !Datos.Productos.Any(pr => pr.IdProducto == inv.IdProducto))
                {
                    continue;
                }
                var fila = Datos.FilaProducto(inv, categoria, marca, d.IdPresentacion);
                fila["cantidad"] = d.Cantidad;
                fila["bonificacion"] = d.Bonificacion;
                fila["descuento"] = Datos.R2(d.Descuento);
                fila["iddetalle"] = d.IdDetalle;
                productos.Add(fila);
            }
            return new Dictionary<string, object>
            {
                ["idpedido"] = x.IdPedido,
                ["idcliente"] = x.IdCliente,
                ["nit"] = x.Nit,
                ["cliente"] = x.Cliente,
                ["direccion"] = x.Direccion,
                ["telefono"] = x.Telefono,
                ["referencia"] = x.Referencia,
                ["fechaabono"] = Datos.Dia(x.FechaAbono),
                ["abono"] = Datos.R2(x.Abono),
                ["metodo"] = x.Metodo,
                ["tienda"] = Datos.NombreTienda(x.IdTienda),
                ["fecha"] = Datos.Texto(x.Fecha),
                ["estado"] = x.Estado,
                ["idusuario"] = x.IdUsuario,
                ["productos"] = productos
            };
        }

        static IResult Bien(int id = 0) => Datos.Json(new[]
        {
            new Dictionary<string, object> { ["resultado"] = "bien", ["id"] = id }
        });

        /// <summary>The store's pending orders, of one salesperson when idusuario is given (empty: all).</summary>
        static async Task<IResult> CargarTodos(HttpRequest req)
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
                bool todos = p["idusuario"].Trim() == "";
                var filas = Datos.Pedidos.Where(x => x.IdTienda == idtienda && x.Estado == 1 && Datos.VentaDePedido(x.IdPedido) == null
                        && (todos || x.IdUsuario == p.Int("idusuario")))
                    .OrderBy(x => x.Fecha).ThenBy(x => x.IdPedido)
                    .Select(x => FilaPedido(x, p.Int("categoria"), p.Int("marca"))).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>Deletes a pending order (kept with estado 0). "[]" when it is not a pending order.</summary>
        static async Task<IResult> DeletePedido(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var x = Pendiente(s, p.Int("idpedido"));
                if (x == null)
                {
                    return Datos.Vacio();
                }
                x.Estado = 0;
                return Bien(x.IdPedido);
            }
        }

        /// <summary>
        /// Changes the line of the order with pack idpresentacion: its packs, pack
        /// (idpresentacionnueva, a pack of the same product) and discount per pack. cantidad is the
        /// line's packs as the order screen shows and edits them, free packs included (cantidad +
        /// bonificacion of cargar_todos.php), so the free packs are kept within it. "[]" when the
        /// order or line is not found.
        /// </summary>
        static async Task<IResult> UpdateItem(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var x = Pendiente(s, p.Int("idpedido"));
                var d = x == null ? null : Datos.DetallesPedido.FirstOrDefault(l => l.IdPedido == x.IdPedido && l.IdPresentacion == p.Int("idpresentacion"));
                int cantidad = p.Int("cantidad");
                if (d == null || cantidad <= 0)
                {
                    return Datos.Vacio();
                }
                var nueva = Datos.Presentaciones.FirstOrDefault(pr => pr.IdPresentacion == p.Int("idpresentacionnueva") && pr.IdProducto == d.IdProducto && pr.Estado == 1);
                if (nueva != null)
                {
                    d.IdPresentacion = nueva.IdPresentacion;
                }
                d.Bonificacion = Math.Min(d.Bonificacion, cantidad);
                d.Cantidad = cantidad - d.Bonificacion;
                d.Descuento = Datos.R2(Math.Max(0, Datos.Num(p["descuento"])));
                return Bien(d.IdDetalle);
            }
        }

        /// <summary>
        /// Adds packs of a product (inventory row of the order's store) to a pending order; a line
        /// with the same row and pack grows instead. "[]" when the order, row or pack is not valid.
        /// </summary>
        static async Task<IResult> AddItem(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var x = Pendiente(s, p.Int("idpedido"));
                var inv = Datos.InventarioDe(s, p.Int("idinventario"));
                if (x == null || inv == null)
                {
                    return Datos.Vacio();
                }
                if (inv.IdTienda != x.IdTienda)
                {
                    inv = Datos.StockDe(inv.IdProducto, x.IdTienda) ?? inv;
                }
                var packs = Datos.PresentacionesDe(inv.IdProducto);
                var pack = packs.FirstOrDefault(pr => pr.IdPresentacion == p.Int("idpresentacion")) ?? packs.FirstOrDefault();
                int cantidad = Math.Max(1, p.Int("cantidad"));
                if (pack == null)
                {
                    return Datos.Vacio();
                }
                var d = Datos.DetallesPedido.FirstOrDefault(l => l.IdPedido == x.IdPedido && l.IdProducto == inv.IdProducto && l.IdPresentacion == pack.IdPresentacion);
                if (d != null)
                {
                    d.Cantidad += cantidad;
                }
                else
                {
                    d = new DetallePedido
                    {
                        IdDetalle = Datos.NuevoId(Datos.DetallesPedido, l => l.IdDetalle),
                        IdPedido = x.IdPedido,
                        IdInventario = inv.IdInventario,
                        IdProducto = inv.IdProducto,
                        IdPresentacion = pack.IdPresentacion,
                        Cantidad = cantidad
                    };
                    Datos.DetallesPedido.Add(d);
                }
                return Bien(d.IdDetalle);
            }
        }

        /// <summary>The store's product whose barcode or internal code is the text typed, as Clases.Producto rows.</summary>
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
                    : Datos.Stocks.Where(i => i.IdTienda == idtienda && i.Estado == 1)
                        .Where(i =>
                        {
                            var x = Datos.ProductoDe(s, i.IdProducto);
                            return x != null && x.Estado == 1 && (x.Codigo.Equals(codigo, StringComparison.OrdinalIgnoreCase)
                                || x.Correlativo.Equals(codigo, StringComparison.OrdinalIgnoreCase));
                        })
                        .Select(i =>
                        {
                            var fila = Datos.FilaProducto(i, p.Int("categoria"), p.Int("marca"));
                            fila["cantidad"] = 0;
                            fila["bonificacion"] = 0;
                            fila["iddetalle"] = 0;
                            return fila;
                        }).ToList();
                return Datos.Filas(filas);
            }
        }
    }
}
