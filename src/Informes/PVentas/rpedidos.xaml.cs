using SYNORIO.Entidades;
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
using SYNORIO.Informes.PVentas;
using System.Windows.Markup;

namespace SYNORIO.Informes.PVentas
{
    /// <summary>
    /// Interaction logic for RPedidos.xaml
    /// </summary>
    public partial class RPedidos : UserControl
    {
        private Conexion bases = new Conexion();
        private BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Range bounds as returned by `Rango`, sent unchanged in the query; empty until the range
        /// dialog has been used.
        /// </summary>
        private string f1 = "";
        private string f2 = "";
        /// <summary>
        /// The last loaded orders; the export writes its rows from this list, not from the grid.
        /// </summary>
        private List<Entidades.Clases.InformePedidos> productos = new List<Entidades.Clases.InformePedidos>();

        public RPedidos()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Spanish (Guatemala) language so the date picker shows local month and day names and
            // format.
            XmlLanguage str = XmlLanguage.GetLanguage("es-GT");
            this.dpfecha.Language = str;
            this.dpfecha.SelectedDate = new DateTime?(DateTime.Now);
            this.CargarInforme.DoWork += new DoWorkEventHandler(this.Cargar_CargarDetalle);
            this.CargarInforme.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Cargar_Fin);
            ComboBoxItem newItem = new ComboBoxItem();
            newItem.Content = "TODOS";
            // Tag 0 marks "all users"; `btgenerar_Click` compares the tag text with "0" to leave
            // out the user filter.
            newItem.Tag = 0;
            cmbusuario.Items.Add(newItem);
            foreach (var us in Var.usuarios)
            {
                // Only users with `estado` 1 are offered.
                if (us.estado == 1)
                {
                    ComboBoxItem c = new ComboBoxItem();
                    c.Tag = us.idusuario;
                    c.Content = us.nombre + " " + us.apellido;
                    cmbusuario.Items.Add(c);
                }
            }
            cmbusuario.SelectedIndex = 0;
        }

        private void Cargar_CargarDetalle(object sender, DoWorkEventArgs e)
        {
            Reader respuesta = this.bases.leer(e.Argument.ToString());
            e.Result = respuesta;
        }

        private void Cargar_Fin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Hidden before anything that can throw, so a failed reply or bad JSON still
                // clears the spinner.
                this.carga.Visibility = Visibility.Collapsed;
                Reader respuesta = (Reader)e.Result;
                if (respuesta.Estado)
                {
                    this.productos = JsonConvert.DeserializeObject<List<Entidades.Clases.InformePedidos>>(respuesta.Data);

                    this.grddetalles.ItemsSource = productos;
                }
            }
            catch (Exception r)
            {
            }
        }

        /// <summary>
        /// Range mode swaps the single-date picker for the range button and its label; unchecking
        /// swaps them back.
        /// </summary>
        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
            this.btrango.Visibility = Visibility.Visible;
            this.lbrango.Visibility = Visibility.Visible;
            this.dpfecha.Visibility = Visibility.Hidden;
        }

        private void rdper_Unchecked(object sender, RoutedEventArgs e)
        {
            this.btrango.Visibility = Visibility.Hidden;
            this.lbrango.Visibility = Visibility.Hidden;
            this.dpfecha.Visibility = Visibility.Visible;
        }
        private async void btrango_Click(object sender, RoutedEventArgs e)
        {
            this.lbrango.Content = "";
            Rango r = new Rango();
            // Awaits until the dialog closes, then reads whatever dates `Rango` holds.
            object obj = await DialogHost.Show(r, "RootDialog");
            this.f1 = r.fecha1;
            this.f2 = r.fecha2;
            // `fecha11` and `fecha22` are display forms; the tag keeps "X  al  Y" for the export
            // title.
            this.lbrango.Content = "Rango Seleccionado: " + r.fecha11 + "    " + r.fecha22;
            this.lbrango.Tag = r.fecha11 + "  al  " + r.fecha22;
        }

        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            // A busy BackgroundWorker throws on RunWorkerAsync, so clicks during a load are
            // ignored.
            if (this.CargarInforme.IsBusy)
                return;
            // Day and month modes need a picked date; range mode has no such check on `f1` and
            // `f2`.
            if ((this.rddiario.IsChecked.GetValueOrDefault() || this.rdmes.IsChecked.GetValueOrDefault()) && !this.dpfecha.SelectedDate.HasValue)
                return;
            this.productos.Clear();
            this.grddetalles.ItemsSource = null;
            this.carga.Visibility = Visibility.Visible;
            // Each filter appends "&name=value" after the "?", e.g. day mode adds
            // "&tipo_filtro=dia&fecha=" and the date as yyyy-MM-dd, and month mode sends month and
            // year numbers separately. With no mode checked only the user filter is added.
            string str = "informes/pedidos/pedidos.php?";
            if (this.rddiario.IsChecked.GetValueOrDefault())
                str = str + "&tipo_filtro=dia&fecha=" + this.dpfecha.SelectedDate.Value.ToString("yyyy-MM-dd");
            else if (this.rdmes.IsChecked.GetValueOrDefault())
                str = str + "&tipo_filtro=mes&mes=" + this.dpfecha.SelectedDate.Value.Month.ToString() + "&year=" + this.dpfecha.SelectedDate.Value.Year.ToString();
            else if (this.rdper.IsChecked.GetValueOrDefault())
                str = str + "&tipo_filtro=rango&fecha_inicio=" + this.f1 + "&fecha_fin=" + this.f2;
            ComboBoxItem selectedItem = (ComboBoxItem)this.cmbusuario.SelectedItem;
            if (!selectedItem.Tag.ToString().Equals("0"))
                str = str + "&idusuario=" + selectedItem.Tag.ToString();
            this.CargarInforme.RunWorkerAsync(str);
        }
        private async void btver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each grid button's Tag holds its row's order; any other sender gives null and
                // nothing opens.
                InformePedidos persona = (sender as Button)?.Tag as InformePedidos;
                if (persona != null)
                {
                    // The detail control fetches its own lines when it loads inside the dialog.
                    DetallePedido detallePedido = new DetallePedido(persona);
                    object obj = await DialogHost.Show(detallePedido, "RootDialog");
                }
            }
            catch (Exception ex)
            {
            }
        }

        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Seventeen columns of width 40, named and ordered as the DataTable columns below.
                List<Columna> cols = new List<Columna>();
                cols.Add(this.bases.nueva("Idpedido", 40f));
                cols.Add(this.bases.nueva("Fecha", 40f));
                cols.Add(this.bases.nueva("Nit", 40f));
                cols.Add(this.bases.nueva("Cliente", 40f));
                cols.Add(this.bases.nueva("Direccion", 40f));
                cols.Add(this.bases.nueva("Despachado", 40f));
                cols.Add(this.bases.nueva("Tienda", 40f));
                cols.Add(this.bases.nueva("Referencia", 40f));
                cols.Add(this.bases.nueva("Telefono", 40f));
                cols.Add(this.bases.nueva("Fecha Entrega", 40f));
                cols.Add(this.bases.nueva("Vendedor", 40f));
                cols.Add(this.bases.nueva("Despachador", 40f));
                cols.Add(this.bases.nueva("Repartidor", 40f));
                cols.Add(this.bases.nueva("Fecha Certificacion", 40f));
                cols.Add(this.bases.nueva("Autorizacion", 40f));
                cols.Add(this.bases.nueva("Serie", 40f));
                cols.Add(this.bases.nueva("Numero", 40f));
                // Header lines: title, then a line for each checked period mode, then the user.
                List<string> extras = new List<string>();
                extras.Add("Informe de Pedidos");
                if (this.rddiario.IsChecked.GetValueOrDefault())
                    extras.Add("Informe del " + this.bases.FechaConvert(false, this.dpfecha.SelectedDate.Value));
                if (this.rdmes.IsChecked.GetValueOrDefault())
                    extras.Add("Informe del mes de " + this.bases.mes(this.dpfecha.SelectedDate.Value.Month));
                // Uses the label tag set by the range dialog; if no range was chosen the line ends
                // after "del ".
                if (this.rdper.IsChecked.GetValueOrDefault())
                    extras.Add("Informe del " + this.lbrango.Tag?.ToString());
                extras.Add("Pedidos del Usuario " + ((ComboBoxItem)this.cmbusuario.SelectedItem).Content?.ToString());
                DataTable datos = new DataTable();
                datos.Columns.Add("Idpedido");
                datos.Columns.Add("Fecha");
                datos.Columns.Add("Nit");
                datos.Columns.Add("Cliente");
                datos.Columns.Add("Direccion");
                datos.Columns.Add("Despachado");
                datos.Columns.Add("Tienda");
                datos.Columns.Add("Referencia");
                datos.Columns.Add("Telefono");
                datos.Columns.Add("Fecha Entrega");
                datos.Columns.Add("Vendedor");
                datos.Columns.Add("Despachador");
                datos.Columns.Add("Repartidor");
                datos.Columns.Add("Fecha Certificacion");
                datos.Columns.Add("Autorizacion");
                datos.Columns.Add("Serie");
                datos.Columns.Add("Numero");
                // One row per loaded order, values in the same order as the seventeen columns.
                foreach (InformePedidos informePedidos in this.productos)
                    datos.Rows.Add(new object[17]{ informePedidos.idpedido, informePedidos.Fecha, informePedidos.nit, informePedidos.cliente, informePedidos.direccion, informePedidos.Despachado, informePedidos.tienda, informePedidos.referencia, informePedidos.telefono, informePedidos.FechaEntrega, informePedidos.vendedor, informePedidos.despachador, informePedidos.repartidor, informePedidos.FechaCertificacion, informePedidos.autorizacion, informePedidos.serie, informePedidos.numero });
                // The export dialog receives column layout, rows and header lines together.
                Exportacion exportacion = new Exportacion(cols, datos, extras);
                object obj = await DialogHost.Show(exportacion, "RootDialog");
            }
            catch (Exception ex)
            {
            }
        }
    }
}
