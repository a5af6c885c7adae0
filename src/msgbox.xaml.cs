/*
 * A modal message dialog used in place of MessageBox. The constructor shows the message and makes
 * visible the buttons for the chosen MessageBoxButton. Each click records its MessageBoxResult in
 * result and then closes the window, so the caller reads result after ShowDialog returns.
 */
using System.Windows;

namespace ZephyrDispenseSystem
{
    /// <summary>
    /// Interaction logic for msgbox.xaml
    /// </summary>
    public partial class msgbox : Window
    {
        /// <summary>
        /// The button pressed; stays None when the window is closed another way.
        /// </summary>
        public MessageBoxResult result = MessageBoxResult.None;

        public msgbox(string message, MessageBoxButton btnType)
        {
            InitializeComponent();
            txtMessage.Text = message;

            switch (btnType)
            {
                case MessageBoxButton.OKCancel:
                    // The default button answers Enter, so OK and Yes are what Enter gives; Cancel
                    // and No need a click.
                    showButton(btnOK, true);
                    showButton(btnCancel, false);
                    break;
                case MessageBoxButton.YesNo:
                    showButton(btnYes, true);
                    showButton(btnNo, false);
                    break;
                // Any other choice, YesNoCancel included, shows only OK.
                default:
                    showButton(btnOK, true);
                    break;
            }
        }

        private static void showButton(System.Windows.Controls.Button btn, bool isDefault)
        {
            btn.Visibility = Visibility.Visible;
            btn.IsDefault = isDefault;
        }

        private void close(MessageBoxResult pressed)
        {
            // Set before Close, so the value is already there when ShowDialog returns to the
            // caller.
            result = pressed;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e) => close(MessageBoxResult.OK);
        private void btnCancel_Click(object sender, RoutedEventArgs e) => close(MessageBoxResult.Cancel);
        private void btnYes_Click(object sender, RoutedEventArgs e) => close(MessageBoxResult.Yes);
        private void btnNo_Click(object sender, RoutedEventArgs e) => close(MessageBoxResult.No);
    }
}
