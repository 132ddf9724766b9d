/*
 * Shows a dialog with two date pickers that default to the current date and use the es-GT
 * language. When the button is clicked, it stores both picked dates in public fields in two text
 * forms and closes the host dialog. Any exception is silently swallowed.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SYNORIO.Utilidades
{
    public partial class Rango : UserControl
    {
        /// <summary>
        /// Year-month-day text built from f1 without zero padding, so single-digit months and days
        /// stay one digit; fecha2 holds the same for f2. All four fields stay empty until bt1_Click
        /// succeeds.
        /// </summary>
        public string fecha1 = "";
        public string fecha2 = "";
        /// <summary>
        /// Culture-dependent short date strings of f1 and f2.
        /// </summary>
        public string fecha11 = "";
        public string fecha22 = "";
        public Rango()
        {
            this.InitializeComponent();
            try {
                var culture = XmlLanguage.GetLanguage("es-GT");
                f1.Language = culture;
                f2.Language = culture;
                f1.SelectedDate = DateTime.Now;
                f2.SelectedDate = DateTime.Now;
                
            } catch (Exception) { }
        }
        
        private void bt1_Click(object sender, RoutedEventArgs e)
        {
            try {
                

                // SelectedDate.Value throws when a picker has no date, so the catch skips the rest
                // and the dialog stays open.
                fecha1 = f1.SelectedDate.Value.Year.ToString() + "-" + f1.SelectedDate.Value.Month.ToString() + "-" + f1.SelectedDate.Value.Day.ToString();
                fecha2 = f2.SelectedDate.Value.Year.ToString() + "-" + f2.SelectedDate.Value.Month.ToString() + "-" + f2.SelectedDate.Value.Day.ToString();

                fecha11 = f1.SelectedDate.Value.ToShortDateString();
                fecha22 = f2.SelectedDate.Value.ToShortDateString();

                // Closes the dialog, passing "RootDialog" as the command parameter with btbt as
                // the command target.
                DialogHost.CloseDialogCommand.Execute("RootDialog", btbt);
            } catch (Exception) { }
        }
     
    }
}
