// Stand-in server for SYNORIO's web API: the cash close (cierre/: the store's or a cashier's sales
// and credit payments not yet in a close, closing them, cash vouchers) and the closes report
// (informes/cargarcierres.php and informes/cargarfacturascierre.php).
using System.Text.Json.Nodes;

namespace SYNORIO.Servidor
{
    public static class RutasCierre
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            Datos.SembrarExtra();
            api.MapPost("cierre/cargar_monto.php", CargarMonto);
            api.MapPost("cierre/cargarcierre.php", CargarCierre);
            api.MapPost("cierre/cerrarcaja.php", CerrarCaja);
            api.MapPost("cierre/agregarvale.php", AgregarVale);
            api.MapPost("informes/cargarcierres.php", CargarCierres);
            api.MapPost("informes/cargarfacturascierre.php", CargarFacturasCierre);
        }

        /// <summary>The store's sales not yet in a close, of one cashier (idusuario) or of all (0).</summary>
        static List<Venta> VentasAbiertas(int idtienda, int idcajero) =>
            Datos.Ventas.Where(v => v.IdTienda == idtienda && v.IdCierre == 0 && (idcajero == 0 || v.IdUsuario == idcajero))
                .OrderBy(v => v.Fecha).ThenBy(v => v.IdVenta).ToList();

        /// <summary>The credit payments received in the store not yet in a close, of one cashier or of all (0).</summary>
        static List<Abono> AbonosAbiertos(int idtienda, int idcajero) =>
            Datos.Abonos.Where(a => a.IdTienda == idtienda && a.IdCierre == 0 && a.Estado == 1 && (idcajero == 0 || a.IdUsuario == idcajero)).ToList();

        /// <summary>The cash vouchers of the store not yet in a close.</summary>
        static List<Vale> ValesAbiertos(int idtienda) => Datos.Vales.Where(v => v.IdTienda == idtienda && v.IdCierre == 0).ToList();

        /// <summary>A sale as the rows of a close (idfactura, fecha, hora, nombre, monto, descuento).</summary>
        public static Dictionary<string, object> FilaVenta(Venta v) => new Dictionary<string, object>
        {
            ["idfactura"] = v.IdVenta,
            ["fecha"] = Datos.Dia(v.Fecha),
            ["hora"] = Datos.Hora(v.Fecha),
            ["nombre"] = v.Nombre,
            ["monto"] = Datos.R2(v.Total),
            ["descuento"] = Datos.R2(v.Descuento),
            ["estado"] = v.Estado.ToString()
        };

        /// <summary>
        /// One summary row of what the next close covers: ventas = active sales not on credit
        /// (the cash they brought; credit sales bring their payments), abonos = credit payments,
        /// monto1/monto2 = the part of ventas drawn on stock 1 / stock 2, facturas = certified
        /// invoices, cambiarias = bills of exchange (FCAM). "[]" when nothing is pending.
        /// </summary>
        static async Task<IResult> CargarMonto(HttpRequest req)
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
                int idcajero = p.Int("idusuario");
                var ventas = VentasAbiertas(idtienda, idcajero).Where(v => v.Estado == 1).ToList();
                var abonos = AbonosAbiertos(idtienda, idcajero);
                if (ventas.Count == 0 && abonos.Count == 0)
                {
                    return Datos.Vacio();
                }
                var contado = ventas.Where(v => v.MetodoPago != 3).ToList();
                double total = contado.Sum(v => v.Total);
                double monto2 = contado.Sum(v => Math.Min(v.Total, v.MontoSer));
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["ventas"] = Datos.R2(total),
                        ["abonos"] = Datos.R2(abonos.Sum(a => a.Monto)),
                        ["monto1"] = Datos.R2(total - monto2),
                        ["monto2"] = Datos.R2(monto2),
                        ["facturas"] = Datos.R2(ventas.Where(v => v.Certificacion != "" && v.TipoDte != "FCAM").Sum(v => v.Total)),
                        ["cambiarias"] = Datos.R2(ventas.Where(v => v.Certificacion != "" && v.TipoDte == "FCAM").Sum(v => v.Total)),
                        ["credito"] = Datos.R2(ventas.Where(v => v.MetodoPago == 3).Sum(v => v.Total)),
                        ["vales"] = Datos.R2(ValesAbiertos(idtienda).Sum(v => v.Monto)),
                        ["cantidad"] = ventas.Count
                    }
                });
            }
        }

        /// <summary>The active sales the next close of the store (or cashier) covers.</summary>
        static async Task<IResult> CargarCierre(HttpRequest req)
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
                var filas = VentasAbiertas(idtienda, p.Int("idusuario")).Where(v => v.Estado == 1).Select(FilaVenta).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>
        /// Records the close (date, who closes, cashier, expected sales, cash counted, vouchers,
        /// difference) and puts into it the store's (or cashier's) active sales and credit payments
        /// not yet closed, and the store's open vouchers. Vouchers named in datos ({"1":["idvale"],...}) are
        /// the ones counted when given.
        /// </summary>
        static async Task<IResult> CerrarCaja(HttpRequest req)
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
                int idcajero = p.Int("idcajero");
                if (idcajero != 0 && Datos.UsuarioDe(idcajero)?.IdEmpresa != s.IdEmpresa)
                {
                    idcajero = 0;
                }
                var c = new Cierre
                {
                    IdCierre = Datos.NuevoId(Datos.Cierres, x => x.IdCierre),
                    IdTienda = idtienda,
                    IdUsuario = Datos.UsuarioDe(p.Int("idusuario"))?.IdEmpresa == s.IdEmpresa ? p.Int("idusuario") : s.IdUsuario,
                    IdCajero = idcajero,
                    Fecha = Datos.Fecha(p["fecha"]) ?? DateTime.Now,
                    Ventas = Datos.R2(p.Dbl("ventas")),
                    Efectivo = Datos.R2(p.Dbl("efectivo")),
                    Vales = Datos.R2(p.Dbl("vales")),
                    Diferencia = Datos.R2(p.Dbl("diferencia"))
                };
                Datos.Cierres.Add(c);
                int ventas = 0;
                foreach (var v in VentasAbiertas(idtienda, idcajero).Where(v => v.Estado == 1))
                {
                    v.IdCierre = c.IdCierre;
                    ventas++;
                }
                foreach (var a in AbonosAbiertos(idtienda, idcajero))
                {
                    a.IdCierre = c.IdCierre;
                }
                var nombrados = new List<int>();
                if (p.Json("datos") is JsonObject datos)
                {
                    foreach (var kv in datos)
                    {
                        if (kv.Value is JsonArray a && a.Count > 0)
                        {
                            nombrados.Add(Datos.Ent(a[0] is JsonValue val && val.TryGetValue<string>(out var t) ? t : a[0]?.ToJsonString()));
                        }
                    }
                }
                foreach (var vale in ValesAbiertos(idtienda).Where(v => nombrados.Count == 0 || nombrados.Contains(v.IdVale)))
                {
                    vale.IdCierre = c.IdCierre;
                }
                return Datos.Json(new[]
                {
                    new Dictionary<string, object> { ["resultado"] = "bien", ["idcierre"] = c.IdCierre, ["ventas"] = ventas }
                });
            }
        }

        /// <summary>Records a cash voucher paid out of the session's store; answers its id.</summary>
        static async Task<IResult> AgregarVale(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                double monto = Datos.R2(p.Dbl("monto"));
                if (monto <= 0)
                {
                    return Results.BadRequest();
                }
                var v = new Vale
                {
                    IdVale = Datos.NuevoId(Datos.Vales, x => x.IdVale),
                    IdTienda = s.IdTienda,
                    IdUsuario = s.IdUsuario,
                    Detalle = p["detalle"],
                    Monto = monto,
                    Proveedor = p["proveedor"],
                    Fecha = Datos.Fecha(p["fecha"]) ?? DateTime.Now
                };
                Datos.Vales.Add(v);
                return Datos.Json(new[] { new Dictionary<string, object> { ["idvale"] = v.IdVale, ["monto"] = v.Monto } });
            }
        }

        /// <summary>The closes of a store in the period (tipo/fecha/fecha2).</summary>
        static async Task<IResult> CargarCierres(HttpRequest req)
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
                var filas = Datos.Cierres.Where(c => c.IdTienda == idtienda && c.Fecha >= desde && c.Fecha < hasta)
                    .OrderBy(c => c.Fecha).ThenBy(c => c.IdCierre)
                    .Select(c => new Dictionary<string, object>
                    {
                        ["idcierre"] = c.IdCierre,
                        ["fecha"] = Datos.Texto(c.Fecha),
                        ["nombre"] = Datos.NombreUsuario(c.IdUsuario),
                        ["cajero"] = c.IdCajero == 0 ? "Todos" : Datos.NombreUsuario(c.IdCajero),
                        ["ventas"] = c.Ventas,
                        ["efectivo"] = c.Efectivo,
                        ["vales"] = c.Vales,
                        ["diferencia"] = c.Diferencia
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        /// <summary>The sales a close holds.</summary>
        static async Task<IResult> CargarFacturasCierre(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var c = Datos.Cierres.FirstOrDefault(x => x.IdCierre == p.Int("idcierre") && Datos.TiendaDeEmpresa(s, x.IdTienda));
                if (c == null)
                {
                    return Datos.Vacio();
                }
                var filas = Datos.Ventas.Where(v => v.IdCierre == c.IdCierre).OrderBy(v => v.Fecha).ThenBy(v => v.IdVenta)
                    .Select(FilaVenta).ToList();
                return Datos.Filas(filas);
            }
        }
    }
}
