/*
 * A WPF control for moving products from one origin store to one or more destination stores,
 * finalizing that transfer and printing a shipping slip for each destination. Products enter the
 * shared productos cart in one of three ways: by typed code (CargarCodigo), through the search
 * dialog, or by reloading a saved order (CargarEnvio). Each product then gets its Detalle and
 * Impresion text from the Var flags, and refrescar rebinds the cart to the grid and total.
 * Finalizing runs FinalizarEnvio. Its completion handler rebuilds tiendaen from the destination
 * list and starts CargarPDF, which builds a thermal slip per destination when thermal mode is on,
 * after which the form is reset. Every request runs in a worker's DoWork, and its result is
 * handled in RunWorkerCompleted, where the loading indicators are hidden.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls;

namespace SYNORIO.Envios
{
    /// <summary>
    /// Lógica de interacción para Envios.xaml
    /// </summary>
    public partial class Envios : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Each worker pairs a DoWork handler that runs off the UI thread with a RunWorkerCompleted
        /// handler that updates controls. A worker cannot be started again while it is busy.
        /// </summary>
        private BackgroundWorker CargarCodigo = new BackgroundWorker();
        private BackgroundWorker CargarEnvio = new BackgroundWorker();
        private BackgroundWorker FinalizarEnvio = new BackgroundWorker();
        private BackgroundWorker CargarPDF = new BackgroundWorker();
        /// <summary>
        /// Relative path put in front of every request built here (codigo.php, cargar_orden.php and
        /// finalizar_envio.php).
        /// </summary>
        private string prefijo = "envios/";
        private Conexion bases = new Conexion();
        /// <summary>
        /// Cart shared by the add, edit, delete and print paths. agregar_producto rejects a second
        /// entry with the same Idinventario, and refrescar rebinds this list to grd1 after each
        /// change.
        /// </summary>
        private List<ProductoEnvio> productos = new List<ProductoEnvio>();
        /// <summary>
        /// Order id sent to finalizar_envio.php. It comes from the Separacion dialog when a product
        /// is accepted, or from idpedido when an order is loaded, and it is passed into every later
        /// Separacion dialog.
        /// </summary>
        private int idorden = 0;
        /// <summary>
        /// Id of the origin store, read from the Tag of the selected cmbsaliente item.
        /// </summary>
        private int idtienda = 0;
        /// <summary>
        /// A value of 1 selects the thermal slip branch in Cargar_PDFProceso; the chtermica
        /// handlers switch it between 1 and 0.
        /// </summary>
        private int termica = 0;
        /// <summary>
        /// Printed as the weight on every thermal slip.
        /// </summary>
        private int peso = 0;
        /// <summary>
        /// Selected date as yyyy-MM-dd, handed to each Separacion dialog.
        /// </summary>
        private string fecha = "";
        /// <summary>
        /// After a successful finalization this holds the server's idenvio: Base64 text of a JSON
        /// array that pairs each idtienda with its own idenvio. Cargar_PDFProceso reads it per
        /// destination.
        /// </summary>
        private string idenvio = "0";
        /// <summary>
        /// Printer name given to GenerarTermica.
        /// </summary>
        private string impresora = "";
        private double total = 0;
        /// <summary>
        /// Origin store record. Its Emisor, Tienda, Nit, Direccion, Municipio and Departamento fill
        /// the sender block of every slip.
        /// </summary>
        private Tiendas tiendasa = new Tiendas();
        /// <summary>
        /// Destination store records, rebuilt from the names in listtienda just before printing.
        /// </summary>
        private List<Tiendas> tiendaen = new List<Tiendas>();

        /// <summary>
        /// The handlers are attached once here, and the same four workers are reused for every
        /// request.
        /// </summary>
        public Envios()
        {
            InitializeComponent();
            CargarCodigo.DoWork += Cargar_CodigoProceso;
            CargarCodigo.RunWorkerCompleted += Cargar_CodigoFin;
            CargarEnvio.DoWork += Cargar_EnvioProceso;
            CargarEnvio.RunWorkerCompleted += Cargar_EnvioFin;
            FinalizarEnvio.DoWork += Cargar_FinalizarProceso;
            FinalizarEnvio.RunWorkerCompleted += Cargar_FinalizarFin;
            CargarPDF.DoWork += Cargar_PDFProceso;
            CargarPDF.RunWorkerCompleted += Cargar_PDFFin;
        }
        /// <summary>
        /// Builds the slips for each destination in tiendaen on the worker thread;
        /// Cargar_FinalizarFin starts it with no argument.
        /// </summary>
        private void Cargar_PDFProceso(object sender, DoWorkEventArgs e)
        {
            // Sender block of five lines; the last line joins municipality and department with a
            // space.
            List<string> emisor = new List<string>();
           
            emisor.Add(tiendasa.Emisor);
            emisor.Add(tiendasa.Tienda);
            emisor.Add(tiendasa.Nit);
            emisor.Add(tiendasa.Direccion);
            emisor.Add(tiendasa.Municipio + " " + tiendasa.Departamento);
            foreach(Tiendas tiend in tiendaen)
            {
                if(termica==1)
                {
                    List<string> destinatario = new List<string>();
                    destinatario.Add(tiend.Tienda);
                    destinatario.Add(tiend.Direccion);
                    // The slip gets the date from bases.Fecha(true). This local hides the field
                    // fecha, so the date chosen in the picker is not what gets printed.
                    string fecha = bases.Fecha(true);
                    // Each row is the quantity for this destination followed by the product name.
                    // For example, an entry for this store with Cantidad1 3 and Cantidad2 2 gives
                    // ["5", name]. A product with no entry for this store gives only [name].
                    List<List<string>> productoss = new List<List<string>>();
                    foreach (ProductoEnvio pr in productos)
                    {
                        List<string> product = new List<string>();
                        foreach(CantidadesEnvio env in pr.Cantidades)
                        {
                            Console.WriteLine(env.Cantidad1 + " " + env.Cantidad2 + " " + env.IdTienda);
                            if(env.IdTienda==tiend.IdTienda)
                            {
                                int cant = env.Cantidad1 + env.Cantidad2;
                                product.Add(cant.ToString());
                            }
                        }
                        product.Add(pr.Producto);
                        productoss.Add(product);
                    }
                    GenerarTermica g = new GenerarTermica();
                    g.impresora = impresora;
                    // The shipment id starts at "0" and takes the idenvio of the array entry whose
                    // idtienda matches this destination; if several entries match, the last one
                    // wins. For [{"idtienda":4,"idenvio":"120"},{"idtienda":7,"idenvio":"121"}],
                    // store 7 gets "121".
                    string dato = "0";
                    var arrays = JsonConvert.DeserializeObject(bases.Base64Decode(idenvio)) as JArray;
                    for (int a=0;a<arrays.Count;a++)
                    {
                        dynamic sucursal = Newtonsoft.Json.JsonConvert.DeserializeObject(arrays[a].ToString());
                        int idtiendap = int.Parse(sucursal["idtienda"].ToString());
                        if(idtiendap==tiend.IdTienda)
                        {
                            dato = sucursal["idenvio"].ToString();
                        }
                    }
                    g.envio(emisor, destinatario, fecha, peso.ToString(),productoss, dato);
                  
                }
                else
                {
                    GenerarCarta carta = new GenerarCarta();
                }

            }
            e.Result = e.Argument;
        }
        /// <summary>
        /// Runs after all slips are generated, or after the slips failed: it resets the origin
        /// store, destinations, products and printed-store list so the next order starts empty.
        /// </summary>
        private void Cargar_PDFFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in Cargar_PDFProceso arrives here as e.Error. The order is
            // therefore reported as finished either way, with the error text added when printing
            // failed.
            if (e.Error != null)
            {
                bases.mensaje(2, "Orden Finalizada, sin imprimir los envios: " + e.Error.Message);
            }
            else
            {
                bases.mensaje(1,"Orden Finalizada");
            }
            cmbsaliente.SelectedIndex = -1;
            listtienda.Items.Clear();
            productos.Clear();
            tiendaen.Clear();
            refrescar();
        }
        private void Cargar_FinalizarProceso(object sender, DoWorkEventArgs e)
        {
            // The finalization request goes through bases.read, and each entry of the returned
            // Lectura.Datos is a JSON object.
            Lectura read = bases.read(e.Argument.ToString());
            e.Result = read;
        }
        private void Cargar_FinalizarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // Each Datos entry carries resultado, plus idenvio on success or detalle on failure.
            Lectura result = (Lectura)e.Result;
            if (result.Datos != null)
            {
                for (int a = 0; a < result.Datos.Count; a++)
                {

                    // tiendaen is rebuilt by matching each name in listtienda against Var.tiendas
                    // on the exact Tienda text; a name with no match gets no slip.
                    tiendaen.Clear();
                    for (int b = 0; b < listtienda.Items.Count; b++)
                    {
                        foreach (Tiendas tien in Var.tiendas)
                        {
                            if (tien.Tienda.Equals(listtienda.Items[b].ToString()))
                            {
                                tiendaen.Add(tien);
                            }
                        }
                    }
                    dynamic datos = Newtonsoft.Json.JsonConvert.DeserializeObject(result.Datos[a].ToString());
                    string resultado = datos["resultado"].ToString();
                    // resultado counts as success when it reads "true" after trimming, in any
                    // letter case.
                    if (resultado.Trim().ToLower().Equals("true"))
                    {
                        // Printing reads idenvio and tiendaen from the fields, so both are set
                        // before the worker starts.
                        idenvio = datos["idenvio"].ToString();
                        CargarPDF.RunWorkerAsync();

                    }
                    else
                    {
                        bases.mensaje(2, "Error al finalizar la orden: " + datos["detalle"].ToString());
                    }
                }
            }
            else
            {
                bases.mensaje(2, "Sin resultados");
            }
            cargalista.Visibility = Visibility.Hidden;
        }
        private void Cargar_EnvioProceso(object sender, DoWorkEventArgs e)
        {

            // bases.leer receives the full relative path built in btcargar_Click.
            Reader read = bases.leer(e.Argument.ToString());
            e.Result = read;
        }
        private void Cargar_EnvioFin(object sender, RunWorkerCompletedEventArgs e)
        {
            Reader result = (Reader)e.Result;
            if (result.Estado)
            {
                List<ProductoEnvio> res = new List<ProductoEnvio>();
                productos.Clear();
                // Data is a JSON array of ProductoEnvio.
                List<ProductoEnvio> datos = Newtonsoft.Json.JsonConvert.DeserializeObject< List<ProductoEnvio>>(result.Data);
                foreach(ProductoEnvio p in datos)
                {
                    // Products whose Estado is exactly "Correcto" are added with their Base64
                    // per-store quantities decoded; all the others are collected for the
                    // quantities dialog.
                    if (p.Estado.Equals("Correcto"))
                    {
                        cargar_producto(p,true);
                    }
                    else
                    {
                        res.Add(p);
                    }
                }
                if(res.Count>0)
                {
                    mostrarmalo(res);
                }
            }
            else
            {
                bases.mensaje(2, "Sin resultados");
            }
            cargalista.Visibility = Visibility.Hidden;
            cargabusqueda.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Shows the products that did not load as "Correcto" in the Cantidades dialog. They are
        /// added to the cart only when the dialog ends with res set, and then with all their
        /// quantities at zero.
        /// </summary>
        private async void mostrarmalo(List<ProductoEnvio> malos)
        {
            Cantidades mens = new Cantidades(malos);
            await DialogHost.Show(mens, "RootDialog");
            if(mens.res)
            {
                foreach (ProductoEnvio p in malos)
                {
                    ProductoEnvio pl = new ProductoEnvio();
                    pl = p;
                    // With both SubCantidad values at zero, btfin_Click refuses to finalize until
                    // each of these products is given quantities through Button_PreviewMouseDown.
                    pl.SubCantidad1 = 0;
                    pl.SubCantidad2 = 0;
                    // The per-store rows are decoded here from SCanti, which is why
                    // cargar_producto is then called with cargarcanti false.
                    p.Cantidades = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CantidadesEnvio>>(bases.Base64Decode(p.SCanti));
                    List<CantidadesEnvio> cantidades = new List<CantidadesEnvio>();
                    foreach(CantidadesEnvio c in p.Cantidades)
                    {
                        CantidadesEnvio ca = c;
                        ca.Cantidad1 = 0;
                        ca.Cantidad2 = 0;
                        cantidades.Add(ca);
                    }
                    pl.Cantidades = cantidades;
                    cargar_producto(pl,false);
                }
            }
        }
        /// <summary>
        /// Same request path as the order loader, but the path comes from txtcodigo_KeyDown.
        /// </summary>
        private void Cargar_CodigoProceso(object sender, DoWorkEventArgs e)
        {

            Reader read = bases.leer(e.Argument.ToString());
            e.Result = read;
        }
        private void Cargar_CodigoFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Reader result = (Reader)e.Result;
                if (result.Estado)
                {
                    // Only the first product of the response is used. An empty array throws here
                    // and is caught below, which leaves the typed text in place.
                    List<ProductoEnvio> res = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ProductoEnvio>>(result.Data);
                    agregar_producto(res[0]);
                    // Clearing and refocusing the box lets the next code be entered straight away.
                    txtcodigo.Clear();
                    txtcodigo.Focus();
                }
                else
                {
                    txtcodigo.Text = "";
                    bases.mensaje(2, "Sin resultados");
                }
            }
            catch(Exception)
            {

            }
            cargabusqueda.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Adds one product chosen by code or by search. A product whose Idinventario is already in
        /// the cart is refused. Otherwise Separacion opens with false, along with the destination
        /// list, order id, origin store id and date.
        /// </summary>
        private async void agregar_producto(ProductoEnvio pr)
        {
            try
            {
                if (localizar(pr.Idinventario) == false)
                {
                    Separacion mens = new Separacion(pr, listtienda, false, idorden, idtienda,fecha);
                    await DialogHost.Show(mens, "RootDialog");
                    if (mens.aceptar)
                    {
                        // The order id returned by the dialog is kept, so later dialogs and the
                        // finalization use the same order.
                        idorden = mens.idorden;
                        ProductoEnvio prp = mens.producto;
                        // Detalle follows the mostrarcategoria/mostrarmarca flags and Impresion
                        // follows impcat/impmar, each joining the chosen parts with single spaces.
                        // For example, with both flags at 1, Categoria "Ropa", Producto "Camisa"
                        // and Marca "Norte" give "Ropa Camisa Norte"; with only the brand flag
                        // they give "Camisa Norte". The same rules are repeated in cargar_producto
                        // and Button_PreviewMouseDown, so any change must be made in all three
                        // places.
                        if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                        {
                            prp.Detalle = prp.Categoria + " " + prp.Producto + " " + prp.Marca;
                        }
                        else
                        {
                            if (Var.mostrarcategoria == 1)
                            {
                                prp.Detalle = prp.Categoria + " " + prp.Producto;
                            }
                            else
                            {
                                if (Var.mostrarmarca == 1)
                                {
                                    prp.Detalle = prp.Producto + " " + prp.Marca;
                                }
                                else
                                {
                                    prp.Detalle = prp.Producto;
                                }
                            }
                        }
                        if (Var.impcat == 1 && Var.impmar == 1)
                        {
                            prp.Impresion = prp.Categoria + " " + prp.Producto + " " + prp.Marca;
                        }
                        else
                        {
                            if (Var.impcat == 1)
                            {
                                prp.Impresion = prp.Categoria + " " + prp.Producto;
                            }
                            else
                            {
                                if (Var.impmar == 1)
                                {
                                    prp.Impresion = prp.Producto + " " + prp.Marca;
                                }
                                else
                                {
                                    prp.Impresion = prp.Producto;
                                }
                            }
                        }
                        productos.Add(prp);


                        refrescar();
                    }
                }
                else
                {
                    bases.mensaje(2, "Producto ya agregado");
                }
            }
            catch (Exception)
            {
                bases.error("Root");
            }
        }
        /// <summary>
        /// Adds a product received from the server without opening a dialog and without the
        /// duplicate check that agregar_producto makes. With cargarcanti true, Cantidades is
        /// decoded from the Base64 JSON in SCanti; with false, the Cantidades already on the
        /// product are kept.
        /// </summary>
        private void cargar_producto(ProductoEnvio pr, bool cargarcanti)
        {
            try
            {
                // ProductoEnvio is a reference type (it is used with as elsewhere), so Detalle and
                // Impresion are written onto the caller's object.
                ProductoEnvio prp = pr;
                if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                {
                    prp.Detalle = prp.Categoria + " " + prp.Producto + " " + prp.Marca;
                }
                else
                {
                    if (Var.mostrarcategoria == 1)
                    {
                        prp.Detalle = prp.Categoria + " " + prp.Producto;
                    }
                    else
                    {
                        if (Var.mostrarmarca == 1)
                        {
                            prp.Detalle = prp.Producto + " " + prp.Marca;
                        }
                        else
                        {
                            prp.Detalle = prp.Producto;
                        }
                    }
                }
                if (Var.impcat == 1 && Var.impmar == 1)
                {
                    prp.Impresion = prp.Categoria + " " + prp.Producto + " " + prp.Marca;
                }
                else
                {
                    if (Var.impcat == 1)
                    {
                        prp.Impresion = prp.Categoria + " " + prp.Producto;
                    }
                    else
                    {
                        if (Var.impmar == 1)
                        {
                            prp.Impresion = prp.Producto + " " + prp.Marca;
                        }
                        else
                        {
                            prp.Impresion = prp.Producto;
                        }
                    }
                }
                if (cargarcanti)
                {
                    prp.Cantidades = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CantidadesEnvio>>(bases.Base64Decode(prp.SCanti));
                }
                productos.Add(prp);
                refrescar();
            }
            catch (Exception)
            {
                bases.error("Root");
            }
        }
        /// <summary>
        /// Change hook that only recomputes the grid and the total.
        /// </summary>
        private void cambio(object sender, EventArgs e)
        {
            refrescar();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The es-GT language makes the date picker show dates in that culture's format.
            System.Windows.Markup.XmlLanguage l = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = l;
            dpfecha.SelectedDate = DateTime.Now;
            fecha = dpfecha.SelectedDate.Value.ToString("yyyy-MM-dd");
            // The first entry of the first default-printer list is the printer name; it is
            // preselected below and stored in impresora.
            List<string> imp = Var.impresorasprede[0];
            lbtotal.Content = bases.dinero(0);
            // Each origin item keeps the store id in Tag, which cmbsaliente_SelectionChanged and
            // txtcodigo_KeyDown read back.
            foreach(Tiendas t in Var.tiendas)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = t.Tienda;
                item.Tag = t.IdTienda;
                cmbsaliente.Items.Add(item);
            }
            // Makes sure a qr folder exists beside the executable; CreateDirectory does nothing
            // when it is already there.
            string qr = AppDomain.CurrentDomain.BaseDirectory + "\\qr";
            System.IO.Directory.CreateDirectory(qr);
            // Offers every printer installed on the machine.
            foreach (string printerName in PrinterSettings.InstalledPrinters)
            {
                cmbimpresoraventas.Items.Add(printerName);
            }
            cmbimpresoraventas.Text = imp[0];
            impresora = imp[0];
            if (imp[1].Equals("1")) { chtermica.IsChecked = true; } chtermica.IsChecked = true;
            termica = 1;
        }

        private void btfin_Click(object sender, RoutedEventArgs e)
        {
            // Returning while the worker is busy avoids starting the same BackgroundWorker twice,
            // which would throw.
            if (FinalizarEnvio.IsBusy)
            {
                return;
            }
            // One product with both SubCantidad1 and SubCantidad2 at zero is enough to stop the
            // whole finalization.
            foreach (ProductoEnvio p in productos)
            {
                if (p.SubCantidad1 == 0 && p.SubCantidad2 == 0) 
                {
                    bases.mensaje(2, "Existen productos con Cantidades a 0, Valida antes de seguir");
                    return;
                }
            }
            cargalista.Visibility = Visibility.Visible;
           // idorden is sent as idenvio with tipo=1, and the response is handled in
           // Cargar_FinalizarFin.
           FinalizarEnvio.RunWorkerAsync(prefijo + "finalizar_envio.php?idenvio=" + idorden.ToString() + "&tipo=1");
        }
        /// <summary>
        /// Linear scan by Idinventario. It returns true when any cart entry matches and false for
        /// an empty cart.
        /// </summary>
        private bool localizar(int idinven)
        {
            bool si = false;
            try
            {
                foreach (ProductoEnvio p in productos)
                {
                    if (p.Idinventario == idinven)
                    {
                        si = true;
                    }
                }
            }
            catch (Exception)
            {

            }
            return si;

        }

        private void txtcodigo_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key== Key.Return)
            {
                try
                {
                    // Blank input is ignored. Otherwise an origin store and at least one
                    // destination must be chosen first.
                    if(!txtcodigo.Text.Trim().Equals(""))
                    {
                        if (cmbsaliente.SelectedIndex == -1)
                        {
                            bases.mensaje(2, "Selecciona antes una tienda de donde sacar el producto");
                            return;
                        }
                        if (listtienda.Items.Count == 0)
                        {
                            bases.mensaje(2, "Selecciona por lo menos una tienda a donde enviar el producto");
                            return;
                        }
                        cargabusqueda.Visibility = Visibility.Visible;
                        ComboBoxItem i = cmbsaliente.SelectedItem as ComboBoxItem;
                        // The query carries the typed code, the origin store id from Tag, and the
                        // marca and categoria settings, with Var.code appended as it is after
                        // categoria. Pressing Enter again while the worker is busy throws inside
                        // RunWorkerAsync; the catch below absorbs it, so the extra press has no
                        // effect.
                        CargarCodigo.RunWorkerAsync(prefijo + "codigo.php?codigo=" + txtcodigo.Text + "&idtienda=" + i.Tag.ToString() + "&marca=" + Var.marca.ToString() + "&categoria=" + Var.categoria.ToString() + Var.code);
                    }
                }
                catch(Exception)
                {

                }
            }
        }

        private void btbuscar_Click(object sender, RoutedEventArgs e)
        {
            buscar();
        }
        /// <summary>
        /// Has the same preconditions as the code box, then opens Buscador. A chosen product (res
        /// not null) goes through agregar_producto just like a typed code.
        /// </summary>
        private async void buscar()
        {
            if (cmbsaliente.SelectedIndex == -1)
            {
                bases.mensaje(2, "Selecciona antes una tienda de donde sacar el producto");
                return;
            }
            if (listtienda.Items.Count == 0)
            {
                bases.mensaje(2, "Selecciona por lo menos una tienda a donde enviar el producto");
                return;
            }
            Buscador bus = new Buscador(0);
            await DialogHost.Show(bus, "RootDialog");
            if (bus.res!=null)
            {
                agregar_producto(bus.res);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes only the selected destination name; products already in the cart keep
                // their per-store quantities.
                listtienda.Items.Remove(listtienda.SelectedItem);
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Runs when the add-destination dialog closes. Names are compared after trimming, so a
        /// store already listed is never added twice. Only a closing parameter equal to true leads
        /// to an add, and whitespace-only text is skipped.
        /// </summary>
        private void DialogHost_DialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {
            for (int a = 0; a < listtienda.Items.Count;a++)
            {
                if (listtienda.Items[a].ToString().Equals(cmbtienda.Text.ToString().Trim()))
                {
                    return;
                }
            }
            if (!Equals(eventArgs.Parameter, true)) return;
            if (!string.IsNullOrWhiteSpace(cmbtienda.Text.ToString()))listtienda.Items.Add(cmbtienda.Text.ToString().Trim());          
        }

        private async void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The row's product is taken from the button's Tag; the handler does nothing if the
            // sender is not a Button or the Tag is not a ProductoEnvio.
            ProductoEnvio person = (sender as Button)?.Tag as ProductoEnvio;
            if (person != null)
            {
                // The dialog is opened with true, the current destinations, the order id, the
                // origin store and the date.
                Separacion mens = new Separacion(person,listtienda,true,idorden,idtienda,fecha);
                foreach (CantidadesEnvio ce in person.Cantidades)
                {
                    Console.WriteLine(ce.IdTienda + " " + ce.Cantidad1 + " " + ce.Cantidad2);
                }
                await DialogHost.Show(mens, "RootDialog");
                if (mens.aceptar)
                {
                    ProductoEnvio prp = mens.producto;
                    if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                    {
                        prp.Detalle = prp.Categoria + " " + prp.Producto + " " + prp.Marca;
                    }
                    else
                    {
                        if (Var.mostrarcategoria == 1)
                        {
                            prp.Detalle = prp.Categoria + " " + prp.Producto;
                        }
                        else
                        {
                            if (Var.mostrarmarca == 1)
                            {
                                prp.Detalle = prp.Producto + " " + prp.Marca;
                            }
                            else
                            {
                                prp.Detalle = prp.Producto;
                            }
                        }
                    }
                    if (Var.impcat == 1 && Var.impmar == 1)
                    {
                        prp.Impresion = prp.Categoria + " " + prp.Producto + " " + prp.Marca;
                    }
                    else
                    {
                        if (Var.impcat == 1)
                        {
                            prp.Impresion = prp.Categoria + " " + prp.Producto;
                        }
                        else
                        {
                            if (Var.impmar == 1)
                            {
                                prp.Impresion = prp.Producto + " " + prp.Marca;
                            }
                            else
                            {
                                prp.Impresion = prp.Producto;
                            }
                        }
                    }
                    // Quantities are copied onto the cart entry with the same Idinventario instead
                    // of replacing it, so the entry keeps its place in the list.
                    foreach (ProductoEnvio pro in productos)
                    {
                        if (prp.Idinventario == pro.Idinventario)
                        {
                            pro.Cantidad1 = prp.Cantidad1;
                            pro.Cantidad2 = prp.Cantidad2;
                            pro.SubCantidad1 = prp.SubCantidad1;
                            pro.SubCantidad2 = prp.SubCantidad2;
                            pro.Cantidades = prp.Cantidades;
                        }
                    }

                    refrescar();
                }
                // Marking the preview event as handled stops it from routing further, so nothing
                // else processes this mouse press.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Delete button on a cart row. After confirmation in Eliminar, the row's object is removed
        /// from the cart by reference.
        /// </summary>
        private async void Button_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            ProductoEnvio person = (sender as Button)?.Tag as ProductoEnvio;
            if (person != null)
            {
                Eliminar mens = new Eliminar(person);
                await DialogHost.Show(mens, "RootDialog");
                if (mens.si)
                {
                    productos.Remove(person);
                    refrescar();
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Sums each product's Sub into total and shows it through bases.dinero, together with the
        /// item count; for example, Sub values of 25.50 and 14.50 give 40. ItemsSource is cleared
        /// first because the same List instance is assigned back and a List sends no change
        /// notifications, so this makes the grid rebuild its rows.
        /// </summary>
        private void refrescar()
        {
            try
            {
                grd1.ItemsSource = null;
                total = 0;
                foreach (ProductoEnvio p in productos)
                {
                    total += p.Sub;
                }
                lbtotal.Content = bases.dinero(total);
                itemscarrito.Content = productos.Count;
                grd1.ItemsSource = productos;
            }
            catch (Exception)
            {
            }
        }

        private async void btcargar_Click(object sender, RoutedEventArgs e)
        {
           // The cart is emptied before the dialog opens, whatever the dialog's outcome.
           productos.Clear();
          
            Cargar_Ordenes evaluar = new Cargar_Ordenes();
            await DialogHost.Show(evaluar, "RootDialog");
            if (evaluar.aceptar)
            {
                if (evaluar.envio != null)
                {
                    listtienda.Items.Clear();
                    // idpedido becomes idorden, so a later finalization targets this order.
                    idorden = int.Parse(evaluar.envio["idpedido"].ToString());
                    string tienda = evaluar.envio["tienda"].ToString();
                    // This local hides the field fecha. The field is still updated through
                    // dpfecha_SelectedDateChanged when assigning SelectedDate changes the date.
                    string fecha = evaluar.envio["estimada"].ToString();
                    string idtiendas = evaluar.envio["idtiendas"].ToString();
                    dpfecha.SelectedDate = DateTime.Parse(fecha);
                    cmbsaliente.Text = tienda;
                    // idtiendas is Base64 text of a JSON array whose objects carry idtienda. Each
                    // id found in Var.tiendas adds that store's name to listtienda; an id that is
                    // not found adds nothing.
                    var arrays = Newtonsoft.Json.JsonConvert.DeserializeObject(bases.Base64Decode(idtiendas)) as JArray;
                    for (int a = 0;a <= arrays.Count - 1; a++)
                    {
                        dynamic orden = Newtonsoft.Json.JsonConvert.DeserializeObject(arrays[a].ToString());
                        foreach (Tiendas t in Var.tiendas)
                        {
                            if (t.IdTienda == int.Parse(orden["idtienda"].ToString()))
                            {
                                listtienda.Items.Add(t.Tienda);
                            }
                        }
                    }
                    cargalista.Visibility = Visibility.Visible;
                    // Requests the order's contents with code, order id, marca and categoria; the
                    // response is handled in Cargar_EnvioFin.
                    CargarEnvio.RunWorkerAsync(prefijo + "cargar_orden.php?code=" + Var.code + "&idenvio=" + idorden.ToString()+ "&marca=" + Var.marca.ToString() + "&categoria=" + Var.categoria.ToString());
                }
            }
        }

        private void cmbimpresoraventas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The printer name is read from the combo text and used by the next thermal print.
            impresora = cmbimpresoraventas.Text.ToString();
        }

        private void chtermica_Checked(object sender, RoutedEventArgs e)
        {
            termica = 1;
        }

        private void chtermica_Unchecked(object sender, RoutedEventArgs e)
        {
            termica = 0;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Changing the origin sets idtienda and tiendasa, then refills cmbtienda with every other
        /// store, so the origin cannot be chosen as a destination.
        /// </summary>
        private void cmbsaliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = cmbsaliente.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                idtienda = int.Parse(item.Tag.ToString());
                tiendasa = Var.tiendas.Find(t => t.IdTienda == idtienda);
                cmbtienda.Items.Clear();
                foreach(Tiendas t in Var.tiendas)
                {
                    if(t.IdTienda!=idtienda)
                    {
                        ComboBoxItem items = new ComboBoxItem();
                        items.Content = t.Tienda;
                        items.Tag = t.IdTienda;
                        cmbtienda.Items.Add(items);
                    }
                }
            }
        }

        private void dpfecha_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps fecha as yyyy-MM-dd for the next Separacion dialog.
            fecha = dpfecha.SelectedDate.Value.ToString("yyyy-MM-dd");
        }
    }
    
}
