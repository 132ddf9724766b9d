/*
 * A list view of the inventory bound to the shared Var.obsinventario collection, with per-row
 * buttons that open a history or detail dialog. Each button's Tag carries the row's
 * ProductosBusqueda record.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using System.Windows;
using System.Windows.Controls;
using System;

namespace SYNORIO.Inventario
{
    /// <summary>
    /// Interaction logic for Lista.xaml
    /// </summary>
    public partial class Lista : UserControl
    {
        public Lista()
        {
            InitializeComponent();
            // Binding to the shared collection means changes made to it elsewhere show up in this
            // grid.
            grdventas.ItemsSource = Var.obsinventario;
            if (Var.vertotal == 0)
            {
                coltotal.Visibility = Visibility.Collapsed;
            }
        }

        private async void kardex_Click(object sender, RoutedEventArgs e)
        {
            // A null sender, a non-button sender or a Tag that is not a ProductosBusqueda leaves
            // persona null, and no dialog opens.
            var persona = (sender as Button)?.Tag as ProductosBusqueda;
            if (persona != null)
            {
                Historial kardex = new Historial(persona);
                // Awaits until the dialog in the "RootDialog" host closes.
                await DialogHost.Show(kardex, "RootDialog");
            }
        }

        private async void btver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var persona = (sender as Button)?.Tag as ProductosBusqueda;
                if (persona != null)
                {
                    Detalle detalle = new Detalle(persona);
                    await DialogHost.Show(detalle, "RootDialog");
                }

            }
            catch (Exception)
            {
            }



        }
    }
}
