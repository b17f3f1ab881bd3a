/*
 * The three kinds of transfer (archive, retrieve, migrate), each with a DescriptionAttribute text.
 * ICanEngineProvider.CreateTransfers takes one of these values.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace FenleNex.Win.Canister.CanisterEngine.Enums;

[SuppressMessage("Naming",
                 "BL0001:No Hungarian Notation or underscores in Type or Member names",
                 Justification = "Many references to these all over")]
public enum TransferType
{
  [Description("Archive")]
  ARCHIVE,
  [Description("Retrieve")]
  RETRIEVE,
  [Description("Migrate")]
  MIGRATE
}
