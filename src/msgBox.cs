/*
 * Shows a modal msgbox dialog with the given message and buttons, then returns the result it holds
 * after closing.
 */
using System.Windows;
using ZephyrDispenseSystem;

namespace MelvaZo
{
    public sealed class msgBox
    {
        public static MessageBoxResult Show(Window curForm, string message, System.Windows.MessageBoxButton _btnType = MessageBoxButton.OK)
        {
            var ShowMsg = new msgbox(message, _btnType);
            // Only a loaded window becomes owner; otherwise the dialog has no owner.
            if (curForm != null && curForm.IsLoaded)
            {
                ShowMsg.Owner = curForm;
            }
            ShowMsg.ShowDialog();
            return ShowMsg.result;
        }
    }
}
