using FenleNex.Win.Canister.Interfaces.Enums;

namespace CanisterUI.Helpers.Messages
{
    /// <summary>
    /// Sent through the Messenger when an entry of a node's menu is clicked.
    /// </summary>
    public class NodeMenuItemClickedMessage
    {
        public NodeMenuButton ClickedButton { get; }

        public NodeMenuItemClickedMessage(NodeMenuButton clickedButton)
        {
            ClickedButton = clickedButton;
        }
    }
}
