/*
 * Edits one product line of an existing order: quantity, presentation and discount. The
 * constructor fills the combo box from pr.Presentaciones in the same order, so a SelectedIndex is
 * also an index into that list, and it shows the line's current price, quantity and discount.
 * Accepting validates the inputs, updates producto and the public fields, and sends an update_item
 * request on the CargarCodigo worker; when the reply reports success the "RootDialog" host is
 * closed. Until Loaded has run, the cargado flag keeps selection changes from repricing the label.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Pedidos
{
    /// <summary>
    /// Lógica de interacción para Editar_Canti_P.xaml
    /// </summary>
    public partial class Editar_Canti_P : UserControl
    {
        public ProductoEnvio producto;
        Conexion bases = new Conexion();
        BackgroundWorker CargarCodigo = new BackgroundWorker();
        /// <summary>
        /// Together with idprese and descuento, these hold what the user accepted, for the code
        /// that opened the dialog to read.
        /// </summary>
        public int cantidad = 0;
        public int idprese = 0;
        public double descuento = 0;
        private int idpedido = 0;
        private bool cargado = false;
        public Editar_Canti_P(ProductoEnvio pr, int idpe)
        {
            InitializeComponent();
            lbproducto.Content = pr.Detalle;
            foreach (Presentacion p in pr.Presentaciones)
            {
                ComboBoxItem _it = new ComboBoxItem();
                _it.Content = p.presentacion;
                cmbpresentacion.Items.Add(_it);
            }


            // Setting Text picks the item with that caption; any SelectionChanged raised before
            // Loaded is ignored, so the price stays PredePedido's.
            cmbpresentacion.Text = pr.PredePedido.presentacion;
            producto = pr;
            idpedido = idpe;
            lbprecio.Content = bases.dinero(pr.PredePedido.precio);
            txtcantidad.Text = pr.SubCantidad1.ToString();
            txtdescuento.Text = pr.descuento.ToString();
            CargarCodigo.DoWork += new DoWorkEventHandler(Cargar_CodigoProceso);
            CargarCodigo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_CodigoFin);
        }


        void Cargar_CodigoProceso(object sender, DoWorkEventArgs e)
        {
            Reader data = bases.leer(e.Argument.ToString());
            e.Result = data;
        }

        void Cargar_CodigoFin(object sender, RunWorkerCompletedEventArgs e)
        {

            try
            {
                Reader data = (Reader)e.Result;
                if (data.Estado)
                {
                    // The raw reply is only written to the console; nothing is parsed from it.
                    Console.WriteLine(data.Data);
                    ButtonProgressAssist.SetIsIndeterminate(btaceptar, false);
                    DialogHost.Close("RootDialog");
                }
                else
                {
                    bases.mensaje(2, "Sin resultados");
                }
            }
            catch (Exception)
            {

            }

            
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cargado = true;
        }

        private void btaceptar_Click(object sender, RoutedEventArgs e)
        {
            // A second click while a request is running would make RunWorkerAsync throw, so it is
            // ignored.
            if (CargarCodigo.IsBusy)
            {
                return;
            }
            if (!txtcantidad.Text.Trim().Equals(""))
            {
                // PreviewTextInput filters typing but not pasting, so text like "1a" or an empty
                // discount is rejected here.
                int cantidad;
                double descuen;
                if (!int.TryParse(txtcantidad .Text, out cantidad) || !double.TryParse(txtdescuento.Text, out descuen))
                {
                    bases.mensajelibre(2, "Ingrese una cantidad y un descuento válidos", "Deta");
                    return;
                }
                // The local cantidad shadows the field, which is why the field is set through
                // this.
                producto.SubCantidad1 = cantidad;
                this.cantidad = cantidad;
                // Needs a selected item; SelectedIndex -1 would make the list indexer throw here.
                Presentacion presentacion = producto.Presentaciones[cmbpresentacion.SelectedIndex];
                ButtonProgressAssist.SetIsIndeterminate(btaceptar, true);
                // Both the current (PredePedido) and the chosen presentation id are sent, so one
                // request can change the line's presentation along with its quantity and discount.
                CargarCodigo.RunWorkerAsync("pedidos/update_item.php?cantidad=" + cantidad + "&idpedido="+idpedido+"&idpresentacion=" + producto.PredePedido.idpresentacion + "&idpresentacionnueva=" + presentacion.idpresentacion + "&descuento=" + descuen + "");
                // producto and the public fields are updated as soon as the request is sent,
                // before the server replies.
                producto.idpresentacion = presentacion.idpresentacion;
                producto.descuento = descuen;
                producto.Cantidad1 = cantidad;
                this.idprese = presentacion.idpresentacion;
                this.descuento = descuen;
            }
            else
            {
                bases.mensajelibre(2, "Ingrese una cantidaDd válida", "Deta");
            }
        }

        private void txtcantidad_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtcantidad.Text, e);
        }

        private void cmbpresentacion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cargado)
                {
                    // With nothing selected the index is -1, the lookup throws and the catch
                    // leaves the old price shown.
                    Presentacion presentacion = producto.Presentaciones[cmbpresentacion.SelectedIndex];
                    lbprecio.Content = bases.dinero(presentacion.precio);
                }
            }catch(Exception)
            {

            }
        }

        private void txtdescuento_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Uses the decimal filter, while the quantity box uses the integer one, matching the
            // double and int parses in btaceptar_Click.
            bases.bloqueodecimal(txtdescuento.Text, e);
        }
    }
}
