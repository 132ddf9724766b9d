/*
 * Shows one free-form invoice, identified by idfactura, and lets the user reprint it, certify it
 * electronically, cancel it, or resend it to a phone number. On load, CargarDetalle fetches the
 * header, fills the labels and estado, and then starts Cargar to fetch the line items;
 * llenarbusqueda adds those items to grd1, the table behind grid1. Every worker except CargarPDF
 * only calls bases.read or bases.write in DoWork, and its RunWorkerCompleted handler updates
 * controls back on the UI thread. Whether lbcerti holds a certification number decides the branch
 * everywhere: comprobante or factura printing, whether cancelling is local only or remote first,
 * and whether certifying is allowed. The public cambios flag is raised after a successful
 * certification or cancellation, so the host can tell that the invoice changed.
 */
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Formatos;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using MaterialDesignThemes.Wpf;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Lógica de interacción para DetalleFacturaLibre.xaml
    /// </summary>
    public partial class DetalleFacturaLibre : UserControl
    {
        /// <summary>
        /// Documento model filled for the Peldevo letter format. It is reused across reprints, and
        /// each reprint overwrites its fields.
        /// </summary>
        Documento formatoc = new Documento();
        /// <summary>
        /// Set by the host before the control loads. Every detail, item, certify and local-cancel
        /// request sends it as the invoice key.
        /// </summary>
        public string idfactura = "0";
        /// <summary>
        /// Set by the host. anularfe parses it with DateTime.Parse to build the emission timestamp
        /// for a remote cancellation. If it doesn't parse, that method's catch ends it before any
        /// request is sent.
        /// </summary>
        public string fecha = "";
        /// <summary>
        /// Loads the line items. It is started from Cargar_CargarDetalleFin once the header labels
        /// are set, not from the Loaded handler.
        /// </summary>
        BackgroundWorker Cargar = new BackgroundWorker();
        BackgroundWorker CargarPDF = new BackgroundWorker();
        BackgroundWorker AnularFel = new BackgroundWorker();
        BackgroundWorker AnularFactura = new BackgroundWorker();
        BackgroundWorker CargarDetalle = new BackgroundWorker();
        BackgroundWorker Reenviar = new BackgroundWorker();
        BackgroundWorker Certificar = new BackgroundWorker();

        /// <summary>
        /// Shared helper used for server reads and writes, user messages, date formatting and tax
        /// calculation.
        /// </summary>
        Conexion bases = new Conexion();
        /// <summary>
        /// Positional fields handed to the thermal and generic letter generators. The number and
        /// order of entries differ per branch in btreimprimir, and the list is cleared at the start
        /// of each reprint.
        /// </summary>
        List<string> datosimpresion = new List<string>();
        /// <summary>
        /// One string list per grid row for the generic letter generator, in the column order set
        /// in btreimprimir.
        /// </summary>
        List<List<string>> datosproductos = new List<List<String>>();
        /// <summary>
        /// montoto comes from the header's "monto" value. Every reprint branch computes the amount
        /// to pay as montoto minus totaldescuento.
        /// </summary>
        double montoto = 0,totaldescuento=0;
        /// <summary>
        /// Path prefix placed in front of every server script name this control calls.
        /// </summary>
        string prefijo = "informes/";
        /// <summary>
        /// Certification date string exactly as the server returns it. It is printed unchanged on
        /// certified letter documents and replaced after a successful certification.
        /// </summary>
        string fechacertificacion = "";
        /// <summary>
        /// tipoimpresion is 1 for a certified FACTURA and 2 for an uncertified COMPROBANTE. estado
        /// 0 blocks reprinting, certifying and cancelling, as the messages show. termica 1 selects
        /// the thermal generator.
        /// </summary>
        int tipoimpresion = 0,estado=0,termica=0,impdes=0;
        /// <summary>
        /// Read by the host; set to true after a certification or cancellation succeeds.
        /// </summary>
        public bool cambios = false;
        /// <summary>
        /// Backing table for grid1. Every cell is stored as a string, so reprinting parses the
        /// quantity, price, discount and subtotal back with int.Parse and double.Parse.
        /// </summary>
        DataTable grd1 = new DataTable();
        /// <summary>
        /// Typed line items for the thermal generator, rebuilt from grd1 on each thermal reprint.
        /// </summary>
        List<SYNORIO.Entidades.DetalleFactura> detalles=new List<SYNORIO.Entidades.DetalleFactura>();
        public DetalleFacturaLibre()
        {
            InitializeComponent();
            // Column order matters: btreimprimir reads the cells by ItemArray index, with 0 for
            // the description up to 4 for the subtotal.
            grd1.Columns.Add("Descripcion");
            grd1.Columns.Add("Cantidad");
            grd1.Columns.Add("Precio");
            grd1.Columns.Add("Descuento");
            grd1.Columns.Add("Subtotal");

            grid1.ItemsSource = grd1.DefaultView;

            // Each worker gets one DoWork handler and one completion handler. The completion
            // handlers run on the UI thread, which is why only they touch controls.
            Cargar.DoWork += Cargar_CargarProceso;
            Cargar.RunWorkerCompleted += Cargar_CargarFin;

            CargarDetalle.DoWork += Cargar_CargarDetalleProceso;
            CargarDetalle.RunWorkerCompleted += Cargar_CargarDetalleFin;

            CargarPDF.DoWork += Cargar_PDFProceso;
            CargarPDF.RunWorkerCompleted += Cargar_PDFFin;

            AnularFel.DoWork += Cargar_AnularProceso;
            AnularFel.RunWorkerCompleted += Cargar_AnularFin;

            AnularFactura.DoWork += Cargar_FacturaProceso;
            AnularFactura.RunWorkerCompleted += Cargar_FacturaFin;

            Reenviar.DoWork += ReenviarProceso;
            Reenviar.RunWorkerCompleted += ReenviarFin;

            Certificar.DoWork += Cargar_CertificarProceso;
            Certificar.RunWorkerCompleted += Cargar_CertificarFin;
        }

        private void ReenviarProceso(object sender, DoWorkEventArgs e)
        {
            // e.Argument is the relative script path with its query string, built in
            // btreienviar_Click.
            Entidades.Lectura read = bases.read(e.Argument.ToString());
            e.Result = read;
        }
        private void ReenviarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reports the document as sent only when the read finished with a true Estado.
            if (e.Error != null || e.Result == null || !((Entidades.Lectura)e.Result).Estado)
            {
                bases.error("Detalibre");
            }
            else
            {
                bases.mensajelibre(1, "Documento Enviado","Detalibre");
            }
            // The spinner is hidden whether the send succeeded or failed.
            cargalista.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sets up the date picker, starts the header load, and fills the printer list from the
        /// printers installed on this machine.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the es-GT culture so the picker shows dates in the local format; the picker
                // starts on today's date.
                System.Windows.Markup.XmlLanguage FormatoHora = XmlLanguage.GetLanguage("es-GT");
                dpfecha.Language = FormatoHora;
                dpfecha.SelectedDate = DateTime.Now;

                var datos = prefijo + "detallefacturalibre.php?idfactura=" + idfactura;
                // Only the header load starts here. The item load is chained from its completion
                // handler.
                CargarDetalle.RunWorkerAsync(datos);

                foreach (string nombre in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    cmbimpresoraventas.Items.Add(nombre);
                }
                // The first entry of Var.impresorasprede holds the default printer name at index 0
                // and a "1" at index 1 when that printer is thermal. If the list is empty,
                // indexing throws and the catch ends the method, so the thermal box and send panel
                // stay as they were.
                var val = Var.impresorasprede[0];
                cmbimpresoraventas.Text = val[0];
                if (val[1].Equals("1"))
                {
                    chtermica.IsChecked = true;
                }
                // Resending is offered only when Var.corpo is nonzero. Cargar_CargarDetalleFin
                // also hides this panel for uncertified invoices.
                if (Var.corpo == 0)
                {
                    grenviar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Copied from the combo box on the UI thread so that Cargar_PDFProceso, which runs on a
        /// worker thread, reads a plain string and never the control.
        /// </summary>
        string impresora = "";
        /// <summary>
        /// Asks the server to resend the certified document to a phone number. The number must be
        /// exactly 8 characters, and keystrokes are filtered by bases.bloqueoint. The query carries
        /// corpo, store id, phone, and the certification number from lbcerti as guid.
        /// </summary>
        private void btreienviar_Click(object sender, RoutedEventArgs e)
        {
            if (lbtelefono.Text.Length != 8)
            {
                bases.mensajelibre(2, "Ingresa un Telefono Valido","Detalibre");
                return;
            }
            cargalista.Visibility = Visibility.Visible;
            var datos = prefijo + "reenviar.php?corpo="+Var.corpo.ToString()+"&idtienda="+Var.idtienda+"&telefono="+lbtelefono.Text+"&guid="+lbcerti.Content.ToString();
            Reenviar.RunWorkerAsync(datos);

        }
        private void Cargar_CargarProceso(object sender, DoWorkEventArgs e)
        {
            Entidades.Lectura read = bases.read(e.Argument.ToString());
            e.Result = read;
        }
        private void Cargar_CargarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // The cast assumes DoWork set a Lectura. llenarbusqueda handles the case where its
            // Datos is null.
            Entidades.Lectura busqueda = (Entidades.Lectura)e.Result;
            llenarbusqueda(busqueda);
        }
        private void lbtelefono_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(lbtelefono.Text, e);
        }
        /// <summary>
        /// Adds one grid row per JSON object in busqueda.Datos, reading descripcion, cantidad,
        /// precio and descuento. A number that fails to parse stays 0, and a quantity with decimals
        /// fails int.Parse and counts as 0. The grid keeps the four original strings as received.
        /// Only the fifth column is computed.
        /// </summary>
        void llenarbusqueda(Entidades.Lectura busqueda)
        {
            try
            {
                if (busqueda.Datos != null)
                {
                    for (int i = 0; i < busqueda.Datos.Count; i++)
                    {
                        dynamic resul = JsonConvert.DeserializeObject(busqueda.Datos[i].ToString());
                        string producto = resul["descripcion"].ToString();
                        string cantidad = resul["cantidad"].ToString();
                        string precio = resul["precio"].ToString();
                        string descuento = resul["descuento"].ToString();
                        int can = 0;
                        double prec = 0, des = 0, sube = 0;
                        try
                        {
                            can= int.Parse(cantidad);
                        }catch(Exception ex)
                        {

                        }
                        try
                        {
                            prec = double.Parse(precio);
                        }catch(Exception ex)
                        {

                        }
                        try
                        {
                            des = double.Parse(descuento);
                        }catch(Exception ex)
                        {

                        }
                        // The discount applies per unit before multiplying. For example, precio
                        // 25.50, descuento 0.50 and cantidad 3 give (25.50 - 0.50) * 3 = 75.
                        sube = prec - des;
                        sube *= can;
                        grd1.Rows.Add(new object[] { producto, cantidad, precio, descuento, sube.ToString()});
                    }
                }
            }
            catch (Exception ex)
            {

            }
            // Runs after the catch too, so the spinner is hidden even when a row fails to parse.
            cargalista.Visibility = Visibility.Collapsed;
        }




        private void Cargar_CargarDetalleProceso(object sender, DoWorkEventArgs e)
        {
            Entidades.Lectura read = bases.read(e.Argument.ToString());
            e.Result = read;
        }
        /// <summary>
        /// Fills the header from each JSON object in Datos: nit, serie, nombre, numero, auto (the
        /// certification number), direccion, estado and monto. A missing or non-numeric estado or
        /// monto throws into the empty catch, which leaves the labels blank and never starts the
        /// item load.
        /// </summary>
        private void Cargar_CargarDetalleFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Entidades.Lectura busqueda = (Entidades.Lectura)e.Result;
                if (busqueda.Datos != null)
                {
                    for (int i = 0; i < busqueda.Datos.Count; i++)
                    {
                        string serie = "", cliente = "", nit = "", emitido = "", numero = "", direccion = "";

                        dynamic resul = JsonConvert.DeserializeObject(busqueda.Datos[i].ToString());
                        nit = resul["nit"].ToString();
                        serie = resul["serie"].ToString();
                        cliente = resul["nombre"].ToString();
                        numero = resul["numero"].ToString();
                        emitido = resul["auto"].ToString();
                        direccion = resul["direccion"].ToString();
                        estado = int.Parse(resul["estado"].ToString());
                        montoto = double.Parse(resul["monto"].ToString());
                        // Uncertified invoices may have no usable certification date. Failing to
                        // read or parse it only leaves lbfechacerti unchanged.
                        try
                        {
                            fechacertificacion = resul["fechacertificacion"].ToString();
                            lbfechacerti.Content = bases.FechaConvert(true,DateTime.Parse(fechacertificacion));
                        }catch(Exception ex)
                        {

                        }
                        lbcliente.Content =cliente;
                        lbnit.Content = nit;
                        lbdireccion.Content = direccion;
                        lbcerti.Content = emitido;
                        lbserie.Content = serie;
                        lbnumero.Content = numero;

                        // An empty certification number marks an uncertified invoice. Resending
                        // needs a certification number, so the send panel is hidden; otherwise the
                        // certification details are shown.
                        if (lbcerti.Content.ToString().Trim().Equals(""))
                        {

                            grenviar.Visibility =Visibility.Collapsed;
                        }
                        else
                        {
                            datoscerti.Visibility = Visibility.Visible;
                        }
                        // The item load is started only after estado, montoto and the labels are
                        // set, because the rows are displayed next to them and reprinting reads
                        // both.
                        var datos = prefijo + "cargardetallelibre.php?idfactura=" + idfactura;
                        Cargar.RunWorkerAsync(datos);
                    }
                }
            }catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Prepares every value the background print needs, then starts CargarPDF. There are four
        /// branches: thermal or letter, each certified or not. Document dates are the current date,
        /// not the invoice date. A non-integer quantity or a non-numeric cell in grd1 throws, and
        /// the outer catch ends the method before any print starts.
        /// </summary>
        private void btreimprimir_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while a print runs, so the shared lists and formatoc are not rebuilt
            // under the worker.
            if (CargarPDF.IsBusy)
            {
                return;
            }
            try
            {
                if (estado == 0)
                {
                    bases.mensajelibre(2, "Solo se pueden reimprimir documentos vigentes","Detalibre");
                    return;
                }
                datosimpresion.Clear();
                datosproductos.Clear();
                detalles.Clear();
                impresora = cmbimpresoraventas.Text;
                if (chtermica.IsChecked == true)
                {
                    termica = 1;
                }
                else
                {
                    termica = 0;
                }
                if (chdescuentos.IsChecked == true)
                {
                    impdes = 1;
                }
                // Thermal, uncertified: ten entries in this order: client, address, NIT, day,
                // month, year, amount, user, discount, amount to pay.
                if (termica == 1)
                {
                    if (lbcerti.Content.ToString().Trim().Equals(""))
                    {
                        tipoimpresion = 2;
                        var totalpagar = montoto - totaldescuento;
                        datosimpresion.Add(lbcliente.Content.ToString());
                        datosimpresion.Add(lbdireccion.Content.ToString());
                        datosimpresion.Add(lbnit.Content.ToString());
                        datosimpresion.Add(DateTime.Now.Day.ToString());
                        datosimpresion.Add(DateTime.Now.Month.ToString());
                        datosimpresion.Add(DateTime.Now.Year.ToString());
                        datosimpresion.Add(montoto.ToString());
                        datosimpresion.Add(Var.nombreusuario);
                        datosimpresion.Add(totaldescuento.ToString());
                        datosimpresion.Add(totalpagar.ToString());
                        for (int t = 0; t < grd1.Rows.Count; t++)
                        {
                            detalles.Add(new SYNORIO.Entidades.DetalleFactura() { Producto = grd1.Rows[t].ItemArray[0].ToString(), cantidad = int.Parse(grd1.Rows[t].ItemArray[1].ToString()), precio = double.Parse(grd1.Rows[t].ItemArray[2].ToString()), descuento = double.Parse(grd1.Rows[t].ItemArray[3].ToString()), subtotal = double.Parse(grd1.Rows[t].ItemArray[4].ToString()) });
                        }
                    }
                    else
                    {
                        // Thermal, certified: the same layout with certification number, series,
                        // number and the current date from bases.Fecha(true) placed after the NIT,
                        // fourteen entries in all.
                        var totalpagar = montoto - totaldescuento;
                        tipoimpresion = 1;
                        datosimpresion.Add(lbcliente.Content.ToString());
                        datosimpresion.Add(lbdireccion.Content.ToString());
                        datosimpresion.Add(lbnit.Content.ToString());
                        datosimpresion.Add(lbcerti.Content.ToString());
                        datosimpresion.Add(lbserie.Content.ToString());
                        datosimpresion.Add(lbnumero.Content.ToString());
                        datosimpresion.Add(bases.Fecha(true));
                        datosimpresion.Add(DateTime.Now.Day.ToString());
                        datosimpresion.Add(DateTime.Now.Month.ToString());
                        datosimpresion.Add(DateTime.Now.Year.ToString());
                        datosimpresion.Add(montoto.ToString());
                        datosimpresion.Add(Var.nombreusuario);
                        datosimpresion.Add(totaldescuento.ToString());
                        datosimpresion.Add(totalpagar.ToString());

                        for (int t = 0; t < grd1.Rows.Count; t++)
                        {
                            detalles.Add(new SYNORIO.Entidades.DetalleFactura() { Producto = grd1.Rows[t].ItemArray[0].ToString(), cantidad = int.Parse(grd1.Rows[t].ItemArray[1].ToString()), precio = double.Parse(grd1.Rows[t].ItemArray[2].ToString()), descuento = double.Parse(grd1.Rows[t].ItemArray[3].ToString()), subtotal = double.Parse(grd1.Rows[t].ItemArray[4].ToString()) });
                        }
                    }
                }
                else
                {
                    // Letter, uncertified: seven entries for the generic generator, plus a
                    // formatoc of type 3 with empty certification fields for the Peldevo
                    // formatter.
                    if (lbcerti.Content.ToString().Trim().Equals(""))
                    {
                        tipoimpresion = 2;
                        datosimpresion.Add(lbcliente.Content.ToString());
                        datosimpresion.Add(lbdireccion.Content.ToString());
                        datosimpresion.Add(lbnit.Content.ToString());
                        datosimpresion.Add(DateTime.Now.Day.ToString());
                        datosimpresion.Add(DateTime.Now.Month.ToString());
                        datosimpresion.Add(DateTime.Now.Year.ToString());
                        datosimpresion.Add(montoto.ToString());
                        Cliente cli = new Cliente
                        {
                            cliente = lbcliente.Content.ToString(),
                            direccion = lbdireccion.Content.ToString(),
                            nit = lbnit.Content.ToString()
                        };
                        formatoc.cliente = cli;
                        SYNORIO.Entidades.Clases.Certificacion certi = new SYNORIO.Entidades.Clases.Certificacion
                        {
                            guid = "",
                            serie = "",
                            numero = "",
                            certificacion = "",
                            emision = bases.fecha(true)
                        };
                        formatoc.tipo = 3;
                        formatoc.certificacion = certi;

                        List<Entidades.Clases.Item> prod = new List<Entidades.Clases.Item>();
                        for (int t = 0; t < grd1.Rows.Count; t++)
                        {
                            List<string> pro = new List<string>();
                            // Column order for the letter receipt is quantity, description, price,
                            // a zero amount, then discount; the certified branch below puts the
                            // subtotal where this one has the zero.
                            pro.Add(grd1.Rows[t].ItemArray[1].ToString());
                            pro.Add(grd1.Rows[t].ItemArray[0].ToString());
                            pro.Add(grd1.Rows[t].ItemArray[2].ToString());
                            pro.Add(bases.dinero(0));
                            pro.Add(grd1.Rows[t].ItemArray[3].ToString());
                            datosproductos.Add(pro);
                            // Each item is tipo "B". Its tax is the VAT included in the row
                            // subtotal, as computed by bases.ObtenerIvaIncluidoSeguro.
                            Entidades.Clases.Item item = new Entidades.Clases.Item
                            {
                                tipo = "B",
                                cantidad = int.Parse(grd1.Rows[t].ItemArray[1].ToString()),
                                descripcion = grd1.Rows[t].ItemArray[0].ToString(),
                                unitario = double.Parse(grd1.Rows[t].ItemArray[2].ToString()),
                                descuento = double.Parse(grd1.Rows[t].ItemArray[3].ToString()),
                                total = double.Parse(grd1.Rows[t].ItemArray[4].ToString()),
                                impuesto =bases.ObtenerIvaIncluidoSeguro(double.Parse(grd1.Rows[t].ItemArray[4].ToString()))
                            };
                            prod.Add(item);
                        }
                        formatoc.items = prod;
                    }
                    else
                    {
                        tipoimpresion = 1;
                        // The QR text is a verification query carrying the authorization number,
                        // the emitter NIT, the receiver NIT and the amount. montoto is appended
                        // with the current culture's number formatting.
                        string textoqr = "https://felpub.c.sat.gob.gt/verificador-web/publico/vistas/verificacionDte.jsf?" +
                            "tipo=autorizacion&numero=" + lbcerti.Content?.ToString() + "&emisor=" + Var.nitemisor + "&receptor=" + lbnit.Content?.ToString() + "&monto=" + montoto;

                        // ECC level L is the lowest error correction. GetGraphic(20) draws 20
                        // pixels per module, and the image is written as qr.png in the application
                        // folder, replacing any earlier file.
                        QRCodeGenerator gen = new QRCodeGenerator();
                        QRCodeData data = gen.CreateQrCode(textoqr, QRCodeGenerator.ECCLevel.L);
                        QRCode code = new QRCode(data);
                        var gra = code.GetGraphic(20);
                        gra.Save(AppDomain.CurrentDomain.BaseDirectory + "\\qr.png", ImageFormat.Png);
                        datosimpresion.Add(lbcliente.Content.ToString());
                        datosimpresion.Add(lbdireccion.Content.ToString());
                        datosimpresion.Add(lbnit.Content.ToString());
                        datosimpresion.Add(lbcerti.Content.ToString());
                        datosimpresion.Add(lbserie.Content.ToString());
                        datosimpresion.Add(lbnumero.Content.ToString());
                        // Certified letter documents print the stored certification date as it is,
                        // while the certified thermal branch prints the current date instead.
                        datosimpresion.Add(fechacertificacion);
                        datosimpresion.Add(DateTime.Now.Day.ToString());
                        datosimpresion.Add(DateTime.Now.Month.ToString());
                        datosimpresion.Add(DateTime.Now.Year.ToString());
                        datosimpresion.Add(montoto.ToString());
                        Cliente cli = new Cliente
                        {
                            cliente = lbcliente.Content.ToString(),
                            direccion = lbdireccion.Content.ToString(),
                            nit = lbnit.Content.ToString()
                        };
                        formatoc.cliente = cli;
                        SYNORIO.Entidades.Clases.Certificacion certi = new SYNORIO.Entidades.Clases.Certificacion
                        {
                            guid = lbcerti.Content.ToString(),
                            serie = lbserie.Content.ToString(),
                            numero = lbnumero.Content.ToString(),
                            certificacion = fechacertificacion,
                            emision = bases.fecha(true)
                        };
                        // Type 1 marks a certified document for the Peldevo formatter. Its
                        // certification block carries the number, series, number and date shown on
                        // screen.
                        formatoc.tipo = 1;
                        formatoc.certificacion = certi;

                        List<Entidades.Clases.Item> prod = new List<Entidades.Clases.Item>();
                        for (int t = 0; t < grd1.Rows.Count; t++)
                        {
                            List<string> pro = new List<string>();
                            pro.Add(grd1.Rows[t].ItemArray[1].ToString());
                            pro.Add(grd1.Rows[t].ItemArray[0].ToString());
                            pro.Add(grd1.Rows[t].ItemArray[2].ToString());
                            pro.Add(grd1.Rows[t].ItemArray[4].ToString());
                            pro.Add(grd1.Rows[t].ItemArray[3].ToString());
                            datosproductos.Add(pro);
                            Entidades.Clases.Item item = new Entidades.Clases.Item
                            {
                                tipo = "B",
                                cantidad = int.Parse(grd1.Rows[t].ItemArray[1].ToString()),
                                descripcion = grd1.Rows[t].ItemArray[0].ToString(),
                                unitario = double.Parse(grd1.Rows[t].ItemArray[2].ToString()),
                                descuento = double.Parse(grd1.Rows[t].ItemArray[3].ToString()),
                                total = double.Parse(grd1.Rows[t].ItemArray[4].ToString()),
                                impuesto=bases.ObtenerIvaIncluidoSeguro(double.Parse(grd1.Rows[t].ItemArray[4].ToString()))
                            };
                            prod.Add(item);
                        }
                        formatoc.items = prod;
                    }
                }
                // The spinner stays up until Cargar_PDFFin hides it.
                cargalista.Visibility = Visibility.Visible;
                CargarPDF.RunWorkerAsync();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Certifies an invoice that is still active and has no certification number yet, after the
        /// user confirms in the "DetalibreDialog" host; respuesta 1 means yes. It sends idfactura
        /// and a timestamp built from the picker date and the current time.
        /// </summary>
        private async void btcertificar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (estado == 0)
                {
                    bases.mensajelibre(2, "Factura ya anulada", "Detalibre");
                }
                else
                {
                    if (!lbcerti.Content.ToString().Trim().Equals(""))
                    {
                        bases.mensajelibre(2, "Factura ya Certificada", "Detalibre");
                    }
                    else
                    {
                        Mensaje men = new Mensaje(3, "Realmente deseas Certificar esta Factura?");
                        await DialogHost.Show(men, "DetalibreDialog");
                        if (men.respuesta == 1)
                        {
                            // Date from the picker and time from the clock, with no zero padding.
                            string fechadoc = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-" + dpfecha.SelectedDate.Value.Day.ToString() + " " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString();
                            List<List<string>> datos = new List<List<string>>();
                            datos.Add(new List<string> { "idfactura", this.idfactura });
                            datos.Add(new List<string> { "fecha", fechadoc });
                            cargalista.Visibility = Visibility.Visible;
                            Certificar.RunWorkerAsync(datos);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        private void Cargar_CertificarProceso(object sender, DoWorkEventArgs e)
        {
            // Posts the name and value pairs to certificarlibre.php through bases.write.
            Entidades.Lectura res = bases.write(prefijo + "certificarlibre.php", (List<List<string>>)e.Argument);
            e.Result = res;
        }
        /// <summary>
        /// Reads the first Datos object. On success it copies certificacion, serie, numero and the
        /// certification date into the labels and fields. Later reprints and cancellations then
        /// take the certified branches without reloading. Exceptions, including a null result, are
        /// swallowed.
        /// </summary>
        private void Cargar_CertificarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Entidades.Lectura l = (Entidades.Lectura)e.Result;
                if (l.Datos != null)
                {
                    dynamic json = JsonConvert.DeserializeObject(l.Datos[0].ToString());
                    string certi = json["certificacion"].ToString();
                    // An empty certification number is a failed certification.
                    if (!certi.Equals(""))
                    {
                        lbcerti.Content = certi;
                        lbserie.Content = json["serie"].ToString();
                        lbnumero.Content = json["numero"].ToString();
                        fechacertificacion = json["fechacertificacion"].ToString();
                        lbfechacerti.Content = bases.FechaConvert(true, DateTime.Parse(fechacertificacion));
                        datoscerti.Visibility = Visibility.Visible;
                        // The send panel is shown only when Var.corpo is nonzero, matching the
                        // rule in UserControl_Loaded.
                        if (Var.corpo != 0)
                        {
                            grenviar.Visibility = Visibility.Visible;
                        }
                        // Hides the certification controls so the same invoice isn't submitted
                        // again from this view.
                        pncertificacion.Visibility = Visibility.Collapsed;
                        cambios = true;
                        bases.mensajelibre(1, "Certificacion Existosa", "Detalibre");
                    }
                    else
                    {
                        bases.mensajelibre(2, "Error de Certificacion, Reintenta de nuevo", "Detalibre");
                    }
                }
                else
                {
                    bases.error("Detalibre");
                }
                cargalista.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs on the worker thread and reads only values prepared in btreimprimir_Click. Any
        /// exception thrown by a generator reaches Cargar_PDFFin as e.Error.
        /// </summary>
        private void Cargar_PDFProceso(object sender, DoWorkEventArgs e)
        {
            Console.WriteLine("impew"+impresora);
            if (termica == 1)
            {
                SYNORIO.PDF.GenerarTermica g = new GenerarTermica();
                g.datas = datosimpresion;
                g.impresora = impresora;
                g.montofactura = montoto;
                // The second argument to generarESC_POS is true only for the certified FACTURA. A
                // tipoimpresion outside 1 and 2 prints nothing.
                switch (tipoimpresion)
                {
                    case 1:
                        g.tipodoc = "FACTURA";
                        g.generarESC_POS(detalles,true);
                        break;
                    case 2:
                        g.tipodoc = "COMPROBANTE";
                        g.generarESC_POS(detalles, false);
                        break;
                }
            }
            else
            {
                // Var.formato 1 selects the generic letter generator, which uses datosimpresion
                // and datosproductos. Any other value uses Peldevo, which reads only formatoc.
                if (Var.formato == 1)
                {
                    SYNORIO.PDF.GenerarCarta g = new GenerarCarta();
                    g.datas = datosimpresion;
                    g.items = datosproductos;
                    g.impresora = impresora;
                    switch (tipoimpresion)
                    {
                        case 1:
                            g.Generar("FACTURA", true);
                            break;
                        case 2:
                            g.Generar("COMPROBANTE", false);
                            break;
                    }
                }
                else
                {
                    SYNORIO.Formatos.Peldevo g = new Peldevo();
                    g.generar(impresora, formatoc);
                }
            }
        }
        /// <summary>
        /// On error, shows the exception message; otherwise reports the reprint as done.
        /// </summary>
        private void Cargar_PDFFin(object sender, RunWorkerCompletedEventArgs e)
        {
            cargalista.Visibility = Visibility.Collapsed;
            if (e.Error != null)
            {
                bases.mensajelibre(2, e.Error.Message, "Detalibre");
            }
            else
            {
                bases.mensajelibre(1, "Reimpresion Existosa","Detalibre");
            }
        }

        /// <summary>
        /// Cancels an invoice that is still active after the user confirms. An uncertified invoice
        /// is cancelled only locally. A certified one is first cancelled with the certification
        /// service through anularfe, and the local records follow only if that succeeds.
        /// </summary>
        private async void btfactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (estado == 0)
                {
                    bases.mensajelibre(2, "Factura ya anulada","Detalibre");
                    return;
                }
                
                Mensaje men = new Mensaje(3, "Realmente deseas anular esta factura?");
                var result = await DialogHost.Show(men, "DetalibreDialog");
                if (men.respuesta==1)
                {
                        if (lbcerti.Content.ToString().Trim().Equals(""))
                    {
                        anularregistros();
                        
                    }
                    else {
                        anularfe();
                        
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Builds the pairs for the remote cancellation: store id, receiver NIT, certification
        /// number, an empty correo, emitter NIT, corpo and the emission timestamp. The timestamp
        /// comes from the host-supplied fecha.
        /// </summary>
        void anularfe()
        {
            try
            {
                List<List<string>> datos = new List<List<string>>();
                List<string> idtienda = new List<string> { "idtienda", Var.idtienda };
                List<string> nit = new List<string> { "nit", lbnit.Content.ToString() };
                List<string> certificacion = new List<string> { "certificacion", lbcerti.Content.ToString() };
                List<string> correo = new List<string> { "correo", "" };
                DateTime facte = DateTime.Parse(fecha);
                int newdia = facte.Day;
                int newmes = facte.Month;
                int newhora = facte.Hour;
                int newmin = facte.Minute;
                int newseg = facte.Second;
                string txdia = newdia.ToString();
                string txmes = newmes.ToString();
                string txhora = newhora.ToString();
                string txmin = newmin.ToString();
                string txseg = newseg.ToString();
                // Pads each part to two digits by hand. Day 5, month 3 and 9:07:04, for example,
                // give YYYY-03-05T09:07:04 followed by a fixed -06:00 offset, whatever the
                // machine's time zone.
                if (newdia < 10) txdia = "0" + newdia.ToString();
                if (newmes < 10) txmes = "0" + newmes.ToString();
                if (newhora < 10) txhora = "0" + newhora.ToString();
                if (newmin < 10) txmin = "0" + newmin.ToString();
                if (newseg < 10) txseg = "0" + newseg.ToString();
                string fechae = facte.Year.ToString() + "-" + txmes + "-" + txdia + "T" + txhora + ":" + txmin + ":" + txseg + "-06:00";
                List<string> datofecha = new List<string> { "fechaemision", fechae };
                List<string> nitemisor = new List<string> { "nitemisor", Var.nitemisor };
                List<string> corpo = new List<string> { "corpo", Var.corpo.ToString() };
                datos.Add(idtienda);
                datos.Add(nit);
                datos.Add(certificacion);
                datos.Add(correo);
                datos.Add(nitemisor);
                datos.Add(corpo);
                datos.Add(datofecha);
                
                // The spinner stays visible through the remote call and the local cancel that
                // follows it. Cargar_AnularFin or Cargar_FacturaFin hides it.
                cargalista.Visibility = Visibility.Visible;
                AnularFel.RunWorkerAsync(datos);
            }
            catch (Exception ex)
            {

            }
        }
        private void Cargar_AnularProceso(object sender, DoWorkEventArgs e)
        {
            // Posts the pairs to anularfel.php; the completion handler reads resultado and
            // descripcion from the first Datos object.
            Entidades.Lectura busqueda = bases.write(prefijo + "anularfel.php", (List<List<string>>)e.Argument);
            e.Result = busqueda;
        }
        private void Cargar_AnularFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // On success the spinner is left visible, because anularregistros continues the
                // work on another worker.
                Entidades.Lectura busqueda = (Entidades.Lectura)e.Result;
                if (busqueda.Datos != null)
                {
                    dynamic resul = JsonConvert.DeserializeObject(busqueda.Datos[0].ToString());
                    string respuesta = resul["resultado"].ToString();
                    string descripcion = resul["descripcion"].ToString();
                    if (respuesta.ToLower().Equals("true"))
                    {
                        // Local records are cancelled only after the certification service answers
                        // "resultado" true, compared without regard to case. Any other answer, or
                        // an empty response, leaves the invoice active and is reported.
                        anularregistros();
                    }
                    else
                    {
                        // descripcion is the service's own explanation and is shown to the user as
                        // it comes.
                        cargalista.Visibility = Visibility.Collapsed;
                        bases.mensajelibre(2, descripcion, "Detalibre");
                    }
                }
                else
                {
                    cargalista.Visibility = Visibility.Collapsed;
                    bases.error("Detalibre");
                }
            }catch(Exception ex)
            {
                cargalista.Visibility = Visibility.Collapsed;
                bases.error("Detalibre");
            }
        }
        /// <summary>
        /// Cancels the invoice in the local records by sending only idfactura to
        /// anularfacturalibre.php. btfactura_Click calls it for uncertified invoices, and
        /// Cargar_AnularFin calls it after a remote cancellation succeeds.
        /// </summary>
        void anularregistros()
        {
            try
            {
                List<List<string>> datos = new List<List<string>>();
                List<string> idfactura = new List<string> { "idfactura", this.idfactura };
                datos.Add(idfactura);
                AnularFactura.RunWorkerAsync(datos);
            }
            catch (Exception ex)
            {

            }
        }
        private void Cargar_FacturaProceso(object sender, DoWorkEventArgs e)
        {
            Entidades.Lectura busqueda = bases.write(prefijo+"anularfacturalibre.php", (List<List<string>>)e.Argument);
            e.Result = busqueda;
        }
        private void Cargar_FacturaFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any non-null result counts as success; the response content is not inspected.
            Entidades.Lectura busqueda = (Entidades.Lectura)e.Result;
            if(busqueda!= null)
            {
                cargalista.Visibility = Visibility.Collapsed;
                cambios = true;
                bases.mensajelibre(1, "Anulacion Exitosa","Detalibre");
            }
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes inner quotes with a backslash, so ab"c
        /// becomes "ab\"c". Other characters, backslashes included, pass through unchanged.
        /// </summary>
        string p(string val)
        {
            char quote = '"';
            string ret = "";
            if (val.Contains(quote))
            {
                val = val.Replace(quote.ToString(), "\\" + quote.ToString());
            }
            ret = quote + val + quote;
            return ret;
        }
    }
}
