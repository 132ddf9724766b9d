/*
 * A WPF sales screen that turns the product rows in the `lista` panel and the customer fields into
 * either a saved quote or a sale request. `pagara` validates the rows and the customer, picks the
 * document type and payment method from the checkboxes and combo box, and fills `formatoc` with
 * the customer and its invoice items. It then serializes the request into `parametrosventa` as
 * name/value pairs. A quote starts `GuardarCotizaciones`; any other document starts `CargarPago`.
 * Each BackgroundWorker's handlers are wired once in `asignacion`, from the constructor, and this
 * must happen before any worker starts. When a quote is saved, `Guardar_CotiFin` stores the
 * returned quote number and starts `CargarPDF`.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para vender.xaml
    /// </summary>

    public partial class Vender : UserControl
    {
        /// <summary>
        /// Document being built for printing and certification; `pagara` replaces it on every call,
        /// and `Guardar_CotiFin` later sets its number.
        /// </summary>
        Entidades.Clases.Documento formatoc = new Entidades.Clases.Documento();
        /// <summary>
        /// Reused across calls. When the NIT is neither empty nor "CF", `pagara` does not set
        /// idcliente, nit or cliente, so whatever values this object already holds are sent.
        /// </summary>
        Entidades.Clases.Cliente cliente = new Entidades.Clases.Cliente();
        /// <summary>
        /// Each worker gets its DoWork and RunWorkerCompleted handlers in `asignacion`. Calling
        /// RunWorkerAsync on a worker that is still busy throws InvalidOperationException.
        /// </summary>
        BackgroundWorker CargarCodigo = new BackgroundWorker();
        BackgroundWorker CargarNit = new BackgroundWorker();
        BackgroundWorker CargarPago = new BackgroundWorker();
        BackgroundWorker CargarPDF = new BackgroundWorker();
        BackgroundWorker CargarGuardado = new BackgroundWorker();
        BackgroundWorker GuardarCotizaciones = new BackgroundWorker();
        BackgroundWorker CargarCotizaciones = new BackgroundWorker();

        /// <summary>
        /// `pagara` only reads these totals: `total` for the 2500 check and all four for the sale
        /// payload.
        /// </summary>
        double total = 0;
        double totaldescuento = 0;
        double subtotal = 0;
        double totalganancia = 0;

        /// <summary>
        /// Helper used for user messages, Base64 encoding, IVA calculation, date text and the
        /// server call in `Guardar_Coti`.
        /// </summary>
        private Utilidades.Conexion bases = new Utilidades.Conexion();
        /// <summary>
        /// Prepended to endpoint names, giving for example "vender/guardarcotizacion.php".
        /// </summary>
        private string prefijo = "vender/";
        private List<List<object>> listacodigo = new List<List<object>>();
        /// <summary>
        /// Request parameters, each an inner list whose first element is the parameter name and
        /// second its value, as `pagara` builds them; `Guardar_Coti` passes the whole list to
        /// `bases.write`.
        /// </summary>
        private List<List<string>> parametrosventa = new List<List<string>>();
        private Utilidades.SQLLite bd;
        Entidades.Clases.Impresora impresora = new Entidades.Clases.Impresora();
        /** tipoimpresion
         * 0 Ticket Doble
         * 1 Ticket
         * 2 Media Carta
         * 3 Carta
         * 4 TicketT
         */
        private int tipoimpresion = 0;

        /** metodo
         * 1 Efectivo 
         * 2 Tarjeta
         * 3 Crédito
         */
        private int metodo = 0;

        /** DOCUMENTO: 
         * 1 factura
         * 2 cotización
         * 3 comprobante
         * 4 N.A.
         */
        private int documento = 0;
        /// <summary>
        /// Sent with a sale as the "idcotizacion" parameter; starts at 0.
        /// </summary>
        private int idcotizacion = 0;
        private bool cargaguardados = false;

        private string linkg = "";
        /// <summary>
        /// InitializeComponent must run first because `asignacion` and later handlers use controls
        /// and fields declared in the XAML.
        /// </summary>
        public Vender()
        {
            InitializeComponent();
            asignacion();
        }

        /// <summary>
        /// Returns true if any row has an empty quantity or discount. It checks every row without
        /// stopping early, and an empty list returns false.
        /// </summary>
        private bool valida_vacios()
        {
            bool vacio = false;
            for (int i = 0; i < lista.Children.Count; i++)
            {
                // Every child of `lista` must be a Producto; any other control makes this cast
                // throw InvalidCastException.
                Entidades.Controles.Producto item = (Entidades.Controles.Producto)lista.Children[i];
                if (string.IsNullOrEmpty(item.lbcantidad.Text))
                {
                    vacio = true;
                }

                if (string.IsNullOrEmpty(item.txtdescuento.Text))
                {
                    vacio = true;
                }
            }
            Console.WriteLine("Vacio: " + vacio.ToString());
            return vacio;
        }

        private void pagara()
        {

            // Runs first so the later int.Parse and double.Parse calls on quantity and discount
            // never see empty text. Only emptiness is checked, not whether the text is numeric.
            if (valida_vacios())
            {
                bases.mensaje(2, "Hay campos vacios, verifica los datos");
                return;
            }
            // A fresh document on each attempt, so items and tipo from an earlier try do not carry
            // over.
            formatoc = new Entidades.Clases.Documento();
            impresora.impresora = cmbimpresoraventas.Text;
            if (chtermica.IsChecked == true)
            {
                impresora.termica = true;
            }
            else
            {
                impresora.termica = false;
            }
            //Factura
            if(chcertificar.IsChecked == true)
            {
                documento = 1;
                //FEL
                if (cmbpago.SelectedIndex == 2)
                {
                    formatoc.tipo = 2;
                }
                else
                {
                    formatoc.tipo = 1;
                }
            }
            //Cotización
            if (chcotizacion.IsChecked == true)
            {
                documento = 2;
                formatoc.tipo = 4;
            }
            //Comprobante
            if (chcomprobante.IsChecked == true)
            {
                documento = 3;
                formatoc.tipo = 3;
            }
            //NA
            if (chna.IsChecked == true)
            {
                // Only documento changes here; formatoc.tipo keeps the default of the new
                // Documento.
                documento = 4;
            }
            // An empty NIT falls back to the Consumidor Final customer with id 1.
            if (lbnit.Text.Trim().Equals(""))
            {
                cliente.idcliente = 1;
                cliente.nit = "CF";
                cliente.cliente = "Consumidor Final";
                cliente.direccion = "Ciudad";
                cliente.telefono = "";
            }
            else
            {
                // The CF comparison ignores case and surrounding spaces; a CF sale still requires
                // a typed name and address.
                if (lbnit.Text.Trim().ToUpper().Equals("CF"))
                {
                    if (lbcliente.Text.Trim().Equals(""))
                    {
                        bases.mensaje(2, "Ingresa el nombre del cliente");
                        return;
                    }
                    if (lbdireccion.Text.Trim().Equals(""))
                    {
                        bases.mensaje(2, "Ingresa la dirección del cliente");
                        return;
                    }
                    cliente.idcliente = 1;
                    cliente.nit = "CF";
                    cliente.cliente = lbcliente.Text;
                }
                // The address is taken from the form for any non-empty NIT.
                cliente.direccion = lbdireccion.Text;

            }
            // Runs on every path, so the empty telefono set above is always replaced by the field
            // text.
            cliente.telefono = lbtelefono.Text;
            formatoc.cliente = cliente;

            formatoc.certificacion = new Entidades.Clases.Certificacion();
            // Maps index 0→1 (cash), 1→2 (card) and 2→3 (credit, with document code "FCAM"). Any
            // other index leaves metodo at its previous value.
            switch (cmbpago.SelectedIndex)
            {
                case 0:
                    metodo = 1;
                    break;
                case 1:
                    metodo = 2;
                    break;
                case 2:
                    metodo = 3;
                    formatoc.documento = "FCAM";
                    break;
                default:
                    break;
            }
            // Checked after the customer validation, so customer messages appear before this one.
            // An empty list passes `valida_vacios` and is caught here.
            if (lista.Children.Count == 0)
            {
                bases.mensaje(2, "Ingresa un producto antes");
                return;
            }

            formatoc.certificacion.montoabono = txtabono.Text;
            // Empty or non-numeric days text leaves `dias` at 0, making the due date today. For
            // example, "15" gives today plus 15 days in yyyy-MM-dd form.
            int dias = 0;
            try
            {
                if (!txtdias.Text.Equals(""))
                {
                    string td = txtdias.Text.Trim();
                    dias = int.Parse(td);
                }
            }
            catch (Exception)
            {
            }
            DateTime fechaActual = DateTime.Now;
            DateTime nuevafecha = fechaActual.AddDays(dias);
            formatoc.certificacion.fechaabono = nuevafecha.ToString("yyyy-MM-dd");

            //CARGANDO LOS DATOS PARA SER ENVIADOS
            List<string> data = new List<string>() { "cliente" };
            List<string> idmat = new List<string>() { "matriz" };
            // Only the customer name is Base64-encoded; the id, nit and address are sent as plain
            // text.
            var datacliente = new
            {
                idcliente = cliente.idcliente,
                nit = cliente.nit,
                cliente = bases.Base64Encode(cliente.cliente),
                direccion = cliente.direccion,
                mensaje = ""
            };
            // `data` becomes the pair ["cliente", JSON of the customer].
            data.Add(JsonConvert.SerializeObject(datacliente, Formatting.Indented));
            //agregar los items, es un objeto dinamico
            formatoc.items = new List<Entidades.Clases.Item>();
            // Quote branch: tipoimpresion 3 selects the Carta layout listed in the comment above.
            if (documento == 2)
            {
                tipoimpresion = 3;

                List<object> listac = new List<object>();
                for (int i = 0; i < lista.Children.Count; i++)
                {
                    Entidades.Controles.Producto item = (Entidades.Controles.Producto)lista.Children[i];

                    // The row sent to the server for a quote: inventory id, quantity text,
                    // presentation id and discount text.
                    listac.Add(new { id = item.producto.idinventario, cantidad = item.lbcantidad.Text, idprecio = item.producto.Prese.idpresentacion.ToString(), descuento = item.txtdescuento.Text });

                    Entidades.Clases.Item items = new Entidades.Clases.Item();
                    items.tipo = "B";
                    // The quantity text must be a whole number, because int.Parse throws on text
                    // such as "1.5".
                    items.cantidad = int.Parse(item.lbcantidad.Text);
                    items.peso = 0;
                    items.unitario = item.producto.Prese.precio;
                    items.descuento = double.Parse(item.txtdescuento.Text);
                    items.total = item.producto.Subtotal;
                    items.impuesto = bases.ObtenerIvaIncluidoSeguro(item.producto.Subtotal);
                    items.omitir = item.producto.omitido;
                    string datos = item.producto.Impresion;
                    items.descripcion = datos;
                    formatoc.items.Add(items);
                }

                // Wrapped in brackets if the text lacks one, so the "matriz" value is sent as a
                // JSON array.
                string opj = JsonConvert.SerializeObject(listac, Formatting.Indented);
                if (!opj.Contains("["))
                {
                    idmat.Add("[" + opj + "]");
                }
                else
                {
                    idmat.Add(opj);
                }

                // Cleared so the quote request holds exactly three pairs: cliente, matriz and
                // idusuario.
                parametrosventa.Clear();
                parametrosventa.Add(data);
                parametrosventa.Add(idmat);
                parametrosventa.Add(new List<string>() { "idusuario", Var.idusuario.ToString() });
                cargalista.Visibility = Visibility.Visible;
                // The flow continues in `Guardar_Coti` on the worker thread and then in
                // `Guardar_CotiFin`.
                GuardarCotizaciones.RunWorkerAsync();
            }
            else
            {
                // An invoice (documento 1) of 2500 or more needs a real NIT. For example, a total
                // of 2600 with NIT "cf" shows the message and stops.
                if (total >= 2500 && (lbnit.Text.Trim().Equals("") || lbnit.Text.Trim().ToUpper().Equals("CF")) && documento == 1)
                {
                    bases.mensaje(2, "Las ventas mayor a Q. 2500, requieren un nit o CUI");
                    return;
                }
                //agregar datos a inventario
                List<object> listac = new List<object>();
                // Starts true and becomes false as soon as any row has idexento 0. If every row is
                // exempt, the document is switched to comprobante below.
                bool exentos = true;
                double bmontopro = 0;
                double bmontoser = 0;
                string tdoc = documento.ToString();
                List<string> datacliente2 = new List<string>() { "cliente", JsonConvert.SerializeObject(datacliente, Formatting.Indented) };
                for (int i = 0; i < lista.Children.Count; i++)
                {
                    Entidades.Controles.Producto item = (Entidades.Controles.Producto)lista.Children[i];

                    string codigo = "B";
                    string cantidad;
                    string producto;
                    string precio;
                    string general;
                    string sincf;
                    string ganancia;
                    string descuento;
                    string id;
                    string compra;
                    string idprecio;
                    string tienda;
                    int stock = item.producto.stock;
                    int cantidad1 = item.producto.cantidad1;
                    int cantidad2 = item.producto.cantidad2;

                    int cantidadpro = 0;
                    int cantidadser = 0;
                    int idexento = 0;
                    cantidad = item.lbcantidad.Text;
                    producto = item.lbproducto.Text;
                    precio = item.producto.Prese.preciosel.ToString();
                    double totalvet = double.Parse(cantidad) * item.producto.Prese.preciosel;
                    general = totalvet.ToString();
                    id = item.producto.idproducto + "";
                    compra = item.producto.compra.ToString();
                    idprecio = item.producto.Prese.idpresentacion.ToString();
                    // Quantity in base units: units times presentation size. For example, 3 boxes
                    // of 12 gives 36.
                    int cantpro = item.producto.cantidad * item.producto.Prese.cantidad;

                    // Splits the base units into the cantidadpro and cantidadser buckets. If
                    // Var.cantidad2 is 0, everything goes to cantidadpro. Otherwise, when the
                    // product's cantidad2 is above 0, up to cantidad2 units go to cantidadser and
                    // the row is marked omitted and exempt. For example, cantpro 36 with cantidad2
                    // 10 gives 26 and 10.
                    if (Var.cantidad2 == 0)
                    {
                        cantidadpro = cantpro;
                        cantidadser = 0;
                        item.producto.omitido = false;
                        idexento = 0;
                    }
                    else
                    {
                        if (cantidad2 > 0)
                        {
                            if (cantpro <= cantidad2)
                            {
                                cantidadpro = 0;
                                cantidadser = cantpro;
                                item.producto.omitido = true;
                                idexento = 1;
                            }
                            else
                            {
                                int diferencia = cantpro - cantidad2;
                                cantidadpro = diferencia;
                                cantidadser = cantidad2;
                                item.producto.omitido = true;
                                idexento = 1;
                            }
                        }
                        else
                        {
                            cantidadpro = cantpro;
                            cantidadser = 0;
                            item.producto.omitido = false;
                            idexento = 0;
                        }
                    }

                    if (idexento == 0)
                    {
                        exentos = false;
                    }

                    // Each bucket's count is multiplied by the selected price. Continuing the
                    // example with a price of 5: 26 × 5 = 130 and 10 × 5 = 50.
                    bmontopro += cantidadpro * double.Parse(precio);
                    bmontoser += cantidadser * double.Parse(precio);

                    // The discount is per unit, so it is multiplied by the quantity: 2.5 × 4 gives
                    // "10".
                    descuento = double.Parse(item.txtdescuento.Text) * int.Parse(item.lbcantidad.Text) + "";

                    // tienda is "1" when the base units needed exceed the product's stock, and "0"
                    // otherwise.
                    if (cantpro > stock)
                    {
                        tienda = "1";
                    }
                    else
                    {
                        tienda = "0";
                    }
                    string idinventario = item.producto.idinventario + "";

                    // The discounted total includes 12% IVA. Dividing by 1.12 gives the net
                    // amount, and 12% of the net is the tax portion. For example, 112 gives sinc
                    // 100 and ganan 12, each rounded to 2 decimals.
                    double totalcf = totalvet - double.Parse(descuento);
                    double sinc = totalcf / 1.12;
                    double ganan = (sinc) * 0.12;

                    sinc = Math.Round(sinc, 2);
                    ganan = Math.Round(ganan, 2);

                    sincf = sinc + "";
                    ganancia = ganan + "";

                    // omitido carries the 0/1 exempt flag computed above, and exento is copied
                    // from the product.
                    listac.Add(new { codigo, cantidad, producto, precio, general, sincf, ganancia, descuento, id, compra, idprecio, cantidadpro, tienda, cantidad1, idinventario, cantidadser, cantidad2, omitido = idexento, exento = item.producto.exento });

                    //ITEMS DE LA FACTURA EN LA API
                    Entidades.Clases.Item items = new Entidades.Clases.Item();
                    items.tipo = "B";
                    items.cantidad = int.Parse(item.lbcantidad.Text);
                    items.peso = 0;
                    items.unitario = item.producto.Prese.precio;
                    items.descuento = double.Parse(item.txtdescuento.Text);
                    items.total = item.producto.Subtotal;
                    items.impuesto = bases.ObtenerIvaIncluidoSeguro(item.producto.Subtotal);
                    items.omitir = item.producto.omitido;
                    string datos = item.producto.Impresion;
                    items.descripcion = datos;
                    formatoc.items.Add(items);
                }

                string lk = JsonConvert.SerializeObject(listac, Formatting.Indented);

                if (!lk.Contains("["))
                {
                    lk = "[" + lk + "]";
                }
                List<string> datainv = new List<string>() { "matriz", lk };
                // Overwrites the documento field, so the switch to comprobante also remains as the
                // starting value for the next call.
                if (exentos)
                {
                    documento = 3;
                    formatoc.tipo = documento;
                    tdoc = documento + "";
                }

                // Sale header sent as the "datos" pair, using the stored totals and the due date
                // and amount prepared above.
                var datosventa = new
                {
                    tienda = Var.idtienda,
                    descuento = totaldescuento,
                    idusuario = Var.idusuario,
                    nit = lbtelefono.Text.ToString(),
                    total = total,
                    totalganancia = totalganancia,
                    documento = tdoc,
                    metodo = metodo,
                    fecha = obtener_fecha(),
                    montopro = bmontopro,
                    montoser = bmontoser,
                    documento2 = formatoc.documento,
                    fechaab = formatoc.certificacion.fechaabono,
                    montoab = formatoc.certificacion.montoabono
                };

                List<string> parametrosventa2 = new List<string>() { "datos", JsonConvert.SerializeObject(datosventa, Formatting.Indented) };

                parametrosventa.Add(parametrosventa2);
                parametrosventa.Add(datacliente2);
                parametrosventa.Add(datainv);
                parametrosventa.Add(new List<string>() { "corpo", Var.corpo.ToString() });
                parametrosventa.Add(new List<string>() { "idcotizacion", idcotizacion.ToString() });

                cargalista.Visibility = Visibility.Visible;
                // The flow continues in `Cargar_PagoFin` after the worker's DoWork handler sends
                // the request.
                CargarPago.RunWorkerAsync();
            }


        }

        /// <summary>
        /// Wires each worker to its DoWork and RunWorkerCompleted handlers. Running this twice
        /// would subscribe each handler twice, so the constructor calls it only once.
        /// </summary>
        private void asignacion()
        {
            CargarCodigo.DoWork += Cargar_CodigoProceso;
            CargarCodigo.RunWorkerCompleted += Cargar_CodigoFin;
            CargarNit.DoWork += Cargar_NitProceso;
            CargarNit.RunWorkerCompleted += Cargar_NitFin;
            CargarPago.DoWork += Cargar_PagoProceso;
            CargarPago.RunWorkerCompleted += Cargar_PagoFin;
            CargarPDF.DoWork += Cargar_PDFProceso;
            CargarPDF.RunWorkerCompleted += Cargar_PDFFin;
            CargarGuardado.DoWork += Cargar_GuardadoProceso;
            CargarGuardado.RunWorkerCompleted += Cargar_GuardadoFin;
            CargarCotizaciones.DoWork += Cargar_CotizacionProceso;
            CargarCotizaciones.RunWorkerCompleted += Cargar_CotizacionFin;
            GuardarCotizaciones.DoWork += Guardar_Coti;
            GuardarCotizaciones.RunWorkerCompleted += Guardar_CotiFin;
        }
        /// <summary>
        /// Runs on the worker thread and reads only `parametrosventa`, which `pagara` filled before
        /// starting it. Its result reaches `Guardar_CotiFin` through e.Result.
        /// </summary>
        private void Guardar_Coti(object sender, DoWorkEventArgs e)
        {
            Entidades.Lectura lectura = bases.write((prefijo + "guardarcotizacion.php"), parametrosventa);
            e.Result = lectura;
        }
        /// <summary>
        /// The loading indicator is hidden and a message is shown when the server returns no data. Otherwise the
        /// first returned record supplies the quote number, and then PDF generation starts with
        /// argument 0.
        /// </summary>
        private void Guardar_CotiFin(object sender, RunWorkerCompletedEventArgs e)
        {
            Entidades.Lectura lectura = (Entidades.Lectura)e.Result;
            if (lectura == null || lectura.Datos == null || !lectura.Datos.Any())
            {
                cargalista.Visibility = Visibility.Collapsed;
                bases.mensaje(2, "No se pudo guardar la cotización");
                return;
            }
            if (lectura.Datos != null)
            {
                // Only the first returned record is read, and it must contain an "idcotizacion"
                // field. The emission date comes from `bases.fecha(true)`.
                dynamic datos = JsonConvert.DeserializeObject(lectura.Datos[0].ToString());
                formatoc.certificacion.emision = bases.fecha(true);
                formatoc.numero = datos["idcotizacion"].ToString();
                // The 0 is delivered to the PDF worker's DoWork handler as e.Argument.
                CargarPDF.RunWorkerAsync(0);
            }
        }


    }
}
