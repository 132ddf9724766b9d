/*
 * Builds a credit or debit note against an invoice the user picks in a dialog, from item rows the
 * user enters, and sends it to the server. A combo box sets the note type, and each
 * ItemFacturaLibre row reports changes through Actualizar and Eliminar so the running totals stay
 * current. On payment, pagar packs the note type, user, invoice, store, Base64 JSON for the items,
 * invoice and client into a key/value list, which the Certificar worker posts to guardarnota.php.
 * On success, the PDF at the returned link is downloaded to nc.pdf. Pressing Enter in the NIT box
 * separately looks up the client through the CargarNit worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using SYNORIO.Entidades;
using SYNORIO.FacturaLibre;
using MaterialDesignThemes.Wpf;
using SYNORIO.Utilidades;

namespace SYNORIO.Notas
{
    public partial class Notas : UserControl
    {
        /// <summary>
        /// Looks up a client by NIT off the UI thread; Cargar_NitFin fills the client fields from
        /// the reply.
        /// </summary>
        BackgroundWorker CargarNit = new BackgroundWorker();
        Conexion bases = new Conexion();
        string impresora;
        N_Facturas factura;
        string prefijo = "notas/";

        string nitcliente = "";
        string idcliente = "";
        string nombrecliente = "";
        string direccioncliente = "";
        /// <summary>
        /// Note type: 0 until a type is chosen, 1 for credit, 2 otherwise; pagar refuses to send
        /// while it is 0.
        /// </summary>
        int tipo = 0;
        /// <summary>
        /// Set to 1 in UserControl_Loaded after the first row exists; until then actualizar skips
        /// summing rows.
        /// </summary>
        int cargado = 0;
        double total = 0;
        double totaldescuento = 0;
        double subtotal = 0;
        /// <summary>
        /// Separator used when the JSON strings are assembled by hand in pagar.
        /// </summary>
        string c = ",";
        public Notas()
        {
            InitializeComponent();

            CargarNit.DoWork += Cargar_NitProceso;
            CargarNit.RunWorkerCompleted += Cargar_NitFin;
            Certificar.DoWork += Cargar_CertificarProceso;
            Certificar.RunWorkerCompleted += Cargar_CertificarFin;
        }

        private void cmbtiponota_DropDownClosed(object sender, EventArgs e)
        {

            try
            {
                if (cmbtiponota.SelectedIndex > -1)
                {
                    // Any entry whose text contains "Credito" gives type 1; every other entry,
                    // such as a debit note, gives 2.
                    if(cmbtiponota.SelectedItem.ToString().Contains("Credito"))
                    {
                        tipo = 1;
                    }
                    else
                    {
                        tipo = 2;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private async void btbuscar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Buscador_notas facturas = new Buscador_notas();
                // Waits until the search dialog closes; if nothing was chosen, facturasel is null,
                // the next line throws, and the catch leaves the labels unchanged.
                await DialogHost.Show(facturas, "RootDialog");
                factura = facturas.facturasel;
                lbnit.Text = factura.Nit;
                lbcliente.Text = factura.Nombre;

            }
            catch (Exception)
            {
            }
        }

        private void btagregar_Click(object sender, RoutedEventArgs e)
        {
            ItemFacturaLibre prueba = new ItemFacturaLibre();
            // The new row's indice is the child count before it is added, so the first row gets 0.
            prueba.indice = lista.Children.Count;
            prueba.Actualizar += actualizar;
            prueba.Eliminar += quitar;
            lista.Children.Add(prueba);
        }

        private void btpagar_Click(object sender, RoutedEventArgs e)
        {
            pagar();
        }
        private void pagar()
        {
            // Returns quietly while a send is running, because RunWorkerAsync on a busy worker
            // would throw.
            if (Certificar.IsBusy)
            {
                return;
            }
            if (factura == null || factura.IdFactura == 0)
            {
                bases.mensaje(2, "Seleccione una factura");
                return;
            }
            if (tipo == 0)
            {
                bases.mensaje(2, "Seleccione el tipo de nota");
                return;
            }
            List<List<string>> enviar = new List<List<string>>();
            string texto = "[";
            // Each row becomes one JSON object in an array; for example, two rows give
            // [{...},{...}], with commas only between objects.
            for(int i=0; i<lista.Children.Count; i++)
            {
                ItemFacturaLibre dato = (ItemFacturaLibre)lista.Children[i];
                int indi = i + 1;
                string tipo = "B";
                if(dato.cmbtipo.SelectedIndex==1)
                {
                    tipo = "S";
                }
                // double.Parse reads the row text with the current culture and throws on empty or
                // non-numeric input; nothing catches it here, so the click handler stops.
                double precio = double.Parse(dato.lbprecio.Text);
                double cantidad = double.Parse(dato.lbcantidad.Text);
                double desc = double.Parse(dato.lbdescuento.Text);
                double total = precio * cantidad;
                total -= desc;
                double sub = Math.Round(total / 1.12, 2);
                double iva = Math.Round(sub * 0.12, 2);
                // Every key and value goes through p, so quotes, backslashes and line breaks in
                // the description stay valid JSON; the discount sent is the row's descuento
                // property, not its label text.
                texto += "{" + p("tipo") + ":" + p(tipo) + c + p("cantidad") + ":" + p(dato.lbcantidad.Text) + c + p("descripcion") + ":" + p(dato.lbproducto.Text) + c + p("precio") + ":" + p(precio+"") + c +p("descuento") + ":" + p(dato.descuento+"") + "}";
                if (i < lista.Children.Count - 1)
                {
                    texto += c;
                }
               
            }
            texto += "]";
            // The item array is sent Base64-encoded from its UTF-8 bytes, like the invoice and
            // client blocks below.
            byte[] b = Encoding.UTF8.GetBytes(texto);
            texto = Convert.ToBase64String(b);
            string fechaactual = DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second;
            List<string> Var1 = new List<string> { "tiponota", tipo.ToString() };
            List<string> Var2 = new List<string> { "idusuario", Var.idusuario+"" };
            List<string> Var3 = new List<string> { "idfactura", factura.IdFactura+"" };
            List<string> Var4 = new List<string> { "idfacturalibre", "0" };
            List<string> Var5 = new List<string> { "idtienda", Var.idtienda };

            List<string> Var7 = new List<string> { "matriz", texto };
            
            // The invoice block carries the selected invoice's authorization, series, number and
            // date, plus the reason typed in lbrazon.
            string json11 = "[{" + p("guid") + ":" + p(factura.Autorizacion) + c + p("serie") + ":" + p(factura.Serie) + c + p("numero") + ":" + p(factura.Numero) + c + p("fecha") + ":" + p(factura.Fecha+"") + c + p("motivo") + ":" + p(lbrazon.Text + "") + "}]";
            b = Encoding.UTF8.GetBytes(json11);
            json11 = Convert.ToBase64String(b);
            List<string> Var11 = new List<string> { "factura", json11 };

            string json2 = "[{" + p("nombre") + ":" + p(lbcliente.Text) + c + p("nit") + ":" + p(lbnit.Text) + c + p("direccion") + ":" + p(factura.Direccion) + "}]";
            b = Encoding.UTF8.GetBytes(json2);
            json2 = Convert.ToBase64String(b);
            List<string> Var9 = new List<string> { "cliente", json2 + "" };
            // The server receives the pairs in this order: tiponota, idusuario, idfactura,
            // idfacturalibre, matriz, idtienda, factura, cliente.
            enviar.Add(Var1);
            enviar.Add(Var2);
            enviar.Add(Var3);
            enviar.Add(Var4);
            enviar.Add(Var7);
            enviar.Add(Var5);
            enviar.Add(Var11);
            enviar.Add(Var9);
            cargalista.Visibility = Visibility.Visible;
            // Not reached while a previous certification is still busy.
            Certificar.RunWorkerAsync(enviar);
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this worker exists when the
        /// constructor attaches its handlers.
        /// </summary>
        BackgroundWorker Certificar = new BackgroundWorker();
        private void Cargar_CertificarProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it touches no controls; the Reader from bases.escribir
            // comes back through e.Result.
            var resultadol = bases.escribir(prefijo + "guardarnota.php", e.Argument as List<List<string>>);
            e.Result = resultadol;
        }
        private void Cargar_CertificarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If the worker threw, reading e.Result throws too, and the catch below reports
                // it.
                Reader resultado = (Reader)e.Result;
                if (resultado.Estado)
                {
                    string responsejson = resultado.Data;
                    // The reply data is wrapped in brackets so a single JSON object parses as a
                    // one-element list; its first item's Link is the PDF address.
                    List<N_Respuesta> dispositivos = JsonConvert.DeserializeObject<List<N_Respuesta>>("[" + responsejson + "]");
                    string url = dispositivos[0].Link.ToString();

                    Uri url1 = new Uri(url);
                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                        // The file name is relative, so nc.pdf is written to the process's current
                        // directory.
                        wc.DownloadFileAsync(url1, "nc.pdf");
                        wc.DownloadFileCompleted += terminado1;

                    }

                }
                else
                {
                    // A reply with Estado false hides the loading indicator and shows the shared
                    // error in the Root dialog.
                    cargalista.Visibility = Visibility.Collapsed;
                    bases.error("Root");
                }
            }
            catch (Exception)
            {
                cargalista.Visibility = Visibility.Collapsed;
                bases.error("Root");
            }
        }

        public void wc_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            
        }
        public void terminado1(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            foreach (String printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {

            }
            try
            {
                // Var.impresorasprede needs at least two entries; otherwise the indexer throws
                // before the indicator is hidden, and the message box shows the error.
                List<string> direc = Var.impresorasprede[1];
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "\\nc.pdf";
                cargalista.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        
        /// <summary>
        /// This wraps val in double quotes and escapes any embedded quote. For example, ab"c
        /// becomes "ab\"c". Backslashes, carriage returns, line feeds and tabs are escaped too;
        /// no other character is.
        /// </summary>
        string p(string val)
        {
            char comilla = '\u0022';
            string retorno = "";
            // Backslashes are escaped first, so the backslashes added for \r, \n and \t are not
            // doubled; for example, a line feed becomes \n, not \\n.
            val = val.Replace(@"\", @"\\").Replace("\r", @"\r").Replace("\n", @"\n").Replace("\t", @"\t");
            if(val.Contains(comilla))
            {
                val = val.Replace(comilla +"", @"\" + comilla);
            }
            retorno = comilla + val + comilla;
            return retorno;
        }
        private void limpiar()
        {
            // Clears the totals and client labels, then leaves one empty row wired to the same
            // handlers so entry can start again.
            total = 0;
            totaldescuento = 0;
            subtotal = 0;
            impresora = "";
            lbnit.Text = "";
            lbcliente.Text = "";
            
            lista.Children.Clear();

            ItemFacturaLibre prueba = new ItemFacturaLibre();
            prueba.indice = lista.Children.Count;
            prueba.Actualizar += actualizar;
            prueba.Eliminar += quitar;
            lista.Children.Add(prueba);
            lbnit.Focus();
        }

        private void actualizar(object sender, EventArgs e)
        {
            try
            {
                int cantidaditem = 0;
                double totalpagar = 0;
                double descuentos = 0;
                if (cargado == 1)
                {
                    // Counts every row and sums each row's descuento into the field
                    // totaldescuento, its subtotal into descuentos and its total into totalpagar.
                    for (int i = 0; i < lista.Children.Count; i++)
                    {
                        ItemFacturaLibre dato = (ItemFacturaLibre)lista.Children[i];
                        cantidaditem++;
                        if (!dato.descuento.ToString().Equals(""))
                        {

                            totaldescuento += dato.descuento;
                        }
                        else
                        {
                            totaldescuento += 0;
                        }
                        if (!dato.subtotal.ToString().Equals(""))
                        {

                            descuentos += dato.subtotal;
                        }
                        else
                        {
                            descuentos += 0;
                        }
                        if (!dato.total.ToString().Equals(""))
                        {
                            totalpagar += dato.total;
                        }
                        else
                        {
                            totalpagar += 0;
                        }
                    }
                }
                subtotal = descuentos;
                total = totalpagar;
                lbitems.Content = cantidaditem + "";
                lbtotal.Content = bases.dinero(totalpagar);
                // Tag keeps the raw number, while Content shows it formatted by bases.dinero.
                lbtotal.Tag = totalpagar;
            }
            catch (Exception)
            {
            }
        }
        private void quitar(object sender, EventArgs e)
        {
            try
            {
                // The sender is the row that raised Eliminar; totals are then recomputed from the
                // rows that remain.
                lista.Children.Remove((ItemFacturaLibre)sender);
                actualizar(sender, e);
            }
            catch (Exception)
            {
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds the first empty row before setting cargado, so the rows' update events only
            // start feeding totals after loading.
            ItemFacturaLibre prueba = new ItemFacturaLibre();
            prueba.indice = lista.Children.Count;
            prueba.Actualizar += actualizar;
            prueba.Eliminar += quitar;
            lista.Children.Add(prueba);
            cargado = 1;
            lbtotal.Content = bases.dinero(0);
        }

        private void lbnit_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void lbnit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                cnit();
            }
        }

        private void cnit()
        {
            // An empty NIT does nothing.
            if (!lbnit.Text.Equals(""))
            {
                try
                {
                    // "cf" in any letter case is the final-consumer shortcut: client id 1, fixed
                    // name, no server query.
                    if (lbnit.Text.ToLower().Equals("cf"))
                    {
                        idcliente = "1";
                        lbcliente.Text = "Consumidor Final";
                        lbnit.Text = "CF";

                    }
                    else
                    {
                        carganit.Visibility = Visibility.Visible;
                        // If a lookup is already running, RunWorkerAsync throws and the empty
                        // catch drops this request.
                        CargarNit.RunWorkerAsync(prefijo + "consultarnit.php?nit=" + lbnit.Text + "&idtienda=" + Var.idtienda);

                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void Cargar_NitProceso(object sender, DoWorkEventArgs e)
        {

            Lectura resultado = bases.read(e.Argument.ToString());
            e.Result = resultado;
        }
        private void Cargar_NitFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura resultado = (Lectura)e.Result;
                // Each returned row overwrites the client fields, so with several rows the last
                // one wins; id "0" with an empty name means the NIT was not found.
                if (resultado.Datos != null)
                {
                    for (int i = 0; i <= resultado.Datos.Count - 1; i++)
                    {
                        dynamic dato2 = JsonConvert.DeserializeObject(resultado.Datos[i].ToString());
                        idcliente = dato2["idcliente"].ToString();
                        nitcliente = dato2["nit"].ToString();
                        nombrecliente = dato2["nombre"].ToString();
                        direccioncliente = dato2["direccion"].ToString();
                        if (idcliente.Equals("0") && nombrecliente.Equals(""))
                        {
                            bases.mensaje(2, "Nit Invalido");
                        }
                        else
                        {
                            lbcliente.Text = nombrecliente;
                        }
                    }
                }
                else
                {
                    // With no data, an error is shown only when Estado is false; a successful
                    // empty reply changes nothing.
                    if (!resultado.Estado)
                    {
                        bases.error("Root");
                    }
                }
            }
            catch (Exception)
            {
            }
            // Runs after the try, so the lookup indicator is hidden even when the reply could not
            // be read.
            carganit.Visibility = Visibility.Hidden;
        }

        private void lbnit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // bases.bloqueonit receives the current text and the input event, so it can reject
            // characters before they reach the NIT box.
            bases.bloqueonit(lbnit.Text, e);
        }
    }
}
