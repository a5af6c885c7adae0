/*
 * Collects one manually entered prescription into a zephyrScriptData set as the window's
 * DataContext, so the bound text boxes write into it directly. An item is found through the remote
 * item search and picked in frmItemSearch, and the item box then stays locked until Clear is
 * pressed. Save checks that both dates parse and that the required fields are filled, then sets
 * the result flag and closes. The caller reads result and manualScript after the dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Web;
using System.Security.Cryptography;
using MelvaZo;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using RestSharp;
using System.Text.Json;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmManualScript.xaml
    /// </summary>
    public partial class frmManualScript : Window
    {
        /// <summary>
        /// Item picked in the search dialog; its ID and name are copied into curScript.
        /// </summary>
        private zephyrItemData curItem;
        /// <summary>
        /// Stays false unless Save passes every check, so closing with the Close button or the
        /// title bar reports no script.
        /// </summary>
        private Boolean Result = false;
        public zephyrScriptData manualScript
        {
            get { return curScript; }
        }
        public Boolean result
        {
            get { return Result; }
        }
        private zephyrScriptData curScript = new zephyrScriptData();
        public frmManualScript()
        {
            InitializeComponent();
            // The script number, quantity and prescriber boxes bind with
            // UpdateSourceTrigger=PropertyChanged, so curScript holds their text after every
            // keystroke.
            this.DataContext = curScript;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }

        private void btnSaveAndClose_Click(object sender, RoutedEventArgs e)
        {
            DateTime d;
            // Both dates are parsed only to check them against the current culture's date rules;
            // the stored values are converted from the raw text, not taken from d.
            if (!DateTime.TryParse(txtDateofDispense.Text, out d))
            {
                msgBox.Show(this, "Please input a date in Date of dispense (dd/mm/yy).", MessageBoxButton.OK);
                return;
            }
            if (!DateTime.TryParse(txtDateofPrescribe.Text, out d))
            {
                msgBox.Show(this, "Please input a date in Date of prescribing (dd/mm/yy).", MessageBoxButton.OK);
                return;
            }
            curScript.DateDispensed = Utility.convertToMysqlStringFromString(txtDateofDispense.Text);
            curScript.prescribedDate = Utility.convertToMysqlStringFromString(txtDateofPrescribe.Text);
            // A script counts as complete only when the script number, both dates, the item, the
            // quantity and both prescriber fields are non-empty; any gap falls through to the
            // message below.
            if (!string.IsNullOrEmpty(curScript.scriptNumber) && !string.IsNullOrEmpty(curScript.DateDispensed) && !string.IsNullOrEmpty(curScript.prescribedDate))
                if (!string.IsNullOrEmpty(curScript.ItemID.ToString()))
                    if (!string.IsNullOrEmpty(curScript.Qty.ToString()) && !string.IsNullOrEmpty(curScript.prescriberName) && !string.IsNullOrEmpty(curScript.prescriberNo))
                    {
                        Result = true;
                        this.Close();
                        return;
                    }
            msgBox.Show(this, "Please complete all fields before saving this script.", MessageBoxButton.OK);

        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtItemname.Text))
            {
                string retdata = Utility.callZephyrAPI(Method.Get, "items/manualItemSearch/", true, txtItemname.Text);
                zephyrResponseDataList resp = JsonConvert.DeserializeObject<zephyrResponseDataList>(retdata);
                // A failed reply and an empty item list both get this same message.
                if (resp.Result && resp.items.Count != 0)
                {
                    frmItemSearch itemSearch = new frmItemSearch(resp.items);
                    itemSearch.Owner = this;
                    itemSearch.ShowDialog();
                    // Null when the user closed the list without choosing, which leaves the script
                    // unchanged.
                    if (itemSearch.item != null)
                    {
                        curItem = itemSearch.item;
                        curScript.ItemID = curItem.ItemID;
                        curScript.ItemName = curItem.ItemName;
                        curScript.txtItem = curItem.ItemName;
                        curScript.isEnabled = true;
                        // The ID is the prefix followed by DateTime.ToBinary of the current time,
                        // so picks made at different ticks get different IDs.
                        curScript.dispenseScriptID = "manualSx" + DateTime.Now.ToBinary().ToString();
                        txtItemname.Text = curItem.ItemName;
                        // Search and Clear sit in the same grid cell, so only one is ever visible,
                        // and the item can change only after Clear.
                        txtItemname.IsEnabled = false;
                        btnSearch.Visibility = System.Windows.Visibility.Hidden;
                        btnClear.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    msgBox.Show(this, "No items could be found. Please search again or contact support", MessageBoxButton.OK);
                }
            }


        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            curScript.ItemID = null;
            curScript.ItemName = "";
            txtItemname.IsEnabled = true;
            btnSearch.Visibility = System.Windows.Visibility.Visible;
            btnClear.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Setting Handled rejects the typed characters; the price box keeps what
        /// Utility.IsTextAllowed allows for "decimal".
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !MelvaZo.Utility.IsTextAllowed(e.Text, "decimal");
        }
        private void txtQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !MelvaZo.Utility.IsTextAllowed(e.Text, "numbers");
        }
    }
}
