/*
 * Shows the scripts in one batch. It fetches them from the lists/getScriptsInBatch endpoint using
 * the batch ID and binds the result through the window's DataContext. The constructor stores the
 * ID before loading so that the request can send it. A button in each grid row opens the patient
 * details for that row's claim and closes this window first.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmScriptsInBatch.xaml
    /// </summary>
    public partial class frmScriptsInBatch : Window
    {
        int batchID;

        public frmScriptsInBatch(int _batchID, string batchDate)
        {
            // batchID has to be set before loadData runs, because loadData sends it as the request
            // parameter.
            this.batchID = _batchID;
            this.InitializeComponent();
            
            txtTitle.Text = "Script Batch Details: " + batchDate;


            

            loadData();

        }

       

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void loadData()
        {
            // The whole response is bound and not just its scripts list, so the XAML bindings
            // resolve against zephyrResponseDataList.
            var scriptsInBatch = JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Get, "lists/getScriptsInBatch/", true, this.batchID.ToString(), "", ""));

            
            this.DataContext = scriptsInBatch;
            // IsLoaded is still false while the constructor runs, so an empty batch found there
            // leaves the window open with an empty grid. The close only applies when this runs
            // after the window has loaded.
            if (this.IsLoaded)
            {
                if (scriptsInBatch.scripts.Count == 0)
                {
                    this.Close();
                }
            }
        }
        private void openPatientDetails(object sender, RoutedEventArgs e)
        {
            
            // The claim ID is read from the text of the first column of the clicked button's row, so
            // that column must keep holding the ID and must convert cleanly with Convert.ToInt32.
            DataGridRow row = DataGridRow.GetRowContainingElement((FrameworkElement)sender);
            string claimID = ((TextBlock)((DataGridCell)gridPatientList.Columns[0].GetCellContent(row).Parent).Content).Text;
            frmPatientDetails patientDetails = new frmPatientDetails(Convert.ToInt32(claimID));
            
            
            // The batch window closes before the details dialog opens modally, so when that dialog
            // is dismissed there is no batch window to return to.
            this.Close();
            patientDetails.ShowDialog();
        }

        private void cmbCategory_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void btnClearCat_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
