/*
 * A grid tile that shows one product search result and reports clicks on it. The caller sets datos
 * before calling llenar, which builds the tile's text from that record and from shared Var
 * settings. A mouse press marks the tile as selected and raises DatosGuardados, and a double click
 * raises Doble; both events pass the same datos record in a ProductoEventArgs.
 */
using SYNORIO.Entidades;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System;
using SYNORIO.Utilidades;

namespace SYNORIO.Inventario
{
    /// <summary>
    /// Interaction logic for ItemCuadricula.xaml
    /// </summary>
    public partial class ItemCuadricula : UserControl
    {
        public delegate void ProductoEventHandler(object sender, ProductoEventArgs e);

        public event ProductoEventHandler DatosGuardados;
        public event ProductoEventHandler Doble;
        /// <summary>
        /// Must be set before llenar runs; both events pass this record on as their payload.
        /// </summary>
        public ProductosBusqueda datos;
        /// <summary>
        /// This control only sets this to true, on mouse down.
        /// </summary>
        public bool seleccionado = false;
        public int indice = 0;
        public ItemCuadricula()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Any exception, such as one from a null datos, is swallowed and leaves the text fields as
        /// they were.
        /// </summary>
        public void llenar()
        {
            try
            {

                string productodescripcion = "";
                // With marca and categoria both 1, the category and brand are each optional. For
                // example, with mostrarcategoria 1, mostrarmarca 0, category "Bebidas" and product
                // "Agua", the result is "Bebidas Agua".
                if (Var.marca == 1 && Var.categoria == 1)
                {
                    if (Var.mostrarcategoria == 1)
                    {
                        productodescripcion += datos.Categoria + " ";
                    }
                    productodescripcion += datos.Producto;
                    if (Var.mostrarmarca == 1)
                    {
                        productodescripcion += " " + datos.Marca;

                    }
                }
                else
                {
                    // When only marca is on, no category is added; when neither is on, only the
                    // category prefix is possible.
                    if (Var.marca == 1)
                    {
                        productodescripcion += datos.Producto;
                        if (Var.mostrarmarca == 1)
                        {
                            productodescripcion += " " + datos.Marca;

                        }
                    }
                    else
                    {
                        if (Var.mostrarcategoria == 1)
                        {
                            productodescripcion += datos.Categoria + " ";
                        }
                        productodescripcion += datos.Producto;

                    }
                }




                txtproducto.Text = productodescripcion;
                txtcodigobarra.Text = datos.Codigobarra;
                txtcodigo.Text = datos.Codigo;
                txtcantidad.Text = datos.Stock.ToString() == null ? "" : datos.Stock.ToString();
                txtprecio.Text = datos.Preciopre;





            }
            catch (Exception)
            {
            }
        }

        protected virtual void OnDatosGuardados(object sender, ProductoEventArgs e)
        {
            DatosGuardados?.Invoke(sender, e);
        }

        protected virtual void OnDoble(object sender, ProductoEventArgs e)
        {
            Doble?.Invoke(sender,e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The code section is only made visible here; otherwise it keeps whatever visibility
            // the XAML gives it.
            if(Var.usecodigo == 1)
            {
                gridcodigo.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            seleccionado = true;
            OnDatosGuardados(this, new ProductoEventArgs(this.datos));    
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OnDoble(this, new ProductoEventArgs(this.datos));   
        }
    }
}
