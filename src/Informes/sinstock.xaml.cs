/*
 * Builds a WPF report of sales without stock for one user of one store, over a day, a month or a
 * chosen date range. The generate button checks the filters, builds a list of name/value pairs and
 * starts a BackgroundWorker through the shared CargaPendiente. The worker posts the pairs to the
 * report endpoint. The completion handler parses each JSON row into the grd1 table shown in the
 * grid and sums the sale and profit totals into two labels. The same table and labels feed the
 * export dialog, and a double-click on a row opens that invoice's detail dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using SYNORIO.PDF;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;

namespace SYNORIO.Informes
{
    public partial class SinStock : UserControl
    {
        /// <summary>
        /// Connection helper shared by every handler here: the worker's request, the money
        /// formatting, user messages, export columns and the store lookup.
        /// </summary>
        Conexion bases = new Conexion();
        BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Backs the grid and is handed directly to the export dialog, so what is exported is
        /// exactly the rows loaded by the last completed report.
        /// </summary>
        DataTable grd1 = new DataTable();
        /// <summary>
        /// Start and end of the custom range as returned by the range dialog; both stay empty until
        /// a range is chosen, and comprobar rejects range mode while either is empty.
        /// </summary>
        string f1 = "";
        string f2 = "";
        /// <summary>
        /// Shared with btgenerar_Click and Cargar_InformeFin so that a new request made during a
        /// load is replayed instead of running alongside it.
        /// </summary>
        CargaPendiente pendiente = new CargaPendiente();

        public SinStock()
        {
            InitializeComponent();

            // Column order must match the value order in Rows.Add in Cargar_InformeFin and the
            // ItemArray indexes used on double-click (0 Id, 1 Fecha, 2 Hora).
            grd1.Columns.Add("Id");
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Hora");
            grd1.Columns.Add("Cliente");
            grd1.Columns.Add("Monto");
            grd1.Columns.Add("Descuento");
            grd1.Columns.Add("Facturado");
            grd1.Columns.Add("Estado");
            grid1.ItemsSource = grd1.DefaultView;

            CargarInforme.DoWork += Cargar_InformeProceso;
            CargarInforme.RunWorkerCompleted += Cargar_InformeFin;
        }

        /// <summary>
        /// Runs on the worker thread with the pair list from btgenerar_Click and touches no
        /// controls; the Lectura it returns is read back in Cargar_InformeFin.
        /// </summary>
        private void Cargar_InformeProceso(object sender, DoWorkEventArgs e)
        {
            Lectura Leer = bases.write("informes/sinstock.php", (List<List<string>>)e.Argument);
            e.Result = (Lectura)Leer;
        }

        private void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // When a newer request is waiting, it is started here and this handler returns at
            // once, leaving the grid untouched and the loading overlay visible for the rerun.
            if (pendiente.Relanzar(CargarInforme))
            {
                return;
            }
            try
            {
                // If the worker threw, reading e.Result rethrows that error, which the outer catch
                // swallows, so the grid stays empty and the totals keep the zeros set before the
                // load.
                Lectura Leer = (Lectura)e.Result;

                if (Leer.Datos != null)
                {


                    double totala = 0;
                    double total = 0;

                    // A missing key in any row throws out of this loop: rows already added stay in
                    // the grid, but the two total labels are not updated.
                    for (int i = 0; i < Leer.Datos.Count; i++)
                    {
                        dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(Leer.Datos[i].ToString());

                        string idlista = (data["idfactura"]).ToString();
                        string fecha = (data["fecha"]).ToString();
                        string hora = (data["hora"]).ToString();
                        string cliente = (data["nombre"]).ToString();

                        double monto = 0;

                        // A monto that fails to parse counts as 0 for both the row and the sales
                        // total instead of stopping the load.
                        try
                        {
                            monto = double.Parse((data["monto"]).ToString());
                        }
                        catch (Exception) { }

                        // Every row is summed here whatever its estado, so annulled sales are
                        // included in the sales total too.
                        totala = totala + monto;

                        double descuento = 0;

                        try
                        {
                            descuento = double.Parse((data["descuento"]).ToString());
                        }
                        catch (Exception) { }

                        string montoc = bases.dinero(monto);
                        string descuentoc = bases.dinero(descuento);

                        string facturado = "Si";

                        // Blank or whitespace-only authorization shows No, so any non-blank
                        // authorization value shows Si.
                        if((data["autorizacion"]).ToString().Trim().Equals(""))
                        {
                            facturado = "No";
                        }

                        string estado = "Activo";
                        // Only an estado of exactly 0 after trimming shows Anulado; any other
                        // value shows Activo.
                        if((data["estado"]).ToString().Trim().Equals("0"))
                        {
                            estado = "Anulado";
                        }

                        double des = 0;

                        try
                        {
                            // The profit per row comes from the ganancia field; it is summed into
                            // the second total but gets no grid column.
                            des = double.Parse((data["ganancia"]).ToString());
                        }
                        catch (Exception) { }

                        total = total + des;

                        grd1.Rows.Add(idlista, fecha, hora, cliente, montoc, descuentoc, facturado, estado);
                        
                    }

                    lbtotalf.Content = bases.dinero(totala);
                    lbtotalg.Content = bases.dinero(total);


                }
            }
            catch (Exception)
            {


            }

            // Runs after both success and failure, so the overlay is hidden unless the early
            // return above fired.
            carga.Visibility = Visibility.Collapsed;
        }

        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Width given for each export column, in the same order as the grid table columns.
                List<Columna> cols = new List<Columna>();
                cols.Add(bases.nueva("Id",70));
                cols.Add(bases.nueva("Fecha",90));
                cols.Add(bases.nueva("Hora", 80));
                cols.Add(bases.nueva("Cliente",190));
                cols.Add(bases.nueva("Monto",100));
                cols.Add(bases.nueva("Descuento",90));
                cols.Add(bases.nueva("Factu.", 70));
                cols.Add(bases.nueva("Estado", 70));

                List<string> datosa = new List<string>();
                datosa.Add("Informe de Ventas sin Stock");

                // Only one of the three radio buttons is expected to be checked, giving one period
                // line; if none is, the export has no period line.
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
                    datosa.Add("Informe del " + lbrango.Tag);
                }

                // The totals are copied as the label text, already formatted as money by the last
                // load.
                datosa.Add("Total de Ventas:  " + lbtotalf.Content);
                datosa.Add("Total de Ganancias:  " + lbtotalg.Content);

                Exportacion exportar = new Exportacion(cols, grd1, datosa);
                await DialogHost.Show(exportar, "RootDialog");

            }
            catch (Exception)
            {

            }
        }

        private async void btrango_Click(object sender, RoutedEventArgs e)
        {
            lbrango.Content = "";
            Rango rango = new Rango();
            await DialogHost.Show(rango, "RootDialog");

            // Both dates are read after the dialog closes, however it was closed; fecha1/fecha2 go
            // to the request while fecha11/fecha22 are only for display.
            f1 = rango.fecha1;
            f2 = rango.fecha2;

            lbrango.Content = "Rango Seleccionado: " + rango.fecha11 + "    " + rango.fecha22;
            // The Tag keeps the plain range text that the export subtitle uses in range mode.
            lbrango.Tag = rango.fecha11 + "  al  " + rango.fecha22;

        }

        /// <summary>
        /// Returns 0 when every filter is set; otherwise shows one warning and returns its code.
        /// Later checks overwrite earlier ones, so with no store and no date only the date warning
        /// (3) appears.
        /// </summary>
        private int comprobar()
        {
            int pos = 0;

            if (cmbtiendas.Text.Equals(""))
            {
                pos = 1;
            }

            if (cmbusuario.Text.Equals(""))
            {
                pos = 2;
            }

            // In day or month mode only the date picker matters; in range mode the picker is
            // hidden and the range fields are checked instead.
            if (rdper.IsChecked == false && dpfecha.Text.Equals(""))
            {
                pos = 3;
            }

            if (rdper.IsChecked == true)
            {
                if (f1.Equals("") || f2.Equals(""))
                {
                    pos = 4;
                }
            }

            switch (pos)
            {
                case 1:
                    {
                        bases.mensaje(2, "Selecciona una tienda antes");
                        break;
                    }
                case 2:
                    {
                        bases.mensaje(2, "Selecciona un usuario antes");
                        break;
                    }
                case 3:
                    {
                        bases.mensaje(2, "Selecciona una fecha antes");
                        break;
                    }
                case 4:
                    {
                        bases.mensaje(2, "Selecciona un rango de fechas antes");
                        break;
                    }
            }

            return pos;
        }

        /// <summary>
        /// A click while a load is running is kept and started when that load finishes; the
        /// running load's rows are then discarded.
        /// </summary>
        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (comprobar() == 0)
                {
                    // Resets totals and rows before the request, so a failed load leaves an empty
                    // report.
                    lbtotalf.Content = "Q. 0.00";
                    lbtotalg.Content = "Q. 0.00";
                    grd1.Rows.Clear();

                    // Sent as 0 when no user item is selected.
                    string idus = "0";

                    ComboBoxItem item = (ComboBoxItem)cmbusuario.SelectedItem;

                    if (item != null)
                    {
                        idus = item.Tag.ToString();
                    }

                    List<string> idusuario = new List<string>() { "idusuario", idus };

                    string tipo = "0";
                    string fechactual = "";

                    if (rddiario.IsChecked == true)
                    {
                        tipo = "1";
                        // Month and day are not zero-padded; in month mode the day is always 1 so
                        // the server gets the month's first day.
                        fechactual = dpfecha.SelectedDate.Value.Year + "-" + dpfecha.SelectedDate.Value.Month + "-" + dpfecha.SelectedDate.Value.Day;
                    }

                    if (rdmes.IsChecked == true)
                    {
                        tipo = "2";
                        fechactual = dpfecha.SelectedDate.Value.Year + "-" + dpfecha.SelectedDate.Value.Month + "-1";
                    }

                    if (rdper.IsChecked == true)
                    {
                        tipo = "3";
                        // Range mode sends the range start as fecha; fecha2 below always carries
                        // f2, even in day or month mode, where it may be empty or left from an
                        // earlier range.
                        fechactual = f1;
                    }

                    List<string> dtipo = new List<string>() { "tipo", tipo };
                    List<string> fecha = new List<string>() { "fecha", fechactual };
                    List<string> fecha2 = new List<string>() { "fecha2", f2 };

                    // The server receives four name/value pairs in this order: idusuario, tipo (1
                    // day, 2 month, 3 range, 0 if none checked), fecha, fecha2.
                    List<List<string>> lista = new List<List<string>>() { idusuario, dtipo, fecha, fecha2 };

                    carga.Visibility = Visibility.Visible;

                    pendiente.Iniciar(CargarInforme, lista);

                }
            }
            catch (Exception)
            {

            }
        }

        private void cmbtiendas_DropDownClosed(object sender, EventArgs e)
        {
            // Rebuilds the user list for the chosen store with active users only (estado 1) and
            // selects the first, so comprobar passes its user check when the store has any.
            cmbusuario.Items.Clear();
            int idtienda = bases.obtener_idtienda(cmbtiendas.Text);

            foreach (Entidades.Clases.Usuario item in Var.usuarios)
            {
                if (item.idtienda == idtienda)
                {
                    if (item.estado == 1)
                    {
                        ComboBoxItem com = new ComboBoxItem();
                        com.Tag = item.idusuario;
                        com.Content = item.nombre + " " + item.apellido;

                        cmbusuario.Items.Add(com);
                    }
                }
            }

            if (cmbusuario.Items.Count > 0)
            {
                cmbusuario.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Range mode swaps the date picker for the range button and label; unchecking swaps them
        /// back.
        /// </summary>
        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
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
                // The clicked row is taken from the grid's selected item, so it follows the
                // view's current order.
                DataRowView fila = (DataRowView)grid1.SelectedItem;
                // Column 0 is Id; an empty id opens nothing, and a double-click with no selected
                // row throws and is swallowed.
                string idfa = (fila.Row.ItemArray[0]).ToString();

                Console.WriteLine("genera " + idfa);

                if (!idfa.Equals(""))
                {
                    DetalleFactura detalleFactura = new DetalleFactura();
                    detalleFactura.idfactura = idfa;
                    // The dialog gets date and time joined with a space, taken from columns 1 and
                    // 2.
                    detalleFactura.fecha = (fila.Row.ItemArray[1]).ToString() + " " + (fila.Row.ItemArray[2]).ToString();

                    await DialogHost.Show(detalleFactura, "RootDialog");
                    Console.WriteLine("entro");
                }
            }
            catch (Exception)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the date picker's culture so its dates are shown in Guatemalan Spanish format.
            System.Windows.Markup.XmlLanguage lang = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = lang;


            dpfecha.SelectedDate = DateTime.Now;


            foreach (Tiendas item in Var.tiendas)
            {
                ComboBoxItem com = new ComboBoxItem();
                com.Content = item.Tienda;
                com.Tag = item.IdTienda;

                cmbtiendas.Items.Add(com);
            }

            // Selects the first store so its users can be listed below.
            cmbtiendas.SelectedIndex = 0;

            try
            {
                // Same filtering as cmbtiendas_DropDownClosed, but no user is selected here, so a
                // user must be picked before the first report.
                int idtienda = bases.obtener_idtienda(cmbtiendas.Text);

                foreach (Entidades.Clases.Usuario item in Var.usuarios)
                {
                    if (item.idtienda == idtienda)
                    {
                        if (item.estado == 1)
                        {


                            ComboBoxItem com = new ComboBoxItem();
                            com.Tag = item.idusuario;
                            com.Content = item.nombre + " " + item.apellido;

                            cmbusuario.Items.Add(com);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
