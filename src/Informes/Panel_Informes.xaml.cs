/*
 * Lets the user pick one of four report areas (sales, inventory, products, finance) from a panel
 * of cards, then shows that area's report view in place of the cards. Each area has a card
 * mouse-down handler and a button click handler that both call the same show method. The show
 * methods and the back handler share the same state: whether gridInformes is visible, whether
 * btregresar is visible, and the children of gridReportes.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Informes.PFinanciero;
using SYNORIO.Informes.PInventario;
using SYNORIO.Informes.PProducto;
using SYNORIO.Informes.PVentas;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Interaction logic for Panel_Informes.xaml
    /// </summary>
    public partial class Panel_Informes : UserControl
    {
        public Panel_Informes()
        {
            InitializeComponent();
        }

        #region Eventos de cards para abrir informes de ventas
        /// <summary>
        /// Clicking the card and pressing its button go through one method, so both entry points
        /// give the same view.
        /// </summary>
        private void cardVentas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mostrarReportesVentas();
        }

        private void btnVerReportesVentas_Click(object sender, RoutedEventArgs e)
        {
            mostrarReportesVentas();
        }

        /// <summary>
        /// A new report control is created on every call, so nothing carries over from an earlier
        /// visit. Clearing before adding keeps at most one report in gridReportes, even when a show
        /// method runs twice in a row.
        /// </summary>
        private void mostrarReportesVentas()
        {
            InformesVentas informesVentas = new InformesVentas();
            // Hiding the card grid and showing the back button make the report the only area the
            // user can work with until they go back.
            gridInformes.Visibility = Visibility.Hidden;
            btregresar.Visibility= Visibility.Visible;
            gridReportes.Children.Clear();
            gridReportes.Children.Add(informesVentas);
        }

        #endregion
        #region Eventos de cards para abrir informes de Inventario

        /// <summary>
        /// Follows the same steps as the sales path, but hosts the inventory report control.
        /// </summary>
        private void mostrarReportesInventario()
        {
            InformeInventario informesInventario = new InformeInventario();
            gridInformes.Visibility = Visibility.Hidden;
            btregresar.Visibility = Visibility.Visible;
            gridReportes.Children.Clear();
            gridReportes.Children.Add(informesInventario);
        }

        private void cardInventario_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mostrarReportesInventario();
        }

        private void btnVerReportesInventario_Click(object sender, RoutedEventArgs e)
        {
            mostrarReportesInventario();
        }
        #endregion

        #region Eventos de cards para abrir informes de Productos
        private void mostrarReportesProductos()
        {
            InformeProducto informeProducto = new InformeProducto();
            gridInformes.Visibility = Visibility.Hidden;
            btregresar.Visibility = Visibility.Visible;
            gridReportes.Children.Clear();
            gridReportes.Children.Add(informeProducto);
        }

        private void cardProductos_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mostrarReportesProductos();
        }

        private void btnVerReportesProductos_Click(object sender, RoutedEventArgs e)
        {
            mostrarReportesProductos();
        }

        #endregion

        #region Eventos de cards para abrir informes de Finanzas

        private void mostrarReportesFinanciero()
        {
            InformeFinanciero informeFinanciero = new InformeFinanciero();
            gridInformes.Visibility = Visibility.Hidden;
            btregresar.Visibility = Visibility.Visible;
            gridReportes.Children.Clear();
            gridReportes.Children.Add(informeFinanciero);
        }

        private void cardFinanciero_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mostrarReportesFinanciero();
        }

        private void btnVerReportesFinanciero_Click(object sender, RoutedEventArgs e)
        {
            mostrarReportesFinanciero();
        }


        #endregion

        /// <summary>
        /// Undoes the show methods. Clearing the host drops the current report control, then the
        /// cards come back and the back button is hidden again.
        /// </summary>
        private void btregresar_Click(object sender, RoutedEventArgs e)
        {
            gridReportes.Children.Clear();
            gridInformes.Visibility = Visibility.Visible;
            btregresar.Visibility = Visibility.Hidden;
        }
    }
}
