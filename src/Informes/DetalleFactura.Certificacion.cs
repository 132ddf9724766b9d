/*
 * Finishes the voiding of invoice items and certifies whatever remains. Background workers post
 * the parameter lists to the server, and their completion handlers either report success or ask
 * whether the unchecked items should be certified. certificar collects the active, unchecked rows
 * into an item matrix with client and header data and starts the Certificar worker.
 * Cargar_CertificarFin then shows the returned certification, series and number, and outside corpo
 * 1 it writes a QR image, queues print data and starts CargarPDF. The fields montoto,
 * totaldescuento, cer and cambios carry state between these steps, so certificar must set the
 * totals before its completion handler prints them.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Stiky;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SYNORIO.Informes
{
    public partial class DetalleFactura : UserControl
    {
        /// <summary>
        /// Completion handler for the worker that voids the whole invoice. On a non-null result it
        /// hides the loading list and, unless cer is set, shows the success message and sets
        /// cambios to mark that data changed. A null result does nothing, and an exception returns
        /// quietly with the indicator still shown.
        /// </summary>
        private void Cargar_AnularFacturaFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura res = (Lectura)e.Result;
                if (res != null)
                {
                    cargalista.Visibility = Visibility.Collapsed;
                    if (!cer)
                    {
                        bases.mensajelibre(1, "Anulacion Exitosa", "Deta");
                        cambios = true;
                    }
                }
            }
            catch (Exception ex)
            {

                return;
            }
        }
        /// <summary>
        /// Runs on the worker thread and posts the parameter list to anularitems.php under prefijo.
        /// The returned Lectura becomes e.Result for Cargar_ItemsFin.
        /// </summary>
        private void Cargar_ItemsProceso(object sender, DoWorkEventArgs e)
        {
            Lectura res = bases.write(prefijo + "anularitems.php", (List<List<string>>)e.Argument);
            e.Result = res;
        }
        /// <summary>
        /// Runs after items are voided. A blank certification label means the invoice was never
        /// certified, so the process ends here. Otherwise solicitar_emision decides whether the
        /// remaining items need a new certification.
        /// </summary>
        private void Cargar_ItemsFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura res = (Lectura)e.Result;
                if (res != null)
                {
                    // Trim makes a label holding only spaces count as uncertified.
                    if (lbcerti.Content.ToString().Trim().Equals(""))
                    {
                        cargalista.Visibility = Visibility.Collapsed;
                        cambios = true;
                        bases.mensajelibre(1, "Anulacion Exitosa", "Deta");
                    }
                    else
                    {
                        solicitar_emision();
                    }
                }

            }
            catch (Exception ex)
            {

                return;
            }
        }

        /// <summary>
        /// Declared async void so it can await the confirmation dialog from the UI thread. It
        /// counts the rows still kept on the invoice before asking anything.
        /// </summary>
        private async void solicitar_emision()
        {
            try
            {
                int tam = 0;
                // Only rows whose checkbox is exactly false are counted. A null IsChecked fails
                // the comparison with false and is skipped.
                for (int o = 0; o < lista.Children.Count; o++)
                {
                    ElementoFactura elemento = (ElementoFactura)lista.Children[o];

                    if (elemento.chsel.IsChecked == false)
                    {
                        tam++;
                    }
                }
                // With no unchecked rows, every item was voided and nothing is left to certify, so
                // success is reported at once.
                if (tam > 0)
                {
                    Mensaje ventana = new Mensaje(3, "Deseas Certificar los items restantes");
                    // Execution resumes after the dialog closes, and certificar runs only when the
                    // user answers 1; any other answer ends with the void alone.
                    await DialogHost.Show(ventana, "DetaDialog");
                    if (ventana.respuesta == 1)
                    {
                        certificar(false);
                    }
                    else
                    {
                        cargalista.Visibility = Visibility.Collapsed;
                        bases.mensajelibre(1, "Anulacion Exitosa", "Deta");
                    }
                }
                else
                {
                    cargalista.Visibility = Visibility.Collapsed;
                    bases.mensajelibre(1, "Anulacion Exitosa", "Deta");
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Builds and sends the certification request. Each row whose checkbox is false and whose
        /// state label reads "Activo" becomes one BodyItem tagged "B". Line subtotals and discounts
        /// are summed into montoto and totaldescuento, which Cargar_CertificarFin later prints. A
        /// non-numeric quantity, cost or sale price, or a missing selected date, throws and ends in
        /// the catch without starting the worker.
        /// </summary>
        private void certificar(bool nueva)
        {
            try
            {
                List<BodyItem<string, string, string, string, string, string, string, string, string, string, string, string, string, string, string, int, int, int>> t = new List<BodyItem<string, string, string, string, string, string, string, string, string, string, string, string, string, string, string, int, int, int>>();
                int cant = 0;
                Double descuento = 0, compra = 0, totalfinal = 0;
                for (int f = 0; f < lista.Children.Count; f++)
                {
                    ElementoFactura elementoFactura = (ElementoFactura)lista.Children[f];
                    if (elementoFactura.chsel.IsChecked == false && elementoFactura.lbestado.Content.ToString().Equals("Activo"))
                    {
                        cant++;
                        string cantidad = elementoFactura.lbcantidad.Content.ToString();
                        string nombreproducto = elementoFactura.lbproducto.Content.ToString();
                        Double precio1 = (elementoFactura.sub) / (double.Parse(cantidad));
                        string precio = elementoFactura.precioventa;
                        string subtotal = elementoFactura.sub.ToString();
                        // The line total includes 12% tax: impuesto is the net and iva the tax,
                        // e.g. a line of 112 gives impuesto 100 and iva 12.
                        double impuesto1 = Math.Round(elementoFactura.sub / 1.12 * 0.12, 2);
                        string impuesto = Math.Round(elementoFactura.sub / 1.12, 2).ToString();
                        string iva = impuesto1.ToString();
                        string desc = elementoFactura.descuento.ToString();
                        // Both totals add up only the accepted rows: subtotals of 112 and 56 give
                        // totalfinal 168.
                        descuento += elementoFactura.descuento;
                        totalfinal += elementoFactura.sub;
                        string idproducto = elementoFactura.id;
                        string costo = elementoFactura.compra;
                        string idpresentacion = elementoFactura.idpresentacion;
                        string cantuni = elementoFactura.cantidadunidad;
                        string sinstock = elementoFactura.sinstock;
                        string stock = elementoFactura.stock;
                        string idinven = elementoFactura.idinventario;
                        double costo1 = double.Parse(costo);
                        double venta = double.Parse(elementoFactura.precioventa);
                        compra += venta - costo1;
                        // The fields are positional: quantity, name, price, subtotal, net, tax,
                        // discount, then the product, cost, presentation, unit, stock and
                        // inventory fields. The three trailing integers are sent as 0.
                        t.Add(new BodyItem<string, string, string, string, string, string, string, string, string, string, string, string, string, string, string, int, int, int>("B", cantidad, nombreproducto, precio, subtotal, impuesto, iva, desc, idproducto, costo, idpresentacion, cantuni, sinstock, stock, idinven, 0, 0, 0));

                    }
                }
                string json = JsonConvert.SerializeObject(t, Newtonsoft.Json.Formatting.Indented);

                if (!json.Contains("["))
                {
                    json = "[" + json + "]";
                }
                // Every parameter is a two-element list holding a name and its value, which is the
                // shape bases.write receives.
                List<string> matrix = new List<string> { "matriz", json };
                montoto = totalfinal;

                Console.WriteLine(cant.ToString() + "-");
                totaldescuento = descuento;
                List<string> idF = new List<string> { "idfactura", this.idfactura };
                List<string> corpoparametro = new List<string> { "corpo", Var.corpo.ToString() };
                List<string> items = new List<string> { "items", cant.ToString() };
                string fechadoc = "";
                // The date part comes from dpfecha and the time part from the current clock, with
                // no zero padding: month 3, day 5 at 9:07:04 gives "Y-3-5 9:7:4".
                // SelectedDate.Value throws if no date is picked.
                fechadoc = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-" + dpfecha.SelectedDate.Value.Day.ToString() + " " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString();

                // Only the client name goes through bases.Base64Encode. NIT, address and mail are
                // sent as typed.
                BodyCliente cl = new BodyCliente(idcliente, txtnit.Text.ToString(), bases.Base64Encode(txtcliente.Text.ToString()), txtdireccion.Text.ToString(), correo);

                string direcexp = "";
                List<string> datosCERTI = new List<string>();
                datosCERTI.Add("cliente");
                datosCERTI.Add(JsonConvert.SerializeObject(cl, Newtonsoft.Json.Formatting.Indented));

                // The header carries the store, discount total, user, grand total, payment method
                // and the date padded by obtener_fecha. The remaining positions are fixed literals
                // or the empty direcexp.
                BodyInformacion bi = new BodyInformacion(Var.idtienda, totaldescuento, Var.idusuario, totalfinal, 0, 1, metodo, obtener_fecha(fechadoc), 0, 0, direcexp, "", 0);

                List<string> info = new List<string> { "datos", JsonConvert.SerializeObject(bi, Newtonsoft.Json.Formatting.Indented) };

                List<List<string>> parametros = new List<List<string>>();
                parametros.Add(idF);
                parametros.Add(corpoparametro);
                parametros.Add(items);
                parametros.Add(info);
                parametros.Add(datosCERTI);

                parametros.Add(matrix);


                // The loading indicator appears before the worker starts. Cargar_CertificarFin
                // hides it on both its normal and exception paths.
                cargalista.Visibility = Visibility.Visible;
                List<List<string>> parametrosupdate = new List<List<string>>();
                List<string> idfactura = new List<string> { "idfactura", this.idfactura };

                parametrosupdate.Add(idfactura);

                // RunWorkerAsync throws InvalidOperationException if Certificar is still busy, and
                // the catch absorbs it.
                Certificar.RunWorkerAsync(parametros);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Trims the text and removes one trailing comma, so "a,b," gives "a,b". An empty or
        /// all-space string makes Substring throw, because the start index becomes -1.
        /// </summary>
        private string quitar_coma(string cadena)
        {
            cadena = cadena.Trim();
            string codificar = cadena.Substring(cadena.Length - 1);
            if (codificar.Equals(","))
            {
                cadena = cadena.Substring(0, cadena.Length - 1);
            }
            return cadena;
        }
        /// <summary>
        /// Runs on the worker thread and posts to informes/certificar.php. The Lectura becomes
        /// e.Result for Cargar_CertificarFin.
        /// </summary>
        private void Cargar_CertificarProceso(object sender, DoWorkEventArgs e)
        {
            Lectura res = bases.write("informes/certificar.php", (List<List<string>>)e.Argument);
            e.Result = res;
        }
        /// <summary>
        /// Handles the certification reply. It updates the on-screen labels, then either only
        /// reports success (corpo 1) or builds the QR image and print data and starts printing.
        /// </summary>
        private void Cargar_CertificarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A null result from the worker makes l.Datos throw; the catch hides the loading
                // indicator and reports the error.
                Lectura l = (Lectura)e.Result;
                if (l.Datos != null)
                {
                    // The first Datos entry is parsed as a JSON object with certificacion, serie,
                    // numero and link. A missing key yields null, and ToString on it throws into
                    // the catch.
                    dynamic json = JsonConvert.DeserializeObject(l.Datos[0].ToString());
                    string certi = json["certificacion"].ToString(), serie = json["serie"].ToString(), numero = json["numero"].ToString(), link = json["link"].ToString(); ;
                    lbcerti.Content = certi;
                    lbnumero.Content = numero;
                    lbserie.Content = serie;

                    // An empty certification means the server did not certify. The labels were
                    // already set to the returned values, and only a retry message is shown.
                    if (!certi.Equals(""))
                    {
                        lbnit.Content = txtnit.Text;
                        lbcliente.Content = txtcliente.Text;
                        lbdireccion.Content = txtdireccion.Text;

                        datoscerti.Visibility = Visibility.Visible;
                        pncertificacion.Visibility = Visibility.Collapsed;
                        cargalista.Visibility = Visibility.Collapsed;
                        // For corpo 1 only the message is shown, with no QR, printing or change to
                        // cambios.
                        if (Var.corpo == 1)
                        {
                            bases.mensajelibre(1, "Certificacion Existosa", "Deta");
                        }
                        else
                        {
                            // The link from the reply is replaced by a verification address built
                            // from the certification, the issuer NIT, the receiver NIT and
                            // montoto.
                            link = "https://felpub.c.sat.gob.gt/verificador-web/publico/vistas/verificacionDte.jsf?tipo=autorizacion&numero=" + certi + "&emisor=" + Var.nitemisor + "&receptor=" + lbnit.Content?.ToString() + "&monto=" + montoto.ToString();
                            QRCodeGenerator qRCodeGenerator = new QRCodeGenerator();
                            QRCodeData qRCodeData = qRCodeGenerator.CreateQrCode(link, QRCodeGenerator.ECCLevel.L);
                            QRCode qRCode = new QRCode(qRCodeData);
                            // GetGraphic(20) draws 20 pixels per QR module, using low error
                            // correction. The PNG is written to the application base folder,
                            // replacing any earlier qr.png.
                            Bitmap btm = qRCode.GetGraphic(20);
                            string path = AppDomain.CurrentDomain.BaseDirectory + "\\qr.png";
                            btm.Save(path, System.Drawing.Imaging.ImageFormat.Png);

                            tipoimpresion = 1;

                            // Third printer setting, when the entry has one, selects the layout;
                            // with "1" the header also gets the user, discount and net total, and
                            // product rows put the discount before the subtotal.
                            if (predeprinter.Count > 2 && predeprinter[2].Equals("1"))
                            {

                                // datosimpresion and datosproductos are only appended to here,
                                // never cleared. The order of Add calls fixes each value's index,
                                // as the inline markers note.
                                datosimpresion.Add(lbcliente.Content.ToString());//0
                                datosimpresion.Add(lbdireccion.Content.ToString());
                                datosimpresion.Add(lbnit.Content.ToString());//2
                                datosimpresion.Add(certi);
                                datosimpresion.Add(serie);//4
                                datosimpresion.Add(numero);
                                datosimpresion.Add(bases.Fecha(true));

                                datosimpresion.Add(dpfecha.SelectedDate.Value.Day.ToString());
                                datosimpresion.Add(dpfecha.SelectedDate.Value.Month.ToString());
                                datosimpresion.Add(dpfecha.SelectedDate.Value.Year.ToString());
                                datosimpresion.Add(montoto.ToString());
                                datosimpresion.Add(Var.nombreusuario);
                                datosimpresion.Add(totaldescuento.ToString());
                                // Net total is grand total minus discounts: montoto 168 with
                                // totaldescuento 10 prints 158.
                                Double subtototal = montoto - totaldescuento;
                                datosimpresion.Add(subtototal.ToString());
                                for (int o = 0; o < lista.Children.Count; o++)
                                {
                                    ElementoFactura elemento = (ElementoFactura)lista.Children[o];
                                    if (elemento.chsel.IsChecked == false && elemento.lbestado.Content.ToString().Equals("Activo"))
                                    {
                                        List<string> fila = new List<string>();
                                        fila.Add(elemento.lbcantidad.Content.ToString());
                                        fila.Add(elemento.lbproducto.Content.ToString());
                                        fila.Add(elemento.lbprecio.Content.ToString());
                                        fila.Add(bases.dinero(elemento.descuento));
                                        fila.Add(elemento.lbsub.Content.ToString());
                                        datosproductos.Add(fila);
                                    }
                                }
                            }
                            else
                            {
                                // Default layout has eleven header values ending with montoto.
                                // Product rows place the subtotal before the discount.
                                datosimpresion.Add(lbcliente.Content.ToString());//0
                                datosimpresion.Add(lbdireccion.Content.ToString());
                                datosimpresion.Add(lbnit.Content.ToString());//2
                                datosimpresion.Add(certi);
                                datosimpresion.Add(serie);//4
                                datosimpresion.Add(numero);
                                datosimpresion.Add(bases.Fecha(true));

                                datosimpresion.Add(dpfecha.SelectedDate.Value.Day.ToString());
                                datosimpresion.Add(dpfecha.SelectedDate.Value.Month.ToString());
                                datosimpresion.Add(dpfecha.SelectedDate.Value.Year.ToString());
                                datosimpresion.Add(montoto.ToString());
                                for (int o = 0; o < lista.Children.Count; o++)
                                {
                                    ElementoFactura elemento = (ElementoFactura)lista.Children[o];
                                    if (elemento.chsel.IsChecked == false && elemento.lbestado.Content.ToString().Equals("Activo"))
                                    {
                                        List<string> fila = new List<string>();
                                        fila.Add(elemento.lbcantidad.Content.ToString());
                                        fila.Add(elemento.lbproducto.Content.ToString());
                                        fila.Add(elemento.lbprecio.Content.ToString());
                                        fila.Add(elemento.lbsub.Content.ToString());
                                        fila.Add(bases.dinero(elemento.descuento));
                                        datosproductos.Add(fila);
                                    }
                                }
                            }


                            // The printer name is read from the combo box before CargarPDF starts.
                            // cambios is set only on this printing path.
                            impresora = cmbimpresoraventas.Text;
                            CargarPDF.RunWorkerAsync();
                            cambios = true;
                            bases.mensajelibre(1, "Certificacion Existosa", "Deta");


                        }

                    }
                    else
                    {
                        bases.mensajelibre(2, "Error de Certificacion, Reintenta de nuevo", "Deta");


                    }

                }
                else
                {
                    // A reply without Datos is reported as a general error.
                    bases.error("Deta");
                }

                cargalista.Visibility = Visibility.Collapsed;
                // cer is cleared on every path that completes without an exception.
                cer = false;

            }
            catch (Exception ex)
            {
                cargalista.Visibility = Visibility.Collapsed;
                bases.error("Deta");
            }
        }
        /// <summary>
        /// Re-parses the text from certificar using the current culture and rebuilds it with padded
        /// parts and a fixed "-06:00" offset. For example, "Y-3-5 9:7:4" becomes
        /// "Y-03-05T09:07:04-06:00".
        /// </summary>
        private string obtener_fecha(string fecha)
        {
            DateTime now = DateTime.Parse(fecha);
            string fecha1 = now.Year.ToString() + "-" + cero(now.Month) + "-" + cero(now.Day) + "T" + cero(now.Hour) + ":" + cero(now.Minute) + ":" + cero(now.Second) + "-06:00";

            return fecha1;
        }
        /// <summary>
        /// Pads values below 10 with one leading zero, so 7 gives "07" and 12 gives "12".
        /// </summary>
        private string cero(int v)
        {
            string res = "";
            if (v < 10)
            {
                res = "0" + v.ToString();
            }
            else
            {
                res = v.ToString();
            }
            return res;
        }
    }
}
