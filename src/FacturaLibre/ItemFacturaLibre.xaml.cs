using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SYNORIO.Utilidades;
using SYNORIO.Entidades;
using Newtonsoft.Json;
using SYNORIO.Entidades.Clases;
using MaterialDesignThemes.Wpf;
using System.Net.Http;

namespace SYNORIO.FacturaLibre
{
    /// <summary>
    /// Lógica de interacción para ItemFacturaLibre.xaml
    /// </summary>
    public partial class ItemFacturaLibre : UserControl
    {
        // Define el evento
        public event EventHandler Eliminar;
        public event EventHandler Actualizar;

        // Método para disparar el evento
        protected virtual void OnEliminar(object sender, EventArgs e)
        {
            Eliminar?.Invoke(sender, e);
        }

        protected virtual void OnActualizar(object sender, EventArgs e)
        {
            Actualizar?.Invoke(sender, e);
        }

        public int indice = 0;
        public int indice1 = 0;
        public int indice2 = 0;
        int cargadp = 0;
        public double total = 0; // Es el resultado de la operación
        public double descuento = 0;
        public double subtotal = 0;
        Conexion bases = new Conexion();
        /// <summary>
        /// Starts with a zero subtotal so the line shows a formatted amount before any input.
        /// </summary>
        public ItemFacturaLibre()
        {
            InitializeComponent();
            lbsub.Text = bases.dinero(0);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // calcular() does nothing until this flag is set, so TextChanged events raised while
            // the control is still building cannot raise Actualizar.
            cargadp = 1;
            lbproducto.Focus();
        }

        private void bteliminar_Click(object sender, RoutedEventArgs e)
        {
            OnEliminar(this, EventArgs.Empty);
        }

        //// PRODUCTO -> PRESIONA ENTER -> ENVIAR A CANTIDAD
        private void lbproducto_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                lbcantidad.Text = "";
                lbcantidad.Focus();
            }
        }

        //// CANTIDAD -> PRESIONA ENTER -> ENVIAR A PRECIO
        private void lbcantidad_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                lbprecio.Text = "";
                lbprecio.Focus();
            }
        }

        // BLOQUEO PARA QUE CANTIDAD SOLO ACEPTE NUMEROS
        private void lbcantidad_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(lbcantidad.Text, e);
        }

        //// PRECIO -> PRESIONA ENTER -> ENVIAR A DESCUENTO
        private void lbprecio_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                lbdescuento.Text = "";
                lbdescuento.Focus();
            }
        }

        private void calcular()
        {
            try
            {
                if (cargadp == 1)
                {
                    int actual = 0;
                    double actual2 = 0; // Primer Operador
                    double actual3 = 0; // Segundo Operador

                    // Validar Con el primer valor que ingresa el usuario
                    try { actual = int.Parse(lbcantidad.Text); } catch (Exception) { }

                    try { actual2 = double.Parse(lbprecio.Text); } catch (Exception) { }

                    try { actual3 = double.Parse(lbdescuento.Text); } catch (Exception) { }

                    // The discount applies per unit: quantity 3, price 10, discount 2 gives 30 - 6
                    // = 24. A discount above the price gives a negative subtotal.
                    descuento = actual3 * actual;
                    subtotal = actual * actual2;
                    subtotal = subtotal - descuento;
                    total = subtotal;

                    // Substring(1) drops the first character of the culture currency text and puts
                    // Var.moneda in its place. This assumes a one-character symbol at the front
                    // and no sign before it.
                    lbsub.Text = Var.moneda + ". " + string.Format("{0:C}", total).Substring(1);
                    // Raised after every recalculation so the owner can re-add all line totals.
                    OnActualizar(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
            }
        }

        // BLOQUEO PARA QUE PRECIO SOLO ACEPTE NUMEROS
        private void lbprecio_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueodecimal(lbprecio.Text, e);
        }

        private void lbdescuento_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueodecimal(lbdescuento.Text, e);
        }
        /// <summary>
        /// Quantity, price and discount edits all come here, so each recalculates the line.
        /// </summary>
        private void lbcantidad_TextChanged(object sender, TextChangedEventArgs e)
        {
            calcular();
        }
    }
}
