/*
 * Lists users in a grid bound to the shared collection Var.usuarios, and lets the user export that
 * list or open an add or edit dialog. Export copies every user into a DataTable and a matching
 * list of Columna entries, then hands both to Exportacion shown in the "RootDialog" host. Add and
 * edit open Editar_Usuario in the same host, wait for it to close, and re-bind the grid and show a
 * message only when its resultado flag is true. Every handler swallows any exception without
 * feedback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using SYNORIO.PDF;
using SYNORIO.Utilidades;

namespace SYNORIO.Usuarios
{
    /// <summary>
    /// Lógica de interacción para Usuarios.xaml
    /// </summary>

    public partial class Usuarios : UserControl
    {
        /// <summary>
        /// Shared helper for the report's date text and the success messages.
        /// </summary>
        Conexion bases = new Conexion();

        public Usuarios()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            cargar();
        }

        private void cargar()
        {
            try
            {
                // Binds the grid straight to the shared collection, so the grid shows whatever
                // that collection holds.
                gridu.ItemsSource = Var.usuarios;
            }
            catch (Exception) { }
        }

        private async void btexportar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> extras = new List<string>();
                extras.Add("Listado de Usuarios");
                // Second header line combines the formatted current date with the logged-in user's
                // name.
                extras.Add("Generado el " + bases.fecha(true) + " por " + Var.nombreusuario);

                // Column order here, the value order in Rows.Add below, and the Columna list are
                // kept the same so that each value sits under its header.
                DataTable datos = new DataTable();
                datos.Columns.Add("Id");
                datos.Columns.Add("Nombre");
                datos.Columns.Add("Apellido");
                datos.Columns.Add("Usuario");
                datos.Columns.Add("Tipo");
                datos.Columns.Add("Tienda");
                datos.Columns.Add("Estado");

                foreach (Entidades.Clases.Usuario usuario in Var.usuarios)
                {
                    datos.Rows.Add(usuario.idusuario, usuario.nombre, usuario.apellido, usuario.usuario, usuario.Nivel, usuario.Tienda, usuario.Estado);
                }
               
                List<Columna> columnas = new List<Columna>();
                // All seven columns get the same width of 10.
                columnas.Add(nueva("Id", 10));
                columnas.Add(nueva("Nombre", 10));
                columnas.Add(nueva("Apellido", 10));
                columnas.Add(nueva("Usuario", 10));
                columnas.Add(nueva("Tipo", 10));
                columnas.Add(nueva("Tienda", 10));
                columnas.Add(nueva("Estado", 10));

                Exportacion exportar = new Exportacion(columnas, datos, extras);
                // Awaits until the export dialog is closed.
                await DialogHost.Show(exportar, "RootDialog");
            }
            catch (Exception) { }
        }

        private Columna nueva(string texto, float b)
        {
            Columna a = new Columna();
            a.Nombre = texto;
            a.Ancho = b;
            return a;
        }

        private async void btagregar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Editar_Usuario editarCliente = new Editar_Usuario();
                // update set to false marks the dialog as creating a new user rather than editing
                // one.
                editarCliente.update = false;
                await DialogHost.Show(editarCliente, "RootDialog");

                // resultado is read only after the dialog has closed.
                if (editarCliente.resultado)
                {
                    cargar();
                    bases.mensaje(1, "Usuario Agregado Exitosamente");
                }
            }
            catch (Exception) { }
        }

        private async void bteditar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The user to edit comes from the clicked button's Tag; if the sender is not a
                // Button or the Tag is not a Usuario, nothing happens.
                Entidades.Clases.Usuario pedido = (sender as Button)?.Tag as Entidades.Clases.Usuario;
                if (pedido != null)
                {
                    Editar_Usuario editarCliente = new Editar_Usuario();
                    editarCliente.usuario = pedido;
                    // The chosen user is passed in and update is set to true so the dialog edits
                    // that user instead of creating one.
                    editarCliente.update = true;
                    await DialogHost.Show(editarCliente, "RootDialog");

                    if (editarCliente.resultado)
                    {
                        cargar();
                        bases.mensaje(1, "Usuario Actualizado Exitosamente");
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
