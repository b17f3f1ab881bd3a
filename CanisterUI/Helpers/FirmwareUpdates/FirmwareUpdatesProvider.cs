/*
 * Fetches a JSON list of the latest firmware per drive vendor, generation and height, and answers
 * whether a drive's firmware differs from it. GetUpdatesAsync downloads and deserializes the list
 * into the single shared provider, replacing the empty list that the constructor creates.
 * UpdateAvailable then walks vendor, generation and height to find the matching entry. Until a
 * download succeeds, no update is reported, and a failed download keeps whatever list was there
 * before. HeightTypeConverter maps the JSON height strings to DriveHeightType.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.Utilities.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;

namespace CanisterUI.Helpers.FirmwareUpdates
{
    public class FirmwareUpdatesProvider
    {
        /// <summary>
        /// Creates the one instance lazily on first access; the private constructor means all
        /// callers share the same downloaded list.
        /// </summary>
        public static FirmwareUpdatesProvider Instance
        {
            get
            {
                if (_firmwareUpdateProvider == null)
                {
                    _firmwareUpdateProvider = new FirmwareUpdatesProvider();
                }

                return _firmwareUpdateProvider;
            }
        }
        /// <summary>
        /// Starts as empty lists and is replaced wholesale by each successful download. It becomes
        /// null if the server sends a JSON null, which the null-conditional lookups in
        /// UpdateAvailable absorb.
        /// </summary>
        private FirmwareVersions _firmwareVersions;

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        private static FirmwareUpdatesProvider _firmwareUpdateProvider = null;

        private FirmwareUpdatesProvider()
        {
            _firmwareVersions = new FirmwareVersions();
        }

        /// <summary>
        /// Makes a single GET with a new HttpClient per call. A non-success status, a network error
        /// or exceeding the 5-second timeout surfaces as an exception to the caller.
        /// </summary>
        private async Task<string> GetDataFromServerAsync(string url)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromSeconds(5);
                // The no-cache and no-store headers ask caches along the way not to serve a stored
                // copy of the list.
                httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true,
                    NoStore = true
                };

                var response = await httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();

                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Returns true only when both download and parse succeed. Any exception is logged by its
        /// message and yields false.
        /// </summary>
        public async Task<bool> GetUpdatesAsync()
        {
            bool result = false;
            try
            {
                var json = await GetDataFromServerAsync(Constants.FIRMWARE_UPDATES_URL);
                _firmwareVersions = JsonConvert.DeserializeObject<FirmwareVersions>(json);

                result = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns true with the server's version when the matching entry's latest version differs
        /// from the current one, ignoring case. The check is for equality only, so any differing
        /// version string counts.
        /// </summary>
        public bool UpdateAvailable(string vendor, int generationNo, DriveHeightType height, string currentFirmwareVersion, out string latestFirmwareVersion)
        {
            latestFirmwareVersion = string.Empty;

            // A null or empty current version never reports an update.
            if (string.IsNullOrEmpty(currentFirmwareVersion))
            {
                return false;
            }

            // Versions listed as exceptions are never offered an update, whatever the vendor
            // entries say.
            if (_firmwareVersions?.FirmwareExceptions?.Contains(currentFirmwareVersion) == true)
            {
                return false;
            }

            // The vendor name matches ignoring case, and Find takes the first match, so later
            // duplicates are not consulted.
            var driveVendor = _firmwareVersions?.DriveVendors?.Find(v => v.VendorName.Equals(vendor, StringComparison.OrdinalIgnoreCase));
            // Example: vendor "X", generation 8 and HALF select the first entry with those values
            // at each level. A missing level yields null, and the method returns false.
            var driveVariation = driveVendor?.DriveVariations?.Find(d => d.DriveGeneration == generationNo);
            var variation = driveVariation?.FirmwareVariations?.FirstOrDefault(fv => fv.Height == height);

            // Example: a latest version of "ABC1" against a current "abc1" counts as equal, so
            // false; against "ABB0" the method returns true with "ABC1".
            if (variation?.LatestFirmwareVersion != null && !string.Equals(variation.LatestFirmwareVersion, currentFirmwareVersion, StringComparison.InvariantCultureIgnoreCase))
            {
                latestFirmwareVersion = variation.LatestFirmwareVersion;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Root of the JSON document. A key absent from the JSON leaves the empty list set by the
    /// constructor in place.
    /// </summary>
    public class FirmwareVersions
    {
        [JsonProperty("drive_vendors")]
        public List<DriveVendor> DriveVendors { get; set; }

        [JsonProperty("firmware_exceptions")]
        public List<string> FirmwareExceptions { get; set; }

        public FirmwareVersions()
        {
            DriveVendors = new List<DriveVendor>();
            FirmwareExceptions = new List<string>();
        }
    }

    public class DriveVendor
    {
        [JsonProperty("vendor_name")]
        public string VendorName { get; set; }

        [JsonProperty("drive_variations")]
        public List<DriveVariation> DriveVariations { get; set; }
    }

    public class DriveVariation
    {
        [JsonProperty("drive_generation")]
        public int DriveGeneration { get; set; }

        [JsonProperty("firmware_variations")]
        public List<FirmwareVariation> FirmwareVariations { get; set; }
    }

    public class FirmwareVariation
    {
        [JsonProperty("latest_firmware_version")]
        public string LatestFirmwareVersion { get; set; }

        [JsonProperty("height")]
        [JsonConverter(typeof(HeightTypeConverter))]
        public DriveHeightType Height { get; set; }
    }

    /// <summary>
    /// Reads height strings case-insensitively, mapping "half" and "full" to their enum values and
    /// anything else to UKNOWN. When writing, it emits "half", "full" or "unknown".
    /// </summary>
    public class HeightTypeConverter : StringEnumConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var value = reader.Value.ToString().ToLowerInvariant();
            switch (value)
            {
                case "half":
                    return DriveHeightType.HALF;
                case "full":
                    return DriveHeightType.FULL;
                default:
                    return DriveHeightType.UKNOWN;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            DriveHeightType heightType = (DriveHeightType)value;
            switch (heightType)
            {
                case DriveHeightType.HALF:
                    writer.WriteValue("half");
                    break;
                case DriveHeightType.FULL:
                    writer.WriteValue("full");
                    break;
                default:
                    writer.WriteValue("unknown");
                    break;
            }
        }
    }
}
