/*
 * Builds a sales report inside a WPF user control. The user picks a store, a user and a day, month
 * or custom date range. `generar` checks those choices and packs them into key/value pairs, then
 * hands them to a `BackgroundWorker` that posts them to the server. On completion, each returned
 * JSON record becomes a row of the shared `grd1` table shown in `grid1`, and accepted sales and
 * their profit are summed into two labels. The same table and labels feed the export dialog.
 * Double-clicking a row opens that invoice and reloads the report if it reports changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Utilidades;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.PDF;
using System.Windows.Markup;
using MaterialDesignThemes.Wpf;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Lógica de interacción para Ventas.xaml
    /// </summary>
    public partial class Ventas : UserControl
    {
        Conexion bases = new Conexion();
        /// <summary>
        /// Its `DoWork` makes the server call. Its completion handler fills `grd1` and the totals,
        /// so those are only touched after the worker finishes.
        /// </summary>
        BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Backing table for `grid1`. It is bound once in the constructor, then cleared and
        /// refilled on each report rather than replaced.
        /// </summary>
        DataTable grd1 = new DataTable();
        /// <summary>
        /// Range dates taken from the `Rango` dialog and sent as `fecha` and `fecha2`. They stay
        /// empty until a range is chosen, which is what `comprobar` checks in range mode.
        /// </summary>
        String f1 = "", f2 = "";
        CargaPendiente pendiente = new CargaPendiente();

        public Ventas()
        {
            InitializeComponent();
            // The column order matters: `Rows.Add` in `Cargar_InformeFin` fills by position, and
            // the double-click handler reads id, date and time as `ItemArray` indexes 0, 1 and 2.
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
        //PROCESA EL INFORME
        private void Cargar_InformeProceso(object sender, DoWorkEventArgs e)
        {

            // This runs on the worker thread and touches no controls. The argument is the list of
            // key/value pairs built in `generar`.
            Lectura lectura = bases.write("informes/ventas.php", (List<List<String>>)e.Argument);
            e.Result = lectura;

        }

        //CUANDO SE TERMINA EL INFORME
        private void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // A true return leaves this result unread and `carga` still visible, since the return
            // skips hiding it at the end.
            if (pendiente.Relanzar(CargarInforme))
            {
                return;
            }
            try
            {
                // If `DoWork` threw, reading `e.Result` rethrows; the outer catch then leaves the
                // grid empty and the totals at the values `generar` set.
                Lectura lectura = (Lectura)e.Result;
                if (lectura.Datos != null)
                {
                    double total = 0, total_gan = 0;
                    for (int i = 0; i < lectura.Datos.Count; i++)
                    {

                        // Each element is turned back into text and parsed again as JSON so fields
                        // can be read by key. A throw from any read outside the inner try blocks
                        // ends the loop through the outer catch. The rows added so far stay, but
                        // the total labels are not updated.
                        dynamic dinamica = JsonConvert.DeserializeObject(lectura.Datos[i].ToString());
                        String idfactura = dinamica["idfactura"].ToString();
                        String fecha = dinamica["fecha"].ToString();
                        String hora = dinamica["hora"].ToString();
                        String cliente = dinamica["nombre"].ToString();
                        double monto = 0;
                        try
                        {
                            // `double.Parse` uses the thread's current culture. An unparsable or
                            // missing amount leaves 0, which is still shown as a row.
                            monto = double.Parse(dinamica["monto"].ToString());
                        }
                        catch (Exception ex) { }
                        try
                        {
                            // Only state "1" adds to the sales total. For example, records with
                            // amount 100 in state 1 and 50 in state 0 give a total of 100, with
                            // the second row marked Anulado.
                            if(dinamica["estado"].ToString().Trim().Equals("1"))//ACEPTADA
                            total += monto;
                        }
                        catch (Exception ex) { }
                        double descuento = 0;
                        try
                        {
                            descuento = double.Parse(dinamica["descuento"].ToString());
                        }
                        catch (Exception ex) { }
                        String monto1 = bases.dinero(monto);
                        String descuento1 = bases.dinero(descuento);

                        String facturado = "Si";
                        // The sale counts as invoiced only when `autorizacion` is non-blank after
                        // trimming.
                        if (dinamica["autorizacion"].ToString().Trim().Equals(""))
                        {
                            facturado = "No";
                        }

                        String estado = "Activo";
                        // Only state "0" is shown as Anulado. Any other state shows Activo but
                        // adds nothing to the totals unless it is "1".
                        if (dinamica["estado"].ToString().Trim().Equals("0"))
                        {
                            estado = "Anulado";
                        }

                        double ganancia = 0;
                        try
                        {
                            // Profit is read only for accepted sales, so cancelled ones add 0 to
                            // `total_gan`.
                            if (dinamica["estado"].ToString().Trim().Equals("1")) {
                                ganancia = double.Parse(dinamica["ganancia"].ToString());
                            }
                        }
                        catch (Exception ex) { }

                        total_gan += ganancia;

                        grd1.Rows.Add(idfactura, fecha, hora, cliente, monto1, descuento1, facturado, estado);
                    }

                    lbtotalf.Content = bases.dinero(total);
                    lbtotalg.Content = bases.dinero(total_gan);
                }
            }
            catch (Exception ex)
            {

            }
            carga.Visibility = Visibility.Hidden;
        }

        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<Columna> cols = new List<Columna>();
                // The widths and headers match the eight `grd1` columns in order; the invoiced
                // column gets the shorter header "Factu". `grd1` itself is handed to the exporter.
                cols.Add(bases.nueva("Id", 60));
                cols.Add(bases.nueva("Fecha", 90));
                cols.Add(bases.nueva("Hora", 80));
                cols.Add(bases.nueva("Cliente", 200));
                cols.Add(bases.nueva("Monto", 90));
                cols.Add(bases.nueva("Descuento", 90));
                cols.Add(bases.nueva("Factu", 60));
                cols.Add(bases.nueva("Estado", 70));

                List<string> extras = new List<string>();
                extras.Add("Informe de Ventas");
                // The period line depends on the checked mode. In daily mode the cast of
                // `SelectedDate` throws when no date is set, and the catch then skips the dialog.
                if (rddiario.IsChecked == true)
                {
                    extras.Add("Informe del " + bases.FechaConvert(false, (DateTime)dpfecha.SelectedDate));
                }
                if (rdmes.IsChecked == true)
                {
                    extras.Add("Informe del mes de " + bases.mes(dpfecha.SelectedDate.Value.Month));
                }
                if (rdper.IsChecked == true)
                {
                    extras.Add("Informe del " + lbrango.Tag?.ToString());
                }

                // The totals are copied from the label texts, so they are the last values the
                // report produced.
                extras.Add("Total de Ventas:  " + lbtotalf.Content?.ToString());
                extras.Add("Total de Ganancias:  " + lbtotalg.Content?.ToString());

                Exportacion exportar = new Exportacion(cols, grd1, extras);
                await MaterialDesignThemes.Wpf.DialogHost.Show(exportar, "RootDialog");
            }
            catch (Exception ex)
            {

            }
        }

        private async void btrango_Click(object sender, RoutedEventArgs e)
        {
            // `f1` and `f2` are overwritten from the dialog however it is closed.
            // `fecha1`/`fecha2` are what is sent to the server, while `fecha11`/`fecha22` are only
            // displayed, and the `Tag` form is reused by the export header.
            lbrango.Content = "";
            Rango r = new Rango();
            await MaterialDesignThemes.Wpf.DialogHost.Show(r, "RootDialog");
            f1 = r.fecha1;
            f2 = r.fecha2;
            lbrango.Content = "Rango Seleccionado: " + r.fecha11 + "    " + r.fecha22;
            lbrango.Tag = r.fecha11 + "  al  " + r.fecha22;
        }

        /// <summary>
        ///  COMPROBAR LO NECESARIO PARA GENERAR EL INFORME 
        /// </summary>
        private int comprobar()
        {
            // Each later check overwrites the earlier result, so only the last failing condition
            // is reported. For example, with no store and no user the code is 2 and only the user
            // message appears. It returns 0 when every check passes.
            int correcto = 0;
            if (cmbtiendas.Text.Equals(""))
            {
                correcto = 1;
            }
            if (cmbusuario.Text.Equals(""))
            {
                correcto = 2;
            }
            // Outside range mode a date is required. In range mode both `f1` and `f2` must be set
            // instead.
            if (rdper.IsChecked == false && dpfecha.Text.Equals(""))
            {
                correcto = 3;
            }
            if (rdper.IsChecked == true)
            {
                if (f1.Equals("") || f2.Equals(""))
                {
                    correcto = 4;
                }
            }
            switch (correcto)
            {
                case 1: bases.mensaje(2, "Selecciona una tienda antes"); break;
                case 2: bases.mensaje(2, "Selecciona un usuario antes"); break;
                case 3: bases.mensaje(2, "Selecciona una fecha antes"); break;
                case 4: bases.mensaje(2, "Selecciona un rango de fechas antes"); break;
            }
            return correcto;
        }

        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                generar();
            }catch(Exception ex)
            {

            }
        }

        private void generar()
        {
            try
            {
                int correcto = comprobar();
                if (correcto == 0)
                {
                    // The labels and table are reset before the request, so a failed or empty load
                    // shows Q. 0.00 and no rows.
                    lbtotalf.Content = "Q. 0.00";
                    lbtotalg.Content = "Q. 0.00";
                    grd1.Rows.Clear();
                    String idusuario = "0";
                    String tipo = "0";
                    String fecha = "";

                    ComboBoxItem comboBoxItem = (ComboBoxItem)cmbusuario.SelectedItem;
                    // With no user selected, id "0" is sent. The store itself is not sent; it only
                    // filters the user list.
                    if (comboBoxItem != null)
                    {
                        idusuario = comboBoxItem.Tag.ToString();
                    }

                    //PARAMETROS DE EXPORTACION
                    List<string> table1 = new List<string> { "idusuario", idusuario };
                    //0 Genera Rango
                    //1 Diario
                    //2 Mes
                    //3 Fechas
                    if (rddiario.IsChecked == true)
                    {
                        tipo = "1";
                        // The date is built as year-month-day without zero padding, so month 3 day
                        // 5 gives "-3-5" after the year. Month mode sends day 1 of the chosen
                        // month.
                        fecha = dpfecha.SelectedDate.Value.Year + "-" + dpfecha.SelectedDate.Value.Month + "-" + dpfecha.SelectedDate.Value.Day;
                    }
                    if (rdmes.IsChecked == true)
                    {
                        tipo = "2";
                        fecha = dpfecha.SelectedDate.Value.Year + "-" + dpfecha.SelectedDate.Value.Month + "-1";
                    }
                    if (rdper.IsChecked == true)
                    {
                        tipo = "3";
                        fecha = f1;
                    }
                    List<string> table2 = new List<string> { "tipo", tipo };
                    List<string> table3 = new List<string> { "fecha", fecha };
                    // `fecha2` is always sent from `f2`, even outside range mode, where it holds
                    // an earlier range or is empty.
                    List<string> table4 = new List<string> { "fecha2", f2 };

                    List<List<String>> param = new List<List<string>> { table1, table2, table3, table4 };


                    carga.Visibility = Visibility.Visible;
                    // A request made while the worker is still busy is kept and started when the
                    // current load finishes; that load's rows are then discarded.
                    pendiente.Iniciar(CargarInforme, param);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void cmbtiendas_DropDownClosed(object sender, EventArgs e)
        {
            // Rebuilds the user list for the store named in the combo text. It keeps users whose
            // `estado` is 1, tags each item with its user id for `generar`, and selects the first
            // when any exist.
            cmbusuario.Items.Clear();
            int idtienda = bases.obtener_idtienda(cmbtiendas.Text);
            foreach (Usuario usuario in Var.usuarios)
            {
                if (usuario.idtienda == idtienda && usuario.estado == 1)
                {
                    ComboBoxItem cb = new ComboBoxItem();
                    cb.Tag = usuario.idusuario;
                    cb.Content = usuario.nombre + " " + usuario.apellido;
                    cmbusuario.Items.Add(cb);
                }
            }
            if (cmbusuario.Items.Count > 0)
            {
                cmbusuario.SelectedIndex = 0;
            }
        }

        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
            // Range mode swaps the date picker for the range button and label. `rdper_Unchecked`
            // restores them.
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

        private async void grid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The selected grid item is used to read the id, date and time from grd1. A blank
                // id opens nothing.
                DataRowView fila = (DataRowView)grid1.SelectedItem;
                String idfa = fila.Row.ItemArray[0].ToString();
                // An empty selection makes `fila.Row` throw, and the catch ignores the
                // double-click.
                Console.WriteLine("genera " + idfa);
                if (!idfa.Equals(""))
                {
                    DetalleFactura df = new DetalleFactura();
                    df.idfactura = idfa;
                    df.fecha = fila.Row.ItemArray[1].ToString() + " " + fila.Row.ItemArray[2].ToString();
                    await MaterialDesignThemes.Wpf.DialogHost.Show(df, "RootDialog");
                    // A reload uses the filter controls as they are now, which may differ from
                    // those that produced the clicked row.
                    if (df.cambios)
                    {
                        generar();
                    }
                }
            }catch(Exception ex)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the date picker Guatemalan Spanish formatting and today's date, so daily and
            // month modes pass `comprobar` without user input.
            XmlLanguage lang = XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = lang;
            dpfecha.SelectedDate = DateTime.Now;

            foreach (Tiendas tiendas in Var.tiendas)
            {
                ComboBoxItem cb = new ComboBoxItem();
                cb.Content = tiendas.Tienda;
                cb.Tag = tiendas.IdTienda;
                cmbtiendas.Items.Add(cb);
            }
            // The first store is selected and its active users loaded the same way as in
            // `cmbtiendas_DropDownClosed`.
            cmbtiendas.SelectedIndex = 0;
            try
            {
                int idtienda = bases.obtener_idtienda(cmbtiendas.Text);
                foreach (Usuario usuario in Var.usuarios)
                {
                    if (usuario.idtienda == idtienda && usuario.estado == 1)
                    {
                        ComboBoxItem cb = new ComboBoxItem();
                        cb.Tag = usuario.idusuario;
                        cb.Content = usuario.nombre + " " + usuario.apellido;
                        cmbusuario.Items.Add(cb);
                    }
                }
                if (cmbusuario.Items.Count > 0)
                {
                    cmbusuario.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {

            }
            // When permission entry 8 has `Estado` 1, the profit total and its caption are hidden;
            // the export still includes the profit line.
            if (Var.permisosinformes[8].Estado == 1)
            {
                lbtotalg.Visibility = Visibility.Hidden;
                lbgg.Visibility = Visibility.Hidden;
            }
        }
    }
}
