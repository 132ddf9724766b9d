/*
 * A product search panel. Pressing Enter in txtbusqueda builds a query path from the text, the
 * chosen category and the shared settings in Var, and a BackgroundWorker passes it to bases.read
 * off the UI thread. When the worker completes, llenarbusqueda turns each returned row into a
 * Producto shown as a Detalle_Producto in panelbusqueda. When a row raises DatosGuardados, its
 * product is appended to detalle and, unless chbus is checked, the dialog is closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using MaterialDesignThemes.Wpf;
using SYNORIO.Utilidades;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para Buscador.xaml
    /// </summary>
    public partial class Buscador : UserControl
    {
        Conexion bases = new Conexion();
        /// <summary>
        /// BackgroundWorker raises RunWorkerCompleted on the thread that started it, so
        /// Cargar_BusquedaFin can update controls directly.
        /// </summary>
        BackgroundWorker CargarBusqueda = new BackgroundWorker();
        public Buscador()
        {
            InitializeComponent();
            CargarBusqueda.DoWork += Cargar_BusquedaProceso;
            CargarBusqueda.RunWorkerCompleted += Cargar_BusquedaFin;
        }
        private void Cargar_BusquedaProceso(object sender, DoWorkEventArgs e)
        {
            // e.Argument is the relative path built in txtbusqueda_KeyDown, and the Lectura
            // travels to Cargar_BusquedaFin through e.Result.
            Lectura informacion = bases.read(e.Argument.ToString());
            e.Result = informacion;
        }
        private void Cargar_BusquedaFin(object sender, RunWorkerCompletedEventArgs e)
        {
            llenarbusqueda((Lectura)e.Result);
        }
        string prefijo = "vender/";
        /// <summary>
        /// Products are only ever appended to this list, across any number of searches; nothing in
        /// this class removes them.
        /// </summary>
        public List<Producto> detalle = new List<Producto>();
        private void txtbusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    // Old results are cleared before the text is checked, so an empty search still
                    // empties the panel.
                    panelbusqueda.Children.Clear();
                    if (!txtbusqueda.Text.Equals(""))
                    {
                        // "0" is sent whenever no category is selected, including after
                        // Button_Click resets the combo.
                        string idcategoria = "0";
                        if (cmbcategoria.SelectedIndex > -1)
                        {
                            idcategoria = ((ComboBoxItem)cmbcategoria.SelectedItem).Tag.ToString();
                        }
                        cargabusqueda.Visibility = Visibility.Visible;
                        // Only the search text is escaped. For example, the text "cable usb" with
                        // category 5 selected adds "&cadena=cable%20usb" and ends the path with
                        // "&idcategoria=5".
                        CargarBusqueda.RunWorkerAsync(prefijo + "busqueda.php?categoria=" + Var.categoria.ToString() + "&cadena=" + Uri.EscapeDataString(txtbusqueda.Text) + "&marca=" + Var.marca.ToString() + "&idtienda=" + Var.idtienda + "&idcategoria=" + idcategoria);
                    }
                    else
                    {
                        bases.mensaje(2, "Ingresa un texto a buscar");
                    }
                }
                catch (Exception)
                { }
            }
        }

        private void llenarbusqueda(Lectura busqueda)
        {
            if (busqueda.Datos != null)
            {
                for (int i = 0; i < busqueda.Datos.Count; i++)
                {
                    // Each entry in Datos is turned back into JSON text and parsed again, so its
                    // fields can be read by key.
                    dynamic array = JsonConvert.DeserializeObject(busqueda.Datos[i].ToString());
                    Producto producto = new Producto
                    {
                        correlativo = (array["correlativo"]).ToString()
                    };
                    producto.codigo = (array["codigo"]).ToString();
                    producto.categoria = (array["categoria"]).ToString();
                    producto.producto = (array["producto"]).ToString();
                    producto.marca = (array["marca"]).ToString();
                    // The int and double values are parsed from the text form of each field;
                    // compra is read using the current culture's number format.
                    producto.stock = int.Parse(array["stock"].ToString());
                    producto.cantidad1 = int.Parse(array["cantidad1"].ToString());
                    producto.cantidad2 = int.Parse(array["cantidad2"].ToString());
                    producto.idinventario = int.Parse(array["idinventario"].ToString());
                    producto.idproducto = int.Parse(array["idproducto"].ToString());
                    producto.compra = double.Parse(array["compra"].ToString());
                    producto.presentaciones = array["presentaciones"].ToString();
                    // Prese is set only after presentaciones has been assigned. Its preciosel
                    // starts at Prede.precio, so each row starts at that price with a quantity of
                    // 1.
                    producto.Prese = producto.Prede;
                    producto.cantidad = 1;
                    producto.Prese.preciosel = producto.Prede.precio;
                    Detalle_Producto item = new Detalle_Producto(producto);
                    item.txtcodigobarra.Text = producto.codigo;
                    item.txtcodigo.Text = producto.correlativo;
                    // If both flags are 1, the label is "categoria producto marca". If only
                    // mostrarcategoria is 1, marca is dropped. If only mostrarmarca is 1,
                    // categoria is dropped. Otherwise the label is the product name alone.
                    if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                    {
                        item.txtproducto.Text = producto.categoria + " " + producto.producto + " " + producto.marca;
                    }
                    else
                    {
                        if (Var.mostrarcategoria == 1)
                        {
                            item.txtproducto.Text = producto.categoria + " " + producto.producto;
                        }
                        else if (Var.mostrarmarca == 1)
                        {
                            item.txtproducto.Text = producto.producto + " " + producto.marca;
                        }
                        else
                        {
                            item.txtproducto.Text = producto.producto;
                        }
                    }
                    // This column shows the stock, not the quantity being sold.
                    item.txtcantidad.Text = producto.stock.ToString();
                    item.txtprecio.Text = bases.dinero(producto.Prede.precio);
                    item.DatosGuardados += itemenviar;
                    panelbusqueda.Children.Add(item);
                }
            }
            else
            {
                // With no rows, Estado decides the outcome: false reports an error and true
                // reports no results.
                if (!busqueda.Estado)
                {
                    bases.error("Root");
                }
                else
                {
                    bases.mensaje(4, "Sin resultados");
                }
            }
            // The loading indicator shown in txtbusqueda_KeyDown is hidden here, whether there
            // were rows or not.
            this.cargabusqueda.Visibility = Visibility.Hidden;
        }

        private void itemenviar(object sender, EventArgs e)
        {
            Detalle_Producto detalleItem = (Detalle_Producto)sender;
            detalle.Add(detalleItem.producto);
            // IsChecked is a nullable bool, so both true and null keep the dialog open for further
            // picks.
            if (chbus.IsChecked == false)
            {
                MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute("root", btcerrar);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtbusqueda.Focus();
            // The category combo is filled only when categories are enabled, and only with entries
            // whose estado is 1. The Tag holds the id sent as idcategoria.
            if (Var.categoria == 1)
            {
                foreach (SYNORIO.Entidades.Clases.Categoria elemento in Var.categorias)
                {
                    if (elemento.estado == 1)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = elemento.categoria;
                        item.Tag = elemento.idcategoria;
                        this.cmbcategoria.Items.Add(item);
                    }
                }
            }
            // The stored setting only pre-checks the box here; it is never cleared when the
            // setting is 0.
            if (Var.mantener_busqueda == 1)
            {
                chbus.IsChecked = true;
                Var.mantener_busqueda_temp = Var.mantener_busqueda;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection makes the next search send idcategoria "0".
            cmbcategoria.SelectedIndex = -1;
        }

        private void chbus_Checked(object sender, RoutedEventArgs e)
        {
            // Only the temporary flag follows the checkbox; Var.mantener_busqueda itself is left
            // unchanged.
            Var.mantener_busqueda_temp = 1;
        }

        private void chbus_Unchecked(object sender, RoutedEventArgs e)
        {
            Var.mantener_busqueda_temp = 0;
        }
    }
}
