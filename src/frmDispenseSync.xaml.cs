/*
 * A WPF window that links a Zephyr patient to a customer record in whichever dispense system
 * `dispenseDetails.dispenseType` selects. Built without a patient, it works in new-patient mode
 * and waits for a manual search. Built with a patient, it fills in the names and searches at once.
 * Each search binds a view of name-prefix matches to `gridPatientList`. A row's button then sends
 * that row's dispense ID either to `createNewPatient`, which adds the patient to Zephyr, or to
 * `updatePatient`, which links the ID to the existing Zephyr customer and refreshes its details.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmDispenseSync.xaml
    /// </summary>
    public partial class frmDispenseSync : System.Windows.Window
    {
        /// <summary>
        /// Stays null in new-patient mode; only `updatePatient` reads it, for its `CustomerID`, and
        /// that path runs only when `newPatient` is false.
        /// </summary>
        zephyrPatientData importedPatient = null;
        bool newPatient = false;
        /// <summary>
        /// The argument alone decides the mode. The search boxes get trimmed names, while the title
        /// shows the names untrimmed.
        /// </summary>
        public frmDispenseSync(zephyrPatientData _importedPatient = null)
        {
            InitializeComponent();
            if (_importedPatient == null)
            {
                newPatient = true;
                txtTitle.Text = "Extract new Zephyr patient from Dispense";
                sectionAddress.Visibility = Visibility.Collapsed;
            }
            else
            {
                Utility.LogFile("got to dispense sync page", "Failed in load data", "getVersion", "dispense Sync", false);
                sectionAddress.Visibility = Visibility.Visible;
                newPatient = false;
                importedPatient = _importedPatient;
                txtFirstName.Text = importedPatient.FirstName.Trim();
                txtLastName.Text = importedPatient.LastName.Trim();
                txtTitle.Text = "Syncing Zephyr Claims Patient: " + importedPatient.FirstName + " " + importedPatient.LastName;
                txtZephyrAddress.Text = importedPatient.Address + ", " + importedPatient.SuburbName;
                // In sync mode the search runs straight away on the imported names; in new-patient
                // mode it waits for `btnSearch_Click`.
                loadData();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Lower-cases the search text because every filter lower-cases the record's names before
        /// calling `StartsWith`, which makes matching case-insensitive prefix matching: "Smi"
        /// becomes "smi" and matches "SMITHERS". A type outside 1–5 leaves the grid's current
        /// source untouched.
        /// </summary>
        private void loadData()
        {
            string zephyrFirstName = txtFirstName.Text.ToLower();
            string zephyrLastName = txtLastName.Text.ToLower();

            try
            {
                // Types 1 and 5 both go through the posworks search, and `createNewPatient` and
                // `updatePatient` fetch those records through `posworksAPI` too.
                switch (dispenseDetails.dispenseType)
                {
                    case 1:
                        gridPatientList.ItemsSource = searchPatientPosworks(zephyrFirstName, zephyrLastName);
                        break;
                    case 2:
                        gridPatientList.ItemsSource = searchPatientMinfos(zephyrFirstName, zephyrLastName);
                        break;
                    case 3:
                        gridPatientList.ItemsSource = searchPatientZ(zephyrFirstName, zephyrLastName);
                        break;
                    case 4:
                        gridPatientList.ItemsSource = searchPatientCorum(zephyrFirstName, zephyrLastName);
                        break;

                    case 5:
                        gridPatientList.ItemsSource = searchPatientPosworks(zephyrFirstName, zephyrLastName);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the user sees the grid as it was before the search.
                Utility.LogFile(ex.Message, "Failed in load data", "getVersion", "dispense Sync", true);
            }
        }

        private void syncToPatient(object sender, RoutedEventArgs e)
        {
            // The chosen record is the row of the button that raised the event.
            DataGridRow row = DataGridRow.GetRowContainingElement((FrameworkElement)sender);
            // Reads the dispense ID from the first column's cell: the cell content's parent is the
            // `DataGridCell`, and its `Content` is cast to `TextBlock`. The ID must stay in column
            // 0, or a different value is sent.
            TextBlock cellContent = (TextBlock)gridPatientList.Columns[0].GetCellContent(row).Parent.GetValue(ContentProperty);
            var dispenseID = cellContent.Text;
            if (newPatient)
            {
                createNewPatient(dispenseID);
            }
            else
            {
                updatePatient(dispenseID);
            }
        }
        /// <summary>
        /// Fetches the full record by ID from the same dispense system used for the search, then
        /// adds it to Zephyr. Any exception is logged with a generic message and nothing is shown
        /// to the user.
        /// </summary>
        private void createNewPatient(string dispenseID)
        {
            try
            {
                int newZephyrID = 0;
                zephyrPatientData foundPatient = null;
                switch (dispenseDetails.dispenseType)
                {
                    case 1:
                        foundPatient = posworksAPI.getCustomerData(dispenseID);
                        break;
                    case 2:
                        foundPatient = minfosAPI.getCustomerData(dispenseID);
                        break;
                    case 3:
                        foundPatient = zDispenseAPI.getCustomerData(dispenseID);
                        break;
                    case 4:
                        foundPatient = corumAPI.getCustomerData(dispenseID);
                        break;
                    case 5:
                        foundPatient = posworksAPI.getCustomerData(dispenseID);
                        break;
                }
                // A returned ID of 0 is taken as failure. The window stays open, so the user can
                // pick another row.
                newZephyrID = Utility.addPatientToZephyr(foundPatient);
                if (newZephyrID != 0)
                {
                    msgBox.Show(this, "Patient added to Zephyr.  Please record claim information now.", System.Windows.MessageBoxButton.OK);
                    frmPatientDetails details = new frmPatientDetails(newZephyrID);
                    // The details dialog is modal, so this window closes only after the user has
                    // finished recording claim information.
                    details.ShowDialog();
                    this.Close();
                }
                else
                {
                    msgBox.Show(this, "Issues adding zephyr", System.Windows.MessageBoxButton.OK);
                }
            }
            catch
            {
                Utility.LogFile("failed to create new px", "", "", "", true);
            }
        }
        /// <summary>
        /// Works in two steps. It first posts the link between the dispense ID and the Zephyr
        /// `CustomerID`. Only if that reports `Result` true does it fetch the dispense record and
        /// push its details through `updateCustomerInfoOnly`. Exceptions are not caught here.
        /// </summary>
        private void updatePatient(string dispenseID)
        {
            // Only these two fields are set; every other property keeps its default in the posted
            // JSON.
            zephyrPatientData linkData = new zephyrPatientData()
            {
                dispenseID = dispenseID,
                CustomerID = importedPatient.CustomerID
            };
            var jsonBody = JsonConvert.SerializeObject(linkData, Newtonsoft.Json.Formatting.Indented);
            zephyrResponseDataList patientResponse = JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Post, "customers/updateCustomerDispenseID/", true, "", jsonBody, ""));
            if (patientResponse.Result)
            {
                zephyrPatientData foundPatient = null;
                switch (dispenseDetails.dispenseType)
                {
                    case 1:
                        foundPatient = posworksAPI.getCustomerData(dispenseID);
                        break;
                    case 2:
                        foundPatient = minfosAPI.getCustomerData(dispenseID);
                        break;
                    case 3:
                        foundPatient = zDispenseAPI.getCustomerData(dispenseID);
                        break;
                    case 4:
                        foundPatient = corumAPI.getCustomerData(dispenseID);
                        break;
                    case 5:
                        foundPatient = posworksAPI.getCustomerData(dispenseID);
                        break;
                }
                var customerupdated = Utility.updateCustomerInfoOnly(foundPatient);
                if (customerupdated)
                {
                    msgBox.Show(this, "Patient Matched to Zephyr", System.Windows.MessageBoxButton.OK);
                }
                else
                {
                    msgBox.Show(this, "Issues updating zephyr", System.Windows.MessageBoxButton.OK);
                }
                // Closes even when the info update fails, because the link itself has already been
                // saved.
                this.Close();
            }
            else
            {
                msgBox.Show(this, "Error Matching Patient", System.Windows.MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Makes two requests. The name search returns customer identifiers, and a second request
        /// fetches the details for those codes; the prefix match is then applied with LINQ. A null
        /// return sets the grid's `ItemsSource` to null, which empties it.
        /// </summary>
        private ICollectionView searchPatientMinfos(string zephyrFirstName, string zephyrLastName)
        {
            var detailsResponse = minfosAPI.createTaskDetails("getCustomerSearch", null, zephyrFirstName, zephyrLastName, "", "", "");
            MinfosResponse patientInfo = JsonConvert.DeserializeObject<MinfosResponse>(detailsResponse.Item1);

            // Null means the name search found nobody, which is reported to the user rather than
            // treated as an error.
            var customerIds = patientInfo.SEnvelope.SBody.SearchForCustomersByNameResponse.SearchForCustomersByNameResult.ACustomerIdentifier;
            if (customerIds == null)
            {
                msgBox.Show(this, "No patients match this first and last name", System.Windows.MessageBoxButton.OK);
                return null;
            }
            else
            {

                // Fewer than 500 identifiers are allowed: with 499 the details request goes ahead,
                // and with 500 the user is asked to narrow the search before any details are
                // requested.
                if (customerIds.Count > 499)
                {
                    msgBox.Show(this, "Please narrow your search. Too Many responses", System.Windows.MessageBoxButton.OK);
                    return null;
                }

                var patientList = new List<genericCodeList>();

                foreach (ACustomerIdentifier item in customerIds)
                {
                    patientList.Add(new genericCodeList() { ACode = item.ACode });
                }

                var customers = JsonConvert.DeserializeObject<MinfosResponse>(minfosAPI.createTaskDetails("getCustomerDetails", patientList, "", "", "", "", "").Item1).SEnvelope.SBody.GetCustomersResponse.GetCustomersResult.ACustomer;

                // `Where` is deferred, so the prefix test runs each time the view enumerates the
                // customers.
                var matches = customers.Where(p => p.LastName.ToLower().StartsWith(zephyrLastName) && p.FirstName.ToLower().StartsWith(zephyrFirstName));

                var views = new CollectionViewSource()
                {
                    Source = matches
                }.View;
                return views;
            }
        }
        /// <summary>
        /// The API query is by last name only. The first name, together with a recheck of the last
        /// name, is applied on the client through the view's filter.
        /// </summary>
        private ICollectionView searchPatientZ(string zephyrFirstName, string zephyrLastName)
        {

            List<zDispensePatientData> patients = JsonConvert.DeserializeObject<List<zDispensePatientData>>(zDispenseAPI.callZAPI(Method.Get, "Client/Query?Keyword=" + zephyrLastName, "", "false", false));


            var views = new CollectionViewSource()
            {
                Source = patients
            }.View;

            // The view calls the filter for each item when it enumerates. Rows that fail are
            // hidden from the grid but stay in `patients`.
            Predicate<object> filter = delegate (object item)
            {
                var patient = ((zDispensePatientData)item);
                var firstName = patient.FirstName.ToLower().StartsWith(zephyrFirstName);
                var lastName = patient.LastName.ToLower().StartsWith(zephyrLastName);

                return lastName && firstName;
            };
            views.Filter = filter;

            return views;
        }
        private ICollectionView searchPatientPosworks(string zephyrFirstName, string zephyrLastName)
        {
            // Both names go to the API, yet the same prefix filter is still applied locally to
            // what comes back.
            List<posworksPatientData> patients = posworksAPI.getCustomers(zephyrLastName, zephyrFirstName);

            var views = new CollectionViewSource()
            {
                Source = patients
            }.View;

            Predicate<object> filter = delegate (object item)
            {
                var patient = ((posworksPatientData)item);
                var firstName = patient.FirstName.ToLower().StartsWith(zephyrFirstName);
                var lastName = patient.LastName.ToLower().StartsWith(zephyrLastName);

                return lastName && firstName;
            };
            views.Filter = filter;

            return views;
        }

        private ICollectionView searchPatientCorum(string zephyrFirstName, string zephyrLastName)
        {
            // Same pattern as the posworks search: a list from the API, wrapped in a view whose
            // filter keeps only records where both names start with the search text.
            List<corumPatientData> patients = corumAPI.getCustomers(zephyrLastName, zephyrFirstName);

            var views = new CollectionViewSource()
            {
                Source = patients
            }.View;

            Predicate<object> filter = delegate (object item)
            {
                var patient = ((corumPatientData)item);
                var firstName = patient.FirstName.ToLower().StartsWith(zephyrFirstName);
                var lastName = patient.LastName.ToLower().StartsWith(zephyrLastName);

                return lastName && firstName;
            };
            views.Filter = filter;

            return views;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {

            // At least one box must hold text. If one is empty, `StartsWith("")` is true for every
            // record, so only the other name narrows the results: first name empty and last name
            // "smi" shows everyone whose last name starts with "smi".
            if (string.IsNullOrEmpty(txtFirstName.Text) && string.IsNullOrEmpty(txtLastName.Text ) )
            {
                msgBox.Show(this, "Please refine your search", System.Windows.MessageBoxButton.OK);
            }
            else
            {
                loadData();
            }


        }
    }
}
