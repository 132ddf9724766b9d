/*
 * Builds a report of cash-register closings for one store and a day, a month or a chosen date
 * range, and lets the user drill into the invoices of each closing. The Generate button validates
 * the inputs with comprobar and packs name/value pairs. It then starts CargarInforme, whose DoWork
 * posts them through bases.write, while the completed handler parses each JSON record into grd1.
 * Double-clicking a closing runs the same cycle through CargarFacturas to fill grd2, and
 * double-clicking an invoice opens its detail dialog. The carga indicator, the f1/f2 range dates
 * and both tables are shared by these handlers.
 */
using Microsoft.CSharp.RuntimeBinder;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Lógica de interacción para Cierres.xaml
    /// </summary>
    public partial class Cierres : UserControl
    {
        /// <summary>
        /// Shared helper used both on the UI thread (messages, formatting, export columns) and
        /// inside DoWork, where write runs on a worker thread.
        /// </summary>
        Conexion bases = new Conexion();

        /// <summary>
        /// Each worker's DoWork only makes the request, and rows are added in RunWorkerCompleted,
        /// which runs back on the UI thread because the workers are started from UI event handlers.
        /// </summary>
        BackgroundWorker CargarInforme = new BackgroundWorker();
        BackgroundWorker CargarFacturas = new BackgroundWorker();
        /// <summary>
        /// Columns added by name are string-typed, so every value, money included, is stored as
        /// text.
        /// </summary>
        DataTable grd1 = new DataTable();
        DataTable grd2 = new DataTable();
        /// <summary>
        /// Start and end dates taken from the range dialog; they stay empty until a range is
        /// chosen, and f2 is sent with every search, not only range searches.
        /// </summary>
        string f1 = "";
        string f2 = "";
        public Cierres()
        {
            InitializeComponent();
            // Column order must match the arrays added in Cargar_InformeFin, and column 0 is read
            // back as the closing id on double-click.
            grd1.Columns.Add("Id"); grd1.Columns.Add("Fecha"); grd1.Columns.Add("Realizado por"); grd1.Columns.Add("Cajero");
            grd1.Columns.Add("Ventas"); grd1.Columns.Add("Efectivo"); grd1.Columns.Add("Vales"); grd1.Columns.Add("Diferencia");
            grid1.ItemsSource = grd1.DefaultView;

            // Order Id, Fecha, Hora matters: the invoice double-click reads ItemArray[0], [1] and
            // [2] by position.
            grd2.Columns.Add("Id"); grd2.Columns.Add("Fecha"); grd2.Columns.Add("Hora"); grd2.Columns.Add("Cliente");
            grd2.Columns.Add("Monto"); grd2.Columns.Add("Descuento");
            grid2.ItemsSource = grd2.DefaultView;

            // Handlers are attached once; calling RunWorkerAsync while the same worker is still
            // busy throws InvalidOperationException, which the callers' catch blocks absorb.
            CargarInforme.DoWork += Cargar_InformeProceso;
            CargarInforme.RunWorkerCompleted += Cargar_InformeFin;

            CargarFacturas.DoWork += Cargar_FacturaProceso;
            CargarFacturas.RunWorkerCompleted += Cargar_FacturaFin;
        }
        #region Cargar Informe Cierres
        void Cargar_InformeProceso(object sender, DoWorkEventArgs e)
        {
            // The argument is the list of name/value pairs built by the caller, and the Lectura
            // returned by write is handed to the completed handler through e.Result.
            var resul = bases.write("informes/cargarcierres.php", (List<List<string>>)e.Argument);
            e.Result = resul;//retornando datos
        }

        void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If DoWork threw, reading e.Result rethrows; the outer catch swallows it and the
                // indicator below is still hidden.
                var resultado = (Lectura)e.Result;
                if (resultado.Datos != null)
                {
                    //obteniendo datos
                    for (int i = 0; i < resultado.Datos.Count; i++)
                    {
                        // Each element is turned back into text and reparsed, so datos is a
                        // dynamic JObject. A missing key yields null, and calling ToString on it
                        // throws, which ends the loop and keeps the rows already added.
                        dynamic datos = JsonConvert.DeserializeObject(resultado.Datos[i].ToString());

                        string id = datos["idcierre"].ToString();
                        string fecha = datos["fecha"].ToString();
                        string usuario = datos["nombre"].ToString();
                        string cajero = datos["cajero"].ToString();
                        double ventas = 0;
                        // Numeric fields fall back to 0 when missing or unparseable, e.g. a
                        // "ventas" of "abc" is shown as dinero(0) instead of aborting the row.
                        try { ventas = double.Parse(datos["ventas"].ToString()); } catch (Exception) { }
                        double efectivo = 0;
                        try { efectivo = double.Parse(datos["efectivo"].ToString()); } catch (Exception) { }
                        double vales = 0;
                        try { vales = double.Parse(datos["vales"].ToString()); } catch (Exception) { }
                        double diferencia = 0;
                        try { diferencia = double.Parse(datos["diferencia"].ToString()); } catch (Exception) { }

                        string v = bases.dinero(ventas);
                        string e2 = bases.dinero(efectivo);
                        string v2 = bases.dinero(vales);
                        string d = bases.dinero(diferencia);
                        // Values go in as the formatted strings from bases.dinero, so grid sorting
                        // on these columns is textual.
                        grd1.Rows.Add(new string[] { id, fecha, usuario, cajero, v, e2, v2, d });
                    }
                }
            }
            catch (Exception) { }
            // Runs after success or failure, so the loading indicator never stays up once the
            // worker finishes.
            carga.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Cargar Informe Facturas
        void Cargar_FacturaProceso(object sender, DoWorkEventArgs e)
        {
            // Same request pattern as the closings report, but the only pair sent is the closing
            // id.
            var resul = bases.write("informes/cargarfacturascierre.php", (List<List<string>>)e.Argument);
            e.Result = resul;//retornando datos
        }

        void Cargar_FacturaFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                var resultado = (Lectura)e.Result;
                if (resultado.Datos != null)
                {
                    //obteniendo datos
                    for (int i = 0; i < resultado.Datos.Count; i++)
                    {
                        dynamic datos = JsonConvert.DeserializeObject(resultado.Datos[i].ToString());

                        // The "nombre" field fills the Cliente column here, not a user column.
                        string id = datos["idfactura"].ToString();
                        string fecha = datos["fecha"].ToString();
                        string hora = datos["hora"].ToString();
                        string usuario = datos["nombre"].ToString();
                        double monto = 0;
                        try { monto = double.Parse(datos["monto"].ToString()); } catch (Exception) { }
                        double descuento = 0;
                        try { descuento = double.Parse(datos["descuento"].ToString()); } catch (Exception) { }

                        string m = bases.dinero(monto);
                        string d = bases.dinero(descuento);

                        grd2.Rows.Add(new string[] { id, fecha, hora, usuario, m, d });
                    }
                }
            }
            catch (Exception) { }
            carga.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Exportacion
        /// <summary>
        /// Exports whatever grd1 currently holds, possibly nothing if no search has run, with its
        /// own column titles and widths.
        /// </summary>
        async private void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<Columna> cols = new List<Columna>();
                cols.Add(bases.nueva("Id", 70));
                cols.Add(bases.nueva("Fecha", 100));
                cols.Add(bases.nueva("Realizo", 100));
                cols.Add(bases.nueva("Cajero", 100));
                cols.Add(bases.nueva("Ventas", 100));
                cols.Add(bases.nueva("Efectivo", 100));
                cols.Add(bases.nueva("Vales", 90));
                cols.Add(bases.nueva("Diferencia", 100));

                //datos superiores
                List<string> datosa = new List<string>();
                datosa.Add("Informe de Cierres de Caja");
                // Header line depends on the active mode; if no date is selected, .Value throws,
                // the catch ends the handler and no dialog appears.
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
                    // Tag is set only by the range dialog; before that ?. yields null and the line
                    // reads just "Informe del ".
                    datosa.Add("Informe del " + lbrango.Tag?.ToString());
                }



                Utilidades.Exportacion exportar = new Utilidades.Exportacion(cols, grd1, datosa);
                //mostrando cuadro
                await DialogHost.Show(exportar, "RootDialog");
            }
            catch (Exception) { }
        }
        #endregion

        #region Eventos Botones
        //Selecciona el rango de fechas------------------------------
        async private void btrango_Click(object sender, RoutedEventArgs e)
        {
            // fecha1/fecha2 go to the request through f1/f2, while fecha11/fecha22 feed only the
            // label and the export header via Tag.
            lbrango.Content = "";
            Utilidades.Rango rango = new Utilidades.Rango();
            await DialogHost.Show(rango, "RootDialog");
            f1 = rango.fecha1;
            f2 = rango.fecha2;
            lbrango.Content = "Rango Seleccionado: " + rango.fecha11 + "    " + rango.fecha22;
            lbrango.Tag = rango.fecha11 + "  al  " + rango.fecha22;
        }

        /// <summary>
        /// Returns 0 when the inputs allow a search, otherwise a code that selects one message.
        /// Later checks overwrite earlier ones, so a missing store plus a missing date returns 3
        /// and shows only the date message.
        /// </summary>
        int comprobar()
        {
            int res = 0;
            //verificando tienda
            if (cmbtiendas.Text.Equals(""))
            {
                res = 1;
            }
            //verificando fecha
            if (rdper.IsChecked == false)
            {
                if (dpfecha.Text.Equals(""))
                {
                    res = 3;
                }
            }
            if (rdper.IsChecked == true)
            {
                // Range mode needs both ends; either one empty counts as no date.
                if (f1.Equals("") || f2.Equals(""))
                {
                    res = 3; ;
                }
            }



            switch (res)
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
            return res;
        }

        //Busqueda de datos------------------------------
        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (comprobar() == 0)
                {
                    // Both tables are cleared so invoices of a previously opened closing do not
                    // stay beside new results.
                    grd1.Rows.Clear(); grd2.Rows.Clear();
                    //ordenando
                    string idt = "0"; string filtro = "0"; string fecha = "";
                    ComboBoxItem tienda = (ComboBoxItem)cmbtiendas.SelectedItem;
                    if (tienda != null)
                    {
                        idt = tienda.Tag.ToString();
                    }
                    List<string> db1 = new List<string> { "idtienda", idt };
                    if (rddiario.IsChecked == true)
                    {
                        filtro = "1";
                        // Parts are not zero-padded: the 5th of March is sent as year-3-5. Month
                        // mode below always sends day 1, e.g. year-3-1.
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-" + dpfecha.SelectedDate.Value.Day.ToString();
                    }
                    if (rdmes.IsChecked == true)
                    {
                        filtro = "2";
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-1";
                    }
                    if (rdper.IsChecked == true)
                    {
                        filtro = "3";
                        fecha = f1;
                    }
                    // tipo is 1 for a day, 2 for a month and 3 for a range; fecha2 carries f2 in
                    // every mode, possibly an earlier range end.
                    List<string> db23 = new List<string> { "tipo", filtro };
                    List<string> db34 = new List<string> { "fecha", fecha };
                    List<string> db4 = new List<string> { "fecha2", f2 };


                    // The pair order is store, type, start date and end date, and the same list
                    // goes unchanged to the worker.
                    List<List<string>> envio = new List<List<string>> { db1, db23, db34, db4 };
                    //enviado
                    carga.Visibility = Visibility.Visible; //visible
                    // The indicator stays visible until Cargar_InformeFin hides it.
                    CargarInforme.RunWorkerAsync(envio);//iniciando proceso paralelo
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region Eventos RadioButton
        /// <summary>
        /// Range mode swaps the date picker for the range button and its label; unchecking restores
        /// the picker.
        /// </summary>
        private void rdper_Checked(object sender, RoutedEventArgs e)
        {
            //mostrar o no fechas
            btrango.Visibility = Visibility.Visible;
            lbrango.Visibility = Visibility.Visible;
            dpfecha.Visibility = Visibility.Hidden;
        }

        private void rdper_Unchecked(object sender, RoutedEventArgs e)
        {
            //mostrar o no fechas
            btrango.Visibility = Visibility.Hidden;
            lbrango.Visibility = Visibility.Hidden;
            dpfecha.Visibility = Visibility.Visible;
        }
        #endregion

        #region Eventos DataGrid
        /// <summary>
        /// Loads the invoices of the double-clicked closing. The id is read from column 0 of grd1's
        /// view at grid1.SelectedIndex, and any exception, such as no row selected, is caught.
        /// </summary>
        private void grid1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            //cargar detallle de facturas
            try
            {
                grd2.Rows.Clear();
                carga.Visibility = Visibility.Visible; //visible
                string id = grd1.DefaultView[grid1.SelectedIndex].Row.ItemArray[0].ToString();
                //ordenando
                List<string> db1 = new List<string> { "idcierre", id };
                List<List<string>> envio = new List<List<string>> { db1 };
                //enviado
                CargarFacturas.RunWorkerAsync(envio);//iniciando proceso paralelo
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Works on the invoice table despite its name. It reads the selected grd2 row, skips rows
        /// with an empty id, and passes the id and the date and time joined by a space to
        /// DetalleFactura in the root dialog host.
        /// </summary>
        async private void grid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //cargar detalle de la factura
            try
            {
                DataRow fila = grd2.DefaultView[grid2.SelectedIndex].Row;
                string idfa = fila.ItemArray[0].ToString();
                if (!idfa.Equals(""))
                {
                    DetalleFactura detalle = new DetalleFactura();
                    detalle.idfactura = idfa;
                    detalle.fecha = fila.ItemArray[1].ToString() + " " + fila.ItemArray[2].ToString();
                    await DialogHost.Show(detalle, "RootDialog");
                }
            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Sets the date picker to Spanish (Guatemala) formatting with today's date. It fills the
        /// store list from Var.tiendas with each IdTienda in Tag, which btgenerar_Click sends as
        /// idtienda, and then preselects the first store.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //cargar tiendas
            XmlLanguage lang = XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = lang;
            dpfecha.SelectedDate = DateTime.Now;

            foreach (Tiendas t in Var.tiendas)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = t.Tienda;
                item.Tag = t.IdTienda;
                cmbtiendas.Items.Add(item);
            }
            //seleccionar 1era tienda
            cmbtiendas.SelectedIndex = 0;
        }
    }
}
