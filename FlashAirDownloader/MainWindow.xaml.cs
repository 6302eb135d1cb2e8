/*
 * A window that lists one folder of the card in gridItems. Users open folders or files, move up a
 * level, and send selected items to the download or monitor dialogs. GetFiles is the only place
 * that replaces m_items and m_currentDirectory, and it also rebinds the grid, so every navigation
 * step goes through it. CheckLicense runs at start-up and again after each download, monitor or
 * license dialog. Once an unlicensed trial has used up its file count, it disables the two action
 * buttons and asks the user to buy, or closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using FlashAirDownloader.Classes;
using System.IO;
using FlashAirDownloader.Forms;
using System.Diagnostics;
using System.Threading;

namespace FlashAirDownloader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The list currently shown in the grid. Select-all and download walk this list, not the
        /// grid rows.
        /// </summary>
        private List<FlashAirItem> m_items = new List<FlashAirItem>();
        private string m_currentDirectory;

        /// <summary>
        /// InitializeComponent must come first, because CheckLicense and SetupWindowSize set
        /// properties on named controls. The empty path loads the card's top folder.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            CheckLicense();
            GetFiles(string.Empty);
            SetupWindowSize();
        }

        /// <summary>
        /// Rebinding the grid's DataContext to the new list makes the grid show it.
        /// </summary>
        private void GetFiles(string path)
        {
            m_items = FlashAirWebReader.GetItems(path);
            m_currentDirectory = path;
            gridItems.DataContext = m_items;
        }

        private void ShowFlashInfo()
        {
            CheckLicense();
            FlashInfo info = new FlashInfo();
            info.Owner = this;
            info.ShowDialog();
        }

        private void ShowLicenseInfo()
        {
            License license = new License();
            license.Owner = this;
            license.ShowDialog();
        }

        private void CheckLicense()
        {
            // Computes the license state once, so the label and the trial check below agree.
            bool licensed = Licensing.IsValid();
            lblLicense.Content = Licensing.GetLicenseMessage(licensed);

            // For example, an unlicensed copy with TrialFileCount 10 and TrialFileMax 10 goes into
            // this branch.
            if (!licensed && GlobalCache.Instance.TrialFileCount >= GlobalCache.Instance.TrialFileMax)
            {
                //limit reached
                btnDownload.IsEnabled = false;
                btnMonitor.IsEnabled = false;
                Buy buy = new Buy();
                buy.Owner = this;
                buy.ShowDialog();
                // Compared with true because BuyNow can be null as well as true or false. The
                // window stays open only if a license entered in the License dialog now checks as
                // valid.
                if (buy.BuyNow == true)
                {
                    ShowLicenseInfo();
                    if (!Licensing.IsValid())
                    {
                        Close();
                    }
                }
                else
                {
                    Close();
                }
            }
            else
            {
                // Re-enabled here, so a limit branch that keeps the window open is undone the next
                // time the check passes.
                btnDownload.IsEnabled = true;
                btnMonitor.IsEnabled = true;
            }
        }

        private void ProcessItemClick()
        {
            // Works on the grid's current item, so both a click on an item's image and a
            // double-click on a row go through here.
            FlashAirItem item = gridItems.Items.CurrentItem as FlashAirItem;
            if (item != null)
            {
                if (item.IsFolder)
                {
                    //go up a level
                    if (item.Name == "..")
                    {
                        // For "..", the first row carries PreviousFolder, which is the folder to
                        // go back to.
                        FlashAirItem parentItem = gridItems.Items[0] as FlashAirItem;
                        GetFiles(parentItem.PreviousFolder);
                    }
                    else
                    {
                        //change folders..
                        GetFiles(item.File);
                    }
                }
                else
                {
                    // A file is not downloaded here: its Url is started as a process with a hidden
                    // window style, and the Process object is disposed straight away.
                    Process process = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.FileName = item.Url;
                    process.StartInfo = startInfo;
                    process.Start();
                    process.Dispose();
                }
            }
        }

        private void SetupWindowSize()
        {
            // There is no default case, so an undefined stored value leaves the window at its XAML
            // size.
            switch (AppSettings.SizeMode)
            {
                case TSizeMode.Large:
                    Height = 740;
                    Width = 480;
                    break;
                case TSizeMode.Regular:
                    Height = 568;
                    Width = 400;
                    break;
            }
        }

        #region Events

        #region select all
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (FlashAirItem item in m_items)
            {
                item.IsSelected = true;
            }
            // Refreshes the grid so the rows show the changed IsSelected flags.
            gridItems.Items.Refresh();
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (FlashAirItem item in m_items)
            {
                item.IsSelected = false;
            }
            gridItems.Items.Refresh();
        }
        #endregion

        #region itemclick
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ProcessItemClick();
        }
        #endregion

        private void KeyBack(KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Back)
            {
                //go up a level if we can
                FlashAirItem upitem = gridItems.Items[0] as FlashAirItem;
                // The parent path is everything before the last "/": "/DCIM/100" gives "/DCIM",
                // and "/DCIM" gives "", which is the top folder that the constructor loads.
                int ix = upitem.Path.LastIndexOf("/");
                // An empty Path means the list is already at the top, so Backspace does nothing.
                if (!string.IsNullOrEmpty(upitem.Path))
                {
                    string back = upitem.Path.Substring(0, ix);
                    GetFiles(back);
                }
            }
        }

        private void MenuInfo_Click(object sender, RoutedEventArgs e)
        {

        }

        #region Controls

        #region RefreshControl
        private void gridItem_UpMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Needs at least one row, because it reloads the folder named by the first row's Path.
            FlashAirItem upitem = gridItems.Items[0] as FlashAirItem;
            GetFiles(upitem.Path);
        }

        private void Refresh_MouseUp(object sender, MouseButtonEventArgs e)
        {
            GetFiles(m_currentDirectory);
        }
        #endregion

        #region Grid

        private void gridItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ProcessItemClick();
        }
        #endregion

        #region Buttons

        private void Image_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            ShowFlashInfo();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            List<FlashAirItem> items = new List<FlashAirItem>();
            // Adds up the selected items' sizes for the Download dialog. A selection whose sizes
            // add to 0 gets the same message as an empty selection.
            double fileSize = 0;
            foreach (FlashAirItem item in m_items)
            {
                if (item.IsSelected == true)
                {
                    items.Add(item);
                    fileSize = fileSize + item.SizeInBytes;
                }
            }
            if (fileSize > 0)
            {
                Download download = new Download(items, fileSize);
                download.Owner = this;
                download.ShowDialog();
                // Downloads may count toward the trial, so the license is checked again and the
                // buttons may be disabled.
                CheckLicense();
            
            }
            else
            {
                MessageBox.Show("Please select some items to download", "No items selected", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void btnMonitor_Click(object sender, RoutedEventArgs e)
        {
            // Gets the whole current list and folder, not just the selected items.
            Forms.Monitor monitor = new Forms.Monitor(m_items, m_currentDirectory);
            monitor.Owner = this;
            monitor.ShowDialog();
            CheckLicense();
        }

        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            KeyBack(e);
        }
        #endregion

        #region AppControls

        private void settings_Click(object sender, MouseButtonEventArgs e)
        {
            Settings settings = new Settings();
            settings.Owner = this;
            settings.ShowDialog();
            SetupWindowSize();
            // Blocks the UI thread for 200 ms before reloading the current folder.
            Thread.Sleep(200);
            GetFiles(m_currentDirectory);


        }

        private void license_Click(object sender, MouseButtonEventArgs e)
        {
            ShowLicenseInfo();
            CheckLicense();

        }

        private void close_Click(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void minimise_Click(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Drags only when the press lands on gridToolbar itself, not on controls inside it.
            if (e.Source.Equals(gridToolbar))
            {
                try
                {
                    // DragMove throws unless the left mouse button is down, and any exception here
                    // is ignored.
                    DragMove();
                }
                catch
                {
                }
            }
        }

        private void about_Click(object sender, MouseButtonEventArgs e)
        {
            About about = new About();
            about.Owner = this;
            about.ShowDialog();
        }
        #endregion

        #endregion

        #endregion
    }
}
