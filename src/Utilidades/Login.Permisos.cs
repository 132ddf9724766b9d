/*
 * Loads the logged-in user's permissions, stores, settings and catalog lists from a PHP endpoint
 * and writes them into the static Var fields, using the DoWork signature of a BackgroundWorker.
 * One synchronous GET returns a JSON object. Each of its permisos, tiendas, config, formatos,
 * categorias, marcas, proveedores, modulos and usuarios properties is a string that goes through
 * bases.Base64Decode before being deserialized. Permissions are appended to four per-module lists,
 * settings overwrite scalar fields, and the catalogs replace whole lists. The boolean left in
 * e.Result tells the RunWorkerCompleted handler whether the load succeeded.
 */
#pragma warning disable CS8981

using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators.OAuth2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using System.Net;
using System.Runtime.CompilerServices;
using Formato = SYNORIO.Entidades.Clases.Formato;
using Categoria = SYNORIO.Entidades.Clases.Categoria;
using Marca = SYNORIO.Entidades.Clases.Marca;
using Proveedor = SYNORIO.Entidades.Clases.Proveedor;
using Modulos = SYNORIO.Entidades.Clases.Modulos;
using Usuario = SYNORIO.Entidades.Clases.Usuario;

namespace SYNORIO.Utilidades
{
    /// <summary>
    /// Lógica de interacción para Login.xaml
    /// </summary>
    public partial class Login : Window
    {


