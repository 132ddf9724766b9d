/*
 * Shows one order's header fields and its detail lines, and reprints the order on a chosen
 * printer. On load it fills the printer list, preselects a default printer and starts a worker
 * that fetches the order's lines from the server; when it finishes, the lines go into the grid and
 * into `productos`. Reprinting builds a `Documento` from the order and `productos` on the UI
 * thread and stores it and the printer name in fields. A second worker then writes a QR image and
 * passes both fields to `Max.generar`, so items appear only once the detail load has filled
 * `productos`.
 */
using Newtonsoft.Json;
using SYNORIO.Entidades.Clases;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Drawing;
using QRCoder;
using System.Drawing.Imaging;
using SYNORIO.Formatos;
using SYNORIO.Entidades;


namespace SYNORIO.Informes.PVentas
{
    /// <summary>
    /// Interaction logic for DetallePedido.xaml
    /// </summary>
    public partial class DetallePedido : UserControl
    {
        /// <summary>
        /// Rebuilt on each reprint click and then read by the PDF worker on its background thread.
        /// </summary>
        private Documento formatoc = new Documento();
        private BackgroundWorker Cargar = new BackgroundWorker();
        private Conexion bases = new Conexion();
        private String prefijo = "informes/pedidos/";
        /// <summary>
        /// The report row passed in; it supplies the header labels, the query id and every field of
        /// the reprinted document.
        /// </summary>
        private InformePedidos pedido;
        private BackgroundWorker CargarPDF = new BackgroundWorker();
        /// <summary>
        /// Copied from the combo box on the UI thread, because WPF controls cannot be read from the
        /// worker thread that prints.
        /// </summary>
        private String impresora = "";
        /// <summary>
        /// Empty until the detail load completes; the reprint turns whatever it holds at click time
        /// into the document items.
        /// </summary>
        private List<Entidades.Clases.DetallePedido> productos = new List<Entidades.Clases.DetallePedido>();

        public DetallePedido(InformePedidos pedido)
        {
            InitializeComponent();
            this.pedido = pedido;
            this.Cargar.DoWork += new DoWorkEventHandler(this.Cargar_CargarProceso);
            this.Cargar.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Cargar_CargarFin);
            this.CargarPDF.DoWork += new DoWorkEventHandler(this.Cargar_PDFProceso);
            this.CargarPDF.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Cargar_PDFFin);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (String printer in PrinterSettings.InstalledPrinters)
            {
                cmbimpresoraventas.Items.Add(printer);
            }

            // The first entry of the first list of default printers becomes the combo text,
            // selecting it if it matches an installed printer name.
            List<String> primpresoras = Var.impresorasprede[0];

            cmbimpresoraventas.Text = primpresoras[0];

            // The query carries category, order id and brand, for example categoria=2,
            // idpedido=15, marca=1 gives
            // "informes/pedidos/cargar_detallespedido.php?categoria=2&idpedido=15&marca=1". The
            // labels below come from the in-memory order, not from this request.
            Cargar.RunWorkerAsync(prefijo + "cargar_detallespedido.php?categoria=" +Var.categoria.ToString()+"&idpedido="+ this.pedido.idpedido.ToString()+"&marca="+Var.marca.ToString());

