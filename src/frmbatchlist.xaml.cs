/*
 * Lists the chemist's claim batches from the API in a grid. Each row's Open button reads that
 * row's batch ID and date and passes them to frmScriptsInBatch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using MelvaZo;
using System.Windows.Media.Animation;
using System.Web;
using Newtonsoft.Json;
using RestSharp;
using System.Text.Json;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmBatchList.xaml
    /// </summary>
    public partial class frmBatchList : Window
    {
        zephyrResponseDataList pageData;

        public frmBatchList()
        {
            InitializeComponent();
            loadData();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void loadData()
        {
            string retdata = Utility.callZephyrAPI(Method.Get, "lists/getChemistBatches/");
            pageData = JsonConvert.DeserializeObject<zephyrResponseDataList>(retdata);
            this.DataContext = pageData;
            // IsLoaded is false while the constructor runs, so an empty list closes the window
            // only on a reload after it has been shown.
            if (this.IsLoaded)
                if (pageData.batches.Count == 0)
                    this.Close();
        }

        private void openPatientDetails(object sender, RoutedEventArgs e)
        {
            // Takes the clicked button's row, then the text of column 0 (Batch ID) and column
            // 1 (Batch Date); Convert.ToInt32 throws if the ID text is not an integer.
            DataGridRow row = DataGridRow.GetRowContainingElement((FrameworkElement)sender);
            DataGridCell batchIDCell = (DataGridCell)gridPatientList.Columns[0].GetCellContent(row).Parent;
            DataGridCell batchDateCell = (DataGridCell)gridPatientList.Columns[1].GetCellContent(row).Parent;
            TextBlock batchIDText = (TextBlock)batchIDCell.Content;
            TextBlock batchDateText = (TextBlock)batchDateCell.Content;
            int batchID = Convert.ToInt32(batchIDText.Text);
            string batchDate = batchDateText.Text;
            frmScriptsInBatch batchScripts = new frmScriptsInBatch(batchID, batchDate);
            // The list closes first, then the batch's scripts open as a dialog.
            this.Close();
            batchScripts.ShowDialog();
        }

    }
}
