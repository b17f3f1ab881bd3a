/*
 * Builds plain-text hardware reports for technical support and writes them into a given directory.
 * The public entry point makes sure the directory exists, then awaits five private builders in a
 * fixed order: tape drives, storage controllers, USB controllers, high-speed bus controllers and
 * network adapters. Each builder runs on the thread pool, fills a StringBuilder from the engine's
 * tape drive list or from WMI queries, and writes one fixed-name file. Each builder returns the
 * written path, or null after logging an error, and the entry point collects the non-null paths.
 * No state is shared between builders except the class logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.SharedDependencies.Utilities.ExtendedClasses;

namespace CanisterUI.Helpers
{
    /// <summary>
    /// Provides functionality to create hardware information files for technical support
    /// </summary>
    public static class CanisterHardwareInfoProvider
    {
        /// <summary>
        /// Logger named after the declaring type found by reflection, shared by every method in
        /// this static class.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Creates hardware information files in the specified directory
        /// </summary>
        /// <param name="outputDirectory">Directory where the files will be created</param>
        /// <returns>List of created file paths</returns>
        public static async Task<List<string>> CreateHardwareInfoFilesAsync(string outputDirectory)
        {
            // Paths are added in the order the builders are awaited below, skipping any builder
            // that returned null or empty. This list is returned even when an exception ends the
            // run early, so the caller gets whatever was written up to that point.
            var createdFiles = new List<string>();

            // Each builder catches errors inside its own body and returns null, so one failing
            // report does not stop the others. This outer catch mostly covers the directory step,
            // and if that fails, no report is attempted.
            try
            {
                // Ensure the output directory exists
                if (!Directory.Exists(outputDirectory))
                {
                    // Creates any missing parent folders too, so a nested path that does not exist
                    // yet is fine. If this throws, for example on an invalid path or denied
                    // access, control jumps to the catch below and an empty list is returned.
                    Directory.CreateDirectory(outputDirectory);
                }

                // Create all hardware info files one after another
                var ltoDrivesFile = await CreateLtoDrivesFileAsync(outputDirectory);
                // The builders are awaited one at a time, not started together, so their files
                // appear in a predictable order and their WMI queries do not overlap. A null
                // result means the builder logged its own error.
                if (!string.IsNullOrEmpty(ltoDrivesFile))
                {
                    createdFiles.Add(ltoDrivesFile);
                }

                // Storage report: SCSI controllers followed by physical disks.
                var storageControllersFile = await CreateStorageControllersFileAsync(outputDirectory);
                if (!string.IsNullOrEmpty(storageControllersFile))
                {
                    createdFiles.Add(storageControllersFile);
                }

                // USB report, built only from the USB controller WMI class.
                var usbControllersFile = await CreateUsbControllersFileAsync(outputDirectory);
                if (!string.IsNullOrEmpty(usbControllersFile))
                {
                    createdFiles.Add(usbControllersFile);
                }

                // High-speed bus report, which runs its own three queries in parallel inside the
                // builder.
                var thunderboltControllersFile = await CreateThunderboltControllersFileAsync(outputDirectory);
                if (!string.IsNullOrEmpty(thunderboltControllersFile))
                {
                    createdFiles.Add(thunderboltControllersFile);
                }

                // Network report: physical adapters, then IP-enabled configurations, then a
                // summary.
                var networkAdaptersFile = await CreateNetworkAdaptersFileAsync(outputDirectory);
                if (!string.IsNullOrEmpty(networkAdaptersFile))
                {
                    createdFiles.Add(networkAdaptersFile);
                }
            }
            catch (Exception ex)
            {
                // Reached mainly when creating the directory fails, because the builders do not
                // let their exceptions escape.
                Logger.Error($"Error creating hardware information files: {ex.Message}", ex);
            }

            // The list may be empty, and the method never returns null.
            return createdFiles;
        }

        /// <summary>
        /// Creates a file with LTO/Tape drive information
        /// </summary>
        private static Task<string> CreateLtoDrivesFileAsync(string outputDirectory)
        {
            // Task.Run moves the file building and the synchronous write onto a pool thread, so
            // the awaiting caller is not blocked. On any exception the task result is null and no
            // exception reaches the caller.
            return Task.Run(() =>
            {
                Logger.Debug("Creating LTO drives information file");

                try
                {
                    // Every report starts with the same header: a title, the local time formatted
                    // as yyyy-MM-dd HH:mm:ss, a 60-character rule and a blank line.
                    var content = new StringBuilder();
                    content.AppendLine("LTO/Tape Drives Information");
                    content.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    // The 60-character '=' rule marks the header. Other reports use a 60-character
                    // '-' rule to divide sections and a 40-character '-' rule under subsection
                    // titles.
                    content.AppendLine(new string('=', 60));
                    content.AppendLine();

                    // Unlike the other reports, this one is built from the tape drive list kept by
                    // the engine provider instance, not from WMI.
                    var drives = CanEngineProvider.Instance.TapeDriveInfos;

                    // A null list and an empty list both produce the same single "No LTO/Tape
                    // drives detected" line, so the file is still written.
                    if (drives == null || drives.Count == 0)
                    {
                        Logger.Debug("No tape drives found");
                        content.AppendLine("No LTO/Tape drives detected");
                    }
                    else
                    {
                        Logger.Debug($"Found {drives.Count} tape drive(s)");
                        content.AppendLine($"Total drives detected: {drives.Count}");
                        content.AppendLine();

                        // Drive numbering in the report is 1-based and follows the list's
                        // enumeration order.
                        int driveIndex = 1;
                        foreach (var drive in drives)
                        {
                            content.AppendLine($"Drive #{driveIndex}:");
                            content.AppendLine($"  Full Device Name: {drive.FullDeviceName ?? "Unknown"}");
                            content.AppendLine($"  Description: {drive.Description ?? "Unknown"}");
                            content.AppendLine($"  Vendor: {drive.Vendor ?? "Unknown"}");
                            content.AppendLine($"  Generation: {drive.Generation ?? "Unknown"}");
                            // Zero or a negative generation number is shown as "N/A". Example: 6
                            // prints "6", and 0 prints "N/A".
                            content.AppendLine($"  Generation Number: {(drive.GenerationNo > 0 ? drive.GenerationNo.ToString() : "N/A")}");
                            content.AppendLine($"  Firmware: {drive.Firmware ?? "Unknown"}");
                            content.AppendLine($"  Drive Height: {drive.DriveHeight}");
                            content.AppendLine($"  Compatible: {(drive.Compatible ? "Yes" : "No")}");

                            // The Hardware IDs heading is written only when the array is non-null
                            // and has at least one entry, with each ID indented on its own line.
                            if (drive.HardwareIds != null && drive.HardwareIds.Length > 0)
                            {
                                content.AppendLine($"  Hardware IDs:");
                                foreach (var hwid in drive.HardwareIds)
                                {
                                    content.AppendLine($"    {hwid}");
                                }
                            }

                            content.AppendLine();
                            driveIndex++;
                        }
                    }

                    // Fixed file name, so a repeat run into the same directory overwrites the
                    // earlier LtoDrives.txt through File.WriteAllText.
                    string filePath = Path.Combine(outputDirectory, "LtoDrives.txt");
                    File.WriteAllText(filePath, content.ToString());

                    Logger.Debug($"LTO drives file created: {filePath}");
                    return filePath;
                }
                catch (Exception ex)
                {
                    // Errors from reading drive data or writing the file are logged, and null
                    // tells the caller to leave this file out of its list.
                    Logger.Error($"Error creating LTO drives file: {ex.Message}", ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Creates a file with storage controller information
        /// </summary>
        private static Task<string> CreateStorageControllersFileAsync(string outputDirectory)
        {
            // Same thread-pool pattern as the tape report: synchronous WMI queries and a file
            // write, with a null result on failure.
            return Task.Run(() =>
            {
                Logger.Debug("Creating storage controllers information file");

                try
                {
                    var content = new StringBuilder();
                    content.AppendLine("Storage Controllers Information");
                    content.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    content.AppendLine(new string('=', 60));
                    content.AppendLine();

                    // Query SCSI Controllers via WMI
                    int controllerCount = 0;
                    // First section: every Win32_SCSIController instance. The controller count is
                    // incremented before printing, so the first controller is #1.
                    using (var searcher = new ManagementObjectSearcher(
                        "SELECT * FROM Win32_SCSIController"))
                    {
                        // The collection returned by Get here is enumerated directly, while only
                        // the searcher is wrapped in a using block.
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            controllerCount++;
                            content.AppendLine($"SCSI Controller #{controllerCount}:");
                            // Here raw property values are interpolated through their own
                            // ToString, so non-string values such as numbers still print. Only
                            // null values become "Unknown".
                            content.AppendLine($"  Name: {obj["Name"] ?? "Unknown"}");
                            content.AppendLine($"  Manufacturer: {obj["Manufacturer"] ?? "Unknown"}");
                            content.AppendLine($"  Device ID: {obj["DeviceID"] ?? "Unknown"}");
                            content.AppendLine($"  PNP Device ID: {obj["PNPDeviceID"] ?? "Unknown"}");
                            content.AppendLine($"  Status: {obj["Status"] ?? "Unknown"}");
                            content.AppendLine($"  Driver Name: {obj["DriverName"] ?? "Unknown"}");
                            
                            // Additional properties if available
                            if (obj["ProtocolSupported"] != null)
                            {
                                // Optional properties print only when the WMI object has a
                                // non-null value, so a controller can show fewer lines than
                                // another.
                                content.AppendLine($"  Protocol Supported: {obj["ProtocolSupported"]}");
                            }
                            if (obj["MaxNumberControlled"] != null)
                            {
                                content.AppendLine($"  Max Number Controlled: {obj["MaxNumberControlled"]}");
                            }
                            
                            content.AppendLine();
                        }
                    }

                    // Query Physical Disk Drives to get bus/port information
                    content.AppendLine(new string('-', 60));
                    // Second section: physical disks from Win32_DiskDrive. It is always written,
                    // even when no SCSI controller was found.
                    content.AppendLine("Physical Disk Drives:");
                    content.AppendLine();

                    using (var searcher = new ManagementObjectSearcher(
                        "SELECT * FROM Win32_DiskDrive"))
                    {
                        // The using declaration disposes the disk collection when the enclosing
                        // using block ends.
                        using var diskCollection = searcher.Get();
                        int diskIndex = 1;
                        
                        foreach (ManagementObject obj in diskCollection)
                        {
                            // The disk index counts separately from the controller count and also
                            // starts at 1.
                            content.AppendLine($"Disk #{diskIndex}:");
                            content.AppendLine($"  Model: {obj["Model"] ?? "Unknown"}");
                            content.AppendLine($"  Interface Type: {obj["InterfaceType"] ?? "Unknown"}");
                            content.AppendLine($"  Serial Number: {obj["SerialNumber"] ?? "N/A"}");
                            // Size is printed as the raw byte count with no unit conversion, and
                            // when it is missing the line reads "Unknown bytes".
                            content.AppendLine($"  Size: {obj["Size"] ?? "Unknown"} bytes");
                            content.AppendLine($"  Media Type: {obj["MediaType"] ?? "Unknown"}");
                            content.AppendLine($"  Device ID: {obj["DeviceID"] ?? "Unknown"}");
                            
                            // bus information if available
                            if (obj["SCSIBus"] != null)
                            {
                                // The SCSI bus, logical unit, port and target ID lines each print
                                // only when that property is non-null for the disk.
                                content.AppendLine($"  SCSI Bus: {obj["SCSIBus"]}");
                            }
                            if (obj["SCSILogicalUnit"] != null)
                            {
                                content.AppendLine($"  SCSI Logical Unit: {obj["SCSILogicalUnit"]}");
                            }
                            if (obj["SCSIPort"] != null)
                            {
                                content.AppendLine($"  SCSI Port: {obj["SCSIPort"]}");
                            }
                            if (obj["SCSITargetId"] != null)
                            {
                                content.AppendLine($"  SCSI Target ID: {obj["SCSITargetId"]}");
                            }
                            
                            content.AppendLine();
                            diskIndex++;
                        }
                    }

                    // The "no controllers" note is added after the disk section, at the end of the
                    // file, because the controller count is only final once the first loop has
                    // finished.
                    if (controllerCount == 0)
                    {
                        Logger.Debug("No SCSI controllers found");
                        content.AppendLine("No SCSI storage controllers detected");
                    }
                    else
                    {
                        Logger.Debug($"Found {controllerCount} storage controller(s)");
                    }

                    // Fixed name StorageControllers.txt, so an earlier copy in the same directory
                    // is overwritten.
                    string filePath = Path.Combine(outputDirectory, "StorageControllers.txt");
                    File.WriteAllText(filePath, content.ToString());

                    Logger.Debug($"Storage controllers file created: {filePath}");
                    return filePath;
                }
                catch (ManagementException wmiEx)
                {
                    // WMI failures, such as an invalid query or a WMI service problem, are logged
                    // separately from other errors. Both paths return null, and any partly built
                    // content is discarded because nothing has been written yet.
                    Logger.Error($"WMI Management Exception creating storage controllers file: {wmiEx.Message}", wmiEx);
                    return null;
                }
                catch (Exception ex)
                {
                    // Any other failure, including the file write, also returns null so the caller
                    // skips this report.
                    Logger.Error($"Error creating storage controllers file: {ex.Message}", ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Creates a file with USB controller information
        /// </summary>
        private static Task<string> CreateUsbControllersFileAsync(string outputDirectory)
        {
            // Same pattern as the storage report, but with a single query and no optional fields.
            return Task.Run(() =>
            {
                Logger.Debug("Creating USB controllers information file");

                try
                {
                    var content = new StringBuilder();
                    content.AppendLine("USB Controllers Information");
                    content.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    content.AppendLine(new string('=', 60));
                    content.AppendLine();

                    int controllerCount = 0;
                    // The query selects only the four properties read below, instead of every
                    // property of the class.
                    using (var searcher = new ManagementObjectSearcher(
                        "SELECT Name, Manufacturer, DeviceID, Status FROM Win32_USBController"))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            controllerCount++;
                            
                            // The 'as string' cast turns a null value, or any value that is not a
                            // string, into "Unknown". This differs from the storage report, which
                            // prints any non-null value.
                            string name = obj["Name"] as string ?? "Unknown";
                            string manufacturer = obj["Manufacturer"] as string ?? "Unknown";
                            string deviceId = obj["DeviceID"] as string ?? "Unknown";
                            string status = obj["Status"] as string ?? "Unknown";
                            
                            content.AppendLine($"Controller #{controllerCount}:");
                            content.AppendLine($"  Name: {name}");
                            content.AppendLine($"  Manufacturer: {manufacturer}");
                            content.AppendLine($"  Device ID: {deviceId}");
                            content.AppendLine($"  Status: {status}");
                            content.AppendLine();
                        }
                    }

                    // When no controller is returned, a closing note is added so the file is never
                    // just a header.
                    if (controllerCount == 0)
                    {
                        Logger.Debug("No USB controllers found");
                        content.AppendLine("No USB controllers detected");
                    }
                    else
                    {
                        Logger.Debug($"Found {controllerCount} USB controller(s)");
                    }

                    // Fixed name USBControllers.txt, overwritten on each run into the same
                    // directory.
                    string filePath = Path.Combine(outputDirectory, "USBControllers.txt");
                    File.WriteAllText(filePath, content.ToString());

                    Logger.Debug($"USB controllers file created: {filePath}");
                    return filePath;
                }
                catch (ManagementException wmiEx)
                {
                    Logger.Error($"WMI Management Exception creating USB controllers file: {wmiEx.Message}", wmiEx);
                    return null;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error creating USB controllers file: {ex.Message}", ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Creates a file with Thunderbolt and other high-speed bus controller information
        /// </summary>
        private static Task<string> CreateThunderboltControllersFileAsync(string outputDirectory)
        {
            // The lambda is async because it awaits the three inner queries. Task.Run unwraps the
            // inner task, so callers get a Task of string that finishes only after the file is
            // written or the error is logged.
            return Task.Run(async () =>
            {
                Logger.Debug("Creating Thunderbolt and high-speed bus controllers information file");

                try
                {
                    // Header plus a two-line note in the file itself saying what the report
                    // covers.
                    var content = new StringBuilder();
                    content.AppendLine("Thunderbolt and High-Speed Bus Controllers Information");
                    content.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    content.AppendLine(new string('=', 60));
                    content.AppendLine();
                    content.AppendLine("This file captures Thunderbolt, PCI Express, and other high-speed");
                    content.AppendLine("connection controllers that may be used for connecting LTO drives.");
                    content.AppendLine();

                    // Parallelize the three WMI queries since they're independent
                    var thunderboltTask = Task.Run(() =>
                    {
                        // Named tuples hold only the copied property values, so the WMI objects
                        // are not used after the searcher is disposed and the report is formatted
                        // after all queries have completed.
                        var results = new List<(string Name, string Description, string Manufacturer, string DeviceId, string Status, string PnpClass)>();
                        using (var searcher = new ManagementObjectSearcher(
                            "SELECT * FROM Win32_PnPEntity WHERE (Name LIKE '%Thunderbolt%' OR Name LIKE '%USB4%' OR Description LIKE '%Thunderbolt%' OR Description LIKE '%USB4%') AND PNPClass IS NOT NULL"))
                        {
                            foreach (ManagementObject obj in searcher.Get())
                            {
                                // Tuple fields are filled in declaration order, with null or
                                // non-string values becoming "Unknown". The PNP class field is
                                // present only in this first query.
                                results.Add((
                                    obj["Name"] as string ?? "Unknown",
                                    obj["Description"] as string ?? "Unknown",
                                    obj["Manufacturer"] as string ?? "Unknown",
                                    obj["DeviceID"] as string ?? "Unknown",
                                    obj["Status"] as string ?? "Unknown",
                                    obj["PNPClass"] as string ?? "Unknown"));
                            }
                        }
                        return results;
                    });

                    // Selects System-class devices whose name mentions PCI Express or PCIe. A
                    // device named "Thunderbolt PCIe Root Port" in class System would match both
                    // this query and the first, so it would be listed and counted in both
                    // sections.
                    var pciExpressTask = Task.Run(() =>
                    {
                        var results = new List<(string Name, string Manufacturer, string DeviceId, string Status)>();
                        using (var searcher = new ManagementObjectSearcher(
                            "SELECT * FROM Win32_PnPEntity WHERE (Name LIKE '%PCI Express%' OR Name LIKE '%PCIe%') AND PNPClass = 'System'"))
                        {
                            foreach (ManagementObject obj in searcher.Get())
                            {
                                results.Add((
                                    obj["Name"] as string ?? "Unknown",
                                    obj["Manufacturer"] as string ?? "Unknown",
                                    obj["DeviceID"] as string ?? "Unknown",
                                    obj["Status"] as string ?? "Unknown"));
                            }
                        }
                        return results;
                    });

                    // Selects SCSI adapter class devices whose name contains SAS or whose
                    // description mentions Serial Attached SCSI.
                    var sasTask = Task.Run(() =>
                    {
                        var results = new List<(string Name, string Manufacturer, string DeviceId, string Status)>();
                        using (var searcher = new ManagementObjectSearcher(
                            "SELECT * FROM Win32_PnPEntity WHERE (Name LIKE '%SAS%' OR Description LIKE '%Serial Attached SCSI%') AND PNPClass = 'SCSIAdapter'"))
                        {
                            foreach (ManagementObject obj in searcher.Get())
                            {
                                results.Add((
                                    obj["Name"] as string ?? "Unknown",
                                    obj["Manufacturer"] as string ?? "Unknown",
                                    obj["DeviceID"] as string ?? "Unknown",
                                    obj["Status"] as string ?? "Unknown"));
                            }
                        }
                        return results;
                    });

                    // All three queries must finish before any result is read. If one throws,
                    // awaiting WhenAll rethrows its first exception into the catch blocks below,
                    // so the whole file is skipped rather than written with a missing section.
                    await Task.WhenAll(thunderboltTask, pciExpressTask, sasTask);

                    // Grand total across the three sections. A device that appears in more than
                    // one section is counted once for each section.
                    int totalControllerCount = 0;

                    // Process Thunderbolt results
                    content.AppendLine("Thunderbolt Controllers:");
                    content.AppendLine(new string('-', 40));
                    
                    // Reading Result here does not block, because WhenAll has already confirmed
                    // the task finished successfully.
                    var thunderboltResults = thunderboltTask.Result;
                    int thunderboltCount = 0;
                    foreach (var result in thunderboltResults)
                    {
                        thunderboltCount++;
                        totalControllerCount++;
                        content.AppendLine($"Thunderbolt Device #{thunderboltCount}:");
                        content.AppendLine($"  Name: {result.Name}");
                        content.AppendLine($"  Description: {result.Description}");
                        content.AppendLine($"  Manufacturer: {result.Manufacturer}");
                        content.AppendLine($"  PNP Class: {result.PnpClass}");
                        // Device IDs longer than 80 characters are cut to 80 and "..." is added. A
                        // 100-character ID prints as 83 characters, while an ID of exactly 80
                        // prints unchanged. The same rule is used in the PCI Express and SAS
                        // sections.
                        content.AppendLine($"  Device ID: {(result.DeviceId.Length > 80 ? result.DeviceId.Substring(0, 80) + "..." : result.DeviceId)}");
                        content.AppendLine($"  Status: {result.Status}");
                        content.AppendLine();
                    }
                    // Each empty section still gets its heading and an explicit "none detected"
                    // line, so a reader can tell that the query ran.
                    if (thunderboltCount == 0)
                    {
                        content.AppendLine("  No Thunderbolt/USB4 controllers detected");
                        content.AppendLine();
                    }

                    // Process PCI Express results
                    content.AppendLine("PCI Express Root Controllers:");
                    content.AppendLine(new string('-', 40));
                    
                    // The PCI Express section has the same layout as the Thunderbolt section,
                    // minus the description and PNP class lines.
                    var pciResults = pciExpressTask.Result;
                    int pciCount = 0;
                    foreach (var result in pciResults)
                    {
                        pciCount++;
                        totalControllerCount++;
                        content.AppendLine($"PCI Express Device #{pciCount}:");
                        content.AppendLine($"  Name: {result.Name}");
                        content.AppendLine($"  Manufacturer: {result.Manufacturer}");
                        content.AppendLine($"  Device ID: {(result.DeviceId.Length > 80 ? result.DeviceId.Substring(0, 80) + "..." : result.DeviceId)}");
                        content.AppendLine($"  Status: {result.Status}");
                        content.AppendLine();
                    }
                    if (pciCount == 0)
                    {
                        content.AppendLine("  No PCI Express root controllers detected in System class");
                        content.AppendLine();
                    }

                    // Process SAS results
                    content.AppendLine("SAS (Serial Attached SCSI) Controllers:");
                    content.AppendLine(new string('-', 40));
                    
                    // The SAS section uses the same four fields and truncation rule as the PCI
                    // Express section.
                    var sasResults = sasTask.Result;
                    int sasCount = 0;
                    foreach (var result in sasResults)
                    {
                        sasCount++;
                        totalControllerCount++;
                        content.AppendLine($"SAS Controller #{sasCount}:");
                        content.AppendLine($"  Name: {result.Name}");
                        content.AppendLine($"  Manufacturer: {result.Manufacturer}");
                        content.AppendLine($"  Device ID: {(result.DeviceId.Length > 80 ? result.DeviceId.Substring(0, 80) + "..." : result.DeviceId)}");
                        content.AppendLine($"  Status: {result.Status}");
                        content.AppendLine();
                    }
                    if (sasCount == 0)
                    {
                        content.AppendLine("  No SAS controllers detected");
                        content.AppendLine();
                    }

                    content.AppendLine(new string('=', 60));
                    // The summary repeats the per-section counts. The total always equals their
                    // sum, for example 1 + 3 + 0 gives 4.
                    content.AppendLine($"Summary: {totalControllerCount} high-speed bus controller(s) detected");
                    content.AppendLine($"  - Thunderbolt: {thunderboltCount}");
                    content.AppendLine($"  - PCI Express: {pciCount}");
                    content.AppendLine($"  - SAS: {sasCount}");

                    if (totalControllerCount == 0)
                    {
                        Logger.Debug("No Thunderbolt or high-speed bus controllers found");
                    }
                    else
                    {
                        Logger.Debug($"Found {totalControllerCount} Thunderbolt/high-speed bus controller(s)");
                    }

                    // Fixed name ThunderboltControllers.txt, overwritten on each run into the same
                    // directory.
                    string filePath = Path.Combine(outputDirectory, "ThunderboltControllers.txt");
                    File.WriteAllText(filePath, content.ToString());

                    Logger.Debug($"Thunderbolt/high-speed controllers file created: {filePath}");
                    return filePath;
                }
                catch (ManagementException wmiEx)
                {
                    // A ManagementException from any of the three parallel queries lands here
                    // after WhenAll rethrows it.
                    Logger.Error($"WMI Management Exception creating Thunderbolt controllers file: {wmiEx.Message}", wmiEx);
                    return null;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error creating Thunderbolt controllers file: {ex.Message}", ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Creates a file with network adapter information
        /// </summary>
        private static Task<string> CreateNetworkAdaptersFileAsync(string outputDirectory)
        {
            // Same thread-pool pattern as the others: two sequential WMI queries, a summary, then
            // the file write.
            return Task.Run(() =>
            {
                Logger.Debug("Creating network adapters information file");

                try
                {
                    var content = new StringBuilder();
                    content.AppendLine("Network Adapters Information");
                    content.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    content.AppendLine(new string('=', 60));
                    content.AppendLine();
                    content.AppendLine("This file contains information about network adapters which may be");
                    content.AppendLine("relevant for mapped network drives, Connect functionality, and general");
                    content.AppendLine("network troubleshooting.");
                    content.AppendLine();

                    // Three counters gathered in a single pass over the adapters and printed in
                    // the closing summary. The connected count covers only status value 2.
                    int adapterCount = 0;
                    int enabledCount = 0;
                    int connectedCount = 0;

                    // Query all Network Adapters (physical adapters only)
                    using (var searcher = new ManagementObjectSearcher(
                        "SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter = True"))
                    {
                        // Only adapters that WMI reports as physical are listed, because of the
                        // PhysicalAdapter filter in the query.
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            adapterCount++;
                            
                            string name = obj["Name"] as string ?? "Unknown";
                            string adapterType = obj["AdapterType"] as string ?? "Unknown";
                            string manufacturer = obj["Manufacturer"] as string ?? "Unknown";
                            string macAddress = obj["MACAddress"] as string ?? "N/A";
                            string deviceId = obj["PNPDeviceID"] as string ?? "Unknown";
                            // A missing NetEnabled value counts as disabled, and the cast runs
                            // only when the value is non-null.
                            bool netEnabled = obj["NetEnabled"] != null && (bool)obj["NetEnabled"];
                            // The 'as ushort?' conversion gives null when the value is missing or
                            // is not a boxed ushort. The switch below then falls through to
                            // "Unknown", and the adapter is not counted as connected.
                            ushort? connectionStatus = obj["NetConnectionStatus"] as ushort?;
                            string speed = obj["Speed"]?.ToString() ?? "N/A";
                            
                            if (netEnabled) enabledCount++;
                            // Only status 2 counts toward the connected total. Statuses such as 9,
                            // "Authentication succeeded", do not count.
                            if (connectionStatus.HasValue && connectionStatus.Value == 2) connectedCount++; // 2 = Connected

                            // Maps the numeric status to text for values 0 through 12. Null, and
                            // any number outside that range, matches the discard case and prints
                            // "Unknown".
                            string connectionStatusText = connectionStatus switch
                            {
                                0 => "Disconnected",
                                1 => "Connecting",
                                2 => "Connected",
                                3 => "Disconnecting",
                                4 => "Hardware not present",
                                5 => "Hardware disabled",
                                6 => "Hardware malfunction",
                                7 => "Media disconnected",
                                8 => "Authenticating",
                                9 => "Authentication succeeded",
                                10 => "Authentication failed",
                                11 => "Invalid address",
                                12 => "Credentials required",
                                _ => "Unknown"
                            };
                            
                            content.AppendLine($"Adapter #{adapterCount}:");
                            content.AppendLine($"  Name: {name}");
                            content.AppendLine($"  Adapter Type: {adapterType}");
                            content.AppendLine($"  Manufacturer: {manufacturer}");
                            content.AppendLine($"  MAC Address: {macAddress}");
                            content.AppendLine($"  Enabled: {(netEnabled ? "Yes" : "No")}");
                            content.AppendLine($"  Connection Status: {connectionStatusText}");
                            
                            // Speed is read as a string, so it is parsed before scaling. A value
                            // that is missing, or that does not fit in a long, is printed as it
                            // stands.
                            if (speed != "N/A" && long.TryParse(speed, out long speedValue))
                            {
                                // Values of one billion or more are shown in Gbps with one decimal
                                // place. Example: 2500000000 prints "2.5 Gbps", and exactly
                                // 1000000000 prints "1.0 Gbps".
                                if (speedValue >= 1000000000) // Gbps
                                {
                                    content.AppendLine($"  Speed: {speedValue / 1000000000.0:F1} Gbps");
                                }
                                else if (speedValue >= 1000000) // Mbps
                                {
                                    // Values from one million up to just under one billion are
                                    // shown in whole Mbps. Example: 100000000 prints "100 Mbps".
                                    content.AppendLine($"  Speed: {speedValue / 1000000.0:F0} Mbps");
                                }
                                else
                                {
                                    // Values below one million keep the original string with a
                                    // "bps" suffix. Example: 10000 prints "10000 bps".
                                    content.AppendLine($"  Speed: {speed} bps");
                                }
                            }
                            else
                            {
                                // Reached for "N/A" or an unparsable value, which is printed
                                // without a unit.
                                content.AppendLine($"  Speed: {speed}");
                            }
                            
                            // PNP device IDs use the same 80-character cut as the high-speed
                            // report.
                            content.AppendLine($"  PNP Device ID: {(deviceId.Length > 80 ? deviceId.Substring(0, 80) + "..." : deviceId)}");
                            content.AppendLine();
                        }
                    }

                    // Also query Network Adapter Configuration for IP information
                    content.AppendLine(new string('-', 60));
                    // This section lists IP configurations separately. Its query does not filter
                    // by PhysicalAdapter, so its entries need not match the adapter list above,
                    // and it has its own numbering.
                    content.AppendLine("Network Configuration (IP Addresses):");
                    content.AppendLine();

                    using (var searcher = new ManagementObjectSearcher(
                        "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True"))
                    {
                        // The configuration collection is disposed when the enclosing using block
                        // ends.
                        using var configCollection = searcher.Get();
                        int configIndex = 1;
                        
                        foreach (ManagementObject obj in configCollection)
                        {
                            string description = obj["Description"] as string ?? "Unknown";
                            // A missing value or a value that is not a string array becomes an
                            // empty array, so the length checks and loops below never see null.
                            string[] ipAddresses = obj["IPAddress"] as string[] ?? new string[0];
                            string[] subnets = obj["IPSubnet"] as string[] ?? new string[0];
                            string[] gateways = obj["DefaultIPGateway"] as string[] ?? new string[0];
                            string[] dnsServers = obj["DNSServerSearchOrder"] as string[] ?? new string[0];
                            // DHCP counts as enabled only when the value is present and true.
                            // Otherwise the DHCP server line is left out.
                            bool dhcpEnabled = obj["DHCPEnabled"] != null && (bool)obj["DHCPEnabled"];
                            string dhcpServer = obj["DHCPServer"] as string ?? "N/A";
                            
                            content.AppendLine($"Configuration #{configIndex} - {description}:");
                            content.AppendLine($"  DHCP Enabled: {(dhcpEnabled ? "Yes" : "No")}");
                            if (dhcpEnabled)
                            {
                                content.AppendLine($"  DHCP Server: {dhcpServer}");
                            }
                            
                            if (ipAddresses.Length > 0)
                            {
                                content.AppendLine($"  IP Addresses:");
                                // Addresses are printed in array order, each with the subnet at
                                // the same index.
                                for (int i = 0; i < ipAddresses.Length; i++)
                                {
                                    // When the subnet array is shorter than the address array, the
                                    // extra addresses show "N/A". Example: two addresses and one
                                    // subnet give "addr1 / mask1" and "addr2 / N/A".
                                    string subnet = i < subnets.Length ? subnets[i] : "N/A";
                                    content.AppendLine($"    {ipAddresses[i]} / {subnet}");
                                }
                            }
                            
                            if (gateways.Length > 0)
                            {
                                // Gateways and DNS servers are joined with ", " on one line each,
                                // and the line is left out when the array is empty.
                                content.AppendLine($"  Default Gateways: {string.Join(", ", gateways)}");
                            }
                            
                            if (dnsServers.Length > 0)
                            {
                                content.AppendLine($"  DNS Servers: {string.Join(", ", dnsServers)}");
                            }
                            
                            content.AppendLine();
                            configIndex++;
                        }
                    }

                    // The summary counts come only from the physical adapter loop. IP
                    // configurations do not affect them.
                    content.AppendLine(new string('=', 60));
                    content.AppendLine("Summary:");
                    content.AppendLine($"  Total Physical Adapters: {adapterCount}");
                    content.AppendLine($"  Enabled Adapters: {enabledCount}");
                    content.AppendLine($"  Connected Adapters: {connectedCount}");

                    if (adapterCount == 0)
                    {
                        Logger.Debug("No physical network adapters found");
                    }
                    else
                    {
                        Logger.Debug($"Found {adapterCount} network adapter(s), {connectedCount} connected");
                    }

                    // Fixed name NetworkAdapters.txt, overwritten on each run into the same
                    // directory.
                    string filePath = Path.Combine(outputDirectory, "NetworkAdapters.txt");
                    File.WriteAllText(filePath, content.ToString());

                    Logger.Debug($"Network adapters file created: {filePath}");
                    return filePath;
                }
                catch (ManagementException wmiEx)
                {
                    // Failure of either WMI query drops the whole network report, including any
                    // adapter section already built, because the file is written only at the end.
                    Logger.Error($"WMI Management Exception creating network adapters file: {wmiEx.Message}", wmiEx);
                    return null;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error creating network adapters file: {ex.Message}", ex);
                    return null;
                }
            });
        }
    }
}
