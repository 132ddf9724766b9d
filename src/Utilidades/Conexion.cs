/*
 * Talks to the server at Var.servidor. GET helpers append Var.code to the URL, while POST helpers
 * send multipart forms that begin with a "code" field from Var.codigo, followed by the caller's
 * name/value pairs in order. Each request helper wraps the status and body in a Reader, Lectura or
 * ApiRead. Permission, module and store lookups only read lists already loaded into Var. The
 * remaining methods are stateless helpers for dates, month names, Spanish number words, currency
 * text, VAT amounts, Base64, keystroke filters and a local printer list stored as name*value lines
 * beside the executable.
 */
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.PDF;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;

namespace SYNORIO.Utilidades
{
    class Conexion
    {
        /// <summary>
        /// Message types that mensaje takes: 1 done, 2 error, 3 question, 4 info.
        /// </summary>
        public enum Aviso { Exito = 1, Error = 2, Confirm = 3, Info = 4 }
        

        /// <summary>
        /// Sends a GET to Var.servidor + ruta + Var.code, joined with no separator, and reports the
        /// outcome in a Reader. Estado is true only for HTTP 200 with a body other than "[]", and
        /// then Data holds the raw body. A 200 with "[]" sets Vacio instead, and any other status
        /// leaves Data and Vacio at their defaults. Exceptions are shown in a message box, and the
        /// Reader still comes back with Estado false.
        /// </summary>
        public Reader leer(string ruta)
        {

            Reader reader = new Reader();

            var options = new RestClientOptions(Var.servidor + ruta + Var.code)
            {


                ThrowOnAnyError = false
            };

            var client = new RestClient(options);

            var request = new RestRequest();

            request.Method = Method.Get;


            RestResponse response;

            bool estado = false;
            try
            {



                // With ThrowOnAnyError off, HTTP error statuses come back as a response rather
                // than an exception, so the status check below decides the result.
                response = client.Execute(request);

                Console.WriteLine(Var.servidor + ruta + "" + Var.code);

                Console.WriteLine();

                // The body is appended to log.txt with an empty source. A file error here is
                // caught by the surrounding try and shown like a request failure.
                escribir_log("", response.Content + "-");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Trim lets a whitespace-padded "[]" count as empty. The comparison is
                    // otherwise exact, so "[ ]" is treated as data.
                    if (!response.Content.Trim().Equals("[]"))
                    {
                        reader.Data = response.Content;
                        reader.Vacio = false;
                        estado = true;
                    }
                    else
                    {
                        reader.Vacio = true;
                    }

                }
            } catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            reader.Estado= estado;

            return reader;

        }

