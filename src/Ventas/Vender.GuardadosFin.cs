/*
 * Adds products to the sale list, either as a batch delivered by a background worker or one at a
 * time, then recalculates through calcular and hides the cargalista indicator. Single items pass
 * through itemenviar, which requires a quantity above zero unless Var.sinstock is 1. A separate
 * worker body reads a Lectura from bases.read using the worker argument's text.
 */
#pragma warning disable CS8981
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using static System.Net.Mime.MediaTypeNames;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using System.Drawing.Printing;
using QRCoder;
using SYNORIO.Ventas;

namespace SYNORIO.Ventas
{
    public partial class Vender : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Runs on the UI thread when the background load of saved items completes; e.Result must
        /// be a List&lt;Producto&gt;, otherwise the cast throws; the error is then shown, the
        /// spinner hidden, and cargaguardados stays false.
        /// </summary>
        private void Cargar_GuardadoFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                List<Producto> item = ((List<Producto>)e.Result);
                foreach (Producto det in item)
                {
                    agregar_producto(det);
                }
                // Set only after every item is added; a failure part-way leaves the earlier items
                // in the list and this flag unchanged.
                cargaguardados = true;
                cargalista.Visibility = Visibility.Collapsed;
                calcular();
            }
            catch (Exception ex)
            {
                cargalista.Visibility = Visibility.Collapsed;
                MessageBox.Show(ex.Message);
            }
        }

        void itemenviar(Producto detalle)
        {
            // A null product, or one whose producto is null, is ignored without any message.
            if (detalle != null)
            {
                if (detalle.producto != null)
                {
                    // With Var.sinstock at 1 the quantity check is skipped, so an item with
                    // cantidad 0 is still added; otherwise cantidad 0 shows "Stock Insuficiente"
                    // and nothing is added.
                    if (Var.sinstock == 1)
                    {
                        cargalista.Visibility = Visibility.Visible;
                        Cargar_EnvioFin(detalle);
                    }
                    else
                    {
                        if (detalle.cantidad > 0)
                        {
                            cargalista.Visibility = Visibility.Visible;
                            Cargar_EnvioFin(detalle);
                        }
                        else
                        {
                            bases.mensaje(tipomensaje.aviso, "Stock Insuficiente");
                        }
                    }
                }
            }
        }

        void Cargar_EnvioFin(Producto datos)
        {
            agregar_producto(datos);
            calcular();
            // Hidden keeps the indicator's layout space, unlike the Collapsed used after the batch
            // load.
            cargalista.Visibility = Visibility.Hidden;
        }

        private void Cargar_CotizacionProceso(object sender, DoWorkEventArgs e)
        {
            // ToString throws here if no argument was passed; the Lectura reaches the worker's
            // completion event through e.Result.
            Lectura res = bases.read(e.Argument.ToString());
            e.Result = res;
        }
    }
}