            this.lbcliente.Content = pedido.cliente;
            this.lbnit.Content = pedido.nit;
            this.lbdireccion.Content = pedido.direccion;
            this.lbreferencia.Content = pedido.referencia;
            this.lbtelefono.Content = pedido.telefono;
            this.lbcerti.Content = pedido.autorizacion;
            this.lbnumero.Content = pedido.numero;
            this.lbserie.Content = pedido.serie;
            this.lbfecha.Content = pedido.Fecha;
            this.lbdespachado.Content = pedido.Despachado;
            // Amount label is `Var.moneda`, a space, then `monto` in default number format.
            this.lbmonto.Content = Var.moneda+" " + pedido.monto.ToString();
            this.lbfechaentrega.Content = pedido.fechaentrega;
            this.lbvendedor.Content = pedido.vendedor;
            this.lbdespachador.Content = pedido.despachador;
            this.lbrepartidor.Content = pedido.repartidor;
        }

        /// <summary>
        /// Runs on the worker thread and hands the server reply back through e.Result for the
        /// completion handler.
        /// </summary>
        private void Cargar_CargarProceso(object sender, DoWorkEventArgs e)
        {
            Reader respuesta = bases.leer(e.Argument.ToString());
            e.Result = respuesta;
        }
        private void Cargar_CargarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If the worker threw, reading e.Result throws here and the catch absorbs it,
                // leaving the grid as it was.
                Reader respuesta = (Reader)e.Result;
                if (respuesta.Estado)
                {
                    // `Data` is a JSON array of detail lines; the field is replaced, so the grid
                    // and later reprints share this new list.
                    this.productos = JsonConvert.DeserializeObject<List<Entidades.Clases.DetallePedido>>(respuesta.Data);
                    this.grddetalles.ItemsSource = productos;
                }
            }
            catch (Exception r)
            {

            }
            // Outside the try, so the spinner hides whether the load worked, returned a failed
            // `Estado` or threw.
            this.carga.Visibility = Visibility.Collapsed;
        }

        private void btreimprimir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.carga.Visibility = Visibility.Visible;

                formatoc = new Documento();

                if (pedido.autorizacion != null)
                {
                    if (!pedido.autorizacion.Equals(""))
                    {
                        formatoc.tipo = 1;
                    }
                    else
                    {
                        formatoc.tipo = 3;
                    }
                }

                formatoc.tipo = 1;

                // The client block of the printed document is rebuilt from the order's own fields.
                Cliente cliente = new Cliente();
                cliente.cliente = pedido.cliente;
                cliente.nit = pedido.nit;
                cliente.idcliente = pedido.idcliente;
                cliente.direccion = pedido.direccion;
                cliente.telefono = pedido.telefono;
                cliente.referencia = pedido.referencia;
                cliente.tienda = pedido.tienda;

                formatoc.cliente = cliente;

                Certificacion certificacion = new Certificacion();
                certificacion.guid = pedido.autorizacion;
                certificacion.serie = pedido.serie;
                certificacion.numero = pedido.numero;
                // Both the emission and certification slots take the order's certification date.
                certificacion.emision = pedido.fechacertificacion;
                certificacion.certificacion = pedido.fechacertificacion;

                formatoc.certificacion = certificacion;

                List<Item> items = new List<Item>();

                foreach (var p in this.productos)
                {
                    // Each detail line becomes a type "B" item; description joins product and
                    // presentation, so "Rice" and "1 lb" give "Rice 1 lb". `Subtotal` is text
                    // parsed as a double, and a non-numeric value throws, leaving this method
                    // before the PDF worker starts.
                    items.Add(new Item()
                    {
                        tipo = "B",
                        cantidad = p.cantidad,
                        peso = p.peso,
                        descripcion = p.ProductoFormateado + " " + p.presentacion,
                        unitario = p.precio,
                        descuento = p.descuento,
                        total = double.Parse(p.Subtotal),
                        omitir = false,
                    });
                }

                formatoc.items = items;

                // Captured here so the worker uses the printer shown at click time.
                this.impresora = cmbimpresoraventas.Text;

                this.carga.Visibility = Visibility.Visible;
                CargarPDF.RunWorkerAsync();
            }
            catch (Exception r) { }
        }
        private void Cargar_PDFProceso(object sender, DoWorkEventArgs e)
        {
            // Verification address built from the certification guid, the configured issuer NIT,
            // the receiver NIT and the order amount; it becomes the QR payload.
            String url = "https://felpub.c.sat.gob.gt/verificador-web/publico/vistas/verificacionDte.jsf?tipo=autorizacion&numero=" + this.formatoc.certificacion.guid + "&emisor=" + Var.nitemisor + "&receptor=" + this.formatoc.cliente.nit + "&monto=" + this.pedido.monto.ToString();
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // Lowest error-correction level; GetGraphic(20) draws each QR module as 20 by 20
            // pixels.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.L);
            QRCode qrCode = new QRCode(qrCodeData);
            Bitmap qrCodeImage = qrCode.GetGraphic(20);

            // Written as qr.png in the application folder, replacing any earlier file;
            // `Max.generar` is given that file name.
            qrCodeImage.Save(AppDomain.CurrentDomain.BaseDirectory + "\\qr.png", ImageFormat.Png);
            Max formato = new Max();
            formato.generar(this.impresora, this.formatoc, "qr.png");

            e.Result = e.Argument;
        }

        private void Cargar_PDFFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once printing returns, so it can touch controls.
            this.carga.Visibility = Visibility.Collapsed;
            bases.mensajelibre(1, "Reimpresion Existosa", "Deta");
        }
    }
}
