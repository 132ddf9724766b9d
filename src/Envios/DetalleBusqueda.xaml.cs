/*
 * Shows one ProductoEnvio as a search-result row and reports a double click on it through
 * DatosGuardados. The constructor builds the product's display text from the Var flags, stores it
 * on the product and fills the row's text boxes; the double-click handler then raises the event
 * with the control itself as sender, so a listener can read producto from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SYNORIO.Entidades.Clases;

namespace SYNORIO.Envios
{
    /// <summary>
    /// Interaction logic for DetalleBusqueda.xaml
    /// </summary>
    public partial class DetalleBusqueda : UserControl
    {
        public ProductoEnvio producto;

        public event EventHandler DatosGuardados;

        SYNORIO.Utilidades.Conexion bases = new Utilidades.Conexion();
        public DetalleBusqueda(ProductoEnvio p)
        {
            InitializeComponent();
            producto = p;
            
            string detalle;

            // Each flag counts only when it equals 1: with both set, Categoria "A", Producto "B"
            // and Marca "C" give "A B C", and with neither set just "B".
            if(Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
            {
                detalle = p.Categoria + " " + p.Producto + " " + p.Marca;
            }
            else if(Var.mostrarcategoria == 1 )
            {
                detalle = p.Categoria + " " + p.Producto;
            }
            else if(Var.mostrarmarca == 1)
            {
                detalle = p.Producto + " " + p.Marca;
            }
            else
            {
                detalle = p.Producto;
            }

            // Kept on the product itself, since Elemento and Eliminar display Detalle rather than
            // rebuilding it.
            p.Detalle = detalle;

            txtproducto.Text = p.Detalle;
            txtcodigobarra.Text = p.Codigo;
            txtcantidad.Text = p.Cantidad1.ToString();
            txtcantidad2.Text = p.Cantidad2.ToString();
            // The purchase price is shown as text produced by bases.dinero.
            txtprecio.Text = bases.dinero(p.Compra);
        }
        protected virtual void OnDatosGuardados(object sender, EventArgs e)
        {
            Console.WriteLine("Evento del clicj en item");
            DatosGuardados?.Invoke(sender, e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("Doble click en item");
            // Passes this, not the original sender, so subscribers receive the row control.
            this.OnDatosGuardados(this, EventArgs.Empty);
            
        }
    }
}
