/*
 * Lets an operator pull pending orders, review and adjust their product lines in a grid with a
 * running total, then post each order to the server as a sale and print the resulting documents.
 * Each of four BackgroundWorkers runs a bases.leer request off the UI thread and passes the Reader
 * to a completion handler that updates controls. Two lists are shared throughout: pedidos holds
 * the order objects whose Productos are billed in pagara, and productos holds the grid rows that
 * are also listed in the dispatch report. Adding or editing single lines requires a non-zero
 * idpedido, which only btcargar_Click sets. limpiar resets all of this state before loading and
 * after selling.
 */
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Envios;
using SYNORIO.Formatos;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using MaterialDesignThemes.Wpf;

namespace SYNORIO.Pedidos
{
    /// <summary>
    /// Interaction logic for Pedido.xaml
    /// </summary>
    public partial class Pedido : UserControl
    {
        /// <summary>
        /// Looks up a product by its scanned code so it can be appended to the single loaded order.
        /// </summary>
        private BackgroundWorker CargarCodigo = new BackgroundWorker();
        /// <summary>
        /// Its completion handler rebuilds the grid from a product list and sends rows not marked
        /// "Correcto" to a confirmation dialog.
        /// </summary>
        private BackgroundWorker CargarEnvio = new BackgroundWorker();
        /// <summary>
        /// Loads every order of the user picked in cmbusuario; its completion handler replaces
        /// pedidos.
        /// </summary>
        private BackgroundWorker CargarP = new BackgroundWorker();
        /// <summary>
        /// Posts a line added to the loaded order to the server; the response is only logged.
        /// RunWorkerAsync on any of these workers throws InvalidOperationException if that worker
        /// is still busy.
        /// </summary>
        private BackgroundWorker CargarInsertar = new BackgroundWorker();

        /// <summary>
        /// Gives access to server requests (leer, write), messages, money formatting and Base64
        /// helpers used throughout.
        /// </summary>
        private Conexion bases = new Conexion();
        /// <summary>
        /// Grid rows; a row is identified by the pair Idinventario plus idpresentacion, which
        /// localizar and agregar_producto use to merge quantities.
        /// </summary>
        private List<ProductoEnvio> productos = new List<ProductoEnvio>();
        /// <summary>
        /// Holds either all orders of the selected user (from CargarP) or the one order chosen in
        /// the Cargar_Pedido dialog.
        /// </summary>
        private List<Entidades.Clases.Pedido> pedidos = new List<Entidades.Clases.Pedido>();
        private int idusuario = 0;
        /// <summary>
        /// Written by refrescar as the sum of grid rows, then reset and rebuilt per order inside
        /// pagara, so during CargarPagoProcesoAsync it holds only the current order's total, which
        /// goes into the verification link.
        /// </summary>
        private double total;
        private int termica = 0;
        /// <summary>
        /// Zero means no single order is loaded; the add, scan and edit handlers refuse to work in
        /// that state.
        /// </summary>
        private int idpedido = 0;
        /// <summary>
        /// Each entry is a two-item list of key then value sent to the sale endpoint; pagara
        /// appends eight pairs per order and only limpiar clears the list.
        /// </summary>
        private List<List<string>> parametrosventa = new List<List<string>>();
        /// <summary>
        /// Selected date as yyyy-MM-dd, kept in step with dpfecha by its change handler.
        /// </summary>
        private string fecha = "";
        /// <summary>
        /// Printer name handed to Reportes and Max; when empty, Reportes.impresora is left unset.
        /// </summary>
        private string impresora = "";
        /// <summary>
        /// Stays false until UserControl_Loaded finishes, so the user selection made while filling
        /// the combo does not start an order load.
        /// </summary>
        private bool cargado = false;
        /// <summary>
        /// Summed from item weights in CargarPagoProcesoAsync across all orders of one pagara run
        /// and printed on the dispatch report.
        /// </summary>
        private double pesototal = 0;
        /// <summary>
        /// Document type code sent with the sale; overwritten by the value the server returns after
        /// each sale.
        /// </summary>
        private string tipodoc = "";
        /// <summary>
        /// Sent as tipo with the sale: 1 when a document type is attached, 2 otherwise.
        /// </summary>
        private int tipo = 0;

        /// <summary>
        /// Each DoWork handler runs on a worker thread; RunWorkerCompleted is raised back on the UI
        /// thread because the workers are started from UI handlers, which is why the *Fin methods
        /// can touch controls.
        /// </summary>
        public Pedido()
        {
            InitializeComponent();
            CargarCodigo.DoWork += Cargar_CodigoProceso;
            CargarCodigo.RunWorkerCompleted += Cargar_CodigoFin;
            CargarEnvio.DoWork += Cargar_EnvioProceso;
            CargarEnvio.RunWorkerCompleted += Cargar_EnvioFin;
            CargarP.DoWork += Cargar_PProceso;
            CargarP.RunWorkerCompleted += Cargar_PFin;
            CargarInsertar.DoWork += Cargar_InsertarProceso;
            CargarInsertar.RunWorkerCompleted += Cargar_InsertarFin;

        }

        /// <summary>
        /// Runs the request path given as the worker argument and returns the Reader as the result.
        /// </summary>
        private void Cargar_InsertarProceso(object sender, DoWorkEventArgs e)
        {
            Reader read = bases.leer(e.Argument.ToString());
            e.Result = read;
        }

