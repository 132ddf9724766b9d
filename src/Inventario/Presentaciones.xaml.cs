/*
 * One editable presentation row, in which the user types price, quantity, sale and bonus values.
 * The parent subscribes to Eliminar and, when the delete button raises it, gets this control as
 * the sender; indice and idpresentacion are only held here. Keystrokes pass through Conexion
 * filters: price uses the decimal filter and the other fields the integer filter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SYNORIO.Utilidades;

namespace SYNORIO.Inventario
{
    /// <summary>
    /// Interaction logic for Presentaciones.xaml
    /// </summary>
    public partial class Presentaciones : UserControl
    {
        public event EventHandler Eliminar;
        Conexion bases = new Conexion();
        public int indice = 0;
        public int idpresentacion = 0;
        public Presentaciones()
        {
            InitializeComponent();


        }


        protected virtual void OnEliminar(object sender, EventArgs e)
        {
            Eliminar?.Invoke(sender, e);
        }

        private void bteliminar_Click(object sender, RoutedEventArgs e)
        {
            // Passes this control rather than the button, so handlers can tell which row asked to
            // be removed.
            OnEliminar(this, EventArgs.Empty);
        }

        private void txtprecio_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The filter gets the current text and the pending input event, so it can decide
            // whether to block the new characters.
            bases.bloqueodecimal(txtprecio.Text, e);
        }

        private void txtcantidad_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtcantidad.Text, e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With descuento at 0, the discount label and checkbox are collapsed and take no
            // layout space.
            if (Var.descuento == 0)
            {
                lbdescuento.Visibility = Visibility.Collapsed;
                chdescuento.Visibility = Visibility.Collapsed;
            }
        }

        private void txtventa_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtventa.Text, e);
        }

        private void txtbonificacion_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtbonificacion.Text, e);
        }
    }
}
