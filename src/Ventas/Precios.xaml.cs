/*
 * Shows per-store prices for one product in a user control. Loading the control starts a
 * background worker, which reads a price list for the stored product id. On completion, each store
 * entry becomes a GroupBox holding a read-only DataGrid, which is added to contenedor. The loading
 * indicator is then hidden and cargado is set, which lets a mouse leave close the surrounding
 * dialog.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Utilidades;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para Precios.xaml
    /// </summary>
    public partial class Precios : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Sent as the query parameter and also used to build the close parameter on mouse leave.
        /// </summary>
        int idproducto = 0;
        BackgroundWorker CargarInicio = new BackgroundWorker();
        Conexion bases = new Conexion();
        /// <summary>
        /// Stays false until the completion handler finishes, so leaving the control during loading
        /// does not close the dialog.
        /// </summary>
        bool cargado = false;
        public Precios(int idprodu)
        {
            InitializeComponent();
            idproducto = idprodu;
            CargarInicio.DoWork += new DoWorkEventHandler(Cargar_InicioProceso);
            CargarInicio.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_InicioFin);
        }
        private void Cargar_InicioProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so it touches no UI and hands the result back through
            // e.Result.
            Lectura leer = bases.read("vender/cargarprecios.php?idproducto="+idproducto.ToString());
           e.Result  = leer;
        }
        private void Cargar_InicioFin(object sender, RunWorkerCompletedEventArgs e)
        {

            Lectura leer = (Lectura)e.Result;
            // With no data, no groups are added, but the indicator is still hidden and cargado is
            // still set below.
            if (leer.Datos != null)
            {
                for (int i =0;i<leer.Datos.Count;i++)
                {

                    dynamic jsonResult = JsonConvert.DeserializeObject(leer.Datos[i].ToString());
                    DataTable tabla = new DataTable();
                    tabla.Columns.Add("Presentacion");
                    tabla.Columns.Add("Precio");
                    tabla.Columns.Add("Cantidad");
                    // The presentaciones field holds a Base64 string; once decoded it is parsed as
                    // a JSON array of objects with presentacion, precio and cantidad.
                    JArray productos = (JArray)JsonConvert.DeserializeObject(bases.Base64Decode(jsonResult["presentaciones"].ToString()));

                    for (int div = 0; div < productos.Count; div++)
                    {
                        dynamic jsonResul = JsonConvert.DeserializeObject(productos[div].ToString());
                        string present = jsonResul["presentacion"].ToString();
                        string preci = jsonResul["precio"].ToString();
                        string stock = jsonResul["cantidad"].ToString();
                        tabla.Rows.Add(present,preci,stock);


                    }

                    GroupBox grupo = new GroupBox();
                    grupo.Header = "Tienda: "+jsonResult["tienda"].ToString()+"    Cantidad1: "+jsonResult["stock"].ToString()+"     Cantidad2: "+jsonResult["cantidad2"].ToString();
                    // A resource reference rather than a fixed brush, so the header colour follows
                    // the theme.
                    grupo.SetResourceReference(Control.ForegroundProperty, "MaterialDesignBody");
                    grupo.Margin = new Thickness(3);
                    DataGrid dataGrid = new DataGrid();
                    // The grid generates its columns from the table's three columns.
                    dataGrid.ItemsSource = tabla.DefaultView;
                    dataGrid.CanUserAddRows = false;
                    dataGrid.CanUserDeleteRows = false;
                    dataGrid.CanUserReorderColumns = false;
                    dataGrid.CanUserResizeRows = false;
                    dataGrid.CanUserResizeColumns = false;
                    dataGrid.CanUserSortColumns = false;
                    grupo.Content = dataGrid;

                    contenedor.Children.Add(grupo);



                }

            }
            carga.Visibility = Visibility.Collapsed;
                cargado = true;
           
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // RunWorkerAsync throws while the worker is busy, so a repeated Loaded is ignored
                // here.
                CargarInicio.RunWorkerAsync();
            }
            catch (Exception ex)
            {

                     
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
            if (cargado)
            {
                    // For product 42 this passes "men42" as the command parameter, routed from
                    // btbt.
                    DialogHost.CloseDialogCommand.Execute("men" + idproducto.ToString(), btbt);
            }
            }
            catch (Exception ex)
            {

                        
            }
        }
    }
}
