using System;
using System.Windows;
using FlashAirDownloader.Classes;

namespace FlashAirDownloader.Forms
{
    public partial class SplashPage
    {
        private System.Windows.Threading.DispatcherTimer timer;
        private System.Windows.Threading.DispatcherTimer checkTimer;
        /// <summary>
        /// Null means the check hasn't finished yet; true or false is its result.
        /// </summary>
        private bool? _isConnected = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="SplashPage"/> class.
        /// </summary>
        public SplashPage()
        {
            InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartTimer();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts the timer.
        /// </summary>
        private void StartTimer()
        {
            timer = new System.Windows.Threading.DispatcherTimer();
            // The splash stays up for at least three seconds.
            timer.Interval = TimeSpan.FromSeconds(3);
            timer.Tick += new EventHandler(timer_tick);
            timer.Start();

            // startup timer
            checkTimer = new System.Windows.Threading.DispatcherTimer();
            // The short delay lets the window render first, because the check runs on the UI
            // thread and holds it until it returns.
            checkTimer.Interval = TimeSpan.FromMilliseconds(100);
            checkTimer.Tick += new EventHandler(checkTimer_Tick);
            checkTimer.Start();

            lblVersion.Content = string.Format("Version {0}", AppSettings.Version);

        }

        /// <summary>
        /// Handles the Tick event of the checkTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void checkTimer_Tick(object sender, EventArgs e)
        {
            // halt time.
            checkTimer.Stop();
            // The timer is stopped first so the check runs only once.
            CheckWebSiteAccess();
        }

        /// <summary>
        /// Handles the tick event of the timer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void timer_tick(object sender, EventArgs e)
        {
            // stop ticker
            timer.Stop();

            // check for any issues changing pages.
            if (_isConnected != null)
            {
                // A warning appears only when the card couldn't be reached; the window closes in
                // both cases.
                if (_isConnected == false)
                    MessageBox.Show("The FlashAir Device is not contactable.\r\nPlease ensure that your network is switched to your FlashAir access point before trying again.");

                // Close the window
                this.Close();
            }
            else
            {
                // just in case the actions are not complete
                timer.Interval = TimeSpan.FromSeconds(1);
                // No result yet, so check again every second until one arrives.
                timer.Start();
            }
        }

        /// <summary>
        /// Checks the web site access.
        /// </summary>
        private void CheckWebSiteAccess()
        {
            _isConnected = FlashAirWebReader.Ping();
        }
        
        #endregion

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected
        {
            get
            {
                // An unfinished check counts as not connected.
                return _isConnected ?? false;
            }
        }
    }
}
