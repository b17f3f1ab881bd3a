/*
 * Contract for the engine provider. It exposes async-observable collections of LTO nodes and
 * transfers, creates transfers of a given TransferType asynchronously, and drives an ILtoDrive
 * through mount, load, unmount, eject, format and repair.
 */
using System.ComponentModel;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using FenleNex.Win.SharedDependencies.Utilities.ExtendedClasses;

namespace FenleNex.Win.Canister.CanisterEngine.Interfaces;

public interface ICanEngineProvider : INotifyPropertyChanged
{
  AsyncObservableCollection<LtoNode> LtoNodes { get; }
  AsyncObservableCollection<ITransfer> Transfers { get; }
  Task CreateTransfers(FenleNex.Win.Canister.CanisterEngine.Enums.TransferType transferType);
  System.IO.DriveInfo Mount(ILtoDrive ltoDrive);
  /// <summary>
  /// Mount returns a System.IO.DriveInfo, and Load takes one for the same drive, so Mount's result
  /// can be passed here.
  /// </summary>
  void Load(ILtoDrive ltoDrive, System.IO.DriveInfo driveInfo);
  void Unmount(ILtoDrive ltoDrive);
  void Eject(ILtoDrive ltoDrive);
  string Format(ILtoDrive ltoDrive, string ltoName, string ltoSerial);
  void Repair(ILtoDrive ltoDrive);
}
