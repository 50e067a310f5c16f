/*
 * Reads a file's dates for steps that put a date in the name: the taken date comes from ExifDate,
 * and the modified and creation times come from the file system in local time.
 */
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Steps;

/// <summary>The production <see cref="IFileFacts"/>: real files, real clock reads.</summary>
public sealed class RealFileFacts : IFileFacts
{
    public DateTime? DateTaken(string path) => ExifDate.FromFile(path);

    public DateTime Modified(string path)
    {
        // The four listed failures return DateTime.MinValue instead of throwing; any other
        // exception still propagates.
        try { return File.GetLastWriteTime(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                      or ArgumentException or NotSupportedException)
        { return DateTime.MinValue; }
    }

    public DateTime Created(string path)
    {
        try { return File.GetCreationTime(path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                      or ArgumentException or NotSupportedException)
        { return DateTime.MinValue; }
    }
}
