// Stand-in server for SYNORIO's web API: login, the session's parameters, settings (config/),
// the account type (panel/) and users with their permissions (usuarios/).
namespace SYNORIO.Servidor
{
    public static class RutasLogin
    {
        public static void Mapear(RouteGroupBuilder api)
        {
            api.MapGet("login/login.php", Login);
            api.MapGet("login/cargarparametros.php", CargarParametros);
            api.MapPost("config/usuario.php", ConfigUsuario);
            api.MapPost("config/configuraciones.php", Configuraciones);
            api.MapPost("config/categorias.php", Categorias);
            api.MapPost("config/marcas.php", Marcas);
            api.MapPost("config/proveedores.php", Proveedores);
            api.MapGet("panel/updatetipo.php", UpdateTipo);
            api.MapGet("usuarios/cargarpermisos.php", CargarPermisos);
            api.MapPost("usuarios/actualizarusuario.php", ActualizarUsuario);
        }

        /// <summary>
        /// Checks company NIT, user and password; starts a session. Unknown company, user, wrong
        /// password or an inactive user answer "[]" (the client: "Credenciales Incorrectas"); an
        /// inactive company answers Resultado false with Codigo "Inactivo".
        /// </summary>
        static async Task<IResult> Login(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var emp = Datos.Empresas.FirstOrDefault(e => Datos.Nit(e.Nit) == Datos.Nit(p["nit"]) && Datos.Nit(e.Nit) != "");
                var u = emp == null ? null : Datos.Usuarios.FirstOrDefault(x => x.IdEmpresa == emp.IdEmpresa
                    && x.Login.Equals(p["usuario"].Trim(), StringComparison.OrdinalIgnoreCase)
                    && x.Password == p["password"] && x.Estado == 1);
                if (u == null)
                {
                    return Datos.Vacio();
                }
                string codigo = emp.Activa ? Datos.NuevaSesion(u).Code : "Inactivo";
                return Datos.Json(new[]
                {
                    new
                    {
                        Resultado = emp.Activa,
                        Codigo = codigo,
                        IdUsuario = u.IdUsuario,
                        Nivel = u.Nivel,
                        Nombre = u.NombreCompleto,
                        IdTienda = u.IdTienda,
                        Tipo = emp.Tipo,
                        Version = Datos.Version
                    }
                });
            }
        }

        /// <summary>The permission rows of a user, all of the catalogue in module and id order.</summary>
        static List<(Permiso permiso, int estado)> PermisosDe(int idusuario) =>
            Datos.Permisos.OrderBy(x => x.Modulo).ThenBy(x => x.IdPermiso)
                .Select(x => (x, Datos.PermisosUsuario.FirstOrDefault(g => g.IdUsuario == idusuario
                    && g.Modulo == x.Modulo && g.IdPermiso == x.IdPermiso)?.Estado ?? 0))
                .ToList();

        /// <summary>The config entry of a store with every key the login reads.</summary>
        static Dictionary<string, object> ConfigFila(Tienda t, Empresa emp)
        {
            var c = Datos.ConfigDe(t.IdTienda);
            return new Dictionary<string, object>
            {
                ["vencimiento"] = c.vencimiento,
                ["categoria"] = c.categoria,
                ["marca"] = c.marca,
                ["impcat"] = c.impcat,
                ["impmar"] = c.impmar,
                ["mostrarcategoria"] = c.mostrarcategoria,
                ["mostrarmarca"] = c.mostrarmarca,
                ["descuento"] = c.descuento,
                ["sinstock"] = c.sinstock,
                ["documento"] = c.documento,
                ["establecimiento"] = t.Establecimiento,
                ["telefonos"] = c.telefonos,
                ["mensaje1"] = c.mensaje1,
                ["mensaje2"] = c.mensaje2,
                ["nit"] = t.Nit,
                ["emisor"] = t.Emisor,
                ["direccion"] = t.Direccion,
                ["municipio"] = t.Municipio,
                ["departamento"] = t.Departamento,
                ["correlativo"] = c.correlativo,
                ["planfel"] = emp.PlanFel,
                ["felusadas"] = Datos.FelUsadas(emp.IdEmpresa),
                ["bloqueo"] = c.bloqueo,
                ["cantidad2"] = c.cantidad2,
                ["impdescuento"] = c.impdescuento,
                ["confirmacion"] = c.confirmacion,
                ["certificador"] = c.certificador,
                ["afiliacion"] = c.afiliacion,
                ["preimpresion"] = c.preimpresion,
                ["logo"] = c.logo,
                ["moneda"] = c.moneda,
                ["impiva"] = c.impiva,
                ["ver_total"] = c.ver_total,
                ["mantener_busqueda"] = c.mantener_busqueda,
                ["omitirdatos"] = c.omitirdatos,
                ["cambio_precio"] = c.cambio_precio,
                ["sinqr"] = c.sinqr,
                ["desbloquearcompra"] = c.desbloquearcompra,
                ["imppresentacion"] = c.imppresentacion,
                ["formato"] = c.formato,
                ["use_proveedor"] = c.use_proveedor
            };
        }

