/*
 * Lists the required scripts in a grid and prints the gridPrint area in landscape.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Printing;

namespace MelvaZo
{
    public partial class frmScriptRequirements : Window
    {   

        public frmScriptRequirements(List<zephyrScriptData> requiredScripts)
        {
            InitializeComponent();
            gridPatientList.ItemsSource = requiredScripts;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are collapsed for the print and made visible again afterwards, which
            // keeps them out of the printed image if they lie inside gridPrint.
            btnClose.Visibility = Visibility.Collapsed;
            btnPrint.Visibility = Visibility.Collapsed;

            // PrintVisual is called without ShowDialog, so the user is not offered a printer
            // choice.
            PrintDialog pd = new PrintDialog();
            pd.PrintTicket.PageOrientation = PageOrientation.Landscape;
            pd.PrintVisual(this.gridPrint, "ScriptList");

            btnClose.Visibility = Visibility.Visible;
            btnPrint.Visibility = Visibility.Visible;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
