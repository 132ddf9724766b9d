/*
 * Shows a list of orders fetched from the server and lets the user pick one or delete one. Loading
 * goes through the CargarCodigo worker: its DoWork calls bases.leer with a query path, and its
 * completion handler turns the JSON reply into the pedidos list that grid1 shows. Picking a row
 * stores it in pedidosel, sets aceptar and closes the "RootDialog" host, so the caller reads those
 * two fields after the dialog closes. Deleting asks for confirmation, sends the request on the
 * Borrar worker and, on success, reloads the whole list with the same query used on load.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SYNORIO.Pedidos
{
    /// <summary>
    /// Lógica de interacción para Cargar_Pedido.xaml
    /// </summary>
    public partial class Cargar_Pedido : UserControl
    {
        BackgroundWorker CargarCodigo = new BackgroundWorker();
        BackgroundWorker Borrar = new BackgroundWorker();
        Conexion bases = new Conexion();
        /// <summary>
        /// Set together with aceptar only when a row is picked; both keep their defaults if the
        /// dialog closes any other way.
        /// </summary>
        public Entidades.Clases.Pedido pedidosel = null;
        public bool aceptar = false;
        List<Entidades.Clases.Pedido> pedidos = new List<Entidades.Clases.Pedido>();
        public Cargar_Pedido()
        {
            InitializeComponent();
            CargarCodigo.DoWork += new DoWorkEventHandler(Cargar_CodigoProceso);
            CargarCodigo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Cargar_CodigoFin);
            Borrar.DoWork += new DoWorkEventHandler(Borrar_CodigoProceso);
            Borrar.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Borrar_CodigoFin);
        }
        void Borrar_CodigoProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it must not touch controls; the Reader is handed to
            // Borrar_CodigoFin through e.Result.
            Reader data = bases.leer(e.Argument.ToString());
            e.Result = data;
        }

        void Borrar_CodigoFin(object sender, RunWorkerCompletedEventArgs e)
        {

            try
            {
                // If the worker threw, reading e.Result throws too and the empty catch swallows
                // it, so nothing is reloaded and no message appears.
                Reader data = (Reader)e.Result;
                if (data.Estado)
                {
                    pedidos.Clear();
                    // Reloading from the server replaces the list that Button_PreviewMouseDown_1
                    // already trimmed locally.
                    CargarCodigo.RunWorkerAsync("pedidos/cargar_todos.php?code=" + Var.code + "&idtienda=" + Var.idtienda + "&idusuario=" + "&marca=" + Var.marca + "&categoria=" + Var.categoria);
                    bases.mensajelibre(1, "Pedido eliminado correctamente", "Busque");
                }
            }
            catch (Exception)
            {

            }

            // Sits outside the try, so the loading indicator is hidden whatever the outcome.
            cargabusqueda.Visibility = Visibility.Hidden;
        }


      

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CargarCodigo.RunWorkerAsync("pedidos/cargar_todos.php?code=" + Var.code + "&idtienda=" + Var.idtienda + "&idusuario=" + "&marca="+ Var.marca + "&categoria=" + Var.categoria);
        }


        void Cargar_CodigoProceso(object sender, DoWorkEventArgs e)
        {
            Reader data = bases.leer(e.Argument.ToString());
            e.Result = data;
        }

        void Cargar_CodigoFin(object sender, RunWorkerCompletedEventArgs e)
        {

            try
            {
                Reader data = (Reader)e.Result;
                if (data.Estado)
                {
                    // The reply body is expected to be a JSON array of orders; a parse error lands
                    // in the catch and shows the support message.
                    pedidos = JsonConvert.DeserializeObject<List<Entidades.Clases.Pedido>>(data.Data);
                    grid1.ItemsSource = pedidos;
                }
            }
            catch (Exception)
            {
                bases.mensaje(2, "Error al cargar los pedidos. comunicate con soporte tecnico");
            }

            cargabusqueda.Visibility = Visibility.Hidden;
        }



        private async void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each row's button carries its order in Tag; anything else gives null and the click
            // is ignored.
            Entidades.Clases.Pedido persona = (sender as Button)?.Tag as Entidades.Clases.Pedido;
            if (persona != null)
            {
                try
                {
                    pedidosel = persona;
                    aceptar = true;
                    DialogHost.Close("RootDialog");

                }
                catch (Exception)
                {

                }
            }

        }

        private async void Button_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            Entidades.Clases.Pedido persona = (sender as Button)?.Tag as Entidades.Clases.Pedido;
            if (persona != null)
            {
                try
                {
                    var mensaje = new Mensaje(3, "Deseas eliminar este pedido?");
                    // Waits until the confirmation dialog on the "BusqueDialog" host closes; only
                    // a respuesta of 1 goes on to delete.
                    await DialogHost.Show(mensaje, "BusqueDialog");
                    if (mensaje.respuesta == 1)
                    {
                        // If Borrar is still busy, RunWorkerAsync throws, the catch swallows it
                        // and the order is not removed from the local list.
                        Borrar.RunWorkerAsync("pedidos/delete_pedido.php?idpedido=" + persona.idpedido);
                        pedidos.Remove(persona);
                    }
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
