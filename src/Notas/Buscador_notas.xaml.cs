/*
 * Searches notes by the text typed when Enter is pressed, and lets the user pick one result by
 * double-clicking it. The search URL goes to a BackgroundWorker, whose DoWork reads it through
 * Conexion off the UI thread. The completion handler runs back on the UI thread, deserializes the
 * JSON into de and mirrors each item as one row of grd1. The double-click handler depends on de
 * and grd1 keeping the same order, and leaves the chosen item in the public facturasel field.
 */
using Newtonsoft.Json;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SYNORIO.Entidades;
using SYNORIO.Utilidades;

namespace SYNORIO.Notas
{
    public partial class Buscador_notas : UserControl
    {
        Conexion bases = new Conexion();
        BackgroundWorker CargarB = new BackgroundWorker();
        string prefijo = "notas/";
        /// <summary>
        /// Replaced on each successful search, and row i of grd1 always corresponds to de[i].
        /// </summary>
        List<N_Facturas> de;
        /// <summary>
        /// Starts as an empty N_Facturas, so reading it when no row was chosen gives that empty
        /// instance, not null.
        /// </summary>
        public N_Facturas facturasel = new N_Facturas();
        CargaPendiente pendiente = new CargaPendiente();

        /// <summary>
        /// The columns are untyped, and the Guid column is filled with each item's Autorizacion
        /// value.
        /// </summary>
        private DataTable grd1 = new DataTable();
        public Buscador_notas()
        {
            InitializeComponent();
            grd1.Columns.Add("Nit");
            grd1.Columns.Add("Cliente");
            grd1.Columns.Add("Fecha");
            grd1.Columns.Add("Monto");
            grd1.Columns.Add("Guid");
            grid1.ItemsSource = grd1.DefaultView;
            CargarB.DoWork += Cargar_BProceso;
            CargarB.RunWorkerCompleted += Cargar_BFin;
        }

        private void txtbusqueda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                // Blank or whitespace-only text starts no search and leaves the current rows in
                // place.
                if (!txtbusqueda.Text.Trim().Equals(""))
                {
                    try
                    {
                        cargalista.Visibility = Visibility.Visible;
                        grd1.Rows.Clear();
                        // A search made while an earlier one is still running is kept and started
                        // when that one finishes; its rows are then discarded.
                        pendiente.Iniciar(CargarB, prefijo + "buscador.php?cadena=" + Uri.EscapeDataString(txtbusqueda.Text));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void grid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The underlying table row index maps straight into de because rows are added in the
                // same order as the list. A double-click with no selection throws and is
                // swallowed.
                facturasel = de[grd1.Rows.IndexOf(((DataRowView)grid1.SelectedItem).Row)];
                DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);
            }
            catch (Exception)
            {
            }

        }


        private void Cargar_BProceso(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so it uses only the URL argument and touches no control.
            Reader tem = bases.leer((String)e.Argument);
            e.Result = tem;
        }
        private void Cargar_BFin(object sender, RunWorkerCompletedEventArgs e)
        {
            if (pendiente.Relanzar(CargarB))
            {
                return;
            }
            try
            {
                // If DoWork threw, reading Result throws a TargetInvocationException, and the
                // catch below then shows e.Error's message instead.
                Reader tem = (Reader)e.Result;
                if (tem.Estado)
                {
                    // A JSON null gives a null list, and the Count access then fails into the
                    // catch.
                    de = JsonConvert.DeserializeObject<List<N_Facturas>>(tem.Data);

                    for (int i = 0; i < de.Count; i++)
                    {
                        grd1.Rows.Add(new object[] { de[i].Nit, de[i].Nombre, de[i].Fecha, de[i].monto, de[i].Autorizacion });
                    }
                    cargalista.Visibility = Visibility.Hidden;
                }
                else
                {
                    // A read whose Estado is false hides the loader without any message and leaves
                    // the grid empty.
                    cargalista.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception ex)
            {
                cargalista.Visibility = Visibility.Hidden;
                MessageBox.Show(e.Error != null ? e.Error.Message : ex.Message);
            }
        }

    }
}
