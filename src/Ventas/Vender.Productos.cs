/*
 * Manages the cart of the Vender sale screen: product rows in the lista panel, their merging,
 * removal and totals, plus background handlers that print the sale document and post the sale.
 * calcular rebuilds the subtotal, discount, profit and total fields from every loaded row and
 * writes them to the labels; cambio, DatosPresentacion and quitar each finish by calling it.
 * localizar raises the quantity of rows that already hold an inventory id, enforcing stock unless
 * Var.sinstock is 1. Cargar_PDFProceso sets the document title, prints, and passes its argument on
 * as the result that Cargar_PDFFin branches on.
 */
using Newtonsoft.Json;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Formatos;
using SYNORIO.Utilidades;
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Interaction logic for Vender.xaml
    /// </summary>
    public partial class Vender : UserControl
    {
        private void agregar_producto_nuevo(Entidades.Clases.Producto producto)
        {
            agregar_producto(producto);
        }

        private void calcular()
        {
            try
            {
                // These are fields that the loop adds into, so they must be reset first; without
                // the reset, each recalculation would add onto the previous totals.
                total = 0;
                subtotal = 0;
                totaldescuento = 0;
                totalganancia = 0;
                for (int i = 0; i <= lista.Children.Count- 1; i++)
                {
                    Entidades.Controles.Producto bx = (Entidades.Controles.Producto)lista.Children[i];
                    // A row just added fills its fields in its own Loaded, which WPF raises later;
                    // its quantity change then recalculates through cambio.
                    if (!bx.IsLoaded) continue;
                    // An empty or non-numeric quantity or discount throws here. The catch then
                    // shows a message, and the labels keep their previous values because they are
                    // only written after the loop.
                    int cantidad = int.Parse(bx.lbcantidad.Text);

                    double subt = bx.producto.Prese.preciosel;
                    double descuento = double.Parse(bx.txtdescuento.Text);
                    Console.WriteLine(descuento);


                    // The subtotal uses the selected presentation price before any discount. For
                    // example, price 10, quantity 3 and discount 2 add 30 to the subtotal and 6 to
                    // totaldescuento, and give a discounted unit price of 8, so the profit added
                    // is (8 - compra) * 3.
                    subtotal = (subt * cantidad) + subtotal;
                    Console.WriteLine(this.subtotal);

                    subt = subt - descuento;
                    Console.WriteLine(subt);

                    totaldescuento = (descuento * cantidad) + totaldescuento;
                    Console.WriteLine(this.totaldescuento);

                    double gan = subt - bx.producto.compra;
                  totalganancia = (gan * cantidad) + totalganancia;
                   

                    // The total adds each product's own Subtotal property rather than the values
                    // computed above, so it reflects however that property prices the row.
                    total = bx.producto.Subtotal + total;
                }
                lbsubtotal.Content = bases.dinero(this.subtotal);
                lbtotal.Content = bases.dinero(this.total);
               
                txtdescuento.Content = bases.dinero(totaldescuento);
                // This counts rows, not units, and it includes rows that were skipped because they
                // had not loaded yet.
                itemscarrito.Content = lista.Children.Count;
            }
            catch (Exception)
            {
                bases.mensaje(2, "Hay campos vacios, verifica los datos");
            }
        }

        /// <summary>
        /// Returns 1 when at least one row matches idinven and 0 otherwise. The loop does not stop
        /// at the first match, so every matching row gets one more unit; the cantidad parameter is
        /// not read.
        /// </summary>
        private int localizar(int idinven, int cantidad)
        {
            int consecutivo = 0;
            try
            {
                for (int i = 0; i <= lista.Children.Count - 1; i++)
                {
                    Entidades.Controles.Producto bx = (Entidades.Controles.Producto)lista.Children[i];
                    if (bx.producto.idinventario == idinven)
                    {
                        consecutivo = 1;
                        // The quantity is raised before the stock check and is lowered again below
                        // if it exceeds the stock, so the row ends unchanged on failure.
                        bx.producto.cantidad = bx.producto.cantidad + 1;

                        // When sinstock is 1, the stock limit is ignored and the row can exceed
                        // its stock.
                        if (Var.sinstock == 1)
                        {
                            bx.lbcantidad.Text = bx.producto.cantidad.ToString();
                            bx.lbsub.Text = bases.dinero(bx.producto.Subtotal);
                            Console.WriteLine("local1");
                        }
                        else
                        {
                            // With a stock of 5, a row going from 5 to 6 fails this check, shows
                            // the message and returns to 5.
                            if (bx.producto.cantidad <= bx.producto.stock)
                            {
                                bx.lbcantidad.Text = bx.producto.cantidad.ToString();
                                bx.lbsub.Text = bases.dinero(bx.producto.Subtotal);
                            }
                            else
                            {
                                bases.mensaje(2, "Stock Insuficiente");
                                bx.producto.cantidad = bx.producto.cantidad - 1;
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; the return value may already be 1 if a match was found
                // before the failure.
                Console.WriteLine(e.Message);
            }

            return consecutivo;
        }

        private void cambio(object sender, EventArgs e)
        {
            try
            {
                Entidades.Controles.Producto bx = (Entidades.Controles.Producto)sender;
                // Skipping an empty quantity avoids the int.Parse failure in calcular while the
                // user is still typing.
                if (!bx.lbcantidad.Text.Equals(""))
                {
                    calcular();

                }
            }
            catch (Exception)
            {
            }
        }


        private  void DatosPresentacion(object sender, EventArgs e)
        {
            calcular();
        }

        /// <summary>
        /// Deletes every row whose eliminado flag is set, awaiting the stored-row deletion before
        /// the row leaves the panel. Any exception is swallowed, so a failed deletion also skips
        /// the recalculation.
        /// </summary>
        private async  void quitar(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i <= lista.Children.Count - 1; i++)
                {
                    Entidades.Controles.Producto bx = (Entidades.Controles.Producto)lista.Children[i];

                    

                    if (bx.eliminado)
                    {
                        // Only the removed item's stored row is deleted.
                        await bd.EliminarFilaAsync(bx.producto.idinventario);
                        lista.Children.RemoveAt(i);
                    }

                }

                // Totals are rebuilt after the removals so the labels no longer count the deleted
                // rows.
                calcular();
            }
            catch (Exception)
            {
                
            }
        }


        private void Cargar_PDFProceso(object sender, DoWorkEventArgs e)
        {
            // Later assignments overwrite earlier ones: tipo 2 replaces the affiliation title, and
            // tipo 3 or 4 replaces everything. For example, GEN with tipo 4 and numero 15 gives
            // "COTIZACION NO. 15". If neither rule matches, documento keeps its prior value.
            if(Var.afiliacion.Equals("GEN"))
            {
                formatoc.documento = "FACTURA";
            }
            if(Var.afiliacion.Equals("FPEQ"))
            {
                formatoc.documento = "FACTURA PEQUEÑO CONTRIBUYENTE";
            }

            if (formatoc.tipo== 2 && Var.afiliacion.Equals("GEN"))
            {
                formatoc.documento = "FACTURA CAMBIARIA";
            }

            if (formatoc.tipo == 2 && Var.afiliacion.Equals("FPEQ"))
            {
                formatoc.documento = "FACTURA CAMBIARIA PEQUEÑO CONTRIBUYENTE";
            }

            if (formatoc.tipo == 3)
            {
                formatoc.documento = "COMPROBANTE";
            }
            if (formatoc.tipo == 4)
            {
                formatoc.documento = "COTIZACION NO. " + formatoc.numero;
            }

            

            // Thermal printers use their own layout regardless of Var.formato; otherwise format 1
            // uses the first entry of Var.formatos.
            if (impresora.termica)
            {
                Termica imrpimir = new Termica();
                imrpimir.generar(formatoc, impresora.impresora);
            }
            else
            {
                if (Var.formato == 1)
                {
                    Carta_Nuevo imrpimir = new Carta_Nuevo();
                    imrpimir.generar(impresora.impresora, formatoc, Var.formatos[0]);
                }
                else
                {
                    Peldevo imrpimir = new Peldevo();

                    imrpimir.generar(impresora.impresora, formatoc);
                }
            }

            // The argument is passed through unchanged so that the completion handler knows which
            // print job finished.
            e.Result = e.Argument;
        }

        private void Cargar_PDFFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // A result of 1 prints the extra receipt. Otherwise, tipoimpresion 3 with preimprimir
            // non-zero counts as a quotation, and the cart is kept rather than cleared.
            if (int.Parse(e.Result.ToString()) == 1 )
            {
                imprimir_comprante_extra();
            }else
            {
                Console.WriteLine(tipoimpresion.ToString() + " " + Var.preimprimir.ToString());
                if (tipoimpresion == 3)
                {
                    if (Var.preimprimir == 0)
                    {
                        cargalista.Visibility = Visibility.Collapsed;
                        bases.mensaje(1, "Venta Existosa");
                        txtcodigo.Focus();
                        limpiar();
                        
                        
                    }
                    else
                    {
                        cargalista.Visibility = Visibility.Collapsed;
                        bases.mensaje(1, "Cotizacion Generada");
                    }
                }
                else
                {
                    if (!linkg.Equals(""))
                    {
                        // The stored link is cleared before the screen is reset for the next sale.
                        linkg = "";
                    }
                    cargalista.Visibility = Visibility.Collapsed;
                    bases.mensaje(1, "Venta Existosa");
                    txtcodigo.Focus();
                    limpiar();
                }
            }
            
        }

        private void Cargar_PagoProceso(object sender,
                                        DoWorkEventArgs e)
        {
            // Posts parametrosventa to the generarventa.php endpoint under prefijo, and returns
            // the Lectura as the worker result for the completion handler.
            Lectura v = bases.write(prefijo + "generarventa.php",
                                            parametrosventa);
            e.Result = v;
            Console.WriteLine("Documento  4" + documento.ToString());
        }

    }
}
