/*
 * Searches products from a text box and lets the user pick one inside a dialog. Pressing Enter
 * builds a query path from the chosen prefix, the typed text, and the category, brand and store
 * values held in Var. The path is run through Conexion.leer on a BackgroundWorker. On completion
 * the JSON reply becomes a list of ProductoEnvio, and one DetalleBusqueda row per product is added
 * to the panel. A row's DatosGuardados event stores that product in res and closes the dialog, so
 * callers read res after it closes.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SYNORIO.Envios
{
    /// <summary>
    /// Lógica de interacción para Buscador.xaml
    /// </summary>
    public partial class Buscador : UserControl
    {
        Conexion bases = new Conexion();
        BackgroundWorker CargarBusqueda = new BackgroundWorker();
        string prefijo = "envios/";
        List<ProductoEnvio> productos = new List<ProductoEnvio>();
        public ProductoEnvio res = null;
        /// <summary>
        /// A t of 1 switches requests to the "vender/" path; any other value keeps "envios/".
        /// </summary>
        public Buscador(int t)
        {
            InitializeComponent();
            if (t == 1)
            {
                prefijo = "vender/";
            }
            CargarBusqueda.DoWork += Cargar_BusquedaProceso; CargarBusqueda.RunWorkerCompleted += Cargar_BusquedaFin;

        }
        private void Cargar_BusquedaProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so it touches no controls and hands the Reader back
            // through e.Result.
            Reader res = bases.leer(e.Argument.ToString());
            e.Result = res;

        }
        private void Cargar_BusquedaFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Reader res = (Reader)e.Result;
                if (res.Estado)
                {
                    productos = JsonConvert.DeserializeObject<List<ProductoEnvio>>(res.Data);
                    llenarbusqueda();
                }
                else
                {
                    bases.mensaje(2, "Sin resultados");
                }

            }
            catch (Exception)
            {
            }
            // Reached after success, after an error status and after any caught exception, so the
            // spinner is hidden in each case.
            cargabusqueda.Visibility = Visibility.Hidden;
        }
        private void txtbusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    panelbusqueda.Children.Clear();
                    if (!txtbusqueda.Text.Equals(""))
                    {
                        cargabusqueda.Visibility = Visibility.Visible;
                        // Only an empty box is rejected; whitespace passes. Example: prefix
                        // "envios/" and text "a b" give
                        // "envios/busqueda.php?categoria=...&cadena=a%20b&...". If a search is
                        // still running, RunWorkerAsync throws and the catch drops this one.
                        CargarBusqueda.RunWorkerAsync(prefijo + "busqueda.php?categoria=" + Var.categoria.ToString() + "&cadena=" + Uri.EscapeDataString(txtbusqueda.Text) + "&marca=" + Var.marca.ToString() + "&idtienda=" + Var.idtienda);
                    }
                    else
                    {
                        bases.mensaje(2, "Ingresa un texto a buscar");
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        private void itemenviar(object sender, EventArgs e)
        {
            Console.WriteLine("Evento del clicj en bsuacdor");
            DetalleBusqueda t = (DetalleBusqueda)sender;
            // res is set before the dialog closes so whoever awaits the dialog can read the picked
            // product.
            res = t.producto;
            // Cerrar el Dialog
            
            
            DialogHost.CloseDialogCommand.Execute("root", btcerrar);
        }

        private void llenarbusqueda()
        {
            try
            {
                foreach (ProductoEnvio item in productos)
                {
                    DetalleBusqueda u = new DetalleBusqueda(item);
                    u.DatosGuardados += new EventHandler(itemenviar);
                    panelbusqueda.Children.Add(u);
                }
            }
            catch (Exception)
            {
            }
            cargabusqueda.Visibility = Visibility.Hidden;
        }
    }
}
