/*
 * Represents per-item transfer outcomes as classes that share an empty marker interface, so
 * callers tell results apart by their type. Only the file failure carries data. Its constructor
 * sets the file name, destination path, size, bytes processed, hashes keyed by origin, a reason, a
 * message and an exception once, and none of these can be changed afterwards. The three hash
 * properties each look up one origin and return an empty string when that hash is absent.
 */
using System.Collections.Generic;
using System;

namespace Indexing.Entities;

/// <summary>
/// The outcome of a transfer for one file or folder of the index.
/// </summary>
public interface IOperationResult
{
}

public class FileOperationSuccess : IOperationResult
{
    public FileOperationSuccess()
    {
    }
}
public class FileOperationSkipped : IOperationResult
{
    public FileOperationSkipped()
    {

    }
}

public class FileOperationFilteredOut : IOperationResult
{
    public FileOperationFilteredOut()
    {

    }
}
public class FileOperationFailure : IOperationResult
{
    public FileOperationFailure(string fileName,
                                string destinationPath,
                                long fileSize,
                                long bytesProcessed,
                                Dictionary<HashOrigin, HashValue> hashes,
                                CopyFileFailureReason reason,
                                string message = "",
                                Exception exception = null)
    {
        FileName = fileName;
        DestinationPath = destinationPath;
        FileSize = fileSize;
        BytesProcessed = bytesProcessed;
        Hashes = hashes;

        FailureReason = reason;
        ErrorMessage = message;
        Exception = exception;
    }

    public string FileName { get; private set; }

    private string DestinationPath { get; set; }

    /// <summary>
    /// Returns the directory part of the stored destination path rather than the full path, so for
    /// C:\out\a.txt a caller gets C:\out.
    /// </summary>
    public string Destination
    {
        get
        {
            return System.IO.Path.GetDirectoryName(DestinationPath);
        }
    }

    public long FileSize { get; private set; }

    public long BytesProcessed { get; private set; }

    private Dictionary<HashOrigin, HashValue> Hashes { get; set; }

    /// <summary>
    /// Gives the hash recorded while the copy was read, or an empty string when no entry exists for
    /// that origin, so callers never get null for a missing hash.
    /// </summary>
    public string CheckPointHash
    {
        get
        {
            if (Hashes.TryGetValue(HashOrigin.CopyReadHash, out HashValue value))
            {
                return value.Hash;
            }
            return "";
        }
    }

    /// <summary>
    /// Same lookup as above, but for the hash taken from the source during verification.
    /// </summary>
    public string SourceHash
    {
        get
        {
            if (Hashes.TryGetValue(HashOrigin.VerificationSourceHash, out HashValue value))
            {
                return value.Hash;
            }
            return "";
        }
    }

    /// <summary>
    /// Same lookup, but for the hash taken from the written destination during verification.
    /// </summary>
    public string DestinationHash
    {
        get
        {
            if (Hashes.TryGetValue(HashOrigin.VerificationDestinationHash, out HashValue value))
            {
                return value.Hash;
            }
            return "";
        }
    }

    /// <summary>
    /// Declared nullable, yet the constructor always assigns a reason.
    /// </summary>
    public CopyFileFailureReason? FailureReason { get; private set; }

    public string ErrorMessage { get; private set; }

    public Exception Exception { get; private set; }
}
public class DirectoryOperationSuccess : IOperationResult
{
    public DirectoryOperationSuccess()
    {
    }
}
public class DirectoryOperationFailure : IOperationResult
{
    public DirectoryOperationFailure()
    {

    }
}
