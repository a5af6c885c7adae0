/*
 * Lets the user pick one item from a list the caller supplies. After ShowDialog the caller reads
 * item, which is null when the window closed without a choice.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Security.Cryptography;
using MelvaZo;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using RestSharp;
using System.Text.Json;
using System.Windows.Controls.Primitives;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for frmItemSearch.xaml
    /// </summary>
    public partial class frmItemSearch : Window
    {
        private zephyrItemData _item;
        public zephyrItemData item
        {
            get { return _item; }
            set { _item = value; }
        }

        List<zephyrItemData> itemList;

        public frmItemSearch(List<zephyrItemData> _itemList)
        {
            this.itemList = _itemList;
            InitializeComponent();
            this.gridItemList.ItemsSource = itemList;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier choice, so Close always reports none.
            this._item = null;
            this.Close();
        }
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected SelectedItem is null, so Select also returns null.
            this._item = (zephyrItemData)gridItemList.SelectedItem;
            this.Close();
        }
    }
}
