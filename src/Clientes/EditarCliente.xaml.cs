
/*
 * Edits an existing ECliente or adds a new one, depending on update, and sends the form to
 * clientes/updateclientes.php on one of two BackgroundWorkers. The caller must set cliente before
 * the control loads, because UserControl_Loaded copies its fields into the text boxes and
 * btcliente_Click reads cliente.IdCliente. On a click, comprobar validates the form, the values
 * are written back into cliente, and name/value pairs are sent with a tipo of "2" for update or
 * "1" for add. When a reply entry carries resultado "bien", resultado becomes true and the
 * RootDialog host closes.
 */
using MaterialDesignThemes.Wpf;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SYNORIO.Utilidades;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;

namespace SYNORIO.Clientes
{
    /// <summary>
    /// Lógica de interacción para EditarCliente.xaml
    /// </summary>
    public partial class EditarCliente : UserControl
    {
        /// <summary>
        /// Must be non-null before Loaded fires and before the button is clicked. Its fields are
        /// overwritten from the form on every click that passes validation, before the server has
        /// answered.
        /// </summary>
        public ECliente cliente;

        private string idcliente = "";

        private Conexion bases = new Conexion();

        private BackgroundWorker ActualizarClientes = new BackgroundWorker();

        private BackgroundWorker AgregarClientes = new BackgroundWorker();

        /// <summary>
        /// When true, the click sends tipo "2" through ActualizarClientes; when false, it sends
        /// tipo "1" through AgregarClientes, and Loaded relabels the button.
        /// </summary>
        public bool update = false;

        /// <summary>
        /// Becomes true only when a reply entry has resultado equal to "bien"; nothing in this
        /// control sets it back to false.
        /// </summary>
        public bool resultado = false;

        public EditarCliente()
        {
            InitializeComponent();
            ActualizarClientes.DoWork += Cargar_ActualizarProceso;
            ActualizarClientes.RunWorkerCompleted += Cargar_ActualizarFin;
            AgregarClientes.DoWork += Cargar_AgregarProceso;
            AgregarClientes.RunWorkerCompleted += Cargar_AgregarFin;
        }

        private void Cargar_ActualizarProceso(Object sender, DoWorkEventArgs e)
        {
            Lectura read = bases.write("clientes/updateclientes.php", (List<List<String>>)e.Argument);

            e.Result = read;
        }

