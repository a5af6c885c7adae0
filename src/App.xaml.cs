using System.Linq;
using System.Windows;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // With auto sign-in, login's constructor opens MainWindow and closes itself; a closed
            // window cannot be shown, so the login form is shown only when no MainWindow was opened.
            login loginForm = new login();
            if (!Current.Windows.OfType<MainWindow>().Any())
            {
                loginForm.Show();
            }
        }
    }
}
