/*
 * Shows a text box inside a Material Design dialog; clicking add copies the typed text into a
 * public field and closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;

namespace SYNORIO.Utilidades
{
    /// <summary>
    /// Lógica de interacción para Agregar_Elemento.xaml
    /// </summary>
    public partial class Agregar_Elemento : UserControl
    {
        /// <summary>
        /// Stays empty until the add button is clicked, and stays empty if the box was blank.
        /// </summary>
        public string respuesta="";

        public Agregar_Elemento()
        {
            InitializeComponent();
        }

        private void btagregar_Click(object sender, RoutedEventArgs e)
        {
            respuesta = txtelemento.Text;
            // Runs after the text is stored, so the value is already set once the dialog closes.
            DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
        }
    }
}
