/*
 * Snapshots transfer options from registry settings when constructed: hash type, duplicate
 * verification, post-archive and post-retrieve actions, and filter rules. All properties are
 * get-only, so later registry changes do not reach an existing instance.
 */
using Indexing.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.Canister.CanisterEngine.Entities.Filter;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using System;

namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    public class TransferSettings
    {
        #region Public Constructors

        public TransferSettings(TransferType transferType)
        {
            // Any other or missing value falls back to FirstInFirstOut.
            HashType = RegistrySettings.Instance.GetValue<string>("Verification") switch
            {
                "XXHash" => HashTypeEnum.XXHash,
                "MD5" => HashTypeEnum.MD5,
                _ => HashTypeEnum.FirstInFirstOut,
            };
            VerifyDuplicates = RegistrySettings.Instance.GetValue<bool>("VerifyDuplicates");
            AfterArchive = RegistrySettings.Instance.GetValue<string>("AfterArchiving");
            AfterRetrieve = RegistrySettings.Instance.GetValue<string>("AfterRetrieving");
            // Retrieve transfers skip the stored filter rules unless FilterRulesOnRetrieve is set,
            // and other transfer types always load them. Empty or unparsable JSON yields an empty
            // array.
            FilterRules = transferType == TransferType.RETRIEVE && !RegistrySettings.Instance.GetValue<bool>("FilterRulesOnRetrieve") ? Array.Empty<IFilterRule>() : RegistrySettings.Instance.GetValue<string>("FilterRules").JsonToFilterRules();
        }

        #endregion Public Constructors

        #region Public Properties

        public string AfterArchive { get; }

        public string AfterRetrieve { get; }

        public IFilterRule[] FilterRules { get; }

        public HashTypeEnum HashType { get; }

        public bool VerifyDuplicates { get; }

        #endregion Public Properties
    }

    public class TransferStartedEventArgs : TransferExecutionEventArgs
    {
    }
}
