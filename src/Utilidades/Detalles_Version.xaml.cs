/*
 * Shows the current version, prefixed with "v", and when the button is clicked stores in the saved
 * application settings whether these notes should keep appearing.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYNORIO.Utilidades
{
    public partial class Detalles_Version : UserControl
    {
        private readonly string _versionActual;

        public Detalles_Version(string versionActual)
        {
            InitializeComponent();
            _versionActual = versionActual;
            TxtVersion.Text = "v" + _versionActual;
        }

        private void BtnEntendido_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so an indeterminate box counts as unchecked. Unchecking
            // re-enables the notes and clears the last seen version.
            if (ChkNoMostrar.IsChecked == true)
            {
                Properties.Settings.Default.MostrarNovedades = false;
                Properties.Settings.Default.UltimaVersionVista = _versionActual;
            }
            else
            {
                Properties.Settings.Default.MostrarNovedades = true;
                Properties.Settings.Default.UltimaVersionVista = "";
            }

            // Save writes the settings to disk; without it the choice would last only for this
            // run.
            Properties.Settings.Default.Save();
        }
    }
}
