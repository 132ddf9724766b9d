/*
 * Create-or-edit dialog for a brand. The Marca given to the constructor chooses the mode: null
 * creates, non-null pre-fills the name and shows the status combo. A click validates the form and
 * starts a BackgroundWorker that posts the fields to config/marcas.php. The completion handler
 * closes the dialog on success and hands the returned id to procesar. procesar updates Var.marcas
 * and sets res for the caller.
 */
using MaterialDesignThemes.Wpf;
using SYNORIO.Entidades;
using SYNORIO.Entidades.Clases;
using SYNORIO.Utilidades;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SYNORIO.Configuraciones
{
    /// <summary>
    /// Lógica de interacción para Editar_Marca.xaml
    /// </summary>
    public partial class Editar_Marca : UserControl
    {
        /// <summary>
        /// Carries the parameter list to the POST in e.Argument and returns the ApiRead in
        /// e.Result.
        /// </summary>
        private BackgroundWorker Actualizar = new BackgroundWorker();

        /// <summary>
        /// Null in create mode; this also decides whether estado is sent and whether procesar adds
        /// or replaces.
        /// </summary>
        Marca marca;
        public bool res = false;
        Conexion bases = new Conexion();
        public Editar_Marca(Marca marca)
        {
            InitializeComponent();

            this.marca = marca;
            if (marca != null)
            {
                txtmarca.Text = marca.marca;
                if (marca.estado == 1)
                {
                    cmbestado.SelectedIndex = 0;
                }
                else
                {
                    cmbestado.SelectedIndex = 1;
                }

                lbtitulo.Content = "Editar Marca: " + marca.marca;
                texto.Text = "Editar";
                icono.Kind = MaterialDesignThemes.Wpf.PackIconKind.AccountEdit;
                cmbestado.Visibility = Visibility.Visible;

            }
            Actualizar.DoWork += datosactu_carga;
            Actualizar.RunWorkerCompleted += terminaractu_datos;
        }

        private void datosactu_carga(object sender, DoWorkEventArgs e)
        {
            ApiRead webapi = bases.POST("config/marcas.php", (List<ParametroApi>)e.Argument);
            e.Result = webapi;
        }

        /// <summary>
        /// A null reply means the connection failed and triggers the error message. A reply with
        /// Estado false is ignored silently. Rows with resultado "true" in any case each trigger
        /// the close and the list update.
        /// </summary>
        private void terminaractu_datos(object sender, RunWorkerCompletedEventArgs e)
        {

            ApiRead webapi = (ApiRead)e.Result;
            if (webapi != null)
            {
                if (webapi.Estado)
                {
                    foreach (var data in webapi.Datos)
                    {
                        if (data["resultado"].ToString().ToLower().Equals("true"))
                        {
                            // The dialog closes before procesar runs, and procesar still reads
                            // txtmarca and cmbestado from this control.
                            DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
                            procesar(data["idmarca"].ToString());
                        }
                    }
                }
            }
            else
            {
                bases.mensaje(2, "Error de conexion");
            }
        }

        private void procesar(string id)
        {

            Marca marcact = new Marca();
            // Uses the idmarca from the server reply, so a new brand is stored with the server's
            // id rather than the 0 that was sent.
            marcact.idMarca = int.Parse(id);
            marcact.marca = txtmarca.Text;
            marcact.estado = 0;
            // Example: creating a brand gives estado 1 whatever the combo shows. Editing with
            // combo index 1 gives estado 0.
            if (cmbestado.SelectedIndex == 0 || marca == null)
            {
                marcact.estado = 1;
            }

            if (marca == null)
            {
                Var.marcas.Add(marcact);
            }
            else
            {
                // Only the first brand with a matching idMarca is replaced.
                for (int i = 0; i < Var.marcas.Count; i++)
                {
                    if (Var.marcas[i].idMarca == int.Parse(id))
                    {
                        Var.marcas[i] = marcact;
                        break;
                    }
                }
            }
            res = true;
        }


        private async void btagregar_Click(object sender, RoutedEventArgs e)
        {
            //Validacion
            if (txtmarca.Text.Equals(""))
            {
                mensaje(2, "Ingresa el nombre de la marca");
                return;
            }

            // The status combo is visible only in edit mode, so an unselected status is checked
            // only there.
            if ((marca != null) && (cmbestado.SelectedIndex == -1))
            {
                mensaje(2, "Selecciona el estado de la marca");
                return;
            }
            MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndeterminate(btagregar, true);
            try
            {
                List<ParametroApi> parametros = new List<ParametroApi>();
                // Editing sends idmarca plus estado ("1" for index 0, "0" otherwise); creating
                // sends idmarca "0". Both then add the name.
                if (marca != null)
                {
                    parametros.Add(new ParametroApi("idmarca", marca.idMarca.ToString()));
                    if (cmbestado.SelectedIndex == 0)
                    {
                        parametros.Add(new ParametroApi("estado", "1"));
                    }
                    else
                    {
                        parametros.Add(new ParametroApi("estado", "0"));
                    }
                }
                else
                {
                    parametros.Add(new ParametroApi("idmarca", "0"));

                }

                parametros.Add(new ParametroApi("marca", txtmarca.Text));
                // If the worker is still busy from an earlier click, RunWorkerAsync throws
                // InvalidOperationException, which the catch below absorbs without a message.
                Actualizar.RunWorkerAsync(parametros);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Shows the message in the dialog host named ADatosDialog. Callers do not await it, so
        /// validation returns while the message is still open.
        /// </summary>
        private async void mensaje(int tipo, string men)
        {
            Mensaje mens = new Mensaje(tipo, men);
            await DialogHost.Show(mens, "ADatosDialog");
        }
    }
}
