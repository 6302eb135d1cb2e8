/*
 * Asks whether to monitor a folder and lets the user pick a destination folder, filing mode and
 * poll interval. After confirmation it runs a MonitorWorker on a BackgroundWorker and shows its
 * progress. At first only the question layout is shown. Yes copies the on-screen choices into the
 * MonitorSettings and saves them, and only if the save succeeds does it create and start the
 * worker. The worker's FileCopying and FileMonitored events are marshalled to the UI thread, where
 * they share m_downloadedBytes to show a running total. When the worker stops monitoring, the
 * question layout returns, or the form closes if the trial limit is reached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FlashAirDownloader.Classes;
using GalbeFen.Common;
using FD=System.Windows.Forms;

namespace FlashAirDownloader.Forms
{
	/// <summary>
	/// Interaction logic for Monitor.xaml
	/// </summary>
	public partial class Monitor : Window
	{
		#region fields

		/// <summary>
		/// Height in pixels given to the question layout, used on opening and again when monitoring
		/// ends.
		/// </summary>
		private int m_height = 204;
		private IList<FlashAirItem> m_items=null;
        private MonitorSettings m_monitorSettings;
        private MonitorWorker m_monitorWorker;
        private string m_monitorPath;

        /// <summary>
        /// Bytes reported by the last FileMonitored event; FileCopying adds the current file's
        /// copied bytes to it for the session total, and both handlers run on the UI thread.
        /// </summary>
        private long m_downloadedBytes;

		#endregion fields

		#region constructor
        
        public Monitor(IList<FlashAirItem> items, string monitorPath)
        {     
			this.InitializeComponent();

            m_items = items;
            m_monitorPath = monitorPath;
            // Settings are loaded for this path before SetupMonitorSettings reads them into the
            // controls.
            m_monitorSettings = new MonitorSettings(monitorPath);
			           
			this.SetupQuestion();
            this.SetupMonitorSettings();
		}

        #endregion constructor

        #region methods

		private void SetupQuestion()
		{
            this.txtMessage.Text = String.Format("This will monitor the {0} folder for new files.", m_monitorPath);
			this.layoutMonitor.Visibility = Visibility.Collapsed;
			this.layoutQuestion.Height = m_height;
		}

        private void SetupMonitorSettings()
        {
            this.lblDestination.Content = m_monitorSettings.DestinationFolder;

            // Each listed filing mode checks its radio button; any other value leaves the radios
            // as they were.
            switch (m_monitorSettings.FilingMode)
            {
                case TFilingMode.None:
                    this.radioNone.IsChecked = true;
                    break;
                case TFilingMode.Year:
                    this.radioYear.IsChecked = true;
                    break;
                case TFilingMode.YearMonth:
                    this.radioYearMonth.IsChecked = true;
                    break;
                case TFilingMode.YearMonthDay:
                    this.radioYearMonthDay.IsChecked = true;
                    break;
            }

            this.intPollInterval.Value = m_monitorSettings.PollInterval;
            // Yes can be pressed only while the settings report themselves valid; Browse calls
            // this method again to refresh that state.
            this.btnYes.IsEnabled = m_monitorSettings.IsValid;
        }

        private void UpdateMonitorSettings()
        {
            // None is the fallback, since radioNone is never tested: if none of the other three is
            // checked, the mode becomes None.
            TFilingMode fmode = TFilingMode.None;

            if (this.radioYear.IsChecked.GetValueOrDefault()) {
                fmode = TFilingMode.Year;
            }
            else if (this.radioYearMonth.IsChecked.GetValueOrDefault()) {
                fmode = TFilingMode.YearMonth;
            }
            else if (this.radioYearMonthDay.IsChecked.GetValueOrDefault()) {
                fmode = TFilingMode.YearMonthDay;
            }

            m_monitorSettings.FilingMode = fmode;

            // An empty interval box keeps the previous poll interval.
            if (this.intPollInterval.Value.HasValue) {
                m_monitorSettings.PollInterval = this.intPollInterval.Value.Value;
            }
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
		}

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // The worker is created only when Yes saves the settings, so it may still be null
            // here.
            if (m_monitorWorker != null) {
                m_monitorWorker.Stop();
            }
            this.Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            this.layoutQuestion.Height = 0;
            // The question area collapses to zero height and the monitor area takes 164, so with
            // the 10 added for the title bar the window becomes 174 high.
            this.layoutMonitor.Height = 164;

            //height of layoutProgress + labelInfo
            this.spMain.Height = 164;

            //add height of the title bar
            this.Height = this.spMain.Height + 10;

            this.layoutMonitor.Visibility = Visibility.Visible;
            this.txtMessage.Text = String.Format("Now monitoring '{0}' for new files.", m_monitorPath);

            // The layout switches before the settings are saved, so if Save returns false the
            // monitor layout stays shown behind the error message.
            this.UpdateMonitorSettings();

            string monitorErrors = String.Empty;

            // Save reports its problems through monitorErrors, which is shown when it returns
            // false.
            if (m_monitorSettings.Save(out monitorErrors))
            {
                // created here so that Stop finds it even before the background thread runs
                m_monitorWorker = new MonitorWorker();
                // use a worker thread so monitoring does not block the UI
                BackgroundWorker workerThread = new BackgroundWorker();
                workerThread.DoWork += new DoWorkEventHandler(workerThread_DoWork);
                workerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerThread_RunWorkerCompleted);
                workerThread.RunWorkerAsync();
            }
            else
            {
                MessageBox.Show(monitorErrors, "Error", MessageBoxButton.OK);
            }            
		}

        private void workerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Handlers are attached on the worker thread just before Start, so events from Start
            // arrive off the UI thread and each handler marshals itself back.
            m_monitorWorker.FileCopying += new MonitorWorker.FileCopyingEventHandler(worker_FileCopying);
            m_monitorWorker.FileMonitored += new MonitorWorker.FileMonitoredEventHandler(worker_FileMonitored);
            m_monitorWorker.Start(m_monitorSettings);
        }

        /// <summary>
        /// Runs on the UI thread; an error that stopped the monitoring is shown here.
        /// </summary>
        private void workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Error is set when DoWork threw, including an exception from Start.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK);
            }
        }

        #region event handlers
        public delegate void UIFileMonitoredDelegate(FileMonitorStatusEventArgs args);
        /// <summary>
        /// Invoke safe way
        /// </summary>
        /// <param name="args"></param>
        private void worker_FileMonitored(FileMonitorStatusEventArgs args)
        {
            // Dispatcher.Invoke is synchronous, so the worker thread waits while this same method
            // runs again on the UI thread and takes this branch.
            if (this.Dispatcher.CheckAccess())
            {
                string formatted = FileUtil.GetFormattedFileSize(args.TotalBytes, 1);
                string msg = String.Format("{0} files moved ({1}).", args.FilesCopied, formatted);

                this.lblTotalSize.Content = msg;
                // A finished pass fills the bar, and the stored total becomes the base for the
                // next FileCopying sums.
                this.progressCurrentFile.Value = 100;
                m_downloadedBytes = args.TotalBytes;

                // Once the worker has stopped, the form returns to the question layout so
                // monitoring can be started again, unless the trial limit has been reached, in
                // which case it closes.
                if (!m_monitorWorker.IsMonitoring)
                {
                    this.layoutMonitor.Visibility = Visibility.Collapsed;
                    this.layoutQuestion.Visibility = Visibility.Visible;

                    this.layoutQuestion.Height = m_height;
                    this.spMain.Height = m_height;

                    if (GlobalCache.Instance.TrialLimitReached) {
                        this.Close();
                        return;
                    }
                }
            }
            else
            {
                this.Dispatcher.Invoke(new UIFileMonitoredDelegate(worker_FileMonitored), args);
            }
        }

        public delegate void UIFileCopyingDelegate(FileCopyingEventArgs args);
        /// <summary>
        /// Invoke safe way
        /// </summary>
        /// <param name="args"></param>
        private void worker_FileCopying(FileCopyingEventArgs args)
        {
            if (this.Dispatcher.CheckAccess())
            {
                // Example: 5,000,000 bytes from earlier passes plus 1,200,000 copied of the
                // current file gives 6,200,000 for the session.
                double totalForThisSession = m_downloadedBytes + args.FileBytesCopied;
                string formattedSize = FileUtil.GetFormattedFileSize(totalForThisSession, 1);                

                this.lblCurrentFile.Content = args.File;
                this.progressCurrentFile.Value = args.Percentage;
                this.lblCurrentFilePercentage.Content = FileUtil.GetFormattedFileSize(args.FileBytesCopied, 1);

                // how many files, how large on this session
                string msg = String.Format("Moving {0} of {1} files found ({2}).", args.FilesMoved + 1, args.FilesToMove, formattedSize);

                // FilesMoved counts finished files, so adding 1 gives the position of the one in
                // progress: with 0 moved of 3 found, the label reads "Moving 1 of 3".
                this.lblTotalSize.Content = msg;
            }
            else
            {
                this.Dispatcher.Invoke(new UIFileCopyingDelegate(worker_FileCopying), args);
            }
        }

        #endregion event handlers

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            FD.FolderBrowserDialog folderDialog = new FD.FolderBrowserDialog();

            // An existing destination opens the dialog there; otherwise browsing starts at the
            // computer root.
            if (!String.IsNullOrWhiteSpace(m_monitorSettings.DestinationFolder)) {
                folderDialog.SelectedPath = m_monitorSettings.DestinationFolder;
            }
            else {
                folderDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            }

            if (folderDialog.ShowDialog() == FD.DialogResult.OK)
            {
                m_monitorSettings.DestinationFolder = folderDialog.SelectedPath;
            }

            // Runs even on cancel. The on-screen choices are taken into the settings first, so
            // showing them again keeps them; they are saved only when Yes is pressed.
            this.UpdateMonitorSettings();
            this.SetupMonitorSettings();
        }

        #endregion methods
    }
}
