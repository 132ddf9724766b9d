/*
 * Builds a date-based inventory report in a WPF control and exports it. Generating checks that a
 * date is picked, clears the shared table grd1 and starts a BackgroundWorker that reads the server
 * path for the day after that date. The completion handler turns each returned JSON record into a
 * row of grd1, which feeds grid1. Exporting reads grd1 and, depending on two checkboxes, gives
 * Exportacion either the whole table or a filtered copy with one quantity column. Because grd1 is
 * emptied when a load starts and filled only when it completes, exporting in between uses an empty
 * table.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.PDF;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace SYNORIO.Inventario
{
    /// <summary>
    /// Lógica de interacción para AFecha.xaml
    /// </summary>
    public partial class AFecha : UserControl
    {
        /// <summary>
        /// Shared helper used here for the server read, message boxes, export column definitions
        /// and date formatting.
        /// </summary>
        Conexion bases = new Conexion();
        /// <summary>
        /// Its work and completion handlers are attached in the constructor, so every load goes
        /// through Cargar_InformeProceso and then Cargar_InformeFin.
        /// </summary>
        BackgroundWorker CargarInforme = new BackgroundWorker();
        /// <summary>
        /// Columns are added without a type, so every cell holds text. Export reads cells by
        /// position 0 to 5, so this column order must stay as it is.
        /// </summary>
        DataTable grd1 = new DataTable();
        public AFecha()
        {
            InitializeComponent();

            grd1.Columns.Add("Categoria");
            grd1.Columns.Add("Producto");
            grd1.Columns.Add("Cantidad 1");
            grd1.Columns.Add("Cantidad 2");
            grd1.Columns.Add("Compra");
            grd1.Columns.Add("Precio");
            // Binding to DefaultView lets rows added or cleared later show in the grid without
            // binding it again.
            grid1.ItemsSource = grd1.DefaultView;

            CargarInforme.DoWork += Cargar_InformeProceso;
            CargarInforme.RunWorkerCompleted += Cargar_InformeFin;

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the picker's culture so it displays dates in Spanish. Defaulting to today means
            // comprobar passes on first use.
            var language = XmlLanguage.GetLanguage("es-GT");

            //Actualiza el idioma
            dpfecha.Language = language;

            dpfecha.SelectedDate = DateTime.Now;
        }

        private void Cargar_InformeProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and touches no controls. The read result goes to the
            // completion handler through e.Result.
            Lectura datos = bases.read(e.Argument.ToString());

            e.Result = datos;
        }

        private void Cargar_InformeFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Runs back on the UI thread, so grd1 and carga can be changed here. If the worker
                // threw, reading e.Result throws, and the catch shows the failure message.
                Lectura datos = (Lectura)e.Result;

                // A null Datos leaves the table empty with no message.
                if (datos.Datos != null)
                {


                    for (int i = 0; i < datos.Datos.Count; i++)//Ciclo for, es decir que ciclara mientras la variable i tenga un valor menor a la longitud de cantidad(datos)
                    {
                        //Deserializing (Descomprimiendo/Decodificando) los datos con la clase Newtonsoft.Json.Linq
                        dynamic t_reader = JsonConvert.DeserializeObject(datos.Datos[i].ToString());
                        // A missing key makes ToString fail here and stops the loop. Rows already
                        // added stay in the table, and the failure message is shown.
                        string cate = t_reader["categoria"].ToString();
                        string prod = t_reader["producto"].ToString();
                        string cantidad1 = t_reader["stock_pasado_1"].ToString();
                        string cantidad2 = t_reader["stock_pasado_2"].ToString();
                        double compra = 0;
                        // Unlike the text fields, a price that cannot be parsed becomes 0 instead
                        // of aborting the load. Parsing uses the current culture.
                        try { compra = double.Parse(t_reader["compra"].ToString()); } catch (Exception) { }
                        double precio = 0;
                        try { precio = double.Parse(t_reader["precio"].ToString()); } catch (Exception) { }

                        // N2 gives two decimals with group separators, e.g. 1234.5 becomes
                        // "1,234.50" under an English culture.
                        grd1.Rows.Add(new object[] { cate, prod, cantidad1, cantidad2, compra.ToString("N2"), precio.ToString("N2") });
                    }

                }
            }
            catch (Exception)
            {
                bases.mensajelibre(2, "No se pudo cargar el informe completo", "Lannolio");
            }

            // Hidden whether the load succeeded or failed.
            carga.Visibility = Visibility.Collapsed;

        }

        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //entidad tabla 1

                List<Columna> cols = new List<Columna>();

                // Header name and width for each exported column. The single "Cantidad" column is
                // filled by whichever quantity the checkboxes select.
                cols.Add(bases.nueva("Categoria", 10));
                cols.Add(bases.nueva("Producto", 50));
                cols.Add(bases.nueva("Cantidad", 10));
                cols.Add(bases.nueva("Compra", 10));
                cols.Add(bases.nueva("Precio", 10));

                List<string> datosa = new List<string>();
                datosa.Add("Informe de Inventario");
                // The heading shows the picked date, while the request asked for the next day.
                // With no date picked, Value throws and the outer catch reports the failure.
                datosa.Add("Informe del " + bases.FechaConvert(false, dpfecha.SelectedDate.Value));


                // With both boxes checked, grd1 is exported unfiltered, including both quantity
                // columns.
                if (cbc1.IsChecked.GetValueOrDefault() && cbc2.IsChecked.GetValueOrDefault())//Ciclo if como  decisión
                {
                    Exportacion exportar = new Exportacion(cols, grd1, datosa);
                    await DialogHost.Show(exportar, "LannolioDialog");
                }
                else
                if (cbc1.IsChecked.GetValueOrDefault())//Ciclo if como decisión
                {
                    // A fresh table per export, so filtering never changes grd1 or the grid.
                    DataTable tabla = new DataTable();
                    tabla.Columns.Add("Categoria");
                    tabla.Columns.Add("Producto");
                    tabla.Columns.Add("Cantidad");
                    tabla.Columns.Add("Compra");
                    tabla.Columns.Add("Precio");


                    for (int i = 0; i < grd1.Rows.Count; i++)//Ciclo for, es decir que ciclara mientras la variable i tenga un valor menor a la longitud de cantidad(datos)
                    {
                        int cantidad1 = 0;
                        int cantidad2 = 0;

                        // Quantities are kept as the server's text. If either one is not a whole
                        // number, this throws, the outer catch reports it, and no export dialog
                        // opens.
                        cantidad1 = int.Parse(grd1.Rows[i][2].ToString());
                        cantidad2 = int.Parse(grd1.Rows[i][3].ToString());

                        // Keeps only rows whose first quantity is positive and second is zero. For
                        // example, 5 and 0 is exported with 5, while 5 and 3 or 0 and 0 are
                        // skipped.
                        if (cantidad2 == 0 && cantidad1 > 0)
                        {
                            tabla.Rows.Add(new object[] { grd1.Rows[i][0].ToString(), grd1.Rows[i][1].ToString(), cantidad1.ToString(), grd1.Rows[i][4].ToString(), grd1.Rows[i][5].ToString() });
                        }



                    }

                    Exportacion exportar = new Exportacion(cols, tabla, datosa);
                    await DialogHost.Show(exportar, "LannolioDialog");
                }
                else
                if (cbc2.IsChecked.GetValueOrDefault())//Ciclo if como decisión
                {
                    DataTable tabla = new DataTable();
                    tabla.Columns.Add("Categoria");
                    tabla.Columns.Add("Producto");
                    tabla.Columns.Add("Cantidad");
                    tabla.Columns.Add("Compra");
                    tabla.Columns.Add("Precio");


                    for (int i = 0; i < grd1.Rows.Count; i++)//Ciclo for, es decir que ciclara mientras la variable i tenga un valor menor a la longitud de cantidad(datos)
                    {
                        int cantidad1 = 0;
                        int cantidad2 = 0;

                        cantidad1 = int.Parse(grd1.Rows[i][2].ToString());
                        cantidad2 = int.Parse(grd1.Rows[i][3].ToString());

                        // Keeps any row with a positive second quantity, whatever the first is.
                        // For example, 0 and 4 is exported with 4.
                        if (cantidad2 > 0)
                        {
                            tabla.Rows.Add(new object[] { grd1.Rows[i][0].ToString(), grd1.Rows[i][1].ToString(), cantidad2.ToString(), grd1.Rows[i][4].ToString(), grd1.Rows[i][5].ToString() });
                        }



                    }

                    Exportacion exportar = new Exportacion(cols, tabla, datosa);
                    await DialogHost.Show(exportar, "LannolioDialog");
                }
                else
                {
                    // Neither box checked, so nothing is exported.
                    bases.mensajelibre(2, "Selecciona por lo menos una cantidad", "Lannolio");
                }


            }
            catch (Exception)
            {
                bases.mensajelibre(2, "No se pudo exportar el informe", "Lannolio");
            }
        }

        /// <summary>
        /// Returns 0 when the picker has text, otherwise shows a message and returns 3. Callers
        /// only check for 0.
        /// </summary>
        private int comprobar()
        {
            int errores = 0;

            if (dpfecha.Text.Equals(""))
            {
                errores = 3;//ERROR NUMERO 3 DE LOS DATES
            }


            if (errores == 3)//Dependiendo del error mostramos el mensaje
            {
                bases.mensajelibre(2, "Selecciona una fecha antes", "Lannolio");
            }


            return errores;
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
                    if (CargarInforme.IsBusy)
                    {
                        bases.mensajelibre(2, "Espera a que termine la carga actual", "Lannolio");
                        return;
                    }

                    // Cleared before starting, so the grid empties at once and new rows are not
                    // appended to old ones.
                    grd1.Rows.Clear();

                    var fecha = dpfecha.SelectedDate.Value;

                    // The server is asked for the day after the pickedone. For example, picking
                    // day 10 sends day 11, formatted yyyy-MM-dd.
                    var fechaentrega = fecha.AddDays(1);

                    carga.Visibility = Visibility.Visible;
                    // The worker is started with a relative path that bases.read is given as text.
                    // It is not started again while a load is still running.
                    CargarInforme.RunWorkerAsync("inventario/inventariosfecha.php?fecha=" + fechaentrega.ToString("yyyy-MM-dd"));

                }
            }
            catch (Exception) { }
        }



    }
}