        /// <summary>
        /// Grants a permission only when the list chosen by tipo (1 to 4) holds an entry with that
        /// Idpermiso whose Estado is 1. Any active entry is enough, even among duplicates. An
        /// unknown tipo or an unloaded list gives false. Example: tipo 2 with permiso 7 checks
        /// Var.permisosventas for Idpermiso 7 with Estado 1, and an entry with Estado 0 counts as a
        /// denial.
        /// </summary>
        public bool obtener_permiso(int tipo, int permiso)
        {
            List<Permiso> lista = null;
            switch (tipo)
            {
                case 1:
                    lista = Var.permisosmodulos;
                    break;
                case 2:
                    lista = Var.permisosventas;
                    break;
                case 3:
                    lista = Var.permisosinformes;
                    break;
                case 4:
                    lista = Var.permisosinventario;
                    break;
                default:
                    lista = null;
                    break;
            }
            if (lista != null)
            {

                return lista.Any(p => p.Idpermiso == permiso && p.Estado == 1);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same rule for modules: true when Var.modulos has an entry with that Idmodulo and Estado
        /// 1, false when the list is not loaded or no active entry matches.
        /// </summary>
        public bool obtener_modulo(int modulo)
        {
            if (Var.modulos != null)
            {

                return Var.modulos.Any(m => m.Idmodulo == modulo && m.Estado == 1);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Posts a multipart form to Var.servidor + ruta and returns a Reader with the same Estado,
        /// Vacio and Data rules as leer. Here the code travels as the "code" field rather than in
        /// the URL. Unlike leer, an exception shows the message box and returns null, so callers
        /// must check for null before reading Estado.
        /// </summary>
        public Reader escribir(string ruta, List<List<string>> parametros)
        {
            Reader reader = new Reader();
            bool estado = false;



            Console.WriteLine("-" + Var.servidor + ruta + "-");


            var options = new RestClientOptions(Var.servidor + ruta)
            {
                ThrowOnAnyError = false
            };

            var client = new RestClient(options);

            var request = new RestRequest();

            request.Method = Method.Post;
            // Forces multipart/form-data encoding for every field, including the lone "code" field
            // when parametros is empty.
            request.AlwaysMultipartFormData = true;


            request.AddParameter("code", Var.codigo);

            Console.WriteLine("-code-" + Var.codigo + "-");

            // Each inner list is a name/value pair: item 0 is the field name and item 1 the value,
            // and anything after that is ignored. A list shorter than two throws out of this
            // method before any request is sent, because the loop is outside the try.
            for (int i = 0; i < parametros.Count; i++)
            {
                List<string> data = parametros[i];
                Console.WriteLine("-" + data[0] + "-" + data[1] + "-");
                request.AddParameter(data[0], data[1]);

            }
            RestResponse response;

            try
            {
                response = client.Execute(request);

                Console.WriteLine("-" + response.Content + "-");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (!response.Content.Trim().Equals("[]"))
                    {
                        reader.Data = response.Content;
                        reader.Vacio = false;
                        estado = true;
                    }
                    else
                    {
                        reader.Vacio = true;
                    }
                }
            } catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }

            reader.Estado = estado;
            
            return reader;

        }

        /// <summary>
        /// One client with no base address, reused by read for every call. read passes the full URL
        /// in each request, which RestSharp treats as absolute, so the client holds no per-call
        /// state.
        /// </summary>
        private static readonly RestClient _sharedClient = new RestClient();

        /// <summary>
        /// GET variant that parses the body. Estado is true for any successful response with a
        /// non-empty body, including "[]". Datos is a JArray only when the trimmed body is
        /// something other than "[]", so for "[]" Estado is true and Datos is null. Exceptions are
        /// only written to the console and leave Datos null; no dialog is shown.
        /// </summary>
        public Lectura read(string ruta)
        {
            Lectura lectura = new Lectura();
            JArray arreglo = null;
            bool estado = false;
            string url = Var.servidor + ruta + Var.code;
            Console.WriteLine(url);

            var request = new RestRequest(url, Method.Get);

            try
            {
                var response = _sharedClient.Execute(request);

                // IsSuccessful covers any completed 2xx status, unlike the exact 200 check in
                // leer, escribir and write.
                if (response.IsSuccessful && !string.IsNullOrEmpty(response.Content))
                {
                    estado = true;
                    string jsonString = response.Content.Trim();
                    if (jsonString != "[]")
                    {
                        // JArray.Load requires the body to start with an array. An object or
                        // invalid JSON throws and lands in the catch.
                        using (var sr = new StringReader(jsonString))
                        using (var reader = new Newtonsoft.Json.JsonTextReader(sr))
                        {
                            arreglo = JArray.Load(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error en read: " + ex.Message);
                arreglo = null;
            }

            lectura.Estado = estado;
            lectura.Datos = arreglo;
            return lectura;
        }

        /// <summary>
        /// Rewrites the printer list file beside the executable. The old file is deleted first
        /// (File.Delete does nothing if it is absent), then each pair is appended as a line
        /// "item0*item1", the format impresoras splits back apart. Neither value may contain '*',
        /// or the read-back splits it differently. Any exception, such as a pair with fewer than
        /// two items, is swallowed, leaving only the lines written so far.
        /// </summary>
        public void actualizarimpresoras(List<List<string>> lista)
        {
            try
            {
                string archivo = AppDomain.CurrentDomain.BaseDirectory + @"\System.Runtime.CompilerProcess.Safe.dll";
                File.Delete(archivo);
                for (int i = 0; i < lista.Count; i++)
                {
                    var temp = lista[i];

                    File.AppendAllLines(archivo, new string[]
                    {
                        temp[0] + "*" + temp[1]
                    });
                }
                
               

            }
            catch (Exception e)
            {


            }
        }

        /// <summary>
        /// Shows a Mensaje dialog with the given type (see Aviso) and text in the DialogHost whose
        /// identifier is "RootDialog". Being async void, it returns to the caller once the dialog
        /// is open and cannot be awaited, and the dialog result is discarded. A failure to show it,
        /// for example when no host with that identifier exists, is only written to the console.
        /// </summary>
        public async void mensaje(int tipo, string mensaje)
        {
            try
            {
                Mensaje men = new Mensaje(tipo, mensaje);

                var x = await MaterialDesignThemes.Wpf.DialogHost.Show(men, "RootDialog");
            }

            catch (Exception e)
            {

                Console.WriteLine("eerro en el mensaje " + e.Message + mensaje);
            }
        }

        /// <summary>
        /// Scans every store in Var.tiendas and keeps the last one whose IdTienda matches. With no
        /// match it returns a fresh empty Tiendas rather than null. Var.tiendas must be loaded, as
        /// the loop does not check it for null.
        /// </summary>
        public Tiendas obtener_tienda(int id)
        {
            Tiendas ret = new Tiendas();
            foreach (Tiendas item in Var.tiendas)
            {
                if (item.IdTienda == id)
                {
                    ret = item;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reverse lookup by display text: compares item.Tienda.ToString() to tienda exactly, with
        /// case and spaces included. It returns the last matching IdTienda, or 0 when none match.
        /// Each comparison is also printed to the console.
        /// </summary>
        public int obtener_idtienda(string tienda)
        {
            int id = 0;
            foreach (Tiendas item in Var.tiendas)
            {
                Console.WriteLine(item.Tienda.ToString() + " as " + tienda);
                if (item.Tienda.ToString().Equals(tienda))
                {
                    id = item.IdTienda;
                }
            }
            return id;
        }

        /// <summary>
        /// Like mensaje, but targets the DialogHost named ruta + "Dialog", so passing "Ventas"
        /// shows it in "VentasDialog". Any failure is ignored silently.
        /// </summary>
        public async void mensajelibre(int tipo, string mensaje, string ruta)
        {
            try
            {
                Mensaje men = new Mensaje(tipo, mensaje);

                var x = await MaterialDesignThemes.Wpf.DialogHost.Show(men, ruta + "Dialog");
            }

            catch (Exception e)
            {


            }
        }

        /// <summary>
        /// Current date as day-month-year with two-digit day and month, optionally followed by the
        /// time padded by cero. Example: day 5 of month 3 at 9:07:02 with hora true gives "05-03-",
        /// then the year, then " 09:07:02".
        /// </summary>
        public string Fecha(bool hora)
        {
            string dia = cero(DateTime.Now.Day)+ "-" + cero(DateTime.Now.Month) + "-" + DateTime.Now.Year.ToString();
            if (hora == true)  
            { dia = dia + " " + cero(DateTime.Now.Hour) + ":" + cero(DateTime.Now.Minute) + ":" + cero(DateTime.Now.Second); }

            return dia;
        }
        /// <summary>
        /// Date parts come from f, but the optional time is the current clock time, not the time
        /// held in f. FechaConvert below takes both from f.
        /// </summary>
        public string FechaConvert2(bool hora, DateTime f)
        {
            string dia = cero(f.Day) + "-" + cero(f.Month) + "-" + f.Year.ToString();
            if (hora == true)
            { dia = dia + " " + cero(DateTime.Now.Hour) + ":" + cero(DateTime.Now.Minute) + ":" + cero(DateTime.Now.Second); }

            return dia;
        }
        public string FechaConvert(bool hora, DateTime f)
        {
            string dia = cero(f.Day) + "-" + cero(f.Month) + "-" + f.Year.ToString();
            if (hora == true)
            { dia = dia + " " + cero(f.Hour) + ":" + cero(f.Minute) + ":" + cero(f.Second); }

            return dia;
        }

        /// <summary>
        /// Pads to two digits: 7 becomes "07" and 12 stays "12". Values of 100 or more are returned
        /// at full length.
        /// </summary>
        private string cero(int v)
        {
            string ret = "";
            if (v < 10)
            {

                ret = "0" + v.ToString();
            }
            else
            {
                ret = v.ToString() + "";

            }

            return ret;
        }

        /// <summary>
        /// Shows the fixed type-2 connection error message in the DialogHost named dialogo +
        /// "Dialog". Failures go to the console.
        /// </summary>
        public async void error(string dialogo)
        {
            try
            {
                Mensaje men = new Mensaje(2, "Error de conexion, intenta de nuevo");

                var x = await MaterialDesignThemes.Wpf.DialogHost.Show(men, dialogo + "Dialog");
            }

            catch (Exception e)
            {

                Console.WriteLine("eerro en el mensaje " + e.Message);
            }
        }

        /// <summary>
        /// POST that returns parsed JSON. It uses the same form layout as escribir, with a
        /// 300-second request timeout, and each field is also appended to log.txt. Estado is true
        /// for any HTTP 200, and a body of exactly "[]" gives Datos null; other statuses give
        /// Estado false and Datos null. An exception, including a 200 body that is not a JSON array
        /// failing the JArray cast, shows a message box with the received body and returns null.
        /// </summary>
        public Lectura write(string ruta, List<List<string>> parametros)
        {
            Lectura lectura = new Lectura();
            JArray arreglo;

            bool estado = false;



            Console.WriteLine("-" + Var.servidor + ruta + "-");


            var options = new RestClientOptions(Var.servidor + ruta)
            {
                ThrowOnAnyError = false
            };

            var client = new RestClient(options);

            var request = new RestRequest();

            request.Method = Method.Post;
            request.Timeout = TimeSpan.FromSeconds(300);
            request.AlwaysMultipartFormData = true;


            request.AddParameter("code", Var.codigo);

            Console.WriteLine("-code-" + Var.codigo + "-");


            for (int i = 0; i < parametros.Count; i++)
            {
                List<string> data = parametros[i];
                Console.WriteLine("-" + data[0] + "-" + data[1] + "-");
                // escribir_log sits outside the try, so a file error while logging a field
                // propagates to the caller instead of reaching the message box.
                escribir_log("", "-" + data[0] + "-" + data[1] + "-");
                request.AddParameter(data[0], data[1]);

            }
            RestResponse response;
            string error;

            error = "";

            try
            {
                response = client.Execute(request);
                // The body is kept before the status check so that the catch can include it in its
                // message.
                error = response.Content;
                Console.WriteLine("-" + response.Content + "-");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = "";


                    responseStr = response.Content;


                    estado = true;
                    // The comparison is exact and untrimmed, unlike leer and read, so "[]" with
                    // surrounding whitespace goes to the deserializer and comes back as an empty
                    // JArray.
                    if (responseStr.Equals("[]"))
                    {
                        arreglo = null;
                    }
                    else
                    {
                        arreglo = (JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content);
                    }


                }
                else
                {
                    arreglo = null;
                }
            } catch (Exception e)
            {
                MessageBox.Show("Error al Procesar la informacion: " + e.Message + " " + error);
                return null;
            }


            lectura.Datos = arreglo;
            lectura.Estado = estado;

            return lectura;
        }

        /// <summary>
        /// Appends an entry to log.txt in the application base directory. The entry holds the
        /// unpadded day-month-year and hour:minute, then " Desde:" with detalle, then a line break
        /// and " Error Producido:" with the message, so each entry spans at least two lines. No
        /// separator follows the minute: 9:05 gives "9:5 Desde:". File errors are not caught here.
        /// </summary>
        public void escribir_log(string detalle, string error)
        {
            string archivo = AppDomain.CurrentDomain.BaseDirectory + @"\log.txt";
            string nuevo = DateTime.Now.Day +
                "-" + DateTime.Now.Month +
                "-" + DateTime.Now.Year +
                " " + DateTime.Now.Hour +
                ":" + DateTime.Now.Minute +

                " Desde:" + detalle +
                "\n Error Producido:" + error;

            File.AppendAllLines(archivo, new[]
            {

                nuevo
            });
        }

        /// <summary>
        /// Text-input filter: lets through the digits '0' to '9' (codes 48 to 57) and '.' (46), but
        /// refuses '.' once txtcantidad already contains one. Everything else is marked Handled so
        /// the control drops it. e.Text must be exactly one character, or Convert.ToChar throws.
        /// </summary>
        public void bloqueodecimal(string txtcantidad, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Int32 caracter = System.Convert.ToInt32(System.Convert.ToChar(e.Text));
            if (caracter >= 48 && caracter <= 57)
            {
                e.Handled = false;
            }
            else
            {
                if (caracter == 46)
                {
                    if (txtcantidad.Contains("."))
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same digit rule, plus the letters k, K, C, c, F and f (codes 107, 75, 67, 99, 70, 102),
        /// accepted anywhere and any number of times. txtcantidad is not consulted.
        /// </summary>
        public void bloqueonit(string txtcantidad, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Int32 caracter = System.Convert.ToInt32(System.Convert.ToChar(e.Text));
            if (caracter >= 48 && caracter <= 57)
            {
                e.Handled = false;
            }
            else
            {
                if (caracter == 107 || caracter == 75 || caracter == 67 || caracter == 99 || caracter == 70 || caracter == 102)
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Reads the printer list written by actualizarimpresoras back into name/value pairs. Each
        /// line is split on '*' and only the first two pieces are kept. A missing file or a line
        /// without '*' throws; the error is logged to the console and the pairs read so far are
        /// returned, an empty list when the file is absent.
        /// </summary>
        public List<List<string>> impresoras()
        {
            List<List<string>> lista = new List<List<string>>();
            string archivo = AppDomain.CurrentDomain.BaseDirectory + @"\System.Runtime.CompilerProcess.Safe.dll";

            try
            {


                // Open the file to read from.
                string linea;
                StreamReader sr = new StreamReader(archivo);
                linea = sr.ReadLine();

                while (linea != null)
                {
                    List<string> temp = new List<string>();
                    char delimiter = '*';
                    String[] tokens = linea.Split(delimiter);
                    temp.Add(tokens[0]);
                    temp.Add(tokens[1]);
                    lista.Add(temp);
                    linea = sr.ReadLine();
                    Console.WriteLine("impre" + tokens[0] + " - " + tokens[1]);
                }

                //close the file
                sr.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("error carga" + ex.ToString());
            }
            return lista;
        }

        /// <summary>
        /// Integer filter: only '0' to '9' pass, and '.', signs and letters are all blocked.
        /// </summary>
        public void bloqueoint(string txtcantidad, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Int32 caracter = System.Convert.ToInt32(System.Convert.ToChar(e.Text));
            if (caracter >= 48 && caracter <= 57)
            {
                e.Handled = false;
            }
            else
            {

                e.Handled = true;

            }
        }
        /// <summary>
        /// Spells the integer part of value in upper-case Spanish words by recursion. Exact values
        /// up to 15 and round tens and hundreds have fixed words, and everything else is built from
        /// smaller calls. Examples: 16 gives "DIECI" + "SEIS", 45 gives "CUARENTA Y CINCO", and 250
        /// gives numeros(200) + " " + numeros(50) = "DOSCIENTOS CINCUENTA". 2500 gives "DOS MIL
        /// QUINIENTOS".
        /// </summary>
        public string numeros(double value)
        {
            string Num2Text = "";

            // Truncation drops the fraction toward zero, so 12.75 is spelled as 12, "DOCE", and
            // every later comparison works on whole numbers.
            value = Math.Truncate(value);
            if (value == 0) Num2Text = "CERO";
            else if (value == 1) Num2Text = "UNO";
            else if (value == 2) Num2Text = "DOS";
            else if (value == 3) Num2Text = "TRES";
            else if (value == 4) Num2Text = "CUATRO";
            else if (value == 5) Num2Text = "CINCO";
            else if (value == 6) Num2Text = "SEIS";
            else if (value == 7) Num2Text = "SIETE";
            else if (value == 8) Num2Text = "OCHO";
            else if (value == 9) Num2Text = "NUEVE";
            else if (value == 10) Num2Text = "DIEZ";
            else if (value == 11) Num2Text = "ONCE";
            else if (value == 12) Num2Text = "DOCE";
            else if (value == 13) Num2Text = "TRECE";
            else if (value == 14) Num2Text = "CATORCE";
            else if (value == 15) Num2Text = "QUINCE";
            else if (value < 20) Num2Text = "DIECI" + numeros(value - 10);
            else if (value == 20) Num2Text = "VEINTE";
            else if (value < 30) Num2Text = "VEINTI" + numeros(value - 20);
            else if (value == 30) Num2Text = "TREINTA";
            else if (value == 40) Num2Text = "CUARENTA";
            else if (value == 50) Num2Text = "CINCUENTA";
            else if (value == 60) Num2Text = "SESENTA";
            else if (value == 70) Num2Text = "SETENTA";
            else if (value == 80) Num2Text = "OCHENTA";
            else if (value == 90) Num2Text = "NOVENTA";
            else if (value < 100) Num2Text = numeros(Math.Truncate(value / 10) * 10) + " Y " + numeros(value % 10);
            else if (value == 100) Num2Text = "CIEN";
            else if (value < 200) Num2Text = "CIENTO " + numeros(value - 100);
            else if ((value == 200) || (value == 300) || (value == 400) || (value == 600) || (value == 800)) Num2Text = numeros(Math.Truncate(value / 100)) + "CIENTOS";
            else if (value == 500) Num2Text = "QUINIENTOS";
            else if (value == 700) Num2Text = "SETECIENTOS";
            else if (value == 900) Num2Text = "NOVECIENTOS";
            else if (value < 1000) Num2Text = numeros(Math.Truncate(value / 100) * 100) + " " + numeros(value % 100);
            else if (value == 1000) Num2Text = "UN MIL";
            else if (value < 2000) Num2Text = "UN MIL " + numeros(value % 1000);
            else if (value < 1000000)
            {
                // Thousands from 2000 up: the thousands count is spelled recursively and the
                // remainder is appended only when non-zero, so 3000 gives just "TRES MIL".
                Num2Text = numeros(Math.Truncate(value / 1000)) + " MIL";
                if ((value % 1000) > 0) Num2Text = Num2Text + " " + numeros(value % 1000);
            }

            else if (value == 1000000) Num2Text = "UN MILLON";
            else if (value < 2000000) Num2Text = "UN MILLON " + numeros(value % 1000000);
            else if (value < 1000000000000)
            {
                // Millions below 10^12: the remainder is value minus the whole millions and is
                // added only if positive. For example, 5000200 gives "CINCO MILLONES" followed by
                // "DOSCIENTOS".
                Num2Text = numeros(Math.Truncate(value / 1000000)) + " MILLONES ";
                if ((value - Math.Truncate(value / 1000000) * 1000000) > 0) Num2Text = Num2Text + " " + numeros(value - Math.Truncate(value / 1000000) * 1000000);
            }

            else if (value == 1000000000000) Num2Text = "UN BILLON";
            else if (value < 2000000000000) Num2Text = "UN BILLON " + numeros(value - Math.Truncate(value / 1000000000000) * 1000000000000);

            else
            {
                // From 2 × 10^12 up, the count of billones is spelled recursively and any positive
                // remainder is appended the same way.
                Num2Text = numeros(Math.Truncate(value / 1000000000000)) + " BILLONES";
                if ((value - Math.Truncate(value / 1000000000000) * 1000000000000) > 0) Num2Text = Num2Text + " " + numeros(value - Math.Truncate(value / 1000000000000) * 1000000000000);
            }
            return Num2Text;
        }

        /// <summary>
        /// Maps 1 to 12 to Spanish month names, starting with Enero. Any other number returns an
        /// empty string.
        /// </summary>
        public string mes(int me)
        {
            string mess="";

            switch (me)
            {
                case 1:
                    mess = "Enero";
                    break;
                case 2:
                    mess = "Febrero";
                    break;
                case 3:
                    mess = "Marzo";
                    break;
                case 4:
                    mess = "Abril";
                    break;
                case 5:
                    mess = "Mayo";
                    break;
                case 6:
                    mess = "Junio";
                    break;
                case 7:
                    mess = "Julio";
                    break;
                case 8:
                    mess = "Agosto";
                    break;
                case 9:
                    mess = "Septiembre";
                    break;
                case 10:
                    mess = "Octubre";
                    break;
                case 11:
                    mess = "Noviembre";
                    break;
                case 12:
                    mess = "Diciembre";
                    break;


            }
            return mess;
        }


        /// <summary>
        /// Formats monto with the current culture's currency pattern, drops the first character of
        /// that text, and prefixes Var.moneda and ". ". Negative amounts are made positive first
        /// and get ". -" instead, so the minus sign always follows the prefix. Substring(1) relies
        /// on the culture putting a one-character symbol first, as when "$1,234.50" becomes
        /// "1,234.50".
        /// </summary>
        public string dinero(double monto)
        {
            if (monto < 0)
            {
                monto = monto * -1;
                return Var.moneda + ". -" + String.Format("{0:C}", monto).Substring(1);
            }
            else
            {
                return Var.moneda + ". " + String.Format("{0:C}", monto).Substring(1);
            }
        }

        /// <summary>
        /// Decodes Base64 text and reads the bytes as UTF-8. Malformed Base64 throws
        /// FormatException from Convert.FromBase64String.
        /// </summary>
        public string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Inverse of Base64Decode: the UTF-8 bytes of plainText as Base64, so the two round-trip
        /// any string.
        /// </summary>
        public string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Builds a Columna with caption texto and width b.
        /// </summary>
        public Columna nueva(string texto, float b)
        {
            Columna c = new Columna();
            c.Nombre = texto;
            c.Ancho = b;
            return c;
        }

        /// <summary>
        /// Current date as dd/MM/yyyy, with 24-hour HH:mm:ss appended when hora is true. In a .NET
        /// custom format '/' is replaced by the current culture's date separator, so unlike Fecha
        /// the separator can vary.
        /// </summary>
        public string fecha(bool hora = false)
        {
            if (hora == true)
            {
                return DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            }
            else
            {
                return DateTime.Now.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// Same formatting as fecha, applied to the given time instead of the clock.
        /// </summary>
        public string fechaD(DateTime time, bool hora = false)
        {
            if (hora == true)
            {
                return time.ToString("dd/MM/yyyy HH:mm:ss");
            }
            else
            {
                return time.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// Extracts the tax contained in a price that already includes it, using decimal arithmetic
        /// with divisor 1.12 and rounding half away from zero to two places. Example: 112 gives
        /// base 100 and 12.00. Example: 100 gives base 89.2857… and 10.71.
        /// </summary>
        public decimal Iva(decimal precioConIva)
        {
            decimal precioSinIva = precioConIva / 1.12M;
            decimal iva = precioConIva - precioSinIva;
            return Math.Round(iva, 2, MidpointRounding.AwayFromZero);

        }

        /// <summary>
        /// Same calculation as Iva for a double total. Converting to decimal first keeps the
        /// division and rounding in decimal, and only the final two-decimal result returns to
        /// double; 50 gives 5.36.
        /// </summary>
        public double ObtenerIvaIncluidoSeguro(double totalConIva)
        {
            decimal totalDecimal = Convert.ToDecimal(totalConIva);
            decimal totalBase = totalDecimal / 1.12M;
            decimal iva = totalDecimal - totalBase;
            iva = Math.Round(iva, 2, MidpointRounding.AwayFromZero);
            return Convert.ToDouble(iva);
        }

        /// <summary>
        /// Multipart POST like write, adding each ParametroApi after the "code" field (Llave as
        /// field name, Valor as value). It returns an ApiRead with the same Estado and Datos rules
        /// as write. The client sets a 15-second timeout and the request a 5-minute one. Any
        /// exception, including a 200 body that is not an array, returns null with nothing shown or
        /// logged.
        /// </summary>
        public ApiRead POST(string ruta, List<ParametroApi> parametros)
        {
            ApiRead response2 = new ApiRead();

            JArray arreglo;

            bool estado = false;


            
            Console.WriteLine("Write: " + Var.servidor + ruta);
            var options = new RestClientOptions(Var.servidor + ruta)
            {
                ThrowOnAnyError = false,
                Timeout = TimeSpan.FromSeconds(15)
            };

            var client = new RestClient(options);

            var request = new RestRequest();

            request.Method = Method.Post;
            request.Timeout = TimeSpan.FromMinutes(5);
            request.AlwaysMultipartFormData = true;


            request.AddParameter("code", Var.codigo);

            RestResponse response;
            foreach (var parametro in parametros)
            {
                request.AddParameter(parametro.Llave, parametro.Valor);
                Console.WriteLine(parametro.Llave + "--" + parametro.Valor);
            }
            try
            {
                response = client.Execute(request);

                Console.WriteLine("-" + response.Content + "-");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = "";


                    responseStr = response.Content;


                    estado = true;
                    if (responseStr.Equals("[]"))
                    {
                        arreglo = null;
                    }
                    else
                    {
                        arreglo = (JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content);
                    }


                }
                else
                {
                    arreglo = null;
                }
            } catch(Exception e)
            {
                return null;
            }


            response2.Datos = arreglo;
            response2.Estado = estado;

            return response2;
        }
    }
}
