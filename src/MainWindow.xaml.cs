/*
 * The main menu window. On construction it tests the saved dispense system's connection through
 * Utility.checkCon, which sets dispenseDetails.dispenseConnected. Each button opens one list or
 * settings window with ShowDialog, so the menu waits until that window closes.
 */
using System.Windows;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Tests the saved dispense connection before any dispense query is made.
            Utility.checkCon();
        }

        private void btnPatientList_Click(object sender, RoutedEventArgs e)
        {
            new frmPatientList().ShowDialog();
        }

        private void btnImportScripts_Click(object sender, RoutedEventArgs e)
        {
            // Utility.checkPatientList calls the claims service and blocks until it replies, and
            // it runs before the import window is built, so the menu stalls for that time.
            new frmPatientsToImportList(Utility.checkPatientList()).ShowDialog();
        }

        private void btnBatchList_Click(object sender, RoutedEventArgs e)
        {
            new frmBatchList().ShowDialog();
        }

        private void btnStatementList_Click(object sender, RoutedEventArgs e)
        {
            new frmStatementList().ShowDialog();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            new frmSettings().ShowDialog();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
