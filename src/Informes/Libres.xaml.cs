/*
 * A WPF user control that asks a server for a report of rows (id, date, time, client, amount,
 * state), shows them in a grid and totals the active amounts. The user picks a store, a user of
 * that store, and a day, a month or a date range. generar() validates those choices with
 * comprobar() and hands the request to a BackgroundWorker. The worker's completion handler fills
 * the shared grd1 table and the total label. That same table and label feed the export dialog, and
 * a double-click on a row opens its detail dialog.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;

namespace SYNORIO.Informes
{
    public partial class Libres : UserControl
    {
        /// <summary>
        /// Shared helper used for the server call, money formatting, messages and store lookups.
        /// </summary>
        Conexion bases = new Conexion();
        BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Column order matters: the double-click handler reads the id, date and time by position
        /// 0, 1 and 2 of each row.
        /// </summary>
        DataTable grd1 = new DataTable();
        /// <summary>
        /// Start and end of a custom range, both empty until the range dialog closes. comprobar()
        /// requires both to be non-empty in range mode.
        /// </summary>
        String f1 = "", f2 = "";
        public Libres()
        {
            InitializeComponent();

            grd1.Columns.Add("Id");
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Hora");
            grd1.Columns.Add("Cliente");
            grd1.Columns.Add("Monto");
            grd1.Columns.Add("Estado");
            // The grid is bound to the table's view, so rows added or cleared in grd1 show up
            // without rebinding.
            grid1.ItemsSource = grd1.DefaultView;
            CargarInforme.DoWork += new DoWorkEventHandler(Cargar_InformeProceso);
            CargarInforme.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_InformeFin);
        }
        /// <summary>
        /// Runs on the worker thread. The argument is the list of key-value pairs built in
        /// generar(), and the Lectura returned by bases.write becomes e.Result for the completion
        /// handler.
        /// </summary>
        private void Cargar_InformeProceso(object sender, DoWorkEventArgs e)
        {
            Lectura l = bases.write("informes/facturaslibres.php", (List<List<string>>)e.Argument);
            e.Result = l;
        }
        private void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the worker threw, reading e.Result throws here. The catch then skips the rows,
            // but the spinner is still hidden after it.
            try
            {
                Lectura l = (Lectura)e.Result;
                if (l.Datos != null)
                {
                    double total = 0;
                    for (int i = 0; i < l.Datos.Count; i++)
                    {
                        // Each entry is turned back into text and parsed as JSON so its fields can
                        // be read by name.
                        dynamic data = JsonConvert.DeserializeObject(l.Datos[i].ToString());
                        String Id = data["idfacturalibre"].ToString();
                        string fecha = data["fecha"].ToString(), hora = data["hora"].ToString(), cliente = data["nombre"].ToString(), estado = "Activo";
                        double monto = 0;
                        // An amount that is missing or does not parse stays at 0, and the row
                        // shows a zero amount.
                        try
                        {
                            monto = Double.Parse(data["monto"].ToString());
                        }
                        catch (Exception) { }
                        String m = bases.dinero(monto);
                        // A state of "0" marks the row "Anulado" and keeps it out of the total.
                        // For example, rows of 100 and 50 where the 50 has state "0" give a total
                        // of 100.
                        if (data["estado"].ToString().Trim().Equals("0")) { estado = "Anulado"; }
                        else { total += monto; }
                        grd1.Rows.Add(Id, fecha, hora, cliente, m, estado);
                    }
                    lbtotalf.Content = bases.dinero(total);
                }
            }
            catch (Exception) { }
            carga.Visibility = Visibility.Hidden;
        }
        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each export column pairs its header with a number passed to bases.nueva.
                List<Columna> cols = new List<Columna>();
                cols.Add(bases.nueva("Id", 10));
                cols.Add(bases.nueva("Fecha", 20));
                cols.Add(bases.nueva("Hora", 10));
                cols.Add(bases.nueva("Cliente", 40));
                cols.Add(bases.nueva("Monto", 10));
                cols.Add(bases.nueva("Estado", 10));
                List<string> datosa = new List<string>();
                datosa.Add("Informe de Facturas Libres");
                // Header lines are the title, then a period line that depends on the checked radio
                // button, then the total currently shown. The exported rows are whatever grd1
                // holds at that moment.
                if (rddiario.IsChecked == true)
                {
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
                datosa.Add("Total de Ventas:  " + lbtotalf.Content?.ToString());
                Exportacion exportar = new Exportacion(cols, grd1, datosa);
                await DialogHost.Show(exportar, "RootDialog");
            }
            catch (Exception) { }
        }

        private async void btrango_Click(object sender, RoutedEventArgs e)
        {
            lbrango.Content = "";
            Rango rango = new Rango();
            await DialogHost.Show(rango, "RootDialog");
            // f1 and f2 are the values sent to the server. fecha11 and fecha22 are only displayed,
            // and the Tag text is reused as the period line on export.
            f1 = rango.fecha1;
            f2 = rango.fecha2;
            lbrango.Content = "Rango Seleccionado: " + rango.fecha11 + "    " + rango.fecha22;
            lbrango.Tag = rango.fecha11 + "  al  " + rango.fecha22;
        }
        private int comprobar()
        {
            // Each failing check overwrites error, so only the last failing one is reported. With
            // both combos empty the result is 2 and only the user message shows.
            int error = 0;
            if (cmbtiendas.Text.Equals("")) { error = 1; }
            if (cmbusuario.Text.Equals("")) { error = 2; }
            // In day or month mode the date picker must have text. In range mode only f1 and f2
            // are checked.
            if (rdper.IsChecked == false) { if (dpfecha.Text.Equals("")) { error = 3; } }
            if (rdper.IsChecked == true) { if (f1.Equals("") || f2.Equals("")) { error = 4; } }
            if (error == 1) { bases.mensaje(2, "Selecciona una tienda antes"); }
            if (error == 2) { bases.mensaje(2, "Selecciona un usuario antes"); }
            if (error == 3) { bases.mensaje(2, "Selecciona una fecha antes"); }
            if (error == 4) { bases.mensaje(2, "Selecciona un rango de fechas antes"); }
            return error;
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
                    // The label and the grid are reset before the request, so the old results
                    // disappear while the new load runs.
                    lbtotalf.Content = "Q. 0.00";
                    grd1.Rows.Clear();
                    String idu = "0", tipo = "0", fecha = "";
                    ComboBoxItem com3 = (ComboBoxItem)cmbusuario.SelectedItem;
                    // "0" is sent as the user id when no user item is selected.
                    if (com3 != null) { idu = com3.Tag.ToString(); }
                    List<String> usuario = new List<String> { "idusuario", idu };

                    if (rddiario.IsChecked == true)
                    {
                        tipo = "1";
                        // Date parts are joined without zero padding, so a single-digit month or
                        // day is sent as one digit.
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-" + dpfecha.SelectedDate.Value.Day.ToString();
                    }
                    if (rdmes.IsChecked == true)
                    {
                        tipo = "2";
                        // Month mode sends the first day of the chosen month, with tipo 2 telling
                        // the server which period to use.
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-1";
                    }
                    if (rdper.IsChecked == true)
                    {
                        tipo = "3";
                        fecha = f1;
                    }

                    List<String> tipoven = new List<String> { "tipo", tipo };
                    List<String> fecha1 = new List<String> { "fecha", fecha };
                    // fecha2 is sent in every mode and holds whatever the last range dialog left,
                    // or an empty string.
                    List<String> fecha2 = new List<String> { "fecha2", f2 };

                    List<List<string>> envio = new List<List<string>> { usuario, tipoven, fecha1, fecha2 };
                    carga.Visibility = Visibility.Visible;
                    // If an earlier load is still running, RunWorkerAsync throws
                    // InvalidOperationException. The catch then ends the call without sending a
                    // request.
                    CargarInforme.RunWorkerAsync(envio);
                }
            }
            catch (Exception) { }
        }
        
        private void cmbtiendas_DropDownClosed(object sender, EventArgs e)
        {
            // The user list is rebuilt for the chosen store from the cached Var.usuarios. Only
            // users with estado 1 are listed, and the first is preselected so comprobar() passes.
            cmbusuario.Items.Clear();
            int idt = bases.obtener_idtienda(cmbtiendas.Text);
            foreach (Entidades.Clases.Usuario usua in Var.usuarios)
            {
                if (usua.idtienda == idt && usua.estado == 1)
                {
                    ComboBoxItem com = new ComboBoxItem();
                    com.Tag = usua.idusuario;
                    com.Content = usua.nombre + " " + usua.apellido;
                    cmbusuario.Items.Add(com);
                }
            }
            if (cmbusuario.Items.Count > 0) { cmbusuario.SelectedIndex = 0; }
        }

        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
            // Range mode hides the single date picker and shows the range button and label
            // instead.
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

        private async void grid1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The row is taken from the grid's selected item, so it stays correct after the
                // user sorts a column. With nothing selected the item is null, which throws and
                // is swallowed.
                DataRowView fila = (DataRowView)grid1.SelectedItem;
                // The row's first column holds the id. An empty id opens no dialog.
                string idfa = fila.Row.ItemArray[0].ToString();
                Console.WriteLine("genera " + idfa);
                if (!idfa.Equals(""))
                {
                    DetalleFacturaLibre df = new DetalleFacturaLibre();
                    df.idfactura = idfa;
                    // The detail dialog gets the date and time columns joined by a space.
                    df.fecha = fila.Row.ItemArray[1].ToString() + " " + fila.Row.ItemArray[2].ToString();
                    await DialogHost.Show(df, "RootDialog");
                    // When the dialog reports changes, the report is reloaded with the current
                    // filters, which runs comprobar() again.
                    if (df.cambios) { generar(); }
                }
            }
            catch(Exception) { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The date picker uses the es-GT language and starts on today, so day mode passes
            // validation without a manual pick.
            var lang = XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = lang;
            dpfecha.SelectedDate = DateTime.Now;

            //Tiendas

            foreach (Entidades.Clases.Tiendas tien in Var.tiendas)
            {
                ComboBoxItem com = new ComboBoxItem();
                com.Content = tien.Tienda;
                com.Tag = tien.IdTienda;
                cmbtiendas.Items.Add(com);
            }
            // The first store is preselected so its users can be loaded right below. This mirrors
            // cmbtiendas_DropDownClosed.
            cmbtiendas.SelectedIndex = 0;

            //Usuarios
            try
            {
                // The store id is looked up from the combo's displayed text.
                int idt = bases.obtener_idtienda(cmbtiendas.Text);
                foreach (Entidades.Clases.Usuario usua in Var.usuarios)
                {
                    if (usua.idtienda == idt && usua.estado == 1)
                    {
                        ComboBoxItem com = new ComboBoxItem();
                        com.Tag = usua.idusuario;
                        com.Content = usua.nombre + " " + usua.apellido;
                        cmbusuario.Items.Add(com);
                    }
                }
                if (cmbusuario.Items.Count > 0) { cmbusuario.SelectedIndex = 0; }
            }
            catch (Exception) { }
        }
    }
}
