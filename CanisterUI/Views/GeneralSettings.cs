/*
 * Keeps the extensions filter box tidy as the user types and writes it to the view model only on
 * Enter. On each key release the text is replaced by the filter helper's validated form, with the
 * caret put back where it was. Escape restores the view model's value instead, and both keys then
 * pass focus away from the box. Until Enter is pressed, typed text lives only in the text box.
 */
using CanisterUI.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace CanisterUI.Views
{
    public partial class GeneralSettings
    {
        private int _extensionsFilterCursorPosition;
        private bool _extensionsFilterCursorAtEnd;

        public GeneralSettings()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Enter is skipped here so that KeyDown's commit is not followed by a rewrite.
        /// </summary>
        private void SettingExtensionsFilter_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter | e.Key == Key.Return) return;

            // The caret is saved before the text is replaced, because setting Text moves it.
            _extensionsFilterCursorPosition = SettingExtensionsFilter.SelectionStart;
            _extensionsFilterCursorAtEnd = _extensionsFilterCursorPosition == SettingExtensionsFilter.Text.Length;

            this.SettingExtensionsFilter.Text =
                FenleNex.Win.Canister.CanisterEngine.Entities.Filter.FilterRuleHelper
                    .ValidateExtensionsString(this.SettingExtensionsFilter.Text);

            // A caret at the end follows the new end, e.g. after typing the last character;
            // otherwise it keeps its old index.
            if (_extensionsFilterCursorAtEnd) this.SettingExtensionsFilter.SelectionStart = this.SettingExtensionsFilter.Text.Length;
            else this.SettingExtensionsFilter.SelectionStart = _extensionsFilterCursorPosition;
        }

        /// <summary>
        /// Does nothing unless the DataContext is a GeneralSettingsViewModel.
        /// </summary>
        private void SettingExtensionsFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.DataContext is GeneralSettingsViewModel vm)
            {
                // Only this branch copies the box's text into the view model.
                if (e.Key == Key.Enter | e.Key == Key.Return)
                {
                    vm.ExtensionsFilter = this.SettingExtensionsFilter.Text;
                    ClearKeyboardFocus();
                }
                else if (e.Key == Key.Escape)
                {
                    // Escape throws away unsaved edits by reloading the last committed value.
                    this.SettingExtensionsFilter.Text = vm.ExtensionsFilter;
                    ClearKeyboardFocus();
                }
            }
        }

        private void ClearKeyboardFocus() 
        {
            FenleNex.Win.SharedDependencies.Utilities.UserInterface.UIHelper.SetFocusToParent(this);
        }
    }
}
