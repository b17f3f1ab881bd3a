/*
 * A button-derived control that shows the application's version through self-binding and opens the
 * beta feedback page in the default browser from its click handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FenleNex.Win.SharedDependencies.Utilities.Browser;
using FenleNex.Win.SharedDependencies.Utilities.Settings;

namespace CanisterUI.Views
{
    public partial class Ribbon : Button
    {
        public Version Version { get; set; }

        public Ribbon()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this control itself, so they can read its
            // Version property.
            DataContext = this;

            Version = ApplicationInfo.ApplicationVersion;
        }

        public void RibbonSendFeedback_Click(object sender, RoutedEventArgs e)
        {
            BrowserHelper.OpenInDefaultBrowser("https://feedback.example/app/canister/beta-feedback");
        }
    }
}
