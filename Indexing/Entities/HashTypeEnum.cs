namespace Indexing.Entities;

/// <summary>
/// How a transfer verifies the copied files; NONE means no verification.
/// </summary>
public enum HashTypeEnum
{
    NONE,
    XXHash,
    MD5,
    FirstInFirstOut,
}
