namespace CanisterUI.Helpers
{
    /// <summary>
    /// What the navigation bar under the pages shows for the current page: the description, the
    /// back button, the forward arrow (the icon button), the labelled next button that ends a
    /// mode's steps, shown as the action to take when the action is ready, and whether the mode
    /// may be changed.
    /// </summary>
    public class NavigationProperties
    {
        public string Description { get; }

        public bool IsBackButtonVisible { get; }

        public bool IsBackButtonEnabled { get; } = true;

        public bool IsButtonIconVisible { get; }

        public bool IsNextButtonVisible { get; }

        public bool IsNextButtonEnabled { get; }

        public string NextButtonText { get; }

        public bool IsActionButtonVisible { get; }

        public bool IsNavigationAllowed { get; } = true;

        /// <summary>
        /// The steps of a mode (drop zone, disks, migrate).
        /// </summary>
        public NavigationProperties(bool isNextButtonVisible, bool isBackButtonVisible, bool isButtonIconVisible, string description, bool isNextButtonEnabled, string nextButtonText, bool isActionButtonVisible)
        {
            IsNextButtonVisible = isNextButtonVisible;
            IsBackButtonVisible = isBackButtonVisible;
            IsButtonIconVisible = isButtonIconVisible;
            Description = description;
            IsNextButtonEnabled = isNextButtonEnabled;
            NextButtonText = nextButtonText;
            IsActionButtonVisible = isActionButtonVisible;
        }

        /// <summary>
        /// The preflight checks: the header, the back button, the forward arrow, and whether the
        /// mode may be changed. The bar has no back-to-main button, so those three values are not
        /// kept.
        /// </summary>
        public NavigationProperties(bool backVisible, bool backAllowed, bool backToMainVisible, string backToMain, bool backToMainAllowed, string header, bool navigationAllowed, bool forwardArrowVisible, bool forwardArrowAllowed)
        {
            IsBackButtonVisible = backVisible;
            IsBackButtonEnabled = backAllowed;
            Description = header;
            IsNavigationAllowed = navigationAllowed;
            IsButtonIconVisible = forwardArrowVisible;
            IsNextButtonEnabled = forwardArrowAllowed;
        }
    }
}
