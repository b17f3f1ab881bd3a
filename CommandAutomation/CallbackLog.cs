/*
 * Keeps a dedicated log4net logger whose file appender is torn down and rebuilt at the start of
 * each request, so the target path is read again from SettingProvider every time. BeginRequest
 * must run first for a request: it swaps the appender under a lock, then writes the request line.
 * EndRequest writes the outcome through the same logger without taking the lock.
 */
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using FenleNex.Win.Canister.Utilities.CanisterSettings;

namespace CommandAutomation
{
    /// <summary>
    /// Dedicated file log for Canister callbacks.
    /// Writes to CanisterCallback.log under CanisterApplicationDataFolder.
    /// </summary>
    internal static class CallbackLog
    {
        private const string LoggerName = "CallbackLogger";

        private static readonly ILog s_Log = LogManager.GetLogger(LoggerName);
        private static readonly object s_Lock = new object();
        private static RollingFileAppender s_Appender;

        public static ILog Logger => s_Log;

        public static void BeginRequest(string arguments)
        {
            // The lock stops concurrent requests from swapping the appender at the same time. If
            // building the appender throws, the exception is swallowed and the request line is not
            // written.
            lock (s_Lock)
            {
                try
                {
                    ReconfigureAppender();
                }
                catch
                {
                    return;
                }
            }

            // A null argument string is logged as an empty request, so the line reads "Request: ".
            s_Log.Info("Request: " + (arguments ?? string.Empty));
        }

        public static void EndRequest(bool success)
        {
            s_Log.Info(success ? "SUCCESS" : "FAIL");
        }

        private static void ReconfigureAppender()
        {
            string logFile = Path.Combine(
                SettingProvider.Instance.CanisterApplicationDataFolder,
                SettingProvider.CALLBACKLOG);
            string dir = Path.GetDirectoryName(logFile);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            log4net.Repository.Hierarchy.Logger logger =
                (log4net.Repository.Hierarchy.Logger)s_Log.Logger;
            // Detaching and closing the previous appender first stops each line being written
            // twice and releases its file handle.
            if (s_Appender != null)
            {
                logger.RemoveAppender(s_Appender);
                s_Appender.Close();
                s_Appender = null;
            }

            PatternLayout layout = new PatternLayout
            {
                ConversionPattern = "%date{yyyy-MM-dd HH:mm:ss} | %message%newline"
            };
            layout.ActivateOptions();

            // Once mode with zero backups starts the file afresh on each activation instead of
            // appending, so the file holds only the latest request. MinimalLock opens the file
            // only around each write.
            RollingFileAppender appender = new RollingFileAppender
            {
                Name = "CallbackLogAppender",
                Encoding = Encoding.UTF8,
                File = logFile,
                Layout = layout,
                Threshold = Level.All,
                MaxSizeRollBackups = 0,
                RollingStyle = RollingFileAppender.RollingMode.Once,
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock()
            };
            appender.ActivateOptions();

            // Turning off additivity keeps these lines out of appenders inherited from the root
            // logger.
            logger.Additivity = false;
            logger.AddAppender(appender);
            s_Appender = appender;
        }
    }
}
