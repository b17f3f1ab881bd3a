using CanisterUI.ViewModels;
using System.Windows;

namespace CanisterUI.Views
{
    public partial class DropZone
    {
        public DropZone()
        {
            InitializeComponent();
        }

        // The drag and drop events of the drop area go to the view model's commands.

        private void DropArea_DragEnter(object sender, DragEventArgs e)
        {
            ((DropZoneViewModel)DataContext).DropZoneDragEnter.Execute(null);
        }

        private void DropArea_DragLeave(object sender, DragEventArgs e)
        {
            ((DropZoneViewModel)DataContext).DropZoneDragLeave.Execute(null);
        }

        private void DropArea_Drop(object sender, DragEventArgs e)
        {
            ((DropZoneViewModel)DataContext).DropZoneDropped.Execute(e);
        }
    }
}
