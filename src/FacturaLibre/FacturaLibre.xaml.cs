/*
 * Drives a free-form sale screen: the user fills ItemFacturaLibre rows in lista, can look up the
 * customer by NIT, and then pays. btpagar_Click checks the rows with verificar, reads the printer,
 * thermal flag, document kind and payment method from a ConfirmarVenta dialog, and calls pagar. A
 * quotation (documento 2) is printed at once. Any other kind is packed into parametrosventa and
 * posted by the Certificar worker, whose completion handler builds the print data from the reply
 * and starts CargarPDF. The print worker reads fields that the UI thread fills before starting it,
 * and limpiar resets all of them once printing finishes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SYNORIO.PDF;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Formatos;
using SYNORIO.Utilidades;
using SYNORIO.Ventas;


namespace SYNORIO.FacturaLibre
{
    /// <summary>
    /// Lógica de interacción para FacturaLibre.xaml
    /// </summary>
    public partial class FacturaLibre : UserControl
    {

        /// <summary>
        /// Document model handed to the Peldevo layout; filled only on the non-thermal paths and
        /// replaced by a fresh instance in limpiar.
        /// </summary>
        Documento formatoc = new Documento();
        /// <summary>
        /// Line items for thermal printing, filled only when termica is 1.
        /// </summary>
        List<DetalleFactura> detalles = new List<DetalleFactura>();
        /// <summary>
        /// Shared helper used for server reads and writes, message dialogs, money formatting and
        /// dates.
        /// </summary>
        Conexion bases = new Conexion();

        /// <summary>
        /// Path prefix joined with the certification endpoint name in Cargar_CertificarProceso.
        /// </summary>
        string prefijo = "libre/";
        /// <summary>
        /// Customer fields sent in the cliente parameter; set by the NIT lookup, by the CF shortcut
        /// in cnit, or by the defaults in pagar.
        /// </summary>
        string nitcliente = "";
        string idcliente = "";
        string nombrecliente = "";
        string direccioncliente = "";
        string correocliente = "";
        /// <summary>
        /// Printer name chosen in ConfirmarVenta and passed to whichever print generator runs.
        /// </summary>
        string impresora = "";


        /// <summary>
        /// Workers for the NIT lookup, the server sale request and printing; their handlers are
        /// attached once in asignar.
        /// </summary>
        BackgroundWorker CargarNit = new BackgroundWorker();
        BackgroundWorker Certificar = new BackgroundWorker();
        BackgroundWorker CargarPDF = new BackgroundWorker();
        /// <summary>
        /// Set to 1 by UserControl_Loaded; until then actualizar skips the row sums and reports
        /// zero.
        /// </summary>
        int cargado = 0;
        /// <summary>
        /// Print kind read by Cargar_PDFProceso: 1 invoice, 2 receipt, 3 quotation. Any other value
        /// prints nothing on the thermal and letter paths.
        /// </summary>
        int tipoimpresion = 0;
        /// <summary>
        /// 1 when ConfirmarVenta selects thermal printing; decides whether detalles or
        /// datosproductos and formatoc get filled.
        /// </summary>
        int termica = 0;
        /// <summary>
        /// Document kind from ConfirmarVenta: 2 is printed locally as a quotation, 3 is sent and
        /// printed as a receipt, other non-zero values are sent for certification and printed as an
        /// invoice, and 0 stops btpagar_Click.
        /// </summary>
        int documento = 0;
        /// <summary>
        /// Sent to the server as metodopago.
        /// </summary>
        int metodo = 0;
        int impdes = 0;
        /// <summary>
        /// Sum of every row's total, recomputed by actualizar; also compared with the 2500 limit in
        /// pagar.
        /// </summary>
        double total = 0;

        /// <summary>
        /// Sums of the rows' discounts and subtotals, rebuilt together with total by actualizar.
        /// </summary>
        double totaldescuento = 0;
        double subtotal = 0;

        /// <summary>
        /// Letter-layout rows, one list per item: quantity, product, formatted price, row subtotal
        /// text, formatted discount.
        /// </summary>
        List<List<string>> datosproductos = new List<List<string>>();
        /// <summary>
        /// Header values for the print generators, appended in a fixed order by each path; each
        /// value's position is what the generator receives, so keep the order when changing a path.
        /// </summary>
        List<string> datosimpresion = new List<string>();
        string tipodoc = "";

        /// <summary>
        /// Parameters of the last server request, each a two-string list of name and value; rebuilt
        /// by pagar on every send, retries included.
        /// </summary>
        List<List<string>> parametrosventa = new List<List<string>>();
        public FacturaLibre()
        {
            InitializeComponent();
            // Handlers are attached here, once per instance; attaching them again elsewhere would
            // run each handler twice per worker run.
            asignar();
        }

        void asignar()
        {
            CargarNit.DoWork += Cargar_NitProceso;
            CargarNit.RunWorkerCompleted += Cargar_NitFin;
            Certificar.DoWork += Cargar_CertificarProceso;
            Certificar.RunWorkerCompleted += Cargar_CertificarFin;
            CargarPDF.DoWork += Cargar_PDFProceso;
            CargarPDF.RunWorkerCompleted += Cargar_PDFFin;

        }

        /// <summary>
        /// Runs on a worker thread. It only reads fields filled in beforehand on the UI thread. Any
        /// failure while printing is passed on to Cargar_PDFFin through the worker's error.
        /// </summary>
        private void Cargar_PDFProceso(object sender, DoWorkEventArgs e)
        {

            try
            {

                // Thermal output goes through GenerarTermica. Otherwise Var.formato 1 selects the
                // letter layout and any other value selects the Peldevo custom layout built from
                // formatoc.
                if (termica == 1)
                {

                    // This local shadows the termica field only inside this block; the test above
                    // used the field.
                    GenerarTermica termica = new GenerarTermica();

                    termica.datas = datosimpresion;
                    termica.impresora = impresora;
                    termica.montofactura = total;
                    // The bool passed to generarESC_POS is true only for the invoice, the one kind
                    // whose datosimpresion carries certification number, series and number.
                    switch (tipoimpresion)
                    {
                        //factura
                        case 1:
                            termica.tipodoc = "FACTURA";
                            termica.generarESC_POS(detalles, true);
                            break;

                        //comprobante
                        case 2:
                            termica.tipodoc = "COMPROBANTE";
                            termica.generarESC_POS(detalles, false);

                            break;

                        //cotizacion
                        case 3:
                            termica.tipodoc = "COTIZACION";
                            termica.generarESC_POS(detalles, false);
                            break;

                    }
                }
                else
                {
                    // Var.formato picks between the two non-thermal layouts; GenerarCarta is given
                    // datosimpresion and datosproductos, while Peldevo gets only formatoc.
                    if (Var.formato == 1)
                    {
                        GenerarCarta carta = new GenerarCarta();
                        carta.datas = datosimpresion;
                        carta.items = datosproductos;
                        carta.impresora = impresora;

                        switch (tipoimpresion)
                        {
                            //factura
                            case 1:

                                carta.Generar("FACTURA", true);

                                break;
                            //comprobante
                            case 2:
                                carta.Generar("COMPROBANTE", false);

                                break;
                            //cotizacion
                            case 3:
                                carta.Generar("COTIZACION", false);

                                break;

                        }

                    }
                    else
                    {

                        // Peldevo is not given tipoimpresion; the kind travels in formatoc.tipo,
                        // which the callers set to 1 for invoice, 2 for quotation and 3 for
                        // receipt, unlike tipoimpresion's 2 for receipt and 3 for quotation.
                        SYNORIO.Formatos.Peldevo generar = new SYNORIO.Formatos.Peldevo();
                        generar.generar(impresora, formatoc);
                    }

                }

            }
            catch (Exception)
            {
                throw;
            }




        }

        /// <summary>
        /// Reports success or the print error, then resets the screen for a new sale either way:
        /// the sale is already stored, so paying again would store it twice.
        /// </summary>
        private void Cargar_PDFFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hides the progress panel shown while certifying; for a quotation it was never shown,
            // so this has no visible effect.
            cargalista.Visibility = Visibility.Collapsed;
            if (e.Error != null)
            {
                bases.mensaje(2, "No se pudo imprimir el documento: " + e.Error.Message);
            }
            else
            {
                bases.mensaje(1, "Venta Existosa");
            }

            limpiar();
        }

        /// <summary>
        /// Returns the screen to a new-sale state: empties the collected print and request data,
        /// zeroes totals and document kind, clears the customer labels and leaves one empty row
        /// wired like those from btagregar_Click. termica is left as is because btpagar_Click
        /// overwrites it before the next pagar.
        /// </summary>
        void limpiar()
        {
            detalles.Clear();
            datosproductos.Clear();
            datosimpresion.Clear();
            parametrosventa.Clear();
            formatoc = new Documento();
            tipoimpresion = 0;

            total = 0;

            totaldescuento = 0;
            subtotal = 0;

            documento = 0;
            impresora = "";
            metodo = 0;

            datosimpresion.Clear();
            datosproductos.Clear();

            lbnit.Text = "";
            lbcliente.Text = "";
            lbdireccion.Text = "";

            // The new row gets indice 0 because the panel is empty at this point.
            lista.Children.Clear();
            ItemFacturaLibre item = new ItemFacturaLibre();
            item.indice = lista.Children.Count;
            item.Actualizar += actualizar;
            item.Eliminar += quitar;

            lista.Children.Add(item);


            // Focus returns to the NIT box so the next sale starts from the customer lookup.
            lbnit.Focus();
            idcliente = "";
            nitcliente = "";
            nombrecliente = "";
            direccioncliente = "";

        }

        /// <summary>
        /// Runs on the worker thread with the lookup path from cnit as its argument and hands the
        /// raw Lectura back through e.Result without touching the UI.
        /// </summary>
        private void Cargar_NitProceso(object sender, DoWorkEventArgs e)
        {
            Lectura datos = bases.read(e.Argument.ToString());



            e.Result = datos;
        }

        /// <summary>
        /// Back on the UI thread. Each row in datos.Datos overwrites the customer fields, so with
        /// several rows the last one wins. A row with idcliente "0" and an empty name is reported
        /// as an invalid NIT and leaves the labels unchanged, though the fields keep that row's
        /// values.
        /// </summary>
        private void Cargar_NitFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura datos = (Lectura)e.Result;
                if (datos.Datos != null)
                {

                    for (int i = 0; i <= datos.Datos.Count - 1; i++)
                    {
                        // Each entry is JSON text; if a key is missing, calling ToString on the
                        // null result throws and the empty catch below ends the loop.
                        dynamic item = JsonConvert.DeserializeObject(datos.Datos[i].ToString());

                        idcliente = item["idcliente"].ToString();
                        nitcliente = item["nit"].ToString();
                        nombrecliente = item["nombre"].ToString();
                        direccioncliente = item["direccion"].ToString();

                        if (idcliente.Equals("0") && nombrecliente.Equals(""))
                        {
                            bases.mensaje(2, "Nit Invalido");
                        }
                        else
                        {
                            lbcliente.Text = nombrecliente;
                            lbdireccion.Text = direccioncliente;
                        }
                    }

                }
                else
                {
                    // No rows with a false Estado is reported as an error; no rows with Estado
                    // true changes nothing.
                    if (!datos.Estado)
                    {
                        bases.error("Root");
                    }
                }


            }
            catch (Exception)
            {
            }



            // Outside the try, so the spinner shown by cnit is hidden even when parsing throws.
            carganit.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Posts the four parameter lists built by pagar to the certification endpoint on the
        /// worker thread; the reply goes to Cargar_CertificarFin unchanged.
        /// </summary>
        private void Cargar_CertificarProceso(object sender, DoWorkEventArgs e)
        {
            Lectura datos = bases.write(prefijo + "generarfacturalibre.php", (List<List<string>>)e.Argument);




            e.Result = datos;
        }

        /// <summary>
        /// Only the first row of the reply is read. When resultado is "true", documento 3 prints a
        /// receipt without certification data, while any other kind needs a non-empty certificacion
        /// to print an invoice with a QR code and otherwise offers a retry. A reply without rows
        /// also offers a retry. Exceptions here, such as a missing key or a quantity int.Parse
        /// rejects, end the handler with no message.
        /// </summary>
        private void Cargar_CertificarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura datos = (Lectura)e.Result;
                if (datos.Datos != null)
                {
                    dynamic item = JsonConvert.DeserializeObject(datos.Datos[0].ToString());




                    // Compared as text, so only the exact lowercase string "true" counts as
                    // accepted.
                    string activacion = item["resultado"].ToString();
                    string certificacion = item["certificacion"].ToString();


                    string serie = item["serie"].ToString();
                    string numero = item["numero"].ToString();
                    string linkqr = item["link"].ToString();

                    string mensaje = item["mensaje"].ToString();
                    Console.WriteLine(certificacion);
                    Console.WriteLine(serie);
                    Console.WriteLine(numero);
                    Console.WriteLine(linkqr);
                    if (activacion.Equals("true"))
                    {
                        if (documento == 3)
                        {

                            tipoimpresion = 2;
                            if (termica == 1)
                            {
                                // Receipt header for thermal output: customer, address, NIT, day,
                                // month, year, total, user name, total discount and subtotal, ten
                                // entries in all.
                                datosimpresion.Add(lbcliente.Text);
                                datosimpresion.Add(lbdireccion.Text);
                                datosimpresion.Add(lbnit.Text);

                                datosimpresion.Add(DateTime.Now.Day.ToString());
                                datosimpresion.Add(DateTime.Now.Month.ToString());
                                datosimpresion.Add(DateTime.Now.Year.ToString());
                                datosimpresion.Add(total.ToString());
                                datosimpresion.Add(Var.nombreusuario);

                                datosimpresion.Add(totaldescuento.ToString());
                                datosimpresion.Add(subtotal.ToString());

                                List<List<string>> productos = new List<List<string>>();

                                // Values come from the on-screen rows at this moment, not from
                                // parametrosventa.
                                for (int i = 0; i < lista.Children.Count; i++)
                                {

                                    ItemFacturaLibre item1 = (ItemFacturaLibre)lista.Children[i];

                                    detalles.Add(new DetalleFactura
                                    {
                                        cantidad = double.Parse(item1.lbcantidad.Text),
                                        Producto = ((item1.lbproducto.Text)),
                                        precio = double.Parse(item1.lbprecio.Text),
                                        subtotal = item1.subtotal,
                                        descuento = item1.descuento



                                    });


                                }
                            }
                            else
                            {


                                // Both letter and Peldevo data are built here; Cargar_PDFProceso
                                // later uses one or the other depending on Var.formato.
                                Cliente cliente = new Cliente();
                                cliente.cliente = lbcliente.Text;
                                cliente.direccion = lbdireccion.Text;
                                cliente.nit = lbnit.Text;
                                formatoc.cliente = cliente;



                                // A receipt has no certification, so the certification fields are
                                // empty and only the emission date is set.
                                Certificacion cert = new Certificacion();
                                cert.guid = "";
                                cert.serie = "";
                                cert.numero = "";
                                cert.certificacion = "";
                                cert.emision = bases.fecha(true);

                                formatoc.tipo = 3;
                                formatoc.certificacion = cert;






                                // Letter header for a receipt: customer, address, NIT, day, month,
                                // year and total, seven entries, without the user and discount
                                // entries the thermal path adds.
                                datosimpresion.Add(lbcliente.Text);
                                datosimpresion.Add(lbdireccion.Text);
                                datosimpresion.Add(lbnit.Text);

                                datosimpresion.Add(DateTime.Now.Day.ToString());
                                datosimpresion.Add(DateTime.Now.Month.ToString());
                                datosimpresion.Add(DateTime.Now.Year.ToString());
                                datosimpresion.Add(total.ToString());

                                List<Item> items = new List<Item>();

                                for (int i = 0; i < lista.Children.Count; i++)
                                {

                                    ItemFacturaLibre item1 = (ItemFacturaLibre)lista.Children[i];
                                    List<string> items1 = new List<string>();
                                    items1.Add(item1.lbcantidad.Text);
                                    items1.Add(item1.lbproducto.Text);
                                    items1.Add(bases.dinero(double.Parse(item1.lbprecio.Text.ToString())));
                                    items1.Add(item1.lbsub.Text.ToString());
                                    items1.Add(bases.dinero(item1.descuento));
                                    datosproductos.Add(items1);


                                    // cmbtipo index 0 gives B and any other index S; pagar instead
                                    // sends S only for index 1.
                                    Item item2 = new Item();
                                    if (item1.cmbtipo.SelectedIndex == 0)
                                    {
                                        item2.tipo = "B";
                                    }
                                    else
                                    {
                                        item2.tipo = "S";
                                    }

                                    // Quantity is parsed as an integer here but as double for
                                    // detalles and the request, so text with decimals throws at
                                    // this point.
                                    item2.cantidad = int.Parse(item1.lbcantidad.Text);
                                    item2.descripcion = item1.lbproducto.Text;
                                    item2.unitario = double.Parse(item1.lbprecio.Text.ToString());
                                    item2.descuento = item1.descuento;
                                    item2.total = item1.subtotal;
                                    item2.impuesto = bases.ObtenerIvaIncluidoSeguro(item2.total);
                                    items.Add(item2);
                                }


                                formatoc.items = items;


                            }
                            // Printing starts only after all print data is collected on this
                            // thread, because the worker reads these fields directly.
                            CargarPDF.RunWorkerAsync();



                        }
                        else
                        {

                            // An accepted reply with an empty certificacion goes to the retry
                            // prompt below instead of printing.
                            if (!(certificacion.Equals("")))
                            {



                                // The QR content is a verification address carrying the
                                // authorization number, the issuer NIT from Var.nitemisor, the
                                // receiver nitcliente and total as formatted by double.ToString.
                                var qrcont = "https://felpub.c.sat.gob.gt/verificador-web/publico/vistas/verificacionDte.jsf?tipo=autorizacion&numero=" + certificacion + "&emisor=" + Var.nitemisor + "&receptor=" + nitcliente + "&monto=" + total.ToString();

                                // Error correction level L and 20 pixels per module; the image
                                // overwrites qr.png in the application directory on each invoice.
                                var qrGenerator = new QRCodeGenerator();
                                var qrCodeData = qrGenerator.CreateQrCode(qrcont, QRCodeGenerator.ECCLevel.L);
                                var qrCode = new QRCode(qrCodeData);
                                Bitmap qrCodeImage = qrCode.GetGraphic(20);
                                qrCodeImage.Save(AppDomain.CurrentDomain.BaseDirectory + "\\qr.png", System.Drawing.Imaging.ImageFormat.Png);





                                // Invoice header for thermal output adds certificacion, serie,
                                // numero and a formatted date after the NIT, fourteen entries in
                                // all.
                                tipoimpresion = 1;
                                if (termica == 1)
                                {
                                    datosimpresion.Add(lbcliente.Text);
                                    datosimpresion.Add(lbdireccion.Text);
                                    datosimpresion.Add(lbnit.Text);
                                    datosimpresion.Add(certificacion);
                                    datosimpresion.Add(serie);
                                    datosimpresion.Add(numero);
                                    datosimpresion.Add(bases.Fecha(true));
                                    datosimpresion.Add(DateTime.Now.Day.ToString());
                                    datosimpresion.Add(DateTime.Now.Month.ToString());
                                    datosimpresion.Add(DateTime.Now.Year.ToString());
                                    datosimpresion.Add(total.ToString());
                                    datosimpresion.Add(Var.nombreusuario);

                                    datosimpresion.Add(totaldescuento.ToString());
                                    datosimpresion.Add(subtotal.ToString());



                                    for (int i = 0; i < lista.Children.Count; i++)
                                    {

                                        ItemFacturaLibre item1 = (ItemFacturaLibre)lista.Children[i];

                                        detalles.Add(new DetalleFactura
                                        {
                                            cantidad = double.Parse(item1.lbcantidad.Text),
                                            Producto = ((item1.lbproducto.Text)),
                                            precio = double.Parse(item1.lbprecio.Text),
                                            subtotal = item1.subtotal,
                                            descuento = item1.descuento



                                        });


                                    }
                                }
                                else
                                {




                                    Cliente cliente = new Cliente();
                                    cliente.cliente = lbcliente.Text;
                                    cliente.direccion = lbdireccion.Text;
                                    cliente.nit = lbnit.Text;
                                    formatoc.cliente = cliente;



                                    // guid carries the certification number from the reply, while
                                    // certificacion and emision both get the current date from
                                    // bases.fecha.
                                    Certificacion cert = new Certificacion();
                                    cert.guid = certificacion;
                                    cert.serie = serie;
                                    cert.numero = numero;
                                    cert.certificacion = bases.fecha(true);
                                    cert.emision = bases.fecha(true);

                                    formatoc.tipo = 1;
                                    formatoc.certificacion = cert;






                                    // Letter header for an invoice: the receipt's seven entries
                                    // with certificacion, serie, numero and a formatted date
                                    // inserted after the NIT, eleven in all.
                                    datosimpresion.Add(lbcliente.Text);
                                    datosimpresion.Add(lbdireccion.Text);
                                    datosimpresion.Add(lbnit.Text);
                                    datosimpresion.Add(certificacion);
                                    datosimpresion.Add(serie);
                                    datosimpresion.Add(numero);
                                    datosimpresion.Add(bases.Fecha(true));
                                    datosimpresion.Add(DateTime.Now.Day.ToString());
                                    datosimpresion.Add(DateTime.Now.Month.ToString());
                                    datosimpresion.Add(DateTime.Now.Year.ToString());
                                    datosimpresion.Add(total.ToString());

                                    List<Item> items = new List<Item>();

                                    for (int i = 0; i < lista.Children.Count; i++)
                                    {

                                        ItemFacturaLibre item1 = (ItemFacturaLibre)lista.Children[i];
                                        List<string> items1 = new List<string>();
                                        items1.Add(item1.lbcantidad.Text);
                                        items1.Add(item1.lbproducto.Text);
                                        items1.Add(bases.dinero(double.Parse(item1.lbprecio.Text.ToString())));
                                        items1.Add(item1.lbsub.Text.ToString());
                                        items1.Add(bases.dinero(item1.descuento));
                                        datosproductos.Add(items1);


                                        Item item2 = new Item();
                                        if (item1.cmbtipo.SelectedIndex == 0)
                                        {
                                            item2.tipo = "B";
                                        }
                                        else
                                        {
                                            item2.tipo = "S";
                                        }

                                        item2.cantidad = int.Parse(item1.lbcantidad.Text);
                                        item2.descripcion = item1.lbproducto.Text;
                                        item2.unitario = double.Parse(item1.lbprecio.Text.ToString());
                                        item2.descuento = item1.descuento;
                                        item2.total = item1.subtotal;
                                        item2.impuesto = bases.ObtenerIvaIncluidoSeguro(item2.total);
                                        items.Add(item2);
                                    }

                                    formatoc.items = items;
                                }
                                CargarPDF.RunWorkerAsync();
                            }
                            else
                            {
                                // Hidden before asking, since a retry shows it again from pagar.
                                cargalista.Visibility = Visibility.Collapsed;
                                Console.WriteLine("vacio");
                                reintentar();
                            }


                        }


                    }
                    else
                    {



                        // A rejected sale shows the server's mensaje; nothing is printed and the
                        // rows stay on screen.
                        bases.mensaje(2, ("Error de Certificacion: " + mensaje));
                    }
                }
                else
                {
                    // A reply without rows is handled like an empty certification: hide the
                    // progress panel and offer a retry.
                    cargalista.Visibility = Visibility.Collapsed;
                    Console.WriteLine("nulo");
                    reintentar();
                }

            }
            catch (Exception)
            {
            }


        }

        /// <summary>
        /// Enter in the NIT box triggers the lookup; other keys pass through.
        /// </summary>
        private void lbnit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {


                cnit();

            }
        }

        /// <summary>
        /// PreviewTextInput fires before the character is inserted, so bases.bloqueoint can act on
        /// the event using the text typed so far.
        /// </summary>
        private void lbtelefono_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(lbtelefono.Text, e);
        }

        /// <summary>
        /// async void so it can await the dialog without blocking the UI thread. A yes answer
        /// (respuesta 1) calls pagar again, which rebuilds parametrosventa from the current rows;
        /// Certificar has already raised RunWorkerCompleted, so it is free to start again.
        /// </summary>
        async void reintentar()
        {
            try
            {
                Mensaje mensaje = new Mensaje(3, "Hubo un error en la certificacion, quieres intentar de nuevo?");
                await MaterialDesignThemes.Wpf.DialogHost.Show(mensaje, "RootDialog");
                if (mensaje.respuesta == 1)
                {




                    pagar();

                }


            }
            catch (Exception)
            {
            }


        }



        /// <summary>
        /// CF in any letter case fills the generic customer locally with idcliente "1" and no
        /// server call. Any other non-empty NIT starts CargarNit with the lookup path; if a lookup
        /// is still running, RunWorkerAsync throws and the empty catch drops the second request.
        /// </summary>
        private void cnit()
        {
            try
            {
                if (!lbnit.Text.Equals(""))
                {
                    if (lbnit.Text.ToLower().Equals("cf"))
                    {
                        idcliente = "1";
                        lbcliente.Text = "Consumidor Final";
                        lbnit.Text = "CF";
                        lbdireccion.Text = "Ciudad";
                    }
                    else
                    {
                        carganit.Visibility = Visibility.Visible;
                        CargarNit.RunWorkerAsync(("vender/consultarnit.php?nit=" + lbnit.Text + "&idtienda=" + Var.idtienda));

                    }
                }
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Adds the first row and only then sets cargado, so actualizar starts summing once a row
        /// exists. The phone box is hidden when Var.corpo is 0, but its text is still sent as
        /// telefono.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ItemFacturaLibre item = new ItemFacturaLibre();
            item.indice = lista.Children.Count;
            item.Actualizar += actualizar;
            item.Eliminar += quitar;

            lista.Children.Add(item);





            cargado = 1;
            lbnit.Focus();
            lbtotal.Content = bases.dinero(0);

            if (Var.corpo == 0)
            {
                lbtelefono.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Called by any row's Actualizar event and after a removal. It rebuilds the totals from
        /// every row rather than applying a difference. Example: rows with totals 50 and 30 and
        /// discounts 5 and 0 give total 80 and totaldescuento 5. total and subtotal are written
        /// only after the loop, so an exception inside leaves their previous values.
        /// </summary>
        void actualizar(object sender, EventArgs e)
        {

            try
            {
                int items = 0;
                double total1 = 0;




                double subtotal1 = 0;
                totaldescuento = 0;

                if (cargado == 1)
                {
                    for (int i = 0; i < lista.Children.Count; i++)
                    {
                        ItemFacturaLibre item = (ItemFacturaLibre)lista.Children[i];


                        items++;

                        if (!(item.descuento.ToString().Equals("")))
                        {
                            totaldescuento = (totaldescuento + item.descuento);
                        }
                        else
                        {
                            totaldescuento += 0;
                        }




                        if (!(item.subtotal.ToString().Equals("")))
                        {
                            subtotal1 = (subtotal1 + item.subtotal);
                        }
                        else
                        {
                            subtotal1 += 0;
                        }

                        if (!(item.total.ToString().Equals("")))
                        {
                            total1 = (total1 + item.total);
                        }
                        else
                        {
                            total1 += 0;
                        }



                    }
                }

                subtotal = subtotal1;
                total = total1;
                lbitems.Content = (items.ToString());
                lbtotal.Content = bases.dinero(total1);
                // Tag keeps the raw number beside the formatted text shown in Content.
                lbtotal.Tag = total1;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The sender is the row that raised Eliminar; after removing it the totals are recomputed.
        /// Remaining rows keep their original indice values.
        /// </summary>
        void quitar(object sender, EventArgs e)
        {

            try
            {
                lista.Children.Remove((ItemFacturaLibre)sender);
                actualizar(sender, e);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Entry point for both the first attempt and a retry. The detail lines are cleared at the
        /// start and parametrosventa is rebuilt before sending; datosimpresion and datosproductos
        /// are filled only once the sale is accepted, and limpiar empties them after printing.
        /// </summary>
        void pagar()
        {

            detalles.Clear();
            try
            {
                // verificar returns 0 for an empty list, so this is the check that stops a sale
                // with no rows.
                if (lista.Children.Count == 0)
                {
                    bases.mensaje(2, "Ingresa un producto antes");
                }
                else
                {


                    // A quotation is never sent to the server: its print data is built here and
                    // printing starts at once.
                    if (documento == 2)
                    {
                        tipoimpresion = 3;
                        if (termica == 1)
                        {
                            // Same ten thermal header entries as the receipt path in
                            // Cargar_CertificarFin.
                            datosimpresion.Add(lbcliente.Text);
                            datosimpresion.Add(lbdireccion.Text);
                            datosimpresion.Add(lbnit.Text);

                            datosimpresion.Add(DateTime.Now.Day.ToString());
                            datosimpresion.Add(DateTime.Now.Month.ToString());
                            datosimpresion.Add(DateTime.Now.Year.ToString());
                            datosimpresion.Add(total.ToString());
                            datosimpresion.Add(Var.nombreusuario);

                            datosimpresion.Add(totaldescuento.ToString());
                            datosimpresion.Add(subtotal.ToString());

                            List<List<string>> productos = new List<List<string>>();

                            for (int i = 0; i < lista.Children.Count; i++)
                            {

                                ItemFacturaLibre item1 = (ItemFacturaLibre)lista.Children[i];

                                detalles.Add(new DetalleFactura
                                {
                                    cantidad = double.Parse(item1.lbcantidad.Text),
                                    Producto = ((item1.lbproducto.Text)),
                                    precio = double.Parse(item1.lbprecio.Text),
                                    subtotal = item1.subtotal,
                                    descuento = item1.descuento



                                });


                            }
                        }
                        else
                        {






                            // Same letter and Peldevo data as the receipt path, except
                            // formatoc.tipo is 2.
                            Cliente cliente = new Cliente();
                            cliente.cliente = lbcliente.Text;
                            cliente.direccion = lbdireccion.Text;
                            cliente.nit = lbnit.Text;
                            formatoc.cliente = cliente;



                            Certificacion cert = new Certificacion();
                            cert.guid = "";
                            cert.serie = "";
                            cert.numero = "";
                            cert.certificacion = "";
                            cert.emision = bases.fecha(true);

                            formatoc.tipo = 2;
                            formatoc.certificacion = cert;






                            datosimpresion.Add(lbcliente.Text);
                            datosimpresion.Add(lbdireccion.Text);
                            datosimpresion.Add(lbnit.Text);

                            datosimpresion.Add(DateTime.Now.Day.ToString());
                            datosimpresion.Add(DateTime.Now.Month.ToString());
                            datosimpresion.Add(DateTime.Now.Year.ToString());
                            datosimpresion.Add(total.ToString());

                            List<Item> items = new List<Item>();

                            for (int i = 0; i < lista.Children.Count; i++)
                            {

                                ItemFacturaLibre item1 = (ItemFacturaLibre)lista.Children[i];
                                List<string> items1 = new List<string>();
                                items1.Add(item1.lbcantidad.Text);
                                items1.Add(item1.lbproducto.Text);
                                items1.Add(bases.dinero(double.Parse(item1.lbprecio.Text.ToString())));
                                items1.Add(item1.lbsub.Text.ToString());
                                items1.Add(bases.dinero(item1.descuento));
                                datosproductos.Add(items1);


                                Item item2 = new Item();
                                if (item1.cmbtipo.SelectedIndex == 0)
                                {
                                    item2.tipo = "B";
                                }
                                else
                                {
                                    item2.tipo = "S";
                                }

                                item2.cantidad = int.Parse(item1.lbcantidad.Text);
                                item2.descripcion = item1.lbproducto.Text;
                                item2.unitario = double.Parse(item1.lbprecio.Text.ToString());
                                item2.descuento = item1.descuento;
                                item2.total = item1.subtotal;
                                item2.impuesto = bases.ObtenerIvaIncluidoSeguro(item2.total);
                                items.Add(item2);
                            }


                            formatoc.items = items;


                        }
                        CargarPDF.RunWorkerAsync();

                    }
                    else
                    {
                        // No lookup result or an empty NIT box falls back to the generic customer
                        // and writes it to the labels too. A customer from the CF shortcut keeps
                        // whatever name is in lbcliente; one from the NIT lookup keeps the fields
                        // it returned.
                        if (idcliente.Equals("") || lbnit.Text.Equals(""))
                        {
                            idcliente = "1";
                            nitcliente = "CF";
                            lbnit.Text = "CF";

                            nombrecliente = "Consumidor Final";
                            lbcliente.Text = "Consumidor Final";

                            direccioncliente = "Ciudad";
                            lbdireccion.Text = "Ciudad";

                            correocliente = "";
                        }
                        else
                        {
                            if (idcliente.Equals("1"))
                            {
                                idcliente = "1";
                                nitcliente = "CF";

                                nombrecliente = lbcliente.Text;

                                direccioncliente = "Ciudad";

                                correocliente = "";



                            }
                        }

                        // Uses the exact text CF, which cnit and the fallback above both write.
                        // Example: total 2500 under CF is refused, while 2499.99 goes on.
                        if (total >= 2500 && lbnit.Text.Equals("CF"))
                        {
                            bases.mensaje(2, "Las ventas mayor a Q. 2500, requieren un nit o CUI");
                        }
                        else
                        {
                            // Each parameter is a two-entry list of name and value; the value is
                            // JSON except for corpo.
                            List<string> parcorpo = new List<string>()
                            {
                                "corpo",
                                Var.corpo.ToString()
                            };

                            // Built without zero padding and reformatted by obtener_fecha before
                            // sending.
                            string fecha = DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;

                            // Only the name is Base64-encoded; the other customer fields go as
                            // plain text.
                            var par1 = new
                            {
                                idcliente = idcliente,
                                nit = nitcliente,
                                nombre = bases.Base64Encode(nombrecliente),
                                direccion = direccioncliente,
                                email = correocliente
                            };

                            List<string> parcliente = new List<string>()
                        {
                             "cliente",

                            JsonConvert.SerializeObject(par1, Formatting.Indented)
                            };
                            List<object> items = new List<object>();
                            for (int i = 0; i < lista.Children.Count; i++)
                            {
                                ItemFacturaLibre item = (ItemFacturaLibre)lista.Children[i];
                                int correlativo = i + 1;

                                string tipo = "B";
                                // Index 1 selects S; any other index, including no selection,
                                // stays B.
                                if (item.cmbtipo.SelectedIndex == 1)
                                {
                                    tipo = "S";
                                }

                                double precio = double.Parse(item.lbprecio.Text);
                                double cantidad = double.Parse(item.lbcantidad.Text);

                                // verificar only rejects an empty discount, so other non-numeric
                                // text throws here and reaches the MessageBox below.
                                double descuento = double.Parse(item.lbdescuento.Text);

                                // total1 is treated as including a 12% tax: the base is taken out
                                // with 1.12 and the tax recomputed from the rounded base. Example:
                                // price 10, quantity 3, discount 2 gives total1 28, subtotal1
                                // 25.00 and iva1 3.00.
                                double total1 = precio * cantidad;
                                total1 -= descuento;

                                double subtotal1 = Math.Round(total1 / 1.12, 2);
                                double iva1 = Math.Round(subtotal1 * 0.12, 2);

                                // Keys go to the server exactly as named here; descuento uses
                                // item.descuento rather than the parsed lbdescuento used for
                                // total1.
                                items.Add(new
                                {
                                    tipo = tipo,
                                    a = cantidad,
                                    f = item.lbproducto.Text,
                                    d = precio,
                                    b = total1,
                                    c = subtotal1,
                                    e = iva1,
                                    descuento = item.descuento,
                                    g = 0,
                                    h = 0,
                                    i = 0,
                                    j = cantidad,
                                    k = 0,
                                    n = 0,
                                    l = 0,
                                    v = 0,
                                    m = 0,
                                    o = 0
                                });
                            }

                            string parservir = JsonConvert.SerializeObject(items, Formatting.Indented);

                            if (!(parservir.Contains("[")))
                            {
                                parservir = "[" + parservir + "]";
                            }

                            int emder = 0;


                            // tipo in the request is 0 for a receipt and 1 for any other kind that
                            // reaches here; quotations never do.
                            if (documento == 3)
                            {
                                emder = 0;
                            }
                            else
                            {
                                emder = 1;
                            }

                            List<string> parmatriz = new List<string>
                            {
                                "matriz",
                                parservir
                            };

                            var par3 = new
                            {
                                idtienda = Var.idtienda,
                                descuento = totaldescuento,
                                idusuario = Var.idusuario,
                                telefono = lbtelefono.Text,
                                total = total,
                                pago = 0,
                                tipo = emder,
                                metodopago = metodo,
                                fecha = obtener_fecha(fecha),
                                efectivo = total,
                                doc = tipodoc
                                       ,
                                percepcion = "",
                                equivalencia = ""
                            };
                            List<string> pardatos = new List<string>
                            {
                                "datos",
                                JsonConvert.SerializeObject(par3, Formatting.Indented)
                            };



                            parametrosventa = new List<List<string>>();
                            parametrosventa.Add(pardatos);
                            parametrosventa.Add(parcliente);
                            parametrosventa.Add(parmatriz);
                            parametrosventa.Add(parcorpo);
                            // The progress panel is hidden again by Cargar_CertificarFin on a
                            // retry path or by Cargar_PDFFin after printing.
                            cargalista.Visibility = Visibility.Visible;
                            Certificar.RunWorkerAsync(parametrosventa);
                        }


                    }


                }




            }
            catch (Exception ex)
            {

                // Any failure while building the request, such as a number that does not parse, is
                // shown in full and neither worker is started.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Reparses the local timestamp text with DateTime.Parse under the current culture and
        /// rewrites it as date T time with two-digit parts and a fixed -06:00 offset. If parsing
        /// fails the result is an empty string, which is then sent as fecha.
        /// </summary>
        string obtener_fecha(string fecha)
        {
            string fechad = "";
            try
            {

                DateTime local = DateTime.Parse(fecha);

                fechad = local.Year + "-" + cero(local.Month) + "-" + cero(local.Day) + "T" + cero(local.Hour) + ":" + cero(local.Minute) + ":" + cero(local.Second) + "-06:00";
            }
            catch (Exception)
            {

            }



            return fechad;
        }

        /// <summary>
        /// Left-pads to two digits: 7 becomes "07", 12 stays "12".
        /// </summary>
        string cero(int v)
        {
            string valor = "";
            if (v < 10)
            {
                valor = "0" + v;
            }
            else
            {
                valor = v.ToString();
            }

            return valor;
        }

        /// <summary>
        /// verificar runs first and only a zero result opens ConfirmarVenta. The dialog's choices
        /// are copied after await returns, once it has closed, and pagar runs only when tipodoc is
        /// non-zero, so closing it with 0 leaves the sale as it was.
        /// </summary>
        private async void btpagar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int ver = verificar();
                if (ver == 0)
                {

                    ConfirmarVenta confirmar = new ConfirmarVenta();
                    confirmar.chna.Visibility = Visibility.Collapsed;
                    confirmar.lbtotal.Content = bases.dinero(total);
                    await MaterialDesignThemes.Wpf.DialogHost.Show(confirmar, "RootDialog");

                    impresora = confirmar.impresora;
                    termica = confirmar.termica;
                    documento = confirmar.tipodoc;
                    metodo = confirmar.metodopago;
                    impdes = confirmar.descuento;



                    if (documento != 0)
                    {
                        pagar();
                    }


                }
                else if (ver == 1)
                {
                    bases.mensaje(2, "Ingresa un detalle de producto");
                }
                else if (ver == 2)
                {
                    bases.mensaje(2, "Ingresa la cantidad");
                }
                else if (ver == 3)
                {
                    bases.mensaje(2, "Ingresa el precio");
                }
                else if (ver == 4)
                {
                    bases.mensaje(2, "Ingresa el descuento");
                }

            }
            catch (Exception)
            {
            }



        }

        /// <summary>
        /// Each row gets its current position as indice and reports edits and removal to actualizar
        /// and quitar.
        /// </summary>
        private void btagregar_Click(object sender, RoutedEventArgs e)
        {
            ItemFacturaLibre item = new ItemFacturaLibre();
            item.indice = lista.Children.Count;
            item.Actualizar += actualizar;
            item.Eliminar += quitar;

            lista.Children.Add(item);
        }

        /// <summary>
        /// Checks every row and keeps overwriting respuesta, so the code returned comes from the
        /// last row with a problem, and within that row the later check wins. Example: a row with
        /// no product and quantity "0" returns 2. Only the exact texts "" and "0" are rejected for
        /// quantity and price.
        /// </summary>
        int verificar()
        {
            int respuesta = 0;
            for (int i = 0; i < lista.Children.Count; i++)
            {
                ItemFacturaLibre item = (ItemFacturaLibre)lista.Children[i];
                if (item.lbproducto.Text.Equals(""))
                {
                    respuesta = 1;
                }

                if (item.lbcantidad.Text.Equals("") || item.lbcantidad.Text.Equals("0"))
                {
                    respuesta = 2;
                }
                if (item.lbprecio.Text.Equals("") || item.lbprecio.Text.Equals("0"))
                {
                    respuesta = 3;
                }

                if (item.lbdescuento.Text.Equals(""))
                {
                    respuesta = 4;
                }
            }
            return respuesta;
        }
    }
}
