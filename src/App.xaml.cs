/*
 * Installs three global exception hooks at startup and funnels each caught exception into an
 * append-only crash.log beside the executable. Exceptions on the UI dispatcher are logged, shown
 * in a message box and marked handled so the app keeps running. Unobserved task exceptions are
 * logged and marked observed, and other unhandled exceptions are only logged.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace SYNORIO
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            DispatcherUnhandledException += (s, ex) =>
            {
                LogCrash("DispatcherUnhandledException", ex.Exception);
                MessageBox.Show(ex.Exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                ex.Handled = true;
            };

            AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
            {
                // ExceptionObject is not always an Exception; the cast then yields null and the
                // entry is written with an empty body.
                LogCrash("UnhandledException", ex.ExceptionObject as Exception);
            };

            TaskScheduler.UnobservedTaskException += (s, ex) =>
            {
                LogCrash("UnobservedTaskException", ex.Exception);
                ex.SetObserved();
            };
        }

        private static void LogCrash(string tipo, Exception ex)
        {
            // Any failure while writing the log is swallowed, so logging can never raise a second
            // exception from inside a handler.
            try
            {
                string ruta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crash.log");
                File.AppendAllText(ruta, string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}\n{2}\n------------------------\n", DateTime.Now, tipo, ex));
            }
            catch
            {
            }
        }
    }
}
