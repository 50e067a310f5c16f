namespace Nameplate.Core.Renaming;

/// <summary>How far one file's move has got.</summary>
public enum MoveStage
{
    Planned,
    /// <summary>
    /// The file has been moved to a temporary name but not yet to its final one.
    /// </summary>
    AtTemp,
    Done,
    Failed,
    /// <summary>
    /// The move has been undone.
    /// </summary>
    Reverted
}
