/*
 * Builds the sales reports panel on load. Each report view is created and put into its container
 * only when the matching Var.permisosinformes entry has Estado 1; otherwise that tab is disabled.
 * It then picks a starting tab from the disabled ones, and collapses the discount and out-of-stock
 * tabs when Var.descuento or Var.sinstock is 0.
 */
using System.Windows;
using System.Windows.Controls;
using LiveCharts;
using LiveCharts.Wpf;
using System.Data.Entity;
using System.Data.SQLite;

namespace SYNORIO.Informes.PVentas
{
    /// <summary>
    /// Lógica de interacción para InformesVentas.xaml
    /// </summary>
    public partial class InformesVentas : UserControl
    {
        public InformesVentas()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads Var.permisosinformes at indices 0, 1, 2 and 7, so that collection needs at least
        /// eight entries when the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Var.permisosinformes[0].Estado == 1)
            {
                informe1.Children.Add(new Ventas());
            }
            else
            {
                item1.IsEnabled = false;
            }

            if (Var.permisosinformes[1].Estado == 1)
            {
                informe2.Children.Add(new Descuentos());
            }
            else
            {
                item2.IsEnabled = false;
            }

            if (Var.permisosinformes[2].Estado == 1)
            {
                informe3.Children.Add(new Libres());
            }
            else
            {
                item3.IsEnabled = false;
            }

            if (Var.permisosinformes[7].Estado == 1)
            {
                informe8.Children.Add(new SinStock());
            }
            else
            {
                item8.IsEnabled = false;
            }

            if (Var.permisosinformes[7].Estado == 1)
            {
                informe4.Children.Add(new RPedidos());
            }
            else
            {
                item4.IsEnabled = false;
            }

            // The quotations view is added with no permission check.
            informe9.Children.Add(new Cotizaciones());

            // These checks run in order and each one overwrites SelectedIndex, so the last
            // disabled tab decides. For example, with item1 and item3 disabled, the index ends at
            // 3.
            if(item1.IsEnabled == false)
            {
                tab1.SelectedIndex = 1;
            }
            if (item2.IsEnabled == false)
            {
                tab1.SelectedIndex = 2;
            }
            if (item3.IsEnabled == false)
            {
                tab1.SelectedIndex = 3;
            }
            if (item8.IsEnabled == false)
            {
                tab1.SelectedIndex = 4;
            }
            if (item9.IsEnabled == false)
            {
                tab1.SelectedIndex = 5;
            }

            // Collapsing happens after tab selection, so it leaves SelectedIndex unchanged.
            if (Var.descuento == 0)
            {
                item2.Visibility = Visibility.Collapsed;
            }
            if (Var.sinstock == 0)
            {
                item8.Visibility = Visibility.Collapsed;
            }
        }
    }
}
