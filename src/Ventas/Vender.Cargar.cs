/*
 * Loads the rows of a finished quotation into the sale once its background worker completes. Each
 * entry in the result's Datos list is re-parsed as JSON, turned into a Producto with its
 * presentation, price and quantity set, and passed to agregar_producto. The loading indicator is
 * then hidden and cnit is called, whether or not loading succeeded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SYNORIO.Entidades.Clases;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Animation;
using MaterialDesignThemes.Wpf;
using QRCoder;
using RestSharp;
using SYNORIO.Utilidades;
using System.Windows.Threading;
using System.Windows.Resources;
using SYNORIO.Entidades;
using System.Windows.Media.Effects;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para Vender.xaml
    /// </summary>
    public partial class Vender : UserControl
    {
        private void Cargar_CotizacionFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any exception, including a bad cast of the result or a missing or non-numeric field,
            // is shown to the user here, and rows after the failing one are not added.
            try
            {
                // If the worker ended with an error, reading e.Result throws, and the catch below
                // shows that message.
                Lectura re = ((Lectura)e.Result);

         


                // A null Datos adds no rows but still falls through to hiding the indicator and
                // calling cnit.
                if (re.Datos != null)
                {

                    for (int i = 0; i <= re.Datos.Count - 1; i++)
                    {

                        Console.WriteLine(re.Datos[i].ToString() + "     ");
                        
                        // Each entry is turned back into text and parsed again, so fields are read
                        // by name from the parsed JSON.
                        dynamic data = JsonConvert.DeserializeObject(re.Datos[i].ToString());

                        // int.Parse and double.Parse use the current culture, so the decimal
                        // separator in "compra" must match it.
                        Producto producto = new Producto()
                        {
                            correlativo = data["correlativo"].ToString(),
                            codigo = data["codigo"].ToString(),
                            categoria = data["categoria"].ToString(),
                            producto = data["producto"].ToString(),
                            marca = data["marca"].ToString(),
                            stock = int.Parse(data["stock"].ToString()),
                            cantidad1 = int.Parse(data["cantidad1"].ToString()),
                            cantidad2 = int.Parse(data["cantidad2"].ToString()),
                            idinventario = int.Parse(data["idinventario"].ToString()),
                            idproducto = int.Parse(data["idproducto"].ToString()),
                            compra = double.Parse(data["compra"].ToString()),
                            idpresentacion = int.Parse(data["idpresentacion"].ToString()),
                            presentaciones = data["presentaciones"].ToString()
                        };


                        // Both Prede and Prese are read from PredePedido.
                        producto.Prede = producto.PredePedido;
                        producto.Prese = producto.PredePedido;
                        // cantidad is a separate field from cantidad1 and cantidad2.
                        producto.cantidad = int.Parse(data["cantidad"].ToString());
                        // The selected price starts as the default presentation price, so each
                        // quoted pack is charged exactly that price.
                        producto.Prese.preciosel = producto.Prede.precio;
              

                        // Called only after presentation, quantity and selected price are set, so
                        // it receives a complete product.
                        agregar_producto(producto);






                    }

                  
   

                }

                

            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

            // Runs after the try and catch, so the indicator is hidden even when loading fails.
            cargalista.Visibility = Visibility.Hidden;
            cnit();

        }



    }
}
