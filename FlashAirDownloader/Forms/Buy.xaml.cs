using System.Diagnostics;
using System.Windows;
using FlashAirDownloader.Classes;

namespace FlashAirDownloader.Forms
{
    public partial class Buy : Window
    {
        public Buy()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True only when Buy Now was clicked; closing the window any other way leaves it null.
        /// </summary>
        public bool? BuyNow { get; private set; }

        private void btnBuyNow_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(GlobalCache.Instance.ProductURL);
            BuyNow = true;
            Close();
        }
    }
}
