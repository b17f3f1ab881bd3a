/*
 * Pairs a hash string with the type of hash that produced it.
 */
namespace Indexing.Entities;

public class HashValue
{
    public HashTypeEnum HashType { get; set; }

    public string Hash { get; set; }

    public HashValue(HashTypeEnum type, string hash)
    {
        HashType = type;
        Hash = hash;
    }
}
