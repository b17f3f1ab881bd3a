/*
 * Tests view models that load without WPF: a file-collection source built from dropped paths, node
 * menu clicks passed on through the Messenger singleton, and an LTO tape view model that follows
 * its node's readiness and selection. The tape test creates its node while the hardware tool lists
 * no drives, then puts the previous tool back.
 */
using CanisterUI.Helpers;
using CanisterUI.Helpers.Messages;
using CanisterUI.ViewModels;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.Canister.HardwareInterface.Entities;
using FenleNex.Win.Canister.HardwareInterface.Enums;
using FenleNex.Win.Canister.Interfaces.Enums;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using Xunit;

namespace Canister.Tests;

// DropZoneViewModel and DiskPaneViewModel cannot load here: both reach NavigationProvider, whose pages
// derive from WPF's Page (and the drop zone's command takes WPF's DragEventArgs). The EraseFormat view
// model closes a WPF Window, and the transfer converters are WPF value converters. What they rest on
// and runs here is below.
public class UiFlowTests
{
    [Fact]
    public async Task DroppedFilesBecomeOneSourceThatIndexesAndNamesItsPaths()
    {
        var folder = TestAppData.NewFolder();
        var paths = new[] { Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt") };
        foreach (var path in paths)
        {
            // Two 4-byte files are the dropped paths.
            File.WriteAllText(path, "data");
        }

        var source = new DiskNodeViewModel(paths);
        var indexed = new TaskCompletionSource();
        // TrySetResult means a second raise of IndexingFinished does no harm.
        source.Node.IndexingFinished += (_, _) => indexed.TrySetResult();
        source.Index();
        // Indexing runs in the background; the wait fails the test after 30 seconds instead of
        // hanging.
        await indexed.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(NodeType.FILECOLLECTION, source.Node.NodeType);
        // Several paths make one FILECOLLECTION node whose description joins the paths with ", ".
        Assert.Equal(string.Join(", ", paths), source.Node.SourceDescription);
        Assert.Equal(2, source.Node.IndexRoot.GetIterator().TraverseFiles().Count());
    }

    [Fact]
    public void NodeMenuSendsReplaceAndClearToTheDropZoneThroughTheMessenger()
    {
        var received = new List<NodeMenuButton>();
        var subscriber = new object();
        Messenger.Instance.Subscribe<NodeMenuItemClickedMessage>(subscriber, message => received.Add(((NodeMenuItemClickedMessage)message).ClickedButton));
        // A subscriber that leaves while the message is delivered does not stop the delivery.
        var once = new object();
        // This subscriber removes itself during delivery; the other one must still receive both
        // messages.
        Messenger.Instance.Subscribe<NodeMenuItemClickedMessage>(once, _ => Messenger.Instance.Unsubscribe<NodeMenuItemClickedMessage>(once));
        try
        {
            var node = new DiskNodeViewModel(new[] { TestAppData.NewFolder() });
            node.MenuItemClicked.Execute(NodeMenuButton.SOURCE_REPLACE);
            node.MenuItemClicked.Execute(NodeMenuButton.SOURCE_CLEAR);
        }
        finally
        {
            // The Messenger is shared, so the subscriber is removed even if a command throws;
            // "once" has already removed itself.
            Messenger.Instance.Unsubscribe<NodeMenuItemClickedMessage>(subscriber);
        }

        // Both clicks arrive, in the order they were executed.
        Assert.Equal(new[] { NodeMenuButton.SOURCE_REPLACE, NodeMenuButton.SOURCE_CLEAR }, received);
    }

    [Fact]
    public void TapeReadinessIsAnnouncedToThePaneAndResetFreesTheSource()
    {
        // LTFS is a device: here it lists no drives.
        _ = TestEngine.Instance;
        var provider = DeviceCommunicationProvider.Instance;
        var cliTool = provider.CliTool;
        provider.CliTool = new NoDrivesCliTool();
        LtoNode node;
        try
        {
            node = new LtoNode(new LtoDrive("F", "0.0.25.0", "DEF456", LtoDriveStatus.LTFS_MEDIA));
        }
        finally
        {
            // The earlier tool goes back even if the constructor throws.
            provider.CliTool = cliTool;
        }

        var tape = new LtoNodeViewModel(node, 1);
        var announced = new List<string>();
        tape.PropertyChanged += (_, e) => announced.Add(e.PropertyName);

        node.NodeStatus = NodeStatus.READY;
        Assert.True(tape.IsReady);
        node.SetPreparing(true);
        Assert.False(tape.IsReady);
        // Each readiness change raises IsReady exactly once, so two changes give two entries.
        Assert.Equal(new[] { nameof(LtoNodeViewModel.IsReady), nameof(LtoNodeViewModel.IsReady) }, announced);

        tape.IsSelected = true;
        node.SetNodeSelectionState(NodeSelectionState.SOURCE);
        tape.Reset();
        Assert.False(tape.IsSelected);
        // Reset clears both the view model's selection and the node's selection state.
        Assert.Equal(NodeSelectionState.NONE, node.NodeSelectionState);
    }
}
