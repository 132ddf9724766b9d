/*
 * Builds a purchases report for one store over a day, a month or a chosen date range, shows it in
 * a grid with a total, and lets the user export it or open a purchase's detail. Generating
 * validates the inputs in comprobar, packs them as key/value lists and hands them to a
 * BackgroundWorker, which posts them to "informes/compras.php" through bases.write off the UI
 * thread. The completion handler turns each returned JSON item into a row of grd1 and sums the
 * amounts. grd1 is shared by the grid, the export and the double-click detail, and its column set
 * depends on Var.cantidad2 being 1, a test repeated wherever columns or rows are built.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic; 
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls; 

namespace SYNORIO.Informes
{
    /// <summary>
    /// Lógica de interacción para Compras.xaml
    /// </summary>
    public partial class Compras : UserControl
    {
        Utilidades.Conexion bases = new Utilidades.Conexion();
        BackgroundWorker CargarInforme = new BackgroundWorker();

        /// <summary>
        /// Backs grid1, the export and the detail dialog, which reads cells by position, so the
        /// order of the columns added below matters.
        /// </summary>
        DataTable grd1 = new DataTable();
        /// <summary>
        /// Dates returned by the range dialog, empty until one is chosen; comprobar requires them
        /// only in custom-range mode.
        /// </summary>
        string f1 = "", f2 = "";
        public Compras()
        {
            InitializeComponent();

            grd1.Columns.Add("Id");
            grd1.Columns.Add("Proveedor");
            grd1.Columns.Add("Fecha ingreso");
            grd1.Columns.Add("No Factura");
            grd1.Columns.Add("Fecha Factura");
            grd1.Columns.Add("Monto");
            grd1.Columns.Add("Estado");
            // The optional last column; the completion handler and the export check the same
            // condition so row widths match.
            if (Var.cantidad2 == 1)
            {
                grd1.Columns.Add("Mercado");
            }
            grid1.ItemsSource = grd1.DefaultView;

            CargarInforme.DoWork += Cargar_InformeProceso;
            CargarInforme.RunWorkerCompleted += Cargar_InformeFin;
        }

        private void Cargar_InformeProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and touches no controls; the argument is the key/value
            // list built in btgenerar_Click.
            Entidades.Lectura res = bases.write("informes/compras.php", (List<List<string>>)e.Argument);
            e.Result = res;
        }
        private void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If DoWork threw, reading e.Result throws as well; the outer catch swallows that
                // and the spinner is still hidden below.
                Entidades.Lectura res = (Entidades.Lectura)e.Result;
                // With no data, no rows are added and the total label keeps its previous text.
                if (res.Datos != null)
                {

                    double total = 0;
                    for (int i = 0; i < res.Datos.Count; i++)
                    {
                        // A missing key makes a["..."] null, and calling ToString on it throws,
                        // which ends the loop: rows already added stay but the total label is not
                        // updated.
                        dynamic a = Newtonsoft.Json.JsonConvert.DeserializeObject(res.Datos[i].ToString());

                        string id = a["id"].ToString();
                        string proveedor = a["proveedor"].ToString();
                        string fechaingreso = a["fechaingreso"].ToString();
                        string factura = a["factura"].ToString();
                        string fechafactura = a["fechafactura"].ToString();
                        double monto = 0;

                        // Concatenating with "" turns a null token into "", which fails to parse,
                        // so an absent or unparsable amount counts as 0 but the row is still
                        // added.
                        try
                        {
                            monto = double.Parse(a["monto"] + "");
                        }
                        catch (Exception)
                        {

                        }

                        // For example amounts 100.5, "abc" and 20 give a total of 120.5.
                        total = total + monto;

                        string montod = bases.dinero(monto);


                        // "0" maps to Anulado, "1" to Sin Finalizar, and any other value, such as
                        // "2", stays Activo.
                        string estado = "Activo";

                        if (a["estado"].ToString().Trim().Equals("0"))
                        {
                            estado = "Anulado";
                        }

                        if (a["estado"].ToString().Trim().Equals("1"))
                        {
                            estado = "Sin Finalizar";
                        }

                        if (Var.cantidad2 == 1)
                        {
                            string m = "No";
                            // Only "1" shows Si; every other value shows No.
                            if (a["mercado"].ToString().Trim().Equals("1"))
                            {
                                m = "Si";
                            }
                            grd1.Rows.Add(id, proveedor, fechaingreso, factura, fechafactura, montod, estado, m);
                        }
                        else
                        {
                            grd1.Rows.Add(id, proveedor, fechaingreso, factura, fechafactura, montod, estado);
                        }

                    }

                    lbtotalf.Content = bases.dinero(total);

                }
            }
            catch (Exception)
            {

            }
            // Runs after the try/catch, so the spinner is hidden whether parsing succeeded or not.
            carga.Visibility = Visibility.Collapsed;
        }

        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {

            try
            {
            // Export column titles and widths in the same order as grd1's columns.
            List<PDF.Columna> cols = new List<PDF.Columna>();

            cols.Add(bases.nueva("Id", 60));
            cols.Add(bases.nueva("Proveedor", 160));
            cols.Add(bases.nueva("Fecha Ingr", 90));
            cols.Add(bases.nueva("No Factura", 100));
            cols.Add(bases.nueva("Fecha Fac", 90));
            cols.Add(bases.nueva("Monto", 100));
            cols.Add(bases.nueva("Estado", 100));
            if (Var.cantidad2 == 1)
            {
                cols.Add(bases.nueva("Mercado", 75));
            }


            // Header lines for the export: title, period and total.
            List<string> datosa = new List<string>();

            datosa.Add("Informe de Compras");

            if (rddiario.IsChecked == true)
            {
                // SelectedDate.Value throws when no date is selected; the catch then closes
                // nothing and no dialog opens.
                datosa.Add("Informe del " + bases.FechaConvert(false, dpfecha.SelectedDate.Value));
            }

            if (rdmes.IsChecked == true)
            {
                datosa.Add("Informe del mes de " + bases.mes(dpfecha.SelectedDate.Value.Month));
            }

            if (rdper.IsChecked == true)
            {
                // Tag is set by btrango_Click; before a range is chosen it is null and the line
                // ends after "Informe del ".
                datosa.Add("Informe del " + lbrango.Tag?.ToString());
            }

            // The total shown is from the last generated report, not necessarily the current
            // selection.
            datosa.Add("Total de Compras:  " + lbtotalf.Content?.ToString());



            Utilidades.Exportacion exportar = new Utilidades.Exportacion(cols, grd1, datosa); await MaterialDesignThemes.Wpf.DialogHost.Show(exportar, "RootDialog");
            }
            catch (Exception)
            {
                
            }

        }

        private async void btrango_Click(object sender, RoutedEventArgs e)
        {
            // The label is cleared before the dialog opens; the dates are read only after it
            // closes.
            lbrango.Content = ""; Utilidades.Rango rango = new Utilidades.Rango(); await MaterialDesignThemes.Wpf.DialogHost.Show(rango, "RootDialog");
            // fecha1 and fecha2 are what the request sends; fecha11 and fecha22 are only
            // displayed.
            f1 = rango.fecha1;
            f2 = rango.fecha2;
            lbrango.Content = "Rango Seleccionado: " + rango.fecha11 + "    " + rango.fecha22;
            // Kept in Tag so the export header can reuse the range text.
            lbrango.Tag = rango.fecha11 + "  al  " + rango.fecha22;
        }

        private int comprobar()
        {
            // Each failing check overwrites p, so the last failure wins: no store and no date
            // gives 3 and only the date message.
            int p = 0;

            if (cmbtiendas.Text.Equals(""))
            {
                p = 1;
            }

            if (rdper.IsChecked == false && dpfecha.Text.Equals(""))
            {
                p = 3;
            }

            if (rdper.IsChecked == true)
            {
                if (f1.Equals("") || f2.Equals(""))
                {
                    p = 4;
                }
            }


            switch (p)
            {
                case 1: bases.mensaje(2, "Selecciona una tienda antes"); break;
                case 3: bases.mensaje(2, "Selecciona una fecha antes"); break;
                case 4: bases.mensaje(2, "Selecciona un rango de fechas antes"); break;
            }
            return p;
        }

        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (comprobar() == 0)
                {
                    // Old rows are cleared before the new request fills the table.
                    grd1.Rows.Clear();

                    string idtienda = "0", tipo = "0", fecha = "";

                    // Each item's Tag holds the store id set in UserControl_Loaded.
                    ComboBoxItem t = (ComboBoxItem)cmbtiendas.SelectedItem;

                    if (t != null)
                    {
                        idtienda = t.Tag.ToString();
                    }

                    // Each inner list is a key followed by its value.
                    List<string> datosa = new List<string> { "idtienda", idtienda };

                    if (rddiario.IsChecked == true)
                    {
                        tipo = "1";

                        // Month and day are not zero-padded.
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-" + dpfecha.SelectedDate.Value.Day.ToString();
                    }

                    if (rdmes.IsChecked == true)
                    {
                        tipo = "2";

                        // Month mode always sends the first day of the selected month.
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-1";
                    }

                    if (rdper.IsChecked == true)
                    {
                        tipo = "3";

                        fecha = f1;
                    }


                    List<string> datosa2 = new List<string> { "tipo", tipo };
                    List<string> datosa3 = new List<string> { "fecha", fecha };
                    // fecha2 is sent in every mode, holding the last range end or an empty string.
                    List<string> datosa4 = new List<string> { "fecha2", f2 };


                    List<List<string>> Data = new List<List<string>> { datosa, datosa2, datosa3, datosa4 };


                    // Shown here and hidden in Cargar_InformeFin.
                    carga.Visibility = Visibility.Visible;
                    // Calling this while the worker is still busy throws; the catch swallows it
                    // after the table has already been cleared.
                    CargarInforme.RunWorkerAsync(Data);     
                }
            }
            catch (Exception) { }

        }

        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
            btrango.Visibility = Visibility.Visible;
            lbrango.Visibility = Visibility.Visible;
            // Custom-range mode replaces the date picker with the range button and label.
            dpfecha.Visibility = Visibility.Hidden;
        }

        private void rdper_Unchecked(object sender, RoutedEventArgs e)
        {
            btrango.Visibility = Visibility.Hidden;
            lbrango.Visibility = Visibility.Hidden;
            dpfecha.Visibility = Visibility.Visible;
        }

        private async void grid1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Takes the row behind the grid's selected item, so sorting the view does not
                // change it. A double click with no selection gives null and ends in the catch.
                DataRow fila = ((DataRowView)grid1.SelectedItem).Row;
                // Cells read by position: 0 Id, 1 Proveedor, 3 No Factura, 4 Fecha Factura, 5
                // Monto.
                string idcompra = fila.ItemArray[0].ToString();

                // Rows with an empty id open no detail.
                if (!idcompra.Equals(""))
                {
                    DetalleCompra detalleCompra = new DetalleCompra();
                    detalleCompra.idcompra = idcompra;
                    List<string> dat = new List<string>();

                    dat.Add(fila.ItemArray[1].ToString());
                    dat.Add(fila.ItemArray[3].ToString());
                    dat.Add(fila.ItemArray[4].ToString());
                    dat.Add(fila.ItemArray[5].ToString());

                    detalleCompra.datos = dat;

                    await MaterialDesignThemes.Wpf.DialogHost.Show(detalleCompra, "RootDialog");
                    Console.WriteLine("entro");

                }

            }
            catch (Exception)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the date picker in es-GT formatting.
            System.Windows.Markup.XmlLanguage xmlLang = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = xmlLang;

            // Defaulting to today lets day and month reports pass comprobar without picking a
            // date.
            dpfecha.SelectedDate = DateTime.Now;


            // One combo item per store in Var.tiendas, with its id in Tag for btgenerar_Click.
            foreach (Entidades.Clases.Tiendas tt in Var.tiendas)
            {
                ComboBoxItem itm = new ComboBoxItem();
                itm.Content = tt.Tienda;
                itm.Tag = tt.IdTienda;

                cmbtiendas.Items.Add(itm);
            }

            cmbtiendas.SelectedIndex = 0;


        }
    }
}
