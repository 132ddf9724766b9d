/*
 * Shows a list of products with their current and requested quantities in a grid and asks the user
 * to confirm. When loaded, each item gets a display text (Detalle) and a print text (Impresion)
 * built from flags in Var, and then one grid row. These texts are written onto the same objects
 * the caller passed in. Pressing accept sets res to true and closes the dialog host named
 * "RootDialog".
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYNORIO.Envios
{
    /// <summary>
    /// Interaction logic for Cantidades.xaml
    /// </summary>
    public partial class Cantidades : UserControl
    {
        /// <summary>
        /// Columns are added by name only, so each holds strings; the grid is bound to its default
        /// view and shows rows as they are added.
        /// </summary>
        DataTable grd1 = new DataTable();
        private List<ProductoEnvio> lista;
        Conexion bases = new Conexion();
        public bool res = false;

        public Cantidades(List<ProductoEnvio> lista)
        {
            InitializeComponent();
            this.lista = lista;
            grd1.Columns.Add("Id");
            grd1.Columns.Add("Producto");
            grd1.Columns.Add("Cantidad Actual");
            grd1.Columns.Add("Cantidad Solicitada");
            grd1.Columns.Add("Cantidad 2 Actual");
            grd1.Columns.Add("Cantidad 2 Solicitada");
            grid1.ItemsSource = grd1.DefaultView;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (ProductoEnvio item in lista)
            {
                // Datos de muestra
                if (Var.mostrarcategoria == 1 && Var.mostrarmarca == 1)
                {
                    // Only a flag equal to 1 counts as on. Example: Categoria "Bebidas", Producto
                    // "Agua", Marca "Sur" with both flags on give "Bebidas Agua Sur", and with
                    // only the brand flag on give "Agua Sur".
                    item.Detalle = (item.Categoria + " " + item.Producto + " " + item.Marca);
                }
                else if (Var.mostrarcategoria == 1)
                {
                    item.Detalle = (item.Categoria + " " + item.Producto);
                }
                else if (Var.mostrarmarca == 1)
                {
                    item.Detalle = (item.Producto + " " + item.Marca);
                }
                else
                {
                    item.Detalle = item.Producto;
                }

                // Datos de impresion
                if (Var.impcat == 1 && Var.impmar == 1)
                {
                    // The print text uses its own pair of flags, so it can differ from the text
                    // shown in the grid.
                    item.Impresion = (item.Categoria + " " + item.Producto + " " + item.Marca);
                }
                else if (Var.impcat == 1)
                {
                    item.Impresion = (item.Categoria + " " + item.Producto);
                }
                else if (Var.impmar == 1)
                {
                    item.Impresion = (item.Producto + " " + item.Marca);
                }
                else
                {
                    item.Impresion = item.Producto;
                }

                // Values follow the column order set in the constructor.
                grd1.Rows.Add(new object[] { item.Idinventario, item.Detalle, item.Cantidad1, item.SubCantidad1, item.Cantidad2, item.SubCantidad2 });
            }
        }

        private void btaceptar_Click(object sender, RoutedEventArgs e)
        {
            // res stays false if the dialog closes any other way.
            res = true;
            DialogHost.Close("RootDialog");
        }
    }
}
