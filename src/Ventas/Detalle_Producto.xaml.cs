/*
 * Product tile in the sales list: a double click raises DatosGuardados with the tile as sender,
 * and a right click opens that product's price dialog in the tile's own dialog host.
 */
using SYNORIO.Entidades.Clases;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SYNORIO.Ventas
{
    /// <summary>
    /// Lógica de interacción para Detalle_Producto.xaml
    /// </summary>
    public partial class Detalle_Producto : UserControl
    {

        public Producto producto;

        public event EventHandler DatosGuardados;

        public Detalle_Producto(Producto prod)
        {
            InitializeComponent();
            this.producto = prod;
        }

        protected virtual void OnDatosGuardados(object sender, EventArgs e)
        {
            DatosGuardados?.Invoke(sender, e);
        }
        

        private async void Grid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The identifier includes the product id so each tile's host is distinct and
            // DialogHost.Show targets only this tile.
            hostmen.Identifier = "men" + producto.idproducto;
            Precios mensaje = new Precios(producto.idproducto);
            await DialogHost.Show(mensaje, "men" + producto.idproducto);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Var.usecodigo == 1) { 
                gridcodigo.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // While the price dialog is open, double clicks are ignored so they don't also select
            // the product.
            if (!hostmen.IsOpen)
            {
                OnDatosGuardados(this, EventArgs.Empty);
                if (Var.mantener_busqueda_temp == 1)
                {
                    // When the search is kept, the tile is recoloured to mark it as already
                    // chosen.
                    corner.Background = new SolidColorBrush(Color.FromRgb(26, 129, 198));
                }
            }
        }
    }
}
