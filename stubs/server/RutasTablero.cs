// Stand-in server for SYNORIO's web API: the dashboard (tablero/cargartablero.php), the day's
// figures of every store of the company as the nine concatenated JSON arrays the client splits.
namespace SYNORIO.Servidor
{
    public static class RutasTablero
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            Datos.SembrarExtra();
            api.MapGet("tablero/cargartablero.php", CargarTablero);
        }

        /// <summary>
        /// For the day fecha (unpadded): 1 the amount of the active sales, 2 customers registered
        /// that day, 3 returning customers (buyers that day who had bought before), 4 the number of
        /// active sales, 5 returns (sales voided and credit notes of that day), 6 the day's sales
        /// (voided ones too), 7 the day's amount per store (the stores' pie chart), 8 the amount of
        /// each day from fechaant to fecha, 9 the day's products by units sold (top 10). The body is
        /// the nine arrays one after another, each of 1..5 with exactly one element, no "[" inside a
        /// value.
        /// </summary>
        static async Task<IResult> CargarTablero(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                DateTime dia = (Datos.Fecha(p["fecha"]) ?? DateTime.Today).Date;
                DateTime desde = (Datos.Fecha(p["fechaant"]) ?? dia.AddDays(-7)).Date;
                if (desde > dia || (dia - desde).TotalDays > 62)
                {
                    desde = dia.AddDays(-7);
                }
                var tiendas = Datos.TiendasEmpresa(s);
                var delDia = Datos.Ventas.Where(v => tiendas.Contains(v.IdTienda) && v.Fecha >= dia && v.Fecha < dia.AddDays(1))
                    .OrderBy(v => v.Fecha).ThenBy(v => v.IdVenta).ToList();
                var activas = delDia.Where(v => v.Estado == 1).ToList();

                var compradores = activas.Where(v => v.IdCliente != 1 && v.IdCliente != 0).Select(v => v.IdCliente).Distinct();
                int frecuentes = compradores.Count(c => Datos.Ventas.Any(v => v.IdCliente == c && v.Estado == 1 && tiendas.Contains(v.IdTienda) && v.Fecha < dia));
                int nuevos = Datos.Clientes.Count(c => c.IdEmpresa == s.IdEmpresa && c.IdCliente != 1 && c.FechaRegistro.Date == dia);
                int devoluciones = delDia.Count(v => v.Estado == 0)
                    + Datos.Notas.Count(n => n.TipoNota == 1 && n.Estado == 1 && tiendas.Contains(n.IdTienda) && n.Fecha.Date == dia);

                var secciones = new List<object>
                {
                    new[] { new Dictionary<string, object> { ["monto"] = Datos.R2(activas.Sum(v => v.Total)) } },
                    new[] { new Dictionary<string, object> { ["clientes"] = nuevos } },
                    new[] { new Dictionary<string, object> { ["clientes"] = frecuentes } },
                    new[] { new Dictionary<string, object> { ["facturas"] = activas.Count } },
                    new[] { new Dictionary<string, object> { ["devoluciones"] = devoluciones } },
                    delDia.Select(v => new Dictionary<string, object>
                    {
                        ["idfactura"] = v.IdVenta,
                        ["hora"] = Datos.Hora(v.Fecha),
                        ["nombre"] = Datos.SinCorchete(v.Nombre),
                        ["monto"] = Datos.R2(v.Total),
                        ["autorizacion"] = v.Certificacion,
                        ["tienda"] = Datos.SinCorchete(Datos.NombreTienda(v.IdTienda)),
                        ["estado"] = v.Estado.ToString()
                    }).ToList(),
                    activas.GroupBy(v => v.IdTienda).OrderBy(g => g.Key).Select(g => new Dictionary<string, object>
                    {
                        ["montos"] = Datos.R2(g.Sum(v => v.Total)),
                        ["tienda"] = Datos.SinCorchete(Datos.NombreTienda(g.Key))
                    }).ToList(),
                    Enumerable.Range(0, (int)(dia - desde).TotalDays + 1).Select(i => desde.AddDays(i)).Select(d => new Dictionary<string, object>
                    {
                        ["montos"] = Datos.R2(Datos.Ventas.Where(v => v.Estado == 1 && tiendas.Contains(v.IdTienda) && v.Fecha >= d && v.Fecha < d.AddDays(1)).Sum(v => v.Total)),
                        ["fecha"] = Datos.Dia(d)
                    }).ToList(),
                    Datos.DetallesVenta.Where(d => d.Estado == 1 && activas.Any(v => v.IdVenta == d.IdVenta))
                        .GroupBy(d => d.IdProducto)
                        .Select(g => (prod: Datos.Productos.FirstOrDefault(x => x.IdProducto == g.Key) ?? new Producto { Nombre = g.First().Descripcion },
                            unidades: g.Sum(d => d.Cantidad * Math.Max(1, d.CantidadUnidad))))
                        .OrderByDescending(x => x.unidades).ThenBy(x => x.prod.Nombre).Take(10)
                        .Select(x => new Dictionary<string, object>
                        {
                            ["categoria"] = Datos.SinCorchete(Datos.CategoriaSi(x.prod, p.Int("categoria"))),
                            ["producto"] = Datos.SinCorchete(x.prod.Nombre),
                            ["marca"] = Datos.SinCorchete(Datos.MarcaSi(x.prod, p.Int("marca"))),
                            ["montos"] = x.unidades
                        }).ToList()
                };
                string cuerpo = string.Concat(secciones.Select(Datos.Serializar));
                return Results.Content(cuerpo, "application/json; charset=utf-8");
            }
        }
    }
}
