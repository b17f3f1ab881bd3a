/*
 * Partial view class whose constructor only runs InitializeComponent to build elements.
 */
namespace CanisterUI.Views
{
    public partial class ExtendOrRollback
    {
        public ExtendOrRollback()
        {
            InitializeComponent();
        }
    }
}
