/*
 * Shows the stored license email, name and serial in editable boxes and reports whether they make
 * a valid license. The check runs when the window opens, and again after the license button stores
 * the non-blank entries. IsLicensed asks Licensing only when all three boxes are filled, shows any
 * SecurityException as a warning, and always writes the resulting message to the status label. A
 * successful check from the button also sets the cached trial file count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security;
using FlashAirDownloader.Classes;

namespace FlashAirDownloader.Forms
{
	public partial class License : Window
	{
        #region constructor

        public License()
		{
			this.InitializeComponent();
            this.SetupUI();
            // Runs once on opening so the status label reflects the stored details; the result is
            // not used here.
            this.IsLicensed();
		}

        #endregion constructor

        #region methods

        private void SetupUI()
        {
            this.txtEmail.Text = AppSettings.LicenseEmail;
            this.txtName.Text = AppSettings.LicenseName;
            this.txtSerial.Text = AppSettings.LicenseSerial;
        }

        private void close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //remove glitching effect
            if (e.Source != this.gridMain || e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // Reached only for a left press on the main grid itself, since presses on child
            // controls carry the child as their source; DragMove needs the left button held down.
            this.DragMove();
        }

        /// <summary>
        /// Saves the license details entered in the window
        /// </summary>
        private void SaveSettings()
        {
            if (!String.IsNullOrWhiteSpace(this.txtEmail.Text))
            {
                // A blank box leaves the previously stored value in place rather than clearing it.
                AppSettings.LicenseEmail = this.txtEmail.Text.Trim();
            }

            if (!String.IsNullOrWhiteSpace(this.txtName.Text))
            {
                AppSettings.LicenseName = this.txtName.Text.Trim();
            }

            if (!String.IsNullOrWhiteSpace(this.txtSerial.Text))
            {
                AppSettings.LicenseSerial = this.txtSerial.Text.Trim();
            }
        }

        /// <summary>
        /// Determines if the license UI is validly filled
        /// </summary>
        private bool IsUIValid()
        {
            bool valid = true;

            // All three boxes must hold non-whitespace text; once any check fails, the &= chain
            // stays false.
            valid &= !String.IsNullOrWhiteSpace(this.txtEmail.Text);
            valid &= !String.IsNullOrWhiteSpace(this.txtName.Text);
            valid &= !String.IsNullOrWhiteSpace(this.txtSerial.Text);

            return valid;
        }

        /// <summary>
        /// Determines if the current options are licensed
        /// </summary>
        private bool IsLicensed()
        {
            bool licensed = false;

            try
            {
                if (this.IsUIValid()) {
                    licensed = Licensing.IsValid();
                }
            }
            catch (SecurityException ex) {
                MessageBox.Show(ex.Message, "Invalid License", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // This sits in finally so the label is updated even when the check throws, in
                // which case licensed is still false.
                this.lblLicensed.Content = Licensing.GetLicenseMessage(licensed);
            }

            return licensed;
        }

        #endregion methods

        #region event handlers

        private void btnLicense_Click(object sender, RoutedEventArgs e)
        {
            this.SaveSettings();

            bool licensed = this.IsLicensed();

            if (licensed) {
                //remove the trial file limit
                GlobalCache.Instance.TrialFileCount = 1;
            }
        }

        #endregion event handlers
    }
}
