/*
 * Shows the scripts on one statement. It fetches them from lists/getScriptsInStatement using the
 * statement ID and binds them through the DataContext, the same way the batch window does.
 */
using Newtonsoft.Json;
using RestSharp;
using System.Windows;
using System.Windows.Controls;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmScriptsInStatement.xaml
    /// </summary>
    public partial class frmScriptsInStatement : Window
    {
        int statementID;

        public frmScriptsInStatement(int _statementID)
        {
            this.statementID = _statementID;
            this.InitializeComponent();

            // The title shows the raw statement ID rather than a date.
            txtTitle.Text = "Statement Details: " + _statementID.ToString();




            loadData();

        }



        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void loadData()
        {
            var scriptsInStatement = JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Get, "lists/getScriptsInStatement/", true, this.statementID.ToString(), "", ""));


            this.DataContext = scriptsInStatement;
            // IsLoaded is false during construction, so an empty statement loaded from the
            // constructor keeps the window open instead of closing it.
            if (this.IsLoaded)
            {
                if (scriptsInStatement.scripts.Count == 0)
                {
                    this.Close();
                }
            }
        }
       
    }
}
