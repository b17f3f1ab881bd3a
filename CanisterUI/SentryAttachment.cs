using System.IO;
using Sentry;
using FenleNex.Win.Canister.Utilities.CanisterSettings;

namespace CanisterUI;

/// <summary>
/// Wraps attachment with reference to session log and presents it as Sentry's Attach content
/// </summary>
internal class SentryAttachment : IAttachmentContent
{
    /// <summary>
    /// The path and filename of the log file
    /// </summary>
    public string FileName;

    /// <summary>
    /// Surfaces the stream of the log file
    /// </summary>
    public Stream GetStream()
    {
        return new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    public SentryAttachment()
    {
        try
        {
            FileName = Path.Combine(SettingProvider.Instance.SessionLogsFolder, SettingProvider.SESSIONLOG);
        }
        catch
        {
        }
    }
}
