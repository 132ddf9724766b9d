/*
 * Lets the user pick which of the given columns to output and then save them to an .xlsx file,
 * produce a PDF, or send the PDF report to a chosen printer. Loaded builds one checkbox per column
 * and fills the printer list. btgenerar_Click reads the checkboxes, builds a filtered copy of the
 * DataTable, and stores the selection, path, printer and orientation in fields before starting one
 * of the two BackgroundWorkers. The workers read those fields on a background thread and hand them
 * to the report generators. Their completion handlers hide the progress indicator and show either
 * the error text or a success dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using SYNORIO.Excel;
using SYNORIO.PDF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static System.Net.Mime.MediaTypeNames;
using System.Drawing.Printing;

namespace SYNORIO.Utilidades
{
    /// <summary>
    /// Lógica de interacción para Exportacion.xaml
    /// </summary>
    public partial class Exportacion : UserControl
    {
        /// <summary>
        /// Index i of this list, of the checkboxes in lista and of the columns in datos are all
        /// taken to be the same column.
        /// </summary>
        private List<Columna> columnas;
        private DataTable datos;
        /// <summary>
        /// Passed to both generators; element 0 is also the suggested Excel file name, so the Excel
        /// path needs at least one element.
        /// </summary>
        private List<string> extras;
        /// <summary>
        /// Set only at the end of Loaded, so rdexcel_Checked does nothing if the radio button is
        /// checked before the control has loaded.
        /// </summary>
        private bool _cargado = false;

        /// <summary>
        /// Empty means no printer. The PDF worker then leaves the generator's printer unset, and
        /// mostrar reports a PDF export rather than a print.
        /// </summary>
        private String impresora = "";
        private String ruta = "";
        private BackgroundWorker ExportarExcel = new BackgroundWorker();
        private BackgroundWorker ExportarPDF = new BackgroundWorker();

        /// <summary>
        /// True only when the orientation combo's entry at index 1 is selected; it is passed
        /// straight to Reportes.Generar.
        /// </summary>
        private bool land = false;
        private List<Columna> columnassel = new List<Columna>();
        private List<int> indices = new List<int>();

        /// <summary>
        /// Rebuilt on every click from datos with only the checked columns, and read by both
        /// workers.
        /// </summary>
        private DataTable dtFiltrado = null;
        public Exportacion(List<Columna> columnas, DataTable datos, List<String> extras)
        {
            InitializeComponent();

            this.columnas = columnas;
            this.datos = datos;
            this.extras = extras;

            // The completion handlers run on the UI thread because the workers are started from
            // it, which is why they can touch cargalista directly.
            ExportarExcel.DoWork += Cargar_ExcelProceso;
            ExportarExcel.RunWorkerCompleted += Cargar_ExcelFin;

            ExportarPDF.DoWork += Cargar_PDFProceso;
            ExportarPDF.RunWorkerCompleted += Cargar_PDFFin;

        }

        private void Cargar_ExcelProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and reads fields set by btgenerar_Click just before
            // RunWorkerAsync; the IsBusy check there keeps them from changing mid-run.
            ReporteExcel revalles = new ReporteExcel();
            revalles.columnas = columnassel;
            revalles.extras = extras;
            revalles.datos = dtFiltrado;
            revalles.ruta = ruta;
            revalles.Generar();
        }

        private void Cargar_ExcelFin(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown by Generar arrives here as e.Error, so the loader is hidden and
            // no success dialog is shown.
            if (e.Error != null)
            {
                cargalista.Visibility = Visibility.Hidden;
                MessageBox.Show(e.Error.Message);
                return;
            }
            mostrar(1);
        }
        private void Cargar_PDFProceso(object sender, DoWorkEventArgs e)
        {
            Reportes rvalles = new Reportes();
            rvalles.columnas = columnassel;
            rvalles.detalles = extras;
            rvalles.elementos = dtFiltrado;

            // For a plain PDF export impresora is empty, and the generator's own printer value is
            // left untouched.
            if (!impresora.Equals(""))
            {
                rvalles.impresora = impresora;
            }


            rvalles.Generar(land);
        }

        private void Cargar_PDFFin(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                cargalista.Visibility = Visibility.Hidden;
                MessageBox.Show(e.Error.Message);
                return;
            }
            mostrar(2);
        }

        /// <summary>
        /// t is 1 for the Excel worker and 2 for the PDF worker. For example, t 2 with a printer
        /// name set gives the print message, t 2 with an empty name gives the PDF message, and any
        /// other t gives the Excel message.
        /// </summary>
        private async void mostrar(int t)
        {
            cargalista.Visibility = Visibility.Hidden;
            String men = "Excel Exportado";

            if (t == 2)
            {
                if (!impresora.Equals(""))
                {
                    men = "Impresion Exitosa";
                }
                else
                {
                    men = "PDF Exportado Exitosamente";
                }
            }

            Mensaje mensaje = new Mensaje(1, men);
            // The dialog opens on the host named ExportarDialog, and the method returns once it
            // closes.
            await DialogHost.Show(mensaje, "ExportarDialog");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The loop variable shadows the impresora field; the field is not changed here.
            foreach (string impresora in PrinterSettings.InstalledPrinters)
            {
                cmbimpresoras.Items.Add(impresora);
            }

            try
            {
                // Slot 1 of the shared defaults is the one Impresora edits when built with tipo 2,
                // and element 0 is the printer name. A missing slot throws, is caught, and leaves
                // the combo text unset.
                List<String> precede = Var.impresorasprede[1];
                cmbimpresoras.Text = precede[0];

            }catch(Exception er)
            {

            }

            // One checkbox per column, in list order and checked by default; btgenerar_Click
            // relies on this order.
            foreach (Columna columna in columnas)
            {
                CheckBox ch = new CheckBox();
                ch.IsChecked = true;
                ch.Content = columna.Nombre;
                ch.FontSize = 20;
                CheckBoxAssist.SetCheckBoxSize(ch, 25);
                lista.Children.Add(ch);
            }

            // The printer and orientation controls start hidden; the radio button handlers show
            // the ones each mode uses.
            lbt1.Visibility = Visibility.Hidden;
            lbt2.Visibility = Visibility.Hidden;
            cmbimpresoras.Visibility = Visibility.Hidden;
            cmborientacion.Visibility = Visibility.Hidden;

            _cargado = true;
        }

        private void rdimprimir_Checked(object sender, RoutedEventArgs e)
        {
            lbt1.Visibility = Visibility.Visible;
            lbt2.Visibility = Visibility.Visible;
            cmbimpresoras.Visibility = Visibility.Visible;
            cmborientacion.Visibility = Visibility.Visible;
        }

        private void rdpdf_Checked(object sender, RoutedEventArgs e)
        {
            lbt1.Visibility = Visibility.Visible;
            lbt2.Visibility = Visibility.Hidden;
            cmbimpresoras.Visibility = Visibility.Hidden;
            cmborientacion.Visibility = Visibility.Visible;
        }

        private void rdexcel_Checked(object sender, RoutedEventArgs e)
        {
            if (!_cargado) return;

            lbt1.Visibility = Visibility.Hidden;
            lbt2.Visibility = Visibility.Hidden;
            cmbimpresoras.Visibility = Visibility.Hidden;
            cmborientacion.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The output mode is taken from the radio buttons. Excel first needs a save path, while
        /// PDF and print start the PDF worker at once.
        /// </summary>
        private void btgenerar_Click(object sender, RoutedEventArgs e)
        {
            if (ExportarExcel.IsBusy || ExportarPDF.IsBusy)
            {
                return;
            }
            // All selection state is reset on every click so nothing carries over from a previous
            // export.
            columnassel.Clear();
            indices.Clear();
            impresora = "";
            ruta = "";
            land = false;
            if (cmborientacion.SelectedIndex == 1)
            {
                land = true;
            }
            // The cast assumes lista holds only the checkboxes added in Loaded.
            for (int i = 0; i < lista.Children.Count; i++)
            {
                CheckBox ch = (CheckBox)lista.Children[i];
                if (ch.IsChecked == true)
                {
                    columnassel.Add(columnas[i]);
                    indices.Add(i);
                }

            }
            // For example, with columns A, B and C and only A and C checked, indices is [0, 2] and
            // the new table has the two columns A and C.
            dtFiltrado = FiltrarColumnas(datos, indices);
            if (rdexcel.IsChecked == true)
            {
                String nombre = extras[0];
                // Slashes are removed from the suggested name because they are path separators.
                nombre = nombre.Replace("/", "");

                var saveFileDialog = new SaveFileDialog
                {
                    FileName = nombre,
                    Filter = "Archivo de Excel (*.xlsx)|*.xlsx",
                    FilterIndex = 2,
                    RestoreDirectory = true
                };
                // If the dialog is cancelled, no worker starts and the loader stays hidden.
                if (saveFileDialog.ShowDialog() == true)
                {
                    cargalista.Visibility = Visibility.Visible;
                    ruta = saveFileDialog.FileName;
                    ExportarExcel.RunWorkerAsync();
                }

            }
            if (rdpdf.IsChecked == true)
            {
                cargalista.Visibility = Visibility.Visible;
                // RunWorkerAsync throws if the same worker is still busy, so a second click during
                // an export is ignored at the start of this handler.
                ExportarPDF.RunWorkerAsync();
            }


            // Printing reuses the PDF worker; the only difference is that impresora is set, and
            // the worker passes it on.
            if (rdimprimir.IsChecked == true)
            {
                cargalista.Visibility = Visibility.Visible;
                impresora = cmbimpresoras.Text;
                ExportarPDF.RunWorkerAsync();
            }

        }
        /// <summary>
        /// Writes the table to the console as left-aligned, 20-character cells. For example, 3
        /// columns give a separator of 60 dashes. A null table or one without columns prints a
        /// warning and returns.
        /// </summary>
        public static void MostrarDataTable(DataTable tabla)
        {
            if (tabla == null || tabla.Columns.Count == 0)
            {
                Console.WriteLine("⚠️ El DataTable está vacío o no tiene columnas.");
                return;
            }

            // Mostrar encabezados
            foreach (DataColumn col in tabla.Columns)
            {
                Console.Write($"{col.ColumnName,-20}"); // 20 espacios de ancho
            }
            Console.WriteLine();

            // Línea separadora
            Console.WriteLine(new string('-', tabla.Columns.Count * 20));

            // Mostrar filas
            foreach (DataRow row in tabla.Rows)
            {
                foreach (var item in row.ItemArray)
                {
                    Console.Write($"{item,-20}");
                }
                Console.WriteLine();
            }

            Console.WriteLine(new string('-', tabla.Columns.Count * 20));
            Console.WriteLine($"Total de filas: {tabla.Rows.Count}");
        }
        /// <summary>
        /// Copies every row but only the chosen columns, in the order of the index list, keeping
        /// names and types. Out-of-range indices are skipped, and the new column counter advances
        /// only for valid ones. For example, [0, 5] on a 3-column table gives one column holding
        /// column 0's values. An empty list gives a table with no columns but the same number of
        /// rows.
        /// </summary>
        public static DataTable FiltrarColumnas(DataTable original, List<int> indicesSeleccionados)
        {
            DataTable nuevaTabla = new DataTable();

            // Crear las columnas en el orden de los índices
            foreach (int i in indicesSeleccionados)
            {
                if (i >= 0 && i < original.Columns.Count)
                {
                    DataColumn col = original.Columns[i];
                    // Agregar la columna con su nombre y tipo originales
                    nuevaTabla.Columns.Add(col.ColumnName, col.DataType);
                }
            }

            // Copiar los datos fila por fila
            foreach (DataRow filaOriginal in original.Rows)
            {
                DataRow nuevaFila = nuevaTabla.NewRow();

                int indiceNuevaColumna = 0;
                foreach (int i in indicesSeleccionados)
                {
                    if (i >= 0 && i < original.Columns.Count)
                    {
                        nuevaFila[indiceNuevaColumna] = filaOriginal[i];
                        indiceNuevaColumna++;
                    }
                }

                nuevaTabla.Rows.Add(nuevaFila);
            }

            return nuevaTabla;
        }
    }
}
