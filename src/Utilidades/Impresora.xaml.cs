/*
 * Edits one slot of the shared printer defaults, which holds a printer name, a scale and a thermal
 * flag. The constructor maps tipo to a zero-based slot, Loaded fills the controls from that slot,
 * and the save button writes the slot back, persists the whole list through Conexion and closes
 * the RootDialog.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace SYNORIO.Utilidades
{
    /// <summary>
    /// Lógica de interacción para Impresora.xaml
    /// </summary>
    public partial class Impresora : UserControl
    {
        private Conexion bases = new Conexion();
        private int tip = 0;
        public Boolean update = false;
        public Impresora(int tipo)
        {
            InitializeComponent();
            // tipo is one-based; for example, tipo 2 edits slot 1, the slot Exportacion reads.
            tip = tipo - 1;
        }

        private void txtescala_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bases.bloqueoint(txtescala.Text, e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (string impresora in PrinterSettings.InstalledPrinters)
                {
                    cmbimpresoras.Items.Add(impresora);
                }
                // Element 0 is the printer name, element 1 the scale text, and element 2 is "1"
                // when thermal. A missing slot or element throws, and the controls not yet set
                // keep their defaults.
                List<String> precede = Var.impresorasprede[tip];
                cmbimpresoras.Text = precede[0];
                txtescala.Text = precede[1];
                String te = precede[2];
                if (te.Equals("1"))
                {
                    stermica.IsChecked = true;
                }

            }
            catch (Exception er)
            {

            }
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int op = 0;
                if (stermica.IsChecked == true)
                {
                    op = 1;
                }
                // The thermal flag is stored as "1" or "0", matching the check in Loaded.
                List<String> precede = new List<String>() { cmbimpresoras.Text, txtescala.Text, op.ToString() };
                Var.impresorasprede[tip] = precede;

                // The whole list is persisted, not just this slot; on an exception the message is
                // shown and the dialog stays open.
                bases.actualizarimpresoras(Var.impresorasprede);

                DialogHost.CloseDialogCommand.Execute("RootDialog", btcerrar);


            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

        }
    }
}
