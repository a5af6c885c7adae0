/*
 * Lists the scripts it is given and reports through result whether the user chose Upload (true) or
 * Close (false). The caller reads result once the window has closed.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmScriptsToUpload.xaml
    /// </summary>
    public partial class frmScriptsToUpload : Window
    {
        /// <summary>
        /// This stays false by default, so closing the window any other way, such as from its title
        /// bar, also reads as declining the upload.
        /// </summary>
        bool Result;

        public bool result
        {
            get { return Result; }
        }

        public frmScriptsToUpload(List<IZephyrScriptData> scriptsToUpload)
        {
            this.InitializeComponent();

            this.gridPatientList.ItemsSource = scriptsToUpload;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Result = false;
            this.Close();
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            this.Result = true;
            this.Close();
        }
    }
}
