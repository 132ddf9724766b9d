/*
 * Shows one client's credits and the payments of a selected credit, and lets the user add a
 * payment. Two BackgroundWorkers run the queries through `bases.read`, and their completion
 * handlers turn each returned entry into `ECredito` or `EAbono` objects and rebind the grids.
 * Credits load as soon as the control is built. Clicking a credit's button stores its id and
 * balance in `idcredito` and `saldo`, which the payments query and the add-payment dialog both
 * read.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYNORIO.Entidades;
using SYNORIO.Informes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYNORIO.Clientes
{
   

    public partial class Cuenta : UserControl
    {

        /// <summary>
        /// Client whose credits are listed; its `IdCliente` is the parameter of the credits query.
        /// </summary>
        public ECliente cliente;

        private BackgroundWorker CargarCreditos = new BackgroundWorker();

        private BackgroundWorker CargarAbonos = new BackgroundWorker();

        Utilidades.Conexion bases = new Utilidades.Conexion();

        List<ECredito> creditos = new List<ECredito>();

        List<EAbono> abonos = new List<EAbono>();

        /// <summary>
        /// Zero means no credit has been chosen yet. `btver_Click` sets it, `btagregar_Click`
        /// refuses to add a payment while it is zero, and `Cargar_AbonosProceso` puts it in the
        /// payments query.
        /// </summary>
        int idcredito = 0;

        /// <summary>
        /// Balance of the selected credit, handed to the add-payment dialog.
        /// </summary>
        double saldo = 0;

        public Cuenta(ECliente cliente)
        {
            InitializeComponent();
            txttitulo.Content += cliente.Nombre;
            this.cliente = cliente;
            CargarCreditos.DoWork += Cargar_CreditosProceso;
            CargarCreditos.RunWorkerCompleted += Cargar_CreditosFin;

            CargarAbonos.DoWork += Cargar_AbonosProceso;
            CargarAbonos.RunWorkerCompleted += Cargar_AbonosFin;
            // The handlers are attached before the first run, so the initial credits load reaches
            // `Cargar_CreditosFin`.
            CargarCreditos.RunWorkerAsync();
        }


        private void Cargar_CreditosProceso(object sender, DoWorkEventArgs e)
        {
            
            // Runs on a worker thread, so it touches no controls and passes the result through
            // `e.Result` to the completion handler.
            Lectura extraccion = bases.read("clientes/cargarcreditos.php?idcliente="+ cliente.IdCliente.ToString());
            e.Result = extraccion;
        }

        private void Cargar_CreditosFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If `DoWork` threw, reading `e.Result` throws, and the catch below skips the
                // refresh.
                Lectura extraccion = (Lectura)e.Result;
                creditos.Clear();
                if (extraccion.Datos != null)
                {
                    for (int i = 0; i < extraccion.Datos.Count; i++)
                    {
                        // Each entry's text is parsed again as JSON, and its fields are read by
                        // key and converted through strings. A missing key or a non-numeric amount
                        // throws, which ends the loop before `refrescarcreditos` runs.
                        dynamic valoresjson = JsonConvert.DeserializeObject(extraccion.Datos[i].ToString());
                        ECredito temporal = new ECredito()
                        {
                            IdCredito = int.Parse(valoresjson["idcredito"].ToString()),
                            Nombre = valoresjson["nombre"].ToString(),
                            Monto = double.Parse(valoresjson["monto"].ToString()),
                            Saldo = double.Parse(valoresjson["saldo"].ToString()),
                            Fecha = valoresjson["fecha"].ToString(),
                            Usuario = valoresjson["usuario"].ToString()
                        };
                        creditos.Add(temporal);
                    }
                }

                refrescarcreditos();
            }
            catch (Exception)
            {

               
            }
            // Placed after the try/catch so the loading indicator is hidden whether or not parsing
            // succeeded.
            carga.Visibility = Visibility.Hidden;
        }

        private void Cargar_AbonosProceso(object sender, DoWorkEventArgs e)
        {

            // Reads `idcredito` when the worker starts, so the caller must set it before
            // `RunWorkerAsync`.
            Lectura extraccion = bases.read("clientes/cargarabonos.php?idcredito="+idcredito.ToString());
            e.Result = extraccion;
        }

        private void Cargar_AbonosFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Lectura extraccion = (Lectura)e.Result;
                abonos.Clear();
                if (extraccion.Datos != null)
                {
                    for (int i = 0; i < extraccion.Datos.Count; i++)
                    {
                        dynamic valoresjson = JsonConvert.DeserializeObject(extraccion.Datos[i].ToString());
                        EAbono temporal = new EAbono()
                        {
                            IdAbono = int.Parse(valoresjson["idabono"].ToString()),
                            Fecha = valoresjson["fecha"].ToString(),
                            Monto = double.Parse(valoresjson["monto"].ToString()),
                            Nombre = valoresjson["nombre"].ToString(),
                            Detalle = valoresjson["detalle"].ToString()
                        };
                        abonos.Add(temporal);
                        Console.WriteLine(temporal.Fecha);
                    }
                }

                refrescarabonos();
            }
            catch (Exception)
            {


            }
            carga.Visibility = Visibility.Hidden;
        }

        private async void btdetalle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The button's `Tag` carries the row's `EAbono`. A sender that is not a button, or a
            // `Tag` of another type, yields null and no dialog opens.
            EAbono resultado_abono = (sender as Button)?.Tag as EAbono;
            if (resultado_abono != null)
            {
                DetalleAbono nuevo_Abono = new DetalleAbono(resultado_abono);
                await DialogHost.Show(nuevo_Abono, "CuentaDialog");
            }
        }

        private void refrescarcreditos()
        {
            // Setting the source to null first makes the grid re-read the list, because the same
            // list instance is assigned again.
            grd1.ItemsSource = null;
            grd1.ItemsSource = creditos;
            // Sums the balances of all credits. For example, balances of 150.5 and 49.5 give 200,
            // which `bases.dinero` formats for the total label.
            double resultado = 0;
            foreach (ECredito credt in creditos)
            { 
                resultado += credt.Saldo;
            }
            lbtotal.Content = bases.dinero(resultado);
        }

        private void refrescarabonos()
        {
            grd2.ItemsSource = null;
            grd2.ItemsSource = abonos;
        }

        

        private async void btagregar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (idcredito != 0)
                {
                    Nuevo_Abono nuevo_Abono = new Nuevo_Abono();
                    nuevo_Abono.idcredito = idcredito;
                    nuevo_Abono.saldo = saldo;
                    await DialogHost.Show(nuevo_Abono, "CuentaDialog");
                    // The lists are reloaded only when the dialog's `resultado` is true after it
                    // closes.
                    if (nuevo_Abono.resultado == true)
                    {
                        carga.Visibility = Visibility.Visible;
                        // Both lists are reloaded because a new payment changes the payments list
                        // and the credit balances.
                        CargarAbonos.RunWorkerAsync();
                        CargarCreditos.RunWorkerAsync();
                        bases.mensajelibre(1,"Abono Agregado","Cuenta");
                    }
                }
                else {
                    bases.mensajelibre(2, "Selecciona un credito a abonar", "Cuenta");

                }
            }
            catch (Exception)
            {


            }

        }

        private void btver_Click(object sender, RoutedEventArgs e)
        {
            ECredito resultado = (sender as Button)?.Tag as ECredito;
            // `RunWorkerAsync` throws while a worker is still running, so clicks during a payments
            // load are ignored.
            if (resultado != null && !CargarAbonos.IsBusy)
            {
                carga.Visibility = Visibility.Visible;
                // Stored before the worker starts, so the query and any later add-payment dialog
                // use this credit.
                idcredito = resultado.IdCredito;
                saldo = resultado.Saldo;
                Console.WriteLine("a" + idcredito.ToString());
                CargarAbonos.RunWorkerAsync();
            }

        }
    }
}
