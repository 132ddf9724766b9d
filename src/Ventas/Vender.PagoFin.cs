/*
 * Handles the end of a background sale request. It reads the first JSON object in the worker's
 * result and copies its certification fields into formatoc.certificacion. It then queues a PDF
 * through CargarPDF, resets the sale form, retries, or shows an error. The branch taken depends on
 * the "resultado" text, whether a certification id came back, the "comprobante" flag and the
 * documento mode (1, 3 or 4). tipoimpresion is set before each CargarPDF start.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using QRCoder;
using RestSharp;
using Certificacion = SYNORIO.Entidades.Clases.Certificacion;
using Cliente = SYNORIO.Entidades.Clases.Cliente;

namespace SYNORIO.Ventas
{
    public partial class Vender : UserControl
    {
        private void Cargar_PagoFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
              // Every exception in this handler is reported to the user by the catch, such as a
              // missing JSON field or a non-numeric idcredito.
              Console.WriteLine("Documento 5 "+documento);
                // The cast to Lectura throws into the catch for any other result type. Only
                // Datos[0] is parsed, and any further entries are ignored.
                var valores = (Lectura) e.Result;
                if (valores.Datos != null)
                {
                    dynamic resultado = JsonConvert.DeserializeObject(valores.Datos[0].ToString());
                    var resultado1 = resultado["resultado"].ToString();
                    var certificacionr = resultado["certificacion"].ToString();
                    var serie = resultado["serie"].ToString();
                    var numero = resultado["numero"].ToString();
                    var link = resultado["link"].ToString();
                    var mensaje = resultado["mensaje"].ToString();
                    var idabono = resultado["idabono"].ToString();
                    var idcredito = resultado["idcredito"].ToString();
                    // emision pairs the picked date with the current clock time, for example a
                    // picked day plus 14:05:09 gives "day 14:05:09". With no date picked, the ?.
                    // yields null and emision is just a space and the time.
                    formatoc.certificacion.emision = dpfecha.SelectedDate?.ToString("yyyy-MM-dd") + " " + 
                                               DateTime.Now.ToString("HH:mm:ss");
                    formatoc.certificacion.certificacion =
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    formatoc.certificacion.idabono = idabono;
                    // int.Parse throws when idcredito is empty or not numeric, which the catch
                    // below reports as an error.
                    formatoc.certificacion.idcredito = int.Parse(idcredito);
                    formatoc.detalle = "Primer Abono al Credito";
                    // The check is an exact, case-sensitive match with "true", so "True" or any
                    // other text goes to the error message below.
                    if (resultado1.Equals("true"))
                    {
                        // A non-empty certification id counts as a certified document and
                        // increments Var.felusadas, whatever documento is.
                        if (!certificacionr.Equals(""))
                        {
                            Var.felusadas++;
                            // Only documento 1 builds a QR code and a PDF here. Other modes with a
                            // certification id do nothing more in this handler.
                            if (documento == 1)
                                {
                                    var contenidoQR = "https://felpub.c.sat.gob.gt/verificador-web/publico/vistas/verificacionDte.jsf?tipo=autorizacion&numero=" +
                                                      certificacionr + "&emisor="+Var.nitemisor+"&receptor="+cliente.nit+"&monto="+total;
                                    var qrGenerador = new QRCodeGenerator();
                                    // ECC level L is the lowest QRCoder correction level, and
                                    // GetGraphic(20) draws each module as 20 pixels.
                                    var datosqr = qrGenerador.CreateQrCode(contenidoQR,QRCodeGenerator.ECCLevel.L); 
                                    var codigoQR = new QRCode(datosqr);
                                    var imagenBit = codigoQR.GetGraphic(20);
                                    imagenBit.Save(AppDomain.CurrentDomain.BaseDirectory +@"\qr.png", System.Drawing.Imaging.ImageFormat.Png);
                                    tipoimpresion = 1;
                                    var omitir = 0;
                                    formatoc.certificacion.guid = certificacionr;
                                    formatoc.certificacion.serie = serie;
                                    formatoc.certificacion.numero = numero;
                                    formatoc.certificacion.link = link;
                                    // omitir becomes 1 as soon as any item is flagged, and the
                                    // loop stops at that item. The value is passed to CargarPDF as
                                    // its argument.
                                    foreach (var item in formatoc.items)
                                    {
                                        if (item.omitir)
                                        {
                                            omitir = 1;
                                            break;
                                        }
                                    }
                                    CargarPDF.RunWorkerAsync(omitir);
                                }
                        }
                        else
                        {
                            // "comprobante" is read only when the certification id is empty. If
                            // the field is absent, the exception goes to the catch.
                            var comprobante = resultado["comprobante"].ToString();
                            if (comprobante.Equals("1"))
                            {
                                // documento 3 prints with tipoimpresion 2 and argument 0, and sets
                                // no QR or certification fields.
                                if (documento == 3)
                                {
                                    tipoimpresion = 2;
                                    CargarPDF.RunWorkerAsync(0);
                                }

                                // documento 4 ends the sale without a printout. It hides the
                                // loading list, clears the form and puts focus back on the code
                                // box.
                                if (documento == 4)
                                {   Console.WriteLine("Documentoaa  "+documento);
                                    cargalista.Visibility = Visibility.Collapsed;
                                    limpiar();
                                    bases.mensaje(1, "Venta Existosa");
                                    txtcodigo.Focus();
                                }
                            }
                            else
                            {
                                Console.WriteLine("Documento  "+documento);
                                // Any comprobante value other than "1" calls reintentar, and the
                                // loading list stays visible.
                                reintentar();
                            }
                        }
                    }
                    else
                    {
                        // The loading list is not collapsed on this path, unlike the null-data and
                        // exception paths.
                        bases.mensaje(2, "Error de Certificacion: " + mensaje);
                            
                    }
                }
                else
                {
                    // A null Datos means nothing came back to parse, so a generic error is shown.
                    cargalista.Visibility = Visibility.Collapsed;
                    bases.error("Root");
                }
            }
            catch (Exception ex)
            {
                cargalista.Visibility = Visibility.Collapsed;
                bases.mensaje(2, ex.Message);
            }
        }
    }
}
