/*
 * Asks the user to confirm removing one product: Loaded puts a question naming producto.Detalle
 * into txtmensaje, and the accept button closes the "RootDialog" host and sets si.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades.Clases;

namespace SYNORIO.Envios
{
    /// <summary>
    /// Interaction logic for Eliminar.xaml
    /// </summary>
    public partial class Eliminar : UserControl
    {
        ProductoEnvio producto;
        /// <summary>
        /// Public so it can be read after the dialog closes; only the accept button sets it to
        /// true.
        /// </summary>
        public bool si = false;
        public Eliminar(ProductoEnvio pr)
        {
            InitializeComponent();
            producto = pr;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            String mensaje = "¿Está seguro de que desea eliminar " + producto.Detalle;
            txtmensaje.Text = mensaje;
        }

        private void btaceptar_Click(object sender, RoutedEventArgs e)
        {
            // si is set after the close call, so code run synchronously by the close still sees
            // false.
            DialogHost.Close("RootDialog");
            si = true;
        }

        private void btcancelar_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
