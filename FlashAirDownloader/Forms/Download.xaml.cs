/*
 * Shows a confirmation window for downloading a list of FlashAirItem entries and lets the user
 * pick a destination folder, a filing mode and an overwrite mode. Confirming saves the settings
 * and runs a CopyWorker on a BackgroundWorker thread. The worker's FileCopying and FileCopied
 * events are marshalled back to the UI thread through the Dispatcher, where they update shared
 * counters and the progress labels and bars. FileCopying records the running file's size in
 * m_currentFileSize, and FileCopied later adds that size to m_downloadedBytes, so the two events
 * depend on arriving in that order for each file.
 */
namespace FlashAirDownloader.Forms {
    using FlashAirDownloader.Classes;
    using GalbeFen.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    public partial class Download : Window {
        /// <summary>
        /// These delegate types match the two copier handlers, so each handler can re-invoke itself
        /// through Dispatcher.Invoke when it is raised on the worker thread.
        /// </summary>
        public delegate void UIFileCopiedDelegate(FileCopiedEventArgs args);
        public delegate void UIFileCopyingDelegate(FileCopyingEventArgs args);

        /// <summary>
        /// The size passed in is used only in the confirmation text; progress percentages use
        /// m_totalSize instead.
        /// </summary>
        private double m_downloadSize;
        private IList<FlashAirItem> m_downloadItems;
        private CopySettings m_copySettings;

        /// <summary>
        /// Holds the bytes of finished files; while a file is running, its copied bytes are added
        /// on top in copier_FileCopying.
        /// </summary>
        private double m_downloadedBytes;
        /// <summary>
        /// Holds the last total reported by FileCopying for the running file; copier_FileCopied
        /// adds it to m_downloadedBytes when the file ends.
        /// </summary>
        private double m_currentFileSize;
        private int m_downloadedCount;
        private int m_totalCount;
        /// <summary>
        /// Replaced on every FileCopied event by the worker's own skipped, total-byte and
        /// total-file figures.
        /// </summary>
        private int m_skippedCount;
        private long m_totalSize;
        private CopyWorker m_copyWorker;

        public Download(IList<FlashAirItem> items, double downloadSize) {
            InitializeComponent();

            m_copySettings = new CopySettings();

            m_downloadSize = downloadSize;
            m_downloadItems = items;
            // Folders are subtracted from the file count but their SizeInBytes still goes into
            // m_totalSize. For example, three items with one folder give m_totalCount 2.
            m_totalCount = items.Count( );
            foreach (FlashAirItem f in items) {
                if (f.IsFolder) {
                    m_totalCount--;
                }
                m_totalSize += f.SizeInBytes;
            }

            // The window starts with the question panel at full height and the progress panel
            // collapsed; btnYes_Click swaps them.
            Height = 260;
            layoutQuestion.Height = 260;
            layoutProcess.Height = 0;

            SetupAreYouSure();
            SetupCopySettings();
        }

        private void SetupAreYouSure() {
            string message = string.Format("You are about to download {0} items, {1}.\r\nAre you sure?",
                               m_downloadItems.Count, FileUtil.GetFormattedFileSize(m_downloadSize, 2));

            // When the licence check fails and the trial count has reached its maximum, this text
            // replaces the normal question.
            if (!Licensing.IsValid() && GlobalCache.Instance.TrialFileCount >= GlobalCache.Instance.TrialFileMax) {
                message = "Your trial is over. To purchase a license for a minimal fee please click Buy Now";
            }

            lblMessage.Text = message;
        }

        private void SetupDownloadingUI() {
        }

        /// <summary>
        /// Copies the settings into the controls. It runs after every change, so the Yes button's
        /// enabled state follows IsValid, for example once a destination is chosen.
        /// </summary>
        private void SetupCopySettings() {
            lblDestination.Content = m_copySettings.DestinationFolder;

            // A mode outside the listed cases leaves every radio button in its current state.
            switch (m_copySettings.FilingMode) {
                case TFilingMode.None:
                    radioNone.IsChecked = true;
                    break;
                case TFilingMode.Year:
                    radioYear.IsChecked = true;
                    break;
                case TFilingMode.YearMonth:
                    radioYearMonth.IsChecked = true;
                    break;
                case TFilingMode.YearMonthDay:
                    radioYearMonthDay.IsChecked = true;
                    break;
            }

            switch (m_copySettings.CopyMode) {
                case TCopyMode.OverwriteAlways:
                    radioOverwriteAlways.IsChecked = true;
                    break;
                case TCopyMode.OverwriteIfDifferent:
                    radioOverwriteIfSizeDifferent.IsChecked = true;
                    break;
                case TCopyMode.OverwriteIfNewer:
                    radioOverwriteIfNewer.IsChecked = true;
                    break;
            }

            btnYes.IsEnabled = m_copySettings.IsValid;
        }

        private void UpdateCopySettings() {
            // Overwrite-always is the fallback when neither other choice is checked; if-newer is
            // tested before if-size-different.
            TCopyMode copyMode = TCopyMode.OverwriteAlways;
            if ((bool)radioOverwriteIfNewer.IsChecked) {
                copyMode = TCopyMode.OverwriteIfNewer;
            } else if ((bool)radioOverwriteIfSizeDifferent.IsChecked) {
                copyMode = TCopyMode.OverwriteIfDifferent;
            }

            TFilingMode filingMode = TFilingMode.None;
            // IsChecked is a nullable bool, so comparing with true treats an unset state as
            // unchecked.
            if (radioYear.IsChecked == true) {
                filingMode = TFilingMode.Year;
            } else if (radioYearMonth.IsChecked == true) {
                filingMode = TFilingMode.YearMonth;
            } else if (radioYearMonthDay.IsChecked == true) {
                filingMode = TFilingMode.YearMonthDay;
            }

            m_copySettings.CopyMode = copyMode;
            m_copySettings.FilingMode = filingMode;
        }

        #region " Controls "

        private void btnNo_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e) {
            // The layout switches to the progress panel before the save is attempted, and the
            // process panel height follows the window height minus 10.
            layoutQuestion.Height = 0;
            Height = 180;
            layoutProcess.Height = Height - 10;
            MainPanel.Height = Height - 10;
            layoutProcess.Visibility = Visibility.Visible;
            
            UpdateCopySettings();
            SetupCopySettings();

            string error = string.Empty;
            // If the save fails, the error is shown and the method returns before any worker
            // starts; the window stays on the progress layout.
            if (m_copySettings.Save(out error) == false) {
                MessageBox.Show(error, "Error");
                return;
            }

            // The copy runs off the UI thread so the window keeps repainting; only the completion
            // handler is attached here.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += workerThread_DoWork;
            worker.RunWorkerCompleted += workerThread_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens at the current destination if one is set, and at the My Computer
            // root otherwise.
            if (!string.IsNullOrWhiteSpace(m_copySettings.DestinationFolder)) {
                dialog.SelectedPath = m_copySettings.DestinationFolder;
            } else {
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;
            }

            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK) {
                // Only an OK result stores the new path; cancelling keeps the previous
                // destination.
                lblDestination.Content = m_copySettings.DestinationFolder = dialog.SelectedPath;
            }

