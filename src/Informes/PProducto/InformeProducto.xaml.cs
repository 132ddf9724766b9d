/*
 * Fills a tabbed product report view when it loads, adding each report control only if its entry
 * in Var.permisosinformes allows it. The constructor only builds the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYNORIO.Informes.PProducto
{
    /// <summary>
    /// Lógica de interacción para InformeProducto.xaml
    /// </summary>
    public partial class InformeProducto : UserControl
    {
        public InformeProducto()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Entries 11 to 13 gate the three reports. Only an Estado of 1 creates and adds the
            // report control; any other value leaves the panel empty and disables its tab item.
            if (Var.permisosinformes[11].Estado == 1)
            {
                informe1.Children.Add(new ProductosMes());
            }
            else
            {
                item1.IsEnabled = false;
            }
            if (Var.permisosinformes[12].Estado == 1)
            {
                informe2.Children.Add(new Tops());
            }
            else
            {
                item2.IsEnabled = false;
            }
            if (Var.permisosinformes[13].Estado == 1)
            {
                informe3.Children.Add(new Muertos());
            }
            else
            {
                item3.IsEnabled = false;
            }

            // These checks run in order, so the last disabled item sets the selection. For
            // example, with item1 and item3 disabled, SelectedIndex becomes 1 and then 3. If all
            // three are enabled, the selection set in XAML stays.
            if (item1.IsEnabled == false)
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
        }
    }
}
