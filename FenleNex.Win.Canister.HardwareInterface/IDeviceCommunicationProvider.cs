/*
 * Declares the operations the rest of the tool uses to work with LTO drives and their tapes, plus
 * two observable collections holding the current drives and PnP device wrappers. The DriveInfo
 * from CreateDriveInfo is what LoadTape and the index methods take. Unmount prepares EjectDrive,
 * so it comes first. Unmount, EjectDrive, Format and Repair report failure through a non-empty
 * returned string, not an exception.
 */
using System.Collections.Generic;
using System.IO;
using Indexing.Entities;
using FenleNex.Win.Canister.HardwareInterface.Entities;
using FenleNex.Win.Canister.HardwareInterface.Exceptions;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using FenleNex.Win.SharedDependencies.Utilities.ExtendedClasses;

namespace FenleNex.Win.Canister.HardwareInterface;

public interface IDeviceCommunicationProvider
{
    /// <summary>
    /// The returned DriveInfo is the one that LoadTape, CreateIndexRootJson and CreateIndexRoot
    /// expect for the same drive.
    /// </summary>
    DriveInfo CreateDriveInfo(ILtoDrive ltoDrive);

    /// <summary>
    /// Mounts the LTO tape medium onto the mounting point (i.e. takes the tape out of the LTO cartridge
    /// and integrates into the filesystem)
    /// </summary>
    void LoadTape(ILtoDrive ltoDrive, DriveInfo driveInfo);

    /// <summary>
    /// Creates the JSON file containing the index information on the LTO tape
    /// </summary>
    FileInfo CreateIndexRootJson(ILtoDrive ltoDrive, DriveInfo driveInfo);

    /// <summary>
    /// Reads the Index Root file from the tape and creates the in-memory deserialized representation thereof
    /// </summary>
    /// <exception cref="FileNotFoundException">If the tape does not contain any index information as of yet.</exception>
    /// <exception cref="TapeIndexDeserializationException">If the index information could not be deserialized.</exception>
    TapeIndex CreateIndexRoot(ILtoDrive ltoDrive, DriveInfo driveInfo);

    /// <summary>
    /// Dismounts tape from operating system (= remove the mountaining point).
    /// Prepares eject operation.
    /// </summary>
    /// <returns>Empty string on success, error string otherwise.</returns>
    string Unmount(ILtoDrive ltoDrive);

    /// <summary>
    /// Ejects the LTO tape medium from Drive.
    /// </summary>
    /// <returns>Empty string on success, error string otherwise.</returns>
    string EjectDrive(ILtoDrive ltoDrive);

    /// <summary>
    /// Formats the tape.
    /// </summary>
    /// <returns>Empty string on success, error string otherwise.</returns>
    string Format(ILtoDrive ltoDrive, string newLtoName, string newLtoSerial);

    /// <summary>
    /// Repair/Check tape. Returns the checking result.
    /// </summary>
    /// <returns>Empty string on success, error string otherwise.</returns>
    string Repair(ILtoDrive ltoDrive);

    /// <summary>
    /// Returns a plain sequence, without the change notifications of LtoDrives.
    /// </summary>
    IEnumerable<ILtoDrive> GetLtoDrives();

    /// <summary>
    /// Provides the list of Lto Drives. In addition, every time the Lto Drives are updated, a new list is provided with all Lto Drives (available and unavailable).
    /// This is exposed as an 'AsyncObservableCollection' to support all potential needs - it's observable (= enables handling via INotifyCollectionChanged events) and disambiguates any threading related access issues (by locking).
    /// </summary>
    AsyncObservableCollection<ILtoDrive> LtoDrives { get; }

    /// <summary>
    /// Returns nothing, so no outcome reaches the caller through a return value.
    /// </summary>
    void UpdateDrive(ILtoDrive ltoDrive);

    AsyncObservableCollection<IPnPWrapper> PnPWrappers { get; }

    /// <summary>
    /// Returns nothing, so callers can only reach PnP wrappers through the PnPWrappers collection.
    /// </summary>
    void GetPnPWrappers();

    void StartLtoDriveWatcher();
}
