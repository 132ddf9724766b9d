/*
 * Collects a vale's detail, amount and supplier and posts them with today's date to
 * cierre/agregarvale.php on a BackgroundWorker. If the server replies with data, it closes the
 * RootDialog host. The click handler validates the input, shows the carga progress bar and starts
 * the worker. The worker thread only makes the request; the completion handler runs back on the UI
 * thread, reads the reply, fills idvale and hides the bar. idvale stays null until a reply
 * carrying data has been handled.
 */
using SYNORIO.Entidades;
using SYNORIO.Utilidades;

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

namespace SYNORIO.Cierre
{
    /// <summary>
    /// Lógica de interacción para Agregar_Vales.xaml
    /// </summary>
    public partial class Agregar_Vales : UserControl
    {
        private Conexion bases = new Conexion();
        private BackgroundWorker Agregar = new BackgroundWorker();
        private string prefijo = "cierre/";
        /// <summary>
        /// For each entry in the reply, this is set to a new two-item list: the server's idvale,
        /// then the amount text. With several entries, only the list from the last one survives.
        /// </summary>
        public List<string> idvale = null;

        public Agregar_Vales()
        {
            InitializeComponent();
            Agregar.DoWork += Cargar_AgregarProceso;
            Agregar.RunWorkerCompleted += Cargar_AgregarFin;
        }


        private void Cargar_AgregarProceso(Object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread, so it touches no controls. The argument is the list built in
            // btagregar_Click; each inner list holds a field name followed by its value.
            Lectura read = bases.write(prefijo + "agregarvale.php", (List<List<String>>)e.Argument);

            e.Result = read;
        }

        private void Cargar_AgregarFin(Object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura read = (Lectura)e.Result;
                // A null reply throws inside the try; the catch then hides the progress bar and
                // shows a message, leaving the dialog open.
                if (read.Datos != null)
                {
                    // Count comes from casting Datos to JContainer, so a reply that is neither a
                    // JSON array nor an object throws here and falls into the catch.
                    for (var i = 0; i < ((Newtonsoft.Json.Linq.JContainer)read.Datos).Count; i++)
                    {
                        // Each entry is turned back into text and parsed again so that its fields
                        // can be read by name.
                        dynamic resp = JsonConvert.DeserializeObject(read.Datos[i].ToString());
                        idvale = new List<string>();
                        idvale.Add(resp["idvale"].ToString());
                        idvale.Add(txtmonto.Text);
                    }
                    carga.Visibility = Visibility.Collapsed;
                    DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
                }
                else
                {
                    carga.Visibility = Visibility.Collapsed;
                    bases.mensajelibre(2, "No se pudo agregar el vale", "Vale");
                }
            }
            catch (Exception ex)
            {
                carga.Visibility = Visibility.Collapsed;
                bases.mensajelibre(2, "No se pudo agregar el vale", "Vale");
            }
        }

        private void txtproveedor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                txtmonto.Focus();
            }
        }

        private void txtmonto_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                txtmonto.Focus();
            }
        }

        private void txtmonto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Runs before the typed text reaches the box, so bases.bloqueodecimal sees both the
            // current amount and the pending input and can act on the event before the text
            // changes.
            bases.bloqueodecimal(txtmonto.Text, e);
        }

        private void btagregar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int comp = comprobar();
                if (comp == 0)
                {
                    // Month and day are not zero-padded, so the fifth day of the third month gives
                    // a string ending in "-3-5".
                    string FechaSistema = DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day;

                    List<string> detalles = new List<string>() { "detalle", txtdetalle.Text };
                    List<string> montos = new List<string>() { "monto", txtmonto.Text };
                    List<string> proveedor = new List<string>() { "proveedor", txtproveedor.Text };
                    List<string> fechas = new List<string>() { "fecha", FechaSistema };
                    // The pairs are sent in this order: detalle, monto, proveedor, fecha. detalle
                    // goes out even when empty, because comprobar does not check it.
                    List<List<string>> widgets= new List<List<string>>() { detalles, montos, proveedor, fechas };

                    carga.Visibility = Visibility.Visible;
                    // RunWorkerAsync throws if the worker is still busy from an earlier click; the
                    // empty catch below swallows that, so such a click does nothing.
                    Agregar.RunWorkerAsync(widgets);

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns 0 when supplier and amount are both filled, 1 when only the supplier is empty,
        /// and 2 whenever the amount is empty. With both empty, the later check overwrites the
        /// earlier one, so only "Ingresa un Monto" is shown.
        /// </summary>
        private int comprobar()
        {
            try
            {
                int res = 0;
                string mensaje = "";
                if (txtproveedor.Text.Equals(""))
                {
                    res = 1;
                    mensaje = "Ingresa un Proveedor";
                }
                if (txtmonto.Text.Equals(""))
                {
                    res = 2;
                    mensaje = "Ingresa un Monto";
                }
                if (res!=0)
                {
                    bases.mensajelibre(2, mensaje,"Vale");
                }

                return res;
            }
            catch (Exception ex)
            {
                return 0;
            }

        }
    }
}
