// Stand-in for the maker's shared library: builds the store's short redirect addresses, tagged
// with the product key and the place in the program that asks.
namespace FenleNex.Win.SharedDependencies.Utilities.Http;

public class VanityRedirectHelper
{
    private const string REDIRECT_BASE = "https://store.vendor.example/go/canister";

    private static readonly Lazy<VanityRedirectHelper> s_instance = new(() => new VanityRedirectHelper());

    public static VanityRedirectHelper Instance => s_instance.Value;

    public string BuyLicenseUrl(string source) => Build("buy", null, source);

    public string ExtendUrl(string productKey, string source) => Build("extend", productKey, source);

    public string AddActivationsUrl(string productKey, string source) => Build("add-activations", productKey, source);

    public string UpgradeToProUrl(string productKey, string source) => Build("upgrade-to-pro", productKey, source);

    private static string Build(string target, string productKey, string source)
    {
        var url = $"{REDIRECT_BASE}/{target}?source={Uri.EscapeDataString(source ?? string.Empty)}";
        return string.IsNullOrEmpty(productKey) ? url : $"{url}&key={Uri.EscapeDataString(productKey)}";
    }
}
