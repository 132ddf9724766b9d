/*
 * Create-or-edit dialog for a category. A null Categoria means create mode; a non-null one
 * pre-fills the name and shows the status combo. A click validates the form and builds the API
 * parameters, then a BackgroundWorker posts them to config/categorias.php away from the UI thread.
 * On a successful reply the completion handler closes the root dialog. procesar then writes the
 * saved category into the shared Var.categorias list and sets res so the opener can see that it
 * changed.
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
    /// Lógica de interacción para Editar_Categoria.xaml
    /// </summary>
    public partial class Editar_Categoria : UserControl
    {
        /// <summary>
        /// Its handlers are attached once in the constructor. The parameter list goes in as
        /// e.Argument and the ApiRead comes back as e.Result.
        /// </summary>
        private BackgroundWorker Actualizar = new BackgroundWorker();

        /// <summary>
        /// The category being edited, or null when creating; the click handler and procesar both
        /// branch on this.
        /// </summary>
        Categoria categoria;
        /// <summary>
        /// Stays false on cancel, on a validation failure or on an unsuccessful reply; only
        /// procesar sets it.
        /// </summary>
        public bool res = false;
        Conexion bases = new Conexion();
        public Editar_Categoria(Categoria categoria)
        {
            InitializeComponent();

            this.categoria = categoria;
            if (categoria != null)
            {
                txtcategoria.Text = categoria.categoria;
                // Status 1 maps to combo index 0 and any other value to index 1; the click handler
                // and procesar reverse the same mapping.
                if (categoria.estado == 1)
                {
                    cmbestado.SelectedIndex = 0;
                }
                else
                {
                    cmbestado.SelectedIndex = 1;
                }

                lbtitulo.Content = "Editar Categoria: " + categoria.categoria;
                texto.Text = "Editar";
                icono.Kind = MaterialDesignThemes.Wpf.PackIconKind.AccountEdit;
                cmbestado.Visibility = Visibility.Visible;

            }
            Actualizar.DoWork += datosactu_carga;
            Actualizar.RunWorkerCompleted += terminaractu_datos;
        }

        private void datosactu_carga(object sender, DoWorkEventArgs e)
        {
            ApiRead webapi = bases.POST("config/categorias.php", (List<ParametroApi>)e.Argument);
            e.Result = webapi;
        }

        /// <summary>
        /// Runs on the UI thread once the POST returns. A null ApiRead is reported as a connection
        /// error, and nothing is shown when Estado is false. Each row whose resultado reads "true"
        /// in any letter case closes the dialog and applies the id that row carries.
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
                            procesar(data["idcategoria"].ToString());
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

            Categoria categoriaact = new Categoria();
            // For a new category the id comes from the server, because the request sent 0;
            // int.Parse throws if the reply holds a non-numeric id.
            categoriaact.idcategoria = int.Parse(id);
            categoriaact.categoria = txtcategoria.Text;
            categoriaact.estado = 0;
            // A new category is always stored as active (1); an edited one gets 1 for combo index
            // 0 and 0 otherwise.
            if (cmbestado.SelectedIndex == 0 || categoria == null)
            {
                categoriaact.estado = 1;
            }

            if (categoria == null)
            {
                Var.categorias.Add(categoriaact);
            }
            else
            {
                // Replaces the first entry with the same id; if none matches, the list stays
                // unchanged.
                for (int i = 0; i < Var.categorias.Count; i++)
                {
                    if (Var.categorias[i].idcategoria == int.Parse(id))
                    {
                        Var.categorias[i] = categoriaact;
                        break;
                    }
                }
            }
            res = true;
        }

        private async void btagregar_Click(object sender, RoutedEventArgs e)
        {
            //Validacion
            if (txtcategoria.Text.Equals(""))
            {
                mensaje(2, "Ingresa el nombre de la categoria");
                return;
            }

            if ((categoria != null) && (cmbestado.SelectedIndex == -1))
            {
                mensaje(2, "Selecciona el estado de la categoria");
                return;
            }
            MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndeterminate(btagregar, true);
            try
            {
                List<ParametroApi> parametros = new List<ParametroApi>();
                // Example: editing id 7 with the second status selected sends idcategoria=7,
                // estado=0 and categoria=<text>. Creating sends idcategoria=0 and the name,
                // without estado.
                if (categoria != null)
                {
                    parametros.Add(new ParametroApi("idcategoria", categoria.idcategoria.ToString()));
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
                    parametros.Add(new ParametroApi("idcategoria", "0"));

                }

                parametros.Add(new ParametroApi("categoria", txtcategoria.Text));
                Actualizar.RunWorkerAsync(parametros);
            }
            catch (Exception)
            {
            }
        }

        private async void mensaje(int tipo, string men)
        {
            Mensaje mens = new Mensaje(tipo, men);
            await DialogHost.Show(mens, "ADatosDialog");
        }
    }
}
