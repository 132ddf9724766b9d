/*
 * Searches quotations by text on a BackgroundWorker, binds the deserialized Cotizacion list to
 * grid1, and stores the one whose row button is pressed in cotizacion before closing RootDialog. A
 * search runs on load with the current text and on each Enter with non-empty text. Results are
 * bound only when the reader reports Estado true.
 */
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SYNORIO.Ventas
{
    public partial class Cargar_Cotizacion : UserControl
    {
        Conexion bases = new Conexion();
        BackgroundWorker CargarBusqueda = new BackgroundWorker();
        /// <summary>
        /// Starts as a new Cotizacion rather than null, so it is non-null even if nothing is
        /// picked.
        /// </summary>
        public Cotizacion cotizacion = new Cotizacion();
        List<Cotizacion> cotizaciones = new List<Cotizacion>();
        public Cargar_Cotizacion()
        {
            InitializeComponent();
            CargarBusqueda.DoWork += Cargar_BusquedaProceso;
            CargarBusqueda.RunWorkerCompleted += Cargar_BusquedaFin;
        }

        private void Cargar_BusquedaProceso(object sender, DoWorkEventArgs e)
        {
            var datos = e.Argument;
            // Calls bases.leer, whose result is cast to Reader in Cargar_BusquedaFin.
            var leer = bases.leer(datos.ToString());
            e.Result = leer;
        }

        private void Cargar_BusquedaFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                var leer = (SYNORIO.Entidades.Reader)e.Result;
                if (leer.Estado)
                {
                    // The whole Data string is parsed as one list. Any cast or JSON failure is
                    // swallowed, and grid1 keeps its previous source.
                    cotizaciones = JsonConvert.DeserializeObject<List<Cotizacion>>(leer.Data);
                    grid1.ItemsSource = cotizaciones;
                }
            }
            catch (Exception)
            {
            }
            // Placed after the catch so the indicator is hidden even when parsing throws.
            cargabusqueda.Visibility = Visibility.Hidden;
        }

        private void txtbusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                try
                {
                    // Empties the current list before the new search replaces it with a fresh one.
                    cotizaciones.Clear();
                    if (!txtbusqueda.Text.Equals(""))
                    {
                        cargabusqueda.Visibility = Visibility.Visible;
                        // RunWorkerAsync throws if a search is still running, and the catch
                        // ignores that keypress.
                        CargarBusqueda.RunWorkerAsync("vender/buscar_cotizacion.php?cadena=" + Uri.EscapeDataString(txtbusqueda.Text));
                    }
                    else
                    {
                        bases.mensaje((int)Conexion.Aviso.Error, "Ingresa un texto a buscar");
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtbusqueda.Focus();
            cargabusqueda.Visibility = Visibility.Visible;
            CargarBusqueda.RunWorkerAsync("vender/buscar_cotizacion.php?cadena=" + Uri.EscapeDataString(txtbusqueda.Text));
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The button's Tag carries its row's Cotizacion. Any other sender or Tag yields null,
            // and nothing happens.
            var value = (sender as Button)?.Tag as Cotizacion;
            if (null != value)
            {
                try
                {
                    cotizacion = value;
                    MaterialDesignThemes.Wpf.DialogHost.Close("RootDialog");
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }
}
