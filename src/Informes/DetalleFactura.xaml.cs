/*
 * Shows one invoice's detail in a WPF control and keeps server reads off the UI thread with one
 * BackgroundWorker per action. Each shown DoWork handler passes its argument, a request path
 * string, to bases.read and stores the returned Lectura as the result. The matching completed
 * handler then runs on the UI thread, updates controls from that Lectura and hides its loading
 * indicator. On load the control starts the detail request for idfactura, so callers must set
 * idfactura and fecha before the control is loaded.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using QRCoder;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SYNORIO.Informes
{
    public partial class DetalleFactura : UserControl
    {
        public string d;
        private SYNORIO.Entidades.Clases.Documento formatoc = new SYNORIO.Entidades.Clases.Documento();
        /// <summary>
        /// Started elsewhere; its completed handler hands the Lectura to llenarbusqueda.
        /// </summary>
        private BackgroundWorker Cargar = new BackgroundWorker();
        private BackgroundWorker CargarPDF = new BackgroundWorker();
        private BackgroundWorker AnularFel = new BackgroundWorker();

        private BackgroundWorker AnularFactura = new BackgroundWorker();
        private BackgroundWorker AnularItems = new BackgroundWorker();
        private BackgroundWorker CargarDetalle = new BackgroundWorker();
        private BackgroundWorker Certificar = new BackgroundWorker();
        private BackgroundWorker CargarNit = new BackgroundWorker();
        private BackgroundWorker Reenviar = new BackgroundWorker();
        private Conexion bases = new Conexion();
        private List<string> datosimpresion = new List<string>();
        private List<string> predeprinter = new List<string>();
        private List<List<string>> datosproductos = new List<List<string>>();
        private double montoto = 0;
        private double totaldescuento = 0;
        private string correo = "";

        /// <summary>
        /// Relative endpoint prefix, so the detail request for invoice 15 becomes
        /// "informes/detallefactura.php?idfactura=15".
        /// </summary>
        private string prefijo = "informes/";
        private string impresora = "";
        private int tipoimpresion = 0;
        private int tipoanulacion = 0;
        private int metodo = 0;
        private int docu = 0;
        private int idcliente = 0;
        private int estado = 0;
        private int termica = 0;
        private int impdes = 0;

        private bool cer = false;
        public bool cambios = false;
        private List<SYNORIO.Entidades.DetalleFactura> detalles = new List<SYNORIO.Entidades.DetalleFactura>();


        private DateTime fechafactura;
        /// <summary>
        /// Read in UserControl_Loaded to build the detail query; with the default "0" the request
        /// asks for invoice 0.
        /// </summary>
        public string idfactura = "0";
        /// <summary>
        /// Parsed into fechafactura on load; text that does not parse leaves fechafactura at
        /// default(DateTime).
        /// </summary>
        public string fecha = "";
        public string fechacertificacion = "";
        private bool doble = false;

        /// <summary>
        /// Wires every worker once; each runs only when started with RunWorkerAsync, and the read
        /// handlers expect a request path as the argument.
        /// </summary>
        public DetalleFactura()
        {
            InitializeComponent();
            Cargar.DoWork += new DoWorkEventHandler(Cargar_CargarProceso);
            Cargar.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_CargarFin);
            CargarDetalle.DoWork += new DoWorkEventHandler(Cargar_CargarDetalleProceso);
            CargarDetalle.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_CargarDetalleFin);
            CargarPDF.DoWork += new DoWorkEventHandler(Cargar_PDFProceso);
            CargarPDF.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_PDFFin);
            AnularFel.DoWork += new DoWorkEventHandler(Cargar_AnularFELProceso);
            AnularFel.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_AnularFELFin);

            AnularFactura.DoWork += new DoWorkEventHandler(Cargar_AnularFacturaProceso);
            AnularFactura.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_AnularFacturaFin);
            AnularItems.DoWork += new DoWorkEventHandler(Cargar_ItemsProceso);
            AnularItems.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_ItemsFin);
            Certificar.DoWork += new DoWorkEventHandler(Cargar_CertificarProceso);
            Certificar.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_CertificarFin);

            CargarNit.DoWork += new DoWorkEventHandler(Cargar_NitProceso);
            CargarNit.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_NitFin);

            Reenviar.DoWork += new DoWorkEventHandler(ReenviarProceso);
            Reenviar.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReenviarFin);
        }

        /// <summary>
        /// Runs on a worker thread; an exception thrown by bases.read reaches ReenviarFin as
        /// e.Error instead of crashing the UI.
        /// </summary>
        private void ReenviarProceso(object sender, DoWorkEventArgs e)
        {
            Lectura l = bases.read(e.Argument.ToString());
            e.Result = l;
        }

        /// <summary>
        /// Reports the document as sent only when the read finished without an error and with a
        /// true Estado; otherwise an error is shown.
        /// </summary>
        private void ReenviarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // The Error test must come first, because reading Result of a run that failed throws
            // rather than returning null.
            if (e.Error != null || e.Result == null || !((Lectura)e.Result).Estado)
            {
                bases.error("Deta");
            }
            else
            {
                bases.mensajelibre(1, "Documento Enviado", "Deta");
            }
            // Hidden on both outcomes, so the indicator never stays visible after a resend.
            this.cargalista.Visibility = Visibility.Hidden;
        }

        private void Cargar_NitProceso(object sender, DoWorkEventArgs e)
        {
            Lectura l = bases.read(e.Argument.ToString());
            e.Result = l;
        }
        private void Cargar_NitFin(object sender, RunWorkerCompletedEventArgs e)
        {
            Lectura l = (Lectura)e.Result;
            if (l.Datos != null)
            {
                // Each row overwrites idcliente and the text boxes, so when several rows come back
                // the last one wins.
                for (int i = 0; i <= l.Datos.Count - 1; i++)
                {
                    dynamic item = JsonConvert.DeserializeObject(l.Datos[i].ToString());
                    idcliente = int.Parse(item["idcliente"].ToString());
                    string nombre = item["nombre"].ToString();
                    // A row with id 0 and an empty name is an unknown NIT; idcliente is still left
                    // at 0, but the name and address boxes keep their earlier text.
                    if (idcliente == 0 && nombre.Equals(""))
                    {
                        bases.mensaje(2, "Nit Invalido");
                    }
                    else
                    {
                        this.txtcliente.Text = nombre;
                        this.txtdireccion.Text = item["direccion"].ToString();
                    }
                }
            }
            else
            {
                // An error appears only when Datos is null and Estado is false; null Datos with a
                // true Estado just hides the indicator.
                if (!l.Estado)
                {
                    bases.error("Root");
                }
            }
            this.carganit.Visibility = Visibility.Hidden;

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Entry 0 of the stored printer settings holds the printer name at index 0 and a
            // thermal flag at index 1.
            predeprinter = Var.impresorasprede[0];
            // Started before the rest of the setup, so the detail request runs while the date
            // picker and printer list are filled.
            CargarDetalle.RunWorkerAsync(prefijo + "detallefactura.php?idfactura=" + idfactura);
            try
            {
                // A malformed fecha is swallowed by the empty catch and does not stop loading.
                fechafactura = DateTime.Parse(fecha);
            }
            catch (Exception)
            {


            }

            // Spanish (Guatemala) formatting for the date picker's month and day names.
            var cultureEs = XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = cultureEs;
            DateTime Hoy = DateTime.Today;
            dpfecha.SelectedDate = Hoy;
            // Dates more than five days before today cannot be picked; today itself is
            // preselected.
            dpfecha.DisplayDateStart = Hoy.AddDays(-5);
            // This loop variable hides the impresora field inside the loop; the field is not
            // changed.
            foreach (string impresora in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                cmbimpresoraventas.Items.Add(impresora);
            }
            List<string> impint = Var.impresorasprede[0];
            cmbimpresoraventas.Text = impint[0];
            // Only the exact string "1" ticks the thermal checkbox; any other value leaves it as
            // set in the markup.
            if (impint[1].Equals("1"))
            {
                chtermica.IsChecked = true;
            }

            // When Var.corpo is 0 the send group is collapsed, so it takes no layout space.
            if (Var.corpo == 0)
            {
                grenviar.Visibility = Visibility.Collapsed;
            }
        }
        private void Cargar_CargarProceso(object sender, DoWorkEventArgs e)
        {
            Lectura l = bases.read(e.Argument.ToString());
            e.Result = l;
        }
        private void Cargar_CargarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // The cast throws if the read failed, because reading Result of a failed run rethrows
            // its error.
            Lectura l = (Lectura)e.Result;
            llenarbusqueda(l);
        }

    }
}
