/*
 * Loads a product report from a server endpoint for a chosen day, month or date range, optionally
 * narrowed by category and brand, and shows it in a grid that can be exported. Loading the control
 * fills the category and brand combo boxes from Var and wires a BackgroundWorker. The generate
 * button builds a query string, and the worker passes it to bases.leer off the UI thread. The
 * completion handler deserializes the JSON reply into the shared productos list that the grid and
 * the export both read, so export always uses the last successful load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using static SYNORIO.Utilidades.Conexion;

namespace SYNORIO.Informes.PProducto
{
    /// <summary>
    /// Lógica de interacción para Muertos.xaml
    /// </summary>
    public partial class Muertos : UserControl
    {
        Utilidades.Conexion bases = new Utilidades.Conexion();
        BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Start and end of the date range returned by the range dialog; the query only reads them
        /// when the range option is checked.
        /// </summary>
        string f1 = "";
        string f2 = "";
        /// <summary>
        /// Backs the grid and is read again by export, so it must be replaced, not just filled,
        /// whenever a load succeeds.
        /// </summary>
        List<Entidades.Clases.InformeMuertos> productos = new List<Entidades.Clases.InformeMuertos>();
        public Muertos()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
            // Setting the picker's Language makes it show and parse dates in the Guatemalan
            // Spanish format.
            var culture = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = culture;
            dpfecha.SelectedDate = DateTime.Now;
            // The worker handlers are attached here, so generating before the control has loaded
            // would start a worker with no DoWork handler.
            CargarInforme.DoWork += Cargar_CargarDetalle;
            CargarInforme.RunWorkerCompleted += Cargar_Fin;
            // The category filter only exists when Var.categoria is 1; otherwise its combo box is
            // hidden and btgenerar_Click never reads it.
            if (Var.categoria == 1)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = "TODAS";
                // Tag 0 marks the "all" entry; btgenerar_Click compares Tag.ToString() with "0"
                // and then leaves the id parameter out.
                item.Tag = 0;
                cmbcategoria.Items.Add(item);
                foreach (var cat in Var.categorias)
                {
                    ComboBoxItem i = new ComboBoxItem();
                    i.Content = cat.categoria;
                    i.Tag = cat.idcategoria;
                    cmbcategoria.Items.Add(i);
                }
                cmbcategoria.SelectedIndex = 0;
            }
            else
            {
                cmbcategoria.Visibility = Visibility.Collapsed;
            }
            if (Var.marca == 1)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = "TODAS";
                item.Tag = 0;
                cmbmarca.Items.Add(item);
                foreach (var cat in Var.marcas)
                {
                    ComboBoxItem i = new ComboBoxItem();
                    i.Content = cat.marca;
                    i.Tag = cat.idMarca;
                    cmbmarca.Items.Add(i);
                }
                cmbmarca.SelectedIndex = 0;
            }
            else
            {
                cmbmarca.Visibility = Visibility.Collapsed;
            }
        }
        private void Cargar_CargarDetalle(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it must not touch controls; the query string arrives
            // through e.Argument.
            var consulta = bases.leer(e.Argument.ToString());
            e.Result = consulta;
        }
        private void Cargar_Fin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result throws if DoWork failed, and that exception lands in the catch
                // below, leaving the grid empty.
                Entidades.Reader consulta= (Entidades.Reader)e.Result;
                if (consulta.Estado)
                {
                    // The reply's Data is a JSON array; a new list replaces productos, and the
                    // grid is rebound to it. When Estado is false, the grid stays as
                    // btgenerar_Click cleared it.
                    productos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Entidades.Clases.InformeMuertos>>(consulta.Data);
                    grddetalles.ItemsSource = productos;
                }
            }
            catch (Exception)
            {
              
            }
            // Runs whether or not the load succeeded, so the loading indicator never stays visible
            // after a request ends.
            carga.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The range option swaps the single date picker for the range button and its label;
        /// unchecking swaps them back.
        /// </summary>
        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
            btrango.Visibility = Visibility.Visible;
            lbrango.Visibility = Visibility.Visible;
            dpfecha.Visibility = Visibility.Collapsed;
        }

        private void rdper_Unchecked(object sender, RoutedEventArgs e)
        {
            btrango.Visibility = Visibility.Collapsed;
            lbrango.Visibility = Visibility.Collapsed;
            dpfecha.Visibility = Visibility.Visible;
        }
        private async void btrango_Click(object sender, RoutedEventArgs e)
        {
            lbrango.Content = "";
            Utilidades.Rango r = new Utilidades.Rango();
            // Waits until the dialog closes and then copies whatever dates the dialog holds;
            // lbrango.Tag keeps the text used in the export header.
            await MaterialDesignThemes.Wpf.DialogHost.Show(r, "RootDialog");
            f1 = r.fecha1;
            f2 = r.fecha2;
            lbrango.Content = "Rango Seleccionado: " + r.fecha11 + "    " + r.fecha22;
            lbrango.Tag = r.fecha11 + "  al  " + r.fecha22;
        }
        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<PDF.Columna> cols = new List<PDF.Columna>();
                cols.Add(bases.nueva("Producto", 60));
                cols.Add(bases.nueva("Ultima Venta", 40));
                List<string> extras = new List<string>();
                extras.Add("Informe de Productos Muertos");
                // Adds one period line per checked option. If no range was ever chosen,
                // lbrango.Tag is null, and the range line ends with nothing after "Informe del".
                if ((bool)rddiario.IsChecked)
                {
                    extras.Add("Informe del " + bases.FechaConvert(false, dpfecha.SelectedDate.Value));
                }
                if ((bool)rdmes.IsChecked)
                {
                    extras.Add("Informe del mes de "+bases.mes( dpfecha.SelectedDate.Value.Month));
                }
                if ((bool)rdper.IsChecked)
                {
                    extras.Add("Informe del " + lbrango.Tag?.ToString());
                }
                // Column names and the Rows.Add argument order must match the cols list above, or
                // the export would pair headers with the wrong values.
                DataTable datos = new DataTable();
                datos.Columns.Add("Producto");
                datos.Columns.Add("Ultima Venta");
                foreach (var det in productos)
                {
                    datos.Rows.Add(det.ProductoFormateado, det.UltimaVenta);
                }
                Utilidades.Exportacion exportar = new Utilidades.Exportacion(cols, datos, extras);
                await MaterialDesignThemes.Wpf.DialogHost.Show(exportar, "RootDialog");
            }
            catch (Exception)
            {

            }
        }
        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            if (CargarInforme.IsBusy)
            {
                return;
            }
            // Day and month queries need a picked date; the range query uses f1 and f2 instead.
            if (((bool)rddiario.IsChecked || (bool)rdmes.IsChecked) && !dpfecha.SelectedDate.HasValue)
            {
                return;
            }
            // Clears the old results before the request, so a failed load leaves an empty grid and
            // not stale rows.
            productos.Clear();
            grddetalles.ItemsSource = null;
            carga.Visibility = Visibility.Collapsed;
            // Always sends the marca and categoria flags. For example, a day query with both flags
            // 0 becomes
            // "informes/productos/muertos.php?marca=0&categoria=0&tipo_filtro=dia&fecha=" followed
            // by the date in yyyy-MM-dd form.
            string metodos = "informes/productos/muertos.php?marca=" + Var.marca.ToString() + "&categoria=" + Var.categoria.ToString();
            if ((bool)rddiario.IsChecked)
            {
                metodos = metodos + "&tipo_filtro=dia&fecha=" + dpfecha.SelectedDate.Value.ToString("yyyy-MM-dd");
            }
            if ((bool)rdmes.IsChecked)
            {
                // The month query sends the month number and the year as separate parameters,
                // taken from the same picked date.
                metodos = metodos + "&tipo_filtro=mes&mes=" + dpfecha.SelectedDate.Value.Month.ToString() + "&year=" +
                dpfecha.SelectedDate.Value.Year.ToString();
            }

            if ((bool)rdper.IsChecked)
            {
                metodos = metodos + "&tipo_filtro=rango&fecha_inicio=" + f1 + "&fecha_fin=" + f2;
            }
            if (Var.categoria == 1)
            {
                var item = (ComboBoxItem)cmbcategoria.SelectedItem;
                // Selecting a real category adds its id; the "TODAS" entry adds nothing, so the
                // server is not filtered by category.
                if (!item.Tag.ToString().Equals("0"))
                {
                    metodos = metodos + "&idcategoria=" + item.Tag.ToString();
                }
            }
            if (Var.marca == 1)
            {
                var item = (ComboBoxItem)cmbmarca.SelectedItem;
                if (!item.Tag.ToString().Equals("0"))
                {
                    metodos = metodos + "&idmarca=" + item.Tag.ToString();
                }
            }
            // RunWorkerAsync throws if a previous request is still running, so a press while
            // busy is ignored above.
            CargarInforme.RunWorkerAsync(metodos);
        }
    }
}
