/*
 * Builds a tape drive description from a Plug and Play device entity and parses the drive's first
 * hardware identifier. The constructor copies the caption, description and identifiers, then hands
 * the first identifier to ExtractDeviceInfo. ExtractDeviceInfo splits the identifier into vendor,
 * generation text and firmware, and derives the drive height and a generation number from the
 * generation text. Support is decided from the vendor and generation number. Any failure is logged
 * and leaves the remaining properties at their defaults.
 */
using log4net;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

/// <summary>
/// Describes a tape drive device.
/// The primary target fields are the vendor, generation, and firmware props, from the HardwareID of the device.
/// </summary>
public class TapeDriveInfo
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// The full name of the device
    /// </summary>
    public string FullDeviceName { get; set; }

    /// <summary>
    /// The Description of the device
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Identifies the device, but mostly contains the Vendor, Generation and Firmware version of the device.
    /// </summary>
    public string[] HardwareIds { get; set; }

    public string Vendor { get; set; }

    public string Generation { get; set; }

    public int GenerationNo { get; set; }

    public string Firmware { get; set; }

    public bool Compatible { get; set; }
    public DriveHeightType DriveHeight { get; set; }

    /// <summary>
    /// A somewhat rudimentary way to create the TapeDrive info. assigns values directly from the interface props
    /// </summary>
    public TapeDriveInfo(IPnPWrapper entity)
    {
        FullDeviceName = entity.Caption;
        Description = entity.Description;
        HardwareIds = entity.HardwareID;

        // Only the first identifier is parsed. An exception during parsing is logged and not
        // rethrown, so the object is still created.
        if (HardwareIds.Length != 0)
        {
            try
            {
                ExtractDeviceInfo(HardwareIds[0]);
            }
            catch (Exception ex)
            {
                Logger.Error("CPC: Something went wrong trying to extract device info from '" + HardwareIds[0] + "': \n " + ex.Message);
            }
        }
    }

    internal void ExtractDeviceInfo(string hardwareId)
    {
        Logger.Debug("CPC: Trying to match Hardware ID '" + hardwareId + "' to device pattern");
        // Vendor runs from "Sequential" up to the first underscore, and any run of underscores
        // separates the groups. Generation is one token or two tokens joined by a single
        // underscore. For example, "SCSI\SequentialIBM_____ULTRIUM-HH8_____K4K1" gives Vendor
        // "IBM", Generation "ULTRIUM-HH8" and Firmware "K4K1".
        var devicePattern = @"(?:SCSI|USBSTOR)\\Sequential(?<Vendor>[^_]+)(_+)(?<Generation>[^_]+(?:_[^_]+)?)(_+)(?<Firmware>.+)$";

        var match = Regex.Match(hardwareId, devicePattern);

        if (match.Success)
        {
            Vendor = match.Groups["Vendor"].Value;
            Generation = match.Groups["Generation"].Value.Replace("_", " ");
            Firmware = match.Groups["Firmware"].Value;

            // HH maps to half height, and FH and TD both map to full height. If no marker is
            // found, DriveHeight keeps its default value.
            var heightMatch = Regex.Match(Generation, @"(HH|FH|TD)");
            if (heightMatch.Success)
            {
                DriveHeight = heightMatch.Value == "HH" ? DriveHeightType.HALF : DriveHeightType.FULL;
            }

            // With a height marker, the digits directly after it are used. Otherwise the first run
            // of hex characters anywhere in the generation text is used, and that run may be
            // letters.
            var generationNoRegex = heightMatch.Success ? @"(?:HH|FH|TD)([0-9A-Fa-f]+)" : @"([0-9A-Fa-f]+)";

            var generationMatch = Regex.Match(Generation, generationNoRegex);
            if (generationMatch.Success && generationMatch.Groups.Count > 1)
            {
                var generationStr = generationMatch.Groups[1].Value;
                // The value is parsed as hexadecimal, so "8" gives 8 and "A" gives 10.
                if (int.TryParse(generationStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int parsedNo))
                {
                    GenerationNo = parsedNo;
                    // A generation number of zero leaves Compatible false.
                    if (GenerationNo > 0)
                    {
                        Compatible = (string.Equals(Vendor, "IBM", StringComparison.OrdinalIgnoreCase) &&
                                      GenerationNo >= 5) ||
                                     (string.Equals(Vendor, "Quantum", StringComparison.OrdinalIgnoreCase) &&
                                      GenerationNo >= 7);
                    }
                }
                else
                {
                    Logger.Debug("CPC: Failed to parse generation number from '" + generationStr + "'");
                }
            }
            else
            {
                Logger.Debug("CPC: Failed to extract generation number from '" + Generation + "'");
            }

            Logger.Debug($"CPC: Vendor: {Vendor}, Generation: {Generation}, GenerationNo: {GenerationNo}, Compatible: {Compatible}");
        }
        else
        {
            Logger.Debug("Hardware ID didn't match.");
        }
    }
}
