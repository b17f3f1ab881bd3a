/*
 * Phase of a transfer, either transfer or verification, each with description text.
 */
using System.ComponentModel;

namespace FenleNex.Win.Canister.CanisterEngine.Enums;

public enum TransferProcessState
{
  [Description("Transfer")]
  TRANSFER,
  [Description("Verification")]
  VERIFICATION
}
