/*
 * Shows a list of product search results as a grid of item controls and passes their click and
 * double-click events on to the host. The host sets datos and then calls actualizar, which
 * replaces every child of lista with a new item bound to one row and its position. A click is
 * forwarded as DatosGuardados and clears the highlight on the other items. A double click does the
 * same clearing, opens a detail dialog for that product and raises Doble only after the dialog
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Inventario;

namespace SYNORIO.Inventario
{
    /// <summary>
    /// Lógica de interacción para VistaCuadricula.xaml
    /// </summary>
    public partial class VistaCuadricula : UserControl
    {
        /// <summary>
        /// Rows to show; read only when actualizar runs, so later changes appear only after another
        /// call.
        /// </summary>
        public List<SYNORIO.Entidades.ProductosBusqueda> datos;

        public VistaCuadricula()
        {
            InitializeComponent();
        }

        public void actualizar()
        {
            try
            {
                // Old items are dropped first, so repeated calls don't stack copies; if datos is
                // null, the exception is caught after the clear, leaving the grid empty.
                lista.Children.Clear();
                for (int i = 0; i < datos.Count; i++)
                {
                    SYNORIO.Entidades.ProductosBusqueda vv = datos[i];
                    SYNORIO.Inventario.ItemCuadricula itemlista = new SYNORIO.Inventario.ItemCuadricula();                                                           
                    itemlista.datos = vv;
                    // The position is the key the click handlers compare to tell the sender from
                    // the other items; with three rows, the items get 0, 1 and 2.
                    itemlista.indice = i;
                    itemlista.DatosGuardados += evento_Click;
                    itemlista.Doble += eventodoble_Click;
                    itemlista.llenar();                    
                    lista.Children.Add(itemlista);
                }                           
            }
            catch (Exception exx)
            {
            }
        }

        public delegate void ProductoEventHandler(object sender, SYNORIO.Entidades.ProductoEventArgs e);
        public event ProductoEventHandler DatosGuardados;
        public event ProductoEventHandler Doble;

        protected virtual void OnDatosGuardados(
            Object sender, SYNORIO.Entidades.ProductoEventArgs e)
        {
            if (DatosGuardados != null)
                DatosGuardados(sender, e);
        }

        protected virtual void OnDoble(
            Object sender, SYNORIO.Entidades.ProductoEventArgs e)
        {
            if (Doble != null)
                Doble(sender, e);
        }

        private void evento_Click(object sender, SYNORIO.Entidades.ProductoEventArgs e)
        {
            try
            {
                // The host is notified before the other items are cleared, and it gets a new
                // argument carrying the same Valor.
                OnDatosGuardados(this, new SYNORIO.Entidades.ProductoEventArgs(e.Valor));
                SYNORIO.Inventario.ItemCuadricula destino = (SYNORIO.Inventario.ItemCuadricula)sender;
                for (int i = 0; i < lista.Children.Count; i++)
                {
                    // The cast expects lista to hold only items built by actualizar; any other
                    // child throws, which ends the loop and is caught below.
                    SYNORIO.Inventario.ItemCuadricula imput = (SYNORIO.Inventario.ItemCuadricula)lista.Children[i];
                    // The item whose indice matches the sender keeps whatever selection state it
                    // set for itself.
                    if (!(imput.indice == destino.indice))
                    {
                        imput.seleccionado = false;
                        imput.gg.Background = null;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        private async void eventodoble_Click(object sender, SYNORIO.Entidades.ProductoEventArgs e)
        {
            try
            {
                SYNORIO.Inventario.ItemCuadricula seleccion = (SYNORIO.Inventario.ItemCuadricula)sender;
                for (int i = 0; i < lista.Children.Count; i++)
                {
                    SYNORIO.Inventario.ItemCuadricula imput = (SYNORIO.Inventario.ItemCuadricula)lista.Children[i];
                    if (!(imput.indice == seleccion.indice))
                    {
                        imput.seleccionado = false;
                        imput.gg.Background = null;
                    }
                }

                SYNORIO.Inventario.Detalle detalles = new SYNORIO.Inventario.Detalle(seleccion.datos);
                // Execution resumes here only once the dialog shown under "RootDialog" closes, so
                // Doble fires after the user leaves the detail view.
                var result = await DialogHost.Show(detalles, "RootDialog");
                OnDoble(this, new SYNORIO.Entidades.ProductoEventArgs(e.Valor));

            }
            catch (Exception)
            {
            }
        }
    }
}
