namespace Nameplate.Core.Renaming;

/// <summary>What to do with a batch that did not finish.</summary>
public enum RecoveryChoice
{
    PutBack,
    /// <summary>
    /// Completes the moves of a batch that did not finish.
    /// </summary>
    Finish,
    Leave
}
