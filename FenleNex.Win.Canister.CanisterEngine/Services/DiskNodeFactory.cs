/*
 * Turns a set of source paths into a DiskNode, and maps the network share to a free drive letter
 * when the paths are UNC. CreateFromPaths drops blank entries, rejects paths that do not exist and
 * checks that all remaining paths share one root. It then sends them to the local or the UNC
 * builder, chosen by the first path. Every outcome comes back as a DiskNodeCreationResult rather
 * than an exception, because both builders catch, log and return their own failures.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;
using log4net;
namespace FenleNex.Win.Canister.CanisterEngine.Services
{
    /// <summary>
    /// Result of creating a DiskNode from paths
    /// </summary>
    public class DiskNodeCreationResult
    {
        /// <summary>
        /// Null whenever Success is false, and also null in the results ValidatePathsOnSameDrive
        /// returns, which carry only a success flag and a message.
        /// </summary>
        public DiskNode? Node { get; set; }
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        /// <summary>
        /// True only when the UNC branch mapped a share to a drive letter during this call;
        /// MappedDriveLetter then holds that letter, and otherwise stays null.
        /// </summary>
        public bool NetworkDriveMapped { get; set; }
        public string? MappedDriveLetter { get; set; }

        public static DiskNodeCreationResult Succeeded(DiskNode node, bool networkDriveMapped = false, string? mappedDriveLetter = null)
        {
            return new DiskNodeCreationResult
            {
                Success = true,
                Node = node,
                NetworkDriveMapped = networkDriveMapped,
                MappedDriveLetter = mappedDriveLetter
            };
        }

        public static DiskNodeCreationResult Failed(string errorMessage)
        {
            return new DiskNodeCreationResult
            {
                Success = false,
                ErrorMessage = errorMessage
            };
        }
    }

    /// <summary>
    /// Factory for creating DiskNode from source paths with UNC path handling.
    /// Automatically maps UNC paths to free drive letters.
    /// </summary>
    public static class DiskNodeFactory
    {
        /// <summary>
        /// One logger shared by all calls, named after the declaring type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Creates a DiskNode from the source paths, handling UNC path mapping automatically.
        /// </summary>
        /// <param name="paths">Source paths (can contain UNC or local paths)</param>
        /// <param name="mapNetworkDrives">Whether to auto-map UNC paths to drive letters (default: true)</param>
        /// <returns>Result containing the DiskNode or error information</returns>
        public static DiskNodeCreationResult CreateFromPaths(string[] paths, bool mapNetworkDrives = true)
        {
            if (paths == null || paths.Length == 0)
            {
                return DiskNodeCreationResult.Failed("No paths provided");
            }

            // Blank entries are dropped quietly rather than failing the call, so a list holding
            // "C:\a" and " " goes on with one path; it is an error only when nothing is left.
            var validPaths = paths.Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
            if (validPaths.Length == 0)
            {
                return DiskNodeCreationResult.Failed("All provided paths are empty or null");
            }

            // Check for non-existent paths
            var nonExistentPaths = validPaths.Where(p => !FileFolderHelper.FileOrFolderExists(p)).ToList();
            // All missing paths are reported together in one message. For UNC paths this check
            // runs against the share itself, before any drive is mapped.
            if (nonExistentPaths.Any())
            {
                var invalidPaths = string.Join(", ", nonExistentPaths);
                Logger.Error($"Invalid source paths: {invalidPaths}");
                return DiskNodeCreationResult.Failed($"Invalid source paths: {invalidPaths}");
            }

            // Validate all paths are on the same drive
            var validationResult = ValidatePathsOnSameDrive(validPaths);
            // GetPathRoot gives a share root for UNC paths and a drive prefix for other paths, so
            // a mix such as \\srv\share\a and C:\b fails here. That is why the first path's kind
            // can stand for all paths below.
            if (!validationResult.Success)
            {
                return DiskNodeCreationResult.Failed(validationResult.ErrorMessage!);
            }

            var firstPath = validPaths[0];
            var isUnc = FileFolderHelper.IsPathUnc(firstPath);

            if (isUnc)
            {
                // A UNC path without mapping cannot get a drive letter, so it is refused here.
                if (!mapNetworkDrives)
                {
                    return DiskNodeCreationResult.Failed(
                        "UNC paths are not supported when network drive mapping is disabled");
                }

                return CreateFromUncPath(validPaths, firstPath);
            }
            else
            {
                return CreateFromLocalPath(validPaths, firstPath);
            }
        }

        private static DiskNodeCreationResult CreateFromLocalPath(string[] paths, string firstPath)
        {
            try
            {
                // The first two characters are the drive spec, so C:\data\file.txt gives C:. The
                // other paths were already checked to share that prefix. mappedByCanister is false
                // because the drive already existed.
                var driveInfo = new DriveInfo(firstPath[..2]);
                var node = new DiskNode(driveInfo, paths, mappedByCanister: false);
                
                Logger.Debug($"Created DiskNode from local path(s): {string.Join(", ", paths)}");
                return DiskNodeCreationResult.Succeeded(node, networkDriveMapped: false);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to create DiskNode from local path: {ex.Message}", ex);
                return DiskNodeCreationResult.Failed($"Failed to create DiskNode: {ex.Message}");
            }
        }

        private static DiskNodeCreationResult CreateFromUncPath(string[] paths, string firstPath)
        {
            try
            {
                // Get the first available drive letter
                var driveLetter = NetworkPathHelper.GetFirstFreeDriveLetter();
                // Nothing has been mapped yet at this point, so failing here leaves no drive to
                // undo.
                if (string.IsNullOrEmpty(driveLetter))
                {
                    Logger.Error("No free drive letters available for mapping network path");
                    return DiskNodeCreationResult.Failed(
                        "No free drive letters available for mapping network path");
                }

                // Get the UNC share root (e.g., \\server\share from \\server\share\subfolder)
                var uncRoot = GetUncShareRoot(firstPath);
                if (string.IsNullOrEmpty(uncRoot))
                {
                    Logger.Error($"Could not extract UNC share root from path: {firstPath}");
                    return DiskNodeCreationResult.Failed($"Invalid UNC path format: {firstPath}");
                }

                // Map the UNC share to the drive letter
                Logger.Info($"Mapping network path '{uncRoot}' to drive letter '{driveLetter}'");
                // The whole share root is mapped, not the subfolder, so each path keeps its folder
                // structure under the drive letter. Any exception from this point on is caught
                // below and returned as a failure.
                NetworkPathHelper.MapNetworkDrive(driveLetter, uncRoot);

                // Convert all paths to use the mapped drive
                var mappedPaths = paths.Select(p => ConvertUncToMappedPath(p, uncRoot, driveLetter)).ToArray();
                var driveInfo = new DriveInfo(driveLetter);

                var node = new DiskNode(driveInfo, mappedPaths, mappedByCanister: true);
                
                Logger.Debug($"Created DiskNode from UNC path(s), mapped to {driveLetter}: {string.Join(", ", paths)}");
                return DiskNodeCreationResult.Succeeded(node, networkDriveMapped: true, mappedDriveLetter: driveLetter);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to create DiskNode from UNC path: {ex.Message}", ex);
                return DiskNodeCreationResult.Failed($"Failed to map network path: {ex.Message}");
            }
        }

        private static DiskNodeCreationResult ValidatePathsOnSameDrive(string[] paths)
        {
            if (paths.Length <= 1)
            {
                // With zero or one path there is nothing to compare. The null node is never read,
                // because CreateFromPaths looks only at Success and ErrorMessage.
                return DiskNodeCreationResult.Succeeded(null!);
            }

            var firstPathRoot = GetPathRoot(paths[0]);
            
            foreach (var path in paths.Skip(1))
            {
                var currentRoot = GetPathRoot(path);
                // The comparison ignores case, so c: matches C: and \\SRV\Share matches
                // \\srv\share.
                if (!firstPathRoot.Equals(currentRoot, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Error($"Paths are on different drives/roots: '{firstPathRoot}' vs '{currentRoot}'");
                    return DiskNodeCreationResult.Failed(
                        $"All paths must be on the same drive. Found paths on '{firstPathRoot}' and '{currentRoot}'");
                }
            }

            return DiskNodeCreationResult.Succeeded(null!);
        }

        private static string GetPathRoot(string path)
        {
            if (FileFolderHelper.IsPathUnc(path))
            {
                return GetUncShareRoot(path);
            }

            // A path shorter than two characters, such as "C", is returned unchanged as its own
            // root.
            if (path.Length < 2)
            {
                return path;
            }

            // Upper-cased so that "d:\x" and "D:\y" both give "D:".
            return path[..2].ToUpperInvariant();
        }

        private static string GetUncShareRoot(string uncPath)
        {
            // A path that does not start with two backslashes gets an empty root, and
            // CreateFromUncPath treats that as an invalid format.
            if (!uncPath.StartsWith("\\\\"))
            {
                return string.Empty;
            }

            // Extract \\server\share from \\server\share\folder\file.ext
            var parts = uncPath[2..].Split('\\', StringSplitOptions.RemoveEmptyEntries);
            // For \\srv\share\dir\f.txt the parts are srv, share, dir and f.txt, which gives
            // \\srv\share. With a single part, such as \\srv, the root is the server alone.
            if (parts.Length < 2)
            {
                return "\\\\" + parts[0]; // Just server name
            }

            return "\\\\" + parts[0] + "\\" + parts[1]; // \\server\share
        }

        private static string ConvertUncToMappedPath(string uncPath, string uncRoot, string driveLetter)
        {
            // The share root itself maps to the drive root; if the letter is X:, \\srv\share
            // becomes X:\.
            if (uncPath.Equals(uncRoot, StringComparison.OrdinalIgnoreCase))
            {
                return driveLetter + "\\";
            }

            // Replace UNC root with drive letter (uncRoot is \\server\share, driveLetter is X:)
            var remainder = uncPath.Substring(uncRoot.Length);
            return driveLetter + remainder;
        }
    }
}
