/*
 * Loads a per-product table for one year, with a value per month and an annual total, optionally
 * narrowed to one category, and shows it in a grid that can be exported. Loading the control fills
 * the year and category combo boxes and wires a BackgroundWorker. Its DoWork passes the query
 * string built by the generate button to bases.leer. The completion handler deserializes the JSON
 * reply into productos and binds the grid to it. Export copies that same list into a DataTable
 * whose column order matches its PDF column list.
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
    /// Lógica de interacción para ProductosMes.xaml
    /// </summary>
    public partial class ProductosMes : UserControl
    {
        Utilidades.Conexion bases = new Utilidades.Conexion();
        BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Shared by the grid and the export; it is replaced on each successful load.
        /// </summary>
        List<Entidades.Clases.Informeproducto> productos = new List<Entidades.Clases.Informeproducto>();
        public ProductosMes()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are attached on load, so the generate button depends on the control
            // having loaded first.
            CargarInforme.DoWork += Cargar_CargarDetalle;
            CargarInforme.RunWorkerCompleted += Cargar_Fin;
            cmbyear.Items.Clear();
            // Lists years from the current one down to 2020, newest first, so index 0 selects the
            // current year.
            for (var f = DateTime.Now.Year; !(f < 2020); f--)
            {
                cmbyear.Items.Add(f);
            }
            cmbyear.SelectedIndex = 0;
            if (Var.categoria == 1)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = "TODAS";
                // Tag 0 marks the "all" entry, which btgenerar_Click leaves out of the query.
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
        }
        private void Cargar_CargarDetalle(object sender, DoWorkEventArgs e)
        {
            var consulta = bases.leer(e.Argument.ToString());
            e.Result = consulta;
        }
        private void Cargar_Fin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result rethrows a DoWork failure; the catch swallows it, and the grid
                // keeps the cleared list.
                Entidades.Reader consulta = (Entidades.Reader)e.Result;
                if (consulta.Estado)
                {
                    productos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Entidades.Clases.Informeproducto>>(consulta.Data);
                    grddetalles.ItemsSource = productos;
                }
            }
            catch (Exception)
            {

            }
            // Hidden after every request, whether it succeeded or failed.
            carga.Visibility = Visibility.Collapsed;
        }
        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            if (CargarInforme.IsBusy)
            {
                return;
            }
            productos.Clear();
            // Binds the grid to the now-empty list, so the old rows disappear while the request
            // runs.
            grddetalles.ItemsSource = productos;
            carga.Visibility = Visibility.Collapsed;
            // The year comes from the combo box item's ToString, since the items are plain
            // integers.
            string metodos= "informes/productos/productos.php?marca="+Var.marca.ToString()+"&categoria="+Var.categoria.ToString()+"&year="+cmbyear.SelectedItem.ToString();
            if (Var.categoria == 1)
            {
                var item = (ComboBoxItem)cmbcategoria.SelectedItem;
                // Adds a category id only when a real category is selected, not the "TODAS" entry.
                if (!item.Tag.ToString().Equals("0"))
                {
                    metodos = metodos + "&idcategoria=" + item.Tag.ToString();
                }
            }
            // Only reached when no previous request is still running.
            CargarInforme.RunWorkerAsync(metodos);
        }

        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // There is one PDF column per month, plus the product and annual total columns;
                // the DataTable below repeats them in the same order.
                List<PDF.Columna> cols = new List<PDF.Columna>();
                cols.Add(bases.nueva("Producto", 60));
                cols.Add(bases.nueva("Enero", 40));
                cols.Add(bases.nueva("Febrero", 40));
                cols.Add(bases.nueva("Marzo", 40));
                cols.Add(bases.nueva("Abril", 40));
                cols.Add(bases.nueva("Mayo", 40));
                cols.Add(bases.nueva("Junio", 40));
                cols.Add(bases.nueva("Julio", 40));
                cols.Add(bases.nueva("Agosto", 40));
                cols.Add(bases.nueva("Septiembre", 40));
                cols.Add(bases.nueva("Octubre", 40));
                cols.Add(bases.nueva("Noviembre", 40));
                cols.Add(bases.nueva("Diciembre", 40));
                cols.Add(bases.nueva("Total Anual", 40));
                List<string> extras = new List<string>();
                extras.Add("Informe de Productos Vendidos");            
                // No space separates "año" from the year, so the header reads the two joined
                // together.
                extras.Add("Informe del año"+cmbyear.SelectedItem.ToString());
                DataTable datos = new DataTable();
                datos.Columns.Add("Producto");
                datos.Columns.Add("Enero");
                datos.Columns.Add("Febrero");
                datos.Columns.Add("Marzo");
                datos.Columns.Add("Abril");
                datos.Columns.Add("Mayo");
                datos.Columns.Add("Junio");
                datos.Columns.Add("Julio");
                datos.Columns.Add("Agosto");
                datos.Columns.Add("Septiembre");
                datos.Columns.Add("Octubre");
                datos.Columns.Add("Noviembre");
                datos.Columns.Add("Diciembre");
                datos.Columns.Add("Total Anual");
                foreach (var det in productos)
                {
                    // The values follow the DataTable column order: product, January through
                    // December, then the annual total.
                    datos.Rows.Add(det.ProductoFormateado,det.Enero,det.Febrero,det.Marzo,det.Abril,det.Mayo,det.Junio,det.Julio,det.Agosto,det.Septiembre,det.Octubre,det.Noviembre,det.Diciembre,det.TotalAnual);
                }
                Utilidades.Exportacion exportar = new Utilidades.Exportacion(cols, datos, extras);
                await MaterialDesignThemes.Wpf.DialogHost.Show(exportar, "RootDialog");
            }
            catch (Exception)
            {

            }
        }
    }
}
