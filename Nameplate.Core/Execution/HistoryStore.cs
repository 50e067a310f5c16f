using System.Text.Json;
using System.Text.Json.Serialization;
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Execution
{
    /// <summary>
    /// History is one small file per run, in a per-product folder in
    /// Application Data. Saving before the first rename is what puts a
    /// run on the safety net; saving after each move writes down what
    /// really happened so far, so an Undo after a crash still knows the
    /// partial run it needs to back out.
    ///
    /// The files stay there until something removes them: clearing
    /// the history removes every run file from the folder.
    /// </summary>
    public sealed class HistoryStore
    {
        public HistoryStore(string folder) => Folder = folder ?? throw new ArgumentNullException(nameof(folder));

        public string Folder { get; }

        /// <summary>The default folder: the per-product one in Application Data.</summary>
        public static string DefaultFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Exemplar Works", Product.Current.Name, "history");

        private static readonly JsonSerializerOptions Json = new()
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>Every readable run, newest first. Broken files are skipped, not fatal.</summary>
        public IReadOnlyList<Batch> All()
        {
            string[] files;

            try
            {
                if (!Directory.Exists(Folder))
                {
                    return Array.Empty<Batch>();
                }
                // The "*.json" pattern can also match longer extensions on some platforms, hence
                // the exact suffix check below.
                files = Directory.GetFiles(Folder, "*.json");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return Array.Empty<Batch>();
            }

            var batches = new List<Batch>();

            foreach (var file in files)
            {
                // Leftover ".json.tmp" files and other strays are ignored here.
                if (!file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var b = Read(file);

                if (b != null)
                {
                    batches.Add(b);
                }
            }

            // Id breaks ties between runs started at the same instant, so the order is stable from
            // one call to the next.
            return batches
                .OrderByDescending(b => b.StartedUtc)
                .ThenByDescending(b => b.Id, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// The run that stopped part-way: still running, but nothing is
        /// moving it.
        /// </summary>
        public Batch? Unfinished() => All().FirstOrDefault(b => b.State == BatchState.Running);

        /// <summary>
        /// Save a run before its first move, and again after each one.
        /// Throws IOException or UnauthorizedAccessException when the
        /// folder cannot be written.
        /// </summary>
        public void Save(Batch batch)
        {
            if (batch == null)
            {
                throw new ArgumentNullException(nameof(batch));
            }

            // The id becomes a file name, so refuse anything that could
            // make it more than one: the invalid file-name characters,
            // either separator, a volume separator, a leading dot, or a
            // lone "." or "..". Those are rejected here rather than
            // sanitized away, so "..\\runs\\x" can never land in another
            // folder's run list, and "..\\history" can never read as a
            // sibling.
            if (string.IsNullOrWhiteSpace(batch.Id)
                || batch.Id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || batch.Id.IndexOfAny(new[] { '\\', '/', ':' }) >= 0
                || batch.Id.StartsWith(".", StringComparison.Ordinal))
            {
                throw new ArgumentException("A batch id must be a plain file name.", nameof(batch));
            }

            // Each save replaces the whole file, so a crash mid-write leaves the earlier copy
            // rather than a torn one.
            AtomicFile.Write(Path.Combine(Folder, batch.Id + ".json"), JsonSerializer.Serialize(batch, Json));
        }

        /// <summary>Remove every run. The folder itself is left in place.</summary>
        public void Clear()
        {
            string[] files;

            try
            {
                if (!Directory.Exists(Folder))
                {
                    return;
                }
                // No pattern here, so the suffix check below decides what is ours.
                files = Directory.GetFiles(Folder);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return;
            }

            foreach (var file in files)
            {
                var name = Path.GetFileName(file);

                if (name.EndsWith(".json", StringComparison.OrdinalIgnoreCase)
                    || name.EndsWith(".json.tmp", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // A run left behind is harmless; the alternative,
                        // an error, is not worth a history list.
                    }
                }
            }
        }

        private static Batch? Read(string file)
        {
            try
            {
                var b = JsonSerializer.Deserialize<Batch>(File.ReadAllText(file), Json);

                if (b == null || string.IsNullOrWhiteSpace(b.Id) || b.Moves == null)
                {
                    return null;
                }

                // A state number outside the enum would otherwise deserialize silently.
                if (!Enum.IsDefined(b.State))
                {
                    return null; // an unknown state is not a run this build can act on
                }

                foreach (var m in b.Moves)
                {
                    // One bad move drops the whole run, since undoing part of it could leave files
                    // misnamed.
                    if (m == null || string.IsNullOrEmpty(m.From) || string.IsNullOrEmpty(m.To)
                        || !Enum.IsDefined(m.Stage))
                    {
                        return null; // a half-readable move is not worth guessing at
                    }
                    // Older or hand-edited files may lack these fields; later code can then rely
                    // on non-null strings.
                    m.Temp ??= string.Empty;
                    m.Error ??= string.Empty;
                }

                b.Folder ??= string.Empty;
                b.StepsSummary ??= string.Empty;

                // Timezone-insensitive comparisons: normalise whatever
                // the file said to UTC, so "newest first" reads the real
                // order even for files written under other settings.
                if (b.StartedUtc.Kind != DateTimeKind.Utc)
                {
                    // Unspecified times are taken as already UTC, not shifted by the local offset.
                    b.StartedUtc = b.StartedUtc.Kind == DateTimeKind.Local
                        ? b.StartedUtc.ToUniversalTime()
                        : DateTime.SpecifyKind(b.StartedUtc, DateTimeKind.Utc);
                }

                return b;
            }
            catch (Exception ex) when (
                ex is JsonException
                || ex is IOException
                || ex is UnauthorizedAccessException
                || ex is NotSupportedException
                || ex is ArgumentException)
            {
                return null;
            }
        }
    }
}
