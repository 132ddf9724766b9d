/*
 * Collects a new customer's data from a form, checks that name and address are filled, and sends
 * the values as name/value pairs to the server on a background worker. The click handler copies
 * the entered values into cliente1 and starts the worker. The worker posts to the update endpoint,
 * and the completion handler, back on the UI thread, reads the response, stores the returned id,
 * sets resultado and closes the enclosing dialog. Code that opened the dialog can read cliente1
 * and resultado after it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para Agregar_Usuario.xaml
    /// </summary>
    public partial class Agregar_Usuario : UserControl
    {
        /// <summary>
        /// Filled in two stages: form values when the button is clicked, then idcliente only after
        /// the server reports success; correo is sent but not kept here.
        /// </summary>
        public ECliente cliente1 = new ECliente();
        public Boolean resultado = false;
        Utilidades.Conexion bases = new Utilidades.Conexion();
        /// <summary>
        /// RunWorkerAsync throws if the worker is still busy; the click handler's catch absorbs
        /// that, so a second click during a save does nothing.
        /// </summary>
        BackgroundWorker AgregarClientes = new BackgroundWorker();
        public Agregar_Usuario()
        {
            InitializeComponent();
            AgregarClientes.DoWork += Cargar_AgregarProceso;
            AgregarClientes.RunWorkerCompleted += Cargar_AgregarFin;
        }

        private void Cargar_AgregarProceso(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread; an exception here shows up as e.Error, and reading e.Result
            // in the completion handler then throws, which that handler's catch swallows.
            Entidades.Lectura leer = bases.write("clientes/updateclientes.php", (List<List<string>>)e.Argument);
            e.Result = leer;
        }

        private void Cargar_AgregarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Entidades.Lectura leer = (Entidades.Lectura)e.Result;
                if (leer != null)
                {
                    if (leer.Datos != null)
                    {
                        // Each Datos entry is turned back into text and parsed as JSON; only an
                        // entry whose resultado is exactly "bien" sets the id and closes the
                        // dialog, so any other response leaves resultado false and the dialog
                        // open.
                        for (int i = 0; i < leer.Datos.Count; i++)
                        {
                            dynamic datosdata = JsonConvert.DeserializeObject(leer.Datos[i].ToString());
                            String reult1 = datosdata["resultado"].ToString();
                            if (reult1.Equals("bien"))
                            {
                                cliente1.idcliente = datosdata["idcliente"].ToString();
                                resultado = true;
                                Console.WriteLine(resultado.ToString()+"sdsa");
                                DialogHost.CloseDialogCommand.Execute("BusCliDialog", btcerrar);
                            }  
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            // Placed outside the try so the loading indicator is hidden whether or not parsing
            // succeeded.
            carga.Visibility = Visibility.Hidden;
        }

        private void btcliente_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (comprobar() == 0)
                {
                    // Month and day are not zero-padded: month 3 and day 5 give "-3-5", not
                    // "-03-05".
                    string date1 = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString();
                    List<List<string>> data = new List<List<string>>();
                    List<string> nombre = new List<string> { "nombre", txtnombre.Text }; cliente1.nombre = txtnombre.Text;
                    List<string> nit = new List<string> { "nit", txtnit.Text }; cliente1.nit = txtnit.Text;
                    List<string> direccion = new List<string> { "direccion", txtdireccion.Text }; cliente1.direccion = txtdireccion.Text;
                    List<string> correo = new List<string> { "correo", txtcorreo.Text };
                    List<string> telefono = new List<string> { "telefono", txttelefono.Text }; cliente1.telefono = txttelefono.Text;
                    List<string> dates = new List<string> { "fecha", date1 };
                    List<string> tipo = new List<string> { "tipo", "1" };

                    // Pairs are sent in this list order, with telefono last even though it is
                    // built before fecha and tipo.
                    data.Add(nombre);
                    data.Add(nit);
                    data.Add(direccion);
                    data.Add(correo);
                    data.Add(dates);
                    data.Add(tipo);
                    data.Add(telefono);
                    carga.Visibility = Visibility.Visible;
                    AgregarClientes.RunWorkerAsync(data);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both checks always run, so with both fields empty two messages are requested and the
        /// result is 3; any non-zero result stops the save.
        /// </summary>
        private int comprobar()
        {
            int res = 0;
            if (txtnombre.Text.Equals(""))
            {
                men("Ingresa un nombre"); res = 1;
            }
            if (txtdireccion.Text.Equals(""))
            {
                men("Ingresa una direccion"); res = 3;
            }
            return res;
        }

        private void txtnit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Passes the text so far and the pending input event to Conexion.bloqueonit, which
            // decides whether the keystroke is accepted.
            bases.bloqueonit(txtnit.Text, e);
        }

        private void txttelefono_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txttelefono.Text, e);
        }

        /// <summary>
        /// async void, so callers do not wait: comprobar returns before the message is shown or
        /// dismissed, and any exception from DialogHost.Show is swallowed.
        /// </summary>
        private async void men(string mensaje)
        {
            try
            {
                Utilidades.Mensaje mens = new Utilidades.Mensaje(2, mensaje);
                await DialogHost.Show(mens, "ClienteDialog");
            }
            catch (Exception)
            { }
        }
    }
}
