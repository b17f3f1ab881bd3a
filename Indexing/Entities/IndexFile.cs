/*
 * Holds one indexed file's metadata, hashes by origin, duplicate and filter status and spanning
 * details, and is created either empty for JSON loading or from a path on disk. Each setter
 * returns early when the value is unchanged and otherwise sets FilesHaveChanged on the parent,
 * cast to IndexDirectory, so Parent must already be an IndexDirectory. Paths are not stored but
 * rebuilt from the Parent chain on each read. The ShouldSerialize methods let Newtonsoft.Json skip
 * a null result and a zero duplicate type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using Indexing.Entities;
using log4net;
using Newtonsoft.Json;
using FenleNex.Win.Canister.Utilities.Encoding;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;
using FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;

namespace FenleNex.Win.Canister.Utilities.Indexing.Entities;

/// <summary>
/// Represents an index file row entry
/// </summary>
[Serializable]
public class IndexFile : IndexFileBase, IIndexFile
{
    /// <summary>Represents operation result</summary>
    private IOperationResult _operationResult;

    /// <summary>Represents spanning part of the index</summary>
    private int _spanningPart;

    /// <summary>Represents duplicate</summary>
    private DuplicateType _duplicateType;

    /// <summary>Represents filtered out</summary>
    private bool _filteredOut;

    /// <summary>Represents is spanning point</summary>
    private bool _isSpanningPoint;

    public override IFileInformation FileInformation { get; set; }

    public string FullPath
    {
        get
        {
            // Example: parent path "C:\data" and Name "a.txt" give "C:\data\a.txt"; with no
            // parent, or a parent whose path is null, the result is just Name.
            return Parent?.FullPath != null ? Parent.FullPath + "\\" + Name : Name;
        }

        // The incoming value is discarded, so a loaded FullPath never replaces the one derived
        // from the parent chain.
        set
        {
            // just a placeholder so JSON deserialization works
        }
    }

    public string RelativePath
    {
        // A file with no parent has an empty relative path; assigning this property throws
        // NotSupportedException.
        get { return Parent == null ? string.Empty : Path.Combine(Parent.RelativePath, Name); }

        set { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Gets a value indicating whether [should serialize operation result].
    /// </summary>
    /// <returns>A value</returns>
    public bool ShouldSerializeOperationResult()
    {
        // do not serialize if it is null
        return _operationResult != null;
    }

    public IOperationResult OperationResult
    {
        get => _operationResult;
        set
        {
            // Null is ignored, so once a result is set this setter cannot clear it.
            if (_operationResult == value || value == null)
                return;
            _operationResult = value;
            ((IndexDirectory)Parent).FilesHaveChanged = true;
        }
    }

    [JsonIgnore]  // Do not save on canister, calculated every time indexer is restarted
    public int SpanningPart
    {
        get => _spanningPart;
        set
        {
            // Zero is ignored, so the setter cannot reset the part back to 0; the field is not
            // saved and must be recalculated after a restart.
            if (_spanningPart == value || value == 0)
                return;
            _spanningPart = value;
            ((IndexDirectory)Parent).FilesHaveChanged = true;
        }
    }

    /// <summary>
    /// Gets a value indicating whether [should serialize duplicate type].
    /// </summary>
    /// <returns>A value</returns>
    public bool ShouldSerializeDuplicateType()
    {
        // do not serialize if it is zero.
        return _duplicateType != DuplicateType.NONE;
    }

    public DuplicateType DuplicateType
    {
        get => _duplicateType;
        set
        {
            if (_duplicateType == value)
                return;
            _duplicateType = value;
            ((IndexDirectory)Parent).FilesHaveChanged = true;
        }
    }

    public bool FilteredOut
    {
        get => _filteredOut;
        set
        {
            if (_filteredOut == value)
                return;
            _filteredOut = value;
            ((IndexDirectory)Parent).FilesHaveChanged = true;
        }
    }

    /// <summary>
    /// Leaves Hashes null until it is assigned, so AddHash needs Hashes set first on objects built
    /// this way.
    /// </summary>
    public IndexFile()
    { }

    /// <summary>
    /// Build object from file information
    /// </summary>
    /// <param name="file">file system element</param>
    /// <param name="parent">parent directory</param>
    public IndexFile(string file, IndexDirectory parent) : base(file, parent)
    {
        Parent = parent;

        var fileInfo = new FileInfo(file);
        // The name is percent-decoded and leading backslashes are removed before it is stored.
        Name = Percent.Decode(fileInfo.Name, Percent.EncodeType.LTFS).TrimStart('\\');

        FileSecurity ntSecurity = null;
        // If the access rules cannot be read, ntSecurity stays null and FileInformation is still
        // built without them.
        try
        {
            ntSecurity = fileInfo.GetAccessControl(AccessControlSections.Access);
        }
        catch
        {
            // ignored
        }

        FileInformation = new FileInformation(fileInfo, ntSecurity);
        Hashes = new Dictionary<HashOrigin, HashValue>();
    }

    /// <summary>
    /// Hash values of the file in HashOrigin:HashValue pairs
    /// </summary>
    public Dictionary<HashOrigin, HashValue> Hashes { get; set; }

    /// <summary>
    /// Adds the hash.
    /// </summary>
    /// <param name="origin">The origin.</param>
    /// <param name="hash">The hash.</param>
    public void AddHash(HashOrigin origin, HashValue hash)
    {
        // An existing origin is overwritten and logged at debug level; the parent is marked
        // changed even when the new hash equals the old one.
        if (Hashes.ContainsKey(origin))
        {
            Logger.Debug($"Hash key already present (key: {origin}, value: {hash}).");
            Hashes[origin] = hash;
        }
        else
        {
            Hashes.Add(origin, hash);
        }

        ((IndexDirectory)Parent).FilesHaveChanged = true;
    }

    [JsonIgnore]  // Do not save on canister, calculated every time indexer is restarted
    public bool IsSpanningPoint
    {
        get => _isSpanningPoint;
        set
        {
            if (_isSpanningPoint == value)
                return;
            _isSpanningPoint = value;
            ((IndexDirectory)Parent).FilesHaveChanged = true;
        }
    }

    /// <summary>Clones this instance.</summary>
    /// <returns>An IndexFile instance of from this instance</returns>
    internal IIndexFile Clone(IndexDirectory parent)
    {
        // The copy is rebuilt from the file on disk at FullPath, so metadata is read again, while
        // hashes, duplicate, filter and spanning state are not carried over; only the selection
        // state is copied.
        return new IndexFile(FullPath, parent) {_selectionState = SelectionState};
    }

    public string GetPath()
    {
        // Builds the same form as FullPath but through the parent's GetPath, which is called
        // twice.
        return Parent?.GetPath() != null ? Parent.GetPath() + "\\" + Name : Name;
    }

    /// <summary>
    /// One logger shared by all instances, named after this class.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
}
