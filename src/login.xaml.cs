/*
 * Shows the sign-in window, which may first run an external update check and then either logs in
 * automatically from stored settings or waits for credentials. Credentials are serialized to JSON
 * and posted through Utility.callZephyrAPI. A successful result stores the returned tokens in
 * zephyrSettings, after which profile data is loaded and the main window replaces this one. The
 * auto-login flag and validation token are kept only when the user asked for auto-login, and are
 * cleared otherwise.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

namespace MelvaZo
{
    /// <summary>
    /// Interaction logic for login.xaml
    /// </summary>
    public partial class login : Window
    {
        public login()
        {
            InitializeComponent();
            
            // The update check runs only outside test mode, and it blocks the constructor until
            // the external checker exits.
            if(zephyrSettings.isTest == false)
            checkForUpdate();

            // The auto-login path loads keys through config.getAPIKeys and opens the main window
            // from inside the constructor, without showing this form's fields.
            if (zephyrSettings.autoLogin)
            {
                config.getAPIKeys();
                openzephyrMain();
            }

            txtUserName.Focus();
        }
        private void checkForUpdate()
        {
            Process updateCheck = new Process();
            updateCheck.StartInfo.FileName = "wyUpdate.exe";
            //check for latest update silently, and continue only if no updates
            updateCheck.StartInfo.Arguments = "/quickcheck /justcheck /noerr";
            updateCheck.Start();
            updateCheck.WaitForExit();
            // Exit codes other than 0, 1 and 2 match no case, so startup continues without any
            // message.
            switch (updateCheck.ExitCode)
            {
                case 0: //no updates available - default
                    break;
                case 1:  // no updates or error checking
                    msgBox.Show(this, "MelvaZo could not check for updates.  Continuing with current version");
                    break;
                case 2: //updates available - start update
                    msgBox.Show(this, "MelvaZo will update to the new version");
                    // The updater is started as a separate process, and then this process is
                    // killed at once, so nothing after Kill runs.
                    Process thisApp = Process.GetCurrentProcess();
                    Process.Start("wyupdate.exe");
                    thisApp.Kill();
                    break;
            }
        }
        /// <summary>
        /// Open main form
        /// </summary>
        private void openzephyrMain()
        {
            Utility.getProfileData();
            MainWindow zephyrMain = new MainWindow();
            zephyrMain.Show();
            // The main window is shown before this one closes, so the application always has an
            // open window during the switch.
            this.Close();
        }
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            bool autoLogin = chkAutoLogin.IsChecked.GetValueOrDefault();
            // Whitespace-only input is not empty, so it passes this check and goes to the server.
            if (String.IsNullOrEmpty(txtUserName.Text) || String.IsNullOrEmpty(txtPassword.Password))
            {
                msgBox.Show(this, "Please enter Username and Password before logging in");
                return;
            }

            if (getZephyrAPI(txtUserName.Text, txtPassword.Password, autoLogin))
            {
                openzephyrMain(); 
            } else {
                msgBox.Show(this, "Login Failed");
            }
        }
        public static bool getZephyrAPI(string chemistLogin, string password, bool autoLogin)
        {
            loginDetails loginDets = new loginDetails();
            loginDets.ChemShortCode = chemistLogin;
            loginDets.chemistPassword = password;
            string body = JsonConvert.SerializeObject(loginDets, Formatting.Indented);
            
            zephyrResponseDataList loginRes = JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Post, "register/loginV112", false, "", body, Utility.getDeviceInfo()));
            // All tokens are read before Result is checked, but they are stored only on success.
            bool Result = loginRes.Result;
            string token = loginRes.token;
            string refreshToken = loginRes.refreshToken;
            string validationToken = loginRes.validationToken;
            
            if (Result)
            {
                zephyrSettings.thisAPIKey = token;
                zephyrSettings.thisREFKey = refreshToken;
                // The validation token is saved only when auto-login is chosen; otherwise it is
                // reset to an empty string.
                if (autoLogin)
                {
                    zephyrSettings.autoLogin = true;
                    zephyrSettings.validationToken = validationToken;
                }
                else
                {
                    zephyrSettings.autoLogin = false;
                    zephyrSettings.validationToken = "";
                }
                return true;
            } else {
                return false;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void btnForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            frmResetPassword frmResetPassword = new frmResetPassword();
            // ShowDialog blocks until the reset form closes.
            frmResetPassword.ShowDialog();
        }
    }
}
