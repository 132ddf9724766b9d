/*
 * Shows a sales dashboard for one day: loading starts a BackgroundWorker, which fetches a report
 * over HTTP and fills the instance fields, and the completion handler then copies those fields
 * into labels, a grid and three charts. The worker requests a URL built from the chosen date, the
 * date seven days earlier (fechaanterior), Var.marca, Var.categoria and Var.code. It splits the
 * response text on '[' and reads each piece as one JSON array section. Those fields are the only
 * channel between the worker thread and the UI thread, so the UI should read them only in
 * Cargar_DatosFin. cargado is set there, and date changes start another load only after that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Informes;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace SYNORIO.Tablero
{
    /// <summary>
    /// Lógica de interacción para Dashboard.xaml
    /// </summary>
    public partial class Dashboard : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Runs Cargar_DatosProceso off the UI thread. Its argument is the date string and its
        /// Result is the success flag read by Cargar_DatosFin.
        /// </summary>
        BackgroundWorker Cargar = new BackgroundWorker();
        /// <summary>
        /// Supplies money formatting (dinero), message boxes (mensaje), the current date text
        /// (Fecha) and month names (mes).
        /// </summary>
        Conexion bases = new Conexion();
        /// <summary>
        /// Totals from the second to fifth response sections. They are not reset between runs, so a
        /// value that fails to parse keeps the previous run's value.
        /// </summary>
        int clientesnuevos = 0, clientes = 0, factura = 0,devoluciones = 0;
        /// <summary>
        /// 0 until the first completion handler reaches its end, then 1.
        /// dpfecha_SelectedDateChanged ignores date changes while it is 0.
        /// </summary>
        int cargado = 0;
        /// <summary>
        /// Sale total from the first response section, shown formatted in lbmonto.
        /// </summary>
        double monto = 0;
        /// <summary>
        /// Invoice rows for grdventas, rebuilt from section 6 on every run.
        /// </summary>
        List<Tableros>facturas = new List<Tableros>();
        
        /// <summary>
        /// One inner list per store from section 7: index 0 holds the amount text and index 1 the
        /// store name. The pie chart parses index 0 as a double.
        /// </summary>
        List<List<string>>tiendas = new List<List<string>>();
        /// <summary>
        /// Bar-chart labels, parallel to cantidades: productos[i] names the bar whose height is
        /// cantidades[i].
        /// </summary>
        List <string>productos = new List<string>();
        /// <summary>
        /// Line-chart labels, parallel to totales: fechas[i] is the date of totales[i].
        /// </summary>
        List<string> fechas = new List<string>();
        ChartValues<double> cantidades = new ChartValues<double>();
        ChartValues<double> totales = new ChartValues<double>();
        /// <summary>
        /// Wires the worker handlers once. Loading itself starts in UserControl_Loaded.
        /// </summary>
        public Dashboard()
        {
            InitializeComponent();
            // Makes the date picker format its dates with the es-GT culture.
            var lenguaje = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = lenguaje;
            Cargar.DoWork += Cargar_DatosProceso;
            Cargar.RunWorkerCompleted += Cargar_DatosFin;
        }
        /// <summary>
        /// Runs on the worker thread and must not touch controls. Sections are read in order from
        /// cadenas[1] to cadenas[9], each in its own try, so one bad section marks the run as
        /// failed without stopping the ones after it. A response with fewer pieces throws
        /// IndexOutOfRange for the missing ones, which also clears v.
        /// </summary>
        private void Cargar_DatosProceso(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Var.code is appended directly after the categoria value, with no separator added
                // here.
                var options = new RestClientOptions(Var.servidor+ "tablero/cargartablero.php?fecha="+e.Argument.ToString()+ "&fechaant=" + fechaanterior(e.Argument.ToString()) + "&marca=" + Var.marca.ToString()+"&categoria="+Var.categoria.ToString()+Var.code)
                {
                    // With this off, RestSharp returns HTTP and transport failures in the response
                    // instead of throwing, so the status check below decides success.
                    ThrowOnAnyError = false
                };
                // Logs the request path, without the server part, to the console.
                Console.WriteLine("tablero/cargartablero.php?fecha=" + e.Argument.ToString() + "&fechaant=" + fechaanterior(e.Argument.ToString()) + "&marca=" + Var.marca.ToString() + "&categoria=" + Var.categoria.ToString() + Var.code);
                var client = new RestClient(options);
                var request = new RestRequest()
                {
                    Method = Method.Get
                };
                // v starts true and becomes false when the status is not OK or a section is
                // missing, fails to parse or parses to null. The completion handler shows the
                // error message only when v is false.
                bool v = true;
                var response = client.Execute(request);
                // Any other status, including a failed connection, skips all parsing and reports
                // failure.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var respuesta = response.Content;
                    // Split removes the '[' delimiters, so each section is parsed as "[" + piece.
                    // cadenas[0] is the text before the first '[' and is never used. This only
                    // lines up when no section content contains a '[' of its own.
                    var cadenas = respuesta.Split('[');
                    JArray facts = null;
                    try
                    {
                        facts = (JArray)JsonConvert.DeserializeObject("[" + cadenas[1]);

                        if (facts != null)
                        {
                            // Each row overwrites monto, so only the last row counts. For rows
                            // with monto 10 and then 20, monto ends as 20.
                            for (int i = 0; i <= facts.Count - 1; i++)
                            {
                                dynamic j3 = JsonConvert.DeserializeObject(facts[i].ToString());
                                try
                                {
                                    // A row without a numeric "monto" is skipped silently and does
                                    // not change v.
                                    monto = double.Parse(j3["monto"].ToString());
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        else
                        {
                            v = false;
                        }
                        // Section 2 is parsed at the end of this try. If an earlier step throws,
                        // facts still holds section 1 (or null), and the next block reads that
                        // instead.
                        facts = (JArray)JsonConvert.DeserializeObject("[" + cadenas[2]);
                    }
                    catch (Exception)
                    {
                        v = false;

                      
                    }
                    try
                    {
                        // Reads "clientes" into clientesnuevos from the rows of section 2, last
                        // row winning.
                        if (facts != null)
                        {
                            for (int i = 0; i <= facts.Count - 1; i++)
                            {
                                dynamic j3 = JsonConvert.DeserializeObject(facts[i].ToString());
                                try
                                {
                                    clientesnuevos = int.Parse(j3["clientes"].ToString());
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        else
                        {
                            v = false;
                        }
                    }
                    catch (Exception)
                    {


                        v = false;
                    }
                    //clientes frec
                    try
                    {
                        // Section 3: "clientes" becomes the frequent-client count.
                        facts = (JArray)JsonConvert.DeserializeObject("[" + cadenas[3]);

                        if (facts != null)
                        {
                            for (int i = 0; i <= facts.Count - 1; i++)
                            {
                                dynamic j3 = JsonConvert.DeserializeObject(facts[i].ToString());
                                try
                                {
                                    clientes = int.Parse(j3["clientes"].ToString());
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        else
                        {
                            v = false;
                        }
                    }
                    catch (Exception)
                    {


                        v = false;
                    }
                    try
                    {
                        // Section 4: "facturas" becomes the transaction count.
                        facts = (JArray)JsonConvert.DeserializeObject("[" + cadenas[4]);
                        if (facts != null)
                        {
                            for (int i = 0; i <= facts.Count - 1; i++)
                            {
                                dynamic j3 = JsonConvert.DeserializeObject(facts[i].ToString());
                                try
                                {
                                    factura = int.Parse(j3["facturas"].ToString());
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        else
                        {
                            v = false;
                        }
                    }
                    catch (Exception)
                    {


                        v = false;
                    }
                    try
                    {
                        // Section 5: "devoluciones" becomes the returns count.
                        facts = (JArray)JsonConvert.DeserializeObject("[" + cadenas[5]);
                        if (facts != null)
                        {
                            for (int i = 0; i <= facts.Count - 1; i++)
                            {
                                dynamic j3 = JsonConvert.DeserializeObject(facts[i].ToString());
                                try
                                {
                                    devoluciones = int.Parse(j3["devoluciones"].ToString());
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        else
                        {
                            v = false;
                        }
                    }
                    catch (Exception)
                    {


                        v = false;
                    }
                    try
                    {
                        // New lists are built before each section is read, so a section
                        // that fails midway leaves only the rows added before the failure.
                        facturas = new List<Tableros>();
                        // Section 6 holds one row per invoice. Unlike the counters, a missing or
                        // unparsable field here throws and ends the whole section.
                        facts = (JArray)JsonConvert.DeserializeObject("[" + cadenas[6]);
                        if (facts != null)
                        {
                            for (int i = 0; i <= facts.Count - 1; i++)
                            {
                                dynamic j3 = JsonConvert.DeserializeObject(facts[i].ToString());


                                Tableros tbl = new Tableros();
                                tbl.Idventa = j3["idfactura"].ToString();
                                tbl.Hora = j3["hora"].ToString();
                                tbl.Cliente = j3["nombre"].ToString();
                                // Monto is stored already formatted as money text for display in
                                // the grid.
                                tbl.Monto = bases.dinero(double.Parse(j3["monto"].ToString()));
                                tbl.Certificado = j3["autorizacion"].ToString();
                                tbl.Tienda = j3["tienda"].ToString();
                                // estado "0" marks a voided invoice (red); any other value is
                                // shown as active (green).
                                if (j3["estado"].ToString().Equals("0"))
                                {
                                    tbl.Estado = "Anulado";
                                    tbl.Color = "#FFD7434D";
                                }
                                else
                                {
                                    tbl.Estado = "Activo";
                                    tbl.Color = "#17B497";
                                }
                                
                                facturas.Add(tbl);
                            }
                        }
                        else
                        {
                            v = false;
                        }
                    }
                    catch (Exception)
                    {
                      
                        v = false;
                    }
                    //secciones
                    try
                    {
                        // Cleared in place, not replaced, so the list instance stays the same
                        // across runs.
                        tiendas.Clear();
                        // Section 7: per-store totals for the pie chart.
                        facts = (JArray)JsonConvert.DeserializeObject("[" + cadenas[7]);

                        if (facts != null)
                        {
                            for (int i = 0; i <= facts.Count - 1; i++)
                            {
                                dynamic j3 = JsonConvert.DeserializeObject(facts[i].ToString());
                                List<string> tb = new List<string>();
                                tb.Add(j3["montos"].ToString());
                                tb.Add(j3["tienda"].ToString());
                                tiendas.Add(tb);
                            }
                        }
                        else
                        {
                            v = false;
                        }
                    }
                    catch (Exception y)
                    {
                        Console.WriteLine(y.Message);
                        v = false;
                    }
                    //ventas por fecha
                    try
                    {
                        // Replaced before parsing, so the line chart gets new objects on every
                        // run. A failure midway leaves the pairs read so far.
                        totales = new ChartValues<double>();
                        fechas = new List<string>();
                        // Section 8: totals by date for the line chart, with each "montos" value
                        // matched to its "fecha".
                        facts = (JArray)JsonConvert.DeserializeObject("[" + cadenas[8]);
                        if (facts != null)
                        {
                            for (int i = 0; i <= facts.Count - 1; i++)
                            {
                                dynamic j3 = JsonConvert.DeserializeObject(facts[i].ToString());
                                totales.Add(double.Parse(j3["montos"].ToString()));
                                fechas.Add(j3["fecha"].ToString());
                            }
                        }
                        else
                        {
                            v = false;
                        }
                    }
                    catch (Exception ti)
                    {
                        Console.WriteLine(ti.Message);
                        v = false;
                    }
                    //productos mas vendidos
                    try
                    {
                        cantidades = new ChartValues<double>();
                        productos = new List<string>();
                        // Section 9: quantities for the bar chart. Each label is "categoria
                        // producto marca", and its value is "montos".
                        facts = (JArray)JsonConvert.DeserializeObject("[" + cadenas[9]);
                        if (facts != null)
                        {
                            for (int i = 0; i <= facts.Count - 1; i++)
                            {
                                dynamic j3 = JsonConvert.DeserializeObject(facts[i].ToString());
                                productos.Add(j3["categoria"].ToString() + " " + j3["producto"].ToString() + " " + j3["marca"].ToString());
                                cantidades.Add(double.Parse(j3["montos"].ToString()));
                            }
                        }
                        else
                        {
                            v = false;
                        }
                    }
                    catch (Exception)
                    {


                        v = false;
                    }
                }
                else
                {
                    v = false;
                }

                // If an exception escapes to the outer catch (for example, null content at Split),
                // Result stays null. The cast in Cargar_DatosFin then throws there and is
                // swallowed, so no message appears and cargado is not set.
                e.Result = v;
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Returns the date seven days earlier as "year-month-day", without zero padding. For
        /// example, 2024-3-5 gives nd = -2, so it goes back into February: -2 + 29 = 27, which
        /// yields "2024-2-27". For 2024-1-3, nd = -4 and the month goes back to 0, so it yields
        /// "2023-12-27". If the input can't be parsed, the result is an empty string.
        /// </summary>
        private string fechaanterior(string fe)
        {
            // Stays empty when the input can't be parsed.
            string r = "";
            try
            {
                var fecha = DateTime.Parse(fe);
                int anio = fecha.Year, mesact = fecha.Month, dia = fecha.Day;
                int nd = 0, nm = 0, dm = 0, nmes = 0,nanio=0;
                // The day can be 1 at the lowest, so nd is never below -6. It only needs to borrow
                // from one earlier month.
                nd = dia - 7;
                if (nd <= 0)
                {
                    nm = mesact - 1;
                    if (nm <= 0)
                    {
                        dm = nd + 31;
                        nmes = 12;
                        nanio = anio - 1;
                    }
                    else
                    {
                        // DaysInMonth handles leap years, so going back from March uses 28 or 29
                        // days.
                        dm = nd + DateTime.DaysInMonth(anio, nm);
                        nmes = mesact - 1;
                        nanio = anio;
                    }
                }
                else
                {
                    dm = nd;
                    nmes = mesact;
                    nanio = anio;
                }

                if (dm == 0)
                {
                    dm = 1;
                }
                r =nanio+"-"+ nmes + "-" + dm;
            }
            catch (Exception)
            {


            }
            return r;
        }
        /// <summary>
        /// Returns the days in month 1–12, with February always 28. Any other number gives 0.
        /// </summary>
        private int mes(int mes)
        {
            int dias = 0;
            switch (mes)
            {
                case 1:
                    dias = 31;
                    break;
                case 2:
                    
                    dias = 28;

                    break;
                case 3:
                    dias = 31;
                    break;
                case 4:
                    dias = 30;
                    break;
                case 5:
                    dias = 31;
                    break;
                case 6:
                    dias = 30;
                    break;
                case 7:
                    dias = 31;
                    break;
                case 8:
                    dias = 31;
                    break;
                case 9:
                    dias = 30;
                    break;
                case 10:
                    dias = 31;
                    break;
                case 11:
                    dias = 30;
                    break;
                case 12:
                    dias = 31;
                    break;
                default:
                    break;
            }
            return dias;
        }
        /// <summary>
        /// Runs on the UI thread after the worker finishes, so this is where the fields are moved
        /// into controls. On failure it only shows the message, and the controls keep the previous
        /// run's data.
        /// </summary>
        private void Cargar_DatosFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                bool b = (bool)e.Result;
                if (!b)
                {
                    bases.mensaje(2, "Error de Conexion,intenta de nuevo");
                }
                else
                {
                    // Counters are shown as plain integers, and monto is shown with the money
                    // format.
                    lbnuevos.Text = clientesnuevos.ToString();
                    lbfrecuentes.Text = clientes.ToString();
                    lbmonto.Text = bases.dinero(monto);
                    lbtransacciones.Text = factura.ToString();
                    lbdevoluciones.Text = devoluciones.ToString();
                    //detalle factura
                    grdventas.ItemsSource = null;
                    // A new List instance is built on every run. Setting ItemsSource to null
                    // first makes the grid rebuild its rows.
                    grdventas.ItemsSource = facturas;

                    //grafico lineal----------totales----
                    titulos.Labels=fechas;
                    // linea and the bar chart are bound to the ChartValues objects that the
                    // worker builds on each run. Because of this, the charts should only be
                    // updated after the worker has completed.
                    linea.Values = totales;
                    this.DataContext = this;
                    Chart.Update(true, false);
                    //GRAFICO PASTEL--------- TIENDAS VENTAS
                    SeriesCollection tiendasseries = new SeriesCollection();
                    // Each store becomes its own PieSeries with a single value, titled with the
                    // store name. If an amount fails to parse, the catch ends the update, so the
                    // rest of the charts stay unchanged and cargado stays 0.
                    for (int i = 0; i < tiendas.Count; i++)
                    {
                        var item = tiendas[i];
                        tiendasseries.Add(
                            new PieSeries
                            {
                                Title = item[1],
                                Values = new ChartValues<ObservableValue> { new ObservableValue(double.Parse(item[0])) },
                                DataLabels = true
                            }
                        );
                    }
                    Chartpi.Series = tiendasseries;
                    this.DataContext = this;
                    Chartpi.Update(true, true);
                    //GRAFICO 3
                    SeriesCollection categoriaseries = new SeriesCollection();
                    // One column series holds every product, and its bars are labelled by position
                    // through nombres.Labels.
                    ColumnSeries producto = new ColumnSeries
                    {
                        Title = "Unidades Vendidas",
                        Values = cantidades
                    };
                    categoriaseries.Add(producto);
                    nombres.Labels = productos;
                    grafica3.Series = categoriaseries;
                    grafica3.Update(true, true);
                    this.DataContext = this;
                    
                }
                // Reached after both success and reported failure, which lets date changes start
                // new loads from then on.
                cargado = 1;
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Opens the detail dialog for the invoice row whose button was pressed.
        /// </summary>
        private async void btdetalle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The button's Tag must hold the Tableros row. Any other Tag gives null, and
                // nothing happens.
                var persona = (sender as System.Windows.Controls.Button)?.Tag as Tableros;
                if (persona != null)
                {
                    Informes.DetalleFactura df = new Informes.DetalleFactura();
                    df.idfactura = persona.Idventa;
                    // The detail date joins the picker's date, as "yyyy-MM-dd", with the row's
                    // hour text. If no date is selected, Value throws, the catch swallows it, and
                    // no dialog opens.
                    df.fecha = dpfecha.SelectedDate.Value.ToString("yyyy-MM-dd") + " " + persona.Hora;
                    // Needs a MaterialDesign DialogHost with identifier "RootDialog" in the
                    // window. Without one, Show throws and the catch swallows it.
                    await DialogHost.Show(df, "RootDialog");
                }
                
            }
            catch (Exception)
            {


            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This raises SelectedDateChanged, but cargado is still 0, so it does not start a
                // second load.
                dpfecha.SelectedDate = DateTime.Now;
                // The date has no zero padding; for example, 5 March 2024 gives "2024-3-5", the
                // format fechaanterior parses.
                string f = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString();
                Cargar.RunWorkerAsync(f);
                // Shows the long Spanish form of today, such as "Martes 5 de ... del 2024".
                lbfecha.Content = fecha(DateTime.Now, false);
                lbultima.Content = "Ultima Actualizacion:" + bases.Fecha(true);
            }
            catch (Exception)
            {

                
            }
        }
        /// <summary>
        /// Builds "weekday day de month del year" from diasemana and bases.mes. This file calls it
        /// only with hora false.
        /// </summary>
        private string fecha(DateTime fecha, bool hora)
        {
            string texto = diasemana((int)fecha.DayOfWeek) + " " + fecha.Day + " de " + bases.mes(fecha.Month) + " del " + fecha.Year;
            if (hora)
            {
                texto = texto + cero(fecha.Minute) + ":" + cero(fecha.Hour) + ":" + cero(fecha.Year);
            }
            return texto;
        }
        /// <summary>
        /// Maps DayOfWeek values to Spanish names: 0 is Sunday, through 6 for Saturday. Any other
        /// value gives an empty string.
        /// </summary>
        private string diasemana(int a)
        {
            string d = "";
            switch (a)
            {
                case 1:
                    d = "Lunes";
                    break;
                case 2:
                    d = "Martes";
                    break;
                case 3:
                    d = "Miercoles";
                    break;
                case 4:
                    d = "Jueves";
                    break;
                case 5:
                    d = "Viernes";
                    break;
                case 6:
                    d = "Sabado";
                    break;
                case 0:
                    d = "Domingo";
                    break;

            }
            return d;
        }
        /// <summary>
        /// Pads values below 10 to two characters; for example, 7 gives "07" and 12 gives "12".
        /// </summary>
        private string cero(int v)
        {
            string abono = "";
            if (v < 10)
            {
                abono = "0" + v;
            }
            else
            {
                abono = v.ToString();
            }
            return abono;
        }

        /// <summary>
        /// Reloads the dashboard for the picked date, but only after the first load has completed.
        /// </summary>
        private void dpfecha_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cargado == 1)
                {
                    string f = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-" + dpfecha.SelectedDate.Value.Day.ToString();
                    Console.WriteLine(f);
                    // BackgroundWorker throws InvalidOperationException while a run is still busy.
                    // The catch swallows it, so a date picked during a load is dropped, and the
                    // labels below are not updated.
                    Cargar.RunWorkerAsync(f);
                    // Shows the raw "year-month-day" text here, not the long form used on first
                    // load.
                    lbfecha.Content=(f);
                    lbultima.Content = "Ultima Actualizacion:" +f;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