        /// <summary>
        /// Any exception is swallowed, including a failed request surfacing when e.Result is read.
        /// The progress bar is hidden after the try either way, and the dialog stays open unless
        /// the server answered "bien".
        /// </summary>
        private void Cargar_ActualizarFin(Object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura read = (Lectura)e.Result;
                if (read != null)
                {
                    if (read.Datos != null)
                    {
                        for (var i = 0; i < ((Newtonsoft.Json.Linq.JContainer)read.Datos).Count; i++)
                        {
                            dynamic resp = JsonConvert.DeserializeObject(read.Datos[i].ToString());
                            string res = resp["resultado"].ToString();
                            // Only the exact text "bien" counts as success; any other value leaves
                            // resultado unchanged and the dialog open.
                            if (res.Equals("bien"))
                            {
                                resultado = true;
                                DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            carga.Visibility = Visibility.Collapsed;

        }

        private void Cargar_AgregarProceso(Object sender, DoWorkEventArgs e)
        {
            // Uses the same endpoint as the update path; the two requests differ only in the value
            // of the tipo pair.
            Lectura read = bases.write("clientes/updateclientes.php", (List<List<String>>)e.Argument);

            e.Result = read;
        }

        /// <summary>
        /// Mirrors Cargar_ActualizarFin: a "bien" entry sets resultado and closes RootDialog,
        /// errors are swallowed, and the bar is hidden afterwards.
        /// </summary>
        private void Cargar_AgregarFin(Object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura read = (Lectura)e.Result;
                if (read != null)
                {
                    if (read.Datos != null)
                    {
                        for (var i = 0; i < ((Newtonsoft.Json.Linq.JContainer)read.Datos).Count; i++)
                        {
                            dynamic resp = JsonConvert.DeserializeObject(read.Datos[i].ToString());
                            string res = resp["resultado"].ToString();
                            if (res.Equals("bien"))
                            {
                                resultado = true;
                                Console.WriteLine(resultado.ToString() + "sdsa");
                                DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            carga.Visibility = Visibility.Collapsed;

        }

        private void btcliente_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int comp = comprobar();
                if (comp == 0)
                {
                    string FechaSistema = DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day;

                    List<List<string>> widgets = new List<List<string>>();
                    List<string> idclientes = new List<string>() { "idcliente", cliente.IdCliente.ToString() };
                    List<string> nombres = new List<string>() { "nombre", txtnombre.Text };
                    // cliente is updated from the form before the request, so the caller's object
                    // holds the new values even if the server rejects them.
                    cliente.Nombre = txtnombre.Text;
                    List<string> nits = new List<string>() { "nit", txtnit.Text };
                    cliente.Nit = txtnit.Text;
                    List<string> direccions = new List<string>() { "direccion", txtdireccion.Text };
                    cliente.Direccion = txtdireccion.Text;
                    List<string> correos = new List<string>() { "correo", txtcorreo.Text };
                    List<string> telefonos = new List<string>() { "telefono", txttelefono.Text };
                    cliente.Correo = txtcorreo.Text;
                    cliente.Telefono = txttelefono.Text;
                    List<string> fechas = new List<string>() { "fecha", FechaSistema };
                    // Created holding only its name; the value is appended below once update is
                    // checked. Because widgets holds a reference to this list, the value still
                    // reaches the request.
                    List<string> tipos = new List<string>() { "tipo" };
                    widgets.Add(idclientes);
                    widgets.Add(nombres);
                    widgets.Add(nits);
                    widgets.Add(direccions);
                    widgets.Add(correos);
                    widgets.Add(fechas);
                    widgets.Add(tipos);
                    widgets.Add(telefonos);

                    carga.Visibility = Visibility.Visible;
                    if (update)
                    {
                        tipos.Add("2");
                        widgets.Add(tipos);
                        // Throws if an earlier update is still running; the empty catch below then
                        // ignores the click.
                        ActualizarClientes.RunWorkerAsync(widgets);
                    }
                    else
                    {
                        tipos.Add("1");
                        widgets.Add(tipos);
                        AgregarClientes.RunWorkerAsync(widgets);
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Each empty field shows its own message through men, and res ends as the code of the last
        /// failing check; for example, empty nombre and direccion give 3. correo and telefono are
        /// not required.
        /// </summary>
        private int comprobar()
        {
            int res = 0;
            if (txtnombre.Text.Equals(""))
            {
                men("Ingresa un nombre");
                res = 1;
            }
            if (txtnit.Text.Equals(""))
            {
                men("Ingresa un nit");
                res = 2;
            }
            if (txtdireccion.Text.Equals(""))
            {
                men("Ingresa una direccion");
                res = 3;
            }

            return res;
        }

        private void txtnit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Runs before input reaches the box, letting bases.bloqueonit act on the current nit
            // text and the pending input.
            bases.bloqueonit(txtnit.Text, e);
        }

        private void txttelefono_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same preview hook for the phone box, handled by bases.bloqueoint.
            bases.bloqueoint(txttelefono.Text, e);
        }

        /// <summary>
        /// Shows the message on the ClienteDialog host. It is async void and not awaited, so
        /// comprobar returns before the message is dismissed, and any failure to open the dialog is
        /// swallowed.
        /// </summary>
        private async void men(string mensaje)
        {
            try
            {
                Utilidades.Mensaje mens = new Utilidades.Mensaje(2, mensaje);
                var dialog = await DialogHost.Show(mens, "ClienteDialog");
            }
            catch (Exception ex)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            idcliente = cliente.IdCliente.ToString();
            txtnombre.Text = cliente.Nombre;
            txtnit.Text = cliente.Nit;
            txtcorreo.Text = cliente.Correo;
            txttelefono.Text = cliente.Telefono;
            txtdireccion.Text = cliente.Direccion;
            // When update is true, the button keeps its existing label.
            if (!update)
            {
                btcliente.Content = "Agregar Cliente";
            }
        }
    }
}
