/*
 * Lets the user choose how many units of one ProductoEnvio to send in two quantity fields, caps
 * each at the product's stock and shows the subtotal. Typing in either field reruns calcular,
 * which parses both fields, caps a value that is too high, stores SubCantidad1 and SubCantidad2
 * and raises DatosGuardados so a listener can recompute. The remove button zeroes the row, marks
 * it eliminado and raises Limpiar.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades.Clases;

namespace SYNORIO.Envios
{
    /// <summary>
    /// Interaction logic for Elemento.xaml
    /// </summary>
    public partial class Elemento : UserControl
    {
        public ProductoEnvio producto;
        /// <summary>
        /// Set by Loaded, so calcular ignores TextChanged events raised before the control is
        /// loaded.
        /// </summary>
        private bool inicio = false;

        /// <summary>
        /// Public so the owner can tell that this row was removed.
        /// </summary>
        public bool eliminado = false;

        public event EventHandler DatosGuardados;

        public event EventHandler Limpiar;

        SYNORIO.Utilidades.Conexion bases = new Utilidades.Conexion();
        public Elemento(ProductoEnvio producto)
        {
            InitializeComponent();
            this.producto = producto;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            inicio = true;
            lbproducto.Text = producto.Detalle;
            lbcodigo.Text = producto.Codigo;
            lbprecio.Text = bases.dinero(producto.Compra);

            // A stock of zero or less hides that quantity's label and field.
            if (producto.Cantidad1 <= 0)
            {
                lbtc1.Visibility = Visibility.Hidden;
                lbcantidad.Visibility = Visibility.Hidden;
            }
            else
            {
                HintAssist.SetHelperText(lbcantidad, "Cantidad: " + producto.Cantidad1.ToString());
            }
            if (producto.Cantidad2 <= 0)
            {
                lbtc2.Visibility = Visibility.Hidden;
                lbcantidad2.Visibility = Visibility.Hidden;
            }
            else
            {
                HintAssist.SetHelperText(lbcantidad2, "Cantidad 2: " + producto.Cantidad2.ToString());
            }
        }

        private async void calcular() 
        {
            if (inicio)
            {
                try
                {
                    int c1 = 0;
                    int c2 = 0;

                    double s1 = 0;
                    double s2 = 0;
                    // An empty field counts as 0. Non-numeric text makes int.Parse throw, and the
                    // catch swallows it, so SubCantidad values stay as they were after the last
                    // successful run.
                    if (!lbcantidad.Text.Equals(""))
                    {
                        c1 = int.Parse(lbcantidad.Text);
                        
                        s1 = producto.Compra * c1;
                    }

                    if (!lbcantidad2.Text.Equals(""))
                    {
                        c2 = int.Parse(lbcantidad2.Text);

                        s2 = producto.Compra * c2;
                    }
                    // The else-if caps only one field per call, but writing the capped value
                    // raises TextChanged, which reruns calcular and can then cap the other field.
                    // Example: with a stock of 5, typing 8 resets the field to 5 and the subtotal
                    // to Compra × 5.
                    if (c1 > producto.Cantidad1)
                    {
                        bases.mensaje(2, "Debido a que la cantidad ingresada es mayor al stock, se coloco el maximo que se puede enviar.");

                        lbcantidad.Text = producto.Cantidad1.ToString();
                        c1 = producto.Cantidad1;
                        s1 = producto.Compra * c1;
                    }
                    else if (c2 > producto.Cantidad2)
                    {
                        bases.mensaje(2, "Debido a que la cantidad ingresada es mayor al stock, se coloco el maximo que se puede enviar.");
                        lbcantidad2.Text = producto.Cantidad2.ToString();
                        c2 = producto.Cantidad2;
                        s2 = producto.Compra * c2;
                    }

                    producto.SubCantidad1 = c1;
                    producto.SubCantidad2 = c2;
                    // The {0:C} text follows the current culture; Substring(1) drops its first
                    // character before "Q. " is added, so "$30.00" becomes "Q. 30.00".
                    lbsub.Text = "Q. " + string.Format("{0:C}", s1 + s2).Substring(1);

                    OnDatosGuardados(this, EventArgs.Empty);
                }
                catch (Exception)
                {
                    
                }
            }
            // Runs even before loading and moves the caret to the end of the first field after its
            // text has been rewritten.
            lbcantidad.Select(lbcantidad.Text.Length, 0);
            

        }

        private void lbcantidad2_TextChanged(object sender, TextChangedEventArgs e)
        {
            calcular();
        }

        protected virtual void OnDatosGuardados(object sender, EventArgs e)
        {
            DatosGuardados?.Invoke(sender, e);
        }
        protected virtual void OnLimpiar(object sender, EventArgs e)
        {
            Limpiar?.Invoke(sender, e);
        }

        private void bteliminar_Click(object sender, RoutedEventArgs e)
        {
            // Setting "0" raises TextChanged, so once the control is loaded calcular stores
            // SubCantidad1 = 0 and raises DatosGuardados before Limpiar is raised.
            lbcantidad.Text = "0";
            lbcodigo.Text = "0";
            lbprecio.Text = "0";
            eliminado = true;
            OnLimpiar(this, EventArgs.Empty);
          
        }

        private void lbcantidad2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(lbcantidad.Text, e);
        }

        private void lbcantidad_TextChanged(object sender, TextChangedEventArgs e)
        {
            calcular();
        }

        private void lbcantidad_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(lbcantidad.Text, e);
        }
    }
}
