/*
 * Builds the view and, once it is loaded, moves keyboard focus into TapeName.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// EraseFormat.xaml
    /// </summary>
    public partial class EraseFormat
    {
        public EraseFormat()
        {
            InitializeComponent();
            this.Loaded += ViewLoaded;
        }

        /// <summary>
        /// Runs on Loaded because focus is only taken once the element is shown.
        /// </summary>
        private void ViewLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            TapeName.Focus();
        }
    }
}
