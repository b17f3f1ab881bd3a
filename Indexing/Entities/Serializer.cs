using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using Newtonsoft.Json;

namespace Indexing.Entities;

/// <summary>
/// Writes and reads the content.json of one index folder: the folder being serialized writes its
/// files and subfolders, each subfolder only its own summary (IndexJsonContractResolver), and
/// types are named by SimplifiedTypeBinder.
/// </summary>
public static class Serializer
{
    private static JsonSerializerSettings Settings => new()
    {
        ContractResolver = new IndexJsonContractResolver(),
        SerializationBinder = new SimplifiedTypeBinder(),
        TypeNameHandling = TypeNameHandling.Auto,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    };

    public static string Serialize(object indexDirectory)
    {
        return JsonConvert.SerializeObject(indexDirectory, Settings);
    }

    public static IndexDirectory DeserializeIndexDirectory(string json)
    {
        var indexDirectory = JsonConvert.DeserializeObject<IndexDirectory>(json, Settings);
        if (indexDirectory != null) indexDirectory.IsBeingDeserialized = false;
        return indexDirectory;
    }
}
