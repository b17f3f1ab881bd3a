// Stand-in for the maker's shared library: named per-user settings, kept in settings.json in the
// Canister application data folder. A missing key gives default(T).
using Newtonsoft.Json.Linq;

namespace FenleNex.Win.SharedDependencies.Utilities.Settings;

public class RegistrySettings
{
    private static readonly Lazy<RegistrySettings> s_instance = new(() => new RegistrySettings());
    private readonly object _lock = new();

    public static RegistrySettings Instance => s_instance.Value;

    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Canister", "settings.json");

    public T GetValue<T>(string key)
    {
        lock (_lock)
        {
            var token = Load()[key];
            return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>();
        }
    }

    public void SetValue<T>(string key, T value)
    {
        lock (_lock)
        {
            var settings = Load();
            settings[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, settings.ToString(Newtonsoft.Json.Formatting.Indented));
        }
    }

    private static JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
}
