/*
 * Shows patients fetched from the Zephyr lists API in a grid filtered by a status combo, and runs
 * background jobs that link those patients to records in an external dispense system. loadData
 * refreshes pageData, shows the sync button only when some patient lacks a dispenseID, and
 * reapplies the filter through updateCombo. The sync and re-import buttons put a new
 * BackgroundWorker into the shared worker field and hand syncData or reimportData to
 * Utility.progressBar. Those handlers pick a per-system routine from dispenseDetails.dispenseType,
 * report progress through worker and post results back to Zephyr. Row buttons open detail or
 * history dialogs for the row's ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RestSharp;
using Newtonsoft.Json;

namespace MelvaZo
{
    public partial class frmPatientList : Window
    {
        /// <summary>
        /// Full unfiltered patient list from the last loadData call; the grid shows a filtered view
        /// over it, while reimportData walks all of it regardless of the filter.
        /// </summary>
        private List<zephyrPatientData> pageData = new List<zephyrPatientData>();
        /// <summary>
        /// True when at least one loaded patient has no dispenseID; it only drives the sync
        /// button's visibility.
        /// </summary>
        private bool needSync = false;
        /// <summary>
        /// Shared with the sync routines and reimportData, which call worker.ReportProgress, so it
        /// must be assigned before Utility.progressBar starts the job.
        /// </summary>
        private BackgroundWorker worker;
        private frmProgress pd;
        public frmPatientList()
        {
            InitializeComponent();
            // loadData runs before the combo has items, so updateCombo falls back to the Active
            // filter; IsLoaded is still false here, so an empty list does not close the window
            // during construction.
            loadData();
            bindCmbStatus();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bindCmbStatus()
        {
            // The Id strings are what updateCombo switches on; changing them means changing the
            // cases there as well.
            cmbActive.Items.Add(new ComboboxValue("0", "Active"));
            cmbActive.Items.Add(new ComboboxValue("1", "Inactive"));
            cmbActive.Items.Add(new ComboboxValue("2", "Archived"));
        }

        private void loadData()
        {
            string response = Utility.callZephyrAPI(Method.Get, "lists/getZephyrPatientList/");
            zephyrResponseDataList dataResponse = JsonConvert.DeserializeObject<zephyrResponseDataList>(response);
            pageData = dataResponse.patients;

            needSync = false;
            // Stops at the first patient with a null or empty dispenseID, since one such patient
            // is enough to show the sync button.
            foreach (zephyrPatientData patient in pageData)
            {
                if (string.IsNullOrEmpty(patient.dispenseID))
                {
                    needSync = true;
                    break;
                }
            }

            if (needSync)
            {
                btnSYNC.Visibility = Visibility.Visible;
            } else
            {
                btnSYNC.Visibility = Visibility.Collapsed;
            }

            updateCombo();
            // A reload that returns no patients closes a window that is already shown.
            if (this.IsLoaded && pageData.Count == 0)
            {
                this.Close();
            }
        }

        private void openPatientDetails(object sender, RoutedEventArgs e)
        {
            // The ID is read from the visible cell of column 0 of the clicked button's row.
            // Reordering the columns so that the customer ID is no longer first would change which
            // value is parsed.
            DataGridRow row = DataGridRow.GetRowContainingElement((FrameworkElement)sender);

            TextBlock dataSource = (gridPatientList.Columns[0].GetCellContent(row).Parent as DataGridCell).Content as TextBlock;
            // Convert.ToInt32 throws if the cell text is not a whole number, so column 0 must hold
            // the numeric ID.
            int dataID = Convert.ToInt32(dataSource.Text);

            new frmPatientDetails(dataID).ShowDialog();
            // Reloads after the modal dialog closes so that edits made there appear in the list
            // and the sync button state is recomputed.
            loadData();
            updateCombo();
        }

        private void updateCombo() 
        {
            // With nothing selected, the filter behaves as Active.
            string dataComboBox = "0";
            if (cmbActive.SelectedItem != null)
            {
                dataComboBox = ((ComboboxValue)cmbActive.SelectedItem).Id;
            } 

            // A fresh view over the current pageData is built on each call, so a reload in
            // loadData is picked up and the previous filter is discarded.
            ICollectionView patientListView = new CollectionViewSource() { Source = pageData }.View;
            int isArchived = 0;
            bool isActive = true;
            // Maps the selected Id to the pair that the filter checks: "0" and "3" give
            // activeClaim true with archive 0, "1" gives activeClaim false with archive 0, and "2"
            // gives activeClaim false with archive -1. An Id not listed keeps the defaults of true
            // and 0.
            switch (dataComboBox)
            {
                case "0":
                    isActive = true;
                    isArchived = 0;
                    break;
                case "1":
                    isActive = false;
                    isArchived = 0;
                    break;
                case "2":
                    isActive = false;
                    isArchived = -1;
                    break;
                case "3":
                    isActive = true;
                    isArchived = 0;
                    break;
            }

            // A patient is shown only when both fields match, so a patient with activeClaim true
            // and archive -1 appears under none of the three combo entries.
            patientListView.Filter = delegate (object item)
            { 
               return ((zephyrPatientData)item).activeClaim.Equals(isActive) && ((zephyrPatientData)item).archive.Equals(isArchived) ; 
            };
            gridPatientList.ItemsSource = patientListView;
        }

        private void cmbActive_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateCombo();
        }

        /// <summary>
        /// Passed to Utility.progressBar as the DoWork handler, so UI work such as the message box
        /// is marshalled through the dispatcher.
        /// </summary>
        private void syncData(object sender, DoWorkEventArgs e)
        {
            // Asks Zephyr for the patients still to be matched rather than using pageData, so the
            // sync covers whatever that endpoint returns.
            string responseList = Utility.callZephyrAPI(Method.Get, "lists/activePatientsToMatch/");
            zephyrResponseDataList responseData = JsonConvert.DeserializeObject<zephyrResponseDataList>(responseList);

            List<zephyrPatientData> pxDataList = responseData.patients;

            if (pxDataList.Count == 0) {
                Application.Current.Dispatcher.Invoke(new Action(() => msgBox.Show(this, "No Patients to match")));
                return;
            }
            // dispenseType selects the routine: 1 syncWithPosworks, 2 syncWithMinfos, 3
            // syncWithZDispense, 4 syncWithCorum. Any other value does nothing and shows no
            // message.
            switch (dispenseDetails.dispenseType)
            {
                case 1:
                    syncWithPosworks(pxDataList);
                    break;
                case 2:
                    syncWithMinfos(pxDataList);
                    break;
                case 3:
                    syncWithZDispense(pxDataList);
                    break;
                case 4:
                    syncWithCorum(pxDataList);
                    break;
            }
        }
        private void btnSYNC_Click(object sender, RoutedEventArgs e)
        {
            // Both notices are modal and are shown before the worker is created.
            msgBox.Show(this, "This will now search for all patients on Zephyr by their First Name, Last Name AND ADDRESS. ");
            msgBox.Show(this, "If all 3 are identical to Zephyr, you will have to manually sync them.");

            // A fresh worker and progress window are made for each run, and the sync routines
            // reach this worker through the field.
            worker = new BackgroundWorker();
            pd = new frmProgress();
            Utility.progressBar(worker, pd, new DoWorkEventHandler(syncData));
            // Reloads the list afterwards so newly linked patients carry a dispenseID and the sync
            // button can hide.
            loadData();
            updateCombo();
        }

        /// <summary>
        /// Looks up each patient by lower-cased name and address and links the patient only when
        /// exactly one customer comes back; zero or several hits leave the patient unmatched.
        /// </summary>
        private void syncWithMinfos(List<zephyrPatientData> pxDataList)
        {
            int countPatientsMatched = 0;
            worker.ReportProgress(0, "Searching Active Patients");
            var count = pxDataList.Count;
            int percent = 0;
            decimal progress = 0;
            foreach (zephyrPatientData patient in pxDataList)
            {
                percent += 1;
                // percent counts the patients processed so far, and decimal division keeps the
                // fraction. For example, 3 of 8 gives 37.5, which the int cast reports as 37,
                // whereas integer division would give 0.
                progress = (decimal)percent / count * 100;

                int customerId = patient.CustomerID;
                // Names are trimmed and lower-cased, but the address is only lower-cased, so
                // surrounding spaces in the address are sent as they are.
                string firstName = patient.FirstName.Trim().ToLower();
                string lastName = patient.LastName.Trim().ToLower();
                string custAddress = patient.Address.ToLower();
                var (resultMN, statusMN) = minfosAPI.createTaskDetails("getCustomerSearchWithAddress", null, firstName, lastName, "", custAddress);
                MinfosResponse dataResponse = JsonConvert.DeserializeObject<MinfosResponse>(resultMN);
                var dataList = dataResponse.SEnvelope.SBody.SearchForCustomersByNameResponse.SearchForCustomersByNameResult.ACustomerIdentifier;
                // A null list means the search found nothing, and the patient is then skipped
                // without a progress report.
                if (dataList != null)
                {
                    if (dataList.Count == 1)
                    {
                        // Progress is reported only for patients with a single hit, so the bar can
                        // stay still across a run of unmatched patients.
                        worker.ReportProgress((int)progress, patient.FirstName + " " + patient.LastName);
                        string dispenseID = dataList[0].ACode.ToString();
                        string encPatient = JsonConvert.SerializeObject(new zephyrPatientData
                        {
                            CustomerID = customerId,
                            dispenseID = dispenseID
                        }, Newtonsoft.Json.Formatting.Indented);

                        // Stores the dispense ID on the Zephyr customer first, then copies the
                        // dispense system's details across.
                        string response = Utility.callZephyrAPI(Method.Post, "customers/updateCustomerDispenseID/", true, "", encPatient);
                        zephyrResponseDataList dataResponseID = JsonConvert.DeserializeObject<zephyrResponseDataList>(response);
                        //Get Customer Data
                        zephyrPatientData dispensePatientData = minfosAPI.getCustomerData(dispenseID);

                        // A patient counts as matched only if the Zephyr update reports Result
                        // true and updateCustomerInfoOnly also succeeds; the stored ID is not
                        // undone when the detail copy fails.
                        if (dataResponseID.Result && Utility.updateCustomerInfoOnly(dispensePatientData))
                        {
                            countPatientsMatched++;
                        }
                    }
                }
            }
            // Shown through the dispatcher because this code runs inside the worker.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                msgBox.Show(this, "Patients Matched: " + countPatientsMatched.ToString());
                return;
            }));
        }
        /// <summary>
        /// Searches by last name only, then compares the first name, last name and address of each
        /// result with the patient's, ignoring case and treating null fields as empty. Every result
        /// that matches all three is linked, so several identical records each trigger an update
        /// and each add to the count.
        /// </summary>
        private void syncWithZDispense(List<zephyrPatientData> pxDataList)
        {
            int countPatientsMatched = 0;
            worker.ReportProgress(0, "Searching Active Patients");
            var count = pxDataList.Count;
            int percent = 0;
            decimal progress = 0;
            foreach (zephyrPatientData patient in pxDataList)
            {
                percent += 1;
                progress = (decimal)percent / count * 100;

                int customerId = patient.CustomerID;
                string firstName = patient.FirstName.Trim().ToLower();
                string lastName = patient.LastName.Trim().ToLower();
                string custAddress = patient.Address.ToLower();
                // The keyword uses the original LastName, not the trimmed lower-case copy used for
                // the comparison.
                string resultZ = zDispenseAPI.callZAPI(Method.Get, "Client/Query?Keyword=" + patient.LastName);
                List<zDispensePatientData> dataResponse = JsonConvert.DeserializeObject<List<zDispensePatientData>>(resultZ);
                
                // Unlike syncWithMinfos, this reports progress for every patient.
                worker.ReportProgress((int)progress, patient.FirstName + " " + patient.LastName);
                foreach (var patientD in dataResponse)
                {
                    string clientFirstName;
                    string clientLastName;
                    string clientAddress;
                    if (patientD.FirstName == null) //*Patient First Name
                    {
                        clientFirstName = "";
                    }
                    else
                    {
                        clientFirstName = patientD.FirstName.ToLower();
                    }
                    if (patientD.LastName == null) //*PatientLast Name
                    {
                        clientLastName = "";

                    }
                    else
                    {
                        clientLastName = patientD.LastName.ToLower();
                    }
                    if (patientD.Address == null) //*PatientAddress
                    {
                        clientAddress = "";
                    }
                    else
                    {
                        clientAddress = patientD.Address.ToLower();
                    }
                    string dispenseID = patientD.id;
                    // Results are lower-cased but not trimmed, while the patient's names are
                    // trimmed, so a trailing space in a result's name prevents a match.
                    if (clientFirstName == firstName && clientLastName == lastName && clientAddress == custAddress)
                    {
                        string encPatient = JsonConvert.SerializeObject(new zephyrPatientData
                        {
                            CustomerID = customerId,
                            dispenseID = dispenseID
                        }, Newtonsoft.Json.Formatting.Indented);

                        string response = Utility.callZephyrAPI(Method.Post, "customers/updateCustomerDispenseID/", true, "", encPatient);
                        zephyrResponseDataList dataResponseID = JsonConvert.DeserializeObject<zephyrResponseDataList>(response);
                        //Get Customer Data
                        zephyrPatientData dispensePatientData = zDispenseAPI.getCustomerData(dispenseID);

                        if (dataResponseID.Result && Utility.updateCustomerInfoOnly(dispensePatientData))
                        {
                            countPatientsMatched++;
                        }
                    }
                }
            }
            Application.Current.Dispatcher.Invoke(new Action(() => {
                msgBox.Show(this, "Patients Matched: " + countPatientsMatched.ToString());
                return;
            }));
        }

        /// <summary>
        /// Relies on posworksAPI.searchExactCustomer for the name and address match and links the
        /// patient only when exactly one record is returned. No progress beyond the initial 0 is
        /// reported.
        /// </summary>
        private void syncWithPosworks(List<zephyrPatientData> pxDataList)
        {
            int countPatientsMatched = 0;
            worker.ReportProgress(0, "Searching Active Patients");
            var count = pxDataList.Count;
            int percent = 0;
            decimal progress = 0;
            foreach (zephyrPatientData patient in pxDataList)
            {
                percent += 1;
                progress = (decimal)percent / count * 100;

                int customerId = patient.CustomerID;
                string firstName = patient.FirstName.Trim().ToLower();
                string lastName = patient.LastName.Trim().ToLower();
                string custAddress = patient.Address.ToLower();
                List<posworksPatientData> decodedData = posworksAPI.searchExactCustomer(lastName, firstName, custAddress);
                
                if (decodedData.Count == 1)
                {
                    // The PatientID of the single result becomes the dispense ID.
                    string dispenseID = decodedData[0].PatientID;

                    string encPatient = JsonConvert.SerializeObject(new zephyrPatientData
                    {
                        CustomerID = customerId,
                        dispenseID = dispenseID
                    }, Newtonsoft.Json.Formatting.Indented);

                    string response = Utility.callZephyrAPI(Method.Post, "customers/updateCustomerDispenseID/", true, "", encPatient);
                    zephyrResponseDataList dataResponseID = JsonConvert.DeserializeObject<zephyrResponseDataList>(response);

                    //Get Customer Data
                    zephyrPatientData dispensePatientData = posworksAPI.getCustomerData(dispenseID);

                    if (dataResponseID.Result && Utility.updateCustomerInfoOnly(dispensePatientData))
                    {
                        countPatientsMatched++;
                    }
                }
            }
            Application.Current.Dispatcher.Invoke(new Action(() => {
                msgBox.Show(this, "Patients Matched: " + countPatientsMatched.ToString());
                return;
            }));
        }

        /// <summary>
        /// Same flow as syncWithPosworks but against corumAPI, with PersonID as the dispense ID.
        /// </summary>
        private void syncWithCorum(List<zephyrPatientData> pxDataList)
        {
            int countPatientsMatched = 0;
            worker.ReportProgress(0, "Searching Active Patients");
            var count = pxDataList.Count;
            int percent = 0;
            decimal progress = 0;
            foreach (zephyrPatientData patient in pxDataList)
            {
                percent += 1;
                progress = (decimal)percent / count * 100;

                int customerId = patient.CustomerID;
                string firstName = patient.FirstName.Trim().ToLower();
                string lastName = patient.LastName.Trim().ToLower();
                string custAddress = patient.Address.ToLower();
                List<corumPatientData> decodedData = corumAPI.searchExactCustomer(lastName, firstName, custAddress);

                if (decodedData.Count == 1)
                {
                    string dispenseID = decodedData[0].PersonID;

                    string encPatient = JsonConvert.SerializeObject(new zephyrPatientData
                    {
                        CustomerID = customerId,
                        dispenseID = dispenseID
                    }, Newtonsoft.Json.Formatting.Indented);

                    string response = Utility.callZephyrAPI(Method.Post, "customers/updateCustomerDispenseID/", true, "", encPatient);
                    zephyrResponseDataList dataResponseID = JsonConvert.DeserializeObject<zephyrResponseDataList>(response);

                    //Get Customer Data
                    zephyrPatientData dispensePatientData = corumAPI.getCustomerData(dispenseID);

                    if (dataResponseID.Result && Utility.updateCustomerInfoOnly(dispensePatientData))
                    {
                        countPatientsMatched++;
                    }
                }
            }
            Application.Current.Dispatcher.Invoke(new Action(() => {
                msgBox.Show(this, "Patients Matched: " + countPatientsMatched.ToString());
                return;
            }));
        }

        /// <summary>
        /// Refreshes details from the dispense system for every patient in pageData that already
        /// has a dispenseID, including patients hidden by the current filter. Patients without an
        /// ID still get a progress report but are skipped, and the result of updateCustomerInfoOnly
        /// is neither counted nor shown.
        /// </summary>
        private void reimportData(object sender, DoWorkEventArgs e)
        {
            var count = pageData.Count;
            int percent = 0;
            decimal progress = 0;

            foreach (zephyrPatientData patient in pageData)
            {
                percent += 1;
                progress = (decimal)percent / count * 100;
                worker.ReportProgress((int)progress, patient.FirstName + " " + patient.LastName);

                if (!string.IsNullOrEmpty(patient.dispenseID))
                {
                    zephyrPatientData dispensePatientData = null;
                    // Uses the same dispenseType numbering as syncData.
                    switch (dispenseDetails.dispenseType)
                    {
                        case 1:
                            dispensePatientData = posworksAPI.getCustomerData(patient.dispenseID);
                            break;
                        case 2:
                            dispensePatientData = minfosAPI.getCustomerData(patient.dispenseID);
                            break;
                        case 3:
                            dispensePatientData = zDispenseAPI.getCustomerData(patient.dispenseID);
                            break;
                        case 4:
                            dispensePatientData = corumAPI.getCustomerData(patient.dispenseID);
                            break;
                    }

                    Utility.updateCustomerInfoOnly(dispensePatientData);
                }
            }
        }

        private void btnReImport_Click(object sender, RoutedEventArgs e)
        {
            msgBox.Show(this, "Matched patients will now re-import from your dispense system.");
            // Same worker setup as btnSYNC_Click; reimportData reads this field to report
            // progress.
            worker = new BackgroundWorker();
            pd = new frmProgress();
            Utility.progressBar(worker, pd, new DoWorkEventHandler(reimportData));
            loadData();
            updateCombo();
        }

        private void btnAddNewPatient_Click(object sender, RoutedEventArgs e)
        {
                // frmDispenseSync is opened with null, and the list is reloaded once it closes.
                new frmDispenseSync(null).ShowDialog();
            
            loadData();
        }

        /// <summary>
        /// Opens the history dialog for the row's ID, which is read from column 0 the same way as
        /// in openPatientDetails; the list is not reloaded afterwards.
        /// </summary>
        private void openPatientHistory(object sender, RoutedEventArgs e)
        {
            DataGridRow row = DataGridRow.GetRowContainingElement((FrameworkElement)sender);

            TextBlock dataSource = (gridPatientList.Columns[0].GetCellContent(row).Parent as DataGridCell).Content as TextBlock;
            int dataID = Convert.ToInt32(dataSource.Text);

            new frmPatientHistory(dataID).ShowDialog();
        }
    }

}
