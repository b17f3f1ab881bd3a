/*
 * Code-behind for the settings pane; it tells the connect settings view model each time the
 * connect tab becomes visible.
 */
using System.Windows;
using System.Windows.Controls;
using CanisterUI.ViewModels;

namespace CanisterUI.Views
{
    /// <summary>
    /// Interaction logic for SettingsPane.xaml
    /// </summary>
    public partial class SettingsPane : UserControl
    {
        public SettingsPane()
        {
            InitializeComponent();
        }

        private void ConnectTab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue holds the new visibility as a boxed bool, so hiding the tab does nothing.
            if ((bool)e.NewValue)
            {
                (ConnectView.DataContext as ConnectSettingsViewModel).ConnectTabActive();
            }
        }
    }
}
