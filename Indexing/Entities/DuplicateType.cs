namespace Indexing.Entities;

/// <summary>
/// How a source file compares with the file of the same path on the destination; NONE (0) means
/// no such file there.
/// </summary>
public enum DuplicateType
{
    NONE,
    IDENTICAL,
    MODIFIED_DATE_ONLY_EQUALS_SIZE_DIFFERENT,
    SOURCE_NEWER,
    SOURCE_OLDER,
}
