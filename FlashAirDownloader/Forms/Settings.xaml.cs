/*
 * Offers Large or Regular size mode. The radio buttons start from AppSettings.SizeMode, and Save
 * stores the choice and closes the window.
 */
using System.Windows;
using FlashAirDownloader.Classes;

namespace FlashAirDownloader.Forms
{
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
            radioLarge.IsChecked = AppSettings.SizeMode == TSizeMode.Large;
            // Any mode other than Large shows as Regular.
            radioRegular.IsChecked = !radioLarge.IsChecked;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.SizeMode = radioLarge.IsChecked == true ? TSizeMode.Large : TSizeMode.Regular;
            Close();
        }
    }
}
