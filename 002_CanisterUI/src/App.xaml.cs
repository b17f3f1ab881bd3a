using System.Windows;
using CanisterUI.Helpers;

namespace CanisterUI
{
    /// <summary>
    /// Starts Canister: logging first, then the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LogHelper.SetupLoggers();

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
