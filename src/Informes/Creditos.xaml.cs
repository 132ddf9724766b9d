/*
 * Shows a WPF report of credits for a chosen store and period, and of the payments for a credit
 * picked from that list. Generating a report checks the inputs with comprobar, packs key/value
 * pairs into a list of lists and hands them to a background worker that sends them through
 * Conexion.write to a server script. The worker's completion handler parses each returned JSON
 * record into a row of grd1. Double-clicking a credit row sends its id to a second worker, whose
 * completion handler fills grd2. The carga indicator is shown before each request and collapsed
 * when its worker completes.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Informes
{
    public partial class Creditos : UserControl
    {
        Conexion bases = new Conexion();
        /// <summary>
        /// Each worker's DoWork only performs the request off the UI thread. The RunWorkerCompleted
        /// handlers, which WPF raises back on the UI thread, are the only places rows are added to
        /// the bound tables.
        /// </summary>
        System.ComponentModel.BackgroundWorker CargarCreditos = new System.ComponentModel.BackgroundWorker();
        System.ComponentModel.BackgroundWorker CargarAbonos = new System.ComponentModel.BackgroundWorker();
        DataTable grd1 = new DataTable();
        DataTable grd2 = new DataTable();
        /// <summary>
        /// Start and end of the custom range as returned by the Rango dialog. They stay empty until
        /// a range is chosen, and comprobar treats that as a missing date.
        /// </summary>
        string f1 = "";
        string f2 = "";

        public Creditos()
        {
            InitializeComponent();
            // Rows.Add fills columns by position, so this order must match the arrays built in
            // Cargar_CreditosFin. Binding to DefaultView makes added rows appear in grid1 without
            // further calls.
            grd1.Columns.Add("Id");
            grd1.Columns.Add("Cliente");
            grd1.Columns.Add("Monto");
            grd1.Columns.Add("Saldo");
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Usuario");
            grid1.ItemsSource = grd1.DefaultView;

            // Positional order that Cargar_AbonosFin relies on when adding rows.
            grd2.Columns.Add("Id");
            grd2.Columns.Add("Fecha");
            grd2.Columns.Add("Monto");
            grd2.Columns.Add("Usuario");
            grd2.Columns.Add("Detalle");
            grid2.ItemsSource = grd2.DefaultView;

            // The handlers are attached once here, so every RunWorkerAsync call reuses them.
            CargarCreditos.DoWork += Cargar_CreditosProceso;
            CargarCreditos.RunWorkerCompleted += Cargar_CreditosFin;
            CargarAbonos.DoWork += Cargar_AbonosProceso;
            CargarAbonos.RunWorkerCompleted += Cargar_AbonosFin;
        }

        private void Cargar_CreditosProceso(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // e.Argument is the list of [key, value] pairs built in generar. The Lectura is handed
            // to Cargar_CreditosFin through e.Result.
            Lectura lectura = bases.write("informes/cargarcreditos.php", (List<List<string>>)e.Argument);
            e.Result = lectura;
        }

        private void Cargar_CreditosFin(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result rethrows when DoWork failed. The outer catch then absorbs it,
                // and only the indicator is hidden.
                Lectura lectura = (Lectura)e.Result;
                if (lectura.Datos != null)
                {
                    for (int i = 0; i < lectura.Datos.Count; i++)
                    {
                        // Each element is turned back into text and parsed as JSON so its fields
                        // can be read by key. A missing key throws, which ends the loop and keeps
                        // the rows added so far.
                        dynamic resultado = Newtonsoft.Json.JsonConvert.DeserializeObject(lectura.Datos[i].ToString());
                        string idcredito = resultado["idcredito"].ToString();
                        string nom = resultado["nombre"].ToString();
                        String fechA = resultado["fecha"].ToString();
                        String usuar = resultado["usuario"].ToString();
                        Double mont = 0;
                        // An amount that cannot be parsed becomes 0 instead of dropping the row.
                        // Double.Parse follows the current culture, so whether "1.5" or "1,5"
                        // parses depends on it.
                        try { mont = Double.Parse(resultado["monto"].ToString()); } catch (Exception) { }
                        Double saldo = 0;
                        try { saldo = Double.Parse(resultado["saldo"].ToString()); } catch (Exception) { }
                        string tmonto = bases.dinero(mont);
                        string tsaldo = bases.dinero(saldo);
                        // Amounts are stored as the text returned by bases.dinero, not as numbers.
                        grd1.Rows.Add(new object[] { idcredito, nom, tmonto, tsaldo, fechA, usuar });
                    }
                }
            }
            catch (Exception) { }
            // Runs whether parsing succeeded or failed, so the indicator never stays up after a
            // completed request.
            carga.Visibility = Visibility.Collapsed;
        }

        private void Cargar_AbonosProceso(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Lectura lectura = bases.write("informes/cargarabonos.php", (List<List<string>>)e.Argument);
            e.Result = lectura;
        }

        private void Cargar_AbonosFin(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura lectura = (Lectura)e.Result;
                if (lectura.Datos != null)
                {
                    for (int i = 0; i < lectura.Datos.Count; i++)
                    {
                        // Fields are placed by position: idabono goes to Id, fecha to Fecha, monto
                        // to Monto, nombre to the Usuario column and detalle to Detalle.
                        dynamic resultado = Newtonsoft.Json.JsonConvert.DeserializeObject(lectura.Datos[i].ToString());
                        string f = resultado["idabono"].ToString();
                        string nom = resultado["nombre"].ToString();
                        String fechA = resultado["fecha"].ToString();
                        String usuar = resultado["detalle"].ToString();
                        Double mont = 0;
                        try { mont = Double.Parse(resultado["monto"].ToString()); } catch (Exception) { }
                        string tmonto = bases.dinero(mont);

                        grd2.Rows.Add(new object[] { f, fechA, tmonto, nom, usuar });
                    }
                }
            }
            catch (Exception) { }
            carga.Visibility = Visibility.Collapsed;
        }

        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Widths are given in the same order as the columns of grd1.
                List<Columna> cols = new List<Columna>();
                cols.Add(bases.nueva("Id", 100));
                cols.Add(bases.nueva("Cliente", 210));
                cols.Add(bases.nueva("Monto", 100));
                cols.Add(bases.nueva("Saldo", 100));
                cols.Add(bases.nueva("Fecha", 100));
                cols.Add(bases.nueva("Usuario", 130));

                // Header lines for the export. The second line depends on which period option is
                // checked.
                List<string> datosa = new List<string>();
                datosa.Add("Informe de Ventas");
                if (rddiario.IsChecked == true)
                {
                    // SelectedDate.Value throws when no date is set, and the catch then cancels
                    // the export silently.
                    datosa.Add("Informe del " + bases.FechaConvert(false, dpfecha.SelectedDate.Value));
                }
                if (rdmes.IsChecked == true)
                {
                    datosa.Add("Informe del mes de " + bases.mes(dpfecha.SelectedDate.Value.Month));
                }
                if (rdper.IsChecked == true)
                {
                    datosa.Add("Informe del " + lbrango.Tag?.ToString());
                }

                // Exports grd1 as it currently stands, so the last generated report is what gets
                // exported.
                Exportacion exportar = new Exportacion(cols, grd1, datosa);
                await DialogHost.Show(exportar, "RootDialog");
            }
            catch (Exception) { }
        }

        private async void btrango_Click(object sender, RoutedEventArgs e)
        {
            lbrango.Content = "";
            Rango r = new Rango();
            // The dialog is awaited, so the fields below are read only after it closes.
            await DialogHost.Show(r, "RootDialog");
            f1 = r.fecha1;
            f2 = r.fecha2;
            lbrango.Content = "Rango Seleccionado: " + r.fecha11 + "    " + r.fecha22;
            // Tag keeps the plain range text that btexportar_Click uses as the subtitle, while
            // Content carries the on-screen label.
            lbrango.Tag = r.fecha11 + "  al  " + r.fecha22;
        }

        /// <summary>
        /// Returns 0 when the inputs are valid. Later checks overwrite earlier codes, so a missing
        /// store together with a missing date shows only the date message (code 3).
        /// </summary>
        private int comprobar()
        {
            int sw = 0;

            if (cmbtiendas.Text.Equals(""))
            {
                sw = 1;
            }
            if (rdper.IsChecked == false)
            {
                if (dpfecha.Text.Equals(""))
                {
                    sw = 3;
                }
            }
            if (rdper.IsChecked == true)
            {
                if (f1.Equals("") || f2.Equals(""))
                {
                    sw = 3;
                }
            }

            switch (sw)
            {
                case 1:
                    bases.mensaje(2, "Selecciona una tienda antes");
                    break;
                case 2:
                    bases.mensaje(2, "Selecciona un usuario antes");
                    break;
                case 3:
                    bases.mensaje(2, "Selecciona una fecha antes");
                    break;
                case 4:
                    bases.mensaje(2, "Selecciona un rango de fechas antes");
                    break;
            }

            return sw;
        }

        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            generar();
        }

        private void generar()
        {
            try
            {
                if (comprobar() == 0)
                {
                    grd1.Rows.Clear();
                    grd2.Rows.Clear();

                    // Defaults sent when no store is selected or no period option matches.
                    string idtienda = "0";
                    string tipo = "0";
                    string fecha = "";

                    ComboBoxItem tda = (ComboBoxItem)cmbtiendas.SelectedItem;
                    if (tda != null)
                    {
                        idtienda = tda.Tag.ToString();
                    }
                    List<string> v1 = new List<string>() { "idtienda", idtienda };

                    if (rddiario.IsChecked == true)
                    {
                        tipo = "1";
                        // Parts are not zero-padded: year Y, month 3, day 5 gives "Y-3-5". The
                        // month option below always sends day 1.
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-" + dpfecha.SelectedDate.Value.Day.ToString();
                    }
                    if (rdmes.IsChecked == true)
                    {
                        tipo = "2";
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-1";
                    }
                    if (rdper.IsChecked == true)
                    {
                        tipo = "3";
                        // The range start goes in fecha and the end goes in fecha2. fecha2 is sent
                        // in every mode but is only filled by the range dialog.
                        fecha = f1;
                    }
                    List<string> v2 = new List<string>() { "tipo", tipo };
                    List<string> v3 = new List<string>() { "fecha", fecha };
                    List<string> v4 = new List<string>() { "fecha2", f2 };
                    List<List<string>> datos = new List<List<string>>() { v1, v2, v3, v4 };

                    carga.Visibility = Visibility.Visible;

                    // RunWorkerAsync throws while the worker is still busy. The surrounding catch
                    // absorbs that, and the running request later hides the indicator.
                    CargarCreditos.RunWorkerAsync(datos);
                }
            }
            catch (Exception) { }
        }

        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
            // The range option replaces the single date picker with the range button and its
            // label. Unchecking restores the picker.
            btrango.Visibility = Visibility.Visible;
            lbrango.Visibility = Visibility.Visible;
            dpfecha.Visibility = Visibility.Hidden;
        }

        private void rdper_Unchecked(object sender, RoutedEventArgs e)
        {
            btrango.Visibility = Visibility.Hidden;
            lbrango.Visibility = Visibility.Hidden;
            dpfecha.Visibility = Visibility.Visible;
        }

        private void grid1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd2.Rows.Clear();
                carga.Visibility = Visibility.Visible;
                DataRowView fila = (DataRowView)grid1.SelectedItem;
                // The first cell of the selected credit row is its id, which is the only value
                // sent for the payment query.
                List<string> v2 = new List<string>() { "idcredito", fila.Row.ItemArray[0].ToString() };
                List<List<string>> datos = new List<List<string>>() { v2 };

                CargarAbonos.RunWorkerAsync(datos);
            }
            catch (Exception) { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Markup.XmlLanguage lenguaje = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = lenguaje;
            // Spanish culture formatting for the picker, with today preselected, so comprobar's
            // date check passes without user input.
            dpfecha.SelectedDate = DateTime.Now;

            foreach (Tiendas t in Var.tiendas)
            {
                ComboBoxItem iTM = new ComboBoxItem();
                iTM.Content = t.Tienda;
                iTM.Tag = t.IdTienda;
                cmbtiendas.Items.Add(iTM);
            }
            // Selecting the first store means comprobar's store check passes whenever Var.tiendas
            // is not empty.
            cmbtiendas.SelectedIndex = 0;
        }
    }
}
