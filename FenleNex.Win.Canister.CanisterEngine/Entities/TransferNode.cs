/*
 * Wraps an INode as a transfer endpoint under a fresh identifier, copying its node type, drive
 * info, label and common path. Tape commands are forwarded only when the wrapped node is an
 * LtoNode, and the disconnect call only for a DiskNode; on other nodes they do nothing.
 * CopyIndexRootAsync passes the node's index root to the subclass's ProcessIndexRoot. It does so
 * at once if indexing has already produced the root, or later when the node raises
 * IndexingFinished. Both paths hold _indexRootLock, so processing never overlaps.
 */
#nullable disable
using Indexing.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    public abstract class TransferNode : Node
    {
        #region Protected Fields

        /// <summary>
        /// Taken around every ProcessIndexRoot call and around the IndexRoot check and subscription
        /// in CopyIndexRootAsync.
        /// </summary>
        protected readonly object _indexRootLock = new object();

        protected readonly INode _node;

        /// <summary>
        /// Set before the lock is taken so ProcessIndexRoot can read the flag passed to
        /// CopyIndexRootAsync.
        /// </summary>
        protected bool _simultaneousArchives;

        #endregion Protected Fields

        #region Public Events

        public event EventHandler IndexCloned;

        #endregion Public Events

        #region Public Constructors

        public TransferNode(INode node)
        {
            _node = node;

            Identifier = Guid.NewGuid();

            NodeType = _node.NodeType;
            DriveInfo = _node.DriveInfo;
            StandardLabel = _node.StandardLabel;
            CommonPath = _node.CommonPath;

            // Only tape nodes get a fresh unsignaled ManualResetEvent, replacing any earlier one
            // on the same node.
            if (NodeType == NodeType.LTO) _node.IndexClonedEvent = new ManualResetEvent(false);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// In the deferred case the returned task completes once the handler is subscribed, not
        /// when processing finishes.
        /// </summary>
        public async Task CopyIndexRootAsync(bool simultaneousArchives = false)
        {
            CloningIndexRootInProgress = true;
            await Task.Run(() =>
            {
                _simultaneousArchives = simultaneousArchives;
                lock (_indexRootLock)
                {
                    if (_node.IndexRoot != null)
                        ProcessIndexRoot();
                    else
                        _node.IndexingFinished += Node_IndexingFinished;
                }
            });
        }

        public void DisconnectIfMappedNetworkDrive()
        {
            if (_node is DiskNode diskNode)
                diskNode.DisconnectIfMappedNetworkDrive();
        }

        public async Task Eject()
        {
            if (_node is LtoNode ltoNode)
                await ltoNode.EjectAsync();
        }

        public async Task Load()
        {
            if (_node is LtoNode ltoNode)
                await ltoNode.LoadAsync();
        }

        public async Task Unmount()
        {
            if (_node is LtoNode ltoNode)
                await ltoNode.UnmountAsync();
        }

        public async Task CreateIndexRootAsync()
        {
            if (_node is LtoNode ltoNode)
                await ltoNode.CreateIndexRootAsync();
        }

        public void SetNodeTransferStatus(NodeTransferStatus state)
        {
            if (_node is LtoNode ltoNode)
                ltoNode.SetNodeTransferStatus(state);
        }

        #endregion Public Methods

        #region Protected Methods

        protected abstract void ProcessIndexRoot();

        protected virtual void OnIndexCloned()
        {
            IndexCloned?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Processes under the lock on a pool thread, then unsubscribes, so each subscription
        /// handles one IndexingFinished.
        /// </summary>
        protected async void Node_IndexingFinished(object sender, ICanisterIndexRoot e)
        {
            await Task.Run(() => { lock (_indexRootLock) ProcessIndexRoot(); });

            _node.IndexingFinished -= Node_IndexingFinished;
        }

        protected void SetNodePreparing(bool preparingState)
        {
            if (_node is LtoNode ltoNode)
                ltoNode.SetPreparing(preparingState);
        }

        #endregion Protected Methods

        /// <summary>
        /// Non-tape nodes, and transfer types without a case, count as idle. A read-only tape
        /// counts as idle for retrieve and for the source side of a migrate, but not for archive or
        /// a migrate destination.
        /// </summary>
        public bool IsIdle(TransferType transferType)
        {
            if (_node is LtoNode ltoNode)
            {
                switch (transferType)
                {
                    case TransferType.ARCHIVE: return ltoNode.IsIdle;
                    case TransferType.RETRIEVE: return ltoNode.IsIdle || ltoNode.IsReadOnly;
                    case TransferType.MIGRATE: return this is SourceNode ? ltoNode.IsIdle || ltoNode.IsReadOnly : ltoNode.IsIdle;
                }
            }
            return true;
        }
    }
}
