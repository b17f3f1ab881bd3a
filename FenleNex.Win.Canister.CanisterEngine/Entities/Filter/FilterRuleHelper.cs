/*
 * Converts between filter rules, the "; "-separated extension text, and a JSON array, and
 * evaluates rule arrays against a file-system entry. Text becomes rules through ToFilterRules,
 * which builds one extension rule and normalizes it with ValidateFilterRule. ToExtensionsString,
 * ToExtensionsArray and ToFileFilterType read the first extension rule back out. JsonToFilterRules
 * parses a JSON array and picks each object's rule type from its "filterRule" field, while
 * FilterRulesToJson writes rules with null values left out. EnumToEnumDescriptionConverter maps
 * the operator and comparison enums to and from their Description text in that JSON.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;
using FenleNex.Win.SharedDependencies.Utilities.Enums;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FenleNex.Win.Canister.CanisterEngine.Entities.Filter
{
    public static class FilterRuleHelper
    {
        #region Public Fields

        /// <summary>
        /// Type key set by FilterRuleExtension's constructor and matched, ignoring case, by ToRules
        /// during deserialization.
        /// </summary>
        public const string EXTENSION = "extension";

        #endregion Public Fields

        #region Private Fields

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Evaluates rules in order and stops at the first true verdict, skipping null verdicts.
        /// Otherwise it returns the last non-null verdict, or true if there was none. [false, null]
        /// gives false, [null, null] or an empty array gives true, and [false, true, x] gives true
        /// without evaluating x.
        /// </summary>
        public static bool Pass(this IFilterRule[] filterRules, IFileSystemInformation fileSystemInformation)
        {
            bool? passes = null;

            foreach (IFilterRule filterRule in filterRules)
            {
                var result = filterRule.Passes(fileSystemInformation);
                if (result != null)
                {
                    passes = result;
                    if (passes.Value)
                        break;
                }
            }
            return passes ?? true;
        }

        /// <summary>
        /// Rewrites, in place, every extension of every extension rule, following each rule's
        /// linked chain. Lowercasing alone does not set the result. "archive.TAR.GZ" becomes
        /// "archive.tar.gz", then ".gz", so the result is true. "mp4" becomes ".mp4".
        /// </summary>
        public static bool ValidateFilterRule(IFilterRule[] filterRules)
        {
            bool wasFixed = false;
            for (var i = 0; i < filterRules.Length; i++)
            {
                var filterRule = filterRules[i];
                while (filterRule != null)
                {
                    if (filterRule is FilterRuleExtension)
                    {
                        var fre = filterRule as FilterRuleExtension;
                        for (var j = 0; j < fre.Extensions.Length; j++)
                        {
                            fre.Extensions[j] = fre.Extensions[j].ToLowerInvariant();
                            if (fre.Extensions[j] != CharacterFormatting.RemoveForbiddenFileCharacters(fre.Extensions[j], true))
                            {
                                fre.Extensions[j] = CharacterFormatting.RemoveForbiddenFileCharacters(fre.Extensions[j], true);
                                wasFixed = true;
                            }
                            // The index must be above zero, so a lone leading dot as in ".gz" is
                            // left alone, while "tar.gz" is cut to ".gz".
                            if (fre.Extensions[j].LastIndexOf('.') > 0)
                            {
                                fre.Extensions[j] = fre.Extensions[j].Substring(fre.Extensions[j].LastIndexOf('.'));
                                wasFixed = true;
                            }
                            if (!fre.Extensions[j].StartsWith("."))
                            {
                                fre.Extensions[j] = "." + fre.Extensions[j];
                                wasFixed = true;
                            }
                        }
                    }
                    filterRule = filterRule.LinkedFilterRule;
                }
            }
            return wasFixed;
        }

        /// <summary>
        /// Reformats typed extension text into "; "-separated dotted entries. Entries are split on
        /// semicolons, trimmed of spaces and dots, then split on spaces and dots. If no forbidden
        /// characters are removed, "jpg png;tar.gz" becomes ".jpg; .png; .tar; .gz". A trailing
        /// semicolon, space or dot in the input is carried over to the end of the result.
        /// </summary>
        public static string ValidateExtensionsString(this string extensionsString)
        {
            List<string> fileExtensions = new List<string>();

            bool endsWithSemicolon = extensionsString.EndsWith(";");
            bool endsWithBlankSpace = extensionsString.EndsWith(" ");
            bool endsWithDot = extensionsString.EndsWith(".");

            foreach (string extension in extensionsString.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                foreach (string potentialExtension in CharacterFormatting.RemoveForbiddenFileCharacters(extension.Trim(new char[] { ' ', '.' }), true).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    foreach (string trimExtension in potentialExtension.Trim('.').Split(new char[] { '.' }))
                        fileExtensions.Add("." + trimExtension);

            string result = string.Join("; ", fileExtensions.ToArray());
            if (endsWithSemicolon) result += ";";
            if (endsWithBlankSpace) result += "; ";
            // A trailing dot adds "; ." after existing entries; on its own, as in input ".", it
            // yields just ".". A result of length 1 gets neither.
            if (endsWithDot && result.Length > 1) result += "; .";
            if (endsWithDot && result.Length == 0) result += ".";

            // Removes a bare "." entry wherever a semicolon follows it, such as the empty piece
            // that "a..b" yields between its dots.
            return result.Replace(".;", "");
        }

        /// <summary>
        /// Reads only the first extension rule in the array, ignoring its linked rules and later
        /// rules. Joining with "; " matches the separator that ToFilterRules splits on.
        /// </summary>
        public static string ToExtensionsString(this IFilterRule[] filterRules)
        {
            if (filterRules != null)
                if (filterRules.FirstOrDefault(rule => rule is FilterRuleExtension) is FilterRuleExtension filterRuleExtension)
                    return string.Join("; ", filterRuleExtension.Extensions).Trim(new char[] { ';', ' ' });

            return string.Empty;
        }

        /// <summary>
        /// Returns the rule's own array, so changes to it alter the rule.
        /// </summary>
        public static string[] ToExtensionsArray(this IFilterRule[] filterRules)
        {
            if (filterRules != null)
                if (filterRules.FirstOrDefault(rule => rule is FilterRuleExtension) is FilterRuleExtension filterRuleExtension)
                    return filterRuleExtension.Extensions;

            return [];
        }

        /// <summary>
        /// Anything other than EQUALS, including NOT_EQUALS, maps to EXCLUDE. A null array or one
        /// without an extension rule also gives EXCLUDE.
        /// </summary>
        public static FileFilterType ToFileFilterType(this IFilterRule[] filterRules)
        {
            if (filterRules != null)
                if (filterRules.FirstOrDefault(rule => rule is FilterRuleExtension) is FilterRuleExtension filterRuleExtension)
                    return filterRuleExtension.ComparisonType == FilterRuleComparisonType.EQUALS ? FileFilterType.INCLUDE : FileFilterType.EXCLUDE;

            return FileFilterType.EXCLUDE;
        }

        /// <summary>
        /// Null or empty text gives an empty array. Otherwise it builds one extension rule split on
        /// exactly "; ". With INCLUDE, "jpg; .PNG;" is trimmed, split into "jpg" and ".PNG", and
        /// normalized to ".jpg" and ".png", given no forbidden characters.
        /// </summary>
        public static IFilterRule[] ToFilterRules(this string extensionsString, FileFilterType fileFilterType)
        {
            IFilterRule[] filterRules = new IFilterRule[0];
            if (!string.IsNullOrEmpty(extensionsString))
            {
                FilterRuleExtension filterRuleExtension = new FilterRuleExtension();
                filterRuleExtension.ComparisonType = fileFilterType == FileFilterType.EXCLUDE ? FilterRuleComparisonType.NOT_EQUALS : FilterRuleComparisonType.EQUALS;
                filterRuleExtension.Extensions = extensionsString.Trim(new char[] { ';', ' ' }).Split(new string[] { "; " }, StringSplitOptions.RemoveEmptyEntries);
                filterRules = [filterRuleExtension];
                ValidateFilterRule(filterRules);
            }
            return filterRules;
        }

        /// <summary>
        /// Ignoring nulls leaves out NONE operators and comparisons and absent linked rules. A
        /// failure is logged and returns an empty string, which JsonToFilterRules reads back as no
        /// rules.
        /// </summary>
        public static string FilterRulesToJson(this IFilterRule[] filterRules)
        {
            try
            {
                JsonSerializerSettings jss = new JsonSerializerSettings();
                jss.NullValueHandling = NullValueHandling.Ignore;
                return JsonConvert.SerializeObject(filterRules, jss);
            }
            catch (Exception e)
            {
                _logger.Error($"Exception occurred in FilterRulesToJson. Message: {e.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Null or empty JSON, and JSON that fails to parse, both give an empty array. A failure
        /// inside ToRules comes back as null.
        /// </summary>
        public static IFilterRule[] JsonToFilterRules(this string json)
        {
            try
            {
                if (!string.IsNullOrEmpty(json))
                    return ToRules(JArray.Parse(json));
                else
                    return new IFilterRule[0];
            }
            catch (Exception e)
            {
                _logger.Error($"Exception occurred in JsonToFilterRules. Message: {e.Message}");
                return new IFilterRule[0];
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The array is sized to all array items, but only objects whose "filterRule" equals
        /// "extension" get a rule, so other slots stay null. An object lacking "filterRule" makes
        /// GetValue return null and ToString throw. That, like any other exception, is logged and
        /// gives null.
        /// </summary>
        private static IFilterRule[] ToRules(this JArray rules)
        {
            IFilterRule[] result = new IFilterRule[rules.Count];
            try
            {
                var i = 0;
                foreach (JObject jObject in rules.Children<JObject>())
                {
                    if (jObject.GetValue("filterRule").ToString().Equals(EXTENSION, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result[i] = jObject.ToObject<FilterRuleExtension>();
                    }
                    i++;
                }
                return result;
            }
            catch (Exception e)
            {
                _logger.Error($"Exception occurred in ToRule. Message: {e.Message}");
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Handles both filter enums in one converter. Reading matches the JSON string against
    /// FilterRuleComparisonType descriptions first, then FilterRuleOperator descriptions, ignoring
    /// case and regardless of the target type. Reading returns null when nothing matches.
    /// </summary>
    public class EnumToEnumDescriptionConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var value = reader.Value as string;
            foreach (string name in Enum.GetNames(typeof(FilterRuleComparisonType)))
            {
                var enumConstant = (FilterRuleComparisonType)Enum.Parse(typeof(FilterRuleComparisonType), name);
                if (enumConstant.GetEnumDescription().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    return enumConstant;
            }
            foreach (string name in Enum.GetNames(typeof(FilterRuleOperator)))
            {
                var enumConstant = (FilterRuleOperator)Enum.Parse(typeof(FilterRuleOperator), name);
                if (enumConstant.GetEnumDescription().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    return enumConstant;
            }
            return null;
        }

        /// <summary>
        /// Writes the Description of the field whose name equals the value, or the bare name if
        /// there is no Description. A non-enum value throws InvalidOperationException.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var enumType = value.GetType();

            if (!enumType.IsEnum)
                throw new InvalidOperationException("Only type Enum is supported");

            foreach (var field in enumType.GetFields())
            {
                if (field.Name == value.ToString())
                {
                    var attribute = Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;
                    writer.WriteValue(attribute != null ? attribute.Description : field.Name);
                    return;
                }
            }

            throw new ArgumentException("Enum not found");
        }
    }
}
