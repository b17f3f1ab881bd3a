using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;

namespace FenleNex.Win.Canister.CanisterEngine.Interfaces
{
    public interface IFilterRule
    {
        string FilterRule { get; set; }
        FilterRuleOperator Operator { get; set; }
        FilterRuleComparisonType ComparisonType { get; set; }
        IFilterRule LinkedFilterRule { get; set; }

        /// <summary>
        /// Determines if the rule passes or not. If its part of a FilterRuleGroup and all boolean
        /// fields are empty, then return null, since the FilterRuleGroup can decide the final result
        /// </summary>
        /// <param name="fileSystemInformation"></param>
        /// <returns></returns>
        bool? Passes(IFileSystemInformation fileSystemInformation);
        IFilterRule DeepCopy();
    }
}
