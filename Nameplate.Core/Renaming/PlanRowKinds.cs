using Nameplate.Core.Editing;

namespace Nameplate.Core.Renaming;

public enum ProblemKind
{
    None,
    NameTaken,
    DuplicateInList,
    InvalidCharacter,
    ReservedName,
    EndsWithSpaceOrDot,
    PathTooLong,
    EmptyName,
    InUse,
    ReadOnly,
    Missing,
    /// <summary>
    /// A step that could not be applied to this row.
    /// </summary>
    BadStep
}

/// <summary>
/// How a row gets its new name: from the steps, typed by hand, or left as it is.
/// </summary>
public enum RowNaming
{
    FollowRules,
    OwnName,
    KeepName
}

/// <summary>What the one-step button applies when a file is in the way.</summary>
public enum RowFix
{
    None,
    AddNumber,
    RemoveCharacter,
    /// <summary>
    /// Checks the row again rather than changing its name.
    /// </summary>
    CheckAgain
}
