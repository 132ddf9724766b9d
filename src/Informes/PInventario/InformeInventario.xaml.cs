/*
 * On load, each of the three inventory report tabs gets its report control only when the matching
 * entry in Var.permisosinformes has Estado 1; otherwise its tab item is disabled. Permission
 * indexes 3, 4 and 5 feed tabs 4, 5 and 6. A disabled tab then moves the selection, and the expiry
 * tab can be hidden by a separate setting.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace SYNORIO.Informes.PInventario
{
    /// <summary>
    /// Interaction logic for InformeInventario.xaml
    /// </summary>
    public partial class InformeInventario : UserControl
    {
        public InformeInventario()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Var.permisosinformes[3].Estado == 1)
            {
                informe4.Children.Add(new Compras());
            }
            else
            {
                item4.IsEnabled = false;
            }

            if (Var.permisosinformes[4].Estado == 1)
            {
                informe5.Children.Add(new Stock());
            }
            else
            {
                item5.IsEnabled = false;
            }

            if (Var.permisosinformes[5].Estado == 1)
            {
                informe6.Children.Add(new Vencimientos());
            }
            else
            {
                item6.IsEnabled = false;
            }

            // The last disabled tab decides the selection: if tabs 4 and 6 are both disabled,
            // SelectedIndex ends at 6.
            if (!item4.IsEnabled)
            {
                tab1.SelectedIndex = 4;
            }
            if (!item5.IsEnabled)
            {
                tab1.SelectedIndex = 5;
            }
            if (!item6.IsEnabled)
            {
                tab1.SelectedIndex = 6;
            }

            // This runs after the selection is set and ignores the permission, so Var.vencimiento
            // 0 hides tab 6 even when the user may open it.
            if (Var.vencimiento == 0)
            {
                item6.Visibility = Visibility.Collapsed;
            }
        }
    }
}
