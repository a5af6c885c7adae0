/*
 * Runs a password-reset window in two steps. First the user enters an email and requests a reset
 * code, which enables the password and code boxes. When focus leaves either password box, the
 * handler updates two flags and colours the boxes green or red. The first box's handler sets
 * passSyntaxAccept, and the confirm box's handler reads it to decide passAccept. Save checks
 * passAccept, then posts the email, new password and code for validation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;
using RestSharp;
using Dapper;
using System.Data.SqlClient;

namespace MelvaZo
{
    public partial class frmResetPassword : Window
    {
        /// <summary>
        /// Holds the result of Utility.checkPassword from the last time the first box lost focus;
        /// only the confirm box's handler reads it.
        /// </summary>
        bool passSyntaxAccept = false;
        /// <summary>
        /// Only this flag gates Save. It is set only when both boxes match and the first passed the
        /// strength check, and it is cleared on a mismatch and in the not-strong-enough branch.
        /// </summary>
        bool passAccept = false;

        public frmResetPassword()
        {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {


            // All three conditions must hold at once: accepted passwords, a non-empty email and a
            // code exactly six characters long. If any fails, the catch-all message at the else is
            // shown.
            if (passAccept && !string.IsNullOrEmpty(txtEmail.Text) && txtCode.Text.Length == 6)
            {
                ZephyrProfileResponse zephyrmodel = new ZephyrProfileResponse()
                {
                    email = txtEmail.Text,
                    chemistPass = txtPassword.Password,
                    token = txtCode.Text
                };
                string json = JsonConvert.SerializeObject(zephyrmodel, Formatting.Indented);
                // Sends the indented JSON of email, new password and token to the token-validation
                // endpoint and gets back the raw response text.
                string zephyrResponse = Utility.callZephyrAPI(Method.Post, "register/tokenValidate/", false, "", json, "");

                // A literal "Not Found" reply is handled as its own case and never reaches
                // JsonConvert.DeserializeObject.
                if (zephyrResponse == "Not Found")
                {
                    msgBox.Show(this, "If this email address exists as a user, an email has been sent.", MessageBoxButton.OK);
                }
                else
                {
                    var zephyrResult = JsonConvert.DeserializeObject<zephyrResponseDataList>(zephyrResponse);
                    // Only a true Result shows the success message and closes the window; a false
                    // Result shows nothing and leaves the form open for another try.
                    if (zephyrResult.Result)
                    {
                        msgBox.Show(this, "Your password has been updated. Please log in again with your Username and new password.", MessageBoxButton.OK);
                        Close();
                        return;
                    }
                }
            }
            else
                msgBox.Show(this, "Please check you have your email, password, confirmation password and code (6 digits) supplied then try again.", MessageBoxButton.OK);


        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application rather than just closing this window.
            Application.Current.Shutdown();
        }

        private void btnSendCode_Click(object sender, RoutedEventArgs e)
        {
            // An email that fails the format check gets a red border and focus, and the code
            // request stops here.
            if (!Utility.IsValidEmail(txtEmail.Text))
            {
                msgBox.Show(this, "You have not entered an email address in the correct format.", MessageBoxButton.OK);
                txtEmail.BorderBrush = Brushes.Red;                
                txtEmail.Focus();
                return;
            }
            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                msgBox.Show(this, "Please enter a valid email before proceeding", MessageBoxButton.OK);
                txtEmail.BorderBrush = Brushes.Red;
               
                txtEmail.Focus();
                return;
            }

            // start calling the API

            ZephyrProfileResponse zephyrmodel = new ZephyrProfileResponse()
            {
                email = txtEmail.Text,

            };
            string json = JsonConvert.SerializeObject(zephyrmodel, Formatting.Indented);
            string zephyrResponse = Utility.callZephyrAPI(Method.Post, "register/passwordReset/", false, "", json, "");
            // The message below is the same whatever the response contains, so it does not depend
            // on whether the email exists.
            var zephyrResult = JsonConvert.DeserializeObject<zephyrResponseDataList>(zephyrResponse);
           
            msgBox.Show(this, "If this is a valid email address a Reset Code has been sent to your email address"
                + Environment.NewLine + "Create a new password below, then input the reset code to confirm your change.",
                MessageBoxButton.OK);

            // enable the form
            txtPassword.IsEnabled = true;
            // The confirm box and code box are enabled here, after a code request, so the new
            // password can be entered.
            txtPassword2.IsEnabled = true;
            txtCode.IsEnabled = true;
            txtPassword.Focus();   
        }

        private void txtPassword_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The background brush shows the strength result straight away, but Save is still
            // gated only by passAccept.
            if (Utility.checkPassword(txtPassword.Password))
            {
                passSyntaxAccept = true;
                txtPassword.Background = myBrushes.yes;
            }
            else
            {
                passSyntaxAccept = false;
                txtPassword.Background = myBrushes.no;

            }

        }

        private void txtPassword2_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Check Passwords match

            if (txtPassword.Password != txtPassword2.Password)
            {
                // On a mismatch, only the confirm box is cleared and passAccept is reset, so Save
                // refuses until both boxes match again.
                txtPassword.Background = myBrushes.no;
                txtPassword2.Background = myBrushes.no;
                msgBox.Show(this, "Your Passwords do not match, please check again", MessageBoxButton.OK);
                txtPassword2.Password = "";
                passAccept = false;
            }

            else if (passSyntaxAccept) // session password is valid
            {
                passAccept = true;
                txtPassword.Background = myBrushes.yes;
                txtPassword2.Background = myBrushes.yes;
            }
            else
            {
                // The passwords match but are too weak, so both boxes are cleared and focus
                // returns to the first box. Leaving that box runs the strength check again.
                msgBox.Show(this, "Your Passwords match however are not strong enough. Please see the rules to the right of the password box", MessageBoxButton.OK);
                txtPassword.Password = "";
                txtPassword2.Password = "";
                passAccept = false;
                txtPassword.Background = myBrushes.no;
                txtPassword2.Background = myBrushes.no;
                txtPassword.Focus();

            }


        }
    }
}
