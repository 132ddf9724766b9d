/*
 * Finishes the login flow after a background worker reports whether permissions loaded. On failure
 * it shows an error message. Otherwise it makes sure the logo file is present and then opens the
 * Inicio window and closes this one. When the logo is missing locally, it is downloaded
 * asynchronously, and the download's completion handler, terminado1, continues on to inicio.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SYNORIO.Utilidades
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window
    {
        private void Cargar_PermisosFin(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The worker must set a bool result; a null or non-bool result throws here and is
                // swallowed by the catch, leaving the login window open.
                bool res = (bool)e.Result;
                if (res == false)
                {
                    bases.mensaje(2, "Error de Conexion,intenta de nuevo");
                }
                else
                {
                    System.Console.WriteLine(Var.logo + "logo");
                    // A blank or whitespace-only logo name skips the file check and goes straight
                    // to inicio.
                    if (!Var.logo.Trim().Equals(""))
                    {
                        // Existence is checked under the application base directory, so a logo
                        // already present there avoids a download.
                        bool userExists4 = File.Exists(AppDomain.CurrentDomain.BaseDirectory + Var.logo);
                        if (!userExists4)
                        {
                            Uri uri = new Uri(Var.logos + Var.logo);
                            WebClient clienteWeb = new WebClient();
                            clienteWeb.DownloadFileAsync(uri, Var.logo);
                            clienteWeb.DownloadFileCompleted += terminado1;
                        }
                        else
                        {
                            inicio();
                        }
                    }
                    else
                    {
                        inicio();
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Runs inicio whether the download succeeded, failed or was cancelled, since e is never
        /// inspected.
        /// </summary>
        public void terminado1(Object sender, AsyncCompletedEventArgs e)
        {
            inicio();
        }
        private void txtnit_KeyDown(object sender, KeyEventArgs e)
        {
        }
        private void txtnit_GotFocus(object sender, RoutedEventArgs e)
        {

        }
        private void inicio()
        {
            try
            {
                Inicio w = new Inicio();
                w.Show();
                // Inicio is shown before this window closes; any exception is ignored, so a
                // failure leaves the login open.
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
