/*
 * Shows one inventory product in an editable form and sends its changes to a web service through
 * three kinds of save: the product fields, the list of presentation rows, and a stock adjustment.
 * On load the form is filled from the passed ProductosBusqueda record and from the shared lists in
 * Var, then background workers fetch the presentation rows and, when supplier use is on, the
 * product's supplier. Each button builds a list of name/value pairs and starts a BackgroundWorker
 * whose DoWork posts them through Conexion. The matching completion handler runs back on the UI
 * thread, updates producto and shows a dialog through alerta. The presentation save and the stock
 * adjustment share the parametrospres list.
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
using System.Windows.Input;

namespace SYNORIO.Inventario
{
    /// <summary>
    /// Interaction logic for Detalle.xaml
    /// </summary>
    public partial class Detalle : UserControl
    {
        /// <summary>
        /// Set to true only after a product save succeeds; it is public so the code that opened
        /// this control can read it.
        /// </summary>
        public bool cambios = false;
        /// <summary>
        /// Each worker pairs a DoWork handler, which makes the HTTP call off the UI thread, with a
        /// completion handler that runs on the UI thread and may touch controls; the pairs are
        /// wired in the constructor.
        /// </summary>
        BackgroundWorker CargarPresentaciones = new BackgroundWorker();
        BackgroundWorker Actualizar = new BackgroundWorker();
        BackgroundWorker Actualizarpresentaciones = new BackgroundWorker();
        BackgroundWorker ActualizarStock = new BackgroundWorker();
        BackgroundWorker CargarProveedor = new BackgroundWorker();
        /// <summary>
        /// The record shown in the form. Saves write into this same object, so whoever passed it in
        /// sees the new values.
        /// </summary>
        public Entidades.ProductosBusqueda producto;
        /// <summary>
        /// Name/value pairs for the presentation save and the stock adjustment; each inner list
        /// holds a field name followed by its value, and Conexion.write reads the list when the
        /// worker runs.
        /// </summary>
        List<List<string>> parametrospres = new List<List<string>>();
        /// <summary>
        /// Name/value pairs for the product save, rebuilt on each click of the save button.
        /// </summary>
        List<List<string>> parametrosproducto = new List<List<string>>();
        Conexion bases = new Conexion();
        /// <summary>
        /// Path prefix put before every service script name requested here.
        /// </summary>
        string prefijo = "inventario/";
        /// <summary>
        /// Separator placed between values and between rows of the presentation JSON built in
        /// btguardarpres_Click.
        /// </summary>
        string c = ", ";
        public Detalle(Entidades.ProductosBusqueda data)
        {
            // The constructor only wires handlers and the date picker language; no request is made
            // until UserControl_Loaded starts the workers.
            InitializeComponent();
            producto = data;
            CargarPresentaciones.DoWork += Cargar_PressProceso; ;
            CargarPresentaciones.RunWorkerCompleted += Cargar_PressFin;
            Actualizar.DoWork += Cargar_ActualizarProceso; ;
            Actualizar.RunWorkerCompleted += Cargar_ActualizarFin;
            Actualizarpresentaciones.DoWork += Cargar_ActualizarPressProceso; ;
            Actualizarpresentaciones.RunWorkerCompleted += Cargar_ActualizarPressFin;
            ActualizarStock.DoWork += Cargar_ActualizarStockProceso; ;
            ActualizarStock.RunWorkerCompleted += Cargar_ActualizarStockFin;
            CargarProveedor.DoWork += Cargar_ProveProceso; ;
            CargarProveedor.RunWorkerCompleted += Cargar_ProveFin;

            // Setting the date picker's Language to the es-GT culture makes it show dates in that
            // culture's format rather than the system's.
            var cultura = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = cultura;
        }

        private void Cargar_ActualizarStockProceso(object sender, DoWorkEventArgs e)
        {
            // Posts the fields that btajustar_Click put in parametrospres; the Lectura result
            // reaches the completion handler through e.Result.
            Lectura data = bases.write(prefijo + "actualizar_stock.php", parametrospres);
            e.Result = data;
        }
        private void Cargar_ActualizarStockFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // On success the new quantities are recorded in producto from the two adjustment
            // boxes, and Stock becomes their sum, so 7 and 3 give 10. If either box is not an
            // integer, int.Parse throws and the catch ends the update after the success dialog has
            // already been shown.
            try
            {
                Lectura data = (Lectura)e.Result;
                if (data.Estado)
                {
                    alerta(1, "Cantidades Actualizadas ");
                    producto.Stock1 = int.Parse(txtstockn.Text);
                    producto.Stock2 = int.Parse(txtstockn2.Text);
                    producto.Stock = producto.Stock1 + producto.Stock2;
                }
                else
                {
                    alerta(2, "Ha ocurrido un error, intenta de nuevo");
                }
            }
            catch (Exception)
            {

            }
            // Outside the try, so the adjustment loading indicator is hidden whether or not the
            // update above failed.
            cargaajuste.Visibility = Visibility.Hidden;
        }
        private void Cargar_PressProceso(object sender, DoWorkEventArgs e)
        {
            // GET request with the inventory id in the query string.
            Lectura data = bases.read(prefijo + "cargarpresentaciones.php?idinventario=" + producto.Idinventario);
            e.Result = data;
        }
        private void Cargar_PressFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // Builds one Presentaciones row per returned item. Each item is parsed from its string
            // form as JSON and read by key; prede and descuento tick their checkboxes only when
            // they equal 1. A parse failure on any item jumps to the catch, so rows added before
            // it stay and the rest are dropped.
            try
            {
                Lectura data = (Lectura)e.Result;
                if (data.Datos != null)
                {
                    Console.WriteLine("--" + data.Datos.Count + "--");
                    for (int i = 0; i < data.Datos.Count; i++)
                    {
                        dynamic estudiante = JsonConvert.DeserializeObject(data.Datos[i].ToString());
                        Presentaciones pres = new Presentaciones();
                        // The id is kept on the row and becomes the first value of that row in the
                        // presentation JSON.
                        int idpresentacion = Int32.Parse(estudiante["idpresentacion"].ToString());
                        int predeterminado = Int32.Parse(estudiante["prede"].ToString());
                        int bonificacion = Int32.Parse(estudiante["cantidad_boni"].ToString());
                        pres.idpresentacion = idpresentacion;

                        if (predeterminado == 1)
                        {
                            pres.chprede.IsChecked = true;
                        }
                        pres.txtpresentacion.Text = estudiante["presentacion"].ToString();
                        pres.txtprecio.Text = estudiante["precio"].ToString();
                        pres.txtcantidad.Text = estudiante["cantidad"].ToString();
                        pres.txtbonificacion.Text = bonificacion.ToString();
                        int descuento = Int32.Parse(estudiante["descuento"].ToString());

                        int vendidas = Int32.Parse(estudiante["cantidad_compra"].ToString());

                        pres.txtventa.Text = vendidas.ToString();

                        if (descuento == 1)
                        {
                            pres.chdescuento.IsChecked = true;
                        }
                        pres.Eliminar += eliminar;
                        // indice records the row's position at load time.
                        pres.indice = i;
                        lista.Children.Add(pres);
                    }
                }
            }
            catch (Exception)
            {

            }
            // Runs after the loop or after a caught failure, so the presentation spinner is hidden
            // either way.
            cargapres.Visibility = Visibility.Collapsed;
        }
        private void Cargar_ProveProceso(object sender, DoWorkEventArgs e)
        {
            // GET request with the product id in the query string.
            Lectura data = bases.read(prefijo + "cargar_proveedor.php?idproducto=" + producto.Idproducto);
            e.Result = data;
        }
        private void Cargar_ProveFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // Each returned row writes its supplier name into the combo box text, so with several
            // rows the last one is what shows.
            try
            {
                Lectura data = (Lectura)e.Result;
                if (data.Datos != null)
                {
                    Console.WriteLine("--" + data.Datos.Count + "--");
                    for (int i = 0; i < data.Datos.Count; i++)
                    {
                        dynamic dtr = JsonConvert.DeserializeObject(data.Datos[i].ToString());
                        cmbproveedor.Text= dtr["proveedor"].ToString();
                    }
                }
            }
            catch (Exception)
            {

            }
            cargapres.Visibility = Visibility.Collapsed;
        }
        private async void alerta(int tipo, String mensaje)
        {
            // Shows a Mensaje dialog on the DialogHost named DetalleDialog. The method is async
            // void, so callers do not wait for the dialog to close and their code after the call
            // runs at once; any exception from showing it is swallowed. Tipo 1 is used after
            // successes and 2 for errors.
            try
            {
                Mensaje alerta = new Mensaje(tipo, mensaje);
                var result = await DialogHost.Show(alerta, "DetalleDialog");
            }
            catch (Exception)
            {

            }
        }
        private void Cargar_ActualizarProceso(object sender, DoWorkEventArgs e)
        {
            // Posts the pairs built by btpagar_Click.
            Lectura data = bases.write(prefijo + "actualizarproducto.php", parametrosproducto);
            e.Result = data;
        }
        private void Cargar_ActualizarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // On success the form is copied back into producto, the two stock boxes are summed
            // into Stock, and cambios is set. The expiry date is copied only when the checkbox is
            // ticked and a date is chosen. A non-integer stock box makes int.Parse throw, and the
            // catch then skips cambios and the message.
            try
            {
                Lectura data = (Lectura)e.Result;
                if (data.Estado)
                {
                    producto.Codigobarra = txtbarra.Text;
                    producto.Codigo = txtcodigo.Text;
                    producto.Producto = txtproducto.Text;
                    producto.Categoria = cmbcategoria.Text;
                    producto.Marca = cmbmarcar.Text;
                    producto.Stock1 = int.Parse(txtstock.Text);
                    producto.Stock2 = int.Parse(txtstock2.Text);
                    producto.Stock = producto.Stock1 + producto.Stock2;
                    producto.Referencias = referencias.Text;
                    if (chfecha.IsChecked ?? false)
                    {
                        if (dpfecha.SelectedDate is DateTime selectedDate)
                        {
                            producto.Vencimiento = dpfecha.SelectedDate.Value;
                        }
                    }
                    
                    cambios = true;
                    alerta(1, "Producto Actualizado");
                }
                else
                {
                    if(!data.Estado)
                    {
                        alerta(2, "Ha ocurrido un error, intenta de nuevo");
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        private void Cargar_ActualizarPressProceso(object sender, DoWorkEventArgs e)
        {
            // Posts the inventory id, the JSON matrix and the row count set by
            // btguardarpres_Click.
            Lectura data = bases.write(prefijo + "actualizarpresentaciones.php", parametrospres);
            e.Result = data;
        }
        private void Cargar_ActualizarPressFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only reports the result; the rows on screen are left as they are.
            try
            {
                Lectura data = (Lectura)e.Result;
                if (data.Estado)
                {
                    alerta(1, "Presentaciones Actualizadas ");
                }
                else
                {
                    alerta(2, "Ha ocurrido un error, intenta de nuevo");
                }
            }
            catch (Exception)
            {

            }
        }
        private void btpagar_Click(object sender, RoutedEventArgs e)
        {
            // Saving the product fields returns at once while a save is already running. The
            // purchase price falls back to 0 when txtcompra is not a number. With
            // Var.desbloquearcompra at 0, any presentation priced below the purchase price blocks
            // the save: with compra 10, a row priced 9.5 stops it and a row at 10 passes.
            if (Actualizar.IsBusy)
            {
                return;
            }
            // Index 0 of Var.permisosinventario is the product edit permission here; index 1 is
            // checked for presentations and index 2 for stock adjustment.
            if (Var.permisosinventario[0].Estado == 0)
            {
                alerta(2, "No tienes permisos para editar productos");
                return;
            }
            double compra = 0;
            try
            {
                compra = double.Parse(txtcompra.Text);
            }
            catch (Exception)
            {

            }
            producto.Compra = compra;
            // flag stays true when Var.desbloquearcompra is not 0, so the price comparison is
            // skipped entirely.
            bool flag = true;
            if (Var.desbloquearcompra == 0)
            {
                for (int i = 0; i < lista.Children.Count; i++)
                {
                    Presentaciones pres = (Presentaciones)lista.Children[i];
                    // A presentation whose price box is empty or not a number is skipped here;
                    // the presentation save refuses it.
                    if (double.TryParse(pres.txtprecio.Text, out double precio) && precio < compra)
                    {
                        flag = false;
                    }
                }
            }
            if (flag)
            {
                // Ids default to "0" when no item is chosen; imagen stays empty and is sent that
                // way.
                String categoria = "0", marca = "0", imagen = "", descprod = "", pvencimiento = "", pestado = "";
                #region captura_dropdown
                // If the selected item is not a ComboBoxItem or its Tag is null, the cast or
                // ToString throws and the catch falls back to "0".
                try
                {
                    if (cmbcategoria.SelectedIndex > -1)
                    {
                        ComboBoxItem cb = (ComboBoxItem)cmbcategoria.SelectedItem;
                        categoria = cb.Tag.ToString();
                    }
                    else
                    {
                        categoria = "0";
                    }
                }
                catch (Exception)
                {
                    categoria = "0";
                }
                try
                {
                    if (cmbmarcar.SelectedIndex > -1)
                    {
                        ComboBoxItem cbm = (ComboBoxItem)cmbmarcar.SelectedItem;
                        marca = cbm.Tag.ToString();
                    }
                    else
                    {
                        marca = "0";
                    }
                }
                catch (Exception)
                {
                    marca = "0";
                }
                
                #endregion
                #region formar_campos
                // Builds the flat description sent as productoplano from the parts the settings
                // switch on. With code, category and brand on, code A1, barcode 750, category
                // Agua, name Botella and brand Sol give "A1 750 Agua Botella Sol"; referencias,
                // when present, is appended right after with no space between.
                if (Var.usecodigo == 1)
                {
                    descprod = descprod + txtcodigo.Text + " ";
                }
                descprod = descprod + txtbarra.Text + " ";
                if (Var.categoria == 1)
                {
                    descprod = descprod + cmbcategoria.Text + " ";
                }
                descprod = descprod + txtproducto.Text;
                if (Var.marca == 1)
                {
                    descprod = descprod + " " + cmbmarcar.Text + "";
                }
                if (!referencias.Text.Equals(""))
                {
                    descprod = descprod + referencias.Text;
                }
                // Sent when no date applies; UserControl_Loaded unticks the expiry box for a
                // product whose year is before 2000, which this value is. Month and day are not
                // zero padded, so month 3 and day 7 of year Y give Y-3-7.
                pvencimiento = "1999-01-01";
                if ((chfecha.IsChecked ?? false) && dpfecha.SelectedDate.HasValue)
                {
                    pvencimiento = dpfecha.SelectedDate.Value.Year + "-" + dpfecha.SelectedDate.Value.Month + "-" + dpfecha.SelectedDate.Value.Day;
                }
                // The first entry of cmbestado maps to "1", matching UserControl_Loaded, which
                // selects entry 0 for any Estado other than 0.
                pestado = "0";
                if (cmbestado.SelectedIndex == 0)
                {
                    pestado = "1";
                }
                #endregion

                // The list is cleared first, so each save sends only its own fields.
                parametrosproducto.Clear();
                parametrosproducto.Add(new List<string> { "idproducto", producto.Idproducto });
                parametrosproducto.Add(new List<string> { "idinventario", producto.Idinventario });
                parametrosproducto.Add(new List<string> { "codigo", txtbarra.Text });
                parametrosproducto.Add(new List<string> { "correlativo", txtcodigo.Text });
                parametrosproducto.Add(new List<string> { "producto", txtproducto.Text });
                parametrosproducto.Add(new List<string> { "idcategoria", categoria });
                parametrosproducto.Add(new List<string> { "idmarca", marca });
                parametrosproducto.Add(new List<string> { "imagen", imagen });
                parametrosproducto.Add(new List<string> { "productoplano", descprod });
                parametrosproducto.Add(new List<string> { "compra", txtcompra.Text });
                parametrosproducto.Add(new List<string> { "minimo", txtstockmin.Text });
                parametrosproducto.Add(new List<string> { "fecha", pvencimiento });
                parametrosproducto.Add(new List<string> { "stock", txtstock.Text });
                parametrosproducto.Add(new List<string> { "cantidad2", txtstock2.Text });
                parametrosproducto.Add(new List<string> { "peso", txtpeso.Text });
                parametrosproducto.Add(new List<string> { "estado", pestado });
                // No supplier fields are sent when supplier use is off.
                if (Var.use_proveedor == 1)
                {
                    parametrosproducto.Add(new List<string> { "use_proveedor", "1" });
                    // When supplier use is on, a supplier must be selected. A null selection
                    // stops the save with a message.
                    ComboBoxItem pmraprov = (ComboBoxItem)cmbproveedor.SelectedItem;
                    if (pmraprov == null)
                    {
                        alerta(2, "Selecciona un proveedor");
                        return;
                    }
                    parametrosproducto.Add(new List<string> { "idproveedor", pmraprov.Tag.ToString() });
                }
                parametrosproducto.Add(new List<string> { "referencias", referencias.Text });

                // The form is also copied into producto here, before the request; Stock takes only
                // the first quantity at this point, and the completion handler later sets it to
                // the sum of both.
                producto.Codigo = txtcodigo.Text;
                producto.Codigobarra = txtbarra.Text;
                producto.Categoria = cmbcategoria.Text;
                producto.Producto = txtproducto.Text;
                producto.Marca = cmbmarcar.Text;
                producto.Stock = 0;
                if (int.TryParse(txtstock.Text, out int pstock)) producto.Stock = pstock;
                if (int.TryParse(txtstockmin.Text, out int pminimo)) producto.StockMinimo = pminimo;
                if (double.TryParse(txtcompra.Text, out double pcompra)) producto.Compra = pcompra;
                // An empty or unparsable date box leaves Vencimiento as it was.
                try
                {
                    producto.Vencimiento = DateTime.Parse(dpfecha.Text);
                }
                catch (Exception)
                {

                }
                // Each check runs only while error is still 0, so the first empty field in the
                // order brand, category, name, stock, purchase, minimum, date picks the message;
                // with both brand and name empty, only the brand message shows.
                int error = 0;
                #region detectar_errores
                if (Var.marca == 1 && error == 0 && cmbmarcar.Text.Equals(""))
                {
                    error = 1;
                }
                if (Var.categoria == 1 && error == 0 && cmbcategoria.Text.Equals(""))
                {
                    error = 2;
                }
                if (error == 0 && txtproducto.Text.Equals(""))
                {
                    error = 3;
                }
                if (error == 0 && txtstock.Text.Equals(""))
                {
                    error = 4;
                }
                if (error == 0 && txtcompra.Text.Equals(""))
                {
                    error = 5;
                }
                if (error == 0 && txtstockmin.Text.Equals(""))
                {
                    error = 6;
                }
                if ((chfecha.IsChecked ?? false) && error == 0 && dpfecha.Text.Equals(""))
                {
                    error = 7;
                }
                #endregion
                // Only code 0 starts the request; each other code shows one message and nothing is
                // sent.
                switch (error)
                {
                    case 0:
                        Actualizar.RunWorkerAsync();
                        break;
                    case 1:
                        alerta(2, "El campo de Marca no puede quedar vacio");
                        break;
                    case 2:
                        alerta(2, "El campo de Categoria no puede quedar vacio");
                        break;
                    case 3:
                        alerta(2, "El campo de Producto no puede quedar vacio");
                        break;
                    case 4:
                        alerta(2, "El campo de Stock no puede quedar vacio");
                        break;
                    case 5:
                        alerta(2, "El campo de Compra no puede quedar vacio");
                        break;
                    case 6:
                        alerta(2, "El campo de Stock Minimo no puede quedar vacio");
                        break;
                    case 7:
                        alerta(2, "El campo de Fecha no puede quedar vacio");
                        break;
                }
            }
            else
            {
                alerta(2, "El precio de compra, no puede ser menor a la venta");
            }
        }

        /// <summary>
        /// Saves every presentation row in one request. All prices are checked against the purchase
        /// price, every text field must be filled, and there must be exactly one default. Any
        /// exception ends the save with an error message.
        /// </summary>
        private void btguardarpres_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Var.permisosinventario[1].Estado == 0)
                {
                    alerta(2, "No tienes permisos para editar presentaciones");
                    return;
                }
                double compra = 0;
                try
                {
                    compra = double.Parse(txtcompra.Text);
                }
                catch (Exception)
                {

                }
                bool flag = true;
                for (int i = 0; i < lista.Children.Count; i++)
                {
                    Presentaciones pres = (Presentaciones)lista.Children[i];
                    // Unlike the product save, an empty or non-numeric price throws here and the
                    // outer catch shows the generic error.
                    double precio = double.Parse(pres.txtprecio.Text);
                    if (precio < compra)
                    {
                        flag = false;
                    }
                }
            if(flag)
                {
                    parametrospres.Clear();
                    String json = "";
                    int predeterminado = 0;
                    List<String> idproducto = new List<String> { "idinventario", producto.Idinventario };
                    List<String> opciones;
                    // items carries the count of every row on screen, including incomplete ones,
                    // though a send happens only when none is incomplete.
                    opciones = new List<String> { "items", lista.Children.Count + "" };

                    bool error = false;
                    // The rows are written as a JSON object keyed by 1-based position, each value
                    // an array of eight quoted strings: id, name, quantity, price, default flag,
                    // discount flag, sale count, bonus. Two rows give {"1":[...], "2":[...]}.
                    json = "{";
                    for (int i = 0; i < lista.Children.Count; i++)
                    {
                        int ind = i + 1;
                        int pred = 0;
                        int desc = 0;
                        Presentaciones pres = (Presentaciones)lista.Children[i];
                        // All five text boxes must be non-empty; the ticked checkboxes become "1"
                        // and unticked ones "0".
                        if (pres.txtpresentacion.Text.Equals("") == false && pres.txtcantidad.Text.Equals("") == false && pres.txtprecio.Text.Equals("") == false
                            && pres.txtventa.Text.Equals("") == false && pres.txtbonificacion.Text.Equals("") == false)
                        {
                            if (pres.chprede.IsChecked ?? false)
                            {
                                pred = 1;
                                predeterminado = predeterminado + 1;
                            }
                            if (pres.chdescuento.IsChecked ?? false)
                            {
                                desc = 1;
                            }
                            json = json + p(ind.ToString()) + ":" + "[" + p(pres.idpresentacion.ToString()) + c + p(pres.txtpresentacion.Text) + c + p(pres.txtcantidad.Text)
                                + c + p(pres.txtprecio.Text) + c + p(pred.ToString()) + c + p(desc.ToString()) + c + p(pres.txtventa.Text) + c + p(pres.txtbonificacion.Text) + "]";
                            // A separator follows every row but the last. A trailing separator can
                            // appear only when the last row is incomplete, and then error is set
                            // and nothing is sent.
                            if (i < lista.Children.Count - 1)
                            {
                                json = json + c;
                            }
                            // The id is changed after the row has been written, so this request
                            // still carries 0 and later saves from this form carry -1.
                            if (pres.idpresentacion == 0)
                            {
                                pres.idpresentacion = -1;
                            }
                        }
                        else
                        {
                            error = true;
                        }
                    }
                    json = json + "}";
                    // The whole JSON is written to the console before the completeness and default
                    // checks.
                    Console.WriteLine(json);
                    if (error)
                    {
                        alerta(2, "Hay datos imcompletos, por favor verifica");
                    }
                    else
                    {
                        // The default count must be exactly one; zero and more than one each get
                        // their own message, and only then is the request assembled.
                        if (predeterminado == 0)
                        {
                            alerta(2, "Selecciona por lo menos un predeterminado");
                        }
                        else
                        {
                            if (predeterminado > 1)
                            {
                                alerta(2, "Solo puedes seleccionar un predeterminado");
                            }
                            else
                            {
                                // The pairs go in as idinventario, matriz, items.
                                List<String> matriz = new List<String> { "matriz", json };
                                parametrospres.Add(idproducto);
                                parametrospres.Add(matriz);
                                parametrospres.Add(opciones);
                                Actualizarpresentaciones.RunWorkerAsync();
                            }
                        }
                    }
                }
                else
                {
                    alerta(2, "El precio de compra, no puede ser menor a la venta");
                }

            }
            catch (Exception)
            {
                // Catches any failure in the method, including a non-numeric price or a missing
                // permission entry.
                alerta(2, "Ha ocurrido un error, intenta de nuevo");
            }
        }

        /// <summary>
        /// Wraps a value in double quotes and puts a backslash before each double quote inside it,
        /// so the text can sit as a JSON string. For example, 12"x4 becomes "12\"x4". Backslashes,
        /// carriage returns, line feeds and tabs are escaped too; no other character is.
        /// </summary>
        private string p(string val)
        {
            char quote = '\"';
            string result = "";
            // Backslashes are doubled before the other replacements add their own, so each escape
            // is written once: a\b followed by a line break becomes a\\b\n, not a\\b\\n.
            val = val.Replace(@"\", @"\\").Replace("\r", @"\r").Replace("\n", @"\n").Replace("\t", @"\t");
            // The quote replacement comes after the backslash step, so the backslash it adds is
            // not doubled.
            if (val.Contains(quote+""))
            {
                String reemplazo = quote + "";
                String reemplazof = "\\" + quote;
                val = val.Replace(reemplazo, reemplazof);
            }
            result = quote + val + quote;
            return (result);
        }

        private void btagregar_Click(object sender, RoutedEventArgs e)
        {
            // A new row gets the next position as indice and the same delete handler as loaded
            // rows; nothing is sent until the presentations are saved.
            Presentaciones pres = new Presentaciones();
            pres.Eliminar += eliminar;
            pres.indice = this.lista.Children.Count;
            this.lista.Children.Add(pres);
        }

        private async void eliminar(object sender, EventArgs e)
        {
            // Asks for confirmation with a type 3 Mensaje and awaits the dialog; the row is
            // removed only when the dialog left respuesta at 1. A removed row drops out of the
            // next save's JSON and item count.
            Mensaje mensaje = new Mensaje(3, "Realmente Deseas eliminar esta Presentacion?");
            var result = await DialogHost.Show(mensaje, "DetalleDialog");

            if (mensaje.respuesta == 1)
            {
                try
                {
                    Presentaciones pres = (Presentaciones)sender;
                    lista.Children.Remove(pres);
                }
                catch (Exception)
                {

                }
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the form from producto and the shared lists in Var, then starts the
            // presentation load. The stock box is disabled; the adjustment boxes and
            // btajustar_Click are where quantities are typed.
            txtstock.IsEnabled = false;
            if (Var.use_proveedor == 1)
            {
                cmbproveedor.Visibility = Visibility.Visible;
                // The supplier worker starts before the supplier items are added, but its
                // completion handler runs on the UI thread and cannot run until this handler
                // returns, so the items are in place by then.
                CargarProveedor.RunWorkerAsync();
            }
            // Only suppliers, categories and brands with estado 1 are offered; each item's Tag
            // holds the id that the product save sends.
            foreach (var item in Var.proveedores)
            {
                if (item.estado == 1)
                {
                    ComboBoxItem cb = new ComboBoxItem();
                    cb.Content = item.proveedor;
                    cb.Tag = item.idproveedor;
                    cmbproveedor.Items.Add(cb);
                    // Ids are compared to show the product's current supplier.
                    if (producto.ProveedorId == item.idproveedor)
                    {
                        cmbproveedor.Text = item.proveedor;
                    }
                }
            }
            if (Var.usecodigo == 1)
            {
                txtcodigo.Text = producto.Codigo;
                txtcodigo.Visibility = Visibility.Visible;
            }
            foreach (var item in Var.categorias)
            {
                if (item.estado == 1)
                {
                    ComboBoxItem cb = new ComboBoxItem();
                    cb.Content = item.categoria;
                    cb.Tag = item.idcategoria;
                    cmbcategoria.Items.Add(cb);
                }
            }
            foreach (var item in Var.marcas)
            {
                if (item.estado == 1)
                {
                    ComboBoxItem cb = new ComboBoxItem();
                    cb.Content = item.marca;
                    cb.Tag = item.idMarca;
                    cmbmarcar.Items.Add(cb);
                }
            }
            this.txtbarra.Text = producto.Codigobarra;
            this.txtproducto.Text = producto.Producto;
            this.cmbcategoria.Text = producto.Categoria;
            this.cmbmarcar.Text = producto.Marca;
            this.txtpeso.Text = producto.Peso.ToString();
            if (producto.Estado == 0)
            {
                this.cmbestado.SelectedIndex = 1;
            }
            else
            {
                this.cmbestado.SelectedIndex = 0;
            }
            lbstockn.Content = "Stock: " + producto.Stock1;
            lbstockn2.Content = "Cantidad: 2 " + producto.Stock2;

            txtstockn.Text = producto.Stock1.ToString();
            txtstockn2.Text = producto.Stock2.ToString();
            // With the second quantity off, txtstock and txtstock2 are not filled here, and the
            // checks below set both to "0".
            if(Var.cantidad2 > 0)
            {
                txtstock.Text = producto.Stock1.ToString();
                txtstock2.Text = producto.Stock2.ToString();
                txtstock2.Visibility = Visibility.Visible;
                colstock.Width = new GridLength(1, GridUnitType.Star);
                txtstockn2.Visibility = Visibility.Visible;
                lbstockn2.Visibility = Visibility.Visible;
            }
            this.txtstockmin.Text = producto.StockMinimo.ToString();
            this.txtcompra.Text = producto.Compra.ToString();
            this.referencias.Text = producto.Referencias;
            // A year before 2000 is read as no expiry date, matching what the product save sends
            // when the box is unticked.
            if(producto.Vencimiento.Year <2000)
            {
                chfecha.IsChecked = false;
            }
            else
            {
                dpfecha.SelectedDate = producto.Vencimiento.Date;
            }
            if(Var.vencimiento == 0)
            {
                gridfecha.Visibility = Visibility.Collapsed;
            }
            if(Var.marca == 0)
            {
                cmbmarcar.Visibility = Visibility.Collapsed;
            }
            // Blank stock boxes become "0" so int.Parse in the save completion gets a number.
            if(txtstock.Text.Trim().Equals(""))
            {
                txtstock.Text = "0";
            }
            if(txtstock2.Text.Trim().Equals(""))
            {
                txtstock2.Text = "0";
            }
            // Started last, after all the synchronous filling of the form.
            CargarPresentaciones.RunWorkerAsync();
            
        }

        private void cmbcategoria_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus along the form: barcode, name, category, brand, stock, minimum,
            // purchase, then the date picker.
            if (e.Key == Key.Return)
            {
                cmbmarcar.Focus();
            }
        }

        private void cmbmarcar_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtstock.Focus();
            }
        }

        private void txtcodigo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtcodigo.Focus();
            }
        }

        private void txtproducto_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                cmbcategoria.Focus();
            }
        }

        private void txtpeso_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void btajustar_Click(object sender, RoutedEventArgs e)
        {
            // Starts the stock adjustment unless one is already running or the permission at index
            // 2 is off. The request carries the current quantities from producto, the new ones
            // typed in, and the user id.
            if (ActualizarStock.IsBusy)
            {
                return;
            }
            if (Var.permisosinventario[2].Estado == 0)
            {
                alerta(2, "No tienes permisos para ajustar stock");
                return;
            }
            // Made visible before the request and hidden again by the completion handler.
            cargaajuste.Visibility = Visibility.Visible;
            List<List<String>> info = new List<List<String>>();

            // These fields go into the same list that the presentation save uses, so it is
            // cleared first. The request is built from everything the list holds at the moment it
            // is sent.
            parametrospres.Clear();
            parametrospres.Add(new List<string> { "idinventario", producto.Idinventario.ToString() });
            parametrospres.Add(new List<string> { "stock", producto.Stock1.ToString() });
            parametrospres.Add(new List<string> { "stock2", producto.Stock2.ToString() });
            parametrospres.Add(new List<string> { "stockn", txtstockn.Text });
            parametrospres.Add(new List<string> { "stock2n", txtstockn2.Text });
            parametrospres.Add(new List<string> { "idusuario", Var.idusuario.ToString() });
            ActualizarStock.RunWorkerAsync(info);
        }

        private void txtstockn_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtstockn.Focus();
            }
        }

        private void txtstockn_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Filtering of typed characters is done by Conexion.bloqueoint, which receives a box's
            // current text and the pending input event.
            bases.bloqueoint(txtstockn.Text, e);
        }
        private void txtstockn2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtstockn2.Text, e);
        }
        private void txtstockmin_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtpeso.Text, e);
        }

        private void txtcompra_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Decimal input filtering is done by Conexion.bloqueodecimal in the same way.
            bases.bloqueodecimal(txtpeso.Text, e);
        }

        private void txtpeso_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueodecimal(txtpeso.Text, e);
        }

        private void txtstockn2_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void txtbarra_KeyDown(object sender, KeyEventArgs e)
        {
            // First step of the Enter chain, from the barcode to the product name.
            if (e.Key == Key.Return)
            {
                txtproducto.Focus();
            }
        }

        private void txtstock_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter on the stock box moves on to the minimum stock.
            if (e.Key == Key.Return)
            {
                txtstockmin.Focus();
            }
        }

        private void txtstockmin_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter on the minimum stock moves on to the purchase price.
            if (e.Key == Key.Return)
            {
                txtcompra.Focus();
            }
        }

        private void txtcompra_KeyDown(object sender, KeyEventArgs e)
        {
            // Last step of the Enter chain; the date picker takes focus from the purchase price
            // box.
            if (e.Key == Key.Return)
            {
                dpfecha.Focus();
            }
        }
    }
}
