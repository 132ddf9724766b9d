/*
 * Lists purchase invoices in a dialog so the user can pick one. On load, a BackgroundWorker
 * fetches rows from the server off the UI thread. The completion handler, which runs back on the
 * UI thread, parses each JSON row into the five-column table behind the grid and then hides the
 * loading indicator. Double-clicking a row or pressing the add button copies that row into
 * respuesta and closes the dialog. The caller reads respuesta afterwards, and it stays null if
 * nothing was picked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using System.Windows;
using SYNORIO.Utilidades;
using SYNORIO.Entidades;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using MaterialDesignThemes.Wpf;

namespace SYNORIO.Compras
{
    /// <summary>
    /// Lógica de interacción para CargarFactura.xaml
    /// </summary>
    public partial class CargarFactura : UserControl
    {
        /// <summary>
        /// Backs the grid through its DefaultView; a grid row index is a row index in that view,
        /// sorted or not, which both pick handlers rely on.
        /// </summary>
        DataTable grd1 = new DataTable();
        /// <summary>
        /// Started from UserControl_Loaded. RunWorkerAsync throws if a load is still running, and
        /// that exception is swallowed there.
        /// </summary>
        private BackgroundWorker Cargar = new BackgroundWorker();
        Conexion bases = new Conexion();
        /// <summary>
        /// Holds ID, Proveedor, Factura, Fecha and Monto in that order, where Monto is the text
        /// formatted by bases.dinero rather than a raw number.
        /// </summary>
        public List<string> respuesta = null;

        public CargarFactura()
        {
            InitializeComponent();
            grd1.Columns.Add("ID");
            grd1.Columns.Add("Proveedor");
            grd1.Columns.Add("Factura");
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Monto");
            grid1.ItemsSource = grd1.DefaultView;
            Cargar.DoWork += Cargar_Proceso;
            Cargar.RunWorkerCompleted += Cargar_Fin;
        }
        #region CargarHijos
        private void Cargar_Proceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so it must not touch UI elements; its result reaches
            // Cargar_Fin only through e.Result.
            Lectura read = bases.read("compras/cargarcompras.php?");
            e.Result = read;
        }
        private void Cargar_Fin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If the request threw, reading e.Result rethrows. The outer catch absorbs that
                // and the grid stays empty.
                Lectura resultado = (Lectura)e.Result;
                if (resultado.Datos != null)
                {
                    for (int i = 0; i < resultado.Datos.Count; i++)
                    {
                        // Each item is turned back into text and parsed again. A missing key makes
                        // the ToString calls below throw, which stops the loop but keeps the rows
                        // already added.
                        dynamic fila = JsonConvert.DeserializeObject(resultado.Datos[i].ToString());
                        string id = fila["id"].ToString();
                        string proveedor = fila["proveedor"].ToString();
                        string factura = fila["factura"].ToString();
                        string fechafactura = fila["fechafactura"].ToString();
                        double monto = 0;
                        // A missing or unparsable amount leaves 0, so "abc" is shown as dinero(0).
                        try { monto = double.Parse(fila["monto"].ToString()); } catch (Exception){ }
                        grd1.Rows.Add(id, proveedor, factura, fechafactura, bases.dinero(monto));
                    }
                }
                else
                {
                    Console.WriteLine("error");
                }
            }
            catch (Exception) { }
            // Kept outside the try so the loading indicator hides even when parsing fails.
            carga.Visibility = Visibility.Collapsed;
        }
        #endregion


        #region BotonesSaliendo
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Cargar.RunWorkerAsync();
            }
            catch (Exception) { }
        }
        private void grid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when no row is selected.
                if (!(grid1.SelectedIndex < 0))
                {
                    respuesta = new List<string>();
                    DataRow fila = grd1.DefaultView[grid1.SelectedIndex].Row;
                    respuesta.Add(fila.ItemArray[0].ToString());
                    respuesta.Add(fila.ItemArray[1].ToString());
                    respuesta.Add(fila.ItemArray[2].ToString());
                    respuesta.Add(fila.ItemArray[3].ToString());
                    respuesta.Add(fila.ItemArray[4].ToString());
                    // "RootDialog" is the command parameter, which DialogHost returns as the
                    // dialog's result. btcerrar is the element the command routes from up to the
                    // host.
                    DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Picks the selected row the same way as the double-click handler, but also shows an error
        /// message when no row is selected.
        /// </summary>
        private async void btagregar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(grid1.SelectedIndex < 0))
                {
                    respuesta = new List<string>();
                    DataRow fila = grd1.DefaultView[grid1.SelectedIndex].Row;
                    respuesta.Add(fila.ItemArray[0].ToString());
                    respuesta.Add(fila.ItemArray[1].ToString());
                    respuesta.Add(fila.ItemArray[2].ToString());
                    respuesta.Add(fila.ItemArray[3].ToString());
                    respuesta.Add(fila.ItemArray[4].ToString());
                    DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
                }
                else
                {
                    bases.mensajelibre(Mensajes.ERROR, "Selecciona una fila antes", "F1");
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
