using System.Windows;
using FlashAirDownloader.Forms;

namespace FlashAirApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shows the splash first; the main window (StartupUri) opens once it closes. The splash is
        /// the only window, so the program must not end when it closes.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            new SplashPage().ShowDialog();
            ShutdownMode = ShutdownMode.OnLastWindowClose;
            base.OnStartup(e);
        }
    }
}
