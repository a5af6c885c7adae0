/*
 * Shows a message and a bar with a range of 0 to 100, so a ProgressValue of 25 fills a quarter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Web;
using System.Security.Cryptography;
using MelvaZo;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using RestSharp;
using System.Text.Json;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmProgress.xaml
    /// </summary>
    public partial class frmProgress : Window
    {
        /// <summary>
        /// The empty default handler lets the event be raised without a null check; Cancel only
        /// raises it and leaves closing to the subscribers.
        /// </summary>
        public event EventHandler Cancel = delegate { };
        public frmProgress()
        {
            InitializeComponent();
        }
        public string ProgressText
        {
            set {this.lblProgress.Content = value;}
        }
        public int ProgressValue
        {
            set { this.progress.Value = value; }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel(sender, e);
        }
    }
}