        /// <summary>
        /// Reading e.Result rethrows a worker failure; that and a failed cast are swallowed here,
        /// so a failed insert is silent.
        /// </summary>
        private void Cargar_InsertarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Reader read = (Reader)e.Result;
                if (read.Estado==true)
                {
                    Console.WriteLine(read.Data);
                }
            }
            catch (Exception)
            {

            }
            
            
        }

        /// <summary>
        /// Runs the order-list request for the user id embedded in the argument path.
        /// </summary>
        private void Cargar_PProceso(object sender, DoWorkEventArgs e)
        {
            Reader read = bases.leer(e.Argument.ToString());
            e.Result = read;
        }

        /// <summary>
        /// On success, replaces pedidos with the server list and flattens every line of every order
        /// into grid rows. Rows with the same Idinventario and idpresentacion merge in
        /// agregar_producto, so two orders each asking 3 units of the same item and presentation
        /// (no bonus) give one row with SubCantidad1 6.
        /// </summary>
        private void Cargar_PFin(object sender, RunWorkerCompletedEventArgs e)
        {
            Reader read = (Reader)e.Result;
            if (read.Estado == true)
            {
                pedidos = JsonConvert.DeserializeObject <List<Entidades.Clases.Pedido>>(read.Data);
                lbpedidoscargados.Content = "Pedidos Cargados: "+pedidos.Count.ToString();

                foreach (Entidades.Clases.Pedido p in pedidos)
                {
                    foreach (Entidades.Clases.Producto d in p.Productos)
                    {
                        ProductoEnvio p2 = new ProductoEnvio();
                        p2.Codigo = d.codigo;
                        p2.Categoria = d.categoria;
                        p2.Producto = d.producto;
                        p2.Marca = d.marca;
                        // Cantidad1 carries stock plus bonus units, while SubCantidad1 below
                        // carries ordered plus bonus units: cantidad 5 with bonificacion 1 gives
                        // SubCantidad1 6.
                        p2.Cantidad1 = d.stock+d.bonificacion;
                        p2.Cantidad2 = 0;
                        p2.Compra = d.compra;
                        p2.Idinventario = d.idinventario;
                        p2.Idproducto = d.idproducto;
                        p2.descuento = d.descuento;
                        Console.WriteLine(d.presentaciones);
                        p2.idpresentacion = d.idpresentacion;
                        // presentaciones must be set before PredePedido is read on the next line,
                        // since that property works from the presentation list.
                        p2.presentaciones = d.Presentaciones;
                        double preciopedido = p2.PredePedido.precio;
                        p2.SubCantidad1 = d.cantidad+d.bonificacion;
                        agregar_producto(p2);
                    }
                }
            }
        }

        /// <summary>
        /// Prepares the control once it is shown: hides the billing grid for one fixed issuer
        /// value, sets the date picker to Spanish (Guatemala) formatting and today, fills the user
        /// combo with active users, creates the qr folder and lists installed printers.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Var.nitemisor.Equals("12345678"))
            {
                gridfacturacion.Visibility = Visibility.Collapsed;
            }
            XmlLanguage xmlLanguage = XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = xmlLanguage;
            dpfecha.SelectedDate = DateTime.Now;
            fecha = dpfecha.SelectedDate.Value.ToString("yyyy-MM-dd");
            lbtotal.Content = bases.dinero(0);
            foreach (Usuario u in Var.usuarios)
            {
                // Only users with estado 1 are offered; each item's Tag carries the id that
                // cmbusuario_SelectionChanged parses back into an int.
                if (u.estado==1)
                {
                    ComboBoxItem n = new ComboBoxItem();
                    n.Tag = u.idusuario;
                    n.Content = u.nombre +" "+u.apellido;
                    cmbusuario.Items.Add(n);
                }
            }
            if (cmbusuario.Items.Count>0)
            {
                // This selection fires cmbusuario_SelectionChanged while cargado is still false,
                // so no orders are loaded until the operator picks a user.
                cmbusuario.SelectedIndex = 0;
            }
            string pa = AppDomain.CurrentDomain.BaseDirectory + "\\qr";
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(pa);
            foreach (string p in PrinterSettings.InstalledPrinters)
            {
                cmbimpresoraventas.Items.Add(p);
            }
            // Expects Var.impresorasprede to hold at least one list with at least one entry; its
            // first entry becomes the preselected printer.
            List<string> impresora = Var.impresorasprede[0];
            cmbimpresoraventas.Text = impresora[0];
            // Set last so that selection changes from here on trigger order loads.
            cargado = true;
        }

        /// <summary>
        /// Runs the request given as the worker argument for the product-list load.
        /// </summary>
        private void Cargar_EnvioProceso(object sender, DoWorkEventArgs e)
        {
            Reader read = bases.leer(e.Argument.ToString());
            e.Result = read;
        }
        /// <summary>
        /// Clears the grid list, adds every row with Estado "Correcto" straight away with its
        /// quantities decoded, and collects the rest for confirmation. Both loading indicators are
        /// hidden whatever the outcome.
        /// </summary>
        private void Cargar_EnvioFin(object sender, RunWorkerCompletedEventArgs e)
        {
            Reader read = (Reader)e.Result;
            if (read.Estado == true)
            {
                List<ProductoEnvio> malos = new List<ProductoEnvio>();
                productos.Clear();

                List<ProductoEnvio> busqueda = JsonConvert.DeserializeObject<List<ProductoEnvio>>(read.Data);
                foreach (ProductoEnvio producto in busqueda)
                {
                    if (producto.Estado.Equals("Correcto"))
                    {
                        cargar_producto(producto, true);
                    }
                    else
                    {
                        malos.Add(producto);
                    }
                }

                if (malos.Count > 0)
                {
                    mostrarmalo(malos);
                }

            }
            else
            {
                // A failed read leaves productos untouched, since the Clear above only runs on
                // success.
                bases.mensaje(2, "Sin resultados");
            }
            cargalista.Visibility = Visibility.Collapsed;
            cargabusqueda.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Shows the rows that failed the check; only if the operator confirms are they added, each
        /// with all quantities set to zero.
        /// </summary>
        private async void mostrarmalo(List<ProductoEnvio> malos)
        {
            Cantidades mens = new Cantidades(malos);
            await DialogHost.Show(mens, "RootDialog");

            if (mens.res == true)
            {
                foreach (ProductoEnvio p in malos)
                {
                    ProductoEnvio envio = new ProductoEnvio();
                    // After this assignment envio and p are the same object, so the zeroing below
                    // changes the row from malos itself and the new instance is dropped.
                    envio = p;
                    envio.SubCantidad1 = 0;
                    envio.SubCantidad2 = 0;
                    // SCanti is Base64 text holding a JSON list of quantities; it is decoded here
                    // so the entries can be zeroed before the row is added.
                    p.Cantidades = JsonConvert.DeserializeObject<List<CantidadesEnvio>>(bases.Base64Decode(p.SCanti));
                    List<CantidadesEnvio> cantidades = new List<CantidadesEnvio>();
                    foreach (CantidadesEnvio ce in p.Cantidades)
                    {
                        CantidadesEnvio cc = ce;
                        cc.Cantidad1 = 0;
                        cc.Cantidad2 = 0;
                        cantidades.Add(cc);
                    }
                    envio.Cantidades = cantidades;
                    // Passing false keeps cargar_producto from decoding SCanti again, which would
                    // replace the zeroed quantities.
                    cargar_producto(envio, false);
                }
            }           
        }

        /// <summary>
        /// Runs the product-by-code request built in txtcodigo_KeyDown.
        /// </summary>
        private void Cargar_CodigoProceso(object sender, DoWorkEventArgs e)
        {
            Reader read = bases.leer(e.Argument.ToString());
            e.Result = read;
        }
        /// <summary>
        /// Uses only the first search result. If its inventory and presentation pair is already
        /// among the loaded order's lines, a message is shown; otherwise the item is posted to the
        /// server order, appended to pedidos[0] and added to the grid with quantity 1. The search
        /// indicator is hidden in every outcome.
        /// </summary>
        private void Cargar_CodigoFin(object sender, RunWorkerCompletedEventArgs e)
        {
            Reader read = (Reader)e.Result;
            if (read.Estado == true)
            {
                List<Producto> busqueda = JsonConvert.DeserializeObject<List<Producto>>(read.Data);
                bool localizado = false;
                // The duplicate check uses the presentation returned by the search, before it is
                // replaced by the default presentation below.
                foreach (Entidades.Clases.Producto producto in pedidos[0].productos)
                {
                    if (producto.idinventario == busqueda[0].idinventario && producto.idpresentacion == busqueda[0].idpresentacion)
                    {
                        localizado = true;
                    }
                }

                if (localizado == false)
                {
                    // Picks the presentation flagged prede == 1; if several are flagged, the last
                    // one in the list wins.
                    foreach (Presentacion pp in busqueda[0].Presentaciones)
                    {
                        if (pp.prede == 1)
                        {
                            busqueda[0].idpresentacion = pp.idpresentacion;
                        }
                    }
                    // The server insert runs in the background and is not awaited; the local lists
                    // are updated immediately whatever its outcome.
                    CargarInsertar.RunWorkerAsync("pedidos/additem.php?idinventario=" + busqueda[0].idinventario + "&cantidad=1&idpresentacion=" + busqueda[0].idpresentacion + "&idpedido=" + idpedido);
                    busqueda[0].cantidad = 1;
                    pedidos[0].productos.Add(busqueda[0]);

                    Producto otro = busqueda[0];
                    ProductoEnvio envio = new ProductoEnvio();
                    envio.Codigo = otro.codigo;
                    envio.Categoria = otro.categoria;
                    envio.Producto = otro.producto;
                    envio.Marca = otro.marca;
                    envio.Cantidad1 = otro.stock+otro.bonificacion;
                    envio.Cantidad2 = 0;
                    envio.Compra = otro.compra;
                    envio.Idinventario = otro.idinventario;
                    envio.Idproducto = otro.idproducto;
                    envio.idpresentacion = otro.idpresentacion;
                    envio.descuento = otro.descuento;
                    envio.presentaciones = otro.Presentaciones;
                    Console.WriteLine(otro.presentaciones);
                    // PredePedido is read only after presentaciones is assigned above, because it
                    // works from that list.
                    double precio = envio.PredePedido.precio;
                    envio.SubCantidad1 = 1;
                    agregar_producto(envio);
                    // Clearing and refocusing readies the box for the next scan.
                    txtcodigo.Clear();
                    txtcodigo.Focus();
                }
                else
                {
                    bases.mensaje(2, "El producto ya se encuentra en la lista");
                }

            }
            else
            {
                txtcodigo.Text = "";
                bases.mensaje(2, "Sin resultados");
            }
            cargabusqueda.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Adds a grid row or merges into an existing one. A new row gets screen text (Detalle) and
        /// print text (Impresion) chosen by flags: both flags give Categoria Producto Marca,
        /// category only gives Categoria Producto, brand only gives Producto Marca, neither gives
        /// Producto. With Categoria "A", Producto "B", Marca "C" and only the category flag set,
        /// Detalle is "A B".
        /// </summary>
        private async void agregar_producto(ProductoEnvio p)
        {
            try
            {
                // A match is the same Idinventario and idpresentacion pair already in productos.
                if (localizar(p.Idinventario, p.idpresentacion) == false)
                {
                    if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                    {
                        p.Detalle = p.Categoria + " " + p.Producto + " " + p.Marca;
                    }
                    else
                    {
                        if (Var.mostrarcategoria == 1)
                        {
                            p.Detalle = p.Categoria + " " + p.Producto;
                        }
                        else
                        {
                            if (Var.mostrarmarca == 1)
                            {
                                p.Detalle = p.Producto + " " + p.Marca;
                            }
                            else
                            {
                                p.Detalle = p.Producto;
                            }
                        }
                    }

                    if (Var.impcat == 1 && Var.impmar == 1)
                    {
                        p.Impresion = p.Categoria + " " + p.Producto + " " + p.Marca;
                    }
                    else
                    {
                        if (Var.impcat == 1)
                        {
                            p.Impresion = p.Categoria + " " + p.Producto;
                        }
                        else
                        {
                            if (Var.impmar == 1)
                            {
                                p.Impresion = p.Producto + " " + p.Marca;
                            }
                            else
                            {
                                p.Impresion = p.Producto;
                            }
                        }
                    }


                    // Only this branch calls refrescar; a merge below changes the quantity without
                    // recomputing the total label until the next refresh.
                    productos.Add(p);
                    refrescar();
                }
                else
                {
                    foreach (ProductoEnvio pro in productos)
                    {
                        if (pro.Idinventario == p.Idinventario && pro.idpresentacion == p.idpresentacion)
                        {
                            // Adds to every matching row; rows placed by agregar_producto are
                            // unique per pair, but cargar_producto appends without checking.
                            pro.SubCantidad1 += p.SubCantidad1;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including one from the text building, is reported through
                // bases.error instead of being thrown.
                bases.error("Root");
            }

        }
        /// <summary>
        /// Same text rules as agregar_producto, but always appends the row without checking for an
        /// existing pair, and optionally decodes the Base64 JSON quantities from SCanti.
        /// </summary>
        private void cargar_producto(ProductoEnvio p, bool cargarcanti)
        {
            try
            {
                if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                {
                    p.Detalle = p.Categoria + " " + p.Producto + " " + p.Marca;
                }
                else
                {
                    if (Var.mostrarcategoria == 1)
                    {
                        p.Detalle = p.Categoria + " " + p.Producto;
                    }
                    else
                    {
                        if (Var.mostrarmarca == 1)
                        {
                            p.Detalle = p.Producto + " " + p.Marca;
                        }
                        else
                        {
                            p.Detalle = p.Producto;
                        }
                    }
                }

                if (Var.impcat == 1 && Var.impmar == 1)
                {
                    p.Impresion = p.Categoria + " " + p.Producto + " " + p.Marca;
                }
                else
                {
                    if (Var.impcat == 1)
                    {
                        p.Impresion = p.Categoria + " " + p.Producto;
                    }
                    else
                    {
                        if (Var.impmar == 1)
                        {
                            p.Impresion = p.Producto + " " + p.Marca;
                        }
                        else
                        {
                            p.Impresion = p.Producto;
                        }
                    }
                }

                if (cargarcanti == true)
                {
                    p.Cantidades = JsonConvert.DeserializeObject<List<CantidadesEnvio>>(bases.Base64Decode(p.SCanti));
                }
                productos.Add(p);
                refrescar();
            }
            catch (Exception)
            {
                bases.error("Root");
            }

        }
        /// <summary>
        /// Shared change handler that recomputes the total and rebinds the grid.
        /// </summary>
        private void cambio(object sender, EventArgs e)
        {
            refrescar();
        }

        /// <summary>
        /// Starts the sale of every loaded order.
        /// </summary>
        private void btfin_Click(object sender, RoutedEventArgs e)
        {
            pagara(0);
        }
        /// <summary>
        /// For each loaded order: builds client data and one element per line, splits quantities
        /// between two stock pools, computes each line's net and tax, chooses the document type,
        /// appends the request pairs and awaits the sale and invoice printing. After all orders the
        /// dispatch report is printed, everything is cleared and a success message is shown.
        /// </summary>
        private async void pagara(int doble = 0)
        {
            cargalista.Visibility = Visibility.Visible;
            impresora = cmbimpresoraventas.Text;
            if (chtermica.IsChecked == true)
            {
                termica = 1;
            }
            else
            {
                termica=0;
            }
            foreach (Entidades.Clases.Pedido ped in pedidos)
            {
                double monto1 = 0;
                double monto2 = 0;
                // Anonymous member names become the JSON keys; the client name is sent
                // Base64-encoded and correo is always empty.
                var datoscliente = new { ped.idcliente, ped.nit, cliente = bases.Base64Encode(ped.cliente), ped.direccion, correo = "" };
                // Reset per order so that, after the line loop, total is this order's net sum used
                // in datosfactura and the verification link.
                total = 0;
                List<string> cliente = new List<string>() { "cliente", JsonConvert.SerializeObject(datoscliente, Newtonsoft.Json.Formatting.Indented) };
                List<object> elementos = new List<object>();
                foreach (Producto producto in ped.Productos)
                {
                    int stock = 0;
                    int stock1 = 0;
                    int stock2 = 0;
                    string sinstockb = "1";
                    stock = producto.stock;
                    stock1 = producto.cantidad1;
                    stock2 = producto.cantidad2;
                    string tipob = "B";
                    // Number of units of the chosen presentation, not of base units.
                    string cantidaditems = producto.cantidad.ToString();
                    string productob = producto.Detalle + " " + producto.PredePedido.presentacion;
                    if (producto.bonificacion>0)
                    {
                        // With a bonus the presentation name is dropped and the bonus count is
                        // appended with no space: Detalle "X" and bonificacion 2 give "X
                        // (Bonificación)2".
                        productob = producto.Detalle + " (Bonificación)"+producto.bonificacion.ToString();
                    }
                    string preciounitariob = producto.PredePedido.precio.ToString();
                    // Gross line amount before discount: 3 units at 10.5 give 31.5. Parsing the
                    // strings back works because both sides use the current culture.
                    double subp = double.Parse(cantidaditems) * double.Parse(preciounitariob);
                    string sub = subp.ToString() ?? "";
                    // Discount is per unit, so 3 units at 10.5 with descuento 0.5 give 3 × 10.0 =
                    // 30.
                    double new_sub = producto.cantidad * (producto.PredePedido.precio - producto.descuento);
                    total += new_sub;
                    string idproductob = producto.idproducto.ToString() ?? "";
                    string preciocomprab = producto.compra.ToString();
                    string idpresentacionb= producto.PredePedido.idpresentacion.ToString();
                    // Converts to base units: a presentation of 12 units ordered 3 times gives
                    // cantotal 36.
                    int cantotal = int.Parse(producto.PredePedido.cantidad.ToString()) * int.Parse(cantidaditems);
                    int canti1 = 0;
                    int canti2 = 0;
                    int omitir = 0;
                    // With Var.cantidad2 at 0 everything comes from pool 1. Otherwise pool 2 is
                    // used first: if it covers cantotal it takes all, else it gives all it has and
                    // pool 1 takes the rest. omitir is 1 whenever pool 2 is used. Example:
                    // cantotal 36 and stock2 10 give canti1 26, canti2 10, omitir 1.
                    if (Var.cantidad2 == 0)
                    {
                        canti1 = cantotal;
                        canti2 = 0;
                        omitir = 0;
                    }
                    else
                    {
                        if (stock2 > 0)
                        {
                            if (cantotal <= stock2)
                            {
                                canti1 = 0;
                                canti2 = cantotal;
                                omitir = 1;
                            }
                            else
                            {
                                int cc1 = cantotal - stock2;
                                canti1 = cc1;
                                canti2 = stock2;
                                omitir = 1;
                            }
                        }
                        else
                        {
                            canti1 = cantotal;
                            canti2 = 0;
                            omitir = 0;
                        }
                    }

                    // Each pool's amount is its base-unit count times the presentation's unit
                    // price: 26 × 10.5 = 273 for pool 1 in the example above.
                    monto1 += canti1 * double.Parse(preciounitariob);
                    monto2 += canti2 * double.Parse(preciounitariob);

                    double desc = producto.descuento;
                    int can = producto.cantidad;
                    // Line discount is per-unit discount times units: 0.5 × 3 = 1.5.
                    desc *= can;

                    string descuentob = desc.ToString() ?? "";
                    // sinstockb stays "1" when the base units exceed producto.stock and becomes
                    // "0" when they fit.
                    if (cantotal <= stock)
                    {
                        sinstockb = "0";
                    }
                    string idinventariob = producto.idinventario.ToString() ?? "";
                    // Prices are treated as including 12% tax: net is subtotal / 1.12 and tax is
                    // 12% of the unrounded net, both then rounded to two places. Subtotal 30 gives
                    // net 26.7857 → 26.79 and tax 3.2143 → 3.21, which add back to 30.00.
                    double subtotal = subp - desc;
                    double pcon = subtotal / 1.12;
                    double psin = pcon * 0.12;
                    pcon = Math.Round(pcon, 2);
                    psin = Math.Round(psin, 2);
                    string preciosinivab = pcon.ToString() ?? "";
                    string ivab = psin.ToString() ?? "";
                    // Member names become the JSON keys of each matrix element, so renaming a
                    // local changes what the server receives.
                    elementos.Add(new { tipob, cantidaditems, productob, preciounitariob, sub, preciosinivab, ivab, descuentob, idproductob, preciocomprab, idpresentacionb, canti1, sinstockb, stock1, idinventariob, canti2, stock2, omitir });
                }

                string cadelementos = JsonConvert.SerializeObject(elementos, Newtonsoft.Json.Formatting.Indented);
                if (!cadelementos.Contains("["))
                {
                    cadelementos = "[" + cadelementos + "]";
                }

                List<string> matriz = new List<string>() { "matriz", cadelementos };
                // FPEQ by default; FACT when the store's afiliacion is GEN.
                string valortipodoc = "FPEQ";
                if (Var.afiliacion.Equals("GEN"))
                {
                    valortipodoc = "FACT";
                }
                // chtodo forces a document (tipo 1), chnada forces none (tipo 2), otherwise an
                // empty NIT or "CF" gives 2 and any other NIT gives 1. When tipo is 2, tipodoc
                // keeps whatever value it already held.
                if (chtodo.IsChecked == true)
                {
                    tipo = 1;
                    tipodoc = valortipodoc;
                }
                else
                {                
                    
                    if (chnada.IsChecked == true)
                    {
                        tipo = 2;
                    }
                    else
                    {
                        if (ped.nit.Equals("") || ped.nit.Equals("CF"))
                        {
                            tipo = 2;
                        }
                        else
                        {
                            tipo = 1;
                            tipodoc = valortipodoc;
                        }
                    }
                }

                // For this fixed issuer value every order gets tipo 1 with a document type,
                // whatever the checkboxes say.
                if (Var.nitemisor.Equals("12345678"))
                {
                    tipo = 1;
                    tipodoc = valortipodoc;
                }

                // The sale header sends idcliente 0, while the real client id travels in the
                // cliente pair; fecha carries the picker date with the current time.
                var datosfactura = new { Var.idtienda, idcliente = 0, ped.idusuario, observacion = "", total, descuento = 0, tipo, ped.metodo, fecha = obtener_fecha(), monto1, monto2, tipodoc, ped.fechaabono, ped.abono };
                List<string> datos = new List<string>() { "datos", JsonConvert.SerializeObject(datosfactura, Newtonsoft.Json.Formatting.Indented) };
                parametrosventa.Add(datos);
                parametrosventa.Add(cliente);
                parametrosventa.Add(matriz);
                parametrosventa.Add(new List<string>() { "corpo", Var.corpo.ToString() });
                parametrosventa.Add(new List<string>() { "idcotizacion", "0" });
                parametrosventa.Add(new List<string>() { "idpedido", ped.idpedido.ToString() ?? "" });
                parametrosventa.Add(new List<string>() { "iddes", Var.idusuario.ToString() ?? "" });
                int en = 0;
                int eve = 0;

                // The envionulo pair is always sent as "0".
                parametrosventa.Add(new List<string>() { "envionulo", en.ToString() });

                // Awaited so orders are sold one after another, each using parametrosventa as it
                // stands at that point.
                await CargarPagoProcesoAsync(ped);
            }
            // Printed once after the loop, so pesototal holds the weight of every order in the
            // run.
            await Imprimirdatos();
            cargalista.Visibility = Visibility.Collapsed;
            limpiar();
            bases.mensaje(1, "Venta Existosa");
        }
        /// <summary>
        /// Builds a four-column table from the grid rows, numbered from 1, with the sum of both
        /// sub-quantities per row, adds heading lines with total weight and the dispatching user,
        /// and hands it to Reportes to generate.
        /// </summary>
        private async Task Imprimirdatos()
        {
            List<Columna> columnassel = new List<Columna>();
            columnassel.Add(new Columna { Nombre = "Numero", Ancho = 40 });
            columnassel.Add(new Columna { Nombre = "Codigo", Ancho = 90 });
            columnassel.Add(new Columna { Nombre = "Producto", Ancho = 150 });
            columnassel.Add(new Columna { Nombre = "Cantidad", Ancho = 50 });

            List<string> extras = new List<string>();
            extras.Add("Salida de Productos");
            // F2 prints two decimals: 12.5 becomes "12.50".
            extras.Add("Peso Total: " + pesototal.ToString("F2"));
            extras.Add("Despachado por:" + Var.nombreusuario);
            DataTable dt = new DataTable();
            dt.Columns.Add("Numero");
            dt.Columns.Add("Codigo");
            dt.Columns.Add("Producto");
            dt.Columns.Add("Cantidad");
            int ind = 1;
            foreach (ProductoEnvio envio in productos)
            {
                dt.Rows.Add(ind, envio.Codigo, envio.Detalle + " " + envio.presentacion, envio.SubCantidad1 + envio.SubCantidad2);
                ind++;
            }
            Reportes reportes = new Reportes();
            reportes.columnas = columnassel;
            reportes.detalles = extras;
            reportes.elementos = dt;
            // An empty name leaves the report's own printer setting untouched.
            if (!impresora.Equals(""))
            {
                reportes.impresora = impresora;
            }
            reportes.Generar(false);
        }

        /// <summary>
        /// Resets weight, labels, request pairs, both lists and idpedido, then refreshes so the
        /// grid is empty and the total reads zero. The selected user, date and printer are kept.
        /// </summary>
        private void limpiar()
        {
            pesototal = 0;
            lbpedidoscargados.Content = "Pedidos Cargados: 0";
            itemscarrito.Content = "0";
            lbtotal.Content = bases.dinero(0);
            parametrosventa.Clear();
            productos.Clear();
            pedidos.Clear();
            idpedido = 0;

            refrescar();
        }

        /// <summary>
        /// Posts the accumulated pairs to the sale endpoint and, when the server reports success,
        /// builds a printable document for the order, with a QR image when it is certified. The
        /// method contains no await, so it runs to completion on the calling thread before its task
        /// returns.
        /// </summary>
        private async Task CargarPagoProcesoAsync(Entidades.Clases.Pedido ped)
        {
            string add = "";
            // The fixed issuer value selects a different endpoint by adding a suffix to the script
            // name.
            if (Var.nitemisor.Equals("12345678"))
            {
                add = "_sisi";
            }
            Lectura venta = bases.write("vender/generarventa"+add+".php", parametrosventa);
            List<List<string>> datosproductos = new List<List<string>>();
            Documento formatoc = new Documento();
            List<DetalleFactura> detalles = new List<DetalleFactura>();
            // Nothing is printed when the server returns no data.
            if (venta.Datos != null)
            {
                Console.WriteLine("entro al task");
                List<string> datosimpresion = new List<string>();
                // The first returned item is parsed as a JSON object; every key read below must be
                // present, since ToString on a missing key fails.
                dynamic datos = JsonConvert.DeserializeObject(venta.Datos[0].ToString());
                string resultado = datos["resultado"].ToString();
                string certificacion = datos["certificacion"].ToString();
                string serie = datos["serie"].ToString();
                string numero = datos["numero"].ToString();
                string linkf = datos["link"].ToString();
                string mensaje = datos["mensaje"].ToString();
                string idabono = datos["idabono"].ToString();
                string idcredito = datos["idcredito"].ToString();
                tipodoc = datos["tipodoc"].ToString();
                Console.WriteLine("factura XD");
                // Compared as text, so only the exact string "true" counts as success.
                if (resultado == "true")
                {
                    // Minute, second and millisecond joined without padding name the QR file:
                    // minute 5, second 7 and millisecond 30 give "5730".
                    string vv = DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString();
                    // A non-empty certification means a certified document: a verification link is
                    // built from the certification number, issuer NIT, client NIT and the order
                    // total, encoded as a QR at error level L with 20 pixels per module, and saved
                    // as a PNG in the base directory.
                    if (!certificacion.Equals(""))
                    {
                        string link = "https://felpub.c.sat.gob.gt/verificador-web/publico/vistas/verificacionDte.jsf?tipo=autorizacion&numero=" + certificacion + "&emisor=" + Var.nitemisor + "&receptor=" + ped.nit + "&monto=" + total;
                        QRCodeGenerator qrGenerator = new QRCodeGenerator();
                        QRCodeData qrCodeData = qrGenerator.CreateQrCode(link, QRCodeGenerator.ECCLevel.L);
                        QRCode qrCode = new QRCode(qrCodeData);
                        Bitmap qrCodeImage = qrCode.GetGraphic(20);
                        qrCodeImage.Save(AppDomain.CurrentDomain.BaseDirectory + "\\qr" + vv + ".png", ImageFormat.Png);
                        Cliente cliente = new Cliente();
                        cliente.cliente = ped.cliente;
                        cliente.direccion = ped.direccion;
                        cliente.nit = ped.nit;
                        cliente.telefono = ped.telefono;
                        cliente.referencia = ped.referencia;
                        cliente.tienda = ped.tienda;
                        formatoc.cliente = cliente;
                        Certificacion certi = new Certificacion();
                        certi.guid = certificacion;
                        certi.serie = serie;
                        certi.numero = numero;
                        // Both certification and emission dates come from bases.fecha(true), not
                        // from the server.
                        certi.certificacion = bases.fecha(true);
                        certi.emision = bases.fecha(true);
                        // Type 1 marks a certified document; the uncertified branch below uses 3.
                        formatoc.tipo = 1;
                        formatoc.certificacion = certi;
                        datosimpresion.Add(ped.cliente);
                        datosimpresion.Add(ped.direccion);
                        datosimpresion.Add(ped.nit);
                        datosimpresion.Add(certificacion);
                        datosimpresion.Add(serie);
                        datosimpresion.Add(numero);
                        datosimpresion.Add(bases.FechaConvert2(true, dpfecha.SelectedDate.Value));
                        datosimpresion.Add(DateTime.Now.Day.ToString());
                        datosimpresion.Add(DateTime.Now.Month.ToString());
                        datosimpresion.Add(DateTime.Now.Year.ToString());
                        double totalfinal = 0;
                        List<Item> items = new List<Item>();

                        // Each item total repeats pagara's rule, quantity × (price − per-unit
                        // discount), so totalfinal matches that order's total when its lines are
                        // unchanged.
                        foreach (Producto producto in ped.Productos)
                        {
                            double subto = producto.cantidad * (producto.PredePedido.precio - producto.descuento);
                            totalfinal += subto;
                            Item item = new Item();
                            item.tipo = "B";
                            item.cantidad = producto.cantidad;
                            if (producto.bonificacion > 0)
                            {
                                item.descripcion = producto.Impresion + " " + producto.PredePedido.presentacion + " (Boni)+ " + producto.bonificacion;
                            }
                            else
                            {
                                item.descripcion = producto.Impresion + " " + producto.PredePedido.presentacion;
                            }
                            item.unitario = double.Parse(producto.PredePedido.precio.ToString());
                            item.descuento = producto.descuento;
                            item.peso = producto.PesoTotal;
                            // Weight is added in both branches, so pesototal covers certified and
                            // uncertified orders alike.
                            pesototal += item.peso;
                            item.total = subto;
                            // Tax on each item is derived from its tax-inclusive total by
                            // bases.ObtenerIvaIncluidoSeguro.
                            item.impuesto = bases.ObtenerIvaIncluidoSeguro(item.total);
                            items.Add(item);
                        }
                        formatoc.items = items;
                        datosimpresion.Add(totalfinal.ToString() ?? "");
                    }
                    else
                    {
                        Cliente cliente = new Cliente();
                        cliente.cliente = ped.cliente;
                        cliente.direccion = ped.direccion;
                        cliente.nit = ped.nit;
                        cliente.telefono = ped.telefono;
                        cliente.referencia = ped.referencia;
                        cliente.tienda = ped.tienda;
                        formatoc.cliente = cliente;
                        datosimpresion.Add(ped.cliente);
                        datosimpresion.Add(ped.direccion);
                        datosimpresion.Add(ped.nit);
                        datosimpresion.Add(DateTime.Now.Day.ToString());
                        datosimpresion.Add(DateTime.Now.Month.ToString());
                        datosimpresion.Add(DateTime.Now.Year.ToString());
                        Certificacion certi = new Certificacion();
                        certi.guid = "";
                        certi.serie = "";
                        certi.numero = "";
                        certi.certificacion = bases.fecha(true);
                        certi.emision = bases.fecha(true);
                        formatoc.tipo = 3;
                        formatoc.certificacion = certi;
                        double totalfinal = 0;
                        List<Item> items = new List<Item>();

                        foreach (Producto producto in ped.Productos)
                        {
                            double subto = producto.cantidad * (producto.PredePedido.precio - producto.descuento);
                            totalfinal += subto;
                            Item item = new Item();
                            item.tipo = "B";
                            item.cantidad = producto.cantidad;
                            if (producto.bonificacion > 0)
                            {
                                item.descripcion = producto.Impresion + " " + producto.PredePedido.presentacion + " (Boni)+ " + producto.bonificacion;
                            }
                            else
                            {
                                item.descripcion = producto.Impresion + " " + producto.PredePedido.presentacion;
                            }
                            item.unitario = double.Parse(producto.PredePedido.precio.ToString());
                            item.descuento = producto.descuento;
                            item.total = double.Parse(subto.ToString());
                            item.impuesto = bases.ObtenerIvaIncluidoSeguro(item.total);
                            item.peso = producto.PesoTotal;
                            pesototal += item.peso;
                            items.Add(item);
                        }
                        formatoc.items = items;
                        datosimpresion.Add(totalfinal.ToString() ?? "");
                    }
                    Console.WriteLine("comenzara la impresion");
                    // The document number is always sent as "0".
                    formatoc.numero = "0";
                    Max max = new Max();
                    // The image path is relative with a leading backslash, matching where the QR
                    // was saved under the base directory.
                    max.generar(impresora, formatoc, "\\qr"+vv+".png");                 
                }
            }
        }
        
        /// <summary>
        /// Produces yyyy-MM-ddTHH:mm:ss-06:00 with the date from the picker and the time from the
        /// clock: 9:05:03 ends in "T09:05:03-06:00". The picker must hold a date.
        /// </summary>
        private string obtener_fecha()
        {
            DateTime seleccion = dpfecha.SelectedDate.Value;
            string v = ""+ seleccion.Year.ToString() + "-" + cero(seleccion.Month) + "-" + cero(seleccion.Day) + "T" + cero(DateTime.Now.Hour) + ":" + cero(DateTime.Now.Minute) + ":" + cero(DateTime.Now.Second) +"-06:00";
            return v;

        }

        /// <summary>
        /// Pads to two digits: 7 becomes "07", 12 stays "12".
        /// </summary>
        private string cero(int v)
        {
            string cad = "";
            if (v < 10)
            {
                cad = "0" + v.ToString();
            }
            else
            {
                cad = v.ToString() ?? "";
            }
            return cad;
        }
        /// <summary>
        /// Linear scan of the grid rows for the inventory and presentation pair; any exception
        /// makes it report false.
        /// </summary>
        private bool localizar(int idinven, int idpresentacion)
        {
            bool encontrado = false;
            try
            {
                foreach (ProductoEnvio p in productos)
                {
                    if (p.Idinventario == idinven && p.idpresentacion == idpresentacion)
                    {
                        encontrado = true;
                    }
                }
            }
            catch (Exception)
            { }

            return encontrado;
        }

        /// <summary>
        /// On Enter with non-empty text and one order loaded, shows the search indicator and starts
        /// the code lookup. If that worker is still busy, RunWorkerAsync throws, the empty catch
        /// absorbs it and the key press does nothing.
        /// </summary>
        private void txtcodigo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    if (!txtcodigo.Text.Trim().Equals(""))
                    {
                        if (idpedido != 0)
                        {
                            cargabusqueda.Visibility = Visibility.Visible;
                            // Var.code is appended right after the category value, with no key
                            // name of its own.
                            CargarCodigo.RunWorkerAsync("pedidos/codigo.php?codigo=" + txtcodigo.Text + "&idtienda=" + Var.idtienda + "&marca=" + Var.marca + "&categoria=" + Var.categoria + "" + Var.code);
                        }
                        else
                        {
                            bases.mensaje(2, "Solo se puede agregar un producto, al seleccionar un solo pedido");
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Opens the product search only when a single order is loaded.
        /// </summary>
        private void btbuscar_Click(object sender, RoutedEventArgs e)
        {
            if (idpedido != 0)
            {
                buscar();
            }
            else
            {
                bases.mensaje(2, "Solo se puede agregar un producto, al seleccionar un solo pedido");
            }
        }
        /// <summary>
        /// Lets the operator pick a product, sets quantity 1 and the default presentation, posts
        /// the item to the server order and adds it to both pedidos[0] and the grid. No duplicate
        /// check is made against the order's lines; agregar_producto merges only the grid row.
        /// </summary>
        private async void buscar()
        {
            Buscador buscador = new Buscador(1);
            await DialogHost.Show(buscador, "RootDialog");

            if (buscador.res != null)
            {
                buscador.res.SubCantidad1 = 1;
                // When several presentations are flagged as default, the last one wins.
                foreach (Presentacion pr in buscador.res.Presentaciones)
                {
                    if (pr.prede==1)
                    {
                        buscador.res.idpresentacion = pr.idpresentacion;
                    }
                }
                CargarInsertar.RunWorkerAsync("pedidos/additem.php?idinventario=" + buscador.res.Idinventario + "&cantidad=" + buscador.res.SubCantidad1 + "&idpresentacion=" + buscador.res.idpresentacion + "&idpedido=" + idpedido);
                // The order's own line list is what gets billed and printed.
                Producto nuevo = new Producto();
                nuevo.codigo = buscador.res.Codigo;
                nuevo.categoria = buscador.res.Categoria;
                nuevo.producto = buscador.res.Producto;
                nuevo.marca = buscador.res.Marca;
                nuevo.cantidad1 = buscador.res.Cantidad1;
                nuevo.cantidad2 = buscador.res.Cantidad2;
                // Stock is the sum of both pools.
                nuevo.stock = buscador.res.Cantidad1 + buscador.res.Cantidad2;
                nuevo.compra = buscador.res.Compra;
                nuevo.idinventario = buscador.res.Idinventario;
                nuevo.idproducto = buscador.res.Idproducto;
                nuevo.idpresentacion = buscador.res.idpresentacion;
                nuevo.Presentaciones = buscador.res.Presentaciones;
                nuevo.cantidad = buscador.res.SubCantidad1;
                pedidos[0].Productos.Add(nuevo);
                agregar_producto(buscador.res);
            }
        }
        /// <summary>
        /// Edits a grid row through a dialog that also receives the order id; a returned quantity
        /// above zero means the edit was accepted. The row gets the new quantity, presentation and
        /// discount, and the first line in each order with the row's previous presentation id gets
        /// the same values.
        /// </summary>
        private async void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (idpedido != 0)
            {
                var persona = (sender as Button)?.Tag as ProductoEnvio;
                if (persona != null)
                {
                    Editar_Canti_P mens = new Editar_Canti_P(persona, idpedido);
                    await DialogHost.Show(mens, "RootDialog");

                    if (mens.cantidad > 0)
                    {
                        // Kept before the row changes, because the order lines are still matched
                        // by their old presentation id.
                        int idPresentacionOriginal = persona.idpresentacion;
                        persona.SubCantidad1 = mens.cantidad;
                        persona.idpresentacion = mens.idprese;
                        persona.descuento = mens.descuento;
                        foreach (Entidades.Clases.Pedido ped in pedidos)
                        {
                            // Matches on presentation id alone, so when two lines share that id
                            // only the first is updated.
                            Producto prodEncontrado = ped.Productos.FirstOrDefault(p => p.idpresentacion == idPresentacionOriginal);
                            if (prodEncontrado != null)
                            {
                                prodEncontrado.cantidad = mens.cantidad;
                                prodEncontrado.descuento = mens.descuento;
                                prodEncontrado.idpresentacion = mens.idprese;
                            }
                        }
                        refrescar();
                    }

                    // Marked handled on a preview event so the press goes no further to the button
                    // or the grid row.
                    e.Handled = true;
                }
            }
            else
            {
                bases.mensaje(2, "Solo se puede editar la cantidad, al seleccionar un solo pedido");
            }
        }

        /// <summary>
        /// Removes a grid row after confirmation in the Eliminar dialog; works whether one order or
        /// a user's full set is loaded.
        /// </summary>
        private async void Button_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            var persona = (sender as Button)?.Tag as ProductoEnvio;
            if (persona != null)
            {
                Eliminar eliminar = new Eliminar(persona);
                await DialogHost.Show(eliminar, "RootDialog");

                if (eliminar.si == true)
                {
                    // The line also leaves the orders' own lists, which the sale is built from, matched as the
                    // edit matches; the server-side order is left as it was.
                    productos.Remove(persona);
                    foreach (Entidades.Clases.Pedido ped in pedidos)
                    {
                        Producto prodEncontrado = ped.Productos.FirstOrDefault(p => p.idpresentacion == persona.idpresentacion);
                        if (prodEncontrado != null)
                        {
                            ped.Productos.Remove(prodEncontrado);
                        }
                    }
                    refrescar();
                }

                // Stops the press from also selecting or activating the row underneath.
                e.Handled = true;
            }
           
        }

        /// <summary>
        /// Recomputes total as the sum of each row's Sub, updates the amount and line-count labels
        /// and rebinds the grid. Clearing ItemsSource first makes the grid rebuild, since the same
        /// list instance is reassigned and a List raises no change notifications.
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
            { }
        }

        /// <summary>
        /// Clears everything, then lets the operator pick one order; on acceptance it becomes the
        /// only order, idpedido enables single-line editing and its lines are added to the grid.
        /// </summary>
        private async void btcargar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            limpiar();
            Cargar_Pedido cargar = new Cargar_Pedido();
            await DialogHost.Show(cargar, "RootDialog");
            if (cargar.aceptar == true)
            {
                if (cargar.pedidosel != null)
                {
                    pedidos.Add(cargar.pedidosel);
                    idpedido = cargar.pedidosel.idpedido;
                }
                
                foreach (Producto p in cargar.pedidosel.Productos)
                {
                    ProductoEnvio p2 = new ProductoEnvio();
                    p2.Codigo = p.codigo;
                    p2.Categoria = p.categoria;
                    p2.Producto = p.producto;
                    p2.Marca = p.marca;
                    p2.Cantidad1 = p.stock+p.bonificacion;
                    p2.Cantidad2 = 0;
                    p2.Compra = p.compra;
                    p2.Idinventario = p.idinventario;
                    p2.Idproducto = p.idproducto;
                    p2.idpresentacion = p.idpresentacion;
                    p2.descuento = p.descuento;
                    p2.presentaciones = p.Presentaciones;
                    Console.WriteLine(p.presentaciones);
                    double preciopedido = p2.PredePedido.precio;
                    // Ordered plus bonus units, as in Cargar_PFin, so both loading paths show the
                    // same quantities.
                    p2.SubCantidad1 = p.cantidad+p.bonificacion;
                    agregar_producto(p2);
                }

            }
        }

        /// <summary>
        /// pagara re-reads the combo text before selling, so the printer used comes from there.
        /// </summary>
        private void cmbimpresoraventas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            impresora = cmbimpresoraventas.Text.ToString();
        }

        /// <summary>
        /// Any user change drops single-order mode; after loading has finished it also clears
        /// everything and requests all orders of that user through CargarP.
        /// </summary>
        private void cmbusuario_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            idpedido = 0;
            ComboBoxItem r = cmbusuario.SelectedItem as ComboBoxItem;
            if (r!=null && cargado==true)
            {
                limpiar();
                idusuario = int.Parse(r.Tag.ToString());
                CargarP.RunWorkerAsync("pedidos/cargar_todos.php?code=" + Var.code + "&idtienda=" + Var.idtienda + "&idusuario=" + idusuario+"&marca="+Var.marca+"&categoria="+Var.categoria);
            }
        }

        /// <summary>
        /// Mirrors the checkbox; pagara also reads the checkbox directly.
        /// </summary>
        private void chtermica_Checked(object sender, RoutedEventArgs e)
        {
            termica = 1;
        }

        private void chtermica_Unchecked(object sender, RoutedEventArgs e)
        {
            termica = 0;
        }

        /// <summary>
        /// Keeps the date string in step; obtener_fecha reads the picker itself and needs a
        /// selected date.
        /// </summary>
        private void dpfecha_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dpfecha.SelectedDate.HasValue)
            {
                fecha = dpfecha.SelectedDate.Value.ToString("yyyy-MM-dd");
            }
        }
    }
}
