/*
 * Loads dispensed scripts for a list of patients from the dispensing system chosen by
 * dispenseDetails.dispenseType, lets the user step through the patients and tick scripts to claim,
 * and posts them as a new batch through Utility.callZephyrAPI. The constructor and a confirmed
 * date change call getPatientData(true). That runs the import and an upload-match as background
 * jobs, appends manual scripts, totals the ticked values and binds the current patient's scripts
 * to the grid. Moving between patients calls getPatientData without reloading, so ticks made on
 * other patients stay in the shared patientList. Upload checks that something is ticked, may fetch
 * cost prices, shows a preview, asks for confirmation, then posts.
 */
using Dapper;
using DeviceId;
using Microsoft.Win32;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmImportScripts.xaml
    /// </summary>
    public partial class frmImportScripts : Window
    {
        /// <summary>
        /// Shared by every method: import methods replace each patient's scripts list, while
        /// totals, upload and cost lookup read the claimItem ticks on it.
        /// </summary>
        private List<zephyrPatientData> patientList;
        /// <summary>
        /// Index of the patient on screen; the navigation buttons keep it between 0 and
        /// patientList.Count - 1.
        /// </summary>
        private int curPxPos;
        private zephyrPatientData curPx;
        private string curPxID;
        /// <summary>
        /// Start of the dispensed-date range sent to the dispensing systems; it is the fallback
        /// when the picker is cleared and the value restored when a date change is cancelled.
        /// </summary>
        private DateTime curDateSelection;

        /// <summary>
        /// Replaced before each background job; the DoWork handlers report progress through this
        /// field, not through their sender.
        /// </summary>
        private BackgroundWorker worker;
        private frmProgress pd;

        public frmImportScripts(List<zephyrPatientData> _patientList)
        {
            InitializeComponent();

            curPxPos = 0;

            patientList = _patientList;

            // Defaults the query range to the six months before the window opens.
            curDateSelection = DateTime.Now.AddMonths(-6);
            // The window is not loaded yet, so dateStart_SelectedDateChanged ignores this
            // assignment and no reset prompt appears.
            dateStart.SelectedDate = curDateSelection;

            // Reads patientList[0], so the list passed in must hold at least one patient.
            getPatientData(true);
        }

        private void getPatientData(bool getScripts = false)
        {
            worker = new BackgroundWorker();
            pd = new frmProgress();

            curPx = patientList[curPxPos];
            curPxID = curPx.dispenseID;
            txtPatientFirstname.Text = curPx.firstNameWithDes;
            txtPatientSurname.Text = curPx.LastName;

            gridScriptData.ItemsSource = null;

            // The picker's date is read on every load, so navigating between patients keeps the
            // chosen date; a cleared picker keeps the last one.
            curDateSelection = dateStart.SelectedDate ?? curDateSelection;

            // Only the constructor and a confirmed date change pass true; navigation passes false,
            // which keeps the loaded lists and their ticks.
            if (getScripts == true)
            {
                // showScripts rebuilds every patient's scripts list from the dispensing system.
                Utility.progressBar(worker, pd, new DoWorkEventHandler(showScripts));

                // The second job gets its own worker and progress form, because handlers report
                // through the worker field.
                worker = new BackgroundWorker();
                pd = new frmProgress();

                // checkUploaded sets isEnabled on each script depending on whether it is already
                // held against the patient's claim.
                Utility.progressBar(worker, pd, new DoWorkEventHandler(checkUploaded));

                // Runs directly in this method, not in a worker, and appends to the lists the
                // import has just rebuilt.
                getManualScripts();
            }

            // Totals are recomputed on every load because curPxID has changed, which changes the
            // per-patient subtotal.
            checkValues();

            gridScriptData.ItemsSource = curPx.scripts;
            gridScriptData.Items.Refresh();
        }

        private void checkUploaded(object sender, DoWorkEventArgs e)
        {
            worker.ReportProgress(50, "Matching scripts to Northwind portal");
            foreach (zephyrPatientData px in patientList)
            {
                // Fetches the scripts already stored against this patient's ClaimID, so matching
                // ones can be shown as disabled.
                string strResponse = Utility.callZephyrAPI(RestSharp.Method.Get, "lists/getScriptsWithDispenseID/", true, px.ClaimID.ToString(), "", "");

                List<zephyrScriptData> resultList = JsonConvert.DeserializeObject<zephyrResponseDataList>(strResponse).scripts;

                // With no stored list or no local scripts there is nothing to match, so every
                // local script stays enabled.
                if (resultList == null || px.scripts.Count == 0)
                {
                    foreach (IZephyrScriptData script in px.scripts)
                    {
                        script.isEnabled = true;
                    }
                    continue;
                }

                decimal totalCount = Convert.ToDecimal(px.scripts.Count);
                decimal counter = 0; //for individual percentage
                int percentComplete = 0; //for individual percentage

                foreach (IZephyrScriptData script in px.scripts)
                {
                    // The counter is raised after reporting, so four scripts report 0, 25, 50 and
                    // 75 percent.
                    percentComplete = Convert.ToInt32((counter / totalCount) * 100);
                    worker.ReportProgress(percentComplete, "Matching scripts to Northwind portal - " + percentComplete.ToString() + "%");
                    // Scripts are matched only by dispenseScriptID; a match disables the script,
                    // anything else enables it.
                    if (resultList.Exists(x => x.dispenseScriptID == script.dispenseScriptID))
                    {
                        script.isEnabled = false;
                    }
                    else
                    {
                        script.isEnabled = true;
                    }
                    counter++;
                }
            }
        }

        private void showScripts(object sender, DoWorkEventArgs e)
        {
            // Types 1 and 5 share the posworks import; any other value matches no case and leaves
            // the script lists untouched.
            switch (dispenseDetails.dispenseType)
            {
                case 1:
                    importposworkScripts();
                    break;
                case 2:
                    importMinfosScripts();
                    break;
                case 3:
                    importZScripts();
                    break;
                case 4:
                    importCorumScripts();
                    break;
                case 5:
                    importposworkScripts();
                    break;
            }
        }

        private void getManualScripts()
        {
            foreach (zephyrPatientData px in patientList)
            {
                // Manually entered scripts held for the patient's ClaimID are added after the
                // import so they sit alongside imported ones; a null or empty list adds nothing.
                string strResponse = Utility.callZephyrAPI(RestSharp.Method.Get, "scripts/getManualScripts/", true, px.ClaimID.ToString(), "", "");

                List<zephyrScriptData> resultList = JsonConvert.DeserializeObject<zephyrResponseDataList>(strResponse).scripts;
                if (resultList != null && resultList.Count > 0)
                {
                    foreach (zephyrScriptData s in resultList)
                    {
                        px.scripts.Add(s);
                    }
                }
            }
        }
        private void importposworkScripts()
        {
            decimal totalCount = Convert.ToDecimal(patientList.Count);
            decimal count = 0;
            int percentComplete = 0;

            string _dispenseDate = Utility.convertDateToUTCString(curDateSelection);
            foreach (zephyrPatientData px in patientList)
            {
                // Overall progress by patient: the third of four patients reports (2 / 4) * 100 =
                // 50.
                percentComplete = Convert.ToInt32((count / totalCount) * 100);
                worker.ReportProgress(percentComplete, px.FirstName + " " + px.LastName);

                // The list is replaced before the try, so a failed fetch leaves the patient with
                // an empty list, and a reload drops earlier ticks.
                px.scripts = new List<IZephyrScriptData>();

                try
                {
                    List<posworksScriptData> resultList = posworksAPI.getScriptData(px.dispenseID, _dispenseDate);
                    decimal totalScriptCount = resultList.Count;
                    if (totalScriptCount > 0)
                    {
                        decimal counter = 0; //for individual percentage
                        foreach (posworksScriptData script in resultList)
                        {
                            // Only scripts that are neither deferred, deleted nor owing are kept,
                            // and only kept scripts advance the per-patient counter.
                            if (script.isDeferred == false && script.isDeleted == false && script.isOwing == false)
                            {
                                percentComplete = Convert.ToInt32((counter / totalScriptCount) * 100);
                                worker.ReportProgress(percentComplete, px.FirstName + " " + px.LastName);
                                px.scripts.Add(script);
                                script.patientFirstName = px.FirstName;
                                script.patientSurname = px.LastName;
                                counter++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and the loop moves on to the next patient.
                    Utility.LogFile(ex.Message, "", "", "", false);
                }
                count++;
            }
        }

        /// <summary>
        /// Works like the posworks import but keeps every returned script with no status filter.
        /// </summary>
        private void importCorumScripts()
        {
            decimal totalCount = Convert.ToDecimal(patientList.Count);
            decimal count = 0;
            int percentComplete = 0;

            string _dispenseDate = Utility.convertDateToUTCString(curDateSelection);
            foreach (zephyrPatientData px in patientList)
            {
                percentComplete = Convert.ToInt32((count / totalCount) * 100);
                worker.ReportProgress(percentComplete, px.FirstName + " " + px.LastName);

                px.scripts = new List<IZephyrScriptData>();

                try
                {
                    List<corumScriptData> resultList = corumAPI.getScriptData(px.dispenseID, _dispenseDate);
                    // Writes the whole returned list, serialized as JSON, to the log file.
                    Utility.LogFile("testCorum", Newtonsoft.Json.JsonConvert.SerializeObject(resultList), "Api Utility", "RestAPI", false);
                    decimal totalScriptCount = resultList.Count;

                    if (totalScriptCount > 0)
                    {
                        decimal counter = 0; //for individual percentage
                        foreach (corumScriptData script in resultList)
                        {
                            percentComplete = Convert.ToInt32((counter / totalScriptCount) * 100);
                            worker.ReportProgress(percentComplete, px.FirstName + " " + px.LastName);
                            script.patientFirstName = px.FirstName;
                            script.patientSurname = px.LastName;
                            px.scripts.Add(script);
                            counter++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utility.LogFile(ex.Message, "", "", "", false);
                }
                count++;
            }
        }

        private void importZScripts()
        {
            decimal totalCount = Convert.ToDecimal(patientList.Count);
            decimal count = 0;
            int percentComplete = 0;
            // URL-encoded because the date is inserted straight into the query string built below.
            string _dispenseDate = HttpUtility.UrlEncode(Utility.convertDateToUTCString(curDateSelection));
            foreach (zephyrPatientData px in patientList)
            {
                percentComplete = Convert.ToInt32((count / totalCount) * 100);
                worker.ReportProgress(percentComplete, px.FirstName + " " + px.LastName);

                px.scripts = new List<IZephyrScriptData>();

                // The query already asks for active, non-owing, non-deferred scripts; this call
                // sits outside the try, so its failures are not caught here.
                string resultStr = zDispenseAPI.callZAPI(RestSharp.Method.Get, "Script/Query?isOwing=false&isDeferred=false&Active=true&PatientID=" + px.dispenseID + "&DispensedDateFrom=" + _dispenseDate, "", "false", false);

                try
                {
                    // If deserialization yields null, resultList.Count throws, which the catch
                    // logs, leaving the patient with no scripts.
                    var resultList = JsonConvert.DeserializeObject<List<zDispenseScriptData>>(resultStr);

                    decimal totalScriptCount = resultList.Count;
                    if (totalScriptCount > 0)
                    {
                        decimal counter = 0; //for individual percentage
                        foreach (zDispenseScriptData r in resultList)
                        {
                            // Repeats the owing and deferred filter locally on what the server
                            // returned.
                            if (r.isOwing == false && r.isDeferred == false)
                            {
                                percentComplete = Convert.ToInt32((counter / totalScriptCount) * 100);
                                worker.ReportProgress(percentComplete, px.FirstName + " " + px.LastName);
                                r.patientFirstName = px.FirstName;
                                r.patientSurname = px.LastName;
                                px.scripts.Add(r);
                                counter++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utility.LogFile(ex.Message, "", "", "", false);
                }
                count++;
            }
        }

        private void importMinfosScripts()
        {
            decimal totalCount = Convert.ToDecimal(patientList.Count);
            decimal count = 0;
            int percentComplete = 0;
            string pxName;
            string dispenseDate = Utility.convertDateToUTCString(curDateSelection);
            foreach (zephyrPatientData px in patientList)
            {
                pxName = px.FirstName + " " + px.LastName;
                percentComplete = Convert.ToInt32((count / totalCount) * 100);
                worker.ReportProgress(percentComplete, pxName);

                px.scripts = new List<IZephyrScriptData>();
                // A failed fetch (null, logged by getPatientScriptList) leaves the patient with no scripts.
                List<AScript> scriptList = minfosAPI.getPatientScriptList(px.dispenseID, dispenseDate, worker, pxName) ?? new List<AScript>();
                // Comparing y to x sorts newest dispensed date first.
                scriptList.Sort((x, y) => y.ADispensedDate.CompareTo(x.ADispensedDate));

                decimal counter = 0;
                percentComplete = 0;
                decimal totalScriptCount = scriptList.Count;
                foreach (AScript r in scriptList)
                {
                    // The counter is raised before reporting, so four scripts report 25, 50, 75
                    // and 100 percent.
                    counter++;
                    percentComplete = Convert.ToInt32((counter / totalScriptCount) * 100);
                    worker.ReportProgress(percentComplete, pxName);
                    // Names are set on every returned script, including those the filter below
                    // leaves out.
                    r.patientFirstName = px.FirstName;
                    r.patientSurname = px.LastName;
                    if (r.AIsDeferred == false && r.AIsDeleted == false)
                    {
                        px.scripts.Add(r);
                    }
                }
                count++;
            }
        }


        /// <summary>
        /// Sums the count and pharmAmount of ticked scripts across all patients, and separately for
        /// patients whose dispenseID equals curPxID.
        /// </summary>
        private void checkValues()
        {
            double value = 0;
            int number = 0;

            double pxValue = 0;
            int pxNumber = 0;

            foreach (zephyrPatientData px in patientList)
            {
                // Patients whose lists were never built are skipped.
                if (px.scripts != null)
                {
                    string _pxID = px.dispenseID;
                    foreach (IZephyrScriptData script in px.scripts)
                    {
                        if (script.claimItem == true)
                        {
                            number += 1;
                            value = value + script.pharmAmount;

                            if (_pxID == curPxID)
                            {
                                pxNumber += 1;
                                pxValue = pxValue + script.pharmAmount;
                            }
                        }
                    }
                }
            }

            // Two decimal places with a dollar sign, so 12.5 shows as "$12.50".
            txtPatientValue.Text = "$" + string.Format("{0:0.00}", pxValue);
            txtScriptCount.Text = pxNumber.ToString();
            txtTotalScriptCount.Text = number.ToString();
            txtTotalValue.Text = "$" + string.Format("{0:0.00}", value);
        }

        private void onCheckChanged(object sender, RoutedEventArgs e)
        {
            // Recomputes every total, so the figures follow each tick change.
            checkValues();
        }

        /// <summary>
        /// Returns only the current patient's ticked scripts, in list order; curPx is set by the
        /// constructor's first load.
        /// </summary>
        public List<IZephyrScriptData> GetSelectedItems()
        {
            List<IZephyrScriptData> myList = new List<IZephyrScriptData>();
            foreach (IZephyrScriptData script in curPx.scripts)
            {
                if (script.claimItem == true)
                {
                    myList.Add(script);
                }
            }
            return myList;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNextPatient_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last patient; getPatientData is called without reloading, so existing
            // lists and ticks are shown.
            if (curPxPos < patientList.Count - 1)
            {
                curPxPos += 1;
                getPatientData();
            }
        }
        private void btnPrevPatient_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first patient, likewise without reloading.
            if (curPxPos != 0)
            {
                curPxPos -= 1;
                getPatientData();
            }
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            // Counts ticked scripts over all patients, not just the one on screen.
            int count = 0;
            foreach (zephyrPatientData px in patientList)
            {
                if (px.scripts != null)
                {
                    foreach (IZephyrScriptData script in px.scripts)
                    {
                        if (script.claimItem == true)
                        {
                            count++;
                        }
                    }
                }
            }
            if (count == 0)
            {
                msgBox.Show(this, "You have not selected any scripts. Please tick script to upload.", MessageBoxButton.OK);
                return;
            }

            try
            {
                // Only for dispensing type 3 are cost prices fetched before upload.
                if (dispenseDetails.dispenseType == 3)
                {
                    getZCostPrices();
                }

                List<IZephyrScriptData> scriptsToUpload = new List<IZephyrScriptData>();
                foreach (zephyrPatientData px in patientList)
                {
                    if (px.scripts != null)
                    {
                        var ps = px.scripts.Where(x => x.claimItem.Equals(true));
                        foreach (var script in ps)
                        {
                            Utility.LogFile("Adding script", JsonConvert.SerializeObject(script), "", "", false);
                            scriptsToUpload.Add(script);
                        }
                    }
                }

                // The preview lists only ticked scripts; if its result is false the upload stops
                // here.
                frmScriptsToUpload fsu = new frmScriptsToUpload(scriptsToUpload);
                fsu.ShowDialog();
                if (fsu.result == false)
                {
                    return;
                }
                // The batch code comes from the current time and is shown after success, prefixed
                // with zephyrSettings.pharmacyShortCode.
                string batchCode = Utility.convertDateBatchCode(DateTime.Now);
                MessageBoxResult result = msgBox.Show(this, "This will upload all checked scripts, are you sure?", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    zephyrResponseDataList item = new zephyrResponseDataList();
                    // The post carries the whole patientList, unticked scripts included; each
                    // script carries its own claimItem value.
                    item.patients = patientList;
                    string serializedData = JsonConvert.SerializeObject(item);

                    string strResponse = Utility.callZephyrAPI(RestSharp.Method.Post, "scripts/addNewBatch/", true, "", serializedData, "");

                    zephyrResponseDataList zr = JsonConvert.DeserializeObject<zephyrResponseDataList>(strResponse);
                    if (zr.Result == true)
                    {
                        msgBox.Show(this, "Scripts have been uploaded - Batch " + zephyrSettings.pharmacyShortCode + batchCode, MessageBoxButton.OK);
                        // The new batch's ID is used to ask which of its scripts must be sent on;
                        // a non-empty list opens frmScriptRequirements.
                        int batchID = zr.newID;
                        string strResponse1 = Utility.callZephyrAPI(RestSharp.Method.Get, "scripts/checkBatchRequirements/", true, batchID.ToString(), "", "");
                        List<zephyrScriptData> requiredScripts = JsonConvert.DeserializeObject<zephyrResponseDataList>(strResponse1).scripts;
                        if (requiredScripts.Count() != 0)
                        {
                            msgBox.Show(this, "You are required to send some scripts to Northwind Recoveries. The list will print now.", MessageBoxButton.OK);
                            frmScriptRequirements frm = new frmScriptRequirements(requiredScripts);
                            frm.ShowDialog();
                        }
                        else
                        {
                            msgBox.Show(this, "No scripts need to be sent to Northwind Recoveries at this stage.", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        msgBox.Show(this, "Scripts failed to upload", MessageBoxButton.OK);
                    }
                    // The window closes after a Yes answer whether or not the upload succeeded.
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the window stays open.
                Utility.LogFile(ex.Message, "Upload Section", "", "", true);
                return;
            }
        }

        private void btnAddNewScript_Click(object sender, RoutedEventArgs e)
        {
            frmManualScript frm = new frmManualScript();
            frm.ShowDialog();
            if (frm.result == true)
            {
                frm.manualScript.patientFirstName = curPx.FirstName;
                frm.manualScript.patientSurname = curPx.LastName;
                // The manual script goes only to the current patient's list; rebinding and
                // refreshing make the grid show it.
                curPx.scripts.Add(frm.manualScript);

                gridScriptData.ItemsSource = curPx.scripts;
                gridScriptData.Items.Refresh();
            }
        }

        private void dateStart_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made before the window has loaded, such as the constructor's assignment, are
            // ignored.
            if (this.IsLoaded)
            {
                MessageBoxResult result = msgBox.Show(this, "Changing the date will reset all ticks for scripts, are you sure?", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    // The handler is detached while the old date is restored so the restore does
                    // not re-enter it and prompt again.
                    dateStart.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(dateStart_SelectedDateChanged);
                    dateStart.SelectedDate = curDateSelection;
                    dateStart.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(dateStart_SelectedDateChanged);
                    return;
                }
                else
                {
                    curDateSelection = dateStart.SelectedDate ?? curDateSelection;
                    // A full reload rebuilds every patient's scripts list, which is why all ticks
                    // are reset.
                    getPatientData(true);
                }
            }
        }
        private void getZCostPrices()
        {
            try
            {
                string apns = "";
                foreach (zephyrPatientData px in patientList)
                {
                    if (px.scripts != null)
                    {
                        foreach (IZephyrScriptData script in px.scripts)
                        {
                            if (script.claimItem == true && string.IsNullOrEmpty(script.itemBarcode) == false)
                            {
                                // Collects barcodes of ticked scripts as repeated parameters:
                                // barcodes A and B give "&apns=A&apns=B".
                                apns = apns + "&apns=" + script.itemBarcode;
                            }
                        }
                    }
                }
                // Drops the leading ampersand, giving "apns=A&apns=B"; with no barcodes the string
                // is empty, Remove throws, and the catch logs it with no prices set.
                apns = apns.Remove(0, 1);
                var result = JsonConvert.DeserializeObject<List<zDispenseStockData>>(zDispenseAPI.callZAPI(RestSharp.Method.Get, "Stock/CostAndPrice?" + apns, "", "false", false));
                foreach (zephyrPatientData px in patientList)
                {
                    if (px.scripts != null)
                    {
                        foreach (IZephyrScriptData script in px.scripts)
                        {
                            if (script.claimItem == true)
                            {
                                // Stock entries are matched by id against dispenseItemID; a script
                                // with no match keeps its existing costPrice.
                                zDispenseStockData itm = result.Where(a => a.id == script.dispenseItemID).FirstOrDefault();
                                if (itm != null)
                                {
                                    // Cost is the ex-GST invoice cost plus GST, so 10.00 and 1.00
                                    // give 11.00.
                                    script.costPrice = itm.lastInvCostEx + itm.gstAmount;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged here and not rethrown, so the upload continues without cost
                // prices.
                Utility.LogFile(ex.Message, "Show Price Section", "", "", false);
            }
        }
    }
}
