/*
 * A WPF login window takes a nit, a user name and a password and sends them as a query string to a
 * login endpoint on a background worker through Conexion.leer. On success it fills the shared
 * static Var fields with the session data. On load it tries to read saved credentials (base64 of
 * JSON) from a file in the application directory and logs in automatically. After a good login it
 * compares the server version with version.dat. If they differ it downloads an updater, starts it
 * and shuts down; otherwise it starts the permissions worker. Failures show a message in the
 * snackbar and hide the loading indicator.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using SYNORIO.Entidades;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace SYNORIO.Utilidades
{
    /// <summary>
    /// Lógica de interacción para Login.xaml
    /// </summary>
    public partial class Login : Window
    {
        /// <summary>
        /// Set to true when the login comes from saved credentials, so a successful login doesn't
        /// call guardar to write the same data back.
        /// </summary>
        bool auto = false;
        /// <summary>
        /// Path prefix for the endpoint, giving requests such as "login/login.php?...".
        /// </summary>
        string prefijo = "login/";
        /// <summary>
        /// Used on the worker thread (leer) and on the UI thread (impresoras).
        /// </summary>
        Conexion bases = new Conexion();
        /// <summary>
        /// RunWorkerAsync throws if the worker is still busy; iniciar swallows that, so pressing
        /// Enter again during a login attempt is ignored.
        /// </summary>
        BackgroundWorker CargarLogin = new BackgroundWorker();
        BackgroundWorker CargarPermisos = new BackgroundWorker();
        public Login()
        {
            InitializeComponent();
            // Empties the shared lists before a new session fills them.
            Var.usuarios.Clear();
            Var.categorias.Clear();
            Var.marcas.Clear();
            Var.proveedores.Clear();
            Var.permisosmodulos.Clear();
            Var.permisosventas.Clear();
            Var.permisosinventario.Clear();
            Var.permisosinformes.Clear();
            // Handlers are attached once, in the constructor, so each completion runs a single
            // time per window.
            CargarLogin.DoWork += Cargar_LoginProceso;
            CargarLogin.RunWorkerCompleted += Cargar_LoginFin;
            CargarPermisos.DoWork += Cargar_PermisosProceso;
            CargarPermisos.RunWorkerCompleted += Cargar_PermisosFin;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // "F2" gives two decimals, for example 1.5 becomes "1.50", with the current culture's
            // separator.
            lbversion.Content = "Version " + Var.version.ToString("F2");
            // Clears the session code so no earlier value is appended to later requests.
            Var.codigo = "";
            Var.code = "";
            txtnit.Focus();
            string autoini = "";
            try
            {
                string line;
                // Only the last line read is kept. If the file is missing, the exception is
                // swallowed and the window waits for manual input.
                StreamReader file = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"\System.Runtime.CompilerUpdate.Unsafe.dll");
                while ((line = file.ReadLine()) != null)
                {
                    autoini = line;
                }

                file.Close();
                // The line is expected to be what guardar writes, which is UTF-8 JSON encoded as
                // base64. Bad content throws and is ignored.
                byte[] base64EncodedBytes = Convert.FromBase64String(autoini);
                string text = Encoding.UTF8.GetString(base64EncodedBytes);
                Entidades.Clases.E_L_Autoinicio datos = JsonConvert.DeserializeObject<Entidades.Clases.E_L_Autoinicio>(text);
                autoinicio(datos.Nit, datos.Usuario, datos.Password);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Fills the fields as if the user had typed them, then follows the same path as a manual
        /// login.
        /// </summary>
        private void autoinicio(string nit, string user, string pass)
        {
            auto = true;
            txtusuario.Text = user;
            txtnit.Text = nit;
            txtpassword.Password = pass;
            iniciar();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is pressed, so the catch keeps a stray
                // event from crashing the window.
                DragMove();
            }
            catch (Exception)
            {

            }
        }

        private void txtusuario_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtpassword.Focus();
            }
        }

        private void btcerrar_Click(object sender, RoutedEventArgs e)
        {
            App.Current.Shutdown();
        }

        private void txtusuario_GotFocus(object sender, RoutedEventArgs e)
        {
            SnackbarOne.IsActive = false;
        }

        private void txtpassword_GotFocus(object sender, RoutedEventArgs e)
        {
            SnackbarOne.IsActive = false;
        }

        private void txtmos_GotFocus(object sender, RoutedEventArgs e)
        {
            SnackbarOne.IsActive = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            iniciar();
        }

        private void txtpassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                iniciar();
            }
        }

        private void txtmos_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                iniciar();
            }
        }

        private void SnackbarOne_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SnackbarOne.IsActive = false;
        }

        private void SnackbarOne_LostFocus(object sender, RoutedEventArgs e)
        {
            SnackbarOne.IsActive = false;
        }

        /// <summary>
        /// Clears the user and password but keeps the nit, and puts focus back on the user field.
        /// </summary>
        private void SnackbarMessage_ActionClick(object sender, RoutedEventArgs e)
        {
            txtusuario.Text = "";
            txtpassword.Password = "";
            txtusuario.Focus();
            SnackbarOne.IsActive = false;
        }

        private void iniciar()
        {
            try
            {
                // Only "" or a single space is rejected, so "  " passes. The nit is not checked.
                if (txtpassword.Password.Equals("") || txtpassword.Password.Equals(" ") || txtusuario.Text.Equals("") || txtusuario.Text.Equals(" "))
                {
                    SnackbarOne.IsActive = true;
                }
                else
                {
                    carga.Visibility = Visibility.Visible;
                    string password = "";
                    string usuario = "";
                    string nit = "";
                    // Percent-encoding keeps characters such as & or = from breaking the query,
                    // for example "a&b" becomes "a%26b".
                    password = Uri.EscapeDataString(txtpassword.Password);
                    usuario = Uri.EscapeDataString(txtusuario.Text);
                    nit = Uri.EscapeDataString(txtnit.Text);
                    // The URL travels to the worker as e.Argument, for example
                    // "login/login.php?usuario=ana&password=x&nit=900".
                    CargarLogin.RunWorkerAsync(prefijo + "login.php?usuario=" + usuario + "&password=" + password + "&nit=" + nit);
                }
            }
            catch (Exception)
            {
            }

        }
        private void Cargar_LoginProceso(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread, so it only builds the Reader and touches no controls.
            Reader r = bases.leer((string)e.Argument);
            e.Result = r;
        }
        private void Cargar_LoginFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If DoWork threw, reading e.Result rethrows, and the outer catch shows "Error de
                // Conexion".
                Reader r = (Reader)e.Result;
                if (r.Estado)
                {
                    // The response is a JSON array and only its first element is used. An empty
                    // array throws, which ends in the connection-error message.
                    List<Entidades.L_Login> dc = JsonConvert.DeserializeObject<List<Entidades.L_Login>>(r.Data);
                    if (dc[0].Resultado)
                    {
                        Var.idusuario = dc[0].IdUsuario;
                        // Var.code holds a ready query fragment such as "&code=XYZ" to append to
                        // later requests, while Var.codigo keeps the raw value.
                        Var.code = "&code=" + dc[0].Codigo;
                        Var.codigo = dc[0].Codigo;
                        Var.nivel = dc[0].Nivel;
                        Var.nombreusuario = dc[0].Nombre;
                        Var.idtienda = dc[0].IdTienda.ToString();
                        Var.impresorasprede = bases.impresoras();
                        Var.tipo = dc[0].Tipo;
                        // IsChecked is a nullable bool, hence the comparison with true.
                        // Credentials are saved only for a manual login with the toggle on.
                        if (tbrec.IsChecked == true)
                        {
                            if (!auto)
                                guardar(txtnit.Text, txtusuario.Text, txtpassword.Password);
                        }
                        bool up = update(dc[0].Version);
                        if (up)
                        {
                            // The message only informs the user. The download runs synchronously
                            // on the UI thread, and the server version is passed to the updater as
                            // its argument.
                            Uri uri = new Uri("https://pos-vendor.example/software/updater.exe");
                            MessageBoxResult message = MessageBox.Show("Hay un actualizacion disponible,se descargara automaticamente!", "Actualizacion disponible!", MessageBoxButton.OK, MessageBoxImage.Warning);
                            string url = AppDomain.CurrentDomain.BaseDirectory + @"\updater.exe";
                            using (WebClient wc = new WebClient())
                            {
                                wc.DownloadFile(uri, url);
                            }
                            Process.Start(url, dc[0].Version);
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            // The permissions worker starts only when no update is needed.
                            CargarPermisos.RunWorkerAsync();

                        }
                    }
                    else
                    {
                        // The "Inactivo" code marks an unpaid service, so it gets its own message
                        // instead of the credentials error.
                        if (dc[0].Codigo.Equals("Inactivo"))
                        {
                            snack.Content = "Servicio Inactivo por falta de Pago";
                            SnackbarOne.IsActive = true;
                            carga.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            snack.Content = "Credenciales Incorrectas";
                            SnackbarOne.IsActive = true;
                            carga.Visibility = Visibility.Hidden;
                        }

                    }
                }
                else
                {
                    // An empty answer is treated as wrong credentials; any other failure is shown
                    // as a connection error.
                    if (r.Vacio)
                    {
                        snack.Content = "Credenciales Incorrectas";
                        SnackbarOne.IsActive = true;
                        carga.Visibility = Visibility.Hidden;

                    }
                    else
                    {
                        snack.Content = "Error de Conexion";
                        SnackbarOne.IsActive = true;
                        carga.Visibility = Visibility.Hidden;

                    }
                }
            }
            catch (Exception)
            {
                // Parse errors and download failures also land here and show the same connection
                // message.
                snack.Content = "Error de Conexion";
                SnackbarOne.IsActive = true;
                carga.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Returns true when the trimmed first line of version.dat differs from v, which is not
        /// trimmed. For example, "3.1 " against "3.1" gives false. A missing or empty file throws
        /// and also gives true, so the updater runs.
        /// </summary>
        private bool update(string v)
        {
            bool res = false;
            string Path = AppDomain.CurrentDomain.BaseDirectory + @"\version.dat";
            try
            {
                string line;
                StreamReader file = new StreamReader(Path);
                line = file.ReadLine();
                Console.WriteLine(line + " " + v);
                if (!line.Trim().Equals(v))
                {
                    res = true;
                }
                file.Close();

            }
            catch (Exception)
            {
                res = true;
            }

            return res;
        }
        /// <summary>
        /// Delete-then-append leaves exactly one line, which is the last line Window_Loaded reads
        /// back. Any failure is swallowed and the login continues.
        /// </summary>
        private void guardar(string nit, string user, string pass)
        {
            try
            {
                string url = AppDomain.CurrentDomain.BaseDirectory + @"\System.Runtime.CompilerUpdate.Unsafe.dll";
                File.Delete(url);
                Entidades.Clases.E_L_Autoinicio datos = new Entidades.Clases.E_L_Autoinicio()
                {
                    Nit = nit,
                    Usuario = user,
                    Password = pass
                };
                var json = JsonConvert.SerializeObject(datos);
                var plainTextBytes = Encoding.UTF8.GetBytes(json);
                // Stores the JSON of nit, user and password encoded as base64, on one line.
                File.AppendAllLines(url, new[] { Convert.ToBase64String(plainTextBytes) });
            }
            catch (Exception)
            {
            }


        }
    }
}
