/*
 * Abstract base for a storage node. It exposes the node type, the indexing and cloning flags, an
 * item count, the index root and the drive for data binding. Each property setter raises
 * PropertyChanged with its own name. The IndexRoot setter also raises IndexingFinished, but only
 * when a different, non-null root is assigned.
 */
using Indexing.Entities;
using log4net;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;
public abstract class Node : INode, INotifyPropertyChanged
{
    protected static readonly ILog Logger =
        LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    /// <summary>
    /// Protected so subclasses can create and cancel the index build; this class never creates it.
    /// </summary>
    protected CancellationTokenSource _ctsIndexBuilding;
    private NodeType _nodeType;
    private bool _indexingInProgress;
    private bool _cloningIndexRootInProgress;
    private ICanisterIndexRoot _indexRoot;
    private System.IO.DriveInfo _driveInfo;
    private int _itemCounter;

    public Guid Identifier { get; protected set; }

    public NodeType NodeType
    {
        get => _nodeType;
        // Raises PropertyChanged even when the value is unchanged, unlike IndexRoot and DriveInfo.
        set
        {
            _nodeType = value;
            OnPropertyChanged();
        }
    }

    public bool IndexingInProgress
    {
        get => _indexingInProgress;
        protected set
        {
            _indexingInProgress = value;
            OnPropertyChanged();
        }
    }

    public bool CloningIndexRootInProgress
    {
        get => _cloningIndexRootInProgress;
        set
        {
            _cloningIndexRootInProgress = value;
            OnPropertyChanged();
        }
    }

    public int ItemCounter
    {
        get => _itemCounter;
        set
        {
            _itemCounter = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler<ICanisterIndexRoot> IndexingFinished;

    public ICanisterIndexRoot IndexRoot
    {
        get => _indexRoot;
        set
        {
            // The comparison is by reference, so assigning the same instance again raises nothing.
            // Assigning null clears the root and raises only PropertyChanged.
            if (_indexRoot != value)
            {
                _indexRoot = value;
                // IndexingFinished is raised before PropertyChanged for the same assignment.
                if (_indexRoot != null) IndexingFinished?.Invoke(this, _indexRoot);
                OnPropertyChanged();
            }
        }
    }

    public System.IO.DriveInfo DriveInfo
    {
        get => _driveInfo;
        set
        {
            if (_driveInfo != value)
            {
                _driveInfo = value;
                OnPropertyChanged();
            }
        }
    }
    /// <summary>
    /// Returns empty when no drive is set or the drive is not ready, because DriveInfo.VolumeLabel
    /// throws IOException on a drive that is not ready.
    /// </summary>
    public virtual string VolumeLabel => DriveInfo?.IsReady == true ? DriveInfo.VolumeLabel : string.Empty;
    public virtual string CommonPath { get; set; } = string.Empty;
    public virtual string StandardLabel { get; set; } = string.Empty;
    public virtual string SourceDescription { get; set; } = string.Empty;
    public virtual string DestinationPath { get; set; } = string.Empty;
    /// <summary>
    /// This class never creates the event; it stays null until someone assigns it.
    /// </summary>
    public ManualResetEvent IndexClonedEvent { get; set; }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters call this without an
    /// argument.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
