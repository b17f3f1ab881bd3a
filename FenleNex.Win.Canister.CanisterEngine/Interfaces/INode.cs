using System.ComponentModel;
using Indexing.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;

namespace FenleNex.Win.Canister.CanisterEngine.Interfaces
{
  /// <summary>
  /// Defines the contract for a node within the Canister engine, encapsulating properties for
  /// identification, source and destination paths, transfer status, indexing information, and event
  /// notifications for property and collection changes.
  /// </summary>
  public interface INode : INotifyPropertyChanged
  {
    Guid Identifier { get; }
    NodeType NodeType { get; set; }
    string CommonPath { get; set; }
    string StandardLabel { get; set; }
    string SourceDescription { get; set; }
    string DestinationPath { get; set; }
    bool IndexingInProgress { get; }
    ICanisterIndexRoot IndexRoot { get; set; }
    DriveInfo DriveInfo { get; set; }
    string VolumeLabel { get; }
    event EventHandler<ICanisterIndexRoot> IndexingFinished;
    ManualResetEvent IndexClonedEvent { get; set; }
  }
}
