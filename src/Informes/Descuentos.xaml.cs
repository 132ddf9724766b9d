/*
 * Builds a report of discounted sales for one store user over a day, a month or a chosen date
 * range, and shows it in a grid with sales and profit totals. Generating checks the selections,
 * packs them as key/value pairs and hands them to a background worker. The worker's DoWork sends
 * them to the server call, and its completion handler parses each returned JSON record into the
 * shared DataTable and the totals. That same DataTable feeds the grid, the export dialog and the
 * invoice detail dialog opened by double-click. The range fields and the range label's Tag are set
 * only by the range dialog and are read later by generation and export.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Lógica de interacción para Descuentos.xaml
    /// </summary>
    public partial class Descuentos : UserControl
    {
        Conexion bases = new Conexion();
        /// <summary>
        /// Runs the server request off the UI thread; its two handlers are wired in the
        /// constructor.
        /// </summary>
        private BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Every column is added by name only, so each one holds strings. Amounts go in already
        /// formatted, and rows keep the order the server returned them in.
        /// </summary>
        private DataTable grd1 = new DataTable();
        /// <summary>
        /// Start and end of the custom range as returned by the range dialog. Both stay empty until
        /// a range is picked, and comprobar rejects range mode while either is empty.
        /// </summary>
        private String f1 = "", f2 = "";
        public Descuentos()
        {
            InitializeComponent();
            grd1.Columns.Add("Id");
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Hora");
            grd1.Columns.Add("Cliente");
            grd1.Columns.Add("Monto");
            grd1.Columns.Add("Descuento");
            grd1.Columns.Add("Facturado");
            grd1.Columns.Add("Estado");
            // Binding to the DefaultView means rows added to or cleared from grd1 appear in the
            // grid without rebinding.
            grid1.ItemsSource = grd1.DefaultView;
            this.CargarInforme.DoWork += Cargar_InformeProceso;
            this.CargarInforme.RunWorkerCompleted += Cargar_InformeFin;
        }
        private void Cargar_InformeProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it touches no controls. The argument is the key/value
            // list built in btgenerar_Click, and the reply is passed on unchanged through
            // e.Result.
            Lectura leer = bases.write("informes/descuentos.php", (List<List<String>>)e.Argument);
            e.Result = leer;
        }
        private void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e)
        {

            try
            {
                // If DoWork threw, reading e.Result throws here and the empty catch skips the rows
                // and totals. The loading indicator is still hidden, because that line sits
                // outside the try.
                Lectura leer = (Lectura)e.Result;
                if (leer.Datos != null)
                {
                    Double totalf = 0, totalg = 0;
                    for (int i = 0; i < leer.Datos.Count; i++)
                    {
                        // Each record is parsed on its own and read by key. A missing key throws,
                        // which ends the loop with the rows added so far and leaves the total
                        // labels at the values set when generation started.
                        dynamic json = JsonConvert.DeserializeObject(leer.Datos[i].ToString());
                        string vidfactura = json["idfactura"].ToString();
                        string vfecha = json["fecha"].ToString();
                        string vhora = json["hora"].ToString();
                        string vcliente = json["nombre"].ToString();
                        double vsubtotal = 0;
                        try
                        {
                            // A monto that does not parse leaves the amount at 0, so the row still
                            // appears but adds nothing to the sales total.
                            vsubtotal = double.Parse(json["monto"].ToString());//dinero
                        }
                        catch (Exception no)
                        {

                        }
                        // Rows shown as Anulado (estado "0") are left out of both totals.
                        if (!json["estado"].ToString().Trim().Equals("0"))
                        totalf = totalf + vsubtotal;

                        double dsubtotal = 0;
                        try
                        {
                            dsubtotal = double.Parse(json["descuento"].ToString());//dinero
                        }
                        catch (Exception no)
                        {

                        }

                        // The grid gets the formatted text, while the totals use the parsed
                        // doubles.
                        string msubtotal = bases.dinero(vsubtotal);
                        string descu = bases.dinero(dsubtotal);
                        // A blank autorizacion marks the sale as not invoiced; any other value
                        // counts as invoiced.
                        string vfacturado = "Si";
                        if (json["autorizacion"].ToString().Trim().Equals(""))
                        {
                            vfacturado = "No";
                        }
                        string estado = "Activo";
                        if (json["estado"].ToString().Trim().Equals("0"))
                        {
                            estado = "Anulado";
                        }

                        // Ganancia is never shown as a column and only feeds the profit total; an
                        // unparsable value counts as 0.
                        double ganancia = 0;
                        try
                        {
                             ganancia = double.Parse(json["ganancia"].ToString());//dinero
                        }
                        catch (Exception no)
                        {

                        }

                        // For two rows with ganancia 30 and 20 where the second is Anulado, the
                        // profit total is 30.
                        if (!estado.Equals("Anulado"))
                        totalg = totalg + ganancia;

                        grd1.Rows.Add(vidfactura, vfecha, vhora, vcliente, msubtotal, descu, vfacturado, estado);

                    }

                  

                    // Totals are written once, after the loop. When Datos is null, the labels keep
                    // the Q. 0.00 set when generation started.
                    lbtotalf.Content = bases.dinero(totalf);
                    lbtotalg.Content = bases.dinero(totalg);




                }
            }
            catch (Exception f)
            {

            }
            carga.Visibility = Visibility.Hidden;
        }
        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Column titles and widths for the export. Their order matches the eight DataTable
                // columns, with Facturado shortened to Factu.
                List<Columna> cols = new List<Columna>();
                cols.Add(bases.nueva("Id", 60));
                cols.Add(bases.nueva("Fecha", 90));
                cols.Add(bases.nueva("Hora", 80));
                cols.Add(bases.nueva("Cliente", 200));
                cols.Add(bases.nueva("Monto", 100));
                cols.Add(bases.nueva("Descuento", 90));
                cols.Add(bases.nueva("Factu", 70));
                cols.Add(bases.nueva("Estado", 100));

                List<String> datos = new List<string>();
                datos.Add("Informe de Ventas con Descuento");
                // At most one period line is added, chosen by the checked radio button. A null
                // SelectedDate throws here and the empty catch skips the export.
                if (rddiario.IsChecked == true)
                {
                    datos.Add("Informe del " + bases.FechaConvert(false, dpfecha.SelectedDate.Value));
                }
                if (rdmes.IsChecked == true)
                {
                    datos.Add("Informe del mes de " + bases.mes(dpfecha.SelectedDate.Value.Month));
                }
                if (rdper.IsChecked == true)
                {
                    // The range text comes from the Tag set in btrango_Click; before any range is
                    // picked the Tag is null and the line ends right after "Informe del ".
                    datos.Add("Informe del " + lbrango.Tag?.ToString());
                }
                // The totals are read back from the labels, so they reflect the last completed
                // generation.
                datos.Add("Total de Ventas:  " + lbtotalf.Content?.ToString());
                datos.Add("Total de Ganancias:  " + lbtotalg.Content?.ToString());
                // Hands the column layout, the live DataTable and the header lines to the export
                // dialog, which is awaited until it closes.
                Exportacion exportar = new Exportacion(cols, grd1, datos);

                await DialogHost.Show(exportar, "RootDialog");


            }
            catch (Exception de)
            {

            }
        }
        private async void btrango_Click(object sender, RoutedEventArgs e)
        {
            lbrango.Content = "";
            Rango rango = new Rango();
            await DialogHost.Show(rango, "RootDialog");
            // fecha1 and fecha2 are what gets sent to the server, while fecha11 and fecha22 are
            // used only for the label and the export header.
            f1 = rango.fecha1;
            f2 = rango.fecha2;
            lbrango.Content = "Rango Seleccionado: " + rango.fecha11 + "    " + rango.fecha22;
            lbrango.Tag = (rango.fecha11 + "  al  " + rango.fecha22);
        }
        private int comprobar()
        {
            // Every check runs in turn and later ones overwrite en, so when several fail only the
            // last one's message appears. For example, no user and no date gives code 3.
            int en = 0;

            if (cmbtiendas.Text.Equals(""))
            {
                en = 1;
            }
            if (cmbusuario.Text.Equals(""))
            {
                en = 2;
            }
            // The date picker is required only outside range mode, and the range only inside it.
            if (rdper.IsChecked == false && dpfecha.Text.Equals(""))
            {
                en = 3;
            }
            if (rdper.IsChecked == true)
            {
                if (f1.Equals("") || f2.Equals(""))
                {
                    en = 4;
                }
            }

            switch (en)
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

            return en;
        }
        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                // A request starts only when comprobar returns 0, meaning every selection is
                // present; otherwise its message has already been shown.
                if (comprobar() == 0)
                {
                    lbtotalf.Content = "Q. 0.00";
                    lbtotalg.Content = "Q. 0.00";
                    grd1.Rows.Clear();
                    String idusuario = "0", tipo = "0", fecha = "";
                    // The user's id travels in the ComboBoxItem Tag; with no selected item it
                    // stays "0".
                    ComboBoxItem sucu = (ComboBoxItem)cmbusuario.SelectedItem;
                    if (sucu != null)
                    {
                        idusuario = sucu.Tag.ToString();
                    }
                    List<String> usuario = new List<string>()
                    {
                        "idusuario",idusuario
                    };

                    if (rddiario.IsChecked == true)
                    {
                        tipo = "1";
                        // Dates are built without zero padding, so month 3, day 5 ends in -3-5.
                        // Tipo is 1, 2 or 3 for day, month or range, and the monthly mode sends
                        // the first day of the month.
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() +
                        "-" + dpfecha.SelectedDate.Value.Day.ToString();
                    }
                    if (rdmes.IsChecked == true)
                    {
                        tipo = "2";
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-1";
                    }

                    if (rdper.IsChecked == true)
                    {
                        tipo = "3";
                        // In range mode fecha carries the range start and fecha2 the end. fecha2
                        // is sent in every mode and holds whatever f2 last held.
                        fecha = f1;
                    }
                    List<String> tipos = new List<string>()
                    {
                        "tipo",tipo
                    };
                    List<String> ffecha1 = new List<string>()
                    {
                        "fecha",fecha
                    };
                    List<String> ffecha2 = new List<string>()
                    {
                        "fecha2",f2
                    };
                    // Each inner list is a key followed by its value, and Cargar_InformeProceso
                    // passes this whole list to bases.write.
                    List<List<String>> envio = new List<List<string>>()
                    {
                        usuario,
                        tipos,
                        ffecha1,
                        ffecha2
                    };
                    // The indicator shown here is hidden again in Cargar_InformeFin.
                    carga.Visibility = Visibility.Visible;
                    CargarInforme.RunWorkerAsync(envio);
                }

            }
            catch (Exception df)
            {

            }
        }


        private void cmbtiendas_DropDownClosed(object sender, EventArgs e)
        {
            // The user list is rebuilt from scratch for the store now shown, keeping only users of
            // that store with estado 1. The first one is selected, so comprobar's user check
            // passes whenever any exist.
            cmbusuario.Items.Clear();
            int tienda = bases.obtener_idtienda(cmbtiendas.Text);
            foreach (Usuario us in Var.usuarios)
            {
                if (us.idtienda == tienda && us.estado == 1)
                {
                    ComboBoxItem ch = new ComboBoxItem();
                    ch.Tag = us.idusuario;
                    ch.Content = us.nombre + " " + us.apellido;
                    cmbusuario.Items.Add(ch);
                }
            }
            if (cmbusuario.Items.Count > 0)
            {
                cmbusuario.SelectedIndex = 0;
            }
        }

        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
            // Range mode hides the date picker and shows the range button and label; the unchecked
            // handler reverses this.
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
                // The row is taken from the grid's selected item, so the view's sort order does
                // not matter; with no selection the item is null and the empty catch swallows the
                // error.
                DataRowView fila = (DataRowView)grid1.SelectedItem;
                // ItemArray positions follow the column order set in the constructor: 0 is Id, 1
                // is Fecha and 2 is Hora.
                string idfa = fila.Row.ItemArray[0].ToString();
                Console.WriteLine("genera "+idfa);
                if (!idfa.Equals(""))
                {
                    DetalleFactura detalle = new DetalleFactura();
                    detalle.idfactura = idfa;
                    detalle.fecha = fila.Row.ItemArray[1].ToString() + " " +
                        fila.Row.ItemArray[2].ToString();

                    await DialogHost.Show(detalle, "RootDialog");
                    Console.WriteLine("entro");
                }
            }
            catch (Exception de)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // The es-GT culture sets how the date picker displays dates, and the selection
            // defaults to today.
            System.Windows.Markup.XmlLanguage lang = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = lang;
            dpfecha.SelectedDate = DateTime.Now;
            // Stores and users come from the shared Var lists. The user fill below repeats
            // cmbtiendas_DropDownClosed for the first store, because otherwise the list would fill
            // only after the dropdown is closed.
            foreach (Tiendas tif in Var.tiendas)
            {
                ComboBoxItem it = new ComboBoxItem();
                it.Content = tif.Tienda;
                it.Tag = tif.IdTienda;
                cmbtiendas.Items.Add(it);
            }
            cmbtiendas.SelectedIndex = 0;
            try
            {
                int tienda = bases.obtener_idtienda(cmbtiendas.Text);
                foreach (Usuario us in Var.usuarios)
                {
                    if (us.idtienda == tienda && us.estado == 1)
                    {
                        ComboBoxItem ch = new ComboBoxItem();
                        ch.Tag = us.idusuario;
                        ch.Content = us.nombre + " " + us.apellido;
                        cmbusuario.Items.Add(ch);
                    }
                }
                if (cmbusuario.Items.Count > 0)
                {
                    cmbusuario.SelectedIndex = 0;
                }
            }
            catch (Exception de)
            {

            }

        }
    }
}
