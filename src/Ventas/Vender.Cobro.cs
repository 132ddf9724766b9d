/*
 * Runs the sales screen's checkout side: keyboard shortcuts, dialogs that fill in the client,
 * quotation or products, field filters and range checks, a reset of the whole sale, and the
 * completion of background lookups. Handlers share the control's fields (total, cliente, formatoc,
 * tipoimpresion, idcotizacion), so a value set in one place is read by pagara, itemenviar and the
 * workers. Each BackgroundWorker gets a request URL as its argument; the DoWork half runs off the
 * UI thread and only the completed half touches controls. limpiar returns all of that shared state
 * to its starting values after a sale.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using Newtonsoft.Json.Linq;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para Vender.xaml
    /// </summary>
    public partial class Vender : UserControl
    {
        /// <summary>
        /// Reprints with print type 2 and document type 3, keeping only the items flagged omitir
        /// before starting the PDF worker with argument 0.
        /// </summary>
        private void imprimir_comprante_extra()
        {
            tipoimpresion = 2;

            Console.WriteLine("Se limpia");
            formatoc.tipo = 3;
            // Walks backwards so RemoveAt does not shift items not yet visited; for example, with
            // items [a:false, b:true, c:false], i=2 removes c, i=1 keeps b and i=0 removes a,
            // leaving [b].
            for (int i = formatoc.items.Count -1; i >= 0; i--)
            {
                if (!formatoc.items[i].omitir)
                {
                    formatoc.items.RemoveAt(i);
                }
            }
            CargarPDF.RunWorkerAsync(0);
        }



        /// <summary>
        /// Asks through the shared "RootDialog" host whether to retry; answer 1 runs the whole
        /// payment again through pagara, and any failure while showing the dialog is swallowed.
        /// </summary>
        private async void reintentar()
        {
            try
            {
                Mensaje mensaje = new Mensaje(3, "Hubo un error en la certificacion, quieres intentar de nuevo?");
                await DialogHost.Show(mensaje, "RootDialog");
                if (mensaje.respuesta == 1)
                {
                    pagara();
                }
            }
            catch (Exception)
            { }
        }

        private string obtener_fecha()
        {
            // Takes the day from the picker, or today if none is picked, and the time from the
            // current clock, then appends a fixed -06:00 offset whatever the machine's zone is.
            var fecha = dpfecha.SelectedDate ?? DateTime.Today;
            var hora = DateTime.Now;
            return $"{fecha:yyyy-MM-dd}T{hora:HH:mm:ss}-06:00";
        }

        /// <summary>
        /// F1–F3 pick the document type, F4, F6 and F8 move focus, F5 pays and F7 opens product
        /// search.
        /// </summary>
        private  void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                chcertificar.IsChecked = true;
            if (e.Key == Key.F2)
                chcotizacion.IsChecked = true;
            if (e.Key == Key.F3)
                chcomprobante.IsChecked = true;
            if (e.Key == Key.F4)
                lbnit.Focus();
            if (e.Key == Key.F5)
                pagara();
            if (e.Key == Key.F6)
                txtefectivo.Focus();
            if (e.Key == Key.F7)
                buscar();
            if (e.Key == Key.F8)
                txtcodigo.Focus();
            if (e.Key == Key.F9)
            {
                // Wraps the payment combo around: with 3 items, index 2 is greater than 1 and goes
                // back to 0, while 0 and 1 step forward; an unset index of -1 also becomes 0.
                if (cmbpago.SelectedIndex > (cmbpago.Items.Count - 2))
                    cmbpago.SelectedIndex = 0;
                else
                    cmbpago.SelectedIndex += 1;
            }
        }

        private void chna_Checked(object sender, RoutedEventArgs e)
        {
            expander.Visibility = Visibility.Collapsed;
        }

        private void chna_Unchecked(object sender, RoutedEventArgs e)
        {
            expander.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the change due only when the cash typed covers the total; for example, a total of
        /// 85.50 and 100 typed gives 14.50. Text that fails to parse, including empty text, shows
        /// 0.
        /// </summary>
        private void txtefectivo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                double efectivo = Double.Parse(txtefectivo.Text);
                if (efectivo >= this.total)
                {
                    double operacion = efectivo - this.total;
                    lbefectivo.Content = bases.dinero(operacion);
                }
            }
            catch (Exception)
            {
                lbefectivo.Content = bases.dinero(0);
            }
        }

        /// <summary>
        /// A quotation id of 0 means nothing was chosen; otherwise the client fields and
        /// idcotizacion are filled and the quotation's lines are loaded by the CargarCotizaciones
        /// worker.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            Cargar_Cotizacion buscador = new Cargar_Cotizacion();
            await DialogHost.Show(buscador, "RootDialog");
            if (buscador.cotizacion.idcotizacion != 0)
            {
                lbnit.Text = buscador.cotizacion.nit;
                lbcliente.Text = buscador.cotizacion.cliente;
                lbdireccion.Text = buscador.cotizacion.direccion;
                idcotizacion = buscador.cotizacion.idcotizacion;
                CargarCotizaciones.RunWorkerAsync(prefijo + "cargar_detallecotizacion.php?idcotizacion=" +
                    idcotizacion.ToString() + "&marca=" + Var.marca
                    + "&categoria=" + Var.categoria);
            }
        }

        /// <summary>
        /// Passes the current text and the pending input to bases.bloqueoint, which decides whether
        /// the keystroke is kept.
        /// </summary>
        private void txtdias_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtdias.Text, e);
        }

        private void txtabono_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueodecimal(txtabono.Text, e);
        }

        private void dpfecha_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DateTime hoy = DateTime.Today;
            // Keeps the sale date within five days either side of today. A null SelectedDate makes
            // both lifted comparisons false, so clearing the picker is not reset here.
            if (dpfecha.SelectedDate < hoy.AddDays(-5) || dpfecha.SelectedDate > hoy.AddDays(5))
            {
                bases.mensaje(2, "Fecha fuera del rango permitido.");
                dpfecha.SelectedDate = hoy;
            }
        }

        private void lbtelefono_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(lbtelefono.Text, e);
        }

        /// <summary>
        /// Copies the chosen client into both the text boxes and the cliente object. A failing
        /// idcliente parse is swallowed after the text boxes are already filled.
        /// </summary>
        private async void btcliente_Click(object sender, RoutedEventArgs e)
        {
            Buscar_Cliente buscador = new Buscar_Cliente();
            await DialogHost.Show(buscador, "RootDialog");
            if (buscador.cliente1 != null)
            {
                if (buscador.cliente1.idcliente != null)
                {
                    try {
                        lbnit.Text = buscador.cliente1.nit;
                        lbcliente.Text = buscador.cliente1.nombre;
                        lbdireccion.Text = buscador.cliente1.direccion;
                        lbtelefono.Text = buscador.cliente1.telefono;
                        cliente.idcliente = int.Parse(buscador.cliente1.idcliente.ToString());
                        cliente.cliente = buscador.cliente1.nombre;
                        cliente.direccion = buscador.cliente1.direccion;
                        cliente.nit = buscador.cliente1.nit;
                        cliente.telefono = buscador.cliente1.telefono;
                    } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Clamps credit days to 1–60. Writing Text raises this handler again, but the new value is
        /// in range, so it stops there; empty or non-numeric text is ignored.
        /// </summary>
        private void txtdias_TextChanged(object sender, TextChangedEventArgs e)
        {
            int valor = 0;
            
            try
            {
                valor = int.Parse(txtdias.Text);
                if (valor>60)
                {
                    bases.mensaje(2, "El valor maximo es de 60 dias");
                    txtdias.Text = "60";
                } else if (valor < 1)
                {
                    bases.mensaje(2, "El valor minimo es de 1 dia");
                    txtdias.Text = "1";
                }
            } catch (Exception) { }
        }
        

        private void cmbpago_DropDownClosed(object sender, EventArgs e)
        {
            // Only the third option (index 2) shows the down-payment panel; any other index leaves
            // it as it was.
            switch (cmbpago.SelectedIndex)
            {
                case 0:
                    lyabono.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    lyabono.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    lyabono.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void txtefectivo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueodecimal(txtefectivo.Text, e);
        }

        private void btbuscar_Click(object sender, RoutedEventArgs e)
        {
            buscar();
        }

        /// <summary>
        /// Adds each product returned by the search dialog to the cart through itemenviar, in the
        /// order the dialog returns them.
        /// </summary>
        private async void buscar()
        {
            Buscador buscador = new Buscador();
            await DialogHost.Show(buscador, "RootDialog");
            if (buscador.detalle != null)
            {
                foreach (Producto producto in buscador.detalle)
                {
                    itemenviar(producto);
                }
            }
        }


        /// <summary>
        /// Returns 1 if nit, client name or address is empty, and 0 otherwise. Every empty field
        /// shows its own message, so up to three can appear in one call.
        /// </summary>
        private int verificar_fel()
        {
            int respuesta = 0;
            if (lbnit.Text.Equals(""))
            {
                respuesta = 1;
                bases.mensaje(2, "Ingresa un numero de nit");
            }
            if (lbcliente.Text.Equals(""))
            {
                respuesta = 1;
                bases.mensaje(2, "Ingresa un nombre de cliente");
            }
            if (lbdireccion.Text.Equals(""))
            {
                respuesta = 1;
                bases.mensaje(2, "Ingresa una direccion del cliente");
            }
            return respuesta;
        }


        private void lbnit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueonit(lbnit.Text, e);
        }


        //cargar nit
        private void Cargar_NitProceso(object sender, DoWorkEventArgs e)
        {

            // Runs on the worker thread: reads the URL passed as the argument and hands the
            // Lectura to Cargar_NitFin through e.Result.
            Lectura lectura = bases.read(e.Argument.ToString());
            e.Result = lectura;

        }
        /// <summary>
        /// Runs on the UI thread. Reading e.Result after the worker threw raises an exception,
        /// which the empty catch absorbs.
        /// </summary>
        private void Cargar_NitFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            { 
                //se obtiene el resultado obtenido por e.result
                Lectura lectrua = (Lectura)e.Result;
                if (lectrua.Datos != null)
                {
                    // Each record overwrites cliente, so when several come back the last one is
                    // what remains.
                    for (int i = 0; i <= lectrua.Datos.Count - 1; i++)
                    {
                        dynamic datos = Newtonsoft.Json.JsonConvert.DeserializeObject(lectrua.Datos[i].ToString());

                        //se valida la respuesta obtenida.
                        cliente.idcliente = int.Parse(datos["idcliente"].ToString());
                        cliente.nit = datos["nit"].ToString();
                        cliente.cliente = datos["nombre"].ToString();
                        cliente.direccion = datos["direccion"].ToString();
                        cliente.telefono = datos["telefono"].ToString();
                        // Id 0 together with an empty name is treated as an unknown nit, and the
                        // form fields are left as they were.
                        if (cliente.idcliente == 0 && cliente.cliente.Equals(""))
                        {
                            bases.mensaje(2, "Nit Invalido");
                        }
                        else
                        {
                            lbcliente.Text = cliente.cliente;
                            lbdireccion.Text = cliente.direccion;
                            lbtelefono.Text = cliente.telefono;
                        }
                    }
                }
                else
                {
                    // No data and a state that is not true is reported through bases.error with
                    // "Root"; no data with a true state does nothing.
                    if (lectrua.Estado != true)
                    {
                        bases.error("Root");
                    }
                }
            }
            catch (Exception)
            {
            }
            // Outside the try, so the loading indicator is hidden even when parsing fails.
            carganit.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Resets the sale after it finishes: a new Documento, zeroed totals, an empty cart and
        /// cleared client fields, and the local store is emptied through bd.eliminar.
        /// </summary>
        private void limpiar()
        {
            formatoc = new Documento();
            cmbpago.SelectedIndex = 0;
            dpfecha.SelectedDate = DateTime.Now;
            documento = 0;
            itemscarrito.Content = "0";
            lbcliente.Clear();
            lbtelefono.Clear();
            lbdireccion.Clear();
            lbefectivo.Content = bases.dinero(0);
            lbsubtotal.Content = bases.dinero(0);
            lbtotal.Content = "0";
            lista.Children.Clear();
            lyabono.Visibility = Visibility.Collapsed;
            metodo = 0;
            parametrosventa.Clear();
            subtotal = 0;
            tipoimpresion = 0;
            total = 0;
            totaldescuento = 0;
            totalganancia = 0;
            txtabono.Text = "";
            txtcodigo.Focus();
            txtefectivo.Text = "";
            txtdescuento.Content = bases.dinero(0);
            txtdias.Text = "";
            lbnit.Text = "";
            bd.eliminar();
            // Re-selects the default document type from Var.documento; a value outside 1–4 leaves
            // the check boxes as they are.
            switch (Var.documento)
            {
                case 1:
                    chcertificar.IsChecked = true;
                    break;
                case 2:
                    chcotizacion.IsChecked = true;
                    break;
                case 3:
                    chcomprobante.IsChecked = true;
                    break;
                case 4:
                    chna.IsChecked = true;
                    break;
            }
        }
        private void txtcodigo_KeyDown(object sender, KeyEventArgs e)
        {

            // Enter with non-blank text shows the spinner and looks the code up for the current
            // marca, categoria and store. The text goes into the query as typed.
            if (e.Key == Key.Enter)
            {
                try
                {
                    if (!txtcodigo.Text.Trim().Equals(""))
                    {
                        cargabusqueda.Visibility = Visibility.Visible;
                        // Pressing Enter again while the worker is still busy makes RunWorkerAsync
                        // throw InvalidOperationException, which the catch swallows, so the
                        // repeated lookup is dropped.
                        CargarCodigo.RunWorkerAsync(prefijo + "codigo.php?codigo=" + txtcodigo.Text + "&marca=" + Var.marca + "&categoria=" + Var.categoria + "&idtienda=" + Var.idtienda);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
