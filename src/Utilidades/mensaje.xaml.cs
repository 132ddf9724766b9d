/*
 * Message panel that shows a text and an icon picked by a numeric type, and records which button
 * the user pressed in the public field respuesta for the caller to read. Types 1, 2 and 4 hide the
 * cancel button and give the accept button a 10-unit margin, while type 3 keeps both buttons
 * visible.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SYNORIO.Utilidades
{
    /// <summary>
    /// Interaction logic for Mensaje.xaml
    /// </summary>
    public partial class Mensaje : UserControl
    {
        /// <summary>
        /// Holds 0 until accept is pressed, so a panel dismissed without a click reads the same as
        /// cancel.
        /// </summary>
        public int respuesta=0;
        public Mensaje(int tipo,string texto)
        {
            InitializeComponent();
            try
            {
                this.respuesta = 0;
                this.txtmensaje.Text = texto;
                // Any type other than 1 to 4 leaves the icon unset and both buttons visible.
                switch (tipo)
                {
                    case 1:
                        // Icons are loaded from images compiled into the SYNORIO assembly's
                        // Recursos folder.
                        this.imgtipo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/SYNORIO;component/Recursos/cheque.png", UriKind.Relative));
                        this.btcancelar.Visibility = Visibility.Collapsed;
                        this.btaceptar.Margin = new Thickness(10);
                        break;
                    case 2:
                        this.imgtipo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/SYNORIO;component/Recursos/error.png", UriKind.Relative));
                        this.btcancelar.Visibility = Visibility.Collapsed;
                        this.btaceptar.Margin = new Thickness(10);
                        break;
                    case 3:
                        this.imgtipo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/SYNORIO;component/Recursos/cuidado.png", UriKind.Relative));
                        break;
                    case 4:
                        this.imgtipo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/SYNORIO;component/Recursos/info.png", UriKind.Relative));
                        this.btcancelar.Visibility = Visibility.Collapsed;
                        this.btaceptar.Margin = new Thickness(10);
                        break;
                }
          

            }
            catch (Exception ex)
            {

            }
        }
        private void btcancelar_Click(object sender, RoutedEventArgs e)
        {
            this.respuesta = 0;
        }

        private void btaceptar_Click(object sender, RoutedEventArgs e)
        {
            // 1 marks acceptance; the handler only records the choice and does not close anything
            // itself.
            this.respuesta = 1;
        }
    }
}
