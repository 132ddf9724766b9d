/*
 * Lists orders fetched from a server and lets the user pick one by double-clicking. On load, a
 * background worker reads a URL built from the prefix and Var.code. On completion, the response's
 * base64-encoded "envios" array is decoded, kept whole in a field, and flattened into rows of a
 * DataTable bound to the grid. A double-click copies the matching JSON item into the public envio
 * field, sets aceptar and closes the "RootDialog" host.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Data;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using SYNORIO.Utilidades;
using SYNORIO.Entidades;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace SYNORIO.Envios
{
    /// <summary>
    /// Interaction logic for Cargar_Ordenes.xaml
    /// </summary>
    public partial class Cargar_Ordenes : UserControl
    {
        BackgroundWorker CargarCodigo = new System.ComponentModel.BackgroundWorker();
        string prefijo = "envios/";
        Utilidades.Conexion bases = new Utilidades.Conexion();
        DataTable gr = new DataTable();
        /// <summary>
        /// Kept alongside the table so a grid row index maps back to the full JSON item; both are
        /// filled in the same order.
        /// </summary>
        JArray envios;
        public dynamic envio = null;
        public bool aceptar = false;
        public Cargar_Ordenes()
        {
            InitializeComponent();
            CargarCodigo.DoWork += new DoWorkEventHandler(Cargar_CodigoProceso);
            CargarCodigo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_CodigoFin);
            gr.Columns.Add("ID");
            gr.Columns.Add("Tienda");
            gr.Columns.Add("Tiendas");
            gr.Columns.Add("Fecha");
            gr.Columns.Add("Generado por");
            grid1.ItemsSource = gr.DefaultView;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CargarCodigo.RunWorkerAsync(prefijo + "cargar_ordenes.php?code=" + Var.code);
        }
        private void Cargar_CodigoProceso(object sender, DoWorkEventArgs e) 
        {
            // Runs off the UI thread, so the Reader is passed back through e.Result and the grid
            // is only filled in the completed handler.
            Reader res = bases.leer(e.Argument.ToString());
            e.Result = res;
        }
        private void Cargar_CodigoFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Reader respuesta = (Reader)e.Result;
                if (respuesta.Estado)
                {
                    dynamic response = JsonConvert.DeserializeObject(respuesta.Data);
                    // The "envios" value is itself base64 text holding a JSON array, so it is
                    // decoded before being parsed.
                    JArray items = (JArray)JsonConvert.DeserializeObject(bases.Base64Decode(response["envios"].ToString()));
                    envios = items;
                    for (int i = 0; i <= items.Count -1; i++)
                    {
                        dynamic item = JsonConvert.DeserializeObject(items[i].ToString());
                        // Each item's store list is another base64 JSON array; its idtienda values
                        // are joined with ", ", e.g. stores 3 and 7 give "3, 7".
                        JArray tiendaslapse = (JArray)JsonConvert.DeserializeObject(bases.Base64Decode(item["idtiendas"].ToString()));
                        string nombreTiendas = "";
                        for(int j = 0; j <= tiendaslapse.Count -1; j++)
                        {
                            dynamic tiendalapse = JsonConvert.DeserializeObject(tiendaslapse[j].ToString());
                            nombreTiendas += (string)tiendalapse["idtienda"];
                            if (j < tiendaslapse.Count - 1)
                            {
                                nombreTiendas += ", ";
                            }
                        }
                        gr.Rows.Add(item["idpedido"].ToString(), item["tienda"].ToString(), nombreTiendas, item["generacion"].ToString(), item["nombre"].ToString());
                    }
                }
                else
                {
                    bases.mensaje(2, "Sin resultados");
                }
            }
            catch (Exception)
            {
                
            }
            // Placed after the try/catch so the loading indicator is hidden whether parsing
            // succeeded, reported no results or threw.
            cargabusqueda.Visibility = Visibility.Collapsed;
        }
        private void grid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int selecionado = grid1.SelectedIndex;
            if (selecionado < 0)
            {
                return;
            }
            string id = gr.Rows[selecionado].ItemArray[0].ToString();
            // Indexes envios with the grid's selected index, relying on rows having been added in
            // array order.
            dynamic envio = JsonConvert.DeserializeObject(envios[selecionado].ToString());
            this.envio = envio;
            // aceptar marks that a choice was made; it stays false if the dialog closes any other
            // way.
            this.aceptar = true;
            DialogHost.Close("RootDialog");
        }
    }
}
