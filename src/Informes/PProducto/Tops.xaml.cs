/*
 * Builds the best-selling products report. Loading sets the date picker culture, attaches the
 * worker handlers and fills the optional category and brand combos. btgenerar_Click turns the
 * chosen period and filters into a query URL. The BackgroundWorker runs it through Conexion.leer
 * off the UI thread. Cargar_Fin deserializes the JSON into productos and binds the grid.
 * btexportar_Click copies that same list into a DataTable for the export dialog. The range dates
 * f1/f2 and the label text it shows come from btrango_Click.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using SYNORIO.Entidades.Clases;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYNORIO.Informes.PProducto
{
    /// <summary>
    /// Interaction logic for Tops.xaml
    /// </summary>
    public partial class Tops : UserControl
    {
        /// <summary>
        /// One connection helper serves the query and the export helpers nueva, FechaConvert and
        /// mes.
        /// </summary>
        Utilidades.Conexion bases = new Utilidades.Conexion();
        /// <summary>
        /// Runs one query at a time; btgenerar_Click returns while IsBusy, so a click during a load
        /// does nothing.
        /// </summary>
        BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Range start and end exactly as the Rango dialog returns them; both stay empty until a
        /// range has been chosen.
        /// </summary>
        private string f1 = "";
        private string f2 = "";
        /// <summary>
        /// Rows from the last successful load; the grid and the export both read this list.
        /// </summary>
        List<InformeTops> productos = new List<InformeTops>();
        public Tops()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Markup.XmlLanguage xmlLanguage = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = xmlLanguage;
            dpfecha.SelectedDate = DateTime.Now;

            // The handlers are attached here rather than in the constructor, so no query can start
            // before Loaded has run.
            CargarInforme.DoWork += Cargar_CargarDetalle;
            CargarInforme.RunWorkerCompleted += Cargar_Fin;

            // When the category feature is on, the first item "TODAS" has Tag 0, which
            // btgenerar_Click reads as no filter and leaves idcategoria out of the URL.
            if (Var.categoria == 1)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = "TODAS";
                item.Tag = 0;
                cmbcategoria.Items.Add(item);

                foreach (Entidades.Clases.Categoria categoria in Var.categorias)
                {
                    ComboBoxItem item2 = new ComboBoxItem();
                    item2.Content = categoria.categoria;
                    item2.Tag = categoria.idcategoria;
                    cmbcategoria.Items.Add(item2);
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

                foreach (Entidades.Clases.Marca marca in Var.marcas)
                {
                    ComboBoxItem item2 = new ComboBoxItem();
                    item2.Content = marca.marca;
                    item2.Tag = marca.idMarca;
                    cmbmarca.Items.Add(item2);
                }

                cmbmarca.SelectedIndex = 0;
            }
            else
            {
                cmbmarca.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs on the worker thread and touches no controls; the URL comes in as the argument and
        /// the reader goes back through e.Result.
        /// </summary>
        private void Cargar_CargarDetalle(object sender, DoWorkEventArgs e)
        {
            Entidades.Reader reader = bases.leer(e.Argument.ToString());
            e.Result = reader;
        }

        /// <summary>
        /// Runs on the UI thread. Any exception here, a failed query or JSON that won't parse, is
        /// caught and ignored, so the grid stays as btgenerar_Click cleared it.
        /// </summary>
        private void Cargar_Fin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Entidades.Reader reader = (Entidades.Reader)e.Result;
                // When Estado is false nothing is bound and productos stays empty.
                if (reader.Estado)
                {
                    productos = JsonConvert.DeserializeObject<List<InformeTops>>(reader.Data);
                    grddetalles.ItemsSource = productos;
                }
            }
            catch (Exception ex)
            {
            }

            // Reached on every outcome, so the loading indicator is always hidden afterwards.
            carga.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Range mode swaps the date picker for the range button and label; rdper_Unchecked
        /// reverses it.
        /// </summary>
        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
            btrango.Visibility = Visibility.Visible;
            lbrango.Visibility = Visibility.Visible;
            dpfecha.Visibility = Visibility.Hidden;
        }
        private void rdper_Unchecked(object sender, RoutedEventArgs e)
        {
            btrango.Visibility = Visibility.Hidden;
            lbrango.Visibility = Visibility.Hidden;
            dpfecha.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// fecha1/fecha2 are the values sent in the URL, while fecha11/fecha22 are only shown.
        /// lbrango.Tag keeps the "X al Y" text that the export header reuses.
        /// </summary>
        private async void btrango_Click(object sender, RoutedEventArgs e)
        {
            lbrango.Content = "";
            Utilidades.Rango rango = new Utilidades.Rango();
            await DialogHost.Show(rango, "RootDialog");

            f1 = rango.fecha1;
            f2 = rango.fecha2;

            lbrango.Content = "Rango Seleccionado: " + rango.fecha11 + "    " + rango.fecha22;
            lbrango.Tag = rango.fecha11 + "  al  " + rango.fecha22;
        }
        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            if (CargarInforme.IsBusy)
            {
                return;
            }
            // Day and month filters need a picked date; range mode does not check f1/f2.
            if ((rddiario.IsChecked == true || rdmes.IsChecked == true) && !dpfecha.SelectedDate.HasValue)
            {
                return;
            }

            productos.Clear();
            grddetalles.ItemsSource = null;

            carga.Visibility = Visibility.Collapsed;

            // The base query always carries the Var.marca and Var.categoria flags, e.g. marca 1
            // and categoria 0 give "?marca=1&categoria=0".
            string url = "informes/productos/tops.php?marca=" + Var.marca + "&categoria=" + Var.categoria;

            if (rddiario.IsChecked == true)
            {
                url += "&tipo_filtro=dia&fecha=" + dpfecha.SelectedDate.Value.ToString("yyyy-MM-dd");
            }
            else if (rdmes.IsChecked == true)
            {
                // Month and year are sent as plain unpadded numbers, e.g. month 3 gives "mes=3".
                url += "&tipo_filtro=mes&mes=" + dpfecha.SelectedDate.Value.Month + "&year=" + dpfecha.SelectedDate.Value.Year;
            }
            else if (rdper.IsChecked == true)
            {
                url += "&tipo_filtro=rango&fecha_inicio=" + f1 + "&fecha_fin=" + f2;
            }

            // SelectedItem was set to index 0 at load, so there is an item to cast; Tag "0"
            // (TODAS) adds no filter.
            if (Var.categoria == 1)
            {
                ComboBoxItem item = (ComboBoxItem)cmbcategoria.SelectedItem;

                if (!item.Tag.ToString().Equals("0"))
                {
                    url += "&idcategoria=" + item.Tag;
                }
            }

            if (Var.marca == 1)
            {
                ComboBoxItem item = (ComboBoxItem)cmbmarca.SelectedItem;
                if (!item.Tag.ToString().Equals("0"))
                {
                    url += "&idmarca=" + item.Tag;
                }
            }

            // The URL arrives in Cargar_CargarDetalle as e.Argument.
            CargarInforme.RunWorkerAsync(url);
        }
        /// <summary>
        /// Exports productos as it stands, so it is empty before any successful load. Any
        /// exception, such as a missing date, is caught and no dialog appears.
        /// </summary>
        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<Columna> cols = new List<Columna>();
                // Three columns with widths 60, 40 and 40, in the same order as the DataTable
                // columns below.
                cols.Add(bases.nueva("Producto", 60));
                cols.Add(bases.nueva("Unidades Vendidas", 40));
                cols.Add(bases.nueva("Recaudado (Q)", 40));

                List<string> extras = new List<string>();
                extras.Add("Informe de Productos Mas Vendidos");

                if (rddiario.IsChecked == true)
                {
                    extras.Add("Informe del " + bases.FechaConvert(false, dpfecha.SelectedDate.Value));
                }

                if (rdmes.IsChecked == true)
                {
                    extras.Add("Informe del mes de " + bases.mes(dpfecha.SelectedDate.Value.Month));
                }

                if (rdper.IsChecked == true)
                {
                    // If no range was ever chosen, Tag is null and the concatenation gives just
                    // "Informe del ".
                    extras.Add("Informe del " + lbrango.Tag);
                }

                DataTable datos = new DataTable();
                datos.Columns.Add("Producto");
                datos.Columns.Add("Unidades Vendidas");
                datos.Columns.Add("Recaudado (Q)");
                foreach (InformeTops item in productos)
                {
                    // Values go in the order Producto, Unidades Vendidas, Recaudado, matching the
                    // three columns added above.
                    datos.Rows.Add(item.ProductoFormateado, item.TotalUnidadesVendidas, item.TotalRecaudado);
                }

                Exportacion exportacion = new Exportacion(cols, datos, extras);
                await DialogHost.Show(exportacion, "RootDialog");
            }
            catch (Exception ex)
            {
            }
        }
    }
}
