namespace Nameplate.Core.Renaming;

/// <summary>
/// Dates used by date steps; only DateTaken may be missing.
/// </summary>
public interface IFileFacts
{
    /// <summary>When the picture was taken, or null when the file does not say.</summary>
    DateTime? DateTaken(string path);

    /// <summary>When the file was last changed, always a time.</summary>
    DateTime Modified(string path);

    /// <summary>When the file was put there, always a time.</summary>
    DateTime Created(string path);
}
