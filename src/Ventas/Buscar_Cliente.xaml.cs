/*
 * Lets the user search customers by text and returns the chosen one through cliente1, then closes
 * the hosting dialog. A search runs once on load and again on each Enter, on a BackgroundWorker
 * whose DoWork only calls bases.read. The completion handler, back on the UI thread, parses each
 * JSON record into a row of the five-column DataTable shown in grid1. A double-clicked row, or a
 * customer created in the nested Agregar_Usuario dialog, becomes cliente1.
 */
using SYNORIO.Entidades;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Interaction logic for Buscar_Cliente.xaml
    /// </summary>
    public partial class Buscar_Cliente : UserControl
    {
        Conexion bases = new Conexion();
        BackgroundWorker CargarBusqueda = new BackgroundWorker();
        /// <summary>
        /// Relative path joined with buscar_cliente.php to form the request string handed to the
        /// worker.
        /// </summary>
        string prefijo = "vender/";
        /// <summary>
        /// Null until a row is double-clicked or the add dialog returns a customer.
        /// </summary>
        public ECliente cliente1 = null;
        /// <summary>
        /// Columns are added without a type, so each holds strings; grid1_MouseDoubleClick reads
        /// them by index 0–4 in this exact order.
        /// </summary>
        DataTable grid = new DataTable();

        public Buscar_Cliente()
        {
            InitializeComponent();
            CargarBusqueda.DoWork += Cargar_BusquedaProceso;
            CargarBusqueda.RunWorkerCompleted += Cargar_BusquedaFin;
            grid.Columns.Add("ID");
            grid.Columns.Add("Nit");
            grid.Columns.Add("Cliente");
            grid.Columns.Add("Direccion");
            grid.Columns.Add("Telefono");
            // Bound to DefaultView, so rows added or cleared later show in grid1 without resetting
            // ItemsSource.
            grid1.ItemsSource = grid.DefaultView;
        }

        private void Cargar_BusquedaProceso(object sender, DoWorkEventArgs e)
        {
            var datos = e.Argument;
            var leer = bases.read(datos.ToString());
            e.Result = leer;
        }

        private void Cargar_BusquedaFin(object sender, RunWorkerCompletedEventArgs e)
        {
            var leer = (SYNORIO.Entidades.Lectura)e.Result;
            try
            {
                if (leer.Datos != null)
                {
                    for(int i=0; i < leer.Datos.Count; i++)
                    {
                        // Each item is turned back into text and parsed as a JSON object. A
                        // missing property makes ToString throw; the catch swallows it, keeping
                        // the rows already added.
                        string data = leer.Datos[i].ToString();
                        dynamic blogSummary = JsonConvert.DeserializeObject(data);
                        grid.Rows.Add(blogSummary["idcliente"].ToString(), blogSummary["nit"].ToString(), blogSummary["nombre"].ToString(), blogSummary["direccion"].ToString(), blogSummary["telefono"].ToString());
                    }
                }
                else
                {
                    // With no data, Estado false is reported as an error and true as an empty
                    // result.
                    if (!leer.Estado)
                    {
                        bases.error("Root");
                    }
                    else
                    {
                        bases.mensaje((int)Conexion.Aviso.Confirm, "Sin resultados");
                    }

                }
            }
            catch (Exception)
            {
            }
            
            // Placed after the catch so the loading indicator is hidden even when parsing throws.
            cargabusqueda.Visibility = Visibility.Hidden;
        }

        private void txtbusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                try
                {
                    // Cleared before the text is checked, so pressing Enter on an empty box still
                    // empties the grid.
                    grid.Clear();
                    if (!txtbusqueda.Text.Equals(""))
                    {
                        cargabusqueda.Visibility = Visibility.Visible;
                        // The text is escaped, e.g. "ana lopez" gives cadena=ana%20lopez.
                        // RunWorkerAsync throws while an earlier search is still running, and the
                        // catch drops that keypress.
                        CargarBusqueda.RunWorkerAsync(prefijo + "buscar_cliente.php?cadena=" + Uri.EscapeDataString(txtbusqueda.Text));
                    }
                    else
                    {
                        bases.mensaje((int)Conexion.Aviso.Error, "Ingresa un texto a buscar");
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtbusqueda.Focus();
            cargabusqueda.Visibility = Visibility.Visible;
            // Unlike the Enter path, this does not check for empty text, so the first search runs
            // with whatever the box holds.
            CargarBusqueda.RunWorkerAsync(prefijo + "buscar_cliente.php?cadena=" + Uri.EscapeDataString(txtbusqueda.Text));
        }

        private void grid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                cliente1 = new ECliente();
                // SelectedItem is a DataRowView over grid. A null selection throws and is
                // swallowed, but by then cliente1 has already been replaced by a new ECliente.
                cliente1.idcliente = ((DataRowView)grid1.SelectedItem).Row[0].ToString();
                cliente1.nit = ((DataRowView)grid1.SelectedItem).Row[1].ToString();
                cliente1.nombre = ((DataRowView)grid1.SelectedItem).Row[2].ToString();
                cliente1.direccion = ((DataRowView)grid1.SelectedItem).Row[3].ToString();
                cliente1.telefono = ((DataRowView)grid1.SelectedItem).Row[4].ToString();
                // Closes the hosting dialog through btcerrar, passing "root" as the parameter.
                MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(parameter: "root", target: btcerrar);
            }
            catch (Exception)
            {
                return;
            }
        }

        private async void btaddcliente_Click(object sender, RoutedEventArgs e)
        {
            var buscador = new Agregar_Usuario() { };
            // Waits until the nested dialog in host BusCliDialog closes. A non-null cliente1 from
            // it is adopted, and this dialog closes too.
            await MaterialDesignThemes.Wpf.DialogHost.Show(buscador, "BusCliDialog");
            if (buscador.cliente1 != null)
            {
                cliente1 = buscador.cliente1;
                MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(parameter: "root", target: btcerrar);
            }
        }
    }
}
