/*
 * Shows and edits one patient's claim record fetched by claim ID. The constructor also fills the
 * insurer, employer and lawyer combo lists, each with its own blocking API call. The patient
 * object is the DataContext, so text box edits flow into it, and Save posts the whole object back.
 * The top strip shows a Sync button or a connected label depending on whether the record has a
 * dispenseID, and syncing reloads the record so the strip updates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using System.Security.Cryptography;
using MelvaZo;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using RestSharp;
using System.Text.Json;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmPatientDetails.xaml
    /// </summary>
    public partial class frmPatientDetails : Window
    {
        /// <summary>
        /// Claim ID the window was opened for; used both to fetch the record and to hide it.
        /// </summary>
        int claimID;
        List<InsCompList> insCompData;
        List<lawyerList> lawyerData;
        List<EmployerList> employerData;
        zephyrPatientData pageData;


        public frmPatientDetails(int _claimID)
        {
            this.claimID = _claimID;
            InitializeComponent();
            loadData();
            bindCmbInsComps();
            bindCmbEmployers();
            bindLawyers();
        }
        private void loadData()
        {
            string retdata = Utility.callZephyrAPI(Method.Get, "customers/getCustomerData/", true, this.claimID.ToString());
            zephyrResponseDataList resp = JsonConvert.DeserializeObject<zephyrResponseDataList>(retdata);
            // Only the first patient in the reply is used.
            pageData = resp.patients[0];
            this.DataContext = pageData;
            // The sync panel and the connected label share one grid cell, so exactly one is shown;
            // a null dispenseID means the record is not yet connected.
            if (pageData.dispenseID == null)
            {
                stkSync.Visibility = System.Windows.Visibility.Visible;
                txtDispenseConnected.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                stkSync.Visibility = System.Windows.Visibility.Hidden;
                txtDispenseConnected.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bindCmbInsComps()
        {
            string retdata = Utility.callZephyrAPI(Method.Get, "comboData/InsComps");

            zephyrResponseDataList resp = JsonConvert.DeserializeObject<zephyrResponseDataList>(retdata);
            insCompData = resp.inscomps;
            cmbInsComps.ItemsSource = insCompData;
        }

        private void bindCmbEmployers()
        {
            string retdata = Utility.callZephyrAPI(Method.Get, "comboData/EmployerData");

            zephyrResponseDataList resp = JsonConvert.DeserializeObject<zephyrResponseDataList>(retdata);
            employerData = resp.employers;
            cmbEmployers.ItemsSource = employerData;
        }
        private void bindLawyers()
        {
            string retdata = Utility.callZephyrAPI(Method.Get, "comboData/LawyerData");

            zephyrResponseDataList resp = JsonConvert.DeserializeObject<zephyrResponseDataList>(retdata);
            lawyerData = resp.lawyers;
            cmbLawyers.ItemsSource = lawyerData;
        }

        private void btnSaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            string dateofinjury = txtDOI.Text;
            // Text that is no date, such as 32/13/20, stops the save; an empty box leaves
            // DateOfInjury as the binding set it.
            if (!string.IsNullOrEmpty(dateofinjury))
            {
                if (!DateTime.TryParse(dateofinjury, out DateTime injuryDate)) return;
                pageData.DateOfInjury = Utility.convertDateToMysqlString(injuryDate);
            }

            // Serialises the whole record as indented JSON, including the edits pushed in by the
            // bindings; the window closes once the post returns.
            string data = JsonConvert.SerializeObject(this.pageData, Newtonsoft.Json.Formatting.Indented);
            Utility.callZephyrAPI(Method.Post, "customers/updateCustomerV116/", true, "", data);
            this.Close();
        }

        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            new frmDispenseSync(pageData).ShowDialog();
            // Reloads after the sync dialog closes so that a new dispenseID swaps the strip.
            loadData();
        }

        private void btnHidePatient_Click(object sender, RoutedEventArgs e)
        {
            string retdata = Utility.callZephyrAPI(Method.Post, "customers/deactivateCustomer/", true, claimID.ToString());
            zephyrResponseDataList resp = JsonConvert.DeserializeObject<zephyrResponseDataList>(retdata);
            // On failure the window stays open so the user can try again.
            if (resp.Result)
            {
                msgBox.Show(this, "Patient has been hidden");
                this.Close();
            }
            else
                msgBox.Show(this, "Patient could not be hidden at this time.");
        }

    }
}
