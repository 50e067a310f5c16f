namespace Nameplate.Core.Editing;

/// <summary>
/// One contiguous change: replace [BeforeStart, BeforeEnd) with [AfterStart, AfterEnd). An
/// insertion has an empty Before span.
/// </summary>
internal readonly record struct EditOp(int BeforeStart, int BeforeEnd, int AfterStart, int AfterEnd)
{
    /// <summary>
    /// Zero-width on the before side; the after span may still be empty too only when nothing
    /// changed, which RawDiff never emits.
    /// </summary>
    public bool IsInsertion => BeforeStart == BeforeEnd;
}
