/*
 * Reasons a license check can fail; None is the first member, so it is the zero value.
 */
namespace FenleNex.Win.Canister.CanisterEngine.Services;

public enum LicenseValidationFailureReason
{
  None,
  LicenseExpired,
  ProLicenseRequired,
  LicenseNotActive,
  NotValidForWindows
}
