/*
 * One row of the shipment split dialog: shows a store name and two integer quantity boxes, filters
 * typed input through the shared integer blocker, and clears each box when it gains keyboard
 * focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Envios
{
    /// <summary>
    /// Lógica de interacción para ItemCantidad.xaml
    /// </summary>
    public partial class ItemCantidad : UserControl
    {
        Utilidades.Conexion bases = new Utilidades.Conexion();
        public ItemCantidad(String tienda)
        {
            InitializeComponent();
            txtienda.Content = tienda;
        }

        private void txtcantidad_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtcantidad.Text, e);
        }

        private void txtcantidad2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtcantidad2.Text, e);
        }

        /// <summary>
        /// Clearing on focus discards any prefilled value, so the user retypes the amount instead
        /// of appending to it.
        /// </summary>
        private void txtcantidad_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtcantidad.Text = "";
        }

        private void txtcantidad2_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtcantidad2.Text = "";
        }
    }
}
