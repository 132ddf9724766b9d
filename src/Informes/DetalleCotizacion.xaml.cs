/*
 * Loads and shows the lines of one quotation, then reprints it on the printer the user picks. On
 * load, one background worker fetches the rows from the "detallecotizacion.php" report endpoint
 * through Conexion.read. When it completes, each JSON row becomes an ElementoFactura in the lista
 * panel, and the sale and cost totals grow with it. The reprint button copies header labels,
 * today's date, totals and row values into shared lists. A second worker then passes those lists
 * to either the thermal ESC/POS generator or the letter-size generator, and a message reports the
 * outcome on the UI thread.
 */
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Interaction logic for DetalleCotizacion.xaml
    /// </summary>
    public partial class DetalleCotizacion
    {
        /// <summary>
        /// Runs the read off the UI thread: its argument is the relative URL and its result is the
        /// Lectura handed to llenarbusqueda.
        /// </summary>
        private BackgroundWorker Cargar = new BackgroundWorker();
        /// <summary>
        /// Runs printing from the shared fields that btreimprimir_Click fills before starting it.
        /// </summary>
        private BackgroundWorker CargarPDF = new BackgroundWorker();
        private DateTime fechafactura;
        /// <summary>
        /// Header values consumed by position, so the order in which btreimprimir_Click adds them
        /// is part of the print format.
        /// </summary>
        List<string> datosimpresion = new List<string>();
        List<string> predeprinter = new List<string>();
        Conexion bases = new Conexion();
        /// <summary>
        /// One inner list per row for letter printing: quantity, product text, price, subtotal,
        /// formatted discount.
        /// </summary>
        List<List<string>> datosproductos = new List<List<string>>();
        double totaldescuento = 0;
        /// <summary>
        /// idfactura is sent as idcotizacion and fecha is parsed on load, so both must be set
        /// before the control's Loaded event fires.
        /// </summary>
        public string idfactura = "0", fecha = "";
        public string fechacertificacion = "";
        string prefijo = "informes/";
        string impresora = "";
        /// <summary>
        /// estado is copied into every row's lbestado; termica equal to 1 selects the thermal path.
        /// </summary>
        int estado = 0, termica = 0;
        /// <summary>
        /// totalv sums cantidad × precio and totalg sums cantidad × compra over every row loaded.
        /// </summary>
        double totalg = 0, totalv = 0;
        /// <summary>
        /// Only the header labels are filled here; the rows arrive later, after Loaded starts the
        /// Cargar worker.
        /// </summary>
        public DetalleCotizacion(string nit, string cliente, string direccion)
        {
            InitializeComponent();
            Cargar.DoWork += Cargar_CargarProceso;
            Cargar.RunWorkerCompleted += Cargar_CargarFin;
            CargarPDF.DoWork += Cargar_PDFProceso;
            CargarPDF.RunWorkerCompleted += Cargar_PDFFin;
            lbcliente.Content = cliente;
            lbnit.Content = nit;
            lbdireccion.Content = direccion;
        }
        public bool cambios = false;
        /// <summary>
        /// Row objects for the thermal generator, rebuilt on every reprint.
        /// </summary>
        List<SYNORIO.Entidades.DetalleFactura> detalles = new List<SYNORIO.Entidades.DetalleFactura>();
        bool cer = false;
        #region DATOS

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Entry 0 of the default printer settings holds the printer name at index 0 and a
            // thermal flag ("1" means thermal) at index 1.
            predeprinter = Var.impresorasprede[0];
            // With categoria 1, idfactura "15" and marca 0 the argument is
            // "informes/detallecotizacion.php?categoria=1&idcotizacion=15&marca=0".
            Cargar.RunWorkerAsync(prefijo + "detallecotizacion.php?categoria=" + Var.categoria + "&idcotizacion=" + idfactura + "&marca=" + Var.marca);
            try
            {
                // If fecha is not a valid date, fechafactura keeps its default DateTime.MinValue.
                fechafactura = DateTime.Parse(fecha);
            }
            catch (Exception)
            {

            }
            
            // The combo box is filled with the installed printer names before the default name is
            // written into its text.
            foreach (string impresora in PrinterSettings.InstalledPrinters)
            {
                cmbimpresoraventas.Items.Add(impresora);
            }
            List<string> x = Var.impresorasprede[0];
            cmbimpresoraventas.Text = x[0];
            // This only pre-checks the box; termica is read from the checkbox again at print time.
            if (x[1].Equals("1"))
            {
                chtermica.IsChecked = true;
                termica = 1;
            }


        }


        private void Cargar_CargarProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so it touches no controls; the Lectura goes back through
            // e.Result to the completion handler on the UI thread.
            Lectura datos = bases.read(e.Argument.ToString());
            e.Result = datos;
        }
        private void Cargar_CargarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            llenarbusqueda((Lectura)e.Result);
        }


        void llenarbusqueda(Lectura busqueda)
        {
            // With null Datos no rows are added, but the loading indicator is still hidden below.
            if (busqueda.Datos != null)
                for (int i = 0; i < busqueda.Datos.Count; i++)
                {
                    // Each entry is turned back into text and parsed as JSON; if any key read
                    // below is missing, its ToString call fails and the remaining rows are not
                    // added.
                    dynamic x = Newtonsoft.Json.JsonConvert.DeserializeObject(busqueda.Datos[i].ToString());
                    string id = x["idproducto"].ToString();
                    string cantidad = x["cantidad"].ToString();
                    string precio = x["precio"].ToString();
                    string presentacion = x["presentacion"].ToString();
                    string categoria = x["categoria"].ToString();
                    string producto = x["producto"].ToString();
                    string marca = x["marca"].ToString();
                    string compra = x["compra"].ToString();
                    string idpresentacion = x["idpresentacion"].ToString();
                    string cantidadunidad = x["cantidadunidad"].ToString();
                    string stock = x["stock"].ToString();
                    string idinventario = x["idinventario"].ToString();

                    ElementoFactura g = new ElementoFactura();
                    g.compra = compra;
                    g.idpresentacion = idpresentacion;
                    g.cantidadunidad = cantidadunidad;
                    g.stock = stock;
                    g.idinventario = idinventario;
                    g.id = id;

                    g.lbcantidad.Content = cantidad;
                    // double.Parse uses the current culture, so the decimal separator in the
                    // server's text must match it.
                    g.precio = double.Parse(precio);
                    g.lbprecio.Content = bases.dinero(g.precio);
                    g.lbestado.Content = estado;

                    // For cantidad "3", precio "12.50" and compra "9", sub is 37.5 and subg is 27,
                    // adding 37.5 to totalv and 27 to totalg.
                    double sub = double.Parse(cantidad) * double.Parse(precio);
                    double subg = double.Parse(cantidad) * double.Parse(compra);
                    g.sub = sub;

                    Console.WriteLine("cantidad: " + cantidad);
                    Console.WriteLine("precio: " + precio);
                    Console.WriteLine("sub: " + sub);
                    totalv += sub;
                    totalg += subg;

                    g.lbsub.Content = bases.dinero(sub);
                    // No discount is assigned here, so the label shows whatever descuento the new
                    // row element already holds.
                    g.lbdescuento.Content = bases.dinero(g.descuento);
                    g.lbpresentacion.Content = presentacion;

                    // With both flags set, "Bebidas", "Agua" and "Marca X" display as "Bebidas
                    // Agua Marca X"; with neither, only "Agua".
                    if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                    {
                        g.lbproducto.Content = categoria + " " + producto + " " + marca;
                    }
                    else
                    {
                        if (Var.mostrarcategoria == 1)
                        {
                            g.lbproducto.Content = categoria + " " + producto;
                        }
                        else if (Var.mostrarmarca == 1)
                        {
                            g.lbproducto.Content = producto + " " + marca;
                        }
                        else
                        {
                            g.lbproducto.Content = producto;
                        }
                    }

                    // Rows keep the server's order, and both print paths walk lista in this same
                    // order.
                    lista.Children.Add(g);
                }

            cargalista.Visibility = Visibility.Collapsed;
        }

        #endregion

        private void btreimprimir_Click(object sender, RoutedEventArgs e)
        {
            // A print already running makes this click do nothing instead of refilling lists the
            // worker is still reading.
            if (CargarPDF.IsBusy)
            {
                return;
            }
            // The lists are cleared so a second reprint does not append to the first one's data.
            detalles.Clear();
            datosimpresion.Clear();
            datosproductos.Clear();

            if (chtermica.IsChecked.GetValueOrDefault())
            {
                termica = 1;
            }
            else
            {
                termica = 0;
            }

            if (termica == 1)
            {
                // Thermal header order: client, address, NIT, day, month, year, totalv, user name,
                // totaldescuento, totalv again.
                datosimpresion.Add(lbcliente.Content.ToString());
                datosimpresion.Add(lbdireccion.Content.ToString());
                datosimpresion.Add(lbnit.Content.ToString());
                // The printed date is today's date, not the quotation's.
                datosimpresion.Add(DateTime.Now.Day+"");
                datosimpresion.Add(DateTime.Now.Month + "");
                datosimpresion.Add(DateTime.Now.Year + "");
                datosimpresion.Add(totalv+"");
                datosimpresion.Add(Var.nombreusuario);
                datosimpresion.Add(totaldescuento+"");
                datosimpresion.Add(totalv + "");

                Console.WriteLine("cantiades" + lista.Children.Count);
                for (int i = 0; i < lista.Children.Count; i++)
                {
                    // The cast assumes every child of lista is an ElementoFactura, which
                    // llenarbusqueda ensures.
                    ElementoFactura fac = (ElementoFactura)lista.Children[i];
                    SYNORIO.Entidades.DetalleFactura factura = new SYNORIO.Entidades.DetalleFactura();
                    factura.Producto = fac.lbproducto.Content.ToString();
                    // Quantity is parsed back from the label text that llenarbusqueda stored.
                    factura.cantidad = double.Parse(fac.lbcantidad.Content.ToString());
                    factura.descuento = fac.descuento;
                    factura.precio = fac.precio;
                    factura.subtotal = fac.sub;
                    detalles.Add(factura);
                    Console.WriteLine("se agrego un item" + fac.lbproducto.Content.ToString());
                }
            }
            else
            {
                datosimpresion.Add(lbcliente.Content.ToString());
                datosimpresion.Add(lbdireccion.Content.ToString());
                datosimpresion.Add(lbnit.Content.ToString());
                datosimpresion.Add(DateTime.Now.Day + "");
                datosimpresion.Add(DateTime.Now.Month + "");
                datosimpresion.Add(DateTime.Now.Year + "");

                for (int i = 0; i < lista.Children.Count; i++)
                {

                    ElementoFactura fac = (ElementoFactura)lista.Children[i];
                    List<string> datos = new List<string>();

                    datos.Add(fac.lbcantidad.Content.ToString());
                    datos.Add(fac.lbproducto.Content.ToString());
                    // Price and subtotal are written as plain numbers, while the discount in the
                    // next item is money-formatted.
                    datos.Add(fac.precio + "");
                    datos.Add(fac.sub + "");
                    datos.Add(bases.dinero(fac.descuento));

                    datosproductos.Add(datos);
                }
                // For letter printing the total follows the six header values, at index 6.
                datosimpresion.Add(totalv + "");
            }

            Console.WriteLine("antes de imprimir");


            // The printer name is read here on the UI thread because the worker cannot access the
            // combo box.
            impresora = cmbimpresoraventas.Text;

            // The worker reads termica, datosimpresion, detalles, datosproductos and impresora on
            // another thread, so every one of them must be filled before this call. Clicking again
            // while a print is still running is ignored at the top of this handler.
            CargarPDF.RunWorkerAsync();
        }

        private void Cargar_PDFProceso(object sender, DoWorkEventArgs e)
        {
            Console.WriteLine("PDF");

            if (termica == 1)
            {
                Console.WriteLine("imrpimirea");

                PDF.GenerarTermica x = new PDF.GenerarTermica();
                x.datas = datosimpresion;
                x.impresora = impresora;
                x.tipodoc = "Cotizacion";
                Console.WriteLine("ctermica");
                Console.WriteLine("ctermica" + detalles.Count);
                for (int i = 0; i < detalles.Count; i++)
                {
                    Console.WriteLine("producto: " + detalles[i].Producto);
                }
                // Builds and sends the ESC/POS output from detalles, with the header values taken
                // from datas.
                x.generarESC_POS(detalles, false);
            }
            else
            {
                PDF.GenerarCarta x = new PDF.GenerarCarta();
                x.datas = datosimpresion;
                x.items = datosproductos;
                x.impresora = impresora;
                Console.WriteLine("cotizacion");
                // The letter generator gets the title "COTIZACION" with rows from items and header
                // values from datas.
                x.Generar("COTIZACION", false);
            }
            // RunWorkerAsync was called without an argument, so this sets the result to null.
            e.Result = e.Argument;
        }

        private void Cargar_PDFFin(object sender, RunWorkerCompletedEventArgs e)
        {

            cargalista.Visibility = Visibility.Collapsed;
            // cer is never set to true here, so the success message is shown unless printing
            // failed.
            if (e.Error != null)
            {
                // An exception thrown by either generator ends up in e.Error and its message is
                // shown to the user.
                bases.mensajelibre(2, e.Error.Message, "Deta");
            }
            else if (!cer)
            {
                Console.WriteLine("desppues");
                bases.mensajelibre(1, "Reimpresion Existosa", "Deta");
            }

        }
    }
}
