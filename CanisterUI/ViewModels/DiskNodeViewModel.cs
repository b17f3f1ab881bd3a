using CanisterUI.Helpers;
using CanisterUI.Helpers.Messages;
using CommunityToolkit.Mvvm.Input;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Services;
using FenleNex.Win.Canister.Interfaces.Enums;
using System.Windows.Input;

namespace CanisterUI.ViewModels
{
    /// <summary>
    /// The files and folders dropped on or picked in the drop zone, as one engine DiskNode: the source
    /// of an archive, or the destination of a retrieve.
    /// </summary>
    public class DiskNodeViewModel : ViewModelBase
    {
        /// <summary>
        /// The node that the engine's factory made of the paths; null when it could make none (the
        /// reason is logged).
        /// </summary>
        public DiskNode Node { get; }

        /// <summary>
        /// Gets the command of the node's menu: sends the clicked <see cref="NodeMenuButton"/> to the drop zone.
        /// </summary>
        public ICommand MenuItemClicked { get; }

        public DiskNodeViewModel(string[] paths)
        {
            DiskNodeCreationResult result = DiskNodeFactory.CreateFromPaths(paths);
            if (result.Success)
            {
                // What the transfers, their logs and notifications name as the source.
                result.Node.SourceDescription = string.Join(", ", paths);
            }
            else
            {
                Logger.Error($"No source made of the selection: {result.ErrorMessage}");
            }
            Node = result.Node;
            MenuItemClicked = new RelayCommand<NodeMenuButton>(button => Messenger.Instance.Send(new NodeMenuItemClickedMessage(button)));
        }

        /// <summary>
        /// Starts building the node's index in the background; the node shows the progress.
        /// </summary>
        public void Index()
        {
            _ = Node?.CreateIndexRootAsync();
        }
    }
}
