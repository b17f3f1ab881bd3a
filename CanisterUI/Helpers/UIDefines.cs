using System;
using System.IO;
using System.Windows.Media.Imaging;
using FenleNex.Win.Canister.Utilities.CanisterSettings;

namespace CanisterUI.Helpers
{
    public static class UIDefines
    {
        private static BitmapImage s_appIcon;

        /// <summary>
        /// The Canister logo (content\Canister.png beside the program) for dialogs and pages;
        /// null when the file is not there.
        /// </summary>
        public static BitmapImage AppIcon
        {
            get
            {
                if (s_appIcon == null && File.Exists(SettingProvider.Instance.CompleteLogoPath))
                {
                    s_appIcon = new BitmapImage(new Uri(Path.GetFullPath(SettingProvider.Instance.CompleteLogoPath)));
                }
                return s_appIcon;
            }
        }
    }
}
