/*
 * Builds a per-product stock valuation report for the store picked in the combo box. A button
 * click clears the grid and the running totals, shows the loading panel and starts a background
 * worker with a relative request path carrying the store id, category and brand. The worker passes
 * that path to the connection helper's read method. The completion handler turns each returned
 * JSON entry into a grid row of quantity, cost, price, subtotals and profit. It then writes the
 * summed totals to three labels and hides the loading panel.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace SYNORIO.Informes
{
    public partial class Financiero : UserControl
    {
        #region Variables globales
        Utilidades.Conexion bases = new Utilidades.Conexion();
        BackgroundWorker CargarInforme = new BackgroundWorker();
        DataTable grd1 = new DataTable();
        /// <summary>
        /// Running totals of purchase subtotal, sale subtotal and profit across all rows;
        /// btgenerar_Click resets them to zero before each run.
        /// </summary>
        double tc = 0;
        double tv = 0;
        double g = 0;

        #endregion
        public Financiero()
        {
            InitializeComponent();
            grd1.Columns.Add("Producto");
            grd1.Columns.Add("Cantidad Actual");
            grd1.Columns.Add("Compra");
            grd1.Columns.Add("Subtotal Compra");
            grd1.Columns.Add("Venta Prede");
            grd1.Columns.Add("Subtotal Venta");
            grd1.Columns.Add("Ganancia");
            // Binding to the table's default view lets rows added later in Cargar_InformeFin
            // appear in the grid without rebinding.
            grid1.ItemsSource = grd1.DefaultView;
            CargarInforme.DoWork += Cargar_InformeProceso;
            CargarInforme.RunWorkerCompleted += Cargar_InformeFin;

        }
        #region Informe

        /// <summary>
        /// Runs on the worker thread, so it only calls read and hands back the result; the argument
        /// is the request path built in btgenerar_Click.
        /// </summary>
        private void Cargar_InformeProceso(object sender, DoWorkEventArgs e)
        {

            Entidades.Lectura read = bases.read(e.Argument.ToString());
            e.Result = read;

        }

        /// <summary>
        /// Runs on the thread that started the worker. If DoWork threw, reading e.Result throws,
        /// the outer catch swallows it, and the labels below still show the totals.
        /// </summary>
        private void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Entidades.Lectura read = (Entidades.Lectura)e.Result;

                if (read.Datos != null)
                {

                    for (int i = 0; i < read.Datos.Count; i++)
                    {
                        // Each entry is turned back into a string and parsed again, so fields are
                        // read by key from the parsed JSON.
                        dynamic d = JsonConvert.DeserializeObject(read.Datos[i].ToString());

                        string producto = d["producto"].ToString();

                        // A missing or non-numeric stock field stays at 0. The current quantity is
                        // the sum of both stock fields, e.g. stock 5 and cantidad2 3 give 8.
                        int stock = 0;
                        int stock2 = 0;
                        int actual = 0;
                        try
                        {
                            stock = int.Parse(d["stock"].ToString());
                        }
                        catch (Exception ex)
                        {

                        }
                        try
                        {
                            stock2 = int.Parse(d["cantidad2"].ToString());
                        }
                        catch (Exception ex)
                        {

                        }

                        actual = stock + stock2;

                        double cp = 0; //compra
                        double vp = 0; //venta prede
                        double sp = 0; //subtotal compra
                        double vpt = 0;  // venta prede total
                        double sxg = 0; //ganancia

                        try
                        {
                            cp = double.Parse(d["compra"].ToString());

                            // When the checkbox is ticked, the purchase price is divided by 1.12,
                            // e.g. 112 becomes 100.
                            if (chiva.IsChecked == true)
                            {
                                cp = cp / 1.12;

                            }
                        }
                        catch (Exception ex)
                        {

                        }


                        try
                        {
                            vp = double.Parse(d["precio"].ToString());

                        }
                        catch (Exception ex)
                        {

                        }

                        // For cp 100, vp 150 and a quantity of 8: purchase subtotal 800, sale
                        // subtotal 1200, profit 400.
                        sp = cp * actual;
                        vpt = vp * actual;
                        sxg = vpt - sp;


                        tc += sp;
                        tv += vpt;
                        g += sxg;
                        // The cells hold values formatted by dinero, while the unformatted sums go
                        // into the totals fields.
                        grd1.Rows.Add(new object[]{
                            producto,
                            actual.ToString(),
                            bases.dinero(cp),
                            bases.dinero(sp),
                            bases.dinero(vp),
                            bases.dinero(vpt),
                            bases.dinero(sxg)
                        });

                    }

                }

            }
            catch (Exception ex)
            {

            }

            // Reached even after an exception or when there is no data, so the labels always show
            // the current totals and the loading panel is always hidden.
            lbtotalc.Content = bases.dinero(tc);
            lbtotalv.Content = bases.dinero(tv);
            lbtotalg.Content = bases.dinero(g);
            carga.Visibility = Visibility.Collapsed;
        }

        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!cmbtiendas.Text.Equals(""))
                {

                    grd1.Rows.Clear();
                    tc = 0;
                    tv = 0;
                    g = 0;
                    // Stays "0" when the combo has text but no selected item.
                    string t = "0";
                    ComboBoxItem c = (ComboBoxItem)cmbtiendas.SelectedItem;

                    if (c != null)
                    {
                        t = c.Tag.ToString();
                    }

                    carga.Visibility = Visibility.Visible;
                    CargarInforme.RunWorkerAsync("informes/financiero.php?idtienda=" + t + "&categoria=" + Var.categoria + "&marca=" + Var.marca);
                }
                else
                {
                    bases.mensaje(2, "Selecciona una tienda antes");
                }

            }
            catch (Exception ex)
            {

            }
        }

        #endregion
        /// <summary>
        /// Adds one combo item per store with its id in Tag, which btgenerar_Click puts in the
        /// request, then selects the first item.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var item in Var.tiendas)
            {
                ComboBoxItem cmb = new ComboBoxItem();
                cmb.Content = item.Tienda;
                cmb.Tag = item.IdTienda;

                cmbtiendas.Items.Add(cmb);

            }
            cmbtiendas.SelectedIndex = 0;
        }
    }
}
