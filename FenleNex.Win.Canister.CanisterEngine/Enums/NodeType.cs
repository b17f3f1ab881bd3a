/*
 * Kinds of node: a disk, a single file or folder, a collection of files, folders or both, and an
 * LTO tape. Each carries a DescriptionAttribute text.
 */
using System.ComponentModel;

namespace FenleNex.Win.Canister.CanisterEngine.Enums;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming",
                                                 "BL0001:No Hungarian Notation or underscores in Type or Member names",
                                                 Justification = "Many references to these all over")]
public enum NodeType
{
  [Description("Disk")]
  DISK,
  [Description("File")]
  FILE,
  [Description("Folder")]
  FOLDER,
  /// <summary>
  /// The three collection kinds differ only in whether they hold files, folders or a mix.
  /// </summary>
  [Description("File collection")]
  FILECOLLECTION,
  [Description("Folder collection")]
  FOLDERCOLLECTION,
  [Description("Mixed collection")]
  MIXEDCOLLECTION,
  [Description("LTO")]
  LTO
}
