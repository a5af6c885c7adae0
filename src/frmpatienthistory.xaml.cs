/*
 * Shows a patient's dispensed scripts, fetched by claim ID and filtered by a status combo into
 * all, paid or unpaid. The full list is kept in scripts, and filterList rebuilds the grid's source
 * from it whenever the combo changes or the data reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Newtonsoft.Json;
using RestSharp;
using System.Text.Json;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmPatientHistory.xaml
    /// </summary>
    public partial class frmPatientHistory : Window
    {
        /// <summary>
        /// Starts as an empty list because filling the combo selects index 0, which runs filterList
        /// before loadData has run.
        /// </summary>
        List<zephyrScriptData> scripts = new List<zephyrScriptData>();
        private int claimID;

        public frmPatientHistory(int _claimID)
        {
            this.claimID = _claimID;
            InitializeComponent();
            // The combo must be filled before loadData, since filterList casts the selected item
            // and reads its Id.
            bindCmbStatus();
            loadData();
            if (scripts.Count != 0)
                this.txtTitle.Text = "Patient History:" + scripts[0].FirstName + " " + scripts[0].LastName;
            else
                msgBox.Show(this, "No History for this patient", MessageBoxButton.OK);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void filterList()
        {
            ComboboxValue cmbVal = (ComboboxValue)cmbActive.SelectedItem;
            List<zephyrScriptData> list = new List<zephyrScriptData>();
            // Id is the string set in bindCmbStatus, and a script counts as paid when its
            // PaymentID is non-null; with PaymentIDs 5, null and 7, Paid shows two rows and Unpaid
            // shows one.
            switch (Convert.ToInt32(cmbVal.Id))
            {
                case 0:
                    //all
                    list = scripts;
                    break;
                case 1:
                    //paid
                    list = scripts.Where(s => s.PaymentID != null).ToList();
                    break;
                case 2:
                    //unpaid
                    list = scripts.Where(s => s.PaymentID == null).ToList();
                    break;
            }
            gridPatientList.ItemsSource = list;
        }
        private void loadData()
        {
            string retdata = Utility.callZephyrAPI(Method.Get, "lists/getPatientHistory/", true, claimID.ToString());
            zephyrResponseDataList resp = JsonConvert.DeserializeObject<zephyrResponseDataList>(retdata);
            scripts = resp.scripts;
            this.filterList();
            // Closes on an empty list only for a reload after the window has been shown; at
            // construction, the constructor's message covers that case.
            if (this.IsLoaded)
                if (resp.scripts.Count == 0)
                    this.Close();
        }
        private void cmbActive_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.filterList();
        }
        private void bindCmbStatus()
        {
            cmbActive.Items.Add(new ComboboxValue("0", "All"));
            cmbActive.Items.Add(new ComboboxValue("1", "Paid"));
            cmbActive.Items.Add(new ComboboxValue("2", "Unpaid"));
            cmbActive.SelectedIndex = 0;
        }
    }
}
