/*
 * Create-or-edit dialog for a supplier with name, NIT, address and phone. A null Proveedor opens
 * it blank in create mode; a non-null one fills every field and shows the status combo. A click
 * validates the form and queues the fields on a BackgroundWorker that posts them to
 * config/proveedores.php. The completion handler closes the dialog on a successful row. procesar
 * then copies the form into Var.proveedores and sets res. Keystrokes in the NIT box are routed
 * through the shared Conexion helper before they reach the text.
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
using System.Windows.Input;

namespace SYNORIO.Configuraciones
{
    /// <summary>
    /// Lógica de interacción para Editar_Proveedor.xaml
    /// </summary>
    public partial class Editar_Proveedor : UserControl
    {
        /// <summary>
        /// Posts the supplier fields off the UI thread; the list travels as e.Argument and the
        /// ApiRead returns as e.Result.
        /// </summary>
        private BackgroundWorker Actualizar = new BackgroundWorker();

        /// <summary>
        /// Null when creating. The status combo, the estado parameter and the add-versus-replace
        /// choice all depend on it.
        /// </summary>
        Proveedor proveedor;
        /// <summary>
        /// Becomes true only after procesar has updated Var.proveedores.
        /// </summary>
        public bool res = false;
        Conexion bases = new Conexion();
        public Editar_Proveedor(Proveedor proveedor)
        {
            InitializeComponent();

            this.proveedor = proveedor;
            if (proveedor != null)
            {
                txtdireccion.Text = proveedor.direccion;
                txtproveedor.Text = proveedor.proveedor;
                txttelefono.Text = proveedor.telefono;
                txtnit.Text = proveedor.nit;
                // Status 1 selects index 0; any other stored value selects index 1.
                if (proveedor.estado == 1)
                {
                    cmbestado.SelectedIndex = 0;
                }
                else
                {
                    cmbestado.SelectedIndex = 1;
                }

                lbtitulo.Content = "Editar Proveedor: " + proveedor.proveedor;
                texto.Text = "Editar";
                icono.Kind = MaterialDesignThemes.Wpf.PackIconKind.AccountEdit;
                cmbestado.Visibility = Visibility.Visible;

            }
            Actualizar.DoWork += datosactu_carga;
            Actualizar.RunWorkerCompleted += terminaractu_datos;
        }

        #region ActualizarProveedor
        private void datosactu_carga(object sender, DoWorkEventArgs e)
        {
            ApiRead webapi = bases.POST("config/proveedores.php", (List<ParametroApi>)e.Argument);
            e.Result = webapi;
        }

        /// <summary>
        /// Runs on the UI thread. Null means a connection error. For each row whose resultado
        /// equals "true" ignoring case, the dialog closes and procesar receives that row's
        /// idproveedor.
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
                            DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
                            procesar(data["idproveedor"].ToString());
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

            Proveedor proveedorNuevo = new Proveedor();
            // int.Parse throws if the server returns a non-numeric idproveedor. In create mode
            // this id replaces the 0 that was sent.
            proveedorNuevo.idproveedor = int.Parse(id);
            proveedorNuevo.proveedor = txtproveedor.Text;
            // The optional fields are copied as typed, so empty NIT, address or phone values end
            // up in the shared list as empty strings.
            proveedorNuevo.nit = txtnit.Text;
            proveedorNuevo.direccion = txtdireccion.Text;
            proveedorNuevo.telefono = txttelefono.Text;
            proveedorNuevo.estado = 0;
            // New suppliers are always active. Edited ones take 1 for combo index 0 and 0 for any
            // other index.
            if (cmbestado.SelectedIndex == 0 || proveedor == null)
            {
                proveedorNuevo.estado = 1;
            }

            if (proveedor == null)
            {
                Var.proveedores.Add(proveedorNuevo);
            }
            else
            {
                // Replaces the first supplier whose id matches; the list is left as it was when no
                // entry matches.
                for (int i = 0; i < Var.proveedores.Count; i++)
                {
                    if (Var.proveedores[i].idproveedor == int.Parse(id))
                    {
                        Var.proveedores[i] = proveedorNuevo;
                        break;
                    }
                }
            }
            res = true;
        }

        private async void btagregar_Click(object sender, RoutedEventArgs e)
        {
            //Validacion
            if (txtproveedor.Text.Equals(""))
            {
                mensaje(2, "Ingresa por lo menos el nombre del proveedor");
                return;
            }
            if ((proveedor != null) && (cmbestado.SelectedIndex == -1))
            {
                mensaje(2, "Selecciona el estado del proveedor");
                return;
            }

            MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndeterminate(btagregar, true);
            try
            {
                List<ParametroApi> parametros = new List<ParametroApi>();
                // Example: editing supplier 12 with index 0 sends idproveedor=12 and estado=1,
                // followed by the four text fields. Creating sends idproveedor=0 and the four
                // fields without estado.
                if (proveedor != null)
                {
                    parametros.Add(new ParametroApi("idproveedor", proveedor.idproveedor.ToString()));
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
                    parametros.Add(new ParametroApi("idproveedor", "0"));

                }

                parametros.Add(new ParametroApi("proveedor", txtproveedor.Text));
                parametros.Add(new ParametroApi("direccion", txtdireccion.Text));
                parametros.Add(new ParametroApi("nit", txtnit.Text));
                parametros.Add(new ParametroApi("telefono", txttelefono.Text));
                Actualizar.RunWorkerAsync(parametros);
            }
            catch (Exception)
            {
            }
        }
        #endregion


        /// <summary>
        /// Opens the message in the ADatosDialog host without being awaited by the caller.
        /// </summary>
        private async void mensaje(int tipo, string men)
        {
            Mensaje mens = new Mensaje(tipo, men);
            await DialogHost.Show(mens, "ADatosDialog");
        }

        /// <summary>
        /// PreviewTextInput fires before the TextBox applies the character. bloqueonit therefore
        /// sees the current text and the pending input event before the text changes.
        /// </summary>
        private void txtnit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueonit(txtnit.Text, e);
        }
    }
}
