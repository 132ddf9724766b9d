/*
 * Loads inventory records from the server and shows them in a simple list view or a grid view.
 * Buttons, the Enter key and combo boxes all go through buscar, which records the search kind,
 * clears the shared Var.inventario and Var.obsinventario collections and starts a
 * BackgroundWorker. The worker builds the query from that kind, its argument and the chosen store.
 * The completion handler either starts a search queued while busy or turns each returned JSON
 * record into a ProductosBusqueda added to both collections. Export reads Var.obsinventario, so it
 * always reflects the last completed search.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Inventario
{
    /// <summary>
    /// Lógica de interacción para Inventario.xaml
    /// </summary>
    public partial class Inventario : UserControl
    {
        /// <summary>
        /// Helper used for the server reads, the error and info messages, and the date text in the
        /// export header.
        /// </summary>
        Utilidades.Conexion bases = new Utilidades.Conexion();
        /// <summary>
        /// Default view, placed in contenedor on load and restored by lsimple_Checked.
        /// </summary>
        Lista lista = new Lista();
        /// <summary>
        /// Replaced by a new instance each time the grid view is chosen; actualizarlista always
        /// pushes data to whichever instance this field holds.
        /// </summary>
        VistaCuadricula vistaCuadricula = new VistaCuadricula();
        /// <summary>
        /// DoWork runs off the UI thread, so the worker only builds a query and reads; controls are
        /// touched in RunWorkerCompleted, raised back on the thread that started it.
        /// </summary>
        BackgroundWorker CargarBusqueda = new BackgroundWorker();

        /// <summary>
        /// Path prefix shared by both search endpoints.
        /// </summary>
        private string prefijo = "inventario/";
        /// <summary>
        /// Search kind: 1 is text or full load (busqueda.php), 2 stock, 3 expiry, 4 category, 5
        /// brand, 6 provider; every kind other than 1 goes to busquedastock.php with tipo set.
        /// </summary>
        private int tipobusqueda = 0;
        /// <summary>
        /// Store id sent with every search; seeded from Var.idtienda on load and changed only by
        /// the store combo.
        /// </summary>
        private string idtienda = "";
        /// <summary>
        /// Set in UserControl_Loaded; until then the view-switch handlers leave contenedor
        /// untouched.
        /// </summary>
        private bool cargado = false;
        /// <summary>
        /// Kind of the search queued while the worker was busy.
        /// </summary>
        private int tipopendiente = 0;
        /// <summary>
        /// Queued argument; null means nothing is queued, because an empty string is a valid
        /// argument (btstock_Click sends one).
        /// </summary>
        private string cadenapendiente = null;

        public Inventario()
        {
            InitializeComponent();
            asignacion();
        }

        /// <summary>
        /// Called once from the constructor; wiring again would run each handler twice per search.
        /// </summary>
        private void asignacion()
        {
            CargarBusqueda.DoWork += Cargar_BusquedaProceso;
            CargarBusqueda.RunWorkerCompleted += Cargar_BusquedaFin;
        }

        #region busquedas
        /// <summary>
        /// Runs on the worker thread with e.Argument as the search text, id or date. The text for
        /// kind 1 is escaped, so "a b" is sent as cadena=a%20b. Other kinds send the argument
        /// unchanged.
        /// </summary>
        private void Cargar_BusquedaProceso(object sender, DoWorkEventArgs e)
        {
            Entidades.Lectura busqueda;
            string use_proveedor = "";

            // The same flag decides whether llenarbusqueda reads idproveedor from each row.
            if (Var.use_proveedor == 1)
            {
                use_proveedor = "&use_proveedor=1";
            }

            if (tipobusqueda == 1)
            {
                busqueda = bases.read(prefijo + "busqueda.php?categoria="+ Var.categoria.ToString() + "&cadena=" + Uri.EscapeDataString(e.Argument.ToString()) + "&marca=" + Var.marca.ToString() + "&idtienda="+idtienda+use_proveedor);
            }
            else
            {
                // One endpoint serves kinds 2 to 6, told apart by the tipo parameter.
                busqueda = bases.read(prefijo + "busquedastock.php?categoria=" + Var.categoria.ToString() + "&parametro=" + e.Argument.ToString() + "&marca=" + Var.marca.ToString() + "&idtienda=" + idtienda +"&tipo="+tipobusqueda.ToString()+ use_proveedor);
            }
            
            

            e.Result = busqueda;
        }

        /// <summary>
        /// Runs on the UI thread once the worker has stopped, so IsBusy is already false and buscar
        /// starts a queued search at once instead of queuing it again.
        /// </summary>
        private void Cargar_BusquedaFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A queued search wins: the result just returned is dropped and never displayed.
                if (cadenapendiente != null)
                {
                    int t = tipopendiente;
                    string c = cadenapendiente;
                    // Cleared before calling buscar so the next completion finds no pending search
                    // and displays its own result.
                    cadenapendiente = null;
                    buscar(t, c);
                    return;
                }
                llenarbusqueda((Entidades.Lectura)e.Result);
                // Hidden only after the list is filled; for a queued search buscar keeps it
                // visible.
                cargalista.Visibility = Visibility.Hidden;
            }
            catch (Exception) { }
        }
        #endregion

        #region Busqueda y llenado

        /// <summary>
        /// Fills both shared collections from the server reply. With no Datos, Estado false shows
        /// an error and Estado true shows "Sin resultados". Numeric fields fall back to 0 when
        /// missing or unparsable. A missing text field, or an unparsable fecha_ven or peso, throws
        /// to the outer catch and ends the loop. Rows added before that stay, and actualizarlista
        /// is not reached.
        /// </summary>
        private void llenarbusqueda(Entidades.Lectura busqueda)
        {
            try
            {
                if (busqueda.Datos != null)
                {

                    System.Console.WriteLine("Datos: " + busqueda.Datos.Count);
                    for (int i = 0; i < busqueda.Datos.Count; i++)
                    {

                        // Each item is turned back into text and parsed again so it can be indexed
                        // by field name through dynamic.
                        dynamic stuff = Newtonsoft.Json.JsonConvert.DeserializeObject(busqueda.Datos[i].ToString());
                        string idinventario = stuff["idinventario"].ToString();
                        string idproducto = stuff["idproducto"].ToString();
                        string codigo = stuff["codigo"].ToString();
                        // The barcode value is taken from the server's correlativo field.
                        string codigobarra = stuff["correlativo"].ToString();
                        string categoria = stuff["categoria"].ToString();
                        string producto = stuff["producto"].ToString();
                        string marca = stuff["marca"].ToString();
                        string referencias = stuff["referencias"].ToString();
                        string peso = stuff["peso"].ToString();
                        int stock = 0;
                        int stock1 = 0;
                        int stock2 = 0;
                        int estado = 0;
                        int stockMinimo = 0;
                        int total = 0;
                        double compra = 0;
                        double preciopre = 0;


                        try
                        {
                            // int.Parse rejects decimals such as "12.0", leaving the default 0.
                            stock = int.Parse(stuff["stock"].ToString());
                        }
                        catch (Exception e) { }



                        try
                        {
                            stock2 = int.Parse(stuff["cantidad2"].ToString());
                        }
                        catch (Exception e) { }

                        try
                        {
                            // Second-location quantity is subtracted from the total: stock 10 and
                            // cantidad2 4 give stock1 6, which export shows under "Stock". If
                            // either parse failed, its 0 is used here.
                            stock1 = stock - stock2;
                        }
                        catch (Exception e) { }

                        try
                        {
                            estado = int.Parse(stuff["estado"].ToString());
                        }
                        catch (Exception e) { }

                        try
                        {
                            stockMinimo = int.Parse(stuff["stock_minimo"].ToString());
                        }
                        catch (Exception e) { }

                        try
                        {
                            total = int.Parse(stuff["total"].ToString());
                        }
                        catch (Exception e) { }

                        try
                        {
                            // double.Parse follows the current culture's number format.
                            compra = double.Parse(stuff["compra"].ToString());

                        }
                        catch (Exception e) { }

                        try
                        {

                            preciopre = double.Parse(stuff["precio"].ToString());

                        }
                        catch (Exception e) { }



                        // No fallback here; export prints years before 2000 as blank, so
                        // placeholder dates such as DateTime.MinValue show empty.
                        DateTime vencimiento = DateTime.Parse(stuff["fecha_ven"].ToString());

                        Entidades.ProductosBusqueda Nuevoinventario = new Entidades.ProductosBusqueda();
                        Nuevoinventario.Idinventario = idinventario;
                        Nuevoinventario.Idproducto = idproducto;
                        Nuevoinventario.Codigo = codigo;
                        Nuevoinventario.Codigobarra = codigobarra;
                        Nuevoinventario.Categoria = categoria;
                        Nuevoinventario.Producto = producto;
                        Nuevoinventario.Marca = marca;
                        Nuevoinventario.Stock = stock;
                        Nuevoinventario.Stock1 = stock1;
                        Nuevoinventario.Stock2 = stock2;
                        Nuevoinventario.Estado = estado;
                        Nuevoinventario.Referencias = referencias;
                        Nuevoinventario.StockMinimo = stockMinimo;
                        Nuevoinventario.Compra = compra;
                        Nuevoinventario.Vencimiento = vencimiento;
                        // Sale price is kept as text.
                        Nuevoinventario.Preciopre = preciopre.ToString();
                        Nuevoinventario.Estado = estado;
                        Nuevoinventario.Total = total;
                        Nuevoinventario.Peso = double.Parse(peso);

                        // Matches the use_proveedor parameter sent in the query, so the field is
                        // only expected when it was requested.
                        if (Var.use_proveedor == 1)
                        {
                            string proveedorId = stuff["idproveedor"].ToString();
                            Nuevoinventario.ProveedorId = int.Parse(proveedorId);
                        }


                        // Display name from the two flags: with categoria "A", producto "B", marca
                        // "C", both flags give "A B C", only categoria gives "A B", only marca
                        // gives "B C", neither gives "B".
                        if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                        {
                            Nuevoinventario.ProductoFormateado = Nuevoinventario.Categoria + " " + Nuevoinventario.Producto + " " + Nuevoinventario.Marca;
                        }
                        else
                        {
                            if (Var.mostrarcategoria == 1)
                            {
                                Nuevoinventario.ProductoFormateado = Nuevoinventario.Categoria + " " + Nuevoinventario.Producto;
                            }
                            else
                            {
                                if (Var.mostrarmarca == 1)
                                {
                                    Nuevoinventario.ProductoFormateado = Nuevoinventario.Producto + " " + Nuevoinventario.Marca;
                                }
                                else
                                {
                                    Nuevoinventario.ProductoFormateado = Nuevoinventario.Producto;
                                }
                            }
                        }

                        // The same object goes into both collections; obsinventario feeds export
                        // and inventario feeds the grid.
                        Var.obsinventario.Add(Nuevoinventario);

                        Var.inventario.Add(Nuevoinventario);

                    }
                    // The grid is refreshed once, after all rows are added.
                    actualizarlista();

                }
                else
                {
                    if (busqueda.Estado == false)
                    {
                        bases.error("Detalle");
                    }
                    else
                    {
                        bases.mensaje(4, "Sin resultados");
                    }
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Used after each fill and on the grid's Doble event; the instance is updated even while
        /// the simple view is shown.
        /// </summary>
        private void actualizarlista()
        {
            try
            {
                vistaCuadricula.datos = Var.inventario;
                vistaCuadricula.actualizar();
            }
            catch (Exception e) { }
        }

        #endregion

        #region exportar
        /// <summary>
        /// Builds the export from Var.obsinventario with two header lines (store name with date,
        /// and user) and shows it in the dialog host.
        /// </summary>
        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            List<string> extras = new List<string>();
            extras.Add("Inventario de " + cmbtiendas.Text + " al " + bases.fecha(false));
            extras.Add("Generado por " + Var.nombreusuario);

            DataTable datos = new DataTable();
            datos.Columns.Add("Id");
            datos.Columns.Add("Correlativo");
            datos.Columns.Add("Codigo");
            datos.Columns.Add("Categoria");
            datos.Columns.Add("Producto");
            datos.Columns.Add("Marca");
            datos.Columns.Add("Stock");
            datos.Columns.Add("Stock 2");
            datos.Columns.Add("Precio Venta");
            datos.Columns.Add("Minimo");
            datos.Columns.Add("Compra");
            datos.Columns.Add("Vencimiento");
            datos.Columns.Add("Peso");

            foreach (Entidades.ProductosBusqueda p in Var.obsinventario)
            {
                String resultado = p.Vencimiento.Year < 2000 ? "" : p.Vencimiento.ToString("dd/MM/yyyy");
                // The argument order must match the column order above. Idproducto lands under
                // "Id", Codigobarra under "Correlativo", Codigo under "Codigo", and Stock1 under
                // "Stock".
                datos.Rows.Add(p.Idproducto,p.Codigobarra, p.Codigo, p.Categoria, p.Producto,p.Marca, p.Stock1, p.Stock2, p.Preciopre,p.StockMinimo, p.Compra,resultado, p.Peso);
            }

            // PDF widths are paired with the DataTable columns by position; Producto gets 50 of
            // the 163 total.
            List<PDF.Columna> columnas = new List<PDF.Columna>();
            columnas.Add(nueva("Id", 8));
            columnas.Add(nueva("Correlativo", 10));
            columnas.Add(nueva("Codigo", 10));
            columnas.Add(nueva("Categoria", 10));
            columnas.Add(nueva("Producto", 50));
            columnas.Add(nueva("Marca", 10));
            columnas.Add(nueva("Stock", 8));
            columnas.Add(nueva("Stock2", 8));
            columnas.Add(nueva("Precio Venta", 10));
            columnas.Add(nueva("Minimo", 8));
            columnas.Add(nueva("Compra", 8));
            columnas.Add(nueva("Vencimiento", 15));
            columnas.Add(nueva("Peso", 8));

            Utilidades.Exportacion exportar = new Utilidades.Exportacion(columnas, datos, extras);

            // Awaits until the export dialog is closed.
            await MaterialDesignThemes.Wpf.DialogHost.Show(exportar, "RootDialog");
        }

        /// <summary>
        /// Builds one PDF column from a header text and a width.
        /// </summary>
        private PDF.Columna nueva(string texto, float b)
        {
            PDF.Columna a = new PDF.Columna();
            a.Nombre = texto;
            a.Ancho = b;
            return a;
        }
        #endregion

        #region menu
        /// <summary>
        /// Stock search, kind 2, with no argument.
        /// </summary>
        private void btstock_Click(object sender, RoutedEventArgs e)
        {
            buscar(2, "");
        }

        /// <summary>
        /// Sets the kind and clears the results before starting the worker. If a search is already
        /// running, this one is kept and started when the running one finishes.
        /// </summary>
        private void buscar(int t, string cadena)
        {
            try
            {
                if (CargarBusqueda.IsBusy)
                {
                    tipopendiente = t;
                    cadenapendiente = cadena;
                    return;
                }
                tipobusqueda = t;
                Var.inventario.Clear();
                Var.obsinventario.Clear();

                cargalista.Visibility = Visibility.Visible;
                CargarBusqueda.RunWorkerAsync(cadena);

            }
            catch (Exception e1)
            {

            }
        }

        /// <summary>
        /// Requests products expiring up to three months ahead, sent as year-month-30. Month 11
        /// gives 14 − 12 = 2 with the year raised by one; month 9 gives 12 in the same year.
        /// </summary>
        private void btvenci_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DateTime fecha = DateTime.Now;
                int mes = fecha.Month;
                int anio = fecha.Year;
                // Only months 10 to 12 pass 12 when 3 is added, so only they wrap into the next
                // year.
                if (mes > 9)
                {
                    mes = mes + 3;
                    mes = mes - 12;
                    anio++;
                }
                else
                {
                    mes = mes + 3;
                }
                string entrada1 = anio.ToString() + "-" + cero(mes) + "-30";
                buscar(3, entrada1);
            }
            catch (Exception e1)
            {

            }
        }

        /// <summary>
        /// Pads to two digits: 3 gives "03", 12 gives "12".
        /// </summary>
        private string cero(int v)
        {
            string cad = "";
            if (v < 10)
            {
                cad = "0" + v;
            }
            else
            {
                cad = "" + v;
            }
            return cad;
        }
        #endregion

        #region carga componentes
        /// <summary>
        /// The provider combo stays visible only for two fixed nitemisor values. Store, brand,
        /// category and provider combos are filled from the Var lists. Brands and categories are
        /// added only when their feature flag is 1, and only entries with estado 1.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Var.nitemisor.Equals("100000001") && !Var.nitemisor.Equals("800000000001"))
            {
                cmbproveedor.Visibility = Visibility.Hidden;
            }

            try
            {
                // The simple view is shown first, so it is the default.
                contenedor.Children.Add(lista);     //cargar vista simple por default


                // Set before the combos are filled, so view switching works even if filling
                // throws.
                cargado = true;
                string ptienda = "";
                //cargar las tiendas disponibles
                foreach (Entidades.Clases.Tiendas t in Var.tiendas)
                {
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    comboBoxItem.Content = t.Tienda;
                    comboBoxItem.Tag = t.IdTienda;

                    cmbtiendas.Items.Add(comboBoxItem);

                    // Compared as text because Var.idtienda is a string.
                    if (t.IdTienda.ToString().Equals(Var.idtienda))
                    {
                        ptienda = t.Tienda;

                    }
                }
                // Setting Text selects the item with matching content; with no match it stays
                // empty.
                cmbtiendas.Text = ptienda;
                // Taken from Var.idtienda rather than the combo, so searches use the session store
                // until another one is picked.
                idtienda = Var.idtienda;



                //cargar las marcas disponibles

                if (Var.marca == 1)
                {
                    foreach (Entidades.Clases.Marca t in Var.marcas)
                    {
                        if (t.estado == 1)
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            comboBoxItem.Content = t.marca;
                            comboBoxItem.Tag = t.idMarca;

                            cmbmarca.Items.Add(comboBoxItem);

                        }
                    }
                }

                //cargar las categorias disponibles
                if (Var.categoria == 1)
                {
                    foreach (Entidades.Clases.Categoria t in Var.categorias)
                    {
                        if (t.estado == 1)
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            comboBoxItem.Content = t.categoria;
                            comboBoxItem.Tag = t.idcategoria;

                            cmbcategoria.Items.Add(comboBoxItem);

                        }
                    }
                }

                foreach(Entidades.Clases.Proveedor t in Var.proveedores)
                {
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    comboBoxItem.Content = t.proveedor;
                    comboBoxItem.Tag = t.idproveedor;

                    cmbproveedor.Items.Add(comboBoxItem);
                }

                // The expiry button is hidden when the expiry feature is off.
                if (Var.vencimiento == 0)
                {
                    btvenci.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception e1) { }
        }
        #endregion

        #region cambiovistas
        private void lsimple_Checked(object sender, RoutedEventArgs e)
        {
            if (cargado)
            {
                contenedor.Children.Clear();
                contenedor.Children.Add(lista);
            }
        }

        /// <summary>
        /// A new grid is built each time, filled from Var.inventario and hooked to Doble; the old
        /// instance and its handler are dropped.
        /// </summary>
        private void lcuadru_Checked(object sender, RoutedEventArgs e)
        {
            if (cargado)
            {
                contenedor.Children.Clear();

                vistaCuadricula = new VistaCuadricula();
                vistaCuadricula.datos = Var.inventario;
                vistaCuadricula.actualizar();
                vistaCuadricula.Doble += new VistaCuadricula.ProductoEventHandler(eventodoble_Click);

                contenedor.Children.Add(vistaCuadricula);
            }
        }

        /// <summary>
        /// A double-click in the grid only refreshes it from Var.inventario.
        /// </summary>
        private async void eventodoble_Click(object sender, Entidades.ProductoEventArgs e)
        {
            actualizarlista();
        }


        #endregion

        #region seleccioncbox
        /// <summary>
        /// Enter starts a text search; empty text shows a message, so a full load is only reached
        /// through bttodo_Click.
        /// </summary>
        private void txtbusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    if (txtbusqueda.Text.Length == 0)
                    {
                        bases.mensaje(2, "Ingresa un texto a buscar");
                    }
                    else
                    {
                        buscar(1, txtbusqueda.Text);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// SelectedIndex &gt; 0 skips the first item; the category id in Tag is sent as kind 4.
        /// </summary>
        private void cmbcategoria_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                if (cmbcategoria.SelectedIndex > 0)
                {
                    ComboBoxItem selectedItem = (ComboBoxItem)cmbcategoria.SelectedItem;
                    if (selectedItem.Tag != null)
                    {
                        buscar(4, selectedItem.Tag.ToString());
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Unlike the category and provider combos, any selected item, the first included, starts a
        /// brand search (kind 5).
        /// </summary>
        private void cmbmarca_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                ComboBoxItem selectedItem = (ComboBoxItem)cmbmarca.SelectedItem;
                if (selectedItem != null)
                {
                    if (selectedItem.Tag != null)
                    {
                        buscar(5, selectedItem.Tag.ToString());
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only stores the chosen store id; no search starts until the next request.
        /// </summary>
        private void cmbtiendas_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                ComboBoxItem selectedItem = (ComboBoxItem)cmbtiendas.SelectedItem;
                if (selectedItem != null)
                {
                    if (selectedItem.Tag != null)
                    {
                        idtienda = selectedItem.Tag.ToString();
                    }
                }
            }
            catch (Exception) { }
        }

        #endregion

        /// <summary>
        /// Asks for confirmation first; respuesta 1 means accepted. It then runs kind 1 with an
        /// empty text, which sends an empty cadena.
        /// </summary>
        private async void bttodo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utilidades.Mensaje mens = new Utilidades.Mensaje(3, "Desear Cargar todo el inventario, esto puede llevar mas tiempo de lo normal?");
                await MaterialDesignThemes.Wpf.DialogHost.Show(mens, "RootDialog");
                if (mens.respuesta == 1)
                {
                    buscar(1, "");
                }
            }
            catch (Exception e1)
            {

            }
        }

        /// <summary>
        /// Provider search, kind 6; the first item is skipped, as in the category combo.
        /// </summary>
        private void cmbproveedor_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                if (cmbproveedor.SelectedIndex > 0)
                {
                    ComboBoxItem selectedItem = (ComboBoxItem)cmbproveedor.SelectedItem;
                    if (selectedItem.Tag != null)
                    {
                        buscar(6, selectedItem.Tag.ToString());
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the AFecha dialog; nothing is read back from it here.
        /// </summary>
        private async void btinforme_Click(object sender, RoutedEventArgs e)
        {
            AFecha exportar = new AFecha();

            await MaterialDesignThemes.Wpf.DialogHost.Show(exportar, "RootDialog");
        }
    }
}
