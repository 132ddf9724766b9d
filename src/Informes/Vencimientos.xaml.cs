/*
 * Builds a report of products nearing expiry for one store and lets the user export it. Clicking
 * generate checks the store and month inputs, turns the months ahead into an end date, and hands a
 * query to a background worker through the pending-load helper. The worker fetches records off the
 * UI thread, and the completion handler parses each JSON record into a row of the shared grd1
 * table, which the grid displays. The export button passes that same table, with fixed column
 * widths and a title, to an export dialog, so it exports whatever the last load left in the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Interaction logic for Vencimientos.xaml
    /// </summary>
    public partial class Vencimientos : UserControl
    {
        /// <summary>
        /// Shared helper used here for the remote read, the user messages and the export column
        /// definitions.
        /// </summary>
        Utilidades.Conexion bases = new Utilidades.Conexion();
        BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Backing table for grid1. The grid is bound to its DefaultView in the constructor, so
        /// rows added or cleared here show up in the grid directly.
        /// </summary>
        System.Data.DataTable grd1 = new System.Data.DataTable();
        Utilidades.CargaPendiente pendiente = new Utilidades.CargaPendiente();
        public Vencimientos()
        {
            InitializeComponent();
            // Column order must match the object arrays added in Cargar_InformeFin: id, display
            // name, stock, expiry date, purchase price, sale price.
            grd1.Columns.Add("Id");
            grd1.Columns.Add("Producto");
            grd1.Columns.Add("Cantidad");
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Precio Compra");
            grd1.Columns.Add("Venta");
            grid1.ItemsSource = grd1.DefaultView;
            CargarInforme.DoWork += new DoWorkEventHandler(Cargar_InformeProceso);
            CargarInforme.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_InformeFin);
        }

        private void Cargar_InformeProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and only reads. The result travels through e.Result, and
            // the table is filled later in the completion handler.
            Entidades.Lectura data = bases.read(e.Argument.ToString());
            e.Result = data;
        }
        private void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // When another request is waiting, this result is dropped. The progress bar then stays
            // visible for the next load.
            if (pendiente.Relanzar(CargarInforme))
            {
                return;
            }
            try
            {
                // Reading e.Result rethrows any exception from the worker. The catch then skips
                // filling the rest of the grid and shows a message; the progress bar is still
                // hidden below.
                Entidades.Lectura respuesta = (Entidades.Lectura)e.Result;
                // If Datos is null but Estado is true, the grid is left empty and no message is
                // shown.
                if (respuesta.Datos != null)
                {
                    for (int i = 0; i < respuesta.Datos.Count; i++)
                    {
                        // Each item is parsed again as JSON. If a field is missing, the ToString
                        // call on it throws, and the catch below reports the failure.
                        dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(respuesta.Datos[i].ToString());
                        string idp = data["idproducto"].ToString();
                        string cat = data["categoria"].ToString();
                        string p = data["producto"].ToString();
                        string m = data["marca"].ToString();
                        string f = data["fecha_ven"].ToString();
                        string s = data["stock"].ToString();
                        string c = data["compra"].ToString();
                        string d = data["precio"].ToString();
                        string name = "";
                        // The display name depends on the global flags. For example, with only
                        // mostrarcategoria set to 1, categoria "A" and producto "B" show as "A B".
                        if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                        {
                            name = cat + " " + p + " " + m;
                        }
                        else if (Var.mostrarcategoria == 1)
                        {
                            name = cat + " " + p;
                        }
                        else if (Var.mostrarmarca == 1)
                        {
                            name = p + " " + m;
                        }
                        else
                        {
                            name = p;
                        }
                        grd1.Rows.Add(new object[] { idp, name, s, f, c, d });
                    }
                }
                else if (!respuesta.Estado)
                {
                    bases.mensaje(2, "No se pudo cargar el informe");
                }
            }
            catch (Exception)
            {
                bases.mensaje(2, "No se pudo cargar el informe");
            }
            carga.Visibility = Visibility.Collapsed;
        }
        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<PDF.Columna> cols = new List<PDF.Columna>();
                // Export columns follow the same order as grd1's columns, with widths totalling
                // 750.
                cols.Add(bases.nueva("Id", 80));
                cols.Add(bases.nueva("Producto", 300));
                cols.Add(bases.nueva("Cantidad", 90));
                cols.Add(bases.nueva("Fecha", 100));
                cols.Add(bases.nueva("Compra", 90));
                cols.Add(bases.nueva("Venta", 90));
                List<string> datosa = new List<string>();
                datosa.Add("Productos Proximos a Vencerse");
                datosa.Add("De la Tienda " + cmbtiendas.Text);
                Utilidades.Exportacion exportar = new Utilidades.Exportacion(cols, grd1, datosa);
                // Any exception from building or showing the dialog is swallowed without a
                // message.
                await MaterialDesignThemes.Wpf.DialogHost.Show(exportar, "RootDialog");
            }
            catch (Exception)
            {

            }
        }

        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rows are cleared before validation, so a rejected request still empties the
                // previous report.
                grd1.Rows.Clear();
                if (!cmbtiendas.Text.Equals(""))
                {
                    if (!txtanticipacion.Text.Equals(""))
                    {
                        // "0" is sent when no item is selected, even though the combo text is not
                        // empty.
                        string idtienda = "0";
                        ComboBoxItem tag = (ComboBoxItem)cmbtiendas.SelectedItem;
                        if (tag != null)
                        {
                            idtienda = tag.Tag.ToString();
                        }
                        string fecha = mes();
                        carga.Visibility = Visibility.Visible;
                        // The whole query is built here from the store tag, the global category
                        // and brand filters, and the computed end date. A request made while the
                        // worker is still busy is kept and started when the current load
                        // finishes; that load's rows are then discarded.
                        pendiente.Iniciar(CargarInforme, "informes/vencimientos.php?idtienda=" + idtienda + "&categoria=" + Var.categoria + "&marca=" + Var.marca + "&fecha=" + fecha);
                    }
                    else
                    {
                        bases.mensaje(2, "Ingresa los meses a anticipar");
                    }
                }
                else
                {
                    bases.mensaje(2, "Selecciona una tienda antes");
                }
            }
            catch (Exception)
            {
                bases.mensaje(2, "Ingresa un numero valido de meses");
            }
        }
        private string mes()
        {
            string fecha = "";
            int mes = DateTime.Now.Month;
            int yeari = DateTime.Now.Year;
            // Throws on empty or non-numeric text; the caller only checks for empty text, and its
            // catch reports the exception before the worker starts.
            int anticipar = int.Parse(txtanticipacion.Text);
            int result = mes + anticipar;
            if (result > 12)
            {
                // Worked example: in month 11 with 3 months ahead, result is 14. The year rises by
                // (14 - 1) / 12 = 1, and the month becomes (14 - 1) % 12 + 1 = 2. Larger spans
                // also work: a result of 25 adds 2 years and gives month 1.
                yeari += (result - 1) / 12;
                result = (result - 1) % 12 + 1;
                // The month is written without a leading zero, in the form year-month-31.
                fecha = yeari + "-" + result + "-31";
            }
            else
            {
                fecha = yeari + "-" + result + "-31";
            }
            return fecha;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds one item per store in Var.tiendas, with the store id in Tag so btgenerar_Click
            // can read it back.
            foreach(var tien in Var.tiendas)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = tien.Tienda;
                item.Tag = tien.IdTienda;
                cmbtiendas.Items.Add(item);
            }
             // Preselects the first store so a report can be generated without touching the combo.
             cmbtiendas.SelectedIndex = 0;
        }
    }
}
