namespace Indexing.Entities.Blacklist;

/// <summary>
/// A file name that indexing leaves out; with * or ? it is a wildcard pattern.
/// </summary>
public class FileName : IBlackList
{
    public string Value { get; }

    public bool IsWildcard => Value.Contains('*') || Value.Contains('?');

    public FileName(string value)
    {
        Value = value;
    }
}
