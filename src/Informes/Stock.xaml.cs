/*
 * Builds a per-store report of products with their current stock, minimum stock and the gap
 * between them, and exports it. When the control loads, it fills the store combo box from
 * Var.tiendas. The generate button clears the table, shows the loading indicator and passes a
 * request path with the store id and the Var.categoria and Var.marca filters to pendiente, which
 * runs the BackgroundWorker. The worker fetches data through bases.read, and the completion
 * handler turns each returned JSON record into a row of grd1, the DataTable bound to the grid. The
 * export button passes that same table, with fixed column titles and widths, to an export dialog.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Lógica de interacción para Stock.xaml
    /// </summary>
    public partial class Stock : System.Windows.Controls.UserControl
    {
        Utilidades.Conexion bases = new Utilidades.Conexion();
        System.ComponentModel.BackgroundWorker CargarInforme = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Holds the report rows; it is bound to the grid and also handed as is to the export
        /// dialog, so both show the same data.
        /// </summary>
        System.Data.DataTable grd1 = new DataTable();
        Utilidades.CargaPendiente pendiente = new Utilidades.CargaPendiente();
        public Stock()
        {
            InitializeComponent();

            // Rows are added by position in Cargar_InformeFin, so the order of these five columns
            // must match the array built there.
            grd1.Columns.Add("Id");
            grd1.Columns.Add("Producto");
            grd1.Columns.Add("Cantidad Actual");
            grd1.Columns.Add("Stock Minimo");
            grd1.Columns.Add("Diferencia");
            grid1.ItemsSource = grd1.DefaultView;

            CargarInforme.DoWork += Cargar_InformeProceso;
            CargarInforme.RunWorkerCompleted += Cargar_InformeFin;
        }
        private void Cargar_InformeProceso(Object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on the worker thread, so it touches no controls; e.Argument is the request path
            // built in btgenerar_Click, and the Lectura reaches Cargar_InformeFin through
            // e.Result.
            Entidades.Lectura r = bases.read(e.Argument.ToString());

            e.Result = r;
        }
        private void Cargar_InformeFin(Object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // When Relanzar returns true the handler stops here: this load's result is dropped and
            // the loading indicator stays visible for the relaunched request.
            if (pendiente.Relanzar(CargarInforme))
            {
                return;
            }
            try
            {
                Entidades.Lectura r = (Entidades.Lectura)e.Result;
                if (r.Datos != null)
                {
                    for (int i = 0; i < r.Datos.Count; i++)
                    {
                        // Each record is turned back into text and parsed as JSON; a missing field
                        // makes its ToString call throw, which the outer catch reports while
                        // keeping the rows already added.
                        dynamic jn = Newtonsoft.Json.JsonConvert.DeserializeObject(r.Datos[i].ToString());

                        string id = jn["idproducto"].ToString();
                        string categoria = jn["categoria"].ToString();
                        string producto = jn["producto"].ToString();
                        string marca= jn["marca"].ToString();
                        double stock = 0;
                        // A missing or non-numeric value leaves the quantity at 0 instead of
                        // dropping the row.
                        try
                        {
                            stock = Double.Parse(jn["stock"].ToString());
                        }catch(Exception e1) { }
                        double stockmin = 0;
                        try
                        {
                            stockmin = Double.Parse(jn["stock_minimo"].ToString());
                        }catch(Exception ed) { }
                        string nombre = "";
                        // The display name depends on two flags, and any value other than 1 counts
                        // as off; for example, with only Var.mostrarmarca at 1, producto Leche and
                        // marca Sol give "Leche Sol".
                        if(Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                        {
                            nombre = categoria + " " + producto + " " + marca;
                        }
                        else
                        {
                            if (Var.mostrarcategoria == 1)
                            {
                                nombre = categoria + " " + producto;
                            }
                            else
                            {
                                if (Var.mostrarmarca == 1)
                                {
                                    nombre = producto + " " + marca;
                                }
                                else
                                {
                                    nombre = producto;
                                }
                            }
                        }
                        // A positive value means the product is below its minimum: stock 4 against
                        // a minimum of 10 gives 6, and stock 12 gives -2.
                        double diferencia = stockmin - stock;
                        grd1.Rows.Add(new object[] { id, nombre, stock.ToString(), stockmin.ToString(), diferencia.ToString() });
                    }
                }
                else if (!r.Estado)
                {
                    // The message appears only when no data came back and Estado is false; null
                    // data with a true Estado leaves the table empty and shows nothing.
                    bases.mensaje(2, "No se pudo cargar el informe");
                }
            }
            catch (Exception e2) { bases.mensaje(2, "No se pudo cargar el informe"); }
            // Reached after both success and failure, so the indicator is hidden either way.
            carga.Visibility = Visibility.Collapsed;
        }

        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Titles and widths are matched to the five grd1 columns by position.
                List<PDF.Columna> cols = new List<PDF.Columna>();
                cols.Add(bases.nueva("Id", 80));
                cols.Add(bases.nueva("Producto", 400));
                cols.Add(bases.nueva("Stock", 80));
                cols.Add(bases.nueva("Stock Min", 100));
                cols.Add(bases.nueva("Diferencia", 100));
                List<string> datosa = new List<string>();
                datosa.Add("Productos Con Stock Bajo");
                datosa.Add("De la Tienda "+ cmbtiendas.Text);
                SYNORIO.Utilidades.Exportacion exportar = new Utilidades.Exportacion(cols, grd1, datosa);
                // The await lasts until the dialog on the RootDialog host closes; its result is
                // not used, and any exception in this method is swallowed.
                var resul = await DialogHost.Show(exportar, "RootDialog");
            }catch(Exception e1) { }
        }

        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is requested while the combo box text is empty; a message asks for a
                // store instead.
                if (!cmbtiendas.Text.Equals(""))
                {
                    grd1.Rows.Clear();
                    // Store id 0 is sent when SelectedItem is null.
                    string tienda = "0";
                    ComboBoxItem cmb = (ComboBoxItem)cmbtiendas.SelectedItem;
                    if (cmb != null)
                    {
                        tienda = cmb.Tag.ToString();
                    }
                    carga.Visibility = Visibility.Visible;
                    // A request made while the worker is still busy is kept and started when the
                    // current load finishes; that load's rows are then discarded.
                    pendiente.Iniciar(CargarInforme, "informes/stockbajo.php?idtienda=" + tienda+"&categoria="+Var.categoria+"&marca="+Var.marca);
            }
            else
            {
                bases.mensaje(2, "Selecciona una tienda antes");
            }
            }
            catch (Exception e1) { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (Entidades.Clases.Tiendas t in Var.tiendas)
            {
                ComboBoxItem aux = new ComboBoxItem();
                aux.Content = t.Tienda;
                // The store id is kept in Tag and read back in btgenerar_Click to build the
                // request.
                aux.Tag = t.IdTienda;
                cmbtiendas.Items.Add(aux);
            }
            // Preselects the first store so a report can be generated without choosing one first.
            cmbtiendas.SelectedIndex = 0;
        }
    }
}
