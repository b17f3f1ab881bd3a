/*
 * Feature keys; DEFAULT is the first member, so it is the zero value.
 */
namespace FenleNex.Win.Canister.CanisterEngine.Enums;

public enum ProFeature
{
  DEFAULT,
  DRIVE_LIMIT,
  MIGRATE
}
