/*
 * Base for report writers. The constructor gathers display strings once: version text, operating
 * system, licensed user name and LTFS display name. Subclasses implement WriteReport to write a
 * file from an index root and return its path. Static helpers give the transfer log folder from
 * settings, a per-day subfolder, and a file path that does not collide with an existing file.
 * BuildFileName stamps a title with the current local time.
 */
using Indexing.Entities;
using log4net;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.RegistryAccess;
using FenleNex.Win.SharedDependencies.LicenseController;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using FenleNex.Win.SharedDependencies.Utilities.Enums;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using FenleNex.Win.SharedDependencies.Utilities.OperatingSystem;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

public abstract class LogBuilderBase
{
    protected static readonly ILog Logger =
        LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    public static string TransferLogFolder => SettingProvider.Instance.TransferLogsFolder;

    public static string TransferLogDayFolder
    {
        get
        {
            var dateTime = DateTime.Now;
            // Year, month and day are zero-padded from local time, so month 3 and day 7 give
            // "-03-07" in the folder name.
            return Path.Combine(TransferLogFolder, $"{dateTime.Year:D4}-{dateTime.Month:D2}-{dateTime.Day:D2}");
        }
    }

    public string VersionInfo { get; private set; }
    public string OS { get; private set; }
    public string User { get; private set; }
    public string Ltfs { get; private set; }

    public virtual string BuildFileName(string title, string fileExtension)
    {
        var fileName = new StringBuilder(title);
        var dateTimeNow = DateTime.Now;

        fileName.Append(
            $" - {dateTimeNow.Year}-{dateTimeNow.Month.EnsureTwoDigits()}-{dateTimeNow.Day.EnsureTwoDigits()}");
        fileName.Append(" at ");
        // Hour is written without EnsureTwoDigits, while minute and second go through it.
        fileName.Append(
            $"{dateTimeNow.Hour}.{dateTimeNow.Minute.EnsureTwoDigits()}.{dateTimeNow.Second.EnsureTwoDigits()}");

        // Invalid characters are stripped before the extension is appended. Any such characters in
        // the title are removed, but the extension itself is never filtered.
        foreach (var invalidPathChar in Path.GetInvalidFileNameChars())
            fileName.Replace(invalidPathChar.ToString(), string.Empty);

        fileName.Append(fileExtension);

        return fileName.ToString();
    }

    public static string EnsureValidFileName(string directoryPath, string desiredFileName)
    {
        var path = Path.Combine(directoryPath, desiredFileName);
        var fileNumber = 1;
        // Loops until no file exists at the path. For example, "report.txt" becomes "report
        // (2).txt" and then "report (3).txt". Numbering starts at 2, and each attempt is rebuilt
        // from desiredFileName rather than from the previous try.
        while (File.Exists(path))
        {
            ++fileNumber;
            Logger.Info("Filename: '" + desiredFileName + "' already exits, applying increment logic");
            var extension = Path.GetExtension(desiredFileName);
            var numberedFileName = string.IsNullOrEmpty(extension)
                ? desiredFileName + $" ({fileNumber})"
                : desiredFileName.Replace(extension, $" ({fileNumber})");
            numberedFileName += extension;
            path = Path.Combine(directoryPath, numberedFileName);
        }

        return path;
    }

    public abstract string WriteReport(ICanisterIndexRoot indexRoot);

    /// <summary>
    /// Reads the license and settings singletons, so both must be available before any subclass is
    /// constructed. The version line is the license type and friendly version, then the release
    /// type name when it is not Production, then the revision in parentheses.
    /// </summary>
    public LogBuilderBase()
    {
        var licenseInformation = LicenseController.Instance.LicenseInformation;
        var typeDescription = licenseInformation.LicenseTypeDescription;
        var applicationVersion = ApplicationInfo.ApplicationVersion;
        var stringBuilder = new StringBuilder();
        stringBuilder.Append(
            $"{typeDescription} {applicationVersion.ToFriendlyString()}");
        if (SettingProvider.Instance.AppReleaseType !=
            FenleNex.Win.SharedDependencies.UpdateController.Types.ReleaseTypeEnum.Production)
            stringBuilder.Append(
                $" {SettingProvider.Instance.AppReleaseType.ToString()}");
        stringBuilder.Append($" ({applicationVersion.Revision})");
        var ltfsDisplayName = LtfsHelper.GetDisplayName() ?? string.Empty;
        VersionInfo = stringBuilder.ToString();
        OS = $"{OSVersionInfo.GetOSVersion().GetEnumDescription()}.{OSVersionInfo.GetOSVersionBuild()}";
        User = licenseInformation.FirstName + " " + licenseInformation.LastName;
        Ltfs = ltfsDisplayName ?? "";
    }
}
