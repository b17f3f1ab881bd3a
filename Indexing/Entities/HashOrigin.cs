namespace Indexing.Entities;

/// <summary>
/// Where a hash of a file was taken: while copying, or when verifying source and destination.
/// </summary>
public enum HashOrigin
{
    CopyReadHash,
    VerificationSourceHash,
    VerificationDestinationHash,
}