        /// <summary>
        /// Sets e.Result to false when the status is not 200 or when config decodes to null, and to
        /// true otherwise. Parse and format errors are not caught here, so they end the work with
        /// an exception instead of a false result.
        /// </summary>
        private void Cargar_PermisosProceso(object sender, DoWorkEventArgs e)
        {
            // Var.code is concatenated straight after the user id, so any separator it needs has
            // to be part of its own value.
            Console.WriteLine(Var.servidor + prefijo + "cargarparametros.php?idusuario=" + Var.idusuario +
                             Var.code);
            // With ThrowOnAnyError off, transport and HTTP failures come back as a response whose
            // status fails the OK check below, instead of as an exception.
            var options = new RestClientOptions(Var.servidor + prefijo + "cargarparametros.php?idusuario=" + Var.idusuario + Var.code)
            {
                ThrowOnAnyError = false
            };

            var client = new RestClient(options);
            var request = new RestRequest();
            var resultado = true;

            request.Method = Method.Get;

            // Execute blocks until the server answers, which keeps the wait on the worker thread
            // rather than the window's thread.
            RestResponse response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var json = response.Content;

                // Throws on empty or malformed content, because the OK status is the only check
                // made on the body.
                JObject Objeto = JObject.Parse(json);
                char corchete = '[';
                var data = json.Split(corchete);
                // If the permisos property is absent, the indexer gives null and ToString throws
                // before any permission is stored.
                var permisos = JsonConvert.DeserializeObject<List<Permiso>>(bases.Base64Decode(Objeto["permisos"].ToString()));

                foreach (var permiso in permisos)
                {
                    // Routes each permission by module number: 1 to modules, 2 to sales, 3 to
                    // inventory and 4 to reports. For example, a Permiso with Modulo 3 lands in
                    // permisosinventario, and any other number is dropped. Entries are added to
                    // whatever the lists already hold.
                    switch (permiso.Modulo)
                    {
                        case 1:
                            Var.permisosmodulos.Add(permiso);
                            break;
                        case 2:
                            Var.permisosventas.Add(permiso);
                            break;
                        case 3:
                            Var.permisosinventario.Add(permiso);
                            break;
                        case 4:
                            Var.permisosinformes.Add(permiso);
                            break;
                    }
                }

                Var.tiendas = JsonConvert.DeserializeObject<List<Tiendas>>(bases.Base64Decode(Objeto["tiendas"].ToString()));

                // The cast expects the decoded config text to be a JSON array. An object throws
                // InvalidCastException, while the JSON literal null yields null and is handled by
                // the else branch.
                var configuraciones = (JArray)JsonConvert.DeserializeObject(bases.Base64Decode(Objeto["config"].ToString()));

                if (configuraciones != null)
                {
                    // Every element writes the same Var fields, so with several entries the last
                    // one wins. An empty array leaves all settings unchanged and still counts as
                    // success.
                    for (var i = 0; i <= configuraciones.Count - 1; i++)
                    {
                        // The element is turned back into text and parsed again as a dynamic
                        // JObject. A missing property then reads as null, and calling ToString on
                        // it throws, so every field before the try blocks is required.
                        dynamic? configuracionesObjeto = JsonConvert.DeserializeObject(configuraciones[i].ToString());

                        // Int32.Parse accepts only whole numbers in the current culture, so "30"
                        // gives 30 while "30.0" or an empty string throws FormatException.
                        Var.vencimiento = Int32.Parse(configuracionesObjeto.vencimiento.ToString());

                        Var.categoria = Int32.Parse(configuracionesObjeto.categoria.ToString());

                        Var.marca = Int32.Parse(configuracionesObjeto.marca.ToString());

                        Var.impcat = Int32.Parse(configuracionesObjeto.impcat.ToString());

                        Var.impmar = Int32.Parse(configuracionesObjeto.impmar.ToString());

                        Var.mostrarcategoria = Int32.Parse(configuracionesObjeto.mostrarcategoria.ToString());

                        Var.mostrarmarca =
                            Int32.Parse(configuracionesObjeto.mostrarmarca.ToString());

                        Var.descuento = Int32.Parse(configuracionesObjeto.descuento.ToString());

                        Var.sinstock = Int32.Parse(configuracionesObjeto.sinstock.ToString());

                        Var.documento = Int32.Parse(configuracionesObjeto.documento.ToString());

                        // Several JSON names differ from their Var targets: establecimiento goes
                        // to nombre, nit to nitemisor and emisor to nombreemisor. Renaming either
                        // side must keep these pairs matched.
                        Var.nombre = configuracionesObjeto.establecimiento.ToString();

                        Var.telefonos = configuracionesObjeto.telefonos.ToString();

                        Var.mensaje1 = configuracionesObjeto.mensaje1.ToString();

                        Var.mensaje2 = configuracionesObjeto.mensaje2.ToString();

                        Var.nitemisor = configuracionesObjeto.nit.ToString();

                        Var.nombreemisor = configuracionesObjeto.emisor.ToString();

                        Var.direccion = configuracionesObjeto.direccion.ToString();

                        Var.municipio = configuracionesObjeto.municipio.ToString();

                        Var.departamento = configuracionesObjeto.departamento.ToString();

                        Var.documento = Int32.Parse(configuracionesObjeto.documento.ToString());

                        // The correlativo property feeds usecodigo.
                        Var.usecodigo = Int32.Parse(configuracionesObjeto.correlativo.ToString());

                        Var.planfel = Int32.Parse(configuracionesObjeto.planfel.ToString());

                        Var.felusadas = Int32.Parse(configuracionesObjeto.felusadas.ToString());

                        // double.Parse follows the current culture. "1500.50" gives 1500.5 where
                        // the dot is the decimal mark, but 150050 where the dot groups thousands.
                        Var.bloqueo = double.Parse(configuracionesObjeto.bloqueo.ToString());

                        Var.cantidad2 = Int32.Parse(configuracionesObjeto.cantidad2.ToString());

                        // More renamed pairs: impdescuento goes to impdes, confirmacion to
                        // confirmar, certificador to corpo and preimpresion to preimprimir.
                        Var.impdes =Int32.Parse(configuracionesObjeto.impdescuento.ToString());

                        Var.confirmar = Int32.Parse(configuracionesObjeto.confirmacion.ToString());

                        Var.corpo = Int32.Parse(configuracionesObjeto.certificador.ToString());

                        Var.afiliacion = configuracionesObjeto.afiliacion.ToString();

                        Var.preimprimir = Int32.Parse(configuracionesObjeto.preimpresion.ToString());

                        Var.logo = configuracionesObjeto.logo.ToString();

                        Var.logocolor = configuracionesObjeto.logo.ToString();

                        Var.moneda = configuracionesObjeto.moneda.ToString();

                        Var.impiva = Int32.Parse(configuracionesObjeto.impiva.ToString());

                        // The JSON name ver_total maps to vertotal.
                        Var.vertotal = Int32.Parse(configuracionesObjeto.ver_total.ToString());

                        Var.mantener_busqueda = Int32.Parse(configuracionesObjeto.mantener_busqueda.ToString());

                        // From here on, each setting is optional. A missing property or an
                        // unparsable value is caught and replaced by a default, which is 0 unless
                        // stated otherwise.
                        try
                        {
                            Var.omitirdatos = Int32.Parse(configuracionesObjeto.omitirdatos.ToString());
                        }
                        catch (Exception)
                        {
                            Var.omitirdatos = 0;
                        }

                        try
                        {
                            Var.cambio_precio = Int32.Parse(configuracionesObjeto.cambio_precio.ToString());
                        }
                        catch (Exception)
                        {
                            Var.cambio_precio = 0;
                        }

                        try
                        {
                            Var.sinqr= Int32.Parse(configuracionesObjeto.sinqr.ToString());
                        }
                        catch (Exception)
                        {
                            Var.sinqr = 0;
                        }

                        try
                        {
                            Var.desbloquearcompra= Int32.Parse(configuracionesObjeto.desbloquearcompra.ToString());
                        }
                        catch (Exception)
                        {
                            Var.desbloquearcompra = 0;
                        }

                        try
                        {
                            // Unlike the others, imppresentacion falls back to 1 instead of 0.
                            Var.impprese= Int32.Parse(configuracionesObjeto.imppresentacion.ToString());
                        }
                        catch (Exception)
                        {
                            Var.impprese = 1;
                        }

                        try
                        {
                            // formato also falls back to 1, so a config without it gives
                            // Var.formato = 1.
                            Var.formato = Int32.Parse(configuracionesObjeto.formato.ToString());
                        }
                        catch (Exception)
                        {
                            Var.formato = 1;
                        }

                        try
                        {
                            Var.use_proveedor = Int32.Parse(configuracionesObjeto.use_proveedor.ToString());
                        }
                        catch (Exception)
                        {
                            Var.use_proveedor = 0;
                        }


                    }
                }
                else
                {
                    // A null config marks the load as failed, but the catalog lists below are
                    // still read and stored.
                    resultado = false;
                }

                // The catalogs are replaced outright, unlike the permission lists above, which are
                // only appended to. A missing property here throws just as it does for permisos.
                Var.formatos =
                    JsonConvert.DeserializeObject<List<Formato>>(
                        bases.Base64Decode(Objeto["formatos"].ToString()));
                Var.categorias =
                    JsonConvert.DeserializeObject<List<Categoria>>(
                        bases.Base64Decode(Objeto["categorias"].ToString()));
                Var.marcas = JsonConvert.DeserializeObject<List<Marca>>(
                        bases.Base64Decode(Objeto["marcas"].ToString()));
                Var.proveedores =
                    JsonConvert.DeserializeObject<List<Proveedor>>(
                        bases.Base64Decode(Objeto["proveedores"].ToString()));
                Var.modulos = JsonConvert.DeserializeObject<List<Modulos>>(
                        bases.Base64Decode(Objeto["modulos"].ToString()));
                Var.usuarios =
                    JsonConvert.DeserializeObject<List<Usuario>>(
                        bases.Base64Decode(Objeto["usuarios"].ToString()));
            }
            else
            {
                // Any status other than 200, including a failed connection, reports failure and
                // leaves every Var field untouched.
                resultado = false;
            }

            // The RunWorkerCompleted handler reads this value through its Result property.
            e.Result = resultado;
        }
    }
}
