/*
 * Lets the user move patients between an available grid and a to-import grid by double-clicking,
 * then passes the chosen ones to frmImportScripts. Both grids view one sorted copy of pageData,
 * each filtered on the patient's isSelected flag, so toggling that flag and calling orderData
 * moves a row from one grid to the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace MelvaZo
{
    public partial class frmPatientsToImportList : Window
    {
        private List<zephyrPatientData> pageData = new List<zephyrPatientData>();

        public frmPatientsToImportList(List<zephyrPatientData> _pageData)
        {
            InitializeComponent();
            pageData = _pageData;
            orderData();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void orderData()
        {
            // Sorted by LastName, then FirstName; OrderBy is stable, so patients with equal names
            // keep their pageData order.
            List<zephyrPatientData> sortedList = pageData.OrderBy(patient => patient.LastName).ThenBy(patient => patient.FirstName).ToList();

            ICollectionView patientListView = new CollectionViewSource() { Source = sortedList }.View;
            ICollectionView patientsToImportView = new CollectionViewSource() { Source = sortedList }.View;

            patientListView.Filter = delegate (object item) { return ((zephyrPatientData)item).isSelected.Equals(false); };
            patientsToImportView.Filter = delegate (object item) { return ((zephyrPatientData)item).isSelected.Equals(true); };

            gridPatientList.ItemsSource = patientListView;
            gridPatientsToImport.ItemsSource = patientsToImportView;
        }

        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            zephyrPatientData patientData = (sender as DataGrid).SelectedItem as zephyrPatientData;
            // A double-click on a header or an empty area has no row to move.
            if (patientData == null) return;
            // Toggles the flag on the shared object, which pageData also holds, so
            // btnContinue_Click sees the change.
            if (patientData.isSelected)
            {
                patientData.isSelected = false;
            }
            else
            {
                patientData.isSelected = true;
            }
            orderData();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            List<zephyrPatientData> selectedCustomers = new List<zephyrPatientData>();
            foreach (zephyrPatientData patient in pageData)
            {
                if (patient.isSelected)
                {
                    selectedCustomers.Add(patient);
                }
            }

            if (selectedCustomers.Count == 0)
            {
                msgBox.Show(this, "Please select at least one patient to upload scripts for");
                return;
            }
            // This window closes before the import dialog opens modally, and the selected patients
            // are passed in the same name order.
            this.Close();
            new frmImportScripts(selectedCustomers.OrderBy(patient => patient.LastName).ThenBy(patient => patient.FirstName).ToList()).ShowDialog();
        }

        private void btnAddPatient_Click(object sender, RoutedEventArgs e)
        {
            new frmDispenseSync(null).ShowDialog();
            // pageData is replaced by the list returned from Utility.checkPatientList, and the
            // grids then follow that list's isSelected values.
            pageData = Utility.checkPatientList();
            orderData();
        }
    }

}
