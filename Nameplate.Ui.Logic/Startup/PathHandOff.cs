using System.IO.Pipes;
using System.Text;

namespace Nameplate.Ui.Logic.Startup;

/// <summary>
/// The second launch hands its paths to the first and exits instead of opening a second window.
///
/// <para>The pipe is per-user and <c>CurrentUserOnly</c>. A frame is the paths, one per line, ended by an
/// empty line; the listener answers with a single acknowledgement byte.</para>
/// </summary>
public sealed class PathHandOff : IDisposable
{
    private readonly Task _loop;
    private readonly CancellationTokenSource _stop = new();

    private PathHandOff(string pipeName, Action<IReadOnlyList<string>> onPaths) =>
        _loop = Task.Run(() => ListenLoop(pipeName, onPaths, _stop.Token));

    /// <summary>
    /// The user name is part of the pipe name, so each user gets a separate pipe.
    /// </summary>
    public static string PipeName(string slug) => "VelviFen." + slug + "." + Environment.UserName + ".paths";

    public static PathHandOff Listen(string pipeName, Action<IReadOnlyList<string>> onPaths)
    {
        if (string.IsNullOrWhiteSpace(pipeName)) throw new ArgumentException("A pipe name is needed.", nameof(pipeName));
        return new PathHandOff(pipeName, onPaths ?? throw new ArgumentNullException(nameof(onPaths)));
    }

    /// <summary>Send and wait for the acknowledgement, so the sender knows whether to exit.</summary>
    public static bool TrySend(string pipeName, IReadOnlyList<string> paths, TimeSpan timeout)
    {
        // With no paths, nothing is sent and false is returned, so the caller opens its own
        // window.
        if (paths == null || paths.Count == 0) return false;
        var deadline = DateTime.UtcNow + timeout;
        while (true)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.CurrentUserOnly);
                var remaining = deadline - DateTime.UtcNow;
                // Each connect attempt waits between 50 and 500 ms. The loop, not the attempt,
                // enforces the overall deadline, so the total can overrun it by up to one attempt.
                client.Connect((int)Math.Max(50, Math.Min(500, remaining.TotalMilliseconds)));
                // A trailing blank line ends the frame. A path that is itself empty would end the
                // frame early on the listener's side.
                var data = Encoding.UTF8.GetBytes(string.Join("\n", paths) + "\n\n");
                client.Write(data, 0, data.Length);
                client.Flush();
                // Only an acknowledgement byte of 1 counts as delivered. A closed pipe yields -1,
                // which returns false.
                return client.ReadByte() == 1;
            }
            catch (Exception e) when (e is TimeoutException or IOException or UnauthorizedAccessException)
            {
                if (DateTime.UtcNow >= deadline) return false;
                // Between the first instance's connections, or still creating its pipe — both clear in
                // milliseconds, and waiting is cheaper than defaulting to a second window.
                Thread.Sleep(100);
            }
        }
    }

    public static IReadOnlyList<string> Parse(string text) =>
        (text ?? string.Empty).Split('\n').Select(l => l.TrimEnd('\r')).TakeWhile(l => l.Length > 0).ToList();

    private static async Task ListenLoop(string pipeName, Action<IReadOnlyList<string>> onPaths, CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            try
            {
                // Allowing the maximum number of server instances lets a new pipe be created while
                // a previous connection's pipe is still being disposed.
                using var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                                                           PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync(stop).ConfigureAwait(false);

                var text = new StringBuilder();
                var buffer = new byte[4096];
                // One decoder for the whole frame keeps a character whose bytes span two reads whole.
                var decoder = Encoding.UTF8.GetDecoder();
                var chars = new char[buffer.Length];
                // A sender that stalls mid-frame is cut off after five seconds, and a frame that never
                // ends is cut off once it grows past its bound.
                using var read = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                using var both = CancellationTokenSource.CreateLinkedTokenSource(stop, read.Token);
                // The accumulated text is rescanned after every read, so the check for the
                // blank-line terminator also finds it when it spans two chunks.
                while (!text.ToString().Contains("\n\n"))
                {
                    int n = await pipe.ReadAsync(buffer, 0, buffer.Length, both.Token).ConfigureAwait(false);
                    // If the sender closes early, whatever arrived so far is parsed as the frame.
                    if (n == 0) break;
                    text.Append(chars, 0, decoder.GetChars(buffer, 0, n, chars, 0));
                    // The 1,000,000 bound is measured in characters, not bytes.
                    if (text.Length > 1_000_000) break;
                }

                var paths = Parse(text.ToString());
                // Acknowledge whatever arrived before the handler runs — the sender already decided
                // not to start its own instance, and a missing ack is what it times out waiting for.
                pipe.WriteByte(1);
                pipe.Flush();
                // The handler runs on the listener's thread after the acknowledgement. A handler
                // that throws an exception outside the caught types ends the loop.
                if (paths.Count > 0) onPaths(paths);
            }
            catch (OperationCanceledException)
            {
                // A cancellation caused only by the five-second read timeout moves on to the next
                // connection.
                if (stop.IsCancellationRequested) break;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException)
            {
                // A broken connection must not take the listener down with it, and a pipe that
                // cannot be created must not busy-loop.
                try { await Task.Delay(200, stop).ConfigureAwait(false); } catch (OperationCanceledException) { break; }
            }
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        // Dispose waits at most two seconds for the loop to stop, and a faulted loop is ignored.
        try { _loop.Wait(TimeSpan.FromSeconds(2)); } catch (AggregateException) { }
        _stop.Dispose();
    }
}

/// <summary>
/// Whether an argument launch joins the newest window: it does when it arrives within
/// <see cref="Burst"/> of the previous launch with paths.
/// </summary>
public sealed class HandOffRouter
{
    /// <summary>Launches at most this far apart join the newest window.</summary>
    public static readonly TimeSpan Burst = TimeSpan.FromSeconds(2);

    private DateTime? _last;

    public HandOffRouter(DateTime? startedWithPathsUtc) => _last = startedWithPathsUtc;

    public bool JoinsNewestWindow(DateTime nowUtc)
    {
        // A launch with no previous launch recorded never joins. Exactly two seconds after the
        // previous launch still counts as within the burst.
        bool join = _last.HasValue && nowUtc - _last.Value <= Burst;
        // Every launch restarts the window, so a chain of launches each under two seconds apart
        // all join.
        _last = nowUtc;
        return join;
    }
}
