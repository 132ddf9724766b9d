// Stand-in server for SYNORIO's web API: the sales screen (vender/: customer and product lookups,
// quotes, the sale itself for the Vender and the Pedidos forms, with stock, credit and
// certification) and the customers (clientes/).
using System.Text.Json.Nodes;

namespace SYNORIO.Servidor
{
    public static class RutasVentas
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            api.MapGet("vender/consultarnit.php", ConsultarNit);
            api.MapGet("vender/codigo.php", Codigo);
            api.MapGet("vender/busqueda.php", Busqueda);
            api.MapGet("vender/guardados.php", Guardados);
            api.MapGet("vender/cargarprecios.php", CargarPrecios);
            api.MapGet("vender/buscar_cliente.php", BuscarCliente);
            api.MapGet("vender/buscar_cotizacion.php", BuscarCotizacion);
            api.MapGet("vender/cargar_detallecotizacion.php", CargarDetalleCotizacion);
            api.MapPost("vender/guardarcotizacion.php", GuardarCotizacion);
            api.MapPost("vender/generarventa.php", GenerarVenta);
            api.MapPost("vender/generarventa_sisi.php", GenerarVenta);
            api.MapGet("vender/documento/{id}.pdf", Documento);
            api.MapPost("clientes/updateclientes.php", UpdateClientes);
            api.MapGet("clientes/cargarclientes.php", CargarClientes);
            api.MapGet("clientes/cargarcreditos.php", CargarCreditos);
            api.MapGet("clientes/cargarabonos.php", CargarAbonos);
        }

        // ------------------------------------------------------------ customers by NIT

        /// <summary>
        /// The company's customer with that NIT (the last one), as the rows of vender/ and
        /// notas/consultarnit.php; an unknown NIT gives idcliente 0 with an empty name, which the
        /// client shows as "Nit Invalido". An empty NIT gives no row.
        /// </summary>
        public static List<Dictionary<string, object>> FilasNit(Sesion s, string nit)
        {
            var filas = new List<Dictionary<string, object>>();
            if (Datos.Nit(nit) == "")
            {
                return filas;
            }
            var c = Datos.EsCF(nit) ? Datos.Clientes.FirstOrDefault(x => x.IdCliente == 1)
                : Datos.Clientes.LastOrDefault(x => x.IdEmpresa == s.IdEmpresa && Datos.Nit(x.Nit) == Datos.Nit(nit));
            filas.Add(new Dictionary<string, object>
            {
                ["idcliente"] = c?.IdCliente ?? 0,
                ["nit"] = c?.Nit ?? nit.Trim(),
                ["nombre"] = c?.Nombre ?? "",
                ["direccion"] = c?.Direccion ?? "",
                ["telefono"] = c?.Telefono ?? ""
            });
            return filas;
        }

        static async Task<IResult> ConsultarNit(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                return s == null ? Datos.SinSesion() : Datos.Filas(FilasNit(s, p["nit"]));
            }
        }

        // ------------------------------------------------------------ products

        /// <summary>The store's active inventory rows of active products of the session's company.</summary>
        static IEnumerable<Stock> Inventario(Sesion s, int idtienda) =>
            Datos.Stocks.Where(i => i.IdTienda == idtienda && i.Estado == 1
                && Datos.Productos.Any(x => x.IdProducto == i.IdProducto && x.IdEmpresa == s.IdEmpresa && x.Estado == 1));

        /// <summary>Products of the store whose barcode or internal code is the text typed.</summary>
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
                var filas = Inventario(s, Datos.TiendaValida(s, p.Int("idtienda")))
                    .Where(i =>
                    {
                        var x = Datos.Productos.First(pr => pr.IdProducto == i.IdProducto);
                        return codigo != "" && (x.Codigo.Equals(codigo, StringComparison.OrdinalIgnoreCase)
                            || x.Correlativo.Equals(codigo, StringComparison.OrdinalIgnoreCase));
                    })
                    .Select(i => Datos.FilaProducto(i, p.Int("categoria"), p.Int("marca"))).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// Text search over the store's products: every word must be in the codes, name, references
        /// and, when their flags are on, the category and brand names; idcategoria (not 0) filters.
        /// </summary>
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
                int cat = p.Int("categoria"), mar = p.Int("marca"), idcategoria = p.Int("idcategoria");
                string cadena = p["cadena"];
                var filas = new List<Dictionary<string, object>>();
                foreach (var i in Inventario(s, Datos.TiendaValida(s, p.Int("idtienda"))))
                {
                    var x = Datos.Productos.First(pr => pr.IdProducto == i.IdProducto);
                    if (idcategoria != 0 && x.IdCategoria != idcategoria)
                    {
                        continue;
                    }
                    string texto = x.Codigo + " " + x.Correlativo + " " + x.Nombre + " " + x.Referencias
                        + (cat == 1 ? " " + Datos.NombreCategoria(x.IdCategoria) : "")
                        + (mar == 1 ? " " + Datos.NombreMarca(x.IdMarca) : "");
                    if (Datos.Coincide(texto, cadena))
                    {
                        filas.Add(Datos.FilaProducto(i, cat, mar));
                    }
                }
                return Datos.Filas(filas.OrderBy(f => (string)f["producto"]).ToList());
            }
        }

        /// <summary>The current row of one inventory item of the store (restoring a saved cart line).</summary>
        static async Task<IResult> Guardados(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                int id = p.Int("idinventario");
                var filas = Inventario(s, Datos.TiendaValida(s, p.Int("idtienda")))
                    .Where(i => i.IdInventario == id)
                    .Select(i => Datos.FilaProducto(i, p.Int("categoria"), p.Int("marca"))).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>Stock and prices of a product in every store of the company that carries it.</summary>
        static async Task<IResult> CargarPrecios(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var x = Datos.Productos.FirstOrDefault(pr => pr.IdProducto == p.Int("idproducto") && pr.IdEmpresa == s.IdEmpresa);
                if (x == null)
                {
                    return Datos.Vacio();
                }
                string packs = Datos.Base64(Datos.Serializar(Datos.PresentacionesDe(x.IdProducto)
                    .Select(pr => new { presentacion = pr.Nombre, precio = Datos.R2(pr.Precio), cantidad = pr.Cantidad })));
                var filas = Datos.Tiendas.Where(t => t.IdEmpresa == s.IdEmpresa).OrderBy(t => t.IdTienda)
                    .Select(t => new { t, inv = Datos.StockDe(x.IdProducto, t.IdTienda) })
                    .Where(a => a.inv != null)
                    .Select(a => new Dictionary<string, object>
                    {
                        ["tienda"] = a.t.Nombre,
                        ["stock"] = a.inv.Cantidad1,
                        ["cantidad2"] = a.inv.Cantidad2,
                        ["presentaciones"] = packs
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        // ------------------------------------------------------------ customers

        static Dictionary<string, object> FilaCliente(Cliente c) => new Dictionary<string, object>
        {
            ["idcliente"] = c.IdCliente,
            ["nit"] = c.Nit,
            ["nombre"] = c.Nombre,
            ["direccion"] = c.Direccion,
            ["telefono"] = c.Telefono
        };

        /// <summary>Customers whose name, NIT, address or phone hold every word of cadena ("" = all).</summary>
        static async Task<IResult> BuscarCliente(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var filas = Datos.Clientes.Where(c => c.IdEmpresa == s.IdEmpresa
                        && Datos.Coincide(c.Nombre + " " + c.Nit + " " + c.Direccion + " " + c.Telefono, p["cadena"]))
                    .OrderBy(c => c.Nombre).Select(FilaCliente).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// tipo 1 adds a customer (a NIT other than CF that the company already has answers
        /// "existe"), tipo 2 updates customer idcliente. Answers resultado "bien" and the id.
        /// </summary>
        static async Task<IResult> UpdateClientes(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                string nit = p["nit"].Trim() == "" ? "CF" : p["nit"].Trim();
                string nombre = p["nombre"].Trim();
                int tipo = p.Int("tipo");
                Cliente c = tipo == 2 ? Datos.Clientes.FirstOrDefault(x => x.IdCliente == p.Int("idcliente") && x.IdEmpresa == s.IdEmpresa) : null;
                if (nombre == "" || (tipo != 1 && tipo != 2) || (tipo == 2 && (c == null || c.IdCliente == 1)))
                {
                    return Datos.Json(new[] { new { resultado = "error", idcliente = 0 } });
                }
                var mismo = Datos.EsCF(nit) ? null
                    : Datos.Clientes.FirstOrDefault(x => x.IdEmpresa == s.IdEmpresa && x != c && Datos.Nit(x.Nit) == Datos.Nit(nit));
                if (mismo != null)
                {
                    return Datos.Json(new[] { new { resultado = "existe", idcliente = mismo.IdCliente } });
                }
                if (c == null)
                {
                    c = Datos.AgregarCliente(s.IdEmpresa, nit, nombre, p["direccion"], p["telefono"], p["correo"]);
                    c.FechaRegistro = Datos.Fecha(p["fecha"]) ?? DateTime.Now;
                }
                else
                {
                    c.Nit = nit;
                    c.Nombre = nombre;
                    c.Direccion = p["direccion"];
                    c.Telefono = p["telefono"];
                    c.Correo = p["correo"];
                }
                return Datos.Json(new[] { new { resultado = "bien", idcliente = c.IdCliente } });
            }
        }

        /// <summary>Every customer with registration date, last purchase and open credit balance.</summary>
        static async Task<IResult> CargarClientes(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var filas = Datos.Clientes.Where(c => c.IdEmpresa == s.IdEmpresa).OrderBy(c => c.IdCliente).Select(c =>
                {
                    var ultima = Datos.Ventas.Where(v => v.IdCliente == c.IdCliente && v.Estado == 1)
                        .OrderByDescending(v => v.Fecha).FirstOrDefault();
                    return new Dictionary<string, object>
                    {
                        ["idcliente"] = c.IdCliente,
                        ["nombre"] = c.Nombre,
                        ["nit"] = c.Nit,
                        ["telefono"] = c.Telefono,
                        ["correo"] = c.Correo,
                        ["direccion"] = c.Direccion,
                        ["fechar"] = Datos.Dia(c.FechaRegistro),
                        ["fechau"] = ultima == null ? "" : Datos.Dia(ultima.Fecha),
                        ["saldo"] = Datos.R2(Datos.Creditos.Where(k => k.IdCliente == c.IdCliente && k.Estado == 1).Sum(k => k.Saldo))
                    };
                }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>A customer's credits (not voided) with their balance.</summary>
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
                var c = Datos.Clientes.FirstOrDefault(x => x.IdCliente == p.Int("idcliente") && x.IdEmpresa == s.IdEmpresa);
                if (c == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.Creditos.Where(k => k.IdCliente == c.IdCliente && k.Estado != 0).OrderBy(k => k.Fecha)
                    .Select(k => new Dictionary<string, object>
                    {
                        ["idcredito"] = k.IdCredito,
                        ["nombre"] = c.Nombre,
                        ["monto"] = Datos.R2(k.Monto),
                        ["saldo"] = Datos.R2(k.Saldo),
                        ["fecha"] = Datos.Texto(k.Fecha),
                        ["usuario"] = Datos.NombreUsuario(k.IdUsuario)
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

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
                var k = Datos.Creditos.FirstOrDefault(x => x.IdCredito == p.Int("idcredito")
                    && Datos.TiendaDe(x.IdTienda)?.IdEmpresa == s.IdEmpresa);
                if (k == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.Abonos.Where(a => a.IdCredito == k.IdCredito && a.Estado == 1).OrderBy(a => a.Fecha)
                    .Select(a => new Dictionary<string, object>
                    {
                        ["idabono"] = a.IdAbono,
                        ["fecha"] = Datos.Texto(a.Fecha),
                        ["monto"] = Datos.R2(a.Monto),
                        ["nombre"] = Datos.NombreUsuario(a.IdUsuario),
                        ["detalle"] = a.Detalle
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        // ------------------------------------------------------------ quotes

        /// <summary>Pending quotes of the session's store whose number, NIT or customer match cadena.</summary>
        static async Task<IResult> BuscarCotizacion(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var filas = Datos.Cotizaciones.Where(c => c.IdTienda == s.IdTienda && c.Estado == 1
                        && Datos.Coincide(c.IdCotizacion + " " + c.Nit + " " + c.Cliente + " " + c.Direccion, p["cadena"]))
                    .OrderByDescending(c => c.IdCotizacion)
                    .Select(c => new Dictionary<string, object>
                    {
                        ["idcotizacion"] = c.IdCotizacion,
                        ["nit"] = c.Nit,
                        ["cliente"] = c.Cliente,
                        ["direccion"] = c.Direccion,
                        ["fecha"] = Datos.Texto(c.Fecha),
                        ["usuario"] = Datos.NombreUsuario(c.IdUsuario)
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>The lines of a quote as product rows with the quoted pack, current stock and prices.</summary>
        static async Task<IResult> CargarDetalleCotizacion(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var c = Datos.Cotizaciones.FirstOrDefault(x => x.IdCotizacion == p.Int("idcotizacion")
                    && Datos.TiendaDe(x.IdTienda)?.IdEmpresa == s.IdEmpresa);
                if (c == null)
                {
                    return Datos.Vacio();
                }
                var filas = new List<Dictionary<string, object>>();
                foreach (var d in Datos.DetallesCotizacion.Where(x => x.IdCotizacion == c.IdCotizacion).OrderBy(x => x.IdDetalle))
                {
                    var inv = Datos.StockDe(d.IdProducto, s.IdTienda) ?? Datos.Stocks.FirstOrDefault(i => i.IdInventario == d.IdInventario);
                    if (inv == null)
                    {
                        continue;
                    }
                    var fila = Datos.FilaProducto(inv, p.Int("categoria"), p.Int("marca"), d.IdPresentacion);
                    fila["cantidad"] = d.Cantidad;
                    fila["descuento"] = Datos.R2(d.Descuento);
                    filas.Add(fila);
                }
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// Stores a quote: cliente {idcliente, nit, cliente (Base64 name), direccion}, matriz
        /// [{id (idinventario), cantidad, idprecio (pack), descuento (per pack)}], idusuario.
        /// Answers its new idcotizacion; "[]" when no line names a known item.
        /// </summary>
        static async Task<IResult> GuardarCotizacion(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var cli = p.Json("cliente");
                var c = new Cotizacion
                {
                    IdCotizacion = Datos.NuevoId(Datos.Cotizaciones, x => x.IdCotizacion),
                    IdTienda = s.IdTienda,
                    IdUsuario = Datos.UsuarioDe(p.Int("idusuario"))?.IdEmpresa == s.IdEmpresa ? p.Int("idusuario") : s.IdUsuario,
                    IdCliente = Datos.JInt(cli, "idcliente"),
                    Nit = Datos.Txt(cli, "nit"),
                    Cliente = Datos.DesdeBase64(Datos.Txt(cli, "cliente")),
                    Direccion = Datos.Txt(cli, "direccion"),
                    Fecha = DateTime.Now
                };
                var lineas = new List<DetalleCotizacion>();
                foreach (var o in Datos.Objetos(p.Json("matriz")))
                {
                    var inv = Datos.Stocks.FirstOrDefault(i => i.IdInventario == Datos.JInt(o, "id"));
                    var prod = inv == null ? null : Datos.Productos.FirstOrDefault(x => x.IdProducto == inv.IdProducto && x.IdEmpresa == s.IdEmpresa);
                    int cantidad = Datos.JInt(o, "cantidad");
                    if (prod == null || cantidad <= 0)
                    {
                        continue;
                    }
                    var pack = Datos.Presentaciones.FirstOrDefault(x => x.IdPresentacion == Datos.JInt(o, "idprecio") && x.IdProducto == prod.IdProducto)
                        ?? Datos.PresentacionesDe(prod.IdProducto).FirstOrDefault();
                    lineas.Add(new DetalleCotizacion
                    {
                        IdDetalle = Datos.NuevoId(Datos.DetallesCotizacion, x => x.IdDetalle) + lineas.Count,
                        IdCotizacion = c.IdCotizacion,
                        IdInventario = inv.IdInventario,
                        IdProducto = prod.IdProducto,
                        IdPresentacion = pack?.IdPresentacion ?? 0,
                        Cantidad = cantidad,
                        CantidadUnidad = pack?.Cantidad ?? 1,
                        Precio = pack?.Precio ?? 0,
                        Descuento = Datos.JDbl(o, "descuento"),
                        Compra = inv.Compra
                    });
                }
                if (lineas.Count == 0)
                {
                    return Datos.Vacio();
                }
                c.Total = Datos.R2(lineas.Sum(l => l.Cantidad * (l.Precio - l.Descuento)));
                Datos.Cotizaciones.Add(c);
                Datos.DetallesCotizacion.AddRange(lineas);
                return Datos.Json(new[] { new { idcotizacion = c.IdCotizacion, total = c.Total } });
            }
        }

        // ------------------------------------------------------------ the sale

        /// <summary>A sale line read from either form of the post.</summary>
        class Linea
        {
            public Stock Inv;
            public Producto Prod;
            public Presentacion Pack;
            public string Descripcion = "";
            public int Cantidad;
            public double Precio;
            public double Descuento;
            public int Unidades;
            public int Pedidas2;
        }

        /// <summary>The failure row the client shows as "Error de Certificacion: " + mensaje.</summary>
        static IResult FalloVenta(string mensaje) => Datos.Json(new[]
        {
            new Dictionary<string, object>
            {
                ["resultado"] = "false", ["certificacion"] = "", ["serie"] = "", ["numero"] = "", ["link"] = "",
                ["mensaje"] = mensaje, ["idabono"] = "0", ["idcredito"] = "0", ["comprobante"] = "0", ["tipodoc"] = "", ["idventa"] = "0"
            }
        });

        /// <summary>
        /// The sale. The Vender form sends datos {tienda, documento "1"/"3"/"4", metodo, fecha,
        /// nit (the phone box), documento2, fechaab, montoab...}, cliente, matriz (cantidad, precio,
        /// descuento, id, idprecio, idinventario, cantidadpro, cantidadser...), corpo, idcotizacion.
        /// The Pedidos form sends datos {idtienda, idusuario, tipo 1 invoice / 2 none, tipodoc,
        /// fechaabono, abono...}, matriz with the "b" keys (cantidaditems, preciounitariob,
        /// descuentob, idinventariob, canti1, canti2...), idpedido and iddes. Both take the units
        /// off the store's stock (bucket 2 first for the units the client drew on it), open a
        /// credit with its first payment for method 3, certify a factura, link a pending quote, and
        /// answer resultado "true". Unknown items, no lines, or more units than the stock (when the
        /// store does not sell without stock) answer resultado "false" and store nothing.
        /// </summary>
        static async Task<IResult> GenerarVenta(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var datos = p.Json("datos");
                var cli = p.Json("cliente");
                if (datos is not JsonObject || cli is not JsonObject)
                {
                    return FalloVenta("Datos de la venta incompletos");
                }
                var dobj = (JsonObject)datos;
                bool pedido = p.Tiene("idpedido") || (!dobj.ContainsKey("documento") && dobj.ContainsKey("tipo"));
                int idtienda = Datos.TiendaValida(s, Datos.JInt(datos, pedido ? "idtienda" : "tienda"));
                var cfg = Datos.ConfigDe(idtienda);

                var lineas = new List<Linea>();
                foreach (var o in Datos.Objetos(p.Json("matriz")))
                {
                    string K(string vender, string pedidos) => pedido ? pedidos : vender;
                    int idinv = Datos.JInt(o, K("idinventario", "idinventariob"));
                    int idprod = Datos.JInt(o, K("id", "idproductob"));
                    var inv = Datos.Stocks.FirstOrDefault(i => i.IdInventario == idinv && i.IdTienda == idtienda);
                    var prod = Datos.Productos.FirstOrDefault(x => x.IdProducto == (inv?.IdProducto ?? idprod) && x.IdEmpresa == s.IdEmpresa);
                    string texto = Datos.Txt(o, K("producto", "productob"));
                    if (prod == null)
                    {
                        return FalloVenta("Producto no encontrado: " + texto);
                    }
                    inv ??= Datos.StockDe(prod.IdProducto, idtienda);
                    if (inv == null)
                    {
                        return FalloVenta("El producto no esta en el inventario de la tienda: " + prod.Nombre);
                    }
                    var pack = Datos.Presentaciones.FirstOrDefault(x => x.IdProducto == prod.IdProducto
                        && x.IdPresentacion == Datos.JInt(o, K("idprecio", "idpresentacionb")));
                    int cantidad = Datos.JInt(o, K("cantidad", "cantidaditems"));
                    if (pack == null || cantidad <= 0)
                    {
                        return FalloVenta("Presentacion o cantidad no valida: " + prod.Nombre);
                    }
                    int u1 = Datos.JInt(o, K("cantidadpro", "canti1"));
                    int u2 = Datos.JInt(o, K("cantidadser", "canti2"));
                    lineas.Add(new Linea
                    {
                        Inv = inv,
                        Prod = prod,
                        Pack = pack,
                        Descripcion = texto != "" ? texto : prod.Nombre + " " + pack.Nombre,
                        Cantidad = cantidad,
                        Precio = Datos.JDbl(o, K("precio", "preciounitariob")),
                        Descuento = Datos.JDbl(o, K("descuento", "descuentob")),
                        Unidades = u1 + u2 > 0 ? u1 + u2 : cantidad * pack.Cantidad,
                        Pedidas2 = Math.Max(0, u2)
                    });
                }
                if (lineas.Count == 0)
                {
                    return FalloVenta("La venta no tiene productos");
                }
                if (cfg.sinstock != 1)
                {
                    foreach (var g in lineas.GroupBy(l => l.Inv))
                    {
                        int pedidas = g.Sum(l => l.Unidades);
                        if (pedidas > g.Key.Total)
                        {
                            return FalloVenta("Stock insuficiente de " + g.First().Prod.Nombre + ": hay " + g.Key.Total + ", se piden " + pedidas);
                        }
                    }
                }

                // Document type and customer.
                int metodo = Datos.JInt(datos, "metodo");
                int tipoDocumento = pedido ? (Datos.JInt(datos, "tipo") == 1 ? 1 : 3) : Datos.JInt(datos, "documento");
                if (tipoDocumento != 1 && tipoDocumento != 3 && tipoDocumento != 4)
                {
                    return FalloVenta("Tipo de documento no valido");
                }
                string tipoDte = "";
                if (tipoDocumento == 1)
                {
                    string tipodoc = Datos.Txt(datos, "tipodoc");
                    tipoDte = !pedido && metodo == 3 && Datos.Txt(datos, "documento2") == "FCAM" ? "FCAM"
                        : tipodoc == "FACT" || tipodoc == "FPEQ" ? tipodoc
                        : cfg.afiliacion == "GEN" ? "FACT" : "FPEQ";
                }
                string nit = Datos.Txt(cli, "nit").Trim();
                string nombre = Datos.DesdeBase64(Datos.Txt(cli, "cliente"));
                if (nombre == "" && Datos.EsCF(nit))
                {
                    nombre = "Consumidor Final";
                }
                double total = Datos.R2(lineas.Sum(l => l.Cantidad * l.Precio - l.Descuento));
                Certificado cert = null;
                if (tipoDte != "")
                {
                    cert = Datos.Certificar(tipoDte, nit, total);
                    if (!cert.Ok)
                    {
                        return FalloVenta(cert.Mensaje);
                    }
                }
                var cliente = Datos.ClienteDocumento(s, Datos.JInt(cli, "idcliente"), nit, nombre, Datos.Txt(cli, "direccion"),
                    pedido ? "" : Datos.Txt(datos, "nit"), Datos.Txt(cli, "correo"));
                int idvendedor = Datos.JInt(datos, "idusuario");
                var v = new Venta
                {
                    IdVenta = Datos.NuevoId(Datos.Ventas, x => x.IdVenta),
                    IdTienda = idtienda,
                    IdUsuario = Datos.UsuarioDe(idvendedor)?.IdEmpresa == s.IdEmpresa ? idvendedor : s.IdUsuario,
                    IdCliente = cliente.IdCliente,
                    Nit = Datos.EsCF(nit) ? "CF" : nit,
                    Nombre = nombre,
                    Direccion = Datos.Txt(cli, "direccion"),
                    Telefono = pedido ? "" : Datos.Txt(datos, "nit"),
                    Correo = Datos.Txt(cli, "correo"),
                    Fecha = Datos.Fecha(Datos.Txt(datos, "fecha")) ?? DateTime.Now,
                    TipoDocumento = tipoDocumento,
                    TipoDte = tipoDte,
                    MetodoPago = metodo,
                    Total = total,
                    Descuento = Datos.R2(lineas.Sum(l => l.Descuento)),
                    Observacion = Datos.Txt(datos, "observacion"),
                    IdPedido = pedido ? p.Int("idpedido") : 0,
                    IdDespachador = pedido ? p.Int("iddes") : 0
                };
                if (cert != null)
                {
                    v.Certificacion = cert.Autorizacion;
                    v.Serie = cert.Serie;
                    v.Numero = cert.Numero;
                    v.FechaCertificacion = cert.Fecha;
                    v.Link = Datos.Enlace(req, "vender/documento/" + v.IdVenta + ".pdf");
                }

                // Lines and stock.
                int idDetalle = Datos.NuevoId(Datos.DetallesVenta, x => x.IdDetalle);
                foreach (var l in lineas)
                {
                    int antes = l.Inv.Total;
                    int de2 = Math.Min(l.Pedidas2, Math.Max(0, l.Inv.Cantidad2));
                    de2 = Math.Min(de2, l.Unidades);
                    int de1 = l.Unidades - de2;
                    Datos.MoverStock(l.Prod.IdProducto, idtienda, -de1, "venta", v.IdVenta, -de2, s.IdUsuario, "Venta No. " + v.IdVenta);
                    double subtotal = Datos.R2(l.Cantidad * l.Precio - l.Descuento);
                    Datos.DetallesVenta.Add(new DetalleVenta
                    {
                        IdDetalle = idDetalle++,
                        IdVenta = v.IdVenta,
                        IdProducto = l.Prod.IdProducto,
                        IdInventario = l.Inv.IdInventario,
                        IdPresentacion = l.Pack.IdPresentacion,
                        Descripcion = l.Descripcion,
                        Cantidad = l.Cantidad,
                        CantidadUnidad = l.Pack.Cantidad,
                        Precio = l.Precio,
                        PrecioLista = l.Pack.Precio,
                        Descuento = l.Descuento,
                        Compra = l.Inv.Compra,
                        Ganancia = Datos.R2(subtotal - l.Inv.Compra * l.Unidades),
                        Iva = Datos.R2(subtotal - subtotal / 1.12),
                        Cantidad1 = de1,
                        Cantidad2 = de2,
                        SinStock = l.Unidades > antes ? 1 : 0
                    });
                    v.MontoPro += de1 * l.Precio / Math.Max(1, l.Pack.Cantidad);
                    v.MontoSer += de2 * l.Precio / Math.Max(1, l.Pack.Cantidad);
                }
                v.MontoPro = Datos.R2(v.MontoPro);
                v.MontoSer = Datos.R2(v.MontoSer);
                v.Ganancia = Datos.R2(Datos.DetallesVenta.Where(d => d.IdVenta == v.IdVenta).Sum(d => d.Ganancia));
                Datos.Ventas.Add(v);

                // Credit and its first payment.
                int idcredito = 0, idabono = 0;
                if (metodo == 3)
                {
                    double abono = Math.Min(total, Math.Max(0, Datos.Num(Datos.Txt(datos, pedido ? "abono" : "montoab"))));
                    var k = new Credito
                    {
                        IdCredito = Datos.NuevoId(Datos.Creditos, x => x.IdCredito),
                        IdVenta = v.IdVenta,
                        IdCliente = v.IdCliente,
                        IdTienda = idtienda,
                        IdUsuario = v.IdUsuario,
                        Fecha = v.Fecha,
                        FechaLimite = Datos.Fecha(Datos.Txt(datos, pedido ? "fechaabono" : "fechaab")) ?? v.Fecha.Date,
                        Monto = total,
                        Saldo = Datos.R2(total - abono)
                    };
                    k.Estado = k.Saldo <= 0 ? 2 : 1;
                    Datos.Creditos.Add(k);
                    idcredito = k.IdCredito;
                    if (abono > 0)
                    {
                        var a = new Abono
                        {
                            IdAbono = Datos.NuevoId(Datos.Abonos, x => x.IdAbono),
                            IdCredito = k.IdCredito,
                            IdUsuario = s.IdUsuario,
                            IdTienda = idtienda,
                            Fecha = DateTime.Now,
                            Monto = abono,
                            Detalle = "Primer Abono al Credito"
                        };
                        Datos.Abonos.Add(a);
                        idabono = a.IdAbono;
                    }
                }

                // A pending quote becomes sold.
                var coti = Datos.Cotizaciones.FirstOrDefault(c => c.IdCotizacion == p.Int("idcotizacion") && c.Estado == 1
                    && Datos.TiendaDe(c.IdTienda)?.IdEmpresa == s.IdEmpresa);
                if (coti != null)
                {
                    coti.Estado = 2;
                    coti.IdVenta = v.IdVenta;
                    v.IdCotizacion = coti.IdCotizacion;
                }

                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["resultado"] = "true",
                        ["certificacion"] = v.Certificacion,
                        ["serie"] = v.Serie,
                        ["numero"] = v.Numero,
                        ["link"] = v.Link,
                        ["mensaje"] = "Venta No. " + v.IdVenta + " registrada",
                        ["idabono"] = idabono.ToString(),
                        ["idcredito"] = idcredito.ToString(),
                        ["comprobante"] = v.Certificacion == "" ? "1" : "0",
                        ["tipodoc"] = v.TipoDte,
                        ["idventa"] = v.IdVenta.ToString()
                    }
                });
            }
        }

        /// <summary>The certified sale as a PDF (the link answered by generarventa).</summary>
        static IResult Documento(string id)
        {
            lock (Datos.Bloqueo)
            {
                var v = Datos.Ventas.FirstOrDefault(x => x.IdVenta == Datos.Ent(id));
                if (v == null)
                {
                    return Results.NotFound();
                }
                var t = Datos.TiendaDe(v.IdTienda);
                var lineas = new List<string>
                {
                    t?.Emisor ?? "", t?.Establecimiento ?? "", "NIT: " + (t?.Nit ?? ""), t?.Direccion ?? "", "",
                    (v.TipoDte == "" ? "COMPROBANTE" : "DOCUMENTO TRIBUTARIO ELECTRONICO " + v.TipoDte) + "   Venta No. " + v.IdVenta,
                    "Autorizacion: " + v.Certificacion, "Serie: " + v.Serie + "   Numero: " + v.Numero,
                    "Fecha: " + Datos.Texto(v.Fecha), "NIT receptor: " + v.Nit, "Nombre: " + v.Nombre, "Direccion: " + v.Direccion, ""
                };
                foreach (var d in Datos.DetallesVenta.Where(x => x.IdVenta == v.IdVenta && x.Estado == 1))
                {
                    lineas.Add(d.Cantidad + " x " + d.Descripcion + "   " + Datos.Dinero(d.Precio) + "   desc. " + Datos.Dinero(d.Descuento) + "   " + Datos.Dinero(d.Subtotal));
                }
                lineas.Add("");
                lineas.Add("TOTAL: " + Datos.Dinero(v.Total) + (v.Estado == 0 ? "   (ANULADA)" : ""));
                return Results.File(Datos.Pdf(lineas), "application/pdf", "venta" + v.IdVenta + ".pdf");
            }
        }
    }
}
