using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SYNORIO.Utilidades;
using System.Data.OleDb;
using SYNORIO.Entidades;

namespace SYNORIO.Informes
{
    /// <summary>
    /// Interaction logic for DetalleFactura.xaml
    /// </summary>
    public partial class DetalleFactura : UserControl
    {
        #region Cargar detalle

        /// <summary>
        /// Carga el detalle completo de un proceso de lectura.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        private void Cargar_CargarDetalleProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the BackgroundWorker thread, so no UI element may be touched here.
            // e.Argument must be non-null or ToString throws, and that exception surfaces in
            // RunWorkerCompleted as e.Error.
            Lectura local = bases.read(e.Argument.ToString());
            // The Lectura goes back through e.Result to the completed handler for display on the
            // UI thread.
            e.Result = local;
        }
        #endregion
    }
}
