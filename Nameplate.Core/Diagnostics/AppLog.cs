/*
 * Formats each event as one line and appends it to the log file. Info, Warn and Error all go
 * through Write, which checks every name before anything is written, so a bad name throws and
 * nothing is logged. Error lines carry the whole inner-exception chain. The size check, rollover
 * and append run under one lock per instance, and file or access errors there are swallowed. The
 * clock can be injected so tests get fixed timestamps.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Nameplate.Core.Diagnostics;

/// <summary>
/// The local log: one line per event, holding only short identifiers and numbers, plus exception
/// types and stack frames. Past about 2 MB the file rolls over to a single older copy. By default
/// it lives under the local application data folder.
/// </summary>
public sealed class AppLog(string path, Func<DateTime>? utcNow = null)
{
    /// <summary>
    /// Allows 1 to 64 ASCII letters, digits, dots, underscores or dashes, with no spaces. Write
    /// checks both event names and number names against it.
    /// </summary>
    private static readonly Regex EventName = new(@"^[A-Za-z0-9._-]{1,64}$", RegexOptions.CultureInvariant);
    private readonly string _path = path ?? throw new ArgumentNullException(nameof(path));
    /// <summary>
    /// An injected clock should return UTC, because the timestamp is formatted as given and marked
    /// with Z.
    /// </summary>
    private readonly Func<DateTime> _now = utcNow ?? (() => DateTime.UtcNow);
    private readonly object _gate = new();

    public static string DefaultPath =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Dalvoto Labs",
            Product.Current.Name,
            "logs",
            Product.Current.Slug + ".log");

    public string FilePath => _path;

    public void Info(string eventName, params (string Name, long Value)[] numbers) =>
        Write("INFO", eventName, numbers, null);

    public void Warn(string eventName, params (string Name, long Value)[] numbers) =>
        Write("WARN", eventName, numbers, null);

    public void Error(string eventName, Exception ex) =>
        Write("ERROR", eventName, [], ex);

    private void Write(string level, string eventName, (string Name, long Value)[] numbers, Exception? ex)
    {
        // A null name becomes empty, which fails the pattern, so null throws ArgumentException
        // rather than NullReferenceException.
        if (!EventName.IsMatch(eventName ?? string.Empty))
        {
            throw new ArgumentException("Event names are short identifiers, never free text.", nameof(eventName));
        }
        var builder = new StringBuilder();
        builder.Append(_now().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture))
            .Append(' ').Append(level).Append(' ').Append(eventName);
        // A null array passed explicitly to the params argument counts as no numbers.
        foreach (var (name, value) in numbers ?? [])
        {
            if (!EventName.IsMatch(name ?? string.Empty))
            {
                throw new ArgumentException("Number names are short identifiers.", nameof(numbers));
            }
            builder.Append(' ').Append(name).Append('=')
                .Append(value.ToString(CultureInfo.InvariantCulture));
        }

        if (ex is not null)
        {
            // Walks outward-in through InnerException, adding each exception's type and HResult,
            // with its stack frames on the lines after it.
            for (var e = ex; e is not null; e = e.InnerException)
            {
                builder.Append(" exception=").Append(e.GetType().FullName)
                    .Append(" hresult=").Append(e.HResult.ToString(CultureInfo.InvariantCulture));
                // StackTrace is null for an exception that was never thrown, so only the type and
                // HResult are written.
                if (e.StackTrace is { } stack)
                {
                    builder.Append('\n').Append(StackOnly(stack));
                }
            }
        }
        builder.Append('\n');

        lock (_gate)
        {
            try
            {
                var directory = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // A file of 2,000,001 bytes is moved to the .1 name, replacing any older copy, and
                // this line starts a new file. The check runs before the append, so the live file
                // can pass the limit by one line.
                if (File.Exists(_path) && new FileInfo(_path).Length > 2_000_000)
                {
                    var older = _path + ".1";
                    if (File.Exists(older))
                    {
                        File.Delete(older);
                    }
                    File.Move(_path, older);
                }
                // Writes UTF-8 without a byte order mark.
                File.AppendAllText(_path, builder.ToString(), new UTF8Encoding(false));
            }
            catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
            {
                // Losing a log line is never worth breaking a rename the user is waiting for.
            }
        }
    }

    /// <summary>
    /// Turns CRLF into LF first, so splitting on LF leaves no stray CR. It then keeps only the
    /// lines that start with "at " once leading spaces are trimmed.
    /// </summary>
    private static string StackOnly(string stack) =>
        string.Join(
            "\n",
            stack.Replace("\r\n", "\n").Split('\n')
                .Where(line => line.TrimStart().StartsWith("at ", StringComparison.Ordinal)));
}
