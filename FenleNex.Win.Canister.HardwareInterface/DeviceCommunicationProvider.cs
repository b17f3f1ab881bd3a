/*
 * Wraps the LTFS command-line tool and Windows WMI to find LTO tape drives and act on them. A
 * lazily created singleton holds two collections. PnPWrappers is filled from WMI Plug and Play
 * queries and kept current by a watcher on Win32_TapeDrive creation and deletion events. LtoDrives
 * is rebuilt from the tool's drive list whenever such an event arrives or GetLtoDrives is called.
 * Drive actions (assign to a free letter, load, index, format, check, eject, unassign) go through
 * the CmdRunner alias with CliTool and DemoModeActive, and most treat non-empty tool output as a
 * failure that is only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using Indexing.Entities;
using log4net;
using FenleNex.Win.Canister.HardwareInterface.Entities;
using FenleNex.Win.Canister.HardwareInterface.Enums;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using FenleNex.Win.Canister.HardwareInterface.Util;
using FenleNex.Win.Canister.Utilities.Indexing;
using FenleNex.Win.Canister.Utilities.RegistryAccess;
using FenleNex.Win.SharedDependencies.Utilities.Collection;
using FenleNex.Win.SharedDependencies.Utilities.ExtendedClasses;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using CmdRunner = FenleNex.Win.Canister.HardwareInterface.Util.LtfsCmdRunner;

namespace FenleNex.Win.Canister.HardwareInterface
{
    public class DeviceCommunicationProvider : IDeviceCommunicationProvider
    {
        private ManagementEventWatcher _ltoDriveWatcher;

        /// <summary>
        /// Returns string.Empty when the drive letter or the new name or serial fails validation.
        /// Otherwise it returns whatever CmdRunner.Format produces, with the drive letter first,
        /// then the serial and name as /S: and /N: switches, then two fixed options.
        /// </summary>
        public string Format(ILtoDrive ltoDrive, string newLtoName, string newLtoSerial)
        {
            if (!ValidateMountLocation(ltoDrive))
            {
                return string.Empty;
            }

            if (!ValidateSerialAndName(newLtoName, newLtoSerial))
            {
                return string.Empty;
            }

            string[] args = { ltoDrive.AssignedDriveLetter, $"/S:{newLtoSerial}", $"/N:{newLtoName}",
                              "/SF:1M", "/NF:metadata.xml" };
            return CmdRunner.Format(CliTool, args, DemoModeActive);
        }

        /// <summary>
        /// Returns the drive letter whatever CmdRunner.Check reports, and string.Empty only when
        /// the letter is not a single character.
        /// </summary>
        public string Repair(ILtoDrive ltoDrive)
        {
            if (!ValidateMountLocation(ltoDrive))
                return string.Empty;

            CmdRunner.Check(CliTool, ltoDrive.AssignedDriveLetter, DemoModeActive);
            return ltoDrive.AssignedDriveLetter;
        }

        /// <summary>
        /// LTFS counts as installed only when the registry value "LtfsPath" is a non-empty string,
        /// and UpdateDrives does nothing else when it is not.
        /// </summary>
        private static bool LtfsInstalled =>
            !string.IsNullOrEmpty(RegistrySettings.Instance.GetValue<string>("LtfsPath"));

        /// <summary>
        /// The first access creates the instance, and the constructor then builds CliTool and both
        /// collections; every later access returns that same object.
        /// </summary>
        public static DeviceCommunicationProvider Instance =>
            s_instance ?? (s_instance = new DeviceCommunicationProvider());

        private static DeviceCommunicationProvider s_instance;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// Free letters are tried in this order, Z down to D, then B, A and C last. With Z and Y
        /// taken, one requested letter gives 'X'.
        /// </summary>
        private const string DriveLetterOrderPreference = "ZYXWVUTSRQPONMLKJIHGFEDBAC";

        /// <summary>
        /// The collections and CliTool are assigned before anything reads them.
        /// SetupCustomSentryTags runs last, so each provider tags Sentry reports with the LTFS
        /// version.
        /// </summary>
        private DeviceCommunicationProvider()
        {
            Logger.Debug("Initialized DeviceCommunication Provider");
            CliTool = new CliTool();
            LtoDrives = new AsyncObservableCollection<ILtoDrive>();
            PnPWrappers = new AsyncObservableCollection<IPnPWrapper>();
            SetupCustomSentryTags();
        }

        /// <summary>
        /// WITHIN 1 makes WMI poll for Win32_TapeDrive changes about once a second.
        /// __InstanceOperationEvent also delivers modification events, which the handler's switch
        /// ignores. Failures to start are logged at debug level, and the watcher simply stays
        /// inactive.
        /// </summary>
        public void StartLtoDriveWatcher()
        {
            try
            {
                _ltoDriveWatcher = new ManagementEventWatcher(
                    "SELECT * FROM __InstanceOperationEvent WITHIN 1 " +
                    "WHERE TargetInstance ISA \"Win32_TapeDrive\"");
                _ltoDriveWatcher.EventArrived +=
                    _ltoDriveWatcher_EventArrived;
                _ltoDriveWatcher.Start();
            }
            catch (ManagementException ex)
            {
                Logger.Debug("Management Exception when starting LTO Drive Watcher: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception when starting LTO Drive Watcher: " + ex.Message);
            }
        }

        /// <summary>
        /// Unhooks the handler before stopping so no event is handled during teardown. Does nothing
        /// if StartLtoDriveWatcher never ran.
        /// </summary>
        public void StopLtoDriveWatcher()
        {
            try
            {
                if (_ltoDriveWatcher != null)
                {
                    _ltoDriveWatcher.EventArrived -=
                        _ltoDriveWatcher_EventArrived;
                    _ltoDriveWatcher.Stop();
                    _ltoDriveWatcher.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception when stopping LTO Drive Watcher: " + ex.Message);
            }
        }

        public AsyncObservableCollection<IPnPWrapper> PnPWrappers { get; }

        /// <summary>
        /// Appends to PnPWrappers without clearing it. Duplicates are filtered only within this
        /// call, by a case-insensitive PNPDeviceID set shared by both queries. A device seen as a
        /// tape drive is therefore not added again when the SCSI sequential query also returns it.
        /// </summary>
        public void GetPnPWrappers()
        {
            // Demo mode adds one fake wrapper and skips all WMI queries.
            if (DemoModeActive)
            {
                PnPWrappers.Add(DemoModeUtil.GetFakePnPWrapper());
                return;
            }

            var processedDeviceIDs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            using var tapeDrives = GetPnPTapeDrives();
            // The query helpers return null on any exception, so a failed query just contributes
            // no devices.
            if (tapeDrives != null)
            {
                foreach (var tapeDrive in tapeDrives)
                {
                    var pnpWrapper = ProcessManagementObject(tapeDrive);
                    var deviceId = pnpWrapper.PNPDeviceID;

                    // Entries with a null or empty PNPDeviceID are skipped as well and are logged
                    // with the same "duplicate" message.
                    if (!string.IsNullOrEmpty(deviceId) && processedDeviceIDs.Add(deviceId))
                    {
                        PnPWrappers.Add(pnpWrapper);
                    }
                    else
                    {
                        Logger.Debug($"CPC: Skipping duplicate device with PNPDeviceID: {deviceId}");
                    }
                }
            }

            // The second query runs only when the registry flag "CheckOtherDevicesClass" is true.
            if (RegistrySettings.Instance.GetValue<bool>("CheckOtherDevicesClass"))
            {
                using var scsiSequentialDevices = GetScsiSequentialDevices();
                if (scsiSequentialDevices != null)
                {
                    foreach (var scsiDevice in scsiSequentialDevices)
                    {
                        var pnpWrapper = ProcessManagementObject(scsiDevice);
                        var deviceId = pnpWrapper.PNPDeviceID;

                        if (!string.IsNullOrEmpty(deviceId) && processedDeviceIDs.Add(deviceId))
                        {
                            PnPWrappers.Add(pnpWrapper);
                        }
                        else
                        {
                            Logger.Debug($"CPC: Skipping duplicate device with PNPDeviceID: {deviceId}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs every WMI property of the object before wrapping it, which makes unusual devices
        /// traceable in debug logs.
        /// </summary>
        private IPnPWrapper ProcessManagementObject(ManagementBaseObject baseObject)
        {
            Logger.Debug("CPC: processing WMI baseobject");
            LogProperties(baseObject.Properties);
            return new PnPWrapper(baseObject);
        }

        private ManagementObjectCollection GetPnPTapeDrives()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE PNPClass = 'TapeDrive'");
                return searcher.Get();
            }
            catch (ManagementException ex)
            {
                Logger.Debug("Management Exception when getting PnP Tape Drives: " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception when getting PnP Tape Drives: " + ex.Message);
                return null;
            }
        }

        private ManagementObjectCollection GetScsiSequentialDevices()
        {
            try
            {
                // In C# source the four backslashes become two in the WQL text, which WQL reads as
                // one literal backslash. The pattern therefore matches IDs that begin with
                // SCSI\SEQUENTIAL& followed by anything (%).
                using var searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'SCSI\\\\SEQUENTIAL&%'");
                return searcher.Get();
            }
            catch (ManagementException ex)
            {
                Logger.Debug("Management Exception when getting SCSI Sequential Devices: " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception when getting SCSI Sequential Devices: " + ex.Message);
                return null;
            }
        }

        private ManagementObjectCollection GetPnPDeviceByDeviceId(string pnpDeviceID)
        {
            try
            {
                // Escapes the ID for a quoted WQL literal by doubling each backslash and escaping
                // single quotes, so that A\B'C becomes A\\B\'C.
                var escapedPnpDeviceID = pnpDeviceID.Replace("\\", "\\\\").Replace("'", "\\'");
                using var searcher = new ManagementObjectSearcher(
                    $"SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID = '{escapedPnpDeviceID}'");
                return searcher.Get();
            }
            catch (ManagementException ex)
            {
                Logger.Debug("Management Exception when getting PnP Device by Device ID: " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception when getting PnP Device by Device ID: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs on a WMI event thread. The event's class name tells creation from deletion, and
        /// TargetInstance is the Win32_TapeDrive that changed.
        /// </summary>
        private void _ltoDriveWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject inst = e.NewEvent;
            var targetInstance = (ManagementBaseObject)inst["TargetInstance"];

            var operation = inst.ClassPath.ClassName;

            switch (operation)
            {
                case "__InstanceCreationEvent":
                    try
                    {
                        Logger.Debug("LTO Drive connected, updating LTO Drives list");

                        // Uses the tape drive's PNPDeviceID to fetch the matching Win32_PnPEntity,
                        // because PnPWrappers hold PnP entities, not tape drive objects. The
                        // matches are added with no duplicate check.
                        var pnpDeviceID = targetInstance.Properties["PNPDeviceID"].Value.ToString();

                        using var devices = GetPnPDeviceByDeviceId(pnpDeviceID);
                        if (devices != null)
                        {
                            foreach (var tapeDrive in devices)
                            {
                                var pnpWrapper = ProcessManagementObject(tapeDrive);
                                PnPWrappers.Add(pnpWrapper);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex.Message);
                    }
                    finally
                    {
                        // Refreshes LtoDrives even if the lookup threw, so the LTFS drive list
                        // still reflects the new hardware.
                        UpdateDrives();
                    }

                    break;

                case "__InstanceDeletionEvent":
                    Logger.Debug("LTO Drive disconnected, updating LTO Drives list");
                    // Value?.ToString() yields null when the property is missing a value. Only
                    // wrappers whose ID equals null then match, so nothing else is removed.
                    var removedDeviceID = targetInstance.Properties["PNPDeviceID"].Value?.ToString();
                    // ToList takes a snapshot first, so removing items does not change the
                    // sequence being iterated.
                    foreach (var pnpWrapper in PnPWrappers.Where(wrapper => string.Equals(wrapper.PNPDeviceID, removedDeviceID, StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        PnPWrappers.Remove(pnpWrapper);
                    }
                    UpdateDrives();
                    break;
            }
        }

        private void LogProperties(PropertyDataCollection properties)
        {
            foreach (var prop in properties)
            {
                if (prop.Value != null)
                {
                    // Array-valued properties are joined with commas, for example [1, 2]; a plain
                    // Value would log only the array's type name.
                    if (prop.Value is Array array)
                    {
                        Logger.Debug($"    {prop.Name} = [{string.Join(", ", array.Cast<object>())}]");
                    }
                    else
                    {
                        Logger.Debug($"    {prop.Name} = {prop.Value}");
                    }
                }
                else
                {
                    Logger.Debug($"    {prop.Name} = NULL");
                }
            }
        }

        public AsyncObservableCollection<ILtoDrive> LtoDrives { get; }

        /// <summary>
        /// Refreshes first, then returns the singleton's live collection rather than a copy.
        /// </summary>
        public IEnumerable<ILtoDrive> GetLtoDrives()
        {
            UpdateDrives();
            return Instance.LtoDrives;
        }

        /// <summary>
        /// Reconciles in place rather than replacing the collection. Drives missing from the tool's
        /// latest list are removed, and matches found by ILtoDrive.Equals are updated through
        /// Update(). New ones are appended. Existing drive objects and the collection instance
        /// therefore keep their identity for anyone holding them.
        /// </summary>
        private void UpdateDrives()
        {
            if (LtfsInstalled)
            {
                var latestLtoDrivesList = CmdRunner.Drives(CliTool, suppressLogging: false, DemoModeActive);

                LtoDrives.RemoveWhere(ltoDrive => !latestLtoDrivesList.Contains(ltoDrive));

                foreach (var newValue in latestLtoDrivesList)
                {
                    var existingValue = LtoDrives.FirstOrDefault(ltoDrive => ltoDrive.Equals(newValue));

                    if (existingValue != null)
                    {
                        existingValue.Update(newValue);
                    }
                    else
                    {
                        LtoDrives.Add(newValue);
                    }
                }
            }
            else
            {
                Logger.Info("LTFS not found. Canister needs IBM LTFS to work.");
            }
        }

        /// <summary>
        /// Queries the tool's full drive list again and finds the entry equal to driveToUpdate. If
        /// the tool no longer reports it, the drive is dropped from LtoDrives.
        /// </summary>
        public async void UpdateDrive(ILtoDrive driveToUpdate)
        {
            ILtoDrive actualDrive =
                CmdRunner.Drives(CliTool, false, DemoModeActive)
                    .FirstOrDefault(ltoDrive => ltoDrive.Equals(driveToUpdate));

            if (actualDrive != null)
            {
                driveToUpdate.Update(actualDrive);
            }
            else
            {
                LtoDrives.Remove(driveToUpdate);
            }
        }

        /// <summary>
        /// Requests one free letter. DriveLetterListValidation only logs, so when no letter is free
        /// the list is empty and mountLocations[0] throws ArgumentOutOfRangeException.
        /// </summary>
        public DriveInfo CreateDriveInfo(ILtoDrive ltoDrive)
        {
            var mountLocations = GetFirstFreeDriveLetters(1);
            DriveLetterListValidation(mountLocations.Count, 1);
            return CreateDriveInfo(ltoDrive, mountLocations[0].ToString());
        }

        /// <summary>
        /// Any non-empty output from the assign command counts as failure and yields null. On
        /// success the DriveInfo refers to the bare letter, for example "Z". In demo mode a load is
        /// also issued right after assigning.
        /// </summary>
        private DriveInfo CreateDriveInfo(ILtoDrive ltoDrive, string mountLocation)
        {
            string cmdResult = CmdRunner.Assign(CliTool, mountLocation, ltoDrive.Address, DemoModeActive);
            if (cmdResult != string.Empty)
            {
                Logger.Debug($"\"LtfsCmdAssign {mountLocation}\" " +
                             $"returned:\n" + cmdResult);
                return null;
            }

            Logger.Debug($"Issued \"LtfsCmdAssign {mountLocation}\"");

            if (DemoModeActive)
            {
                CmdRunner.Load(CliTool, mountLocation, DemoModeActive);
            }

            return new DriveInfo(mountLocation);
        }

        public void LoadTape(ILtoDrive ltoDrive, DriveInfo driveInfo)
        {
            // Takes the first character of the root name, so "Z:\" becomes "Z". Non-empty tool
            // output is logged, and the method returns normally in either case.
            var driveLetter = driveInfo.Name.Substring(startIndex: 0, length: 1);
            string cmdResult =
                CmdRunner.Load(CliTool, driveLetter, DemoModeActive);
            if (cmdResult != string.Empty)
            {
                Logger.Debug($"\"LtfsCmdLoad {driveLetter}\" returned:\n" + cmdResult);
                return;
            }

            Logger.Debug($"Issued \"LtfsCmdLoad {driveLetter}\"");
        }

        public FileInfo CreateIndexRootJson(ILtoDrive ltoDrive, DriveInfo driveInfo)
        {
            return CreateIndex(ltoDrive, driveInfo);
        }

        public TapeIndex CreateIndexRoot(ILtoDrive ltoDrive, DriveInfo driveInfo)
        {
            FileInfo fileIndex = CreateIndex(ltoDrive, driveInfo);

            return IndexUtility.DeserializeFileIndexJson(fileIndex);
        }

        /// <summary>
        /// Returns null when the drive is not ready. Otherwise it replaces ltoDrive.Lto with an Lto
        /// that has an empty serial and label before building the index.
        /// </summary>
        private FileInfo CreateIndex(ILtoDrive ltoDrive, DriveInfo driveInfo)
        {
            FileInfo fileIndex = null;
            if (!driveInfo.IsReady)
            {
                return fileIndex;
            }

            var totalSpaceBytes = driveInfo.TotalSize;
            var freeSpaceBytes = driveInfo.TotalFreeSpace;

            string serial = string.Empty;

            string volumeLabel = string.Empty;

            ltoDrive.Lto = new Lto(serial, volumeLabel, driveInfo);
            fileIndex = CreateLtoIndex(driveInfo, ltoDrive);
            return fileIndex;
        }
        
        private FileInfo CreateLtoIndex(DriveInfo driveInfo, ILtoDrive ltoDrive)
        {
            try
            {
                // Trims the trailing backslash, so "Z:\" is passed as "Z:". The index is saved
                // under the drive's identifier. Any exception is logged and turns into a null
                // result.
                string fileIndex = IndexUtility.CreateFileIndex(driveInfo.Name.TrimEnd('\\'),
                    ltoDrive.Serial);
                return IndexUtility.SaveFileIndexJson(
                    fileIndex,
                    ltoDrive.GetIdentifier(),
                    basePath: null);
            }
            catch (Exception e)
            {
                Logger.Debug($"No file index created for drive {driveInfo.Name}: {e}");
                return null;
            }
        }

        /// <summary>
        /// Unlike the other actions, this accepts any non-empty letter string. It ejects first
        /// unless the status shows no media or media not ready. The letter is returned, and
        /// "Unassigned" is logged even when the unassign output suggests failure.
        /// </summary>
        public string Unmount(ILtoDrive ltoDrive)
        {
            if (string.IsNullOrEmpty(ltoDrive.AssignedDriveLetter))
            {
                Logger.Debug($"Invalid drive letter \"{ltoDrive.AssignedDriveLetter}\". " +
                             $"Skipping current action for drive \"{ltoDrive.Serial}\"");
                return string.Empty;
            }

            if (!ltoDrive.LtoDriveStatus.In(LtoDriveStatus.MEDIA_NOT_READY, LtoDriveStatus.NO_MEDIA))
            {
                Logger.Debug($"Ejecting drive \"{ltoDrive.Serial}\" at mount location " +
                             $"\"{ltoDrive.AssignedDriveLetter}\" in order to unassign it");
                CmdRunner.Eject(CliTool, ltoDrive.AssignedDriveLetter, DemoModeActive);
            }

            string unassignResult = CmdRunner.Unassign(CliTool, ltoDrive.AssignedDriveLetter, DemoModeActive);
            if (unassignResult != string.Empty)
            {
                Logger.Debug($"Drive {ltoDrive.Serial} probably not unassigned from {ltoDrive.AssignedDriveLetter}.");
            }

            Logger.Debug($"Unassigned {ltoDrive.Serial} from {ltoDrive.AssignedDriveLetter}");
            return ltoDrive.AssignedDriveLetter;
        }

        /// <summary>
        /// Returns the drive letter even when the eject command reports output, and string.Empty
        /// only for an invalid letter.
        /// </summary>
        public string EjectDrive(ILtoDrive ltoDrive)
        {
            if (!ValidateMountLocation(ltoDrive))
            {
                return string.Empty;
            }

            string ejectResult = CmdRunner.Eject(CliTool, ltoDrive.AssignedDriveLetter, DemoModeActive);

            if (ejectResult != string.Empty)
            {
                Logger.Debug($"Drive {ltoDrive.Serial} at {ltoDrive.AssignedDriveLetter} probably not ejected.");
            }

            return ltoDrive.AssignedDriveLetter;
        }

        public bool DemoModeActive { get; set; }
        public ICliTool CliTool { get; set; }

        /// <summary>
        /// Accepts exactly one character. "Z" passes, while "Z:", an empty string and null (Length
        /// is null) all fail.
        /// </summary>
        private static bool ValidateMountLocation(ILtoDrive ltoDrive)
        {
            if (ltoDrive.AssignedDriveLetter?.Length == 1)
            {
                return true;
            }

            Logger.Debug($"Invalid drive letter \"{ltoDrive.AssignedDriveLetter}\". " +
                         $"Skipping current action for drive \"{ltoDrive.Serial}\"");
            return false;
        }

        /// <summary>
        /// Checks run in this order: name empty, serial empty, then serial format, so
        /// ValidateLtoSerial never receives null from here.
        /// </summary>
        private static bool ValidateSerialAndName(string newLtoName, string newLtoSerial)
        {
            if (string.IsNullOrEmpty(newLtoName))
            {
                Logger.Info("Cancelling formatting process. Name is empty");
                return false;
            }

            if (string.IsNullOrEmpty(newLtoSerial))
            {
                Logger.Info("Cancelling formatting process. Serial is empty");
                return false;
            }

            if (!ValidateLtoSerial(newLtoSerial))
            {
                Logger.Info("Cancelling formatting process. Serial format is not valid. Exactly 6 alphanumeric required.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The length check and the unanchored regex together require all six characters to be
        /// ASCII letters or digits. "AB12CD" passes, "AB-2CD" fails because no six-character
        /// alphanumeric run exists, and "ABC1234" fails on length. A null argument throws.
        /// </summary>
        public static bool ValidateLtoSerial(string serial)
        {
            if (serial.Length != 6)
            {
                return false;
            }

            var regex = new System.Text.RegularExpressions.Regex(@"[a-zA-Z0-9]{6}");
            return regex.Match(serial).Success;
        }

        /// <summary>
        /// Only logs a warning when fewer letters were found than requested, or a debug note when
        /// more were found. It never throws or changes the list.
        /// </summary>
        private static void DriveLetterListValidation(int mountLocationsCount, int ltoDrivesCount)
        {
            if (mountLocationsCount.Equals(ltoDrivesCount))
            {
                return;
            }

            if (mountLocationsCount < ltoDrivesCount)
            {
                Logger.Warn($"Only mounting the first {mountLocationsCount} drives of the {ltoDrivesCount} requested" +
                            "due to lack of free drive letters. Make sure you free some drive letters if you'd " +
                            "like to mount moreLTO drives! You have 26 in total on Windows. " +
                            "The MS Alphabet isn't any longer... ;)");
                return;
            }

            Logger.Debug($"Somehow, more drives letters were reserved than necessary...");
        }

        /// <summary>
        /// Stops once enough letters are collected. Because the count is checked after each add, a
        /// request of 0 or less still returns one letter when any is free, and fewer letters come
        /// back when too few are free.
        /// </summary>
        public List<char> GetFirstFreeDriveLetters(int ltoDrivesCount)
        {
            var mountLocations = new List<char>();

            var drivesInUse = GetDriveLettersInUse();

            foreach (var letter in DriveLetterOrderPreference.ToCharArray())
            {
                if (!drivesInUse.Contains(letter))
                {
                    mountLocations.Add(letter);
                    if (mountLocations.Count >= ltoDrivesCount)
                    {
                        break;
                    }
                }
            }

            return mountLocations;
        }

        public static List<char> GetDriveLettersInUse()
        {
            // Takes the first character of each root name, so "C:\" gives 'C'.
            return DriveInfo.GetDrives().Select(info => info.Name[0]).ToList();
        }

        /// <summary>
        /// Reads the drive list from "fsutil fsinfo drives" output instead of DriveInfo, parsed by
        /// ParsingUtil.
        /// </summary>
        public List<char> GetDriveLettersInUseCLI()
        {
            var output = CliTool.Run("fsutil", "fsinfo drives");
            Logger.Debug("<fsutil> " + output);
            return ParsingUtil.ParseFsUtilDrivesResult(output);
        }

        void SetupCustomSentryTags()
        {
            var ltfsVersionTag = LtfsHelper.GetSentryVersionTag();
            Sentry.SentrySdk.ConfigureScope(scope => { scope.SetTag("LTFS-Version", ltfsVersionTag); });
        }
    }
}
