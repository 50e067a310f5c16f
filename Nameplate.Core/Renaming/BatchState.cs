namespace Nameplate.Core.Renaming;

/// <summary>Where a batch stands.</summary>
public enum BatchState
{
    Running,
    Done,
    DoneWithFailures,
    Undone,
    PartlyUndone,
    /// <summary>
    /// The state after the recovery choice PutBack.
    /// </summary>
    PutBack,
    /// <summary>
    /// The state after the recovery choice Leave.
    /// </summary>
    Left
}
