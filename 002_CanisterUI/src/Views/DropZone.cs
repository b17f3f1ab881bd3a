namespace CanisterUI.Views
{
    public partial class DropZone
    {
        public DropZone()
        {
            InitializeComponent();
        }
    }
}
