namespace Indexing.Entities.Blacklist;

/// <summary>
/// An entry of the list of names that indexing leaves out.
/// </summary>
public interface IBlackList
{
}
