// Stand-in server for SYNORIO's web API: free-text invoices (libre/), credit and debit notes
// against a certified sale (notas/), and the PDF documents of both that the server serves.
namespace SYNORIO.Servidor
{
    public static class RutasLibre
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            api.MapPost("libre/generarfacturalibre.php", GenerarFacturaLibre);
            api.MapGet("libre/documento/{id}.pdf", DocumentoLibre);
            api.MapGet("notas/buscador.php", Buscador);
            api.MapGet("notas/consultarnit.php", ConsultarNit);
            api.MapPost("notas/guardarnota.php", GuardarNota);
            api.MapGet("notas/documento/{id}.pdf", DocumentoNota);
        }

        static IResult FalloLibre(string mensaje) => Datos.Json(new[]
        {
            new Dictionary<string, object>
            {
                ["resultado"] = "false", ["certificacion"] = "", ["serie"] = "", ["numero"] = "", ["link"] = "",
                ["mensaje"] = mensaje, ["idfacturalibre"] = "0"
            }
        });

        /// <summary>
        /// Stores a free invoice: datos {idtienda, idusuario, telefono, tipo 1 factura / 0
        /// comprobante, metodopago, fecha, ...}, cliente {idcliente, nit, nombre (Base64),
        /// direccion, email}, matriz [{tipo, a (cantidad), f (descripcion), d (precio), descuento
        /// (line total), ...}]. No stock moves. tipo 1 is certified (FACT, or FPEQ for a small
        /// taxpayer). The total is the sum of cantidad x precio - descuento of the lines.
        /// </summary>
        static async Task<IResult> GenerarFacturaLibre(HttpRequest req)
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
                if (datos == null || cli == null)
                {
                    return FalloLibre("Datos de la factura incompletos");
                }
                int idtienda = Datos.TiendaValida(s, Datos.JInt(datos, "idtienda"));
                var lineas = new List<DetalleFacturaLibre>();
                foreach (var o in Datos.Objetos(p.Json("matriz")))
                {
                    double cantidad = Datos.JDbl(o, "a");
                    string descripcion = Datos.Txt(o, "f").Trim();
                    if (cantidad <= 0 || descripcion == "")
                    {
                        return FalloLibre("Cada linea necesita cantidad y descripcion");
                    }
                    double precio = Datos.JDbl(o, "d");
                    double descuento = Datos.JDbl(o, "descuento");
                    double subtotal = Datos.R2(cantidad * precio - descuento);
                    lineas.Add(new DetalleFacturaLibre
                    {
                        Tipo = Datos.Txt(o, "tipo") == "S" ? "S" : "B",
                        Cantidad = cantidad,
                        Descripcion = descripcion,
                        Precio = precio,
                        Descuento = descuento,
                        Subtotal = subtotal,
                        Iva = Datos.R2(subtotal - subtotal / 1.12)
                    });
                }
                if (lineas.Count == 0)
                {
                    return FalloLibre("La factura no tiene lineas");
                }
                string nit = Datos.Txt(cli, "nit").Trim();
                string nombre = Datos.DesdeBase64(Datos.Txt(cli, "nombre"));
                if (nombre == "" && Datos.EsCF(nit))
                {
                    nombre = "Consumidor Final";
                }
                int tipo = Datos.JInt(datos, "tipo") == 1 ? 1 : 0;
                double total = Datos.R2(lineas.Sum(l => l.Subtotal));
                Certificado cert = null;
                if (tipo == 1)
                {
                    cert = Datos.Certificar(Datos.ConfigDe(idtienda).afiliacion == "GEN" ? "FACT" : "FPEQ", nit, total);
                    if (!cert.Ok)
                    {
                        return FalloLibre(cert.Mensaje);
                    }
                }
                var cliente = Datos.ClienteDocumento(s, Datos.JInt(cli, "idcliente"), nit, nombre, Datos.Txt(cli, "direccion"),
                    Datos.Txt(datos, "telefono"), Datos.Txt(cli, "email"));
                int idusuario = Datos.JInt(datos, "idusuario");
                var f = new FacturaLibre
                {
                    IdFacturaLibre = Datos.NuevoId(Datos.FacturasLibres, x => x.IdFacturaLibre),
                    IdTienda = idtienda,
                    IdUsuario = Datos.UsuarioDe(idusuario)?.IdEmpresa == s.IdEmpresa ? idusuario : s.IdUsuario,
                    IdCliente = cliente.IdCliente,
                    Nit = Datos.EsCF(nit) ? "CF" : nit,
                    Nombre = nombre,
                    Direccion = Datos.Txt(cli, "direccion"),
                    Correo = Datos.Txt(cli, "email"),
                    Telefono = Datos.Txt(datos, "telefono"),
                    Fecha = Datos.Fecha(Datos.Txt(datos, "fecha")) ?? DateTime.Now,
                    Tipo = tipo,
                    MetodoPago = Datos.JInt(datos, "metodopago"),
                    Total = total,
                    Descuento = Datos.R2(lineas.Sum(l => l.Descuento))
                };
                if (cert != null)
                {
                    f.Certificacion = cert.Autorizacion;
                    f.Serie = cert.Serie;
                    f.Numero = cert.Numero;
                    f.FechaCertificacion = cert.Fecha;
                    f.Link = Datos.Enlace(req, "libre/documento/" + f.IdFacturaLibre + ".pdf");
                }
                int idDetalle = Datos.NuevoId(Datos.DetallesFacturaLibre, x => x.IdDetalle);
                foreach (var l in lineas)
                {
                    l.IdDetalle = idDetalle++;
                    l.IdFacturaLibre = f.IdFacturaLibre;
                }
                Datos.FacturasLibres.Add(f);
                Datos.DetallesFacturaLibre.AddRange(lineas);
                return Datos.Json(new[]
                {
                    new Dictionary<string, object>
                    {
                        ["resultado"] = "true",
                        ["certificacion"] = f.Certificacion,
                        ["serie"] = f.Serie,
                        ["numero"] = f.Numero,
                        ["link"] = f.Link,
                        ["mensaje"] = "Factura libre No. " + f.IdFacturaLibre + " registrada",
                        ["idfacturalibre"] = f.IdFacturaLibre.ToString()
                    }
                });
            }
        }

        /// <summary>
        /// Active certified sales of the company whose NIT, name, series, number or authorisation
        /// hold every word of cadena, newest first.
        /// </summary>
        static async Task<IResult> Buscador(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var filas = Datos.Ventas.Where(v => v.Estado == 1 && v.Certificacion != ""
                        && Datos.TiendaDe(v.IdTienda)?.IdEmpresa == s.IdEmpresa
                        && Datos.Coincide(v.Nit + " " + v.Nombre + " " + v.Serie + " " + v.Numero + " " + v.Certificacion + " " + v.IdVenta, p["cadena"]))
                    .OrderByDescending(v => v.Fecha)
                    .Select(v => new Dictionary<string, object>
                    {
                        ["IdCliente"] = v.IdCliente,
                        ["Nit"] = v.Nit,
                        ["Nombre"] = v.Nombre,
                        ["Direccion"] = v.Direccion,
                        ["Autorizacion"] = v.Certificacion,
                        ["Serie"] = v.Serie,
                        ["Numero"] = v.Numero,
                        ["Fecha"] = Datos.Texto(v.Fecha),
                        ["monto"] = Datos.R2(v.Total),
                        ["IdFactura"] = v.IdVenta
                    }).ToList();
                return Datos.Filas(filas);
            }
        }

        static async Task<IResult> ConsultarNit(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                return s == null ? Datos.SinSesion() : Datos.Filas(RutasVentas.FilasNit(s, p["nit"]));
            }
        }

        /// <summary>The one JSON object (not an array) guardarnota answers; Link "" on failure.</summary>
        static IResult RespuestaNota(string resultado, Nota n, string mensaje) => Datos.Json(new Dictionary<string, object>
        {
            ["resultado"] = resultado,
            ["Guid"] = n?.Certificacion ?? "",
            ["Serie"] = n?.Serie ?? "",
            ["Numero"] = n?.Numero ?? "",
            ["Link"] = n?.Link ?? "",
            ["mensaje"] = mensaje
        });

        /// <summary>
        /// Stores and certifies a credit (tiponota 1, NCRE) or debit (2, NDEB) note against the
        /// certified sale idfactura (or free invoice idfacturalibre): matriz, factura and cliente
        /// are Base64 JSON arrays. A credit note may not exceed what is left of the sale after
        /// earlier credit notes. Answers one object whose Link names the note's PDF.
        /// </summary>
        static async Task<IResult> GuardarNota(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                int tiponota = p.Int("tiponota");
                if (tiponota != 1 && tiponota != 2)
                {
                    return RespuestaNota("false", null, "Selecciona el tipo de nota");
                }
                var venta = Datos.Ventas.FirstOrDefault(v => v.IdVenta == p.Int("idfactura") && v.Certificacion != "" && v.Estado == 1
                    && Datos.TiendaDe(v.IdTienda)?.IdEmpresa == s.IdEmpresa);
                var libre = venta != null ? null : Datos.FacturasLibres.FirstOrDefault(v => v.IdFacturaLibre == p.Int("idfacturalibre")
                    && v.Certificacion != "" && v.Estado == 1 && Datos.TiendaDe(v.IdTienda)?.IdEmpresa == s.IdEmpresa);
                if (venta == null && libre == null)
                {
                    return RespuestaNota("false", null, "Factura no encontrada o no certificada");
                }
                var lineas = new List<DetalleNota>();
                foreach (var o in Datos.Objetos(p.Base64Json("matriz")))
                {
                    double cantidad = Datos.JDbl(o, "cantidad");
                    string descripcion = Datos.Txt(o, "descripcion").Trim();
                    if (cantidad <= 0 || descripcion == "")
                    {
                        return RespuestaNota("false", null, "Cada linea necesita cantidad y descripcion");
                    }
                    lineas.Add(new DetalleNota
                    {
                        Tipo = Datos.Txt(o, "tipo") == "S" ? "S" : "B",
                        Cantidad = cantidad,
                        Descripcion = descripcion,
                        Precio = Datos.JDbl(o, "precio"),
                        Descuento = Datos.JDbl(o, "descuento")
                    });
                }
                if (lineas.Count == 0)
                {
                    return RespuestaNota("false", null, "La nota no tiene lineas");
                }
                double total = Datos.R2(lineas.Sum(l => l.Cantidad * l.Precio - l.Descuento));
                int idventa = venta?.IdVenta ?? 0, idlibre = libre?.IdFacturaLibre ?? 0;
                if (tiponota == 1)
                {
                    double acreditado = Datos.Notas.Where(n => n.TipoNota == 1 && n.Estado == 1
                        && n.IdVenta == idventa && n.IdFacturaLibre == idlibre).Sum(n => n.Total);
                    double original = venta?.Total ?? libre.Total;
                    if (total > Datos.R2(original - acreditado))
                    {
                        return RespuestaNota("false", null, "La nota de credito excede el saldo de la factura");
                    }
                }
                var fac = Datos.Objetos(p.Base64Json("factura")).FirstOrDefault();
                var cli = Datos.Objetos(p.Base64Json("cliente")).FirstOrDefault();
                string nit = cli != null && Datos.Txt(cli, "nit").Trim() != "" ? Datos.Txt(cli, "nit").Trim() : (venta?.Nit ?? libre.Nit);
                var cert = Datos.Certificar(tiponota == 1 ? "NCRE" : "NDEB", nit, total);
                if (!cert.Ok)
                {
                    return RespuestaNota("false", null, cert.Mensaje);
                }
                var n = new Nota
                {
                    IdNota = Datos.NuevoId(Datos.Notas, x => x.IdNota),
                    TipoNota = tiponota,
                    IdVenta = idventa,
                    IdFacturaLibre = idlibre,
                    IdTienda = Datos.TiendaValida(s, p.Int("idtienda")),
                    IdUsuario = Datos.UsuarioDe(p.Int("idusuario"))?.IdEmpresa == s.IdEmpresa ? p.Int("idusuario") : s.IdUsuario,
                    Fecha = DateTime.Now,
                    Nit = nit,
                    Nombre = cli != null && Datos.Txt(cli, "nombre") != "" ? Datos.Txt(cli, "nombre") : (venta?.Nombre ?? libre.Nombre),
                    Direccion = cli != null ? Datos.Txt(cli, "direccion") : (venta?.Direccion ?? libre.Direccion),
                    Motivo = Datos.Txt(fac, "motivo"),
                    AutorizacionOrigen = venta?.Certificacion ?? libre.Certificacion,
                    SerieOrigen = venta?.Serie ?? libre.Serie,
                    NumeroOrigen = venta?.Numero ?? libre.Numero,
                    Total = total,
                    Certificacion = cert.Autorizacion,
                    Serie = cert.Serie,
                    Numero = cert.Numero,
                    FechaCertificacion = cert.Fecha
                };
                n.Link = Datos.Enlace(req, "notas/documento/" + n.IdNota + ".pdf");
                int idDetalle = Datos.NuevoId(Datos.DetallesNota, x => x.IdDetalle);
                foreach (var l in lineas)
                {
                    l.IdDetalle = idDetalle++;
                    l.IdNota = n.IdNota;
                }
                Datos.Notas.Add(n);
                Datos.DetallesNota.AddRange(lineas);
                return RespuestaNota("true", n, "Nota No. " + n.IdNota + " certificada");
            }
        }

        static List<string> Encabezado(int idtienda)
        {
            var t = Datos.TiendaDe(idtienda);
            return new List<string> { t?.Emisor ?? "", t?.Establecimiento ?? "", "NIT: " + (t?.Nit ?? ""), t?.Direccion ?? "", "" };
        }

        /// <summary>The note as a PDF: the document its Link names.</summary>
        static IResult DocumentoNota(string id)
        {
            lock (Datos.Bloqueo)
            {
                var n = Datos.Notas.FirstOrDefault(x => x.IdNota == Datos.Ent(id));
                if (n == null)
                {
                    return Results.NotFound();
                }
                var lineas = Encabezado(n.IdTienda);
                lineas.AddRange(new[]
                {
                    (n.TipoNota == 1 ? "NOTA DE CREDITO (NCRE)" : "NOTA DE DEBITO (NDEB)") + "   No. " + n.IdNota,
                    "Autorizacion: " + n.Certificacion, "Serie: " + n.Serie + "   Numero: " + n.Numero,
                    "Fecha: " + Datos.Texto(n.Fecha), "NIT receptor: " + n.Nit, "Nombre: " + n.Nombre, "Direccion: " + n.Direccion,
                    "Documento de origen: " + n.AutorizacionOrigen + "  Serie " + n.SerieOrigen + "  Numero " + n.NumeroOrigen,
                    "Motivo: " + n.Motivo, ""
                });
                foreach (var d in Datos.DetallesNota.Where(x => x.IdNota == n.IdNota))
                {
                    lineas.Add(d.Cantidad.ToString(System.Globalization.CultureInfo.InvariantCulture) + " x " + d.Descripcion + "   " + Datos.Dinero(d.Precio) + "   desc. " + Datos.Dinero(d.Descuento)
                        + "   " + Datos.Dinero(d.Cantidad * d.Precio - d.Descuento));
                }
                lineas.Add("");
                lineas.Add("TOTAL: " + Datos.Dinero(n.Total));
                return Results.File(Datos.Pdf(lineas), "application/pdf", "nota" + n.IdNota + ".pdf");
            }
        }

        /// <summary>The certified free invoice as a PDF (the link answered by generarfacturalibre).</summary>
        static IResult DocumentoLibre(string id)
        {
            lock (Datos.Bloqueo)
            {
                var f = Datos.FacturasLibres.FirstOrDefault(x => x.IdFacturaLibre == Datos.Ent(id));
                if (f == null)
                {
                    return Results.NotFound();
                }
                var lineas = Encabezado(f.IdTienda);
                lineas.AddRange(new[]
                {
                    (f.Tipo == 1 ? "FACTURA" : "COMPROBANTE") + "   No. " + f.IdFacturaLibre,
                    "Autorizacion: " + f.Certificacion, "Serie: " + f.Serie + "   Numero: " + f.Numero,
                    "Fecha: " + Datos.Texto(f.Fecha), "NIT receptor: " + f.Nit, "Nombre: " + f.Nombre, "Direccion: " + f.Direccion, ""
                });
                foreach (var d in Datos.DetallesFacturaLibre.Where(x => x.IdFacturaLibre == f.IdFacturaLibre))
                {
                    lineas.Add(d.Cantidad.ToString(System.Globalization.CultureInfo.InvariantCulture) + " x " + d.Descripcion + "   " + Datos.Dinero(d.Precio) + "   desc. " + Datos.Dinero(d.Descuento)
                        + "   " + Datos.Dinero(d.Subtotal));
                }
                lineas.Add("");
                lineas.Add("TOTAL: " + Datos.Dinero(f.Total) + (f.Estado == 0 ? "   (ANULADA)" : ""));
                return Results.File(Datos.Pdf(lineas), "application/pdf", "libre" + f.IdFacturaLibre + ".pdf");
            }
        }
    }
}
