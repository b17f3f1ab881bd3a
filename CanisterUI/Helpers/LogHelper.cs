/*
 * Configures log4net to write to two rolling files and offers thin helpers that log under a logger
 * named after the caller's type. SetupLoggers must run before messages reach disk. It sets the
 * root level to All and attaches an event-style file appender and a per-session file appender,
 * each with its own threshold. The per-session file and the event-style file get header and footer
 * text from CreateLogHeader and CreateLogFooter. Those methods build framed lines of version,
 * machine, OS and time, padded by CenteredString.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net.Util;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.SharedDependencies.UpdateController.Types;
using FenleNex.Win.SharedDependencies.Utilities.Enums;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using FenleNex.Win.SharedDependencies.Utilities.OperatingSystem;
using FenleNex.Win.SharedDependencies.Utilities.Settings;

namespace CanisterUI.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// MethodBase.GetCurrentMethod runs inside the static initializer, whose declaring type is
        /// LogHelper, so this logger is named after this class; it only records the setup message.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger($"{MethodBase.GetCurrentMethod()?.DeclaringType}");

        public static void Info(string message, Type type, Exception ex = null)
        {
            // A logger is looked up per call from the given type, so %logger in the output shows
            // the caller's type rather than LogHelper.
            var logger = LogManager.GetLogger(type);

            if (ex != null)
                logger.Info(message, ex);
            else
                logger.Info(message);
        }

        public static void Debug(string message, Type type, Exception ex = null)
        {
            var logger = LogManager.GetLogger(type);

            if (ex != null)
                logger.Debug(message, ex);
            else
                logger.Debug(message);
        }

        public static void Error(string message, Type type, Exception ex = null)
        {
            var logger = LogManager.GetLogger(type);

            if (ex != null)
                logger.Error(message, ex);
            else
                logger.Error(message);
        }

        public static void SetupLoggers()
        {
            var repository = (Hierarchy)LogManager.GetRepository();
            // The root passes everything through, so the real filtering is left to each appender's
            // Threshold.
            repository.Root.Level = Level.All;
            
            // Disable log4net's internal debugging (LogLog messages)
            LogLog.InternalDebugging = false;

            var simpleLayout = new PatternLayout()
            {
                ConversionPattern = "%date %level %logger - %message%newline"
            };
            simpleLayout.ActivateOptions();
            
            // %logger{1} keeps only the last name segment, so "CanisterUI.Helpers.LogHelper"
            // prints as "LogHelper".
            var debugLayout = new PatternLayout()
            {
                ConversionPattern = "%date %level %logger{1} - %message%newline"
            };
            // Header and footer are plain strings computed now, and the appender writes them when
            // it opens and closes the file.
            debugLayout.Header = CreateLogHeader();
            debugLayout.Footer = CreateLogFooter();
            debugLayout.ActivateOptions();

            // Create a proper layout with Header and Footer support
            // Layout should be created and configured before assigning to appender
            PatternLayout nt_layout = new PatternLayout()
            {
                ConversionPattern = "%date{yyyy-MM-dd HH:mm:ss} <Canister> %message%newline"
            };
            nt_layout.Header = CreateLogHeader();
            nt_layout.Footer = CreateLogFooter();
            // Options are activated after Header and Footer are set, so the finished layout is
            // handed to the appender.
            nt_layout.ActivateOptions();
            
            // EventLogFileAppender which logs to disk. Stores max 1 log file at a time, with max file size of 1 MB.
            RollingFileAppender NTLogFileAppender = new RollingFileAppender()
            {
                Name = "EventLogFileAppender",
                Encoding = System.Text.Encoding.UTF8,
                File = Path.Combine(SettingProvider.Instance.CanisterLogsFolder, SettingProvider.CANISTERLOG),
                Layout = nt_layout,
                Threshold = Level.Info,
                MaxSizeRollBackups = 1,
                MaximumFileSize = "1MB",
                RollingStyle = RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock()
            };
            // The appender opens its file only on ActivateOptions, so this must precede
            // AddAppender. With size rolling and one backup, a file past 1MB is renamed to a
            // single backup and a new one started, so about two files exist at most.
            NTLogFileAppender.ActivateOptions();

            // Add all LogFileAppenders to configuration
            repository.Root.AddAppender(NTLogFileAppender);

            // SessionLogFileAppender which logs to disk.
            RollingFileAppender DebugLogFileAppender = new RollingFileAppender()
            {
                Name = "SessionLogFileAppender",
                Encoding = System.Text.Encoding.UTF8,
                File = Path.Combine(SettingProvider.Instance.SessionLogsFolder, SettingProvider.SESSIONLOG),
                Layout = debugLayout,
                Threshold = Level.All,
                RollingStyle = RollingFileAppender.RollingMode.Once,
                MaxSizeRollBackups = 10,
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock()
            };
            // RollingMode.Once rolls the existing file once at startup, so each run starts a fresh
            // session file while up to ten earlier sessions are kept.
            DebugLogFileAppender.ActivateOptions();

            // Add all LogFileAppenders to configuration
            repository.Root.AddAppender(DebugLogFileAppender);

            // Marks the hierarchy as configured, since all appenders were added in code rather
            // than from a config file.
            repository.Configured = true;

            // At Debug level this line reaches only the session file; the event-style file accepts
            // Info and above.
            Logger.Debug($"Initialized Loggers");
        }

        // Create log header string
        private static string CreateLogHeader()
        {
            var sb = new StringBuilder();
            // The time is read once so every field in the stamp comes from the same instant.
            var curDateTime = DateTime.Now;
            string canisterVersion = GetCanisterVersionString();
            var machineName = Environment.MachineName;
            //Gets current OS version itemized as "Windows NUMBER.MINOR"
            var currentOS = $"{EnumHelper.GetEnumDescription(OSVersionInfo.GetOSVersion())}.{OSVersionInfo.GetOSVersionBuild()}";

            sb.AppendLine();
            // Each framed line is a dash, a 60-character centered field and a dash, giving 62
            // characters when the content is shorter than 60.
            sb.AppendLine($"-{CenteredString("-", 60)}-");
            sb.AppendLine($"-{CenteredString("Canister " + canisterVersion, 60)}-");
            sb.AppendLine($"-{CenteredString(machineName + " " + currentOS, 60)}-");
            // The hour is not zero-padded, so 9:05:03 appears as "9:05:03" while minutes and
            // seconds always take two digits.
            sb.AppendLine($"-{CenteredString($"Session started: {curDateTime.Year:D4}-{curDateTime.Month:D2}-{curDateTime.Day:D2} at {curDateTime.Hour}:{curDateTime.Minute:D2}:{curDateTime.Second:D2}", 60)}-");
            sb.AppendLine($"-{CenteredString("-", 60)}-");
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Returns a string that includes the Canister version and, if a debug release candidate,
        /// what release candidate is running.
        /// 
        /// This just makes it a bit easier to tell what version of Canister is running simply from viewing the log.
        /// </summary>
        /// <returns>The canister version string and debug RC (if applicable)</returns>
        private static string GetCanisterVersionString()
        {
            var versionSb = new StringBuilder();

            // Append the version number...
            var version = ApplicationInfo.ApplicationVersion;
            // Produces "<version> (<Revision>)" for production builds and "<version> <ReleaseType>
            // (<Revision>)" for any other release type, using the enum name as text.
            versionSb.Append($"{VersionFormatting.ToFriendlyString(version, false)}");

            // Append Release Type unless if production...
            var releaseType = SettingProvider.Instance.AppReleaseType;
            if (releaseType != ReleaseTypeEnum.Production)
            {
                versionSb.Append($" {SettingProvider.Instance.AppReleaseType.ToString()}");
            }

            // Append Build number...
            versionSb.Append($" ({version.Revision})");

            return versionSb.ToString();
        }

        // Create log footer string
        private static string CreateLogFooter()
        {
            var sb = new StringBuilder();
            // Like the header, this time is taken when SetupLoggers builds the layout.
            var curDateTime = DateTime.Now;

            sb.AppendLine();
            sb.AppendLine($"-{CenteredString("-", 60)}-");
            sb.AppendLine($"-{CenteredString($"Session ended: {curDateTime.Year:D4}-{curDateTime.Month:D2}-{curDateTime.Day:D2} at {curDateTime.Hour}:{curDateTime.Minute:D2}:{curDateTime.Second:D2}", 60)}-");
            sb.AppendLine($"-{CenteredString("-", 60)}-");
            sb.AppendLine();

            return sb.ToString();
        }

        //center the message in the message window
        private static string CenteredString(string s, int width)
        {
            // Text at or beyond the width is returned unpadded, so that frame line grows longer
            // than 62 characters.
            if (s.Length >= width)
                return s;

            // The odd leftover dash goes to the right: for "-" and width 60, left is (60-1)/2 = 29
            // and right is 30, giving a line of 60 dashes.
            int leftPadding = (width - s.Length) / 2;
            int rightPadding = width - s.Length - leftPadding;

            return new string('-', leftPadding) + s + new string('-', rightPadding);
        }
    }
}
