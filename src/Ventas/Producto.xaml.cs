/*
 * Shows one product line of a sale and lets the user edit its quantity, presentation, unit price
 * and discount, keeping the Entidades.Clases.Producto passed to the constructor in step with the
 * fields. Loaded fills the presentation combo box and the initial texts. After that, the
 * TextChanged and DropDownClosed handlers check input against stock and discount limits, write it
 * into producto and redraw the subtotal from producto.Subtotal. They then raise DatosGuardados so
 * subscribers can react. On lost focus or a presentation change, actualizar saves the line through
 * SQLLite.SaveOrUpdateAsync, and exceptions in the handlers are swallowed.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Entidades.Controles
{
    /// <summary>
    /// Lógica de interacción para Producto.xaml
    /// </summary>
    public partial class Producto : UserControl
    {
        /// <summary>
        /// Raised after a quantity, price, presentation or discount edit has been written into
        /// producto and the subtotal redrawn.
        /// </summary>
        public event EventHandler DatosGuardados;
        public event EventHandler Limpiar;
        public event EventHandler Presentacion;

        /// <summary>
        /// Set to true only in UserControl_Loaded; the quantity handler and calcu_desc ignore text
        /// changes until then.
        /// </summary>
        bool inicio = false;
        public bool eliminado = false;
        /// <summary>
        /// Every handler reads and changes this instance, and the subtotal label is always taken
        /// from its Subtotal.
        /// </summary>
        public Entidades.Clases.Producto producto = new Entidades.Clases.Producto();
         SQLLite db = new SQLLite();

        public Producto(Entidades.Clases.Producto pro)
        {
            InitializeComponent();
            producto = pro;
        }

        /// <summary>
        /// Formats an amount as Var.moneda plus ". " and the culture currency string with its first
        /// character dropped. For example, 12.5 under a culture that gives "$12.50" becomes
        /// Var.moneda + ". 12.50". Negative amounts are made positive before formatting and get a
        /// "-" placed after the dot instead.
        /// </summary>
        public String dinero(double monto)
        {
            if (monto < 0)
            {
                monto = monto * -1;
                return Var.moneda + ". -" + String.Format("{0:C}", monto).Substring(1);
            }
            else
            {
                return Var.moneda + ". " + String.Format("{0:C}", monto).Substring(1);
            }
        }

        protected virtual void OnDatosGuardados(object sender, EventArgs e)
        {
            if (DatosGuardados != null)
                DatosGuardados(sender, e);
        }


        /// <summary>
        /// Stores a typed unit price as the presentation's selected price. The guard checks the
        /// quantity box, not the price box, and any parse failure is silently ignored.
        /// </summary>
        private async void lbprecio_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!lbcantidad.Text.Equals(""))
                {
                    Double precio = Double.Parse(lbprecio.Text);


                    producto.Prese.preciosel = precio;



                    lbsub.Text = dinero(producto.Subtotal);

                    OnDatosGuardados(this, EventArgs.Empty);
                }
            }
            catch (Exception) { }
        }

        private void lbprecio_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bloqueodecimal(lbprecio.Text, e);
        }

        private void lbprecio_LostFocus(object sender, RoutedEventArgs e)
        {
            actualizar();
        }

        /// <summary>
        /// Saves inventory id, quantity, presentation id and discount. When the quantity box is
        /// empty it shows a dialog instead of saving, and any failure is swallowed because the
        /// method is async void.
        /// </summary>
        private async void actualizar()
        {
            try
            {
                if (lbcantidad.Text.Equals(""))
                {
                    var mensaje = new Mensaje(2, "Ingresa una cantidad.");
                    await DialogHost.Show(mensaje, "RootDialog");

                }
                else
                {
                    await db.SaveOrUpdateAsync(producto.idinventario, producto.cantidad, producto.Prese.idpresentacion, producto.descuento);
                }
            }
            catch (Exception) { }
        }
        private void lbcantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            actualizar();
        }

        private void txtdescuento_LostFocus(object sender, RoutedEventArgs e)
        {
            actualizar();
        }

        /// <summary>
        /// Lets digits (codes 48 to 57) through and lets one '.' (code 46) through only if the text
        /// has none yet; everything else is marked handled so it is not inserted. Convert.ToChar
        /// needs e.Text to be exactly one character.
        /// </summary>
        public void bloqueodecimal(string txtcantidad, TextCompositionEventArgs e)
        {
            int valor = System.Convert.ToInt32(System.Convert.ToChar(e.Text));
            if (valor >= 48 && valor <= 57)
            {
                e.Handled = false;
            }
            else
            {
                if (valor == 46)
                {
                    if (txtcantidad.Contains("."))
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        protected virtual void OnPresentacion(object sender, EventArgs e)
        {
            if (Presentacion != null)
                Presentacion(sender, e);
        }

        protected virtual void OnLimpiar(object sender, EventArgs e)
        {
            if (Limpiar != null)
                Limpiar(sender, e);
        }


        /// <summary>
        /// Zeroing the texts re-raises their TextChanged handlers, so producto's quantity and
        /// selected price are also set to 0 before Limpiar is raised.
        /// </summary>
        private void bteliminar_Click(object sender, RoutedEventArgs e)
        {
            lbcantidad.Text = "0";
            lbcodigo.Text = "0";
            lbprecio.Text = "0";
            eliminado = true;
            OnLimpiar(this, EventArgs.Empty);
        }

        private async void lbcantidad_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (inicio)
            {


                try
                {
                    if (!lbcantidad.Text.Equals(""))
                    {
                        var cantidad = int.Parse(lbcantidad.Text);
                        // The stock check counts base units, that is, the quantity times the units
                        // in the chosen presentation.
                        var total = cantidad * producto.Prese.cantidad;

                        if (total <= producto.stock)
                        {
                            producto.cantidad = cantidad;
                            lbsub.Text = dinero(producto.Subtotal);
                        }
                        else
                        {
                            // When Var.sinstock is 0 the quantity is capped. For example, with
                            // stock 25 and 12 units per presentation, typing 3 gives 36 > 25, so
                            // the box is reset to 25 / 12 = 2.
                            if (Var.sinstock == 0)
                            {
                                
                                    var mensaje = new Mensaje(4, "Debido a que la cantidad ingresada es mayor al stock, se coloco el maximo que se puede enviar.");
                                    await DialogHost.Show(mensaje, "RootDialog");

                                    int valor = 0;
                                    if (producto.Prese.cantidad > 0)
                                    {
                                        valor = producto.stock / producto.Prese.cantidad;
                                    }
                                    // Setting Text re-enters this handler with the capped value,
                                    // which now passes the stock check.
                                    lbcantidad.Text = valor.ToString();

                                    producto.cantidad = valor;

                                    lbsub.Text = dinero(producto.Subtotal);


                                
                            }
                            else
                            {
                                producto.cantidad = cantidad;

                                lbsub.Text = dinero(producto.Subtotal);
                            }
                        }

                        OnDatosGuardados(this, EventArgs.Empty);
                    }
                }
                catch (Exception) { }

            }
            // Keeps the caret at the end after programmatic text changes; this runs even before
            // inicio is set.
            lbcantidad.Select(lbcantidad.Text.Length, 0); 
        }

        private void cmbprese_DropDownClosed(object sender, EventArgs e)
        {
            updatepres();
        }

        /// <summary>
        /// Switches producto to the presentation at the combo's selected index and resets its
        /// selected price to the list price. Unless Var.sinstock is 1, a presentation whose units
        /// times the current quantity exceed stock is refused and index 0 is restored. An index of
        /// -1 throws and is swallowed.
        /// </summary>
        public async void updatepres()
        {
            try
            {
                Presentacion prese = producto.Presentaciones[cmbprese.SelectedIndex];
                producto.Prese = prese;
                prese.preciosel = prese.precio;

                var canti = prese.cantidad;
                var total = producto.cantidad * canti;
                if (Var.sinstock == 1)
                {
                    lbprecio.Text = dinero(prese.precio);
                    lbsub.Text = dinero(producto.Subtotal);
                }
                else
                {
                    if (total <= producto.stock)
                    {
                        lbprecio.Text = dinero(prese.precio);
                        lbsub.Text = dinero(producto.Subtotal);

                    }
                    else
                    {
                        var mensaje = new Mensaje(2, "Cantidad Insuficiente");
                        await DialogHost.Show(mensaje, "RootDialog");

                        cmbprese.SelectedIndex = 0;
                        producto.Prese = producto.Presentaciones[0];
                        prese.preciosel = prese.precio;
                        lbprecio.Text = dinero(producto.Prese.precio);
                        lbsub.Text = dinero(producto.Subtotal);
                      
                        
                    }
                }

                OnDatosGuardados(this, EventArgs.Empty);
                // Called after the event so the new presentation id is also saved.
                actualizar();
            }
            catch (Exception) { }
        }

        private void lbcantidad_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utilidades.Conexion con = new Utilidades.Conexion();
            // Whole-number filtering is delegated to Conexion.bloqueoint.
            con.bloqueoint(lbcantidad.Text, e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            inicio = true;
            lbproducto.Text = producto.Detalle;
            lbcantidad.Text = producto.cantidad.ToString();
            lbcodigo.Text = producto.codigo;

            foreach (Entidades.Clases.Presentacion a in producto.Presentaciones)
            {
                ComboBoxItem cmb = new ComboBoxItem();
                if (a.cantidad == 1)
                {
                    cmb.Content = a.presentacion;
                }
                else
                {
                    cmb.Content = a.presentacion + " X " + a.cantidad.ToString();
                }
               

                cmbprese.Items.Add(cmb);
            }

            if (producto.Prede.cantidad == 1)
            {
                cmbprese.Text = producto.Prede.presentacion;
            }
            else
            {
                cmbprese.Text =producto.Prede.presentacion +" X "+ producto.Prede.cantidad.ToString();
            }
            
            // The first price shown is the default presentation's price.
            lbprecio.Text = dinero(producto.Prede.precio);
            lbsub.Text = dinero(producto.Subtotal);
            // Var.descuento 0 hides the discount controls, and Var.cambio_precio 1 allows the
            // price to be edited.
            if(Var.descuento==0)
            {
                txtdescuento.Visibility = Visibility.Hidden;
                lbdescuento.Visibility = Visibility.Hidden;
            }
            if(Var.cambio_precio==1)
            {
                lbprecio.IsEnabled = true;
            }
            // Applies any discount already in the box now that inicio is true.
            calcu_desc();
        }

        private void txtdescuento_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Utilidades.Conexion con = new Utilidades.Conexion();
            // Unlike the price box, which uses the local bloqueodecimal, this uses Conexion's
            // version.
            con.bloqueodecimal(txtdescuento.Text, e);
        }

        private async void txtdescuento_TextChanged(object sender, TextChangedEventArgs e)
        {
            calcu_desc();
        }


        /// <summary>
        /// Accepts a discount up to a ceiling and writes it into producto. The ceiling is the
        /// presentation price times Var.bloqueo / 100 when Var.bloqueo is nonzero, and otherwise
        /// the full presentation price. Larger values trigger a dialog and are replaced by the
        /// ceiling.
        /// </summary>
        public async void calcu_desc()
        {
            try
            {
                if (inicio)
                {
                    if (!txtdescuento.Text.Equals(""))
                    {
                        Double descu = Double.Parse(txtdescuento.Text);
                        if (Var.bloqueo != 0)
                        {

                            var por = Var.bloqueo / 100;
                            var maxdesc = producto.Prese.precio * por;
                            if (descu <= maxdesc)
                            {
                                producto.descuento = descu;
                                lbsub.Text = dinero(producto.Subtotal);

                            }
                            else
                            {
                                try
                                {



                                    var mensaje = new Mensaje(4, "Descuento invalido, se coloco el descuento maximo.");
                                    await DialogHost.Show(mensaje, "RootDialog");


                                    // Changing the text re-runs calcu_desc through TextChanged;
                                    // the new value is within the ceiling.
                                    txtdescuento.Text = maxdesc.ToString();
                                    producto.descuento = maxdesc;
                                    lbsub.Text = dinero(producto.Subtotal);

                                }
                                catch (Exception) { }

                            }

                        }
                        else
                        {
                            if (descu <= producto.Prese.precio)
                            {
                                producto.descuento = descu;
                                lbsub.Text = dinero(producto.Subtotal);

                            }
                            else
                            {


                                var mensaje = new Mensaje(4, "Descuento invalido, se coloco el descuento maximo.");
                                await DialogHost.Show(mensaje, "RootDialog");

                                txtdescuento.Text = producto.Prese.precio.ToString();
                                lbsub.Text = dinero(producto.Subtotal);

                            }

                        }



                        OnDatosGuardados(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception) { }
            // Moves the caret to the end after the discount text may have been replaced.
            txtdescuento.Select(txtdescuento.Text.Length, 0); 

        }
    }
}
