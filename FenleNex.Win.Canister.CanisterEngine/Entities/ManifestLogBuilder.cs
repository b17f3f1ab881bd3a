/*
 * Writes a plain-text tape manifest to the path given at construction. The header holds the
 * version text, a local timestamp, the tape volume label and the bytes in use. After it comes one
 * line per file in the index, giving the size and the relative path prefixed with a backslash.
 * WriteReport stores the index root so WriteTapeContents can traverse it, creates the target
 * folder, and returns the path even when writing failed, because exceptions are only logged.
 */
using Indexing.Entities;
using log4net;
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;
using System;
using System.IO;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

public class ManifestLogBuilder : LogBuilderBase
{
    private string _manifestPath;
    private ICanisterIndexRoot _indexRoot;
    private readonly LtoNode _ltoNode;
    /// <summary>
    /// Width the left column is padded to. PadRight only pads, so longer left text is not cut and
    /// pushes the right text along.
    /// </summary>
    private const int LEFTCOLUMNWIDTH = 12;

    public ManifestLogBuilder(string manifestPath, LtoNode ltoNode)
    {
        _manifestPath = manifestPath;
        _ltoNode = ltoNode;
    }

    public override string WriteReport(ICanisterIndexRoot indexRoot)
    {
        _indexRoot = indexRoot;
        Logger.DebugFormat("Writing manifest " + Path.GetFileName(_manifestPath));
        try
        {
            FileFolderHelper.CreateFolderIfNotExists(Path.GetDirectoryName(_manifestPath));
            // This StreamWriter constructor overwrites any existing file at the path instead of
            // appending.
            using (var fileStreamWriter = new StreamWriter(_manifestPath))
            {
                BuildHeader(fileStreamWriter);
                WriteTapeContents(fileStreamWriter);
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occurred in WriteReport, Message: " + ex.Message);
        }

        return _manifestPath;
    }

    private void BuildHeader(StreamWriter fileStreamWriter)
    {
        fileStreamWriter.WriteLine(VersionInfo);
        fileStreamWriter.WriteLine();
        var dateTimeNow = DateTime.Now;
        fileStreamWriter.WriteLine($"{dateTimeNow.Year:D4}/{dateTimeNow.Month:D2}/{dateTimeNow.Day:D2}, " +
                                   $"{dateTimeNow.Hour}:{dateTimeNow.Minute:D2}:{dateTimeNow.Second:D2}");
        fileStreamWriter.WriteLine();
        fileStreamWriter.WriteLine(FormatString("Tape Name:", _ltoNode.VolumeLabel ?? ""));
        fileStreamWriter.WriteLine(FormatString("Tape Size:",
            _ltoNode.LtoDrive.Lto.BytesInUse.FormatAsExplorerFileSize() ?? ""));
        fileStreamWriter.WriteLine();
    }

    private void WriteTapeContents(StreamWriter fileStreamWriter)
    {
        foreach (var indexFile in _indexRoot.GetIterator()
                     .TraverseFiles())
            fileStreamWriter.WriteLine(FormatString(indexFile.FileInformation.Size.FormatAsExplorerFileSize() ?? "",
                @"\" + indexFile.RelativePath));
    }

    /// <summary>
    /// "Tape Name:" is 10 characters, so padding to 12 leaves two spaces before the right-hand
    /// text.
    /// </summary>
    private string FormatString(string textLeft, string textRight, int width = LEFTCOLUMNWIDTH) => textLeft.PadRight(width) + textRight;
}
