/*
 * Code behind the About window: it shows the application version, closes on a click, can be
 * dragged by its background and opens the website label's text with the system shell.
 */
using FlashAirDownloader.Classes;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace FlashAirDownloader.Forms
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            lblVersion.Content = string.Format("Version {0}", AppSettings.Version);
        }

        private void close_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only presses on the grid itself start a drag, so clicks on its child controls still
            // reach them; DragMove requires the left button to be down.
            if (e.Source == gridMain && e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void lblWebSite_Click(object sender, MouseButtonEventArgs e)
        {
            string webSite = lblWebSite.Content.ToString();
            // The label's text goes straight to the shell, which opens it with its default
            // handler.
            Process.Start(webSite);
        }
    }
}
