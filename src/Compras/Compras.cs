/*
 * Runs a purchase-entry screen. The user locks a store, searches that store's products or starts a
 * new one, and fills in quantity, cost, expiry and sale presentations. Each save posts one product
 * line to the server together with the invoice header: provider, number and date. Four
 * BackgroundWorkers carry the network calls (product search, presentation load, barcode check and
 * purchase write); each DoWork only calls bases, and each completion handler updates the controls.
 * Shared state links these steps: tiendasel gates search and saving, nuevo picks between a new and
 * an existing product, btagregarfac.Tag holds the chosen ProductoCompra, and btcargarfac.Tag with
 * totalcompra track the current purchase for the view and close buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using Newtonsoft.Json;
using SYNORIO.Configuraciones;
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades.Clases;
using Presentaciones = SYNORIO.Inventario.Presentaciones;

namespace SYNORIO.Compras
{
    /// <summary>
    /// Lógica de interacción para Compras.xaml
    /// </summary>
    public partial class Compras : UserControl
    {
        /// <summary>
        /// Each worker gets one DoWork and RunWorkerCompleted pair in asignacion. DoWork only calls
        /// the server and stores the reply in e.Result, so every control is touched only in the
        /// completion handlers.
        /// </summary>
        BackgroundWorker CargarBusqueda = new BackgroundWorker();
        BackgroundWorker CargarPresentaciones = new BackgroundWorker();
        BackgroundWorker AgregarCompra = new BackgroundWorker();
        BackgroundWorker Verificar = new BackgroundWorker();
        /// <summary>
        /// True only between btproducto_Click and the next limpiar. It decides whether a save sends
        /// zero ids for a new product or the ids of the ProductoCompra held in btagregarfac.Tag.
        /// </summary>
        bool nuevo = false;
        /// <summary>
        /// Running amount of the current purchase. It grows by quantity times purchase price on
        /// each save, is seeded from the loaded amount in btcargarfac_Click, and goes back to 0 in
        /// cambio and after a purchase is closed.
        /// </summary>
        double totalcompra = 0;
        /// <summary>
        /// Every server call, message box, money format and input filter in this control goes
        /// through this one Conexion instance.
        /// </summary>
        private Utilidades.Conexion bases = new Utilidades.Conexion();
        /// <summary>
        /// Prepended only to the purchase-write endpoint; the other calls spell out their full
        /// paths.
        /// </summary>
        private string prefijo = "compras/";
        private string c = ",";
        /// <summary>
        /// Id of the chosen store, where 0 means none has been chosen yet; that blocks search, new
        /// product and saving. Once cmbtienda_DropDownClosed sets it, the combo is disabled, so the
        /// value stays fixed afterwards.
        /// </summary>
        int tiendasel = 0;
        /// <summary>
        /// Search results shown in grid1. Each successful search replaces the whole list instead of
        /// adding to it.
        /// </summary>
        private List<ProductoCompra> productos = new List<ProductoCompra>();
        public Compras()
        {
            InitializeComponent();
            // The es-GT language makes both date pickers format their text in that culture.
            // dpfechafactura's text is checked for emptiness before saving.
            var cultura = XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = cultura;
            dpfechafactura.Language = cultura;
            
            // Handlers are attached once here; running asignacion a second time would attach them
            // twice and run every completion handler twice.
            asignacion();
        }
        private void asignacion()
        {
            CargarPresentaciones.DoWork += Cargar_PressProceso;
            CargarPresentaciones.RunWorkerCompleted += Cargar_PressFin;
            //////////////////////
            CargarBusqueda.DoWork += Cargar_BusquedaProceso;
            CargarBusqueda.RunWorkerCompleted += Cargar_BusquedaFin;
            //////////////////////
            AgregarCompra.DoWork += Cargar_CompraProceso;
            AgregarCompra.RunWorkerCompleted += Cargar_CompraFin;
            //////////////////
            Verificar.DoWork += Cargar_VerificarProceso;
            Verificar.RunWorkerCompleted += Cargar_VerificarFin;
        }
        private void Cargar_BusquedaProceso(object sender, DoWorkEventArgs e)
        {
            // The request carries the global category and brand flags, the search text and the
            // store id. Uri.EscapeDataString keeps spaces and characters such as & in the text
            // from breaking the query string; for example, "agua 600" goes out as
            // cadena=agua%20600.
            Entidades.Reader resultado = bases.leer("inventario/busqueda.php?categoria=" + Var.categoria.ToString() + "&cadena=" +
                Uri.EscapeDataString(e.Argument.ToString()) + "&marca=" + Var.marca.ToString() + "&idtienda=" + tiendasel.ToString());

            e.Result = resultado;
        }
        private void Cargar_BusquedaFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A reply with Estado false leaves the grid empty, because the Enter handler has
                // already cleared it. A cast or JSON error falls into the empty catch, and the
                // loader is hidden after it either way.
                Entidades.Reader resultado = (Entidades.Reader)e.Result;
                if (resultado.Estado)
                {
                    productos = JsonConvert.DeserializeObject<List<ProductoCompra>>(resultado.Data);
                    grid1.ItemsSource = productos;
                }
                ButtonProgressAssist.SetIsIndicatorVisible(btagregarfac, false);
                ButtonProgressAssist.SetIsIndeterminate(btagregarfac, false);
            }
            catch (Exception) { }
            carga.Visibility = Visibility.Hidden;
        }


        private void Cargar_VerificarProceso(object sender, DoWorkEventArgs e)
        {
            // Only the barcode is sent. The completion handler reads a non-null Datos in the reply
            // as a sign that the code is already taken.
            Entidades.Lectura resultado = bases.read("compras/verificar.php?codigo=" + e.Argument.ToString());

            e.Result = resultado;
        }
        private void Cargar_VerificarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Entidades.Lectura resultado = (Entidades.Lectura)e.Result;
                // Any returned row means another product already has this barcode. The field is
                // emptied and refocused so the user has to enter a different code before saving.
                if (resultado.Datos != null)
                {
                    bases.mensaje(2, "El codigo de barras ya existe");
                    txtcodigobarra.Text = "";
                    txtcodigobarra.Focus();
                }
                carga.Visibility = Visibility.Collapsed;
            }
            catch (Exception) { }

            cargapres.Visibility = Visibility.Collapsed;
        }
        private void Cargar_PressProceso(object sender, DoWorkEventArgs e)
        {
            // Asks for the presentations of one inventory row; btver_Click supplies the id.
            Entidades.Lectura resultado = bases.read("inventario/cargarpresentaciones.php?idinventario=" + e.Argument.ToString());
            e.Result = resultado;
        }

        /// <summary>
        /// Attached to the Eliminar event of each Presentaciones row. It asks for confirmation in
        /// the RootDialog host and removes the row only when the dialog's answer is 1. A removed
        /// row no longer counts toward the items total or the matriz built on save.
        /// </summary>
        private async void eliminar(object sender, EventArgs e)
        {
            Utilidades.Mensaje mensaje = new Utilidades.Mensaje(3, "Realmente Deseas eliminar esta Presentacion?");
            await DialogHost.Show(mensaje, "RootDialog");
            if (mensaje.respuesta == 1)
            {
                Presentaciones p = (Presentaciones)sender;
                lista.Children.Remove(p);
            }
        }
        private void Cargar_PressFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Each Datos entry is a JSON object read through dynamic indexing, and prede and
                // descuento tick their check boxes only when they equal 1. A row whose fields fail
                // to parse throws, the catch ends the loop, and rows added before it stay in
                // lista.
                Entidades.Lectura resultado = (Entidades.Lectura)e.Result;
                if (resultado.Datos != null)
                {
                    for (int i = 0; i <= resultado.Datos.Count - 1; i++)
                    {
                        dynamic datos = JsonConvert.DeserializeObject(resultado.Datos[i].ToString());
                        Presentaciones presentacion = new Presentaciones();
                        int idpresentacion = int.Parse(datos["idpresentacion"].ToString());
                        int prede = int.Parse(datos["prede"].ToString());
                        int descuento = int.Parse(datos["descuento"].ToString());
                        presentacion.idpresentacion = idpresentacion;
                        if (prede == 1)
                        {
                            presentacion.chprede.IsChecked = true;
                        }
                        presentacion.txtpresentacion.Text = datos["presentacion"].ToString();
                        presentacion.txtprecio.Text = datos["precio"].ToString();
                        presentacion.txtcantidad.Text = datos["cantidad"].ToString();
                        if (descuento == 1)
                        {
                            presentacion.chdescuento.IsChecked = true;
                        }
                        presentacion.Eliminar += eliminar;
                        // indice records the row's position in load order.
                        presentacion.indice = i;
                        lista.Children.Add(presentacion);
                    }
                }
            }
            catch (Exception) { }

            cargapres.Visibility = Visibility.Collapsed;
        }

        private void Cargar_CompraProceso(object sender, DoWorkEventArgs e)
        {
            // The argument is the key/value list built in btagregarfac_Click, where each inner
            // list is one key followed by its value.
            Entidades.Lectura resultado = bases.write(prefijo + "agregarcompra.php", (List<List<string>>)e.Argument);
            e.Result = resultado;
        }


        private void Cargar_CompraFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Entidades.Lectura resultado = (Entidades.Lectura)e.Result;
                if (resultado.Estado)//compra insertada
                {
                    // Every returned row overwrites btcargarfac.Tag, so the idcompra of the last
                    // row wins. That id is what the view and close buttons later use.
                    for (int i = 0; i <= resultado.Datos.Count - 1; i++)
                    {
                        dynamic datos = JsonConvert.DeserializeObject(resultado.Datos[i].ToString());
                        string idcompra = datos["idcompra"].ToString();
                        btcargarfac.Tag = idcompra;
                    }
                    bases.mensaje(1, "Compra Agregada Exitosamente");
                    // btagregarfac_Click increased totalcompra before the request started, so the
                    // label already includes this line.
                    lbmonto.Content = bases.dinero(totalcompra);

                    if (nuevo)
                    {
                        gridpro.Visibility = Visibility.Collapsed;
                    }
                    // limpiar resets nuevo and hides the product panel, so the next line has to
                    // start again from a search or a new product.
                    limpiar();
                    ButtonProgressAssist.SetIsIndicatorVisible(btagregarfac, false);
                    ButtonProgressAssist.SetIsIndeterminate(btagregarfac, false);
                }
                else
                {
                    bases.mensaje(2, "Ha ocurrido un error, intenta de nuevo");
                }
            }
            catch (Exception)
            {

            }
            cargaagregar.Visibility = Visibility.Collapsed;
        }

        private async void btproveedor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the provider editor with no existing record. On success, the combo is
                // rebuilt from Var.proveedores and the name typed in the dialog is selected by
                // setting the combo's text.
                Editar_Proveedor elemento = new Editar_Proveedor(null);
                await DialogHost.Show(elemento, "RootDialog");
                if (elemento.res == true)
                {
                    cmbproveedor.Items.Clear();
                    foreach (Entidades.Clases.Proveedor item in Var.proveedores)
                    {
                        ComboBoxItem itemi = new ComboBoxItem();
                        itemi.Content = item.proveedor;
                        itemi.Tag = item.idproveedor;
                        cmbproveedor.Items.Add(itemi);
                    }
                    // Setting Text does not raise DropDownClosed, so this selection does not run
                    // cambio.
                    cmbproveedor.Text = elemento.txtproveedor.Text;
                }
            }
            catch (Exception) { }
        }

        private void btproducto_Click(object sender, RoutedEventArgs e)
        {
            if (tiendasel == 0)
            {
                bases.mensaje(2, "Selecciona una tienda antes");
            }
            else
            {
                // limpiar clears nuevo, so it has to run before nuevo is set to true. The form
                // then starts with one empty presentation row.
                limpiar();
                nuevo = true;
                gridpro.Visibility = Visibility.Visible;
                Presentaciones presentacion = new Presentaciones();
                presentacion.Eliminar += eliminar;
                // The new row's indice is its position at the end of lista.
                presentacion.indice = lista.Children.Count;
                lista.Children.Add(presentacion);
            }
        }
        private void txtbusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (tiendasel == 0)
                {
                    bases.mensaje(2, "Selecciona una tienda antes");
                }
                else
                {
                    if (txtbusqueda.Text.Length == 0)
                    {
                        bases.mensaje(2, "Ingresa un texto a buscar");
                    }
                    else
                    {
                        try
                        {
                            // The loader is shown and the old results and form are cleared before
                            // the worker starts. Because productos is a plain list, the grid's
                            // ItemsSource is reset instead of relying on change notification.
                            carga.Visibility = Visibility.Visible;
                            gridpro.Visibility = Visibility.Hidden;
                            productos.Clear();
                            grid1.ItemsSource = null;
                            limpiar();
                            // If a search is still running, RunWorkerAsync throws
                            // InvalidOperationException, and the empty catch drops this request.
                            CargarBusqueda.RunWorkerAsync(txtbusqueda.Text);
                        }
                        catch (Exception) { }
                    }
                }
            }
        }
        /// <summary>
        /// Resets the product form to empty, removes every presentation row and sets nuevo back to
        /// false. The invoice header fields, both button Tags and totalcompra are left as they are.
        /// </summary>
        private void limpiar()
        {
            lista.Children.Clear();
            txtcodigo.Text = "";
            txtcodigobarra.Text = "";
            txtproducto.Text = "";
            cmbcategoria.Text = "";
            cmbmarca.Text = "";
            txtcantidad.Text = "0";
            txtminimo.Text = "0";
            txtcompra.Text = "0";
            chfecha.IsChecked = false;
            // The expiry picker gets today's date but Vence is unticked, so a save made without
            // ticking it sends the 1990-01-01 placeholder.
            dpfecha.SelectedDate = DateTime.Now;
            nuevo = false;
            lbcantidad.Content = "";
            lbprecio.Content = "";
            gridpro.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Closing needs a loaded or just-saved purchase id in btcargarfac.Tag. Ver_compra opens
        /// with 1 as its second argument, whereas the view button passes 0. Only when its anulacion
        /// flag comes back true are the id and the running total dropped.
        /// </summary>
        private async void btcerrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (btcargarfac.Tag != null)
                {
                    Ver_compra ver = new Ver_compra(btcargarfac.Tag.ToString(), 1);
                    await DialogHost.Show(ver, "RootDialog");
                    if (ver.anulacion == true)
                    {
                        bases.mensaje(1, "Compra Cerrada Exitosamente");
                        btcargarfac.Tag = null;
                        totalcompra = 0;
                        lbmonto.Content = bases.dinero(totalcompra);
                        
                    }
                }
                else
                {
                    bases.mensaje(2, "Carga una compra, para poder cerrarla");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds an empty presentation row, whose indice is its position at the end of lista.
        /// </summary>
        private void btagregaroress_Click(object sender, RoutedEventArgs e)
        {
            Presentaciones presentacion = new Presentaciones();
            presentacion.Eliminar += eliminar;
            presentacion.indice = lista.Children.Count;
            lista.Children.Add(presentacion);
        }

        /// <summary>
        /// Uses the same id check as closing, but opens Ver_compra with 0 and hides its close
        /// button, so this path only displays the purchase.
        /// </summary>
        private async void btverfac_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (btcargarfac.Tag != null)
                {
                    Ver_compra ver = new Ver_compra(btcargarfac.Tag.ToString(), 0);
                    ver.btcerrarfac.Visibility = Visibility.Collapsed;
                    await DialogHost.Show(ver, "RootDialog");
                }
                else
                {
                    bases.mensaje(2, "Carga una compra, para poder visualizarla");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A non-null respuesta is read by position: [0] purchase id, [1] provider name, [2]
        /// invoice number, [3] invoice date text and [4] formatted amount. A null respuesta changes
        /// nothing. A parse failure lands in the empty catch and keeps whatever fields were already
        /// set.
        /// </summary>
        private async void btcargarfac_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CargarFactura cargarFactura = new CargarFactura();
                await DialogHost.Show(cargarFactura, "RootDialog");
                if (cargarFactura.respuesta!=null)
                {
                    cmbproveedor.Text = cargarFactura.respuesta[1];
                    txtfactura.Text=cargarFactura.respuesta[2];
                    dpfechafactura.SelectedDate = DateTime.Parse(cargarFactura.respuesta[3]);
                    // Set after the number and date, whose change handlers clear it.
                    btcargarfac.Tag=cargarFactura.respuesta[0];
                    lbmonto.Content=cargarFactura.respuesta[4];
                    // The running total goes on from the loaded amount, read back from
                    // bases.dinero's text (Var.moneda, ". ", then the number).
                    totalcompra = double.Parse(cargarFactura.respuesta[4].Substring(Var.moneda.Length + 2), NumberStyles.Currency);
                    gridpro.Visibility = Visibility.Hidden;

                    // limpiar clears only the product form, so the header that was just loaded and
                    // the new running total are kept.
                    limpiar();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Provider, invoice number and invoice date all call cambio, so editing any of them
        /// detaches the screen from the loaded purchase.
        /// </summary>
        private void cmbproveedor_DropDownClosed(object sender, EventArgs e)
        {
            cambio();
        }

        private void txtfactura_TextChanged(object sender, TextChangedEventArgs e)
        {
            cambio();
        }

        private void dpfechafactura_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            cambio();
        }

        /// <summary>
        /// Checks the store, provider, invoice date and product form, then the prices. It then
        /// builds the key/value payload and the presentation matrix and starts AgregarCompra. A
        /// failed check shows at most one message and sends nothing.
        /// </summary>
        private void btagregarfac_Click(object sender, RoutedEventArgs e)
        {
            // A click while the previous line is still being saved is ignored.
            if (AgregarCompra.IsBusy)
            {
                return;
            }
            if (tiendasel == 0)
            {
                bases.mensaje(2, "Selecciona una tienda antes");
            }
            else
            {
                if (cmbproveedor.Text.Equals(""))
                {
                    bases.mensaje(2, "Selecciona un proveedor");
                }
                else
                {
                    if (dpfechafactura.Text.Equals(""))
                    {
                        bases.mensaje(2, "Selecciona una fecha de factura");
                    }
                    else
                    {
                        // The selected item's Tag and Content become idproveedor and proveedor in
                        // the payload.
                        ComboBoxItem proveedor = (ComboBoxItem)cmbproveedor.SelectedItem;
                        if (verificar())
                        {
                            //verificar si precio de venta no es menor a precio de compra, solo si Var.desbloquearcompra es 0 
                            double precioVentaNuevo;
                            // Despite its name, this variable holds the purchase price typed in
                            // txtcompra; text that does not parse counts as 0.
                            if (!double.TryParse(txtcompra.Text, out precioVentaNuevo))
                            {
                                precioVentaNuevo = 0;
                            }
                            bool puede = true;
                            // When Var.desbloquearcompra is 0, every presentation's sale price
                            // must be at least the purchase price. Example: with a purchase price
                            // of 10 and presentations at 12 and 8, the 8 stops the loop and the
                            // save is refused. A non-numeric sale price reached in the loop aborts
                            // at once with its own message.
                            if (Var.desbloquearcompra == 0)
                            {
                                for (int i = 0; i < lista.Children.Count; i++)
                                {
                                    Presentaciones presentaciones = (Presentaciones)lista.Children[i];
                                    double precioventa;
                                    if (double.TryParse(presentaciones.txtprecio.Text, out precioventa))
                                    {
                                        if (precioventa < precioVentaNuevo)
                                        {
                                            puede = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        bases.mensaje(2, "Los precios de Venta no son válidos");
                                        return;
                                    }
                                }
                            }
                            if (puede)
                            {
                                List<List<string>> resultado = new List<List<string>>();
                                // chfactura, which is shown only when Var.cantidad2 is 1, is sent
                                // as the mercado flag with the value 1 or 0.
                                if (chfactura.IsChecked == true)
                                {
                                    resultado.Add(new List<string>() { "mercado", "1" });
                                }
                                else
                                {
                                    resultado.Add(new List<string>() { "mercado", "0" });
                                }
                                // A new product has no ids, stock or previous cost yet, so zeros
                                // and the 1990-01-01 placeholder date fill those keys. An existing
                                // product takes them from the ProductoCompra that btver_Click
                                // stored in btagregarfac.Tag.
                                if (nuevo)
                                {
                                    resultado.Add(new List<string>() { "nuevo", "1" });
                                    resultado.Add(new List<string>() { "idproducto", "0" });
                                    resultado.Add(new List<string>() { "idinventario", "0" });
                                    resultado.Add(new List<string>() { "cantidadactual", "0" });
                                    resultado.Add(new List<string>() { "fechant", "1990-01-01" });
                                    resultado.Add(new List<string>() { "comprant", "0" });
                                }
                                else
                                {
                                    ProductoCompra productoCompra = (ProductoCompra)btagregarfac.Tag;
                                    resultado.Add(new List<string>() { "nuevo", "0" });
                                    resultado.Add(new List<string>() { "idproducto", productoCompra.idproducto.ToString() });
                                    resultado.Add(new List<string>() { "idinventario", productoCompra.idinventario.ToString() });
                                    resultado.Add(new List<string>() { "cantidadactual", productoCompra.stock.ToString() });
                                    resultado.Add(new List<string>() { "fechant", productoCompra.fecha_ven });
                                    resultado.Add(new List<string>() { "comprant", productoCompra.compra.ToString() });
                                }
                                resultado.Add(new List<string>() { "codigo", txtcodigobarra.Text });
                                resultado.Add(new List<string>() { "correlativo", txtcodigo.Text });
                                resultado.Add(new List<string>() { "producto", txtproducto.Text });
                                resultado.Add(new List<string>() { "peso", txtpeso.Text });
                                // Category and brand ids come from the selected item's Tag only
                                // when those features are on; otherwise 0 is sent.
                                if (Var.categoria == 1)
                                {
                                    ComboBoxItem itemcat = (ComboBoxItem)cmbcategoria.SelectedItem;
                                    resultado.Add(new List<string>() { "idcategoria", itemcat.Tag.ToString() });
                                }
                                else
                                {
                                    resultado.Add(new List<string>() { "idcategoria", "0" });
                                }
                                if (Var.marca == 1)
                                {
                                    ComboBoxItem itemmar = (ComboBoxItem)cmbmarca.SelectedItem;
                                    resultado.Add(new List<string>() { "idmarca", itemmar.Tag.ToString() });
                                }
                                else
                                {
                                    resultado.Add(new List<string>() { "idmarca", "0" });
                                }
                                resultado.Add(new List<string>() { "imagen", "" });
                                // productoplano joins the identifying texts with spaces in a fixed
                                // order: correlativo (only when codes are used), barcode,
                                // category, name and brand. Example with every feature on: code
                                // A1, barcode 750, category Bebidas, name Agua and brand Marca
                                // give "A1 750 Bebidas Agua Marca".
                                string productoplano = "";

                                if (Var.usecodigo == 1)
                                {
                                    productoplano = productoplano + txtcodigo.Text + " ";
                                }
                                productoplano = productoplano + txtcodigobarra.Text + " ";
                                if (Var.categoria == 1)
                                {
                                    productoplano = productoplano + cmbcategoria.Text + " ";
                                }
                                productoplano = productoplano + txtproducto.Text;
                                if (Var.marca == 1)
                                {
                                    productoplano = productoplano + " " + cmbmarca.Text;
                                }
                                resultado.Add(new List<string>() { "productoplano", productoplano });
                                resultado.Add(new List<string>() { "compra", txtcompra.Text });
                                resultado.Add(new List<string>() { "minimo", txtminimo.Text });
                                // The picked date is sent, formatted yyyy-MM-dd, only when expiry
                                // tracking is on and Vence is ticked.
                                if (Var.vencimiento == 1 && chfecha.IsChecked == true)
                                {
                                    // Lógica cuando Var.vencimiento es 1
                                    string convertido = dpfecha.SelectedDate.Value.ToString("yyyy-MM-dd");
                                    resultado.Add(new List<string>() { "fecha", convertido });
                                }
                                else
                                {
                                    // With expiry tracking off, or "Vence" unticked, the 1990-01-01
                                    // placeholder is sent instead of a real date.
                                    resultado.Add(new List<string>() { "fecha", "1990-01-01" });
                                }
                                // items is the raw row count and includes incomplete rows. The
                                // request is sent only when no row is incomplete, so at that point
                                // items equals the number of matriz entries.
                                resultado.Add(new List<string>() { "items", lista.Children.Count.ToString() });
                                resultado.Add(new List<string>() { "idtienda", tiendasel.ToString() });
                                resultado.Add(new List<string>() { "idproveedor", proveedor.Tag.ToString() });
                                resultado.Add(new List<string>() { "proveedor", proveedor.Content.ToString() });
                                resultado.Add(new List<string>() { "factura", txtfactura.Text });
                                string convertir = dpfechafactura.SelectedDate.Value.ToString("yyyy-MM-dd");
                                resultado.Add(new List<string>() { "fechafactura", convertir });
                                resultado.Add(new List<string>() { "idusuario", Var.idusuario.ToString() });
                                resultado.Add(new List<string>() { "cantidadnueva", txtcantidad.Text });
                                //////////
                                Dictionary<string, Object> datos = new Dictionary<string, Object>();
                                bool vacio = false;
                                int predetermindo = 0;
                                // aumento starts at 1 and advances only on complete rows, so the
                                // keys stay consecutive.
                                int aumento = 1;
                                for (int i = 0; i <= lista.Children.Count - 1; i++)
                                {
                                    Presentaciones pres = (Presentaciones)lista.Children[i];
                                    string presentacion = pres.txtpresentacion.Text.Trim();
                                    string cantidadPres = pres.txtcantidad.Text.Trim();
                                    string precio = pres.txtprecio.Text.Trim();
                                    string v = pres.txtventa.Text.Trim();
                                    string descuento = pres.txtbonificacion.Text.Trim();

                                    //verificar si el usuario no ha llenado vacio alguno antes de guargar
                                    if (!string.IsNullOrEmpty(presentacion) && !string.IsNullOrEmpty(cantidadPres) && !string.IsNullOrEmpty(precio))
                                    {
                                        int predeterminado = (pres.chprede.IsChecked == true) ? 1 : 0;
                                        if (predeterminado == 1)
                                        {
                                            predetermindo++;
                                        }
                                        int descuentonum = (pres.chdescuento.IsChecked == true) ? 1 : 0;
                                        object[] list = new object[] { pres.idpresentacion, presentacion, cantidadPres,
                                            precio, predeterminado, descuentonum, v, descuento};
                                        datos.Add(aumento.ToString(), list);
                                        aumento++;
                                    }
                                    else
                                    {
                                        vacio = true;
                                    }
                                }

                                // The whole matrix travels as a single JSON string under the
                                // matriz key.
                                string json = System.Text.Json.JsonSerializer.Serialize(datos);
                                resultado.Add(new List<string>() { "matriz", json });
                                // The payload is already built at this point; these checks decide
                                // whether it is sent: at least one row, no incomplete row and
                                // exactly one default. Example: two rows both marked default give
                                // predetermindo 2 and the "only one default" message.
                                if (lista.Children.Count > 0)
                                {
                                    if (vacio == true)
                                    {
                                        bases.mensaje(2, "Hay datos imcompletos en las presentaciones, por favor verifica");
                                    }
                                    else
                                    {
                                        if (predetermindo == 0)
                                        {
                                            bases.mensaje(2, "Selecciona por lo menos un predeterminado");
                                        }
                                        else
                                        {
                                            if (predetermindo > 1)
                                            {
                                                bases.mensaje(2, "Solo puedes seleccionar un predeterminado");
                                            }
                                            else
                                            {
                                                // use_proveedor is appended last and only when the
                                                // setting is on; otherwise the key is absent.
                                                if (Var.use_proveedor == 1)
                                                {
                                                    resultado.Add(new List<string>() { "use_proveedor", "1" });
                                                }
                                                // txtcantidad has already passed verificar's
                                                // int.Parse and non-zero checks. The running total
                                                // grows before the request starts; for example, 5
                                                // units at a purchase price of 12.50 add 62.5.
                                                int cantidad = int.Parse(txtcantidad.Text);
                                                totalcompra = totalcompra + (double)(cantidad * precioVentaNuevo);
                                                // The button's progress indicator stays on until
                                                // Cargar_CompraFin clears it after a successful
                                                // insert.
                                                ButtonProgressAssist.SetIsIndicatorVisible(btagregarfac, true);
                                                ButtonProgressAssist.SetIsIndeterminate(btagregarfac, true);
                                                AgregarCompra.RunWorkerAsync(resultado);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    bases.mensaje(2, "Agrega por lo menos una presentacion");
                                }
                            }
                            else
                            {
                                bases.mensaje(2, "El precio de compra, no puede ser menor a la venta");
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Opens the category editor with no existing record. On success, the combo is rebuilt from
        /// Var.categorias and the name typed in the dialog is selected by text.
        /// </summary>
        private async void btagregarcat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Editar_Categoria elemento = new Editar_Categoria(null);
                await DialogHost.Show(elemento, "RootDialog");
                if (elemento.res == true)
                {
                    cmbcategoria.Items.Clear();
                    foreach (Entidades.Clases.Categoria item in Var.categorias)
                    {
                        ComboBoxItem itemi = new ComboBoxItem();
                        itemi.Content = item.categoria;
                        itemi.Tag = item.idcategoria;
                        cmbcategoria.Items.Add(itemi);
                    }
                    cmbcategoria.Text = elemento.txtcategoria.Text;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the brand editor with no existing record. On success, the combo is rebuilt from
        /// Var.marcas and the name typed in the dialog is selected by text.
        /// </summary>
        private async void btagregarmar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Editar_Marca elemento = new Editar_Marca(null);
                await DialogHost.Show(elemento, "RootDialog");
                if (elemento.res == true)
                {

                    cmbmarca.Items.Clear();
                    foreach (Entidades.Clases.Marca item in Var.marcas)
                    {
                        ComboBoxItem itemi = new ComboBoxItem();
                        itemi.Content = item.marca;
                        itemi.Tag = item.idMarca;
                        cmbmarca.Items.Add(itemi);
                    }
                    cmbmarca.Text = elemento.txtmarca.Text;
                }
            }
            catch (Exception) { }
        }

        private void txtcodigobarra_LostFocus(object sender, RoutedEventArgs e)
        {
            veri();
        }
        /// <summary>
        /// The barcode uniqueness check runs only for new products; editing an existing product's
        /// barcode is not checked here.
        /// </summary>
        private void veri()
        {
            if (nuevo == true)
            {
                // Enter and the focus leaving the field both check; one check at a time runs.
                if (!txtcodigobarra.Text.Equals("") && !Verificar.IsBusy)
                {
                    carga.Visibility = Visibility.Visible;
                    Verificar.RunWorkerAsync(txtcodigobarra.Text);
                }
            }
        }

        /// <summary>
        /// The first store picked is locked in: the combo is disabled, so tiendasel cannot change
        /// while the control is open. The item's Tag holds the store id set in UserControl_Loaded.
        /// </summary>
        private void cmbtienda_DropDownClosed(object sender, EventArgs e)
        {
            if (cmbtienda.SelectedIndex > -1)
            {
                ComboBoxItem tiendaI = (ComboBoxItem)cmbtienda.SelectedItem;
                tiendasel = int.Parse(tiendaI.Tag.ToString());
                cmbtienda.IsEnabled = false;
            }
        }

        /// <summary>
        /// PreviewTextInput runs before the typed text is inserted, so each helper receives the
        /// field's text without the new characters, along with the event args. Invoice number,
        /// quantity and minimum go through bloqueoint; purchase price and weight go through
        /// bloqueodecimal.
        /// </summary>
        private void txtfactura_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtfactura.Text, e);
        }

        private void txtcantidad_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtcantidad.Text, e);
        }

        private void txtcompra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueodecimal(txtcompra.Text, e);
        }

        private void txtpeso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueodecimal(txtpeso.Text, e);
        }

        private void txtminimo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtminimo.Text, e);
        }

        private void txtcodigobarra_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                veri();
            }
        }

        /// <summary>
        /// Each grid row's button carries its ProductoCompra in Tag. limpiar runs first and sets
        /// nuevo to false, so a later save takes the existing-product branch. The form is then
        /// filled and the product is kept in btagregarfac.Tag for the save, while its presentations
        /// load in the background.
        /// </summary>
        private void btver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProductoCompra pro = (sender as Button)?.Tag as ProductoCompra;
                if (pro != null)
                {
                            limpiar();
                    if (Var.categoria == 1)
                    {
                        cmbcategoria.Text = pro.categoria;
                    }
                    else
                    {
                        cmbcategoria.Visibility = Visibility.Hidden;
                    }
                    if (Var.marca == 1)
                    {
                        cmbmarca.Text = pro.marca;
                    }
                    else
                    {
                        cmbmarca.Visibility = Visibility.Hidden;
                    }
                    txtproducto.Text = pro.producto;
                    txtpeso.Text = pro.peso.ToString();
                    txtcodigobarra.Text = pro.codigo;
                    if (Var.usecodigo == 1)
                    {
                        txtcodigo.Text = pro.correlativo;
                    }
                    txtminimo.Text = pro.stock_minimo.ToString();
                    DateTime fechaConvertida;
                    // A fecha_ven that does not parse clears the picker. A parsed date before the
                    // year 2000, such as the 1990-01-01 placeholder that saves send when there is
                    // no expiry, also leaves Vence unticked.
                    if (DateTime.TryParse(pro.fecha_ven, out fechaConvertida))
                    {
                        dpfecha.SelectedDate = fechaConvertida;
                    }
                    else
                    {
                        dpfecha.SelectedDate = null;
                        chfecha.IsChecked = false;
                    }
                    if (dpfecha.SelectedDate == null || dpfecha.SelectedDate.Value.Year < 2000)
                    {
                        chfecha.IsChecked = false;
                    }
                    else
                    {
                        chfecha.IsChecked = true;
                    }
                    lbcantidad.Content = "Cantidad Actual: " + pro.stock.ToString();
                    lbprecio.Content = "Precio Compra Actual: " + pro.Compra;

                    // An exento of 1 selects the second entry of cmbexento; any other value
                    // selects the first.
                    cmbexento.SelectedIndex = pro.exento == 1 ? 1 : 0;

                    btagregarfac.Tag = pro;
                    cargapres.Visibility = Visibility.Visible;
                    // Rows are cleared again right before the load, so the asynchronous result
                    // fills an empty list.
                    lista.Children.Clear();
                    CargarPresentaciones.RunWorkerAsync(pro.idinventario);
                    gridpro.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {
                bases.error("Hubo un error al carga el producto,recarga el modulo de Compras");
            }
        }
        /// <summary>
        /// Checks the product fields in a fixed order, and each failed check overwrites noerror, so
        /// only the last failure in that order is reported. Example: an empty name and an empty
        /// minimum end with noerror 6 and the stock-minimum message. Category, brand and expiry are
        /// checked only when their features are on. It returns true only when noerror stays 0, and
        /// any exception returns false.
        /// </summary>
        private bool verificar()
        {
            try
            {
                int noerror = 0;
                if (txtproducto.Text.Equals(""))
                {
                    noerror = 2;
                }
                if (Var.categoria == 1)
                {
                    if (cmbcategoria.Text.Equals(""))
                    {
                        noerror = 3;
                    }
                    else
                    {
                        ComboBoxItem itemcat = (ComboBoxItem)cmbcategoria.SelectedItem;
                        if (itemcat.Tag == null)
                        {
                            noerror = 9;
                        }
                    }
                }
                if (Var.marca == 1)
                {
                    if (cmbmarca.Text.Equals(""))
                    {
                        noerror = 4;
                    }
                    else
                    {
                        ComboBoxItem itemmar = (ComboBoxItem)cmbmarca.SelectedItem;
                        if (itemmar == null)
                        {
                            noerror = 10;
                        }
                    }
                }
                if (txtcantidad.Text.Equals(""))
                {
                    noerror = 5;
                }
                if (txtminimo.Text.Equals(""))
                {
                    noerror = 6;
                }
                if (txtcompra.Text.Equals(""))
                {
                    noerror = 7;
                }
                if (Var.vencimiento == 1)
                {
                    if (dpfecha.Text.Equals(""))
                    {
                        noerror = 8;
                    }
                }
                if (int.Parse(txtcantidad.Text) == 0)
                {
                    noerror = 9;
                }
                switch (noerror)
                {
                    case 2:
                        bases.mensaje(2, "Ingresa un nombre de producto");
                        break;
                    case 3:
                        bases.mensaje(2, "Selecciona una categoria");
                        break;
                    case 4:
                        bases.mensaje(2, "Selecciona una marca");
                        break;
                    case 5:
                        bases.mensaje(2, "Ingresa una cantidad a ingresar");
                        break;
                    case 6:
                        bases.mensaje(2, "Ingresa el stock minimo");
                        break;
                    case 7:
                        bases.mensaje(2, "Ingresa el precio de compra");
                        break;
                    case 8:
                        bases.mensaje(2, "Ingresa la fecha de vencimiento");
                        break;
                    case 9:
                        bases.mensaje(2, "La cantidad a ingresar debe ser mayor a cero");
                        break;
                }
                if (noerror == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Fills the store and provider combos from Var. When brands and categories are enabled,
        /// their combos get only items whose estado is 1; when disabled, they are hidden. The
        /// correlativo field, expiry picker and Vence are hidden when their features are off, and
        /// chfactura is shown only when Var.cantidad2 is 1.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Entidades.Clases.Tiendas item in Var.tiendas)
                {
                    ComboBoxItem itemi = new ComboBoxItem();
                    itemi.Content = item.Tienda;
                    itemi.Tag = item.IdTienda;
                    cmbtienda.Items.Add(itemi);
                }
                foreach (Entidades.Clases.Proveedor item in Var.proveedores)
                {
                    ComboBoxItem itemi = new ComboBoxItem();
                    itemi.Content = item.proveedor;
                    itemi.Tag = item.idproveedor;
                    cmbproveedor.Items.Add(itemi);
                }
                //Marca
                if (Var.marca == 1)
                {
                    foreach (Entidades.Clases.Marca item in Var.marcas)
                    {
                        if (item.estado == 1)
                        {
                            ComboBoxItem itemi = new ComboBoxItem();
                            itemi.Content = item.marca;
                            itemi.Tag = item.idMarca;
                            cmbmarca.Items.Add(itemi);
                        }
                    }
                }
                else
                {
                    cmbmarca.Visibility = Visibility.Collapsed;
                }
                //Categoria
                if (Var.categoria == 1)
                {
                    foreach (Categoria item in Var.categorias)
                    {
                        if (item.estado == 1)
                        {
                            ComboBoxItem itemi = new ComboBoxItem();
                            itemi.Content = item.categoria;
                            itemi.Tag = item.idcategoria;
                            cmbcategoria.Items.Add(itemi);
                        }
                    }
                }
                else
                {
                    cmbcategoria.Visibility = Visibility.Collapsed;
                }
                if (Var.usecodigo == 0)
                {
                    txtcodigo.Visibility = Visibility.Collapsed;
                }
                if (Var.vencimiento == 0)
                {
                    dpfecha.Visibility = Visibility.Collapsed;
                    chfecha.Visibility = Visibility.Collapsed;
                }
                if (Var.cantidad2 == 1)
                {
                    chfactura.Visibility = Visibility.Visible;
                }
                // Starting the invoice date at today raises its change handler, which runs cambio
                // and shows the zero amount.
                dpfechafactura.SelectedDate = DateTime.Now;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Drops the link to the current purchase: btcargarfac.Tag, which the view and close
        /// buttons read, and totalcompra are reset, and the amount label shows zero. The save
        /// payload never includes this id, so the next save is sent with only the header fields on
        /// screen.
        /// </summary>
        private void cambio()
        {
            btcargarfac.Tag = null;
            totalcompra = 0;
            lbmonto.Content = "Q. 00.00";
        }
    }
}
