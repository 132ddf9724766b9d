/*
 * Lets the user split a product's two stock quantities across the stores in a given list and sends
 * that split to the server. The constructor builds one ItemCantidad row per store, optionally
 * prefilled from the product's earlier split. On accept, the rows are validated, summed and
 * checked against stock, then written back onto the shared ProductoEnvio and sent as a query
 * string to a BackgroundWorker. The worker's completion handler parses the returned order id into
 * idorden and closes the root dialog, or shows a message when the server reports no result.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYNORIO.Envios
{
    /// <summary>
    /// Lógica de interacción para Separacion.xaml
    /// </summary>
    public partial class Separacion : UserControl
    {
        Conexion bases = new Conexion();
        public ProductoEnvio producto;
        public bool aceptar = false;
        BackgroundWorker CargarCodigo = new BackgroundWorker();
        public int idorden;
        int idtiend, idenvio;
        string fecha;
        String prefijo = "envios/";
        /// <summary>
        /// Anonymous {id} entries for every listed store, filled in list order by the constructor
        /// and serialized on accept.
        /// </summary>
        List<Object> idtiendas = new List<object>();
        public Separacion(ProductoEnvio pr, ListBox list,bool update,int idenvio,int idtienda,string fecha)
        {
            InitializeComponent();
            this.idtiend = idtienda;
            this.idenvio = idenvio;
            this.fecha = fecha;
            lbproducto.Content = pr.Detalle;
            lbfecha.Content = pr.Fecha;
            producto = pr;
            lbcompra.Content = bases.dinero(pr.Compra);
            // Rows are added in list order; when update is true and the product has stored
            // amounts, row i is prefilled from pr.Cantidades[i], so those entries must follow the
            // same store order and be at least as many.
            for (int i = 0; i < list.Items.Count; i++)
            {
                idtiendas.Add(new { id = bases.obtener_idtienda(list.Items[i].ToString()) });
                ItemCantidad item = new ItemCantidad(list.Items[i].ToString());
                if (update)
                {
                    Console.WriteLine("si es update" + pr.Cantidades.Count.ToString());
                    if (pr.Cantidades.Count > 0)
                    {
                        Console.WriteLine("si "+pr.Cantidades[i].Cantidad1.ToString());
                        Console.WriteLine("si " + pr.Cantidades[i].Cantidad2.ToString());
                        item.txtcantidad.Text = pr.Cantidades[i].Cantidad1.ToString();
                        item.txtcantidad2.Text = pr.Cantidades[i].Cantidad2.ToString();
                    }    
                }
                lista.Children.Add(item);
            }
            lbcantidad1.Content = pr.Cantidad1;
            lbcantidad2.Content = pr.Cantidad2;

            // Handlers are attached once here; btaceptar_Click starts the worker and ignores
            // clicks while it is still busy.
            CargarCodigo.DoWork += Cargar_CodigoProceso;
            CargarCodigo.RunWorkerCompleted += Cargar_CodigoFin;
        }
        /// <summary>
        /// Runs on the worker thread: e.Argument is the relative URL built in btaceptar_Click, and
        /// the Reader returned by bases.leer becomes e.Result.
        /// </summary>
        private void Cargar_CodigoProceso(object sender, DoWorkEventArgs e)
        {
            Reader rd = bases.leer(e.Argument.ToString());
            e.Result = rd;

        }
        /// <summary>
        /// Back on the UI thread, a successful Reader must carry an integer in Data, which becomes
        /// idorden; both the success and failure branches stop the button spinner.
        /// </summary>
        private void Cargar_CodigoFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Reader rd = (Reader)e.Result;
                if (rd.Estado)
                {
                    Console.WriteLine(rd.Data);
                    idorden = int.Parse(rd.Data);
                    ButtonProgressAssist.SetIsIndeterminate(btaceptar, false);
                    DialogHost.Close("RootDialog");
                }
                else
                {
                    ButtonProgressAssist.SetIsIndeterminate(btaceptar, false);
                    bases.mensaje(2, "Sin resultados");
                }
            }
            catch (Exception ex)
            {

            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Linear search of Var.tiendas by display name; returns the id of the last match, or 0
        /// when no store matches.
        /// </summary>
        private int idtienda(String ti)
        {
            int id = 0;
            foreach (Tiendas t in Var.tiendas)
            {
                if (ti.Equals(t.Tienda.ToString()))
                {
                    id = t.IdTienda;
                }
            }
            return id;
        }
        private void btaceptar_Click(object sender, RoutedEventArgs e)
        {
            // A second click while the request is in flight is ignored instead of queuing another
            // upload.
            if (CargarCodigo.IsBusy)
            {
                return;
            }
            List<Object> asigns = new List<object>();
            ButtonProgressAssist.SetIsIndeterminate(btaceptar, true);
            int cant1 = 0, cant2 = 0;
            List<CantidadesEnvio> list = new List<CantidadesEnvio>();
            // Each row must have two non-empty integer amounts; the first failing row stops
            // validation, clears the spinner and leaves producto unchanged.
            foreach (ItemCantidad item in lista.Children)
            {
                
                if (item.txtcantidad.Text.Equals(""))
                {
                    bases.mensajelibre(2, "El campo de Cantidad 1 no puede estar vacio", "Deta");
                    ButtonProgressAssist.SetIsIndeterminate(btaceptar, false);
                    return;
                }
                if (item.txtcantidad2.Text.Equals(""))
                {
                    bases.mensajelibre(2, "El campo de Cantidad 2 no puede estar vacio", "Deta");
                    ButtonProgressAssist.SetIsIndeterminate(btaceptar, false);
                    return;
                }
               
                // The input filter limits typing, but pasted text can still reach here, where a
                // non-numeric value is rejected.
                int c1, c2;
                if (!int.TryParse(item.txtcantidad.Text, out c1) || !int.TryParse(item.txtcantidad2.Text, out c2))
                {
                    bases.mensajelibre(2, "El campo de Cantidad debe ser numérico", "Deta");
                    ButtonProgressAssist.SetIsIndeterminate(btaceptar, false);
                    return;
                }
                // The store id comes from matching the row's label against Var.tiendas, not from
                // the idtiendas list built in the constructor.
                int ti = idtienda(item.txtienda.Content.ToString());
                Console.WriteLine(ti.ToString()+ " idti");
                asigns.Add(new { id = ti, cant1 = c1, cant2 = c2});
                CantidadesEnvio can = new CantidadesEnvio();
                can.IdTienda = ti;
                can.Cantidad1 = c1;
                can.Cantidad2 = c2;
                cant1 += c1;
                cant2 += c2;
                list.Add(can);
            }
            
            // Totals are checked against the product's stock only after every row passes: for
            // example, rows of 3 and 4 give cant1 = 7, which is rejected when Cantidad1 is 5.
            if (cant1 > producto.Cantidad1)
            {
                bases.mensajelibre(2, "La cantidad 1 supera el stock actual","Deta");
                ButtonProgressAssist.SetIsIndeterminate(btaceptar, false);
                return;
            }
            if (cant2 > producto.Cantidad2)
            {
                bases.mensajelibre(2, "La cantidad 2 supera el stock actual", "Deta");
                ButtonProgressAssist.SetIsIndeterminate(btaceptar, false);
                return;
            }
            // From here on the split is stored on producto and aceptar is true, whatever the
            // server later answers.
            producto.SubCantidad1 = cant1;
            producto.SubCantidad2 = cant2;
            producto.Cantidades = list;
            aceptar = true;
            String jsontiendas = JsonConvert.SerializeObject(idtiendas, Newtonsoft.Json.Formatting.Indented);
            String jsonasign = JsonConvert.SerializeObject(asigns, Newtonsoft.Json.Formatting.Indented);
            // Both JSON arrays are Base64-encoded so they fit in the query string; the whole URL
            // is handed to the worker as its argument.
            CargarCodigo.RunWorkerAsync(prefijo + "detalle.php?code=" + Var.code + "&idenvio=" + idenvio + "&idtienda=" + idtiend + "&idtiendas="+bases.Base64Encode(jsontiendas)+"&idusuario=" + Var.idusuario + "&estimada=" + fecha + "&idinventario=" + producto.Idproducto + "&cantidades="+bases.Base64Encode(jsonasign));

        }
    }
}