        /// <summary>
        /// One object with nine Base64 JSON sections: the user's permissions, the company's stores,
        /// the session store's config, formats, categories, brands, suppliers, modules and users.
        /// </summary>
        static async Task<IResult> CargarParametros(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var emp = Datos.EmpresaDe(s);
                var u = Datos.UsuarioDe(p.Int("idusuario"));
                if (u == null || u.IdEmpresa != s.IdEmpresa)
                {
                    u = Datos.UsuarioDe(s.IdUsuario);
                }
                var tiendas = Datos.Tiendas.Where(t => t.IdEmpresa == s.IdEmpresa).ToList();
                string B(object o) => Datos.Base64(Datos.Serializar(o));
                return Datos.Json(new
                {
                    permisos = B(PermisosDe(u.IdUsuario).Select(x => new { Idpermiso = x.permiso.IdPermiso, Modulo = x.permiso.Modulo, Estado = x.estado })),
                    tiendas = B(tiendas.Select(t => new
                    {
                        IdTienda = t.IdTienda,
                        Tienda = t.Nombre,
                        Emisor = t.Emisor,
                        Establecimiento = t.Establecimiento,
                        Nit = t.Nit,
                        Direccion = t.Direccion,
                        Municipio = t.Municipio,
                        Departamento = t.Departamento
                    })),
                    config = B(new[] { ConfigFila(Datos.TiendaDe(s.IdTienda), emp) }),
                    formatos = B(Datos.Formatos.Where(f => f.IdEmpresa == s.IdEmpresa).OrderBy(f => f.IdFormato).Select(f => new
                    {
                        f.Nombre, f.numero, f.tipo, f.bs, f.peso, f.descuento, f.impuesto, f.fuente, f.pesototal,
                        f.imprimir_marca, f.imprimir_categoria, f.imprimir_presentacion, f.mensaje1, f.logo
                    })),
                    categorias = B(Datos.Categorias.Where(x => x.IdEmpresa == s.IdEmpresa).OrderBy(x => x.IdCategoria)
                        .Select(x => new { idcategoria = x.IdCategoria, categoria = x.Nombre, estado = x.Estado })),
                    marcas = B(Datos.Marcas.Where(x => x.IdEmpresa == s.IdEmpresa).OrderBy(x => x.IdMarca)
                        .Select(x => new { idMarca = x.IdMarca, marca = x.Nombre, estado = x.Estado })),
                    proveedores = B(Datos.Proveedores.Where(x => x.IdEmpresa == s.IdEmpresa).OrderBy(x => x.IdProveedor)
                        .Select(x => new { idproveedor = x.IdProveedor, proveedor = x.Nombre, direccion = x.Direccion, nit = x.Nit, telefono = x.Telefono, estado = x.Estado })),
                    modulos = B(Datos.Modulos.Where(x => x.IdEmpresa == s.IdEmpresa).OrderBy(x => x.IdModulo)
                        .Select(x => new { Idmodulo = x.IdModulo, Modulo = x.Nombre, Estado = x.Estado })),
                    usuarios = B(Datos.Usuarios.Where(x => x.IdEmpresa == s.IdEmpresa).OrderBy(x => x.IdUsuario)
                        .Select(x => new { idusuario = x.IdUsuario, usuario = x.Login, nombre = x.Nombre, apellido = x.Apellido, password = x.Password, nivel = x.Nivel, estado = x.Estado, idtienda = x.IdTienda }))
                });
            }
        }

        /// <summary>Changes a user's login name and password ("" keeps the password).</summary>
        static async Task<IResult> ConfigUsuario(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var u = Datos.UsuarioDe(p.Int("idusuario"));
                string login = p["usuario"].Trim();
                if (u == null || u.IdEmpresa != s.IdEmpresa || login == "")
                {
                    return Datos.Json(new[] { new { resultado = "error", idusuario = 0 } });
                }
                if (Datos.Usuarios.Any(x => x.IdEmpresa == s.IdEmpresa && x.IdUsuario != u.IdUsuario
                    && x.Login.Equals(login, StringComparison.OrdinalIgnoreCase)))
                {
                    return Datos.Json(new[] { new { resultado = "existe", idusuario = u.IdUsuario } });
                }
                u.Login = login;
                if (p["password"] != "")
                {
                    u.Password = p["password"];
                }
                return Datos.Json(new[] { new { resultado = "bien", idusuario = u.IdUsuario } });
            }
        }

        /// <summary>
        /// Updates the store's settings: tipo 1 the store keys, tipo 2 the system keys (confir is
        /// stored as confirmacion, impdes as impdescuento). Only the keys sent change.
        /// </summary>
        static async Task<IResult> Configuraciones(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var c = Datos.ConfigDe(Datos.TiendaValida(s, p.Int("idtienda")));
                void Si(string clave, Action<string> poner)
                {
                    if (p.Tiene(clave))
                    {
                        poner(p[clave]);
                    }
                }
                switch (p.Int("tipo"))
                {
                    case 1:
                        Si("vencimiento", v => c.vencimiento = Datos.Ent(v));
                        Si("categoria", v => c.categoria = Datos.Ent(v));
                        Si("marca", v => c.marca = Datos.Ent(v));
                        Si("imagenes", v => c.imagenes = Datos.Ent(v));
                        Si("correlativo", v => c.correlativo = Datos.Ent(v));
                        Si("descuento", v => c.descuento = Datos.Ent(v));
                        Si("bloqueo", v => c.bloqueo = Datos.Num(v));
                        Si("sinstock", v => c.sinstock = Datos.Ent(v));
                        break;
                    case 2:
                        Si("mostrarcategoria", v => c.mostrarcategoria = Datos.Ent(v));
                        Si("mostrarmarca", v => c.mostrarmarca = Datos.Ent(v));
                        Si("documento", v => c.documento = Datos.Ent(v));
                        Si("confir", v => c.confirmacion = Datos.Ent(v));
                        Si("impcat", v => c.impcat = Datos.Ent(v));
                        Si("impdes", v => c.impdescuento = Datos.Ent(v));
                        Si("impmar", v => c.impmar = Datos.Ent(v));
                        break;
                    default:
                        return Datos.Json(new[] { new { resultado = "error" } });
                }
                return Datos.Json(new[] { new { resultado = "bien" } });
            }
        }

        /// <summary>The client posts estado 1 for active and 0 for inactive; the data keeps 1/2.</summary>
        static int Estado(Peticion p, int actual) => !p.Tiene("estado") ? actual : (p.Int("estado") == 1 ? 1 : 2);

        /// <summary>Inserts (idcategoria 0) or updates a category; answers its id.</summary>
        static async Task<IResult> Categorias(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                string nombre = p["categoria"].Trim();
                int id = p.Int("idcategoria");
                var x = id == 0 ? new Categoria { IdCategoria = Datos.NuevoId(Datos.Categorias, c => c.IdCategoria), IdEmpresa = s.IdEmpresa }
                    : Datos.Categorias.FirstOrDefault(c => c.IdCategoria == id && c.IdEmpresa == s.IdEmpresa);
                if (x == null || nombre == "")
                {
                    return Datos.Json(new[] { new { resultado = "false", idcategoria = id } });
                }
                x.Nombre = nombre;
                x.Estado = Estado(p, x.Estado);
                if (id == 0)
                {
                    Datos.Categorias.Add(x);
                }
                return Datos.Json(new[] { new { resultado = "true", idcategoria = x.IdCategoria } });
            }
        }

        /// <summary>Inserts (idmarca 0) or updates a brand; answers its id.</summary>
        static async Task<IResult> Marcas(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                string nombre = p["marca"].Trim();
                int id = p.Int("idmarca");
                var x = id == 0 ? new Marca { IdMarca = Datos.NuevoId(Datos.Marcas, c => c.IdMarca), IdEmpresa = s.IdEmpresa }
                    : Datos.Marcas.FirstOrDefault(c => c.IdMarca == id && c.IdEmpresa == s.IdEmpresa);
                if (x == null || nombre == "")
                {
                    return Datos.Json(new[] { new { resultado = "false", idmarca = id } });
                }
                x.Nombre = nombre;
                x.Estado = Estado(p, x.Estado);
                if (id == 0)
                {
                    Datos.Marcas.Add(x);
                }
                return Datos.Json(new[] { new { resultado = "true", idmarca = x.IdMarca } });
            }
        }

        /// <summary>Inserts (idproveedor 0) or updates a supplier; answers its id.</summary>
        static async Task<IResult> Proveedores(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                string nombre = p["proveedor"].Trim();
                int id = p.Int("idproveedor");
                var x = id == 0 ? new Proveedor { IdProveedor = Datos.NuevoId(Datos.Proveedores, c => c.IdProveedor), IdEmpresa = s.IdEmpresa }
                    : Datos.Proveedores.FirstOrDefault(c => c.IdProveedor == id && c.IdEmpresa == s.IdEmpresa);
                if (x == null || nombre == "")
                {
                    return Datos.Json(new[] { new { resultado = "false", idproveedor = id } });
                }
                x.Nombre = nombre;
                x.Direccion = p["direccion"];
                x.Nit = p["nit"];
                x.Telefono = p["telefono"];
                x.Estado = Estado(p, x.Estado);
                if (id == 0)
                {
                    Datos.Proveedores.Add(x);
                }
                return Datos.Json(new[] { new { resultado = "true", idproveedor = x.IdProveedor } });
            }
        }

        /// <summary>Sets the account's tipo (returned as Tipo by the next login).</summary>
        static async Task<IResult> UpdateTipo(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var emp = Datos.EmpresaDe(s);
                emp.Tipo = p.Int("tipo");
                return Datos.Json(new[] { new { resultado = "bien", tipo = emp.Tipo } });
            }
        }

        /// <summary>All 32 permission rows of a user, in catalogue order, keyed "permiso".</summary>
        static async Task<IResult> CargarPermisos(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                var u = Datos.UsuarioDe(p.Int("idusuario"));
                if (u == null || u.IdEmpresa != s.IdEmpresa)
                {
                    return Datos.Vacio();
                }
                return Datos.Json(PermisosDe(u.IdUsuario)
                    .Select(x => new { permiso = x.permiso.IdPermiso, modulo = x.permiso.Modulo, estado = x.estado }).ToList());
            }
        }

        /// <summary>
        /// tipo 1 adds a user (with the password sent), tipo 2 updates one ("" keeps the password);
        /// then the user's permissions are replaced by the "permisos" array. A login name taken by
        /// another user of the company answers resultado "existe".
        /// </summary>
        static async Task<IResult> ActualizarUsuario(HttpRequest req)
        {
            var p = await Datos.Leer(req);
            lock (Datos.Bloqueo)
            {
                var s = Datos.Sesion(p.Code);
                if (s == null)
                {
                    return Datos.SinSesion();
                }
                int tipo = p.Int("tipo");
                string login = p["usuario"].Trim();
                Usuario u = tipo == 2 ? Datos.UsuarioDe(p.Int("idusuario")) : null;
                if ((tipo == 2 && (u == null || u.IdEmpresa != s.IdEmpresa)) || (tipo != 1 && tipo != 2) || login == "")
                {
                    return Datos.Json(new[] { new { resultado = "error", id = 0 } });
                }
                if (Datos.Usuarios.Any(x => x.IdEmpresa == s.IdEmpresa && x != u
                    && x.Login.Equals(login, StringComparison.OrdinalIgnoreCase)))
                {
                    return Datos.Json(new[] { new { resultado = "existe", id = u?.IdUsuario ?? 0 } });
                }
                if (u == null)
                {
                    u = new Usuario
                    {
                        IdUsuario = Datos.NuevoId(Datos.Usuarios, x => x.IdUsuario),
                        IdEmpresa = s.IdEmpresa,
                        IdTienda = s.IdTienda
                    };
                    Datos.Usuarios.Add(u);
                }
                u.Login = login;
                u.Nombre = p["nombre"];
                u.Apellido = p["apellido"];
                if (p["password"] != "")
                {
                    u.Password = p["password"];
                }
                u.Nivel = p.Int("nivel");
                u.Estado = p.Int("estado") == 1 ? 1 : 0;
                var tienda = Datos.TiendaDe(p.Int("idtienda"));
                if (tienda != null && tienda.IdEmpresa == s.IdEmpresa)
                {
                    u.IdTienda = tienda.IdTienda;
                }
                foreach (var o in Datos.Objetos(p.Json("permisos")))
                {
                    int idp = Datos.JInt(o, "idpermiso");
                    int mod = Datos.JInt(o, "modulo");
                    if (!Datos.Permisos.Any(x => x.IdPermiso == idp && x.Modulo == mod))
                    {
                        continue;
                    }
                    var g = Datos.PermisosUsuario.FirstOrDefault(x => x.IdUsuario == u.IdUsuario && x.IdPermiso == idp && x.Modulo == mod);
                    if (g == null)
                    {
                        g = new PermisoUsuario { IdUsuario = u.IdUsuario, IdPermiso = idp, Modulo = mod };
                        Datos.PermisosUsuario.Add(g);
                    }
                    g.Estado = Datos.JInt(o, "estado") == 1 ? 1 : 0;
                }
                return Datos.Json(new[] { new { resultado = "bien", id = u.IdUsuario } });
            }
        }
    }
}
