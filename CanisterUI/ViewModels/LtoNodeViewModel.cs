using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using System.ComponentModel;

namespace CanisterUI.ViewModels
{
    /// <summary>
    /// One LTO drive of the disk pane, with its tape: selectable as the source or as a destination.
    /// </summary>
    public class LtoNodeViewModel : ViewModelBase
    {
        private bool _isSelected;
        private DiskPaneMode _diskPaneMode;

        public LtoNode Node { get; }

        /// <summary>
        /// Gets the drive's place in the pane, counted from 1.
        /// </summary>
        public int Index { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tape can take part in a transfer of the current mode.
        /// </summary>
        public bool IsReady => Node.IsQueueable;

        public DiskPaneMode DiskPaneMode
        {
            get { return _diskPaneMode; }
            set
            {
                if (_diskPaneMode != value)
                {
                    _diskPaneMode = value;
                    OnPropertyChanged(nameof(DiskPaneMode));
                }
            }
        }

        public LtoNodeViewModel(LtoNode node, int index)
        {
            Node = node;
            Index = index;
            Node.PropertyChanged += Node_PropertyChanged;
        }

        /// <summary>
        /// Back to the default state: not selected, neither source nor destination, no destination path.
        /// </summary>
        public void Reset()
        {
            IsSelected = false;
            Node.SetNodeSelectionState(NodeSelectionState.NONE);
            _ = Node.Reset();
            OnPropertyChanged(nameof(IsReady));
        }

        private void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LtoNode.NodeStatus) || e.PropertyName == nameof(LtoNode.Preparing) ||
                e.PropertyName == nameof(LtoNode.NodeSelectionState))
            {
                OnPropertyChanged(nameof(IsReady));
            }
        }
    }
}
