/*
 * Edits the dispense settings, which are held in the static dispenseDetails and on the server. The
 * constructor calls Utility.getProfileData, fills the fields, and loads the system list from
 * lists/getDispenseSystems. Saving first validates the selection and copies the values into
 * dispenseDetails. It then tests the connection with Utility.checkCon and, only if that succeeds,
 * posts the profile as JSON to updateChemistDispenseSettingsV113. The window closes only when the
 * server's Result is true. A separate button opens the local error log.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmSettings.xaml
    /// </summary>
    public partial class frmSettings : Window
    {
        public frmSettings()
        {
            InitializeComponent();
            Utility.getProfileData();
            txtServerName.Text = dispenseDetails.dispenseServerCompName;
            txtClientKey.Text = dispenseDetails.zStoreKey;
            // The list is bound before the saved type is selected, because SelectedValue can only
            // match an item once ItemsSource is filled.
            bindCmbDispenseSystem();
            // A type that is null or 0 leaves nothing selected and the key box as the XAML
            // declares it. Any other type is selected, and hideClientKey runs to set the key box's
            // visibility.
            if (dispenseDetails.dispenseType != null)
            {
                if (dispenseDetails.dispenseType != 0)
                {
                    cmbDispenseSystem.SelectedValue = dispenseDetails.dispenseType;
                    hideClientKey();
                }
            }

        }

        private void bindCmbDispenseSystem()
        {
            var dispenseSystemsData = JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Get, "lists/getDispenseSystems", true, "", "", ""));
            cmbDispenseSystem.ItemsSource = dispenseSystemsData.dispenseSystems;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Dispense system 3 is the only one that needs a client key; it is checked before
            // anything is changed so that a missing key stops the save. With no system chosen there
            // is nothing to save.
            if (cmbDispenseSystem.SelectedValue == null)
            {
                msgBox.Show(this, "Please select your Dispense System", MessageBoxButton.OK);
                return;
            }
            if (int.Parse(cmbDispenseSystem.SelectedValue.ToString()) == 3 && string.IsNullOrEmpty(txtClientKey.Text)) { 
                msgBox.Show(this, "Please get your CLIENT KEY from ZOFFICE and save it in the above box.  You must also enable 'Brightwell Connect' as an Integration Provider", MessageBoxButton.OK);
                return;
            }

            // These values go into the shared dispenseDetails before the connection check. They
            // stay there even if the check fails and nothing is posted.
            dispenseDetails.dispenseServerCompName = txtServerName.Text;
            dispenseDetails.zStoreKey = txtClientKey.Text;
            dispenseDetails.dispenseType = int.Parse(cmbDispenseSystem.SelectedValue.ToString());
            if (Utility.checkCon() == false)
            {
                msgBox.Show(Application.Current.MainWindow, "Please check your Dispense details then save again", MessageBoxButton.OK);
                
                return;
            }
            else
            {
                msgBox.Show(Application.Current.MainWindow, "Dispense Connection Successful", MessageBoxButton.OK);
                
            }

            // The posted profile holds the server name, key and type just saved, plus the current
            // zephyrSettings.infoData.
            ZephyrProfileResponse profileData = new ZephyrProfileResponse();
            profileData.ServerName = txtServerName.Text;
            profileData.zStoreKey = dispenseDetails.zStoreKey;
            profileData.dispenseType = dispenseDetails.dispenseType;
            profileData.infoData = zephyrSettings.infoData;

            

            var data = JsonConvert.SerializeObject(profileData, Newtonsoft.Json.Formatting.Indented);
            var deserialized = JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Post, "chemists/updateChemistDispenseSettingsV113/", true, "", data, ""));
            // On failure the window stays open with the entered values, so Save can be tried
            // again.
            if (!deserialized.Result)
            {
                msgBox.Show(this, "Failed to save dispense settings.", MessageBoxButton.OK);
            }
            else {

                this.Close();
            }
        
        

            
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cmbDispenseSystem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            hideClientKey();

        }
        /// <summary>
        /// SelectedValue is parsed as an int. System 3 shows both the key box and its label, and
        /// any other system collapses both.
        /// </summary>
        private void hideClientKey()
        {
            if (int.Parse(cmbDispenseSystem.SelectedValue.ToString()) == 3)
            {
                txtClientKey.Visibility = Visibility.Visible;
                lblClientKey.Visibility = Visibility.Visible;
            }
            else
            {
                txtClientKey.Visibility = Visibility.Collapsed;
                lblClientKey.Visibility = Visibility.Collapsed;
            }
        }

        private void btnLogFile_Click(object sender, RoutedEventArgs e)
        {
            // The log file is MelvaZo\ErrorLog.txt under the user's local application data folder.
            var customLogPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelvaZo\\ErrorLog.txt");
            // A log that nothing has written yet is created empty, since the shell can't open a missing file.
            System.IO.File.AppendAllText(customLogPath, "");
            // UseShellExecute hands the file to whatever program is registered for .txt files.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(customLogPath) { UseShellExecute = true });

        }

        
    }
}
