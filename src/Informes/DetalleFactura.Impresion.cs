/*
 * Handles the invoice-detail view's actions: NIT lookup, date limits, resending by phone,
 * reprinting, certifying, and voiding a sale or selected lines. Printing happens in two steps.
 * First, imprimir fills shared fields (termica, impresora, tipoimpresion, datosimpresion,
 * datosproductos, detalles, formatoc) through imprimirfactura or imprimircomprobante. Then the
 * CargarPDF worker reads them in Cargar_PDFProceso to drive a thermal, letter or Peldevo output,
 * and Cargar_PDFFin may start a second receipt pass. Voiding a certified invoice runs AnularFel
 * first; when the service answers true, anularregistros starts AnularFactura or AnularItems
 * according to tipoanulacion, while uncertified sales go straight to those workers. Server
 * payloads are lists of two-item name/value lists.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using QRCoder;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Formatos;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using DetaFactura = SYNORIO.Entidades.DetalleFactura;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Lógica de interacción para DetalleFactura.xaml
    /// </summary>
    public partial class DetalleFactura : UserControl
    {
        /// <summary>
        /// Enter in the NIT box triggers the lookup; other keys only edit the text.
        /// </summary>
        private void txtnit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                cnit();
            }
        }

        /// <summary>
        /// Filtering is left to bases.bloqueonit, which gets the text so far and the event; in WPF
        /// a typed character is dropped only if e.Handled ends up true.
        /// </summary>
        private void txtnit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueonit(txtnit.Text, e);
        }

        private void dpfecha_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The accepted window is today ±5 days inclusive: with today the 10th, the 5th through
            // the 15th pass and the 4th is rejected. Resetting to today re-raises this handler,
            // but today is inside the range so it stops there. A cleared date (null) compares
            // false on both sides and is accepted.
            DateTime fechaActual = DateTime.Today;

            // Verificar si la fecha seleccionada está fuera del rango permitido
            if (dpfecha.SelectedDate < fechaActual.AddDays(-5) || dpfecha.SelectedDate > fechaActual.AddDays(5))
            {
                bases.mensaje(2, "Fecha fuera del rango permitido.");
                dpfecha.SelectedDate = fechaActual;
            }
        }

        /// <summary>
        /// Same kind of filtering as the NIT box, through bases.bloqueoint with the phone label's
        /// text.
        /// </summary>
        private void btreienviar_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(lbtelefono.Text, e);
        }

        private void btreienviar_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(lbtelefono.Text.Length);
            // Only the length is checked: exactly 8 characters are required before resending, so a
            // 7-character entry shows the warning and nothing is sent.
            if (lbtelefono.Text.Length != 8)
            {
                bases.mensajelibre(2, "Ingresa un Telefono Valido", "Deta");
            }
            else
            {
                // The loading indicator is shown before the Reenviar worker starts.
                cargalista.Visibility = Visibility.Visible;
                // The URL carries corpo, the store id, the phone and the certification guid from
                // lbcerti as query values.
                Reenviar.RunWorkerAsync(prefijo + "reenviar.php?corpo=" + Var.corpo + 
                    "&idtienda=" + Var.idtienda + "&telefono=" + lbtelefono.Text + 
                    "&guid=" + lbcerti.Content.ToString());
            }
        }
        private void cnit()
        {
            // Empty text does nothing.
            if (!txtnit.Text.Equals(""))
            {
                try
                {
                    // "cf" in any letter case fills the final-consumer client locally (id 1,
                    // address "Ciudad") and rewrites the box to "CF" without any server lookup.
                    if (txtnit.Text.ToLower().Equals("cf"))
                    {
                        idcliente = 1;
                        txtcliente.Text = "Consumidor Final";
                        txtnit.Text = "CF";
                        txtdireccion.Text = "Ciudad";
                    }
                    else
                    {
                        // Any other NIT goes to the CargarNit worker with a relative script path
                        // and the store id, while carganit shows progress.
                        carganit.Visibility = Visibility.Visible;
                        // RunWorkerAsync throws while a previous lookup is still running; the
                        // empty catch means a second Enter during a lookup is ignored.
                        CargarNit.RunWorkerAsync("vender/consultarnit.php?nit=" + txtnit.Text + "&idtienda=" + Var.idtienda);
                    }

                }
                catch (Exception)
                {

                }

            }
        }

        private void imprimir()
        {
            // The worker reads the shared print fields, so refilling them while a job runs would
            // mix two documents; a busy worker makes this call do nothing.
            if (CargarPDF.IsBusy)
            {
                return;
            }
            // termica, impresora and doble are reset for every job. They are fields because
            // Cargar_PDFProceso and Cargar_PDFFin read them after this method returns.
            termica = 0;
            impdes = 0;
            impresora = cmbimpresoraventas.Text;
            doble = false;
            if (chtermica.IsChecked == true)
            {
                termica = 1;
            }

            // An empty certification label means the sale was never certified, so a plain receipt
            // is built; otherwise the certified invoice layout is used.
            if (lbcerti.Content.ToString().Trim().Equals(""))
            {
                Console.WriteLine("Comprobante");
                imprimircomprobante(false);
            }
            else
            {
                imprimirfactura();
            }

            try
            {
                cargalista.Visibility = Visibility.Visible;
                // No argument is passed, so the worker gets everything through the fields filled
                // above.
                CargarPDF.RunWorkerAsync();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The doble parameter hides the field of the same name, so this method never changes the
        /// field. With doble false every row is printed; with true only rows whose cantidadt2 is
        /// above zero, which is how Cargar_PDFFin prints the rows the invoice pass held back.
        /// tipoimpresion 2 makes the worker label the output COMPROBANTE.
        /// </summary>
        private void imprimircomprobante(bool doble)
        {
            tipoimpresion = 2;
            // All three collections are reused fields, so they are cleared first; without this a
            // second print would append to the previous one.
            datosimpresion.Clear();
            datosproductos.Clear();
            detalles.Clear();
            if (termica == 1)
            {
                // The net amount is total minus discount: montoto 150 and totaldescuento 10 give
                // 140, which fills the last of fourteen positional slots.
                double montonet = montoto - totaldescuento;
                // Slot order matches the thermal branch of imprimirfactura, except that slot seven
                // holds bases.Fecha(true) here and fechacertificacion there. Day, month and year
                // come from the current clock, not the invoice date.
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
                datosimpresion.Add(montoto + "");
                datosimpresion.Add(Var.nombreusuario);
                datosimpresion.Add(totaldescuento + "");
                datosimpresion.Add(montonet + "");

                for (int i = 0; i < lista.Children.Count; i++)
                {
                    ElementoFactura el = (ElementoFactura)lista.Children[i];
                    Console.WriteLine(el.lbproducto.Content.ToString() + " " + el.lbpresentacion.Content.ToString());
                    // Thermal rows go to detalles, the list handed to generarESC_POS. The product
                    // name gets the presentation appended when Var.impprese is 1.
                    if (!doble)
                    {
                        string pr = el.lbproducto.Content.ToString();
                        if (Var.impprese == 1)
                        {
                            pr += " " + el.lbpresentacion.Content.ToString();
                        }
                        detalles.Add(new DetaFactura
                        {
                            Producto = pr,
                            cantidad = double.Parse(el.lbcantidad.Content.ToString()),
                            precio = el.precio,
                            descuento = el.descuento,
                            subtotal = el.sub
                        });
                    }
                    else
                    {
                        if (el.cantidadt2 > 0)
                        {
                            string pr = el.lbproducto.Content.ToString();
                            if (Var.impprese == 1)
                            {
                                pr += " " + el.lbpresentacion.Content.ToString();
                            }
                            detalles.Add(new DetaFactura
                            {
                                Producto = pr,
                                cantidad = double.Parse(el.lbcantidad.Content.ToString()),
                                precio = el.precio,
                                descuento = el.descuento,
                                subtotal = el.sub
                            });
                        }
                    }

                }
            }
            else
            {
                // The non-thermal branch fills two targets at once: datosimpresion and
                // datosproductos for the letter layout, and formatoc for the Peldevo layout.
                // Cargar_PDFProceso later chooses between them by Var.formato.
                Cliente cli = new Cliente
                {
                    cliente = lbcliente.Content.ToString(),
                    direccion = lbdireccion.Content.ToString(),
                    nit = lbnit.Content.ToString()
                };
                formatoc.cliente = cli;
                // Seven slots here (client, address, NIT, invoice day, month, year, total),
                // against eleven in the letter branch of imprimirfactura, which also carries the
                // certification fields.
                datosimpresion.Add(lbcliente.Content.ToString());
                datosimpresion.Add(lbdireccion.Content.ToString());
                datosimpresion.Add(lbnit.Content.ToString());
                datosimpresion.Add(fechafactura.Day.ToString());
                datosimpresion.Add(fechafactura.Month.ToString());
                datosimpresion.Add(fechafactura.Year.ToString());
                datosimpresion.Add(montoto + "");

                // An uncertified receipt has no guid, series or number; formatoc.tipo is 3 here
                // versus 1 for the invoice.
                Certificacion cer = new Certificacion
                {
                    guid = "",
                    serie = "",
                    numero = "",
                    certificacion = bases.fechaD(fechafactura, true),
                    emision = fechacertificacion
                };
                formatoc.tipo = 3;
                formatoc.certificacion = cer;
                List<Item> listadoI = new List<Item>();
                for (int i = 0; i < lista.Children.Count; i++)
                {
                    ElementoFactura el = (ElementoFactura)lista.Children[i];
                    string pr = "";
                    if (Var.impprese == 1)
                    {
                        pr = el.lbproducto.Content.ToString() + " " + el.lbpresentacion.Content.ToString();
                    }
                    else
                    {
                        pr = el.lbproducto.Content.ToString();
                    }
                    if (!doble)
                    {
                        // Letter rows are five strings: quantity, description, unit price text,
                        // subtotal, and the discount formatted by bases.dinero.
                        List<string> datitos = new List<string>
                        {
                            el.lbcantidad.Content.ToString(),
                            pr,
                            el.lbprecio.Content.ToString(),
                            el.sub.ToString(),
                            bases.dinero(el.descuento)
                        };
                        datosproductos.Add(datitos);
                    }
                    else
                    {
                        if (el.cantidadt2 > 0)
                        {
                            List<string> datit = new List<string>
                            {
                                el.lbcantidad.Content.ToString(),
                                pr,
                                el.lbprecio.Content.ToString(),
                                el.sub.ToString(),
                                bases.dinero(el.descuento)
                            };
                            datosproductos.Add(datit);
                        }
                    }

                    // Every row builds an Item, but it is added only under the same condition as
                    // the letter rows above.
                    Item ite = new Item
                    {
                        tipo = "B",
                        cantidad = int.Parse(el.lbcantidad.Content.ToString()),
                        descripcion = pr,
                        unitario = el.precio,
                        descuento = el.descuento,
                        total = el.sub
                    };
                    // The tax for each item is derived from the line total by
                    // bases.ObtenerIvaIncluidoSeguro.
                    ite.impuesto = bases.ObtenerIvaIncluidoSeguro(ite.total);
                    // With doble, the same lines as datosproductos above: those with a
                    // second-copy quantity.
                    if (!doble || el.cantidadt2 > 0)
                    {
                        listadoI.Add(ite);
                    }


                }
                // formatoc.items is replaced, not appended to, so items from a previous print
                // don't carry over.
                formatoc.items = listadoI;
            }
        }
        /// <summary>
        /// Fills the same shared fields for a certified invoice. Rows with a cantidadt2 above zero
        /// are kept out of the thermal and letter lists and instead set the doble field, which
        /// makes Cargar_PDFFin follow up with a receipt holding just those rows. The Peldevo item
        /// list still includes every row.
        /// </summary>
        private void imprimirfactura()
        {
            datosimpresion.Clear();
            datosproductos.Clear();
            detalles.Clear();
            // doble starts false so only this run's rows can set it.
            doble = false;
            tipoimpresion = 1;
            Console.WriteLine("Factura");

            // Generar y guardar siempre el QR
            string texto = "https://felpub.c.sat.gob.gt/verificador-web/publico/vistas/verificacionDte.jsf?tipo=autorizacion&numero=" +
                           lbcerti.Content?.ToString() +
                           "&emisor=" + Var.nitemisor +
                           "&receptor=" + lbnit.Content?.ToString() +
                           "&monto=" + montoto;

            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // Level L is the lowest error-correction level, which keeps the symbol smaller for a
            // given text; GetGraphic(20) below draws 20 pixels per module.
            QRCodeData qrData = qrGenerator.CreateQrCode(texto, QRCodeGenerator.ECCLevel.L);
            QRCode qrCode = new QRCode(qrData);

            // Obtener el gráfico QR y guardarlo como archivo PNG
            Bitmap qrBitmap = qrCode.GetGraphic(20);
            // The image is written to qr.png in the application's base folder on every call, on
            // the thermal, letter and Peldevo paths alike.
            qrBitmap.Save(AppDomain.CurrentDomain.BaseDirectory + "\\qr.png", ImageFormat.Png);

            if (termica == 1)
            {
                // Same net computation and same fourteen-slot order as the thermal receipt, with
                // the certification date in slot seven.
                double montonet = montoto - totaldescuento;
                datosimpresion.Add(lbcliente.Content.ToString());
                datosimpresion.Add(lbdireccion.Content.ToString());
                datosimpresion.Add(lbnit.Content.ToString());
                datosimpresion.Add(lbcerti.Content.ToString());
                datosimpresion.Add(lbserie.Content.ToString());
                datosimpresion.Add(lbnumero.Content.ToString());
                datosimpresion.Add(fechacertificacion);
                datosimpresion.Add(DateTime.Now.Day.ToString());
                datosimpresion.Add(DateTime.Now.Month.ToString());
                datosimpresion.Add(DateTime.Now.Year.ToString());
                datosimpresion.Add(montoto + "");
                datosimpresion.Add(Var.nombreusuario);
                datosimpresion.Add(totaldescuento + "");
                datosimpresion.Add(montonet + "");

                for (int i = 0; i < lista.Children.Count; i++)
                {
                    ElementoFactura el = (ElementoFactura)lista.Children[i];
                    // Rows with a second-copy quantity are skipped here and left for the follow-up
                    // receipt.
                    if (el.cantidadt2 > 0)
                    {
                        doble = true;
                    }
                    else
                    {
                        string pr = el.lbproducto.Content.ToString();
                        if (Var.impprese == 1)
                        {
                            pr += " " + el.lbpresentacion.Content.ToString();
                        }
                        detalles.Add(new DetaFactura
                        {
                            Producto = pr,
                            cantidad = double.Parse(el.lbcantidad.Content.ToString()),
                            precio = el.precio,
                            descuento = el.descuento,
                            subtotal = el.sub
                        });
                        Console.WriteLine(el.lbproducto.Content.ToString());

                    }

                }
            }
            else
            {
                Cliente cli = new Cliente
                {
                    cliente = lbcliente.Content.ToString(),
                    direccion = lbdireccion.Content.ToString(),
                    nit = lbnit.Content.ToString()
                };
                formatoc.cliente = cli;
                Certificacion cer = new Certificacion
                {
                    guid = lbcerti.Content.ToString(),
                    serie = lbserie.Content.ToString(),
                    numero = lbnumero.Content.ToString(),
                    certificacion = fechacertificacion,
                    emision = fechacertificacion
                };
                formatoc.tipo = 1;
                formatoc.certificacion = cer;
                List<Item> listadoI = new List<Item>();
                // Eleven slots: client, address, NIT, certification guid, series, number,
                // certification date, invoice day, month, year and total.
                datosimpresion.Add(lbcliente.Content.ToString());
                datosimpresion.Add(lbdireccion.Content.ToString());
                datosimpresion.Add(lbnit.Content.ToString());
                datosimpresion.Add(lbcerti.Content.ToString());
                datosimpresion.Add(lbserie.Content.ToString());
                datosimpresion.Add(lbnumero.Content.ToString());
                datosimpresion.Add(fechacertificacion);
                datosimpresion.Add(fechafactura.Day.ToString());
                datosimpresion.Add(fechafactura.Month.ToString());
                datosimpresion.Add(fechafactura.Year.ToString());
                datosimpresion.Add(montoto + "");
                for (int i = 0; i < lista.Children.Count; i++)
                {
                    ElementoFactura el = (ElementoFactura)lista.Children[i];
                    string pr = "";
                    if (Var.impprese == 1)
                    {
                        pr = el.lbproducto.Content.ToString() + " " + el.lbpresentacion.Content.ToString();
                    }
                    else
                    {
                        pr = el.lbproducto.Content.ToString();
                    }
                    // As in the thermal branch, these rows stay out of datosproductos and only
                    // raise doble.
                    if (el.cantidadt2 > 0)
                    {
                        doble = true;
                    }
                    else
                    {
                        List<string> datitos = new List<string>
                        {
                            el.lbcantidad.Content.ToString(),
                            pr,
                            el.lbprecio.Content.ToString(),
                            el.sub.ToString(),
                            bases.dinero(el.descuento)
                        };
                        datosproductos.Add(datitos);
                    }

                    Item ite = new Item
                    {
                        tipo = "B",
                        cantidad = int.Parse(el.lbcantidad.Content.ToString()),
                        descripcion = pr,
                        unitario = el.precio,
                        descuento = el.descuento,
                        total = el.sub
                    };
                    ite.impuesto = bases.ObtenerIvaIncluidoSeguro(ite.total);
                    // Unlike datosproductos, listadoI receives every row regardless of cantidadt2.
                    listadoI.Add(ite);

                }
                formatoc.items = listadoI;
            }
        }

        /// <summary>
        /// estado 0 blocks reprinting. Any exception while building the print data is swallowed, so
        /// a failed build prints nothing and shows no message.
        /// </summary>
        private void btreimprimir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (estado == 0)
                {
                    bases.mensajelibre(2, "Solo se pueden reimprimir documentos vigentes", "Deta");

                }
                else
                {
                    imprimir();
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs on the worker thread and only reads fields prepared by imprimircomprobante or
        /// imprimirfactura. Thermal output goes through GenerarTermica. Otherwise, Var.formato 1
        /// selects the letter layout built from datosimpresion and datosproductos, and any other
        /// value selects the Peldevo layout built from formatoc.
        /// </summary>
        private void Cargar_PDFProceso(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (termica == 1)
            {
                // Inside this block the name termica refers to this local generator, not the int
                // field tested just above.
                GenerarTermica termica = new GenerarTermica
                {
                    datas = datosimpresion,
                    impresora = impresora,
                    montofactura = montoto
                };
                // tipoimpresion 1 prints FACTURA with true passed to generarESC_POS, 2 prints
                // COMPROBANTE with false; any other value produces nothing.
                switch (tipoimpresion)
                {
                    case 1:
                        termica.tipodoc = "FACTURA";
                        termica.generarESC_POS(detalles, true);
                        break;
                    case 2:
                        termica.tipodoc = "COMPROBANTE";
                        termica.generarESC_POS(detalles, false);
                        break;
                }

            }
            else
            {
                if (Var.formato == 1)
                {
                    GenerarCarta carta = new GenerarCarta
                    {
                        datas = datosimpresion,
                        items = datosproductos,
                        impresora = impresora
                    };
                    switch (tipoimpresion)
                    {
                        case 1:
                            carta.Generar("FACTURA", true);
                            break;
                        case 2:
                            carta.Generar("COMPROBANTE", false);
                            break;
                    }
                }
                else
                {
                    // Peldevo takes formatoc whole, so its tipo, cliente, certificacion and items
                    // must already be set.
                    Peldevo peldevo = new Peldevo();
                    peldevo.generar(impresora, formatoc);
                }

            }


            // imprimir calls RunWorkerAsync with no argument, so this result is null.
            e.Result = e.Argument;
        }

        /// <summary>
        /// The confirmation runs in the dialog host named DetaDialog, and respuesta 1 is the
        /// confirming answer. cer is set before certificar so that Cargar_PDFFin no longer shows
        /// the reprint message.
        /// </summary>
        private async void btcertificar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (estado == 0)
                {
                    bases.mensajelibre(2, "Factura ya anulada", "Deta");

                }
                else
                {
                    // A non-empty certification label means the sale is already certified.
                    if (!lbcerti.Content.ToString().Trim().Equals(""))
                    {
                        bases.mensajelibre(2, "Factura ya Certificada", "Deta");
                    }
                    else
                    {
                        Mensaje men = new Mensaje(3, "Realmente deseas Certificar esta Factura?");
                        await DialogHost.Show(men, "DetaDialog");
                        if (men.respuesta == 1)
                        {
                            cer = true;
                            certificar(true);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs on the UI thread after each print pass. If the invoice pass left doble set, doble
        /// is cleared first so the next completion doesn't repeat; then the receipt for the
        /// held-back rows is built and the worker restarted. The rest of this handler still runs
        /// for the first pass.
        /// </summary>
        private void Cargar_PDFFin(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (doble)
            {
                doble = false;
                imprimircomprobante(true);
                cargalista.Visibility = Visibility.Visible;
                CargarPDF.RunWorkerAsync();
            }

            cargalista.Visibility = Visibility.Hidden;
            // An exception thrown in Cargar_PDFProceso arrives here as e.Error. Success is
            // reported only while cer is false.
            if (e.Error != null)
            {
                bases.mensajelibre(2, e.Error.Message, "Deta");
            }
            else if (!cer)
            {
                bases.mensajelibre(1, "Reimpresion Existosa", "Deta");
            }
        }

        /// <summary>
        /// Voids the whole sale after confirmation. Uncertified sales go straight to AnularFactura.
        /// Certified ones first go through anularfe, with tipoanulacion 1 telling anularregistros
        /// to void the whole invoice afterwards.
        /// </summary>
        private async void btfactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (estado == 0)
                {
                    bases.mensajelibre(2, "Factura ya anulada", "Deta");
                }
                else
                {
                    string mensa = "Realmente deseas anular esta factura?";
                    try
                    {
                        // Tag holds the credit flag. A null or non-numeric Tag makes int.Parse
                        // throw, which the inner catch absorbs, keeping the plain message; for
                        // example, a null Tag becomes "" and raises a FormatException.
                        int credito = int.Parse("" + btfactura.Tag);
                        if (credito == 1)
                        {
                            mensa = "Esta venta tiene un credito, Realmente deseas anular esta factura?";
                        }
                    }
                    catch (Exception)
                    {

                    }
                    Mensaje men = new Mensaje(3, mensa);
                    await DialogHost.Show(men, "DetaDialog");
                    if (men.respuesta == 1)
                    {
                        if (lbcerti.Content.ToString().Trim().Equals(""))
                        {
                            // The payload pairs are idfactura and idusuario.
                            List<List<string>> datos = new List<List<string>>();
                            List<string> test = new List<string>{ "idfactura", idfactura };
                            List<string> idusuario = new List<string> { "idusuario", "" + Var.idusuario };
                            datos.Add(test);
                            datos.Add(idusuario);
                            AnularFactura.RunWorkerAsync(datos);
                        }
                        else
                        {
                            tipoanulacion = 1;
                            anularfe();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same flow as voiding the invoice, but for the checked rows, with tipoanulacion 2.
        /// </summary>
        private async void btarticulo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (estado == 0)
                {
                    bases.mensajelibre(2, "Factura ya anulada", "Deta");

                }
                else
                {
                    Mensaje men = new Mensaje(3, "Realmente deseas anular los articulos seleccionados?");
                    await DialogHost.Show(men, "DetaDialog");
                    if (men.respuesta == 1)
                    {
                        if (lbcerti.Content.ToString().Trim().Equals(""))
                        {
                            List<List<string>> datos = new List<List<string>>();
                            List<string> test = new List<string>() { "idfactura", idfactura };
                            string cadena = "";
                            // Ids of checked rows are joined with commas. The comma test holds for
                            // every index, so each row adds a comma, checked or not: with three
                            // rows and only the second (id 7) checked, cadena is ",7,,".
                            for (int i = 0; i < lista.Children.Count; i++)
                            {
                                ElementoFactura el = (ElementoFactura)lista.Children[i];
                                if (el.chsel.IsChecked == true)
                                {
                                    cadena += el.iddetalle;
                                }
                                if (i <= lista.Children.Count - 1)
                                {
                                    cadena += ",";
                                }
                            }
                            List<string> cadenalista = new List<string> { "cadena", cadena };
                            Console.WriteLine(cadena);
                            datos.Add(test);
                            datos.Add(cadenalista);
                            AnularItems.RunWorkerAsync(datos);
                        }
                        else
                        {
                            tipoanulacion = 2;
                            anularfe();
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        
        /// <summary>
        /// Builds the FEL void request for the current certification and sends it through
        /// AnularFel. Exceptions, such as a fecha that DateTime.Parse can't read, are swallowed
        /// before the worker starts, so nothing is sent and the indicator is not shown.
        /// </summary>
        private void anularfe()
        {
            try
            {
                List<List<string>> datos = new List<List<string>>();
                List<string> idtienda = new List<string> { "idtienda", Var.idtienda };
                List<string> nit = new List<string> { "nit", lbnit.Content.ToString() };
                List<string> certificacion = new List<string> { "certificacion", lbcerti.Content.ToString() };
                // correo is sent empty.
                List<string> correo = new List<string> { "correo", "" };
                // hoy is the sale's fecha string parsed, not the current clock.
                DateTime hoy = DateTime.Parse(fecha);
                int dia = hoy.Day;
                int mes = hoy.Month;
                int hora = hoy.Hour;
                int minuto = hoy.Minute;
                int segundo = hoy.Second;

                string diapequeño = "" + dia;
                string mespequeño = "" + mes;
                string horapequeño = "" + hora;
                string minutopequeño = "" + minuto;
                string segundopequeño = "" + segundo;

                // Each part below 10 gets a leading zero (day 5 and hour 9 become "05" and "09"),
                // giving yyyy-MM-ddTHH:mm:ss with a fixed -06:00 offset appended.
                if (dia < 10)
                {
                    diapequeño = "0" + dia;
                }
                if (mes < 10)
                {
                    mespequeño = "0" + mes;
                }
                if (hora < 10)
                {
                    horapequeño = "0" + hora;
                }
                if (minuto < 10)
                {
                    minutopequeño = "0" + minuto;
                }
                if (segundo < 10)
                {
                    segundopequeño = "0" + segundo;
                }

                string fechaemision = hoy.Year + "-" + mespequeño + "-" + diapequeño + "T"
                    + horapequeño + ":" + minutopequeño + ":" + segundopequeño + "-06:00";

                List<string> fechaemisionL = new List<string> { "fechaemision", fechaemision };
                List<string> nitemisor = new List<string> { "nitemisor", Var.nitemisor };
                List<string> corpoi = new List<string> { "corpo", Var.corpo + "" };
                datos.Add(idtienda);
                datos.Add(nit);
                datos.Add(certificacion);
                datos.Add(correo);
                datos.Add(fechaemisionL);
                datos.Add(nitemisor);
                datos.Add(corpoi);
                // The indicator stays visible through the FEL call and, on success, through the
                // follow-up void of the records.
                cargalista.Visibility = Visibility.Visible;
                AnularFel.RunWorkerAsync(datos);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Runs on the worker thread: posts the name/value pairs to anularfel.php under prefijo and
        /// passes the Lectura on as the result.
        /// </summary>
        private void Cargar_AnularFELProceso(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Lectura lee = bases.write(prefijo + "anularfel.php", (List<List<string>>)e.Argument);
            e.Result = lee;
        }

        private void Cargar_AnularFELFin(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura lee = (Lectura)e.Result;
                // When Datos is null, or the answer can't be read, the loading indicator is hidden
                // and the error reported.
                if (lee.Datos != null)
                {
                    // The first Datos entry is parsed as JSON, and resultado is compared
                    // case-insensitively, so a JSON true (rendered "True") passes. A missing key
                    // yields null, and its ToString throws, landing in the catch below.
                    dynamic stuff = JsonConvert.DeserializeObject(lee.Datos[0].ToString());
                    string resultado = stuff["resultado"].ToString();
                    string descripcion = stuff["descripcion"].ToString();
                    if (resultado.ToLower().Equals("true"))
                    {
                        // On success the indicator is left visible because anularregistros starts
                        // the next worker.
                        anularregistros();
                    }
                    else
                    {
                        bases.mensajelibre(2, "Error de Anulacion: " + descripcion, "Deta");
                        cargalista.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    cargalista.Visibility = Visibility.Hidden;
                    bases.error("Deta");
                }
            }
            catch (Exception)
            {
                cargalista.Visibility = Visibility.Hidden;
                bases.error("Deta");
            }
        }

        /// <summary>
        /// Second step after a successful FEL void. tipoanulacion 1 voids the invoice record with
        /// the user id; any other value voids the checked rows, using the same comma list as
        /// btarticulo_Click.
        /// </summary>
        private void anularregistros()
        {
            try
            {
                if (tipoanulacion == 1)
                {
                    List<List<string>> datos = new List<List<string>>();
                    List<string> test = new List<string>() { "idfactura", idfactura };
                    List<string> idusuario = new List<string> { "idusuario", "" + Var.idusuario };
                    datos.Add(test);
                    datos.Add(idusuario);
                    AnularFactura.RunWorkerAsync(datos);
                }
                else
                {
                    List<List<string>> datos = new List<List<string>>();
                    List<string> test = new List<string>() { "idfactura", idfactura };
                    string cadena = "";
                    for (int i = 0; i < lista.Children.Count; i++)
                    {
                        ElementoFactura el = (ElementoFactura)lista.Children[i];
                        if (el.chsel.IsChecked == true)
                        {
                            cadena += el.iddetalle;
                        }
                        if (i <= lista.Children.Count - 1)
                        {
                            cadena += ",";
                        }
                    }
                    List<string> cadenalista = new List<string> { "cadena", cadena };
                    Console.WriteLine(cadena);
                    datos.Add(test);
                    datos.Add(cadenalista);
                    AnularItems.RunWorkerAsync(datos);

                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Worker body for AnularFactura: posts the idfactura and idusuario pairs to
        /// anularfactura.php under prefijo and returns the Lectura as the result.
        /// </summary>
        private void Cargar_AnularFacturaProceso(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Lectura lee = bases.write(prefijo + "anularfactura.php", (List<List<string>>)e.Argument);
            e.Result = lee;
        }
    }
}
