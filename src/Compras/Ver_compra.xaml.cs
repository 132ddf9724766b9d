/*
 * Shows the lines of one purchase in a grid and lets the user void a single line or finalize the
 * whole purchase through server requests made with `Conexion`. Each request runs on a
 * `BackgroundWorker`: its `DoWork` handler calls the server and passes the `Lectura` result
 * through `e.Result`, and its `RunWorkerCompleted` handler updates the grid, labels and dialogs.
 * The `carga` indicator is shown before a request starts and collapsed when its handler finishes.
 * `grd1` backs `grid1`, is filled once on load and loses rows when a void succeeds.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using SYNORIO.Entidades;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace SYNORIO.Compras
{
    /// <summary>
    /// Lógica de interacción para Ver_compra.xaml
    /// </summary>
    public partial class Ver_compra : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The constructor wires each worker to its pair of handlers.
        /// </summary>
        BackgroundWorker CargarCompra = new BackgroundWorker();
        BackgroundWorker CerrarCompra = new BackgroundWorker();
        BackgroundWorker Anular = new BackgroundWorker();
        Conexion bases = new Conexion();
        /// <summary>
        /// Only the close request prepends this prefix; the load and void requests write their full
        /// path.
        /// </summary>
        string prefijo = "compras/";
        string idcompra = "0";
        /// <summary>
        /// Column order matters: `Cargar_CompraFin` adds rows as arrays in this order, and
        /// `btanular_Click` reads `ItemArray[0]` as the detail id and `ItemArray[1]` as the product
        /// text.
        /// </summary>
        DataTable grd1 = new DataTable();
        /// <summary>
        /// Holds the row the user confirmed for voiding, so `Cargar_AnularFin` can remove it once
        /// the server answers.
        /// </summary>
        DataRow filaanulada = null;
        /// <summary>
        /// Public flag set true only after the close request succeeds, so code holding this control
        /// can read it after the dialog closes.
        /// </summary>
        public bool anulacion=false;
        /// <summary>
        /// With `tipo` 1 the close button is made visible; any other value leaves it as the XAML
        /// sets it.
        /// </summary>
        public Ver_compra(string idcom, int tipo)
        {
            InitializeComponent();
            idcompra = idcom;
            CargarCompra.DoWork += new System.ComponentModel.DoWorkEventHandler(Cargar_CompraProceso);
            CargarCompra.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(Cargar_CompraFin);
            Anular.DoWork += new System.ComponentModel.DoWorkEventHandler(Cargar_AnularProceso);
            Anular.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(Cargar_AnularFin);
            CerrarCompra.DoWork += new System.ComponentModel.DoWorkEventHandler(Cargar_CerrarProceso);
            CerrarCompra.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(Cargar_CerrarFin);
            grd1.Columns.Add("Id");
            grd1.Columns.Add("Producto");
            grd1.Columns.Add("Cantidad");
            grd1.Columns.Add("Precio Compra");
            grd1.Columns.Add("Fecha Ven");
            // Binding to `DefaultView` makes rows added to or removed from `grd1` appear in the
            // grid without rebinding.
            grid1.ItemsSource=grd1.DefaultView;
            if (tipo==1)
            {
                btcerrarfac.Visibility = Visibility.Visible;
            }

        }

        private async void btcerrar_Click(object sender, RoutedEventArgs e) 
        {
            try
            {
                Mensaje ventana = new Mensaje(3, "Deseas finalizar esta compra?");
                // Waits for the confirmation dialog in the `VerComprasDialog` host; `respuesta` 1
                // means the user accepted.
                await MaterialDesignThemes.Wpf.DialogHost.Show(ventana, "VerComprasDialog");
                if (ventana.respuesta == 1)
                {
                    carga.Visibility = Visibility.Visible;

                    // Arguments go as name-value pairs; the single pair carries the purchase id.
                    List<List<string>> datos = new List<List<string>>() {
                        new List<string>(){ "idcompra",idcompra},
                    };

                    CerrarCompra.RunWorkerAsync(datos);

                }
            }
            catch (Exception ex)
            {

            }

        }
        private void Cargar_CerrarProceso(object sender, DoWorkEventArgs e)
        {

            // Runs on the worker thread; the result reaches `Cargar_CerrarFin` through `e.Result`.
            Lectura datos = bases.write(prefijo + "guardarcompra.php", (List<List<string>>)e.Argument);
            e.Result = datos;

        }
        private void Cargar_CerrarFin(object sender, RunWorkerCompletedEventArgs e)
        {
            Lectura datos = (Lectura)e.Result;

            // On success the flag is set and the `RootDialog` holding this control is closed, with
            // `btcerrar` as command target.
            if (datos.Estado == true)
            {
                anulacion = true;
                DialogHost.CloseDialogCommand.Execute("RootDialog", this.btcerrar);
            }
            else
            {
                bases.error("VerCompras");
            }

            carga.Visibility = Visibility.Collapsed;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loading starts when the control is loaded, after the constructor has set
                // `idcompra` and the columns.
                CargarCompra.RunWorkerAsync();
            }
            catch (Exception ex)
            {

            }
        }

        private async void btanular_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // `SelectedIndex` is -1 when no row is selected.
                if (!(grid1.SelectedIndex < 0))
                {
                    DataRow fila = ((DataRowView)grid1.SelectedItem).Row;
                    Mensaje ventana = new Mensaje(3, "Deseas Anular la compra de " + fila.ItemArray[1].ToString() + "?");
                    await MaterialDesignThemes.Wpf.DialogHost.Show(ventana, "VerComprasDialog");
                    if (ventana.respuesta == 1)
                    {
                        carga.Visibility = Visibility.Visible;

                        // Sends the Id column value, which `Cargar_AnularProceso` places in the
                        // `iddetalle` query parameter.
                        Anular.RunWorkerAsync(fila.ItemArray[0].ToString());
                        filaanulada = fila;
                    }
                }
                else { bases.mensajelibre(2, "Selecciona una fila antes", "VerCompras"); }
            }
            catch (Exception ex)
            {

            }
        }

        private void Cargar_CompraProceso(object sender, DoWorkEventArgs e)
        {

            // The query carries `Var.categoria`, `Var.marca` and this purchase's id.
            Lectura datos = bases.read("compras/cargarcompra.php?categoria=" + Var.categoria.ToString() +
                "&marca=" + Var.marca.ToString() +
                "&idcompra=" + idcompra
                );
            e.Result = datos;

        }
        private void Cargar_CompraFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura datos = (Lectura)e.Result;
                if (datos.Datos != null)
                {

                    double subtotal = 0;
                    for (int i = 0; i < datos.Datos.Count; i++)
                    {
                        // Each element of `Datos` is parsed as a JSON object and read by key.
                        dynamic json = JsonConvert.DeserializeObject(datos.Datos[i].ToString());

                        string id = json["iddetallecompra"].ToString();
                        String marca = json["marca"].ToString();
                        String producto = json["producto"].ToString();
                        String categoria = json["categoria"].ToString();

                        // A failed parse jumps to the catch, keeping the rows already added and
                        // skipping the total.
                        int cantidad = int.Parse(json["cantidad"].ToString());
                        double compra = double.Parse(json["compra"].ToString());
                        DateTime fecha = DateTime.Parse(json["fecha"].ToString());
                        string date = "";
                        // Dates before 2000 show as "N/A"; for example a year of 1900 gives "N/A",
                        // while any later date shows the raw string.
                        if (fecha.Year < 2000)
                        {
                            date = "N/A";
                        }
                        else
                        {
                            date = json["fecha"].ToString();
                        }


                        // `Trim` removes the outer spaces left by empty parts; with an empty
                        // categoria, " A B" becomes "A B".
                        String prod = categoria + " " + producto + " "+ marca;

                        // The total adds unformatted values; 3 units at 2.5 plus 2 at 10 gives
                        // 27.5, and only the display goes through `bases.dinero`.
                        subtotal += cantidad * compra;
                        grd1.Rows.Add(new Object[] { id, prod.Trim(), cantidad.ToString(), bases.dinero(compra), date });

                    }
                    // The total is written only after every row has been added.
                    lbtotal.Content = bases.dinero(subtotal);

                }
                else
                {
                    Console.WriteLine("error");
                }
            }
            catch (Exception ex)
            {

            }
            // Sits outside the try, so the indicator is hidden even after an exception.
            carga.Visibility = Visibility.Collapsed;
        }
        private void Cargar_AnularProceso(object sender, DoWorkEventArgs e)
        {

            // Identifies the store and user from `Var`, with the detail id passed in as the worker
            // argument.
            Lectura datos = bases.read("compras/anularcompra.php?idtienda=" + Var.idtienda + "&idusuario=" + Var.idusuario.ToString() + "&iddetalle=" + e.Argument.ToString()
                );
            e.Result = datos;

        }
        private void Cargar_AnularFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura datos = (Lectura)e.Result;
                if (datos.Datos != null)
                {
                    for (int i = 0; i < datos.Datos.Count; i++)
                    {
                        dynamic json = JsonConvert.DeserializeObject(datos.Datos[i].ToString());
                        string result = json["resultado"].ToString();
                        // The server answers "bien" on success; any other value shows the error
                        // message.
                        if (result.Equals("bien"))
                        {
                            // Removes the row that was confirmed, kept when the request started.
                            grd1.Rows.Remove(filaanulada);
                            bases.mensajelibre(1, "Anulacion Exitosa", "VerCompras");
                        }
                        else
                        {
                            bases.error("VerCompras");
                        }

                    }
                }
                else
                {
                    bases.error("VerCompras");
                }
            }
            catch (Exception ex)
            {

            }
            // Outside the try, so the indicator is hidden on every path.
            carga.Visibility = Visibility.Collapsed;
        }
    }
}
