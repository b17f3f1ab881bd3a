/*
 * Tests a file's extension against a list, ignoring case, and chains to a linked rule. Passes
 * evaluates the linked rule first and computes its own match only for file entries. It then
 * combines both through the base Passes, using the linked rule's operator.
 */
using Newtonsoft.Json;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;
using System;
using System.Linq;

namespace FenleNex.Win.Canister.CanisterEngine.Entities.Filter
{
    public class FilterRuleExtension : FilterRuleBase, IFilterRule
    {

        /// <summary>
        /// ValidateFilterRule normalizes these to lower case with a leading dot, for example
        /// ".txt". They are compared against IFileInformation.Extension.
        /// </summary>
        [JsonProperty(PropertyName = "extensions")]
        public string[] Extensions { get; set; }

        public FilterRuleExtension()
        {
            FilterRule = FilterRuleHelper.EXTENSION;
        }

        public bool? Passes(IFileSystemInformation fileSystemInformation)
        {
            try
            {
                // For entries that are not files, ruleMatches stays null, so the result is just
                // the linked rule's verdict.
                bool? linkedRulePasses = LinkedFilterRule?.Passes(fileSystemInformation);
                bool? ruleMatches = null;
                if (fileSystemInformation is IFileInformation)
                {
                    switch (ComparisonType)
                    {
                        // EQUALS matches if any listed extension equals the file's, and NOT_EQUALS
                        // only if none do. With {".jpg", ".png"} and ".JPG", EQUALS gives true and
                        // NOT_EQUALS gives false.
                        case FilterRuleComparisonType.EQUALS: ruleMatches = Extensions.Any(ext => (fileSystemInformation as IFileInformation).Extension.Equals(ext, StringComparison.InvariantCultureIgnoreCase)); break;
                        case FilterRuleComparisonType.NOT_EQUALS: ruleMatches = Extensions.All(ext => !(fileSystemInformation as IFileInformation).Extension.Equals(ext, StringComparison.InvariantCultureIgnoreCase)); break;
                        // Every other comparison type never matches.
                        default: ruleMatches = false; break;
                    }
                }
                return Passes(ruleMatches, linkedRulePasses, LinkedFilterRule?.Operator);
            }
            catch (Exception)
            {
                // Any exception, such as a null Extensions array, turns into false instead of
                // propagating.
                return false;
            }
        }

        /// <summary>
        /// MemberwiseClone alone would share the Extensions array and the linked rule. Both are
        /// copied, the chain recursively, so editing the copy leaves the original intact.
        /// </summary>
        public IFilterRule DeepCopy()
        {
            FilterRuleExtension filterRuleExtension = (FilterRuleExtension)MemberwiseClone();
            filterRuleExtension.Extensions = new string[Extensions.Length];
            Extensions.CopyTo(filterRuleExtension.Extensions, 0);
            filterRuleExtension.LinkedFilterRule = LinkedFilterRule?.DeepCopy();
            return filterRuleExtension;
        }

    }
}