            // The radio choices made so far are kept when the settings are shown again.
            UpdateCopySettings();
            SetupCopySettings();
        }

        private void workerThread_DoWork(object sender, DoWorkEventArgs e) {
            // The worker is kept in a field so btnFinished_Click can cancel it, and its events are
            // raised on this background thread.
            m_copyWorker = new CopyWorker();
            m_copyWorker.FileCopied += copier_FileCopied;
            m_copyWorker.FileCopying += copier_FileCopying;
            m_copyWorker.Execute(m_downloadItems, m_copySettings);
        }

        // Runs on the UI thread; an error thrown while the copy starts is shown here.
        private void workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Error != null) {
                MessageBox.Show(e.Error.Message, "Error");
            }
        }

        private void copier_FileCopying(FileCopyingEventArgs args) {
            // On the worker thread CheckAccess is false, and Invoke blocks until the handler has
            // run on the UI thread, so every counter field is read and written only there.
            if (this.Dispatcher.CheckAccess()) {
                // For example, 3000 finished bytes plus 500 copied from the current file give
                // 3500. With m_totalSize at 10000 the percentage is 0.35, shown as 35 % with the
                // bar at 35.
                double totalBytes = m_downloadedBytes + args.FileBytesCopied;
                m_currentFileSize = args.FileTotalBytes;
                // If m_totalSize is 0, this double division gives NaN or infinity rather than
                // throwing.
                double percentage = totalBytes / (m_totalSize * 1.0);
                lblCurrentFile.Content = args.File;
                progressCurrentFile.Value = args.Percentage;
                lblCurrentFilePercentage.Content = FileUtil.GetFormattedFileSize(args.FileBytesCopied, 1);
                lblAllFilesPercentage.Content = String.Format("{0:P0}", percentage);
                progressAllFiles.Value = (percentage * 100);

                string currentSizeFormatted = FileUtil.GetFormattedFileSize(totalBytes, 1);
                string totalSizeFormatted = FileUtil.GetFormattedFileSize(m_totalSize, 1);
                string message = string.Format("Copied {0} of {1} files, [Skipped {2}]", m_downloadedCount, m_totalCount, m_skippedCount);
                string size = string.Format("({0} of {1}, {2}, Time Left: {3})", currentSizeFormatted, totalSizeFormatted, args.Speed, args.EtaDisplay);
                lblProgressMessage.Content = message;
                lblSizeMessage.Content = size;
            } else {
                this.Dispatcher.Invoke(new UIFileCopyingDelegate(copier_FileCopying), args);
            }
        }

        private void copier_FileCopied(FileCopiedEventArgs args) {
            if (this.Dispatcher.CheckAccess()) {
                // Only files reported as Downloaded raise the copied count, but m_currentFileSize
                // is added either way, so skipped files still advance the byte total.
                if (args.Downloaded) {
                    m_downloadedCount++;
                }
                m_downloadedBytes += m_currentFileSize;
                m_skippedCount = args.SkippedFiles;
                // The worker's totals overwrite the figures the constructor computed from the item
                // list.
                m_totalSize = args.TotalBytes;
                m_totalCount = args.TotalFiles;

                string totalSizeFormatted = FileUtil.GetFormattedFileSize(m_totalSize, 1);
                lblCurrentFile.Content = args.File;
                lblAllFilesPercentage.Content = String.Format("{0:P0}", args.BytePercentage);
                progressCurrentFile.Value = 100.0;
                progressAllFiles.Value = (args.BytePercentage * 100.0);

                // The Finished button appears only when FilePercentage is exactly 1.0.
                if (args.FilePercentage == 1.0) {
                    btnFinished.Visibility = Visibility.Visible;
                }

                string currentSizeFormatted = FileUtil.GetFormattedFileSize(args.CurrentBytes, 1);
                // Elapsed time runs from the worker's reported start to the moment this handler
                // runs on the UI thread.
                if (args.IsFinished) {
                    TimeSpan span = DateTime.Now - args.Start;
                    string time = TimeUtil.ToString(span, true);
                    string message = string.Format("Copied {0} of {1} files, [Skipped {2}] - Completed in {3}", args.FileCount, args.TotalFiles, m_skippedCount, time);
                    lblProgressMessage.Content = message;
                    lblSizeMessage.Content = string.Empty;
                } else {
                    string message = string.Format("Copied {0} of {1} files, [Skipped {2}]", args.FileCount, args.TotalFiles, m_skippedCount);
                    string size = string.Format("({0} of {1}, {2}, Time Left: {3})", currentSizeFormatted, totalSizeFormatted, args.Speed, args.EtaDisplay);
                    lblProgressMessage.Content = message;
                    lblSizeMessage.Content = size;
                }
            } else {
                this.Dispatcher.Invoke(new UIFileCopiedDelegate(copier_FileCopied), args);
            }
        }

        private void btnFinished_Click(object sender, RoutedEventArgs e) {
            // Cancel is called on the worker before the window closes.
            m_copyWorker.Cancel();
            Close();
        }

        private void close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Closes directly; unlike btnFinished_Click, this does not call Cancel on
            // m_copyWorker.
            Close();
        }

        #endregion
    }
}
