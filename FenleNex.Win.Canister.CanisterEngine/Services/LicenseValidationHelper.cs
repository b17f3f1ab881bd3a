using FenleNex.Win.SharedDependencies.LicenseController.License;
using FenleNex.Win.SharedDependencies.LicenseController.License.Types;
using FenleNex.Win.SharedDependencies.Utilities.Collection;

namespace FenleNex.Win.Canister.CanisterEngine.Services
{
    /// <summary>
    /// Result of license validation
    /// </summary>
    public class LicenseValidationResult
    {
        public bool IsValid { get; set; }
        public LicenseValidationFailureReason FailureReason { get; set; }
        public string? ErrorMessage { get; set; }
        public LicenseState LicenseState { get; set; }

        public static LicenseValidationResult Valid(LicenseState state)
        {
            return new LicenseValidationResult
            {
                IsValid = true,
                LicenseState = state,
                FailureReason = LicenseValidationFailureReason.None
            };
        }

        public static LicenseValidationResult Invalid(LicenseValidationFailureReason reason, string errorMessage, LicenseState state)
        {
            return new LicenseValidationResult
            {
                IsValid = false,
                FailureReason = reason,
                ErrorMessage = errorMessage,
                LicenseState = state
            };
        }
    }

    /// <summary>
    /// Helper class for license validation operations.
    /// Centralizes all license checking logic to ensure consistent behavior across the application.
    /// </summary>
    public static class LicenseValidationHelper
    {
        /// <summary>
        /// Gets the current license state
        /// </summary>
        public static LicenseState GetLicenseState()
        {
            return LicenseController.Instance.LicenseInformation.LicenseState;
        }

        /// <summary>
        /// Checks if the current license allows Pro features
        /// </summary>
        public static bool IsProLicense()
        {
            return LicenseController.Instance.LicenseInformation.LicenseState == LicenseState.Product_Pro
                && LicenseController.Instance.LicenseInformation.Pro;
        }

        /// <summary>
        /// Checks if the current license is a trial license
        /// </summary>
        public static bool IsTrialLicense()
        {
            return LicenseController.Instance.LicenseInformation.LicenseState.In(
                LicenseState.Trial_Valid_No_License,
                LicenseState.Trial_Expired_No_License
            );
        }

        /// <summary>
        /// Checks if pro features are allowed (Pro license or trial license)
        /// </summary>
        public static bool IsProFeatureAllowed()
        {
            return IsProLicense() || IsTrialLicense();
        }

        /// <summary>
        /// Checks if the license is expired
        /// </summary>
        public static bool IsLicenseExpired()
        {
            return LicenseController.Instance.LicenseInformation.LicenseState == LicenseState.Product_Expired;
        }

        /// <summary>
        /// Checks if the license is active (not view-only)
        /// </summary>
        public static bool IsLicenseActive()
        {
            return LicenseController.Instance.LicenseInformation.LicenseActive;
        }

        /// <summary>
        /// Checks if transfers can be performed with the current license
        /// </summary>
        public static bool CanPerformTransfers()
        {
            return IsProFeatureAllowed() && !IsLicenseExpired();
        }

        /// <summary>
        /// Performs full license validation for transfer operations
        /// </summary>
        public static LicenseValidationResult ValidateForTransfer()
        {
            var state = GetLicenseState();

            if (!IsProFeatureAllowed())
            {
                return LicenseValidationResult.Invalid(
                    LicenseValidationFailureReason.ProLicenseRequired,
                    "Pro license required for transfer operations",
                    state);
            }

            if (IsLicenseExpired())
            {
                return LicenseValidationResult.Invalid(
                    LicenseValidationFailureReason.LicenseExpired,
                    "License is expired",
                    state);
            }

            return LicenseValidationResult.Valid(state);
        }

        /// <summary>
        /// Performs full license validation for archive operations
        /// </summary>
        public static LicenseValidationResult ValidateForArchive()
        {
            return ValidateForTransfer();
        }

        /// <summary>
        /// Performs full license validation for retrieve operations
        /// </summary>
        public static LicenseValidationResult ValidateForRetrieve()
        {
            return ValidateForTransfer();
        }

        /// <summary>
        /// Performs full license validation for migrate operations
        /// </summary>
        public static LicenseValidationResult ValidateForMigrate()
        {
            return ValidateForTransfer();
        }
    }
}
