namespace Indexing.Entities.Blacklist;

/// <summary>
/// A folder name that indexing leaves out, wherever it is in a path.
/// </summary>
public class FolderName : IBlackList
{
    public string Value { get; }

    public FolderName(string value)
    {
        Value = value;
    }
}
