/*
 * On load, each of the three report tabs gets its report control only when the matching entry in
 * Var.permisosinformes has Estado 1; otherwise its tab item is disabled. The permission index is
 * one less than the tab number: 6, 9 and 10 feed tabs 7, 10 and 11.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace SYNORIO.Informes.PFinanciero
{
    /// <summary>
    /// Interaction logic for InformeFinanciero.xaml
    /// </summary>
    public partial class InformeFinanciero : UserControl
    {
        public InformeFinanciero()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Var.permisosinformes[6].Estado == 1)
            {
                informe7.Children.Add(new Cierres());
            }
            else
            {
                item7.IsEnabled = false;
            }

            if (Var.permisosinformes[9].Estado == 1)
            {
                informe10.Children.Add(new Creditos());
            }
            else
            {
                item10.IsEnabled = false;
            }

            if (Var.permisosinformes[10].Estado == 1)
            {
                informe11.Children.Add(new Financiero());
            }
            else
            {
                item11.IsEnabled = false;
            }
            
            // These checks run in order, so when both tabs are disabled the second assignment wins
            // and SelectedIndex ends at 10.
            if (!item7.IsEnabled)
            {
                tab1.SelectedIndex = 7;
            }
            if (!item10.IsEnabled)
            {
                tab1.SelectedIndex = 10;
            }
        }
    }
}
