/*
 * A WPF report view lists quotes for a chosen store user and period (day, month or custom range)
 * and totals the sales and profit of the sold ones. Generar checks the filters with comprobar,
 * builds key/value argument pairs and starts the BackgroundWorker. The worker posts them to the
 * server and Cargar_InformeFin fills the shared grd1 table and the total labels. The export button
 * and the double-click detail dialog both read that same table. The detail dialog can call generar
 * again, so the report refreshes after a quote is changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.PDF;
using SYNORIO.Entidades;

namespace SYNORIO.Informes {
    /// <summary>
    /// Lógica de interacción para Cotizaciones.xaml
    /// </summary>
    public partial class Cotizaciones : UserControl {
        /// <summary>
        /// Gives access to the server call, currency formatting, messages and date helpers used
        /// throughout the view.
        /// </summary>
        Utilidades.Conexion bases = new Utilidades.Conexion();
        /// <summary>
        /// Keeps the server request off the UI thread; its DoWork and RunWorkerCompleted handlers
        /// are attached in the constructor.
        /// </summary>
        BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Backs grid1 and is also handed to the exporter, so the column order set here is what the
        /// double-click handler reads by index.
        /// </summary>
        DataTable grd1 = new DataTable();

        public Cotizaciones() {
            InitializeComponent();

            grd1.Columns.Add("Id");
            grd1.Columns.Add("Cliente");
            grd1.Columns.Add("NIT");
            grd1.Columns.Add("Direcccion");
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Estado");
            // The grid is bound to the table's view, so rows added to grd1 later show up without
            // rebinding.
            grid1.ItemsSource = grd1.DefaultView;

            CargarInforme.DoWork += Cargar_InformeProceso;
            CargarInforme.RunWorkerCompleted += Cargar_InformeFin;
        }

        private void Cargar_InformeProceso(object sender, DoWorkEventArgs e) {
            // Runs on a worker thread; e.Argument is the list of key/value pairs that generar
            // builds, and the result is passed on unchanged to the completion handler.
            Entidades.Lectura retorno = bases.write("informes/cotizaciones.php", (List<List<String>>)e.Argument);
            e.Result = retorno;
        }

        /// <summary>
        /// Runs back on the UI thread, which is why the grid and labels are updated here. If DoWork
        /// threw, reading e.Result throws, the outer catch takes it, and only the loading indicator
        /// is hidden.
        /// </summary>
        private void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e) {
            try {
                Entidades.Lectura retorno = (Entidades.Lectura)e.Result;
                if (retorno.Datos != null) {
                    double precios = 0;
                    double ganan = 0;
                    for (int i = 0; i < retorno.Datos.Count; i++) {
                        // Each entry is parsed as a dynamic JSON object; a missing key makes the
                        // ToString call throw. Rows already added stay in the grid, and the totals
                        // labels keep the values generar reset them to.
                        dynamic autoduty = JsonConvert.DeserializeObject(retorno.Datos[i].ToString());
                        string id = autoduty["idcotizacion"].ToString();
                        string cliente = autoduty["cliente"].ToString();
                        string nit = autoduty["nit"].ToString();
                        string fecha = autoduty["fecha"].ToString();
                        string direccion = autoduty["direccion"].ToString();
                        // Any status other than "0" or "2" is shown as Pendiente.
                        string estado = "Pendiente";
                        if (autoduty["estado"].ToString().Trim().Equals("0")) {
                            estado = "Anulado";
                        }
                        if (autoduty["estado"].ToString().Trim().Equals("2")) {
                            estado = "Vendido";
                        }
                        double ganancia = 0;
                        try {
                            // Only sold quotes (status "2") add to the sales and profit totals; a
                            // value that does not parse counts as 0 instead of stopping the report.
                            if (autoduty["estado"].ToString().Trim().Equals("2")) {
                                // If ganancia parses but monto does not, the profit is still added
                                // to the profit total while the sale is not.
                                ganancia = double.Parse(autoduty["ganancia"].ToString());
                                precios += double.Parse(autoduty["monto"].ToString());
                            }
                        } catch (Exception) {
                        }
                        ganan += ganancia;
                        grd1.Rows.Add(id, cliente, nit, direccion, fecha, estado);
                    }
                    lbtotalf.Content = bases.dinero(precios);
                    lbtotalg.Content = bases.dinero(ganan);
                }
            } catch (Exception) {
            }
            // Runs whether or not loading succeeded, so the loading indicator never stays visible
            // after a completed request.
            carga.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the header lines for the export from the current radio choice and the total
        /// labels, then shows the exporter over the whole grd1 table. The export reflects the last
        /// generated report, not any filter changed since then.
        /// </summary>
        async private void btexportar_Click(object sender, RoutedEventArgs e) {
            try {
                List<Columna> cols = new List<Columna> {
                    bases.nueva("Id", 60),
                    bases.nueva("Cliente", 200),
                    bases.nueva("Nit", 100),
                    bases.nueva("Direccion",200),
                    bases.nueva("Fecha", 100),
                    bases.nueva("Estado", 70)
                };

                List<string> datosa = new List<string> {
                        "Informe de Cotizaciones"
                    };
                if (rddiario.IsChecked == true) {
                    datosa.Add("Informe del " + bases.FechaConvert(false, dpfecha.SelectedDate.Value));
                }

                if (rdmes.IsChecked == true) {
                    datosa.Add("Informe del mes de " + bases.mes(dpfecha.SelectedDate.Value.Month));
                }

                if (rdper.IsChecked == true) {
                    // Uses the Tag set by btrango_Click, which reads "start  al  end", rather than
                    // the label text.
                    datosa.Add("Informe del " + lbrango.Tag?.ToString());
                }
                datosa.Add("Total de Ventas:  " + lbtotalf.Content?.ToString());
                datosa.Add("Total de Ganancias:  " + lbtotalg.Content?.ToString());

                Utilidades.Exportacion cd = new Utilidades.Exportacion(cols, grd1, datosa);
                await DialogHost.Show(cd, "RootDialog");
            } catch (Exception) {
            }
        }

        /// <summary>
        /// DialogHost.Show completes only when the range dialog closes; after that the chosen dates
        /// are stored in f1 and f2 for generar and copied into the label and its Tag.
        /// </summary>
        async private void btrango_Click(object sender, RoutedEventArgs e) {
            lbrango.Content = "";

            Utilidades.Rango rng = new Utilidades.Rango();
            await DialogHost.Show(rng, "RootDialog");
            f1 = rng.fecha1;
            f2 = rng.fecha2;
            lbrango.Content = "Rango Seleccionado: " + rng.fecha11 + "    " + rng.fecha22;
            lbrango.Tag = rng.fecha11 + "  al  " + rng.fecha22;
        }

        /// <summary>
        /// Range start and end sent to the server. They keep their last values after the mode
        /// changes, and f2 is sent in every mode.
        /// </summary>
        string f1 = "";
        string f2 = "";

        /// <summary>
        /// Returns 0 when the filters are usable; otherwise it shows a message and returns a
        /// non-zero code. Later checks overwrite earlier ones, so with both the store and the user
        /// empty the result is 2 and only the user message appears.
        /// </summary>
        int comprobar() {
            int retorno = 0;
            if (cmbtiendas.Text.Equals("")) {
                retorno = 1;
            }
            if (cmbusuario.Text.Equals("")) {
                retorno = 2;
            }
            // Day and month modes need the date picker; range mode needs both f1 and f2 to have
            // been set by the range dialog.
            if (rdper.IsChecked == false && dpfecha.Text.Equals("")) {
                retorno = 3;
            }
            if (rdper.IsChecked == true) {
                if (f1.Equals("") || f2.Equals("")) {
                    retorno = 3;
                }
            }

            switch (retorno) {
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

            return retorno;
        }
        private void btgenerar_Click(object sender, RoutedEventArgs e) {
            try {
                generar();
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Resets the totals and the grid before the request, so a failed load leaves an empty
        /// report rather than stale rows.
        /// </summary>
        void generar() {
            try {
                if (comprobar() == 0) {
                    lbtotalf.Content = "Q. 0.00";
                    lbtotalg.Content = "Q. 0.00";
                    grd1.Rows.Clear();

                    string usu = "0";
                    string tip = "0";
                    string fecha = "";

                    // With no user selected, usu stays "0".
                    ComboBoxItem item1 = (ComboBoxItem)cmbusuario.SelectedItem;
                    if (item1 != null) {
                        usu = item1.Tag.ToString();
                    }

                    List<string> idusuario = new List<string> {
                            "idusuario",
                            usu
                        };

                    // Dates are built without zero padding, so month 3 day 5 becomes Y-3-5. In
                    // month mode the day is always 1.
                    if (rddiario.IsChecked == true) {
                        tip = "1";
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-" + dpfecha.SelectedDate.Value.Day.ToString();
                    }
                    if (rdmes.IsChecked == true) {
                        tip = "2";
                        fecha = dpfecha.SelectedDate.Value.Year.ToString() + "-" + dpfecha.SelectedDate.Value.Month.ToString() + "-1";
                    }
                    if (rdper.IsChecked == true) {
                        tip = "3";
                        fecha = f1;
                    }
                    List<string> tipo = new List<string> {
                            "tipo",
                            tip
                        };

                    List<string> fecha1 = new List<string> {
                            "fecha",
                            fecha
                        };
                    List<string> fecha2 = new List<string> {
                            "fecha2",
                            f2
                        };

                    List<List<string>> lista = new List<List<string>> {
                            idusuario,
                            tipo,
                            fecha1,
                            fecha2
                        };

                    // If the worker is still busy, RunWorkerAsync throws
                    // InvalidOperationException, which the catch below swallows. The indicator
                    // then stays visible until the running request finishes.
                    carga.Visibility = Visibility.Visible;
                    CargarInforme.RunWorkerAsync(lista);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Runs on every dropdown close, even if the store did not change. It rebuilds the user
        /// list with only active users (estado 1) of the selected store and preselects the first
        /// one.
        /// </summary>
        private void cmbtiendas_DropDownClosed(object sender, EventArgs e) {
            cmbusuario.Items.Clear();

            int tie = bases.obtener_idtienda(cmbtiendas.Text);
            foreach (var aa in Var.usuarios) {
                if (aa.idtienda == tie && aa.estado==1) {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Tag = aa.idusuario;
                    item.Content = aa.nombre + " " + aa.apellido;
                    cmbusuario.Items.Add(item);
                }
            }
            if (cmbusuario.Items.Count > 0) {
                cmbusuario.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Range mode hides the date picker and shows the range button and label; unchecking
        /// restores the day/month layout.
        /// </summary>
        private void rdper_Checked(object sender, RoutedEventArgs e) {
            btrango.Visibility = Visibility.Visible;
            lbrango.Visibility = Visibility.Visible;
            dpfecha.Visibility = Visibility.Hidden;
        }

        private void rdper_Unchecked(object sender, RoutedEventArgs e) {
            btrango.Visibility = Visibility.Hidden;
            lbrango.Visibility = Visibility.Hidden;
            dpfecha.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The row is taken from the grid's selected item, so it matches the shown row even when
        /// the grid is sorted.
        /// </summary>
        async private void grid1_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                // Columns are read by position: 0 Id, 1 Cliente, 2 NIT, 3 Direccion. The detail
                // dialog receives NIT, client and address in that order.
                DataRow fila = ((DataRowView)grid1.SelectedItem).Row;
                string idfa = fila.ItemArray[0].ToString();
                Console.WriteLine("genera " + idfa);
                if (!idfa.Equals("")) {
                    var crea = new DetalleCotizacion(fila.ItemArray[2].ToString(), fila.ItemArray[1].ToString(), fila.ItemArray[3].ToString());
                    crea.idfactura = fila.ItemArray[0].ToString();
                    await DialogHost.Show(crea, "RootDialog");
                    // The report is regenerated only when the detail dialog reports changes, using
                    // the current filters.
                    if (crea.cambios) {
                        generar();
                    }
                }
            } catch (Exception) {
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Sets the date picker to Guatemalan Spanish formatting and defaults it to today.
            XmlLanguage xl = System.Windows.Markup.XmlLanguage.GetLanguage("es-GT");
            dpfecha.Language = xl;
            dpfecha.SelectedDate = DateTime.Now;
            foreach (var aa in Var.tiendas) {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = aa.Tienda;
                item.Tag = aa.IdTienda;
                cmbtiendas.Items.Add(item);
            }
            // Selecting the first store sets cmbtiendas.Text, which the lookup below uses to fill
            // the user list the same way the dropdown handler does.
            cmbtiendas.SelectedIndex = 0;

            try {
                int tie = bases.obtener_idtienda(cmbtiendas.Text);
                foreach (var aa in Var.usuarios) {
                    if (aa.idtienda == tie && aa.estado == 1) {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Tag = aa.idusuario;
                        item.Content = aa.nombre + " " + aa.apellido;
                        cmbusuario.Items.Add(item);
                    }
                }
                if (cmbusuario.Items.Count > 0) {
                    cmbusuario.SelectedIndex = 0;
                }
            } catch (Exception) {
            }
        }
    }
}
