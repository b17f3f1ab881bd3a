/*
 * Declares enums for transfer and node state, filter rule definitions, pane modes and add results.
 * Description attributes supply display text. For FilterRuleComparisonType and FilterRuleOperator,
 * EnumToEnumDescriptionConverter also reads and writes that text in filter rule JSON. Changing one
 * of those descriptions therefore changes the stored format, and rules saved with the old text no
 * longer match on reading.
 */
using System.ComponentModel;

namespace FenleNex.Win.Canister.CanisterEngine.Enums
{
    public enum AddDestinationResult
    {
        OK,
        WRONG_DRIVE
    }

    public enum AddSourceResult
    {
        OK,
        WRONG_DRIVE
    }
    /// <summary>
    /// Values are byte counts in multiples of 1,048,576; FourMB is 4 × 1,048,576 = 4,194,304.
    /// </summary>
    internal enum BufferSize
    {
        OneMB = 1024 * 1024,
        FourMB = OneMB * 4,
        EightMB = OneMB * 8,
        SixteenMB = OneMB * 16,
        ThirtyTwoMB = OneMB * 32,
        SixtyFourMB = OneMB * 64
    }

    public enum CPCStatus
    {
        INTERMEDIATE = 0,
        SUCCESS = 1,
        FAILED = 2,
        UPDATEAVAILABLE = 3
    }

    /// <summary>
    /// Values are numbered explicitly, so reordering members leaves each value unchanged.
    /// </summary>
    public enum CanisterTransferStatus
    {
        [Description("Queued")]
        QUEUED = 0,
        [Description("Started")]
        STARTED = 1,
        [Description("Indexing")]
        INDEXING = 2,
        [Description("Processing")]
        PROCESSING = 3,
        [Description("Canceling")]
        CANCELING = 4,
        [Description("Canceled")]
        CANCELED = 5,
        [Description("Finishing")]
        FINISHING = 6,
        [Description("Failed")]
        FAILED = 7,
        [Description("Succeeded")]
        SUCCEEDED = 8,
        [Description("Completed with warnings")]
        COMPLETED_WITH_WARNINGS = 9,
        [Description("Cleaning")]
        CLEANING = 10,
        [Description("Duplicate detect")]
        DUPLICATE_DETECT = 11,
        [Description("Ejecting tape")]
        SPANNING_EJECTING_TAPE = 12,
        [Description("Waiting for new tape")]
        SPANNING_WAITING_FOR_NEW_TAPE = 13,
        [Description("Loading new tape")]
        SPANNING_LOADING_NEW_TAPE = 14,
        [Description("Tape needs formatting")]
        SPANNING_TAPE_NEEDS_FORMATTING = 15,
        [Description("Preparing")]
        PREPARING = 16
    }

    public enum DiskPaneMode
    {
        SOURCE_SELECTION = 0,
        DESTINATION_SELECTION = 1
    }

    public enum DriveHeightType
    {
        UKNOWN,
        HALF,
        FULL
    }
    /// <summary>
    /// ALL_DUPLICATES_AND_FILTERED has value 3, equal to 1 | 2.
    /// </summary>
    public enum DupeDetectResult
    {
        DEFAULT = 0,
        ALL_DUPLICATES = 1,
        ALL_FILTERED = 2,
        ALL_DUPLICATES_AND_FILTERED = 3
    }

    /// <summary>
    /// ToFilterRules maps EXCLUDE to NOT_EQUALS and INCLUDE to EQUALS. EXCLUDE, value 0, is also
    /// the default.
    /// </summary>
    public enum FileFilterType
    {
        [Description("Do not copy files")]
        EXCLUDE = 0,
        [Description("Copy only files")]
        INCLUDE = 1
    }

    /// <summary>
    /// FilterRuleExtension evaluates only EQUALS and NOT_EQUALS; every other member makes it not
    /// match. Descriptions are the text stored in the JSON.
    /// </summary>
    public enum FilterRuleComparisonType
    {
        [Description("")]
        NONE = 0,
        [Description("==")]
        EQUALS = 1,
        [Description("!=")]
        NOT_EQUALS = 2,
        [Description("<")]
        LESS_THAN = 3,
        [Description("<=")]
        LESSER_EQUAL = 4,
        [Description(">")]
        GREATER_THAN = 5,
        [Description(">=")]
        GREATER_EQUAL = 6,
        [Description("startswith")]
        STARTSWITH = 7,
        [Description("!startswith")]
        NOT_STARTSWITH = 8,
        [Description("endswith")]
        ENDSWITH = 9,
        [Description("!endswith")]
        NOT_ENDSWITH = 10,
        [Description("contains")]
        CONTAINS = 11,
        [Description("!contains")]
        NOT_CONTAINS = 12,
    }

    /// <summary>
    /// FilterRuleBase stores NONE as null, leaving it out of the JSON. AND and OR combine a rule
    /// with its linked rule.
    /// </summary>
    public enum FilterRuleOperator
    {
        [Description("")]
        NONE = 0,
        [Description("and")]
        AND = 1,
        [Description("or")]
        OR = 2
    }

    public enum FilterType
    {
        EXTENSION = 0,
    }

    public enum NodeSelectionState
    {
        NONE,
        SOURCE,
        DESTINATION
    }
    /// <summary>
    /// Values follow declaration order, so inserting a member shifts every later value.
    /// </summary>
    public enum NodeStatus
    {
        [Description("Unknown")]
        UNKNOWN,
        [Description("Unassigned")]
        UNASSIGNED,
        [Description("Assigning")]
        ASSIGNING,
        [Description("Assigned")]
        ASSIGNED,
        [Description("Loading")]
        LOADING,
        [Description("Loaded")]
        LOADED,
        [Description("Indexing")]
        INDEXING,
        [Description("Ready")]
        READY,
        [Description("Unformatted")]
        UNFORMATTED,
        [Description("Read-only")]
        READONLY,
        [Description("Data inconsistencies")]
        INCONSISTENT,
        [Description("Ejecting")]
        EJECTING,
        [Description("Unassigning")]
        UNASSIGNING,
        [Description("Unsupported media")]
        NO_LTFS_MEDIA,
        [Description("Repairing")]
        REPAIRING,
        [Description("Archiving")]
        ARCHIVING,
        [Description("Retrieving")]
        RETRIEVING,
        [Description("Waiting")]
        SPANNING_WAITING,
        [Description("Migrating")]
        MIGRATING
    }
}
