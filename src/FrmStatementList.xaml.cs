/*
 * Lists every statement returned by lists/getStatementList. A button in each row opens the scripts
 * of that row's statement in a frmScriptsInStatement window.
 */
using Newtonsoft.Json;
using RestSharp;

using System;
using System.Windows;
using System.Windows.Controls;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmStatementList.xaml
    /// </summary>
    public partial class frmStatementList : Window
    {
        public frmStatementList()
        {
            this.InitializeComponent();
            

            loadData();

        }

       

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void loadData()
        {
            var statementListData = JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Get, "lists/getStatementList/", true, "", "", ""));

            this.DataContext = statementListData;
            // As in the script windows, IsLoaded is false during construction, so an empty list
            // loaded from the constructor leaves the window open.
            if (this.IsLoaded)
            {
                if (statementListData.statements.Count == 0)
                {
                    this.Close();
                }
            }
        }
        private void openPatientDetails(object sender, RoutedEventArgs e)
        {
            
            DataGridRow row = DataGridRow.GetRowContainingElement((FrameworkElement)sender);
            // The statement ID is read from the text of the first column in the clicked button's
            // row. That column must keep holding a value that Convert.ToInt32 can parse.
            string statementID = ((TextBlock)((DataGridCell)gridPatientList.Columns[0].GetCellContent(row).Parent).Content).Text;
            frmScriptsInStatement statementDetails = new frmScriptsInStatement(Convert.ToInt32(statementID));
            
            
            // This list closes before the statement window is shown modally, so closing that
            // window does not return here.
            this.Close();
            statementDetails.ShowDialog();
        }
    }
}
