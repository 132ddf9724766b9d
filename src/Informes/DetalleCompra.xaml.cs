/*
 * Shows the lines of one purchase: four header labels are filled from `datos`, and the rows are
 * fetched in the background and added to a table bound to the grid. The caller must set `datos`
 * and `idcompra` before the control loads, since `UserControl_Loaded` reads them to fill the
 * labels and build the request. The worker thread only reads the reply, while the completion
 * handler turns each item into a row of `grd1`. The export button passes that same table, with its
 * header lines, to an export dialog.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Utilidades;
using RestSharp;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Controls;
using Newtonsoft.Json;
using SYNORIO.PDF;
using System;

namespace SYNORIO.Informes
{
    public partial class DetalleCompra : UserControl
    {
        /// <summary>
        /// Builds five width-20 column specs in the same order as `grd1` and three header lines
        /// taken from the labels. If `lbmonto.Content` is null, the exception is swallowed and no
        /// dialog opens.
        /// </summary>
        private async void btexportar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                List<Columna> columnas = new List<Columna>();
                columnas.Add(bases.nueva("Id",20));
                columnas.Add(bases.nueva("Producto", 20));
                columnas.Add(bases.nueva("Cantidad", 20));
                columnas.Add(bases.nueva("Fecha Vencimiento", 20));
                columnas.Add(bases.nueva("Compra", 20));
                List<string> datosa = new List<string>();
                datosa.Add("Detalles de Compras");
                datosa.Add("Compra de "+lbproveedor.Content?.ToString()+" del "+lbfecha.Content?.ToString());
                datosa.Add("Total de la Compra:  "+lbmonto.Content.ToString());
                Exportacion exportar = new Exportacion(columnas, grd1,datosa);
                
                await DialogHost.Show(exportar, "ComDialog");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Read by index in `UserControl_Loaded` as supplier, invoice, date and amount, so it needs
        /// at least four items.
        /// </summary>
        public List<string> datos;
        public string idcompra = "";
        readonly BackgroundWorker Cargar = new BackgroundWorker();
        readonly Conexion bases = new Conexion();
        private string prefijo = "informes/";
        /// <summary>
        /// The grid and the export both read this one table, so any row added here appears in both.
        /// </summary>
        private readonly DataTable grd1 = new DataTable();

        public DetalleCompra()
        {
            InitializeComponent();
            Cargar.DoWork += Cargar_CargarProceso;
            Cargar.RunWorkerCompleted += Cargar_CargarFin;
            grd1.Columns.Add("ID");
            grd1.Columns.Add("Producto");
            grd1.Columns.Add("Cantidad");
            grd1.Columns.Add("Fecha Vencimiento");
            grd1.Columns.Add("Compra");
            // The grid is bound to the view rather than to a copy, so rows added later by
            // `Cargar_CargarFin` show up without rebinding.
            grid1.ItemsSource = grd1.DefaultView;
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                lbproveedor.Content = datos[0];
                lbfactura.Content = datos[1];
                lbfecha.Content = datos[2];
                lbmonto.Content = datos[3];
                // If `datos` is null or has fewer than four items, or the worker is already busy,
                // the exception is swallowed. The request is then never sent and the progress bar
                // stays visible.
                Cargar.RunWorkerAsync(prefijo+ "detallecompra.php?idcompra="+idcompra+"&categoria="+Var.categoria+ "&marca=" + Var.marca);
            }
            catch (System.Exception)
            {
            }
        }

        private void Cargar_CargarProceso(object sender, DoWorkEventArgs e)
        { 
            // This runs off the UI thread and only hands the reply back through `e.Result`,
            // leaving all UI work to the completion handler.
            Lectura dato = bases.read(e.Argument.ToString());
            e.Result = dato;
        }

        private void Cargar_CargarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If `read` threw, reading `e.Result` rethrows, and the catch below reports it.
                Lectura dato = (Lectura)e.Result;
                // With an empty reply, the progress bar stays visible because it is collapsed only
                // after rows are added; a failed read is reported.
                if (dato.Datos != null)
                {
                    for (int i = 0; i < dato.Datos.Count; i++)
                    {
                        // Each item is turned to text and parsed again as JSON. A missing key
                        // makes the `ToString` on the next lines throw, and any rows already added
                        // stay in the grid.
                        dynamic p = JsonConvert.DeserializeObject((string)dato.Datos[i].ToString());
                        string ID = p["iddetallecompra"].ToString();
                        string producto = p["producto"].ToString();
                        string marca = p["marca"].ToString();
                        string categoria = p["categoria"].ToString();
                        string cantidad = p["cantidad"].ToString();
                        string fecha = p["fecha"].ToString();
                        string compra = p["compra"].ToString();
                        string genero = "";
                        // With category "Bebidas", product "Agua" and brand "X", both flags at 1
                        // give "Bebidas Agua X". Only the category flag gives "Bebidas Agua", and
                        // only the brand flag gives "Agua X".
                        if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                        {
                            genero = categoria + " " + producto + " " + marca;
                        }
                        else
                        {
                            if(Var.mostrarcategoria == 1)
                            {
                                genero = categoria + " " + producto;
                            }
                            else
                            {
                                if(Var.mostrarmarca == 1)
                                {
                                    genero = producto + " " + marca;
                                }
                                else
                                {
                                    genero = producto;
                                }
                            }
                        }
                        
                        // Values must follow the column order set in the constructor. Brand and
                        // category reach the grid only through the combined product name.
                        grd1.Rows.Add(
                           ID,
                           genero,
                            cantidad,
                            fecha,
                            compra                            
                        );
                    }
                    cargalista.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (!dato.Estado)
                {
                    // Reached when the reply has no data and its status is false.
                    cargalista.Visibility = System.Windows.Visibility.Collapsed;
                    bases.error("Com");
                }
            }
            catch (System.Exception ex)
            {
                cargalista.Visibility = System.Windows.Visibility.Collapsed;
                System.Windows.MessageBox.Show("Error al cargar los detalles: " + ex.Message);
            }
        }

    }
}
