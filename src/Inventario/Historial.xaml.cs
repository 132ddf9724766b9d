/*
 * Shows the movement history of one inventory item in a grid and lets the user export it. The
 * constructor builds a five-column DataTable bound to grid1 and wires a BackgroundWorker. On load,
 * the title gets the product name and the worker starts. DoWork fetches records for the product's
 * Idinventario, and the completion handler parses each record as JSON into a row. The export
 * button passes the same table, with column widths and header lines, to an Exportacion shown in a
 * dialog host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYNORIO.Inventario
{
    public partial class Historial : System.Windows.Controls.UserControl
    {
        SYNORIO.Entidades.ProductosBusqueda producto;
        public string nombre;
        SYNORIO.Utilidades.Conexion bases = new Utilidades.Conexion();
        DataTable grd1 = new DataTable();
        System.ComponentModel.BackgroundWorker CargarKardex = new BackgroundWorker();
        string prefijo = "inventario/";
        public Historial(SYNORIO.Entidades.ProductosBusqueda producto)
        {
            InitializeComponent();

            // Rows are added by position in Cargar_KardexFin, so this column order must match the
            // order of values passed to Rows.Add there.
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Responsable");
            grd1.Columns.Add("Cantidad Entrada-Salida");
            grd1.Columns.Add("Cantidad en Inventario");
            grd1.Columns.Add("Detalle");

            // Binding the DefaultView makes rows added to grd1 later appear in the grid without
            // rebinding.
            grid1.ItemsSource = grd1.DefaultView;

            CargarKardex.DoWork += Cargar_KardexProceso;
            CargarKardex.RunWorkerCompleted += Cargar_KardexFin;

            // The worker reads producto.Idinventario, so it must not start before this assignment.
            this.producto = producto;
            Console.WriteLine(producto.Idinventario);
        }
        //------------PROCESO PARA CARGAR EL KARDEX-------------
        private void Cargar_KardexProceso(object sender, DoWorkEventArgs e)
        {
            
            // The id goes straight into the query string; for example, Idinventario 7 gives
            // inventario/historial.php?idinventario=7.
            SYNORIO.Entidades.Lectura lectura = bases.read(prefijo + "historial.php?idinventario=" + producto.Idinventario);
            e.Result = lectura;
        }
        //------------PROCESO TERMINADO DE CARGAR KARDEX-------------
        private void Cargar_KardexFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Clearing first keeps a repeated load from duplicating rows.
                grd1.Rows.Clear();
                //-------------OPERACIONES----------
                SYNORIO.Entidades.Lectura lectura = (SYNORIO.Entidades.Lectura)e.Result;
                // If Datos is null and Estado is true, the grid stays empty with no message; only
                // a false Estado reports an error.
                if (lectura.Datos != null)
                {
                    for (int i = 0; i < lectura.Datos.Count; i++)
                    {
                        // If a key is missing, the lookup yields null and ToString throws; the
                        // empty catch absorbs this, ending the loop but keeping the rows already
                        // added.
                        dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(lectura.Datos[i].ToString());
                        string Fecha = data["fecha"].ToString();
                        string nombre = data["nombre"].ToString();
                        string cantidad = data["cantidad"].ToString();
                        string cantidadactual = data["cantidadactual"].ToString();
                        string detalles = data["detalles"].ToString();

                        grd1.Rows.Add(
                            Fecha, nombre, cantidad, cantidadactual, detalles
                            );
                    }
                }
                else
                {
                    if (!lectura.Estado)
                    {
                        bases.error("Kardex");
                    }
                }
                //--------------TERMINO OPERACIONES--------
            }
            catch (Exception)
            {
            }
            // This sits outside the try, so the loading indicator is hidden even when parsing
            // fails.
            cargapres.Visibility = Visibility.Collapsed;
        }

        private async void btguardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<SYNORIO.PDF.Columna> columns = new List<PDF.Columna>
                {
                    bases.nueva("Fecha",20f),
                    bases.nueva("Responsable",20f),
                    bases.nueva("Cantidad E/S",10f),
                    bases.nueva("Cantidad en Inventario",10f),
                    bases.nueva("Detalle",50f)
                };
            // The first header line uses the public nombre field, not the product name shown in
            // the title.
            List<string> datosa = new List<string>
            {
                "Kardex de "+nombre,
                "Exportado el "+bases.fecha(false)
            };

            SYNORIO.Utilidades.Exportacion exportar = new SYNORIO.Utilidades.Exportacion(columns, grd1, datosa);

            // "KardexDialog" must match a DialogHost identifier in the visual tree, and the await
            // returns once the dialog closes.
            await MaterialDesignThemes.Wpf.DialogHost.Show(exportar, "KardexDialog"); 
        }catch(Exception)
            {
            }
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            lbtitulo.Content += " " + producto.Producto;
            CargarKardex.RunWorkerAsync();
        }
    }
}
