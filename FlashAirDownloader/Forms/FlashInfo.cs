using System.Net;
using System.Windows.Input;
using System.Text;
using System.IO;
using System.ComponentModel;

namespace FlashAirDownloader.Forms
{
        public partial class FlashInfo
    {
        private const string BaseUrl = "{0}/command.cgi?op={1}";
        private const int FirmwareOperation = 108;
        private const int PasswordOperation = 105;
        private const int SSIDOperation = 104;

        private string m_firmware;
        private string m_password;
        private string m_ssid;
                public FlashInfo()
        {
            InitializeComponent();
            // Hide the info grid while the values load; the completed handler restores it.
            layoutInfo.Height = 0;

            // Setup Background worker
            BackgroundWorker bw = new BackgroundWorker();
            // The three HTTP requests run off the UI thread. RunWorkerCompleted fires only after
            // DoWork returns, so the fields are fully set when they are read there.
            bw.DoWork += new DoWorkEventHandler(backgroundThread_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundThread_RunWorkerCompleted);
            bw.RunWorkerAsync();

        }

        #region Event Handlers

        /// <summary>
        /// Background Thread.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        private void backgroundThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // load all the FlashAir info
            GetFlashAirInfo();
        }

        /// <summary>
        /// Background Thread Completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        private void backgroundThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Display SSID, Password and Firmware.
            lblFirmware.Content = m_firmware;
            lblPassword.Content = m_password;
            // The PasswordBox shows the value masked, and lblPassword shows it as plain text. Both
            // sit in the same grid cell.
            pwdPassword.Password = m_password;
            lblSSID.Content = m_ssid;

            // Swap layouts.
            layoutBusy.Height = 0;
            // 106 is the sum of the XAML row heights (26 + 26 + 26 + 28), so change both together.
            layoutInfo.Height = 106;

        }

        #region Buttons/Images etc..

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // Exactly one of the two password controls is visible at a time. Hidden rather than
            // Collapsed keeps the cell size steady, and the button text names the next action.
            if (pwdPassword.Visibility == System.Windows.Visibility.Visible)
            {
                lblPassword.Visibility = System.Windows.Visibility.Visible;
                pwdPassword.Visibility = System.Windows.Visibility.Hidden;
                btnPassword.Content = "Hide Password";
                
            }
            else
            {
                lblPassword.Visibility = System.Windows.Visibility.Hidden;
                pwdPassword.Visibility = System.Windows.Visibility.Visible;
                btnPassword.Content = "Show Password";
                
            }
        }

        #endregion

        #endregion

        #region Get FlashAir Information

        /// <summary>
        /// Gets the flash air info.
        /// </summary>
        private void GetFlashAirInfo()
        {
            // The requests run one after another, and each waits up to one second. If the card
            // can't be reached, all three values come back empty.
            m_firmware = Firmware;
            m_password = Password;
            m_ssid = SSID;

        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="operation">The command.cgi operation.</param>
        /// <returns></returns>
        private string GetValue(int operation)
        {
            string url = string.Format(BaseUrl, Classes.GlobalCache.Instance.FlashAirBaseUrl, operation);
            return GetWebResponse(url);
        }


        /// <summary>
        /// Gets the web response.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        private string GetWebResponse(string url)
        {
            string value = string.Empty;

            HttpWebResponse response = null;
            Stream s = null;
            StreamReader sr = null;
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;

            // Timeout covers waiting for the response, so an absent card fails after about one
            // second.
            req.UseDefaultCredentials = true;
            req.Timeout = 1000;
            try
            {
            
                response = req.GetResponse() as HttpWebResponse;
                s = response.GetResponseStream();
                // The reply is decoded as ASCII, so any non-ASCII byte becomes '?'.
                sr = new StreamReader(s, Encoding.ASCII);
                value = sr.ReadToEnd();

            }
            catch
            {

            }
            finally
            {

                // Any of these can still be null if the failure happened before it was created, so
                // each one is checked before it is closed.
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                    sr = null;
                }
                if (s != null)
                {
                    s.Close();
                    s.Dispose();
                    s = null;
                }
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
            }

            // On any failure this is string.Empty, never null.
            return value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the firmware.
        /// </summary>
        /// <value>The firmware.</value>
        private string Firmware
        {
            // Every read sends a new request, so read it once and keep the result.
            get
            {
                return GetValue(FirmwareOperation);
            }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        private string Password
        {
            get
            {
                return GetValue(PasswordOperation);
            }
        }

        /// <summary>
        /// Gets the SSID.
        /// </summary>
        /// <value>The SSID.</value>
        private string SSID
        {
            get
            {
                return GetValue(SSIDOperation);
            }
        }

        #endregion

        /// <summary>
        /// Handles the Click event of the close control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void spMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Drag only when the press starts on the panel itself, so the close image and the
            // button keep their own clicks.
            if (e.Source == spMain)
                DragMove();
        }

    }

}
