using System.Text.Json.Nodes;
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Execution
{
    /// <summary>
    /// Presets are one small file, a sibling of the history folder.
    /// </summary>
    public sealed class PresetStore
    {
        public PresetStore(string file) => File = file ?? throw new ArgumentNullException("file");

        /// <summary>The full path of the file.</summary>
        public string File { get; }

        /// <summary>The default file: a product-specific sibling of the history folder.</summary>
        public static string DefaultFile => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Exemplar Works", Product.Current.Name, "presets.json");

        /// <summary>
        /// The saved presets, in the order they were saved, with each
        /// one's steps. A missing or unreadable file reads as no
        /// presets, a broken entry is left out on its own, and within an
        /// entry a step that cannot be read is dropped on its own. An
        /// empty name or a repeat (ignoring case and spaces at the ends)
        /// keeps its first entry.
        /// </summary>
        public IReadOnlyList<(string name, IReadOnlyList<Step> steps)> Load()
        {
            var presets = new List<(string, IReadOnlyList<Step>)>();

            JsonNode? doc;

            try
            {
                if (!System.IO.File.Exists(File))
                {
                    return presets;
                }
                // Property names match in any case, so "Presets" or "NAME" in a hand-edited file
                // still read.
                doc = JsonNode.Parse(System.IO.File.ReadAllText(File),
                    nodeOptions: new JsonNodeOptions { PropertyNameCaseInsensitive = true });
            }
            catch (Exception ex) when (StoreErrors.IsReadError(ex))
            {
                return presets;
            }

            // Any other shape of document reads as no presets rather than an error.
            if (!(doc is JsonObject root) || !root.TryGetPropertyValue("presets", out var list) || !(list is JsonArray outer))
            {
                return presets;
            }

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var node in outer)
            {
                // Only a string name counts; a number or an object is not turned into text.
                if (!(node is JsonObject obj)
                    || !obj.TryGetPropertyValue("name", out var nameNode) || nameNode == null
                    || nameNode.GetValueKind() != System.Text.Json.JsonValueKind.String)
                {
                    continue;
                }

                var name = nameNode.GetValue<string>().Trim();

                // The first entry with a given trimmed name, in any case, wins; later ones are
                // skipped whole.
                if (name.Length == 0 || seen.Contains(name))
                {
                    continue;
                }
                // An entry without a steps array is left out, but an empty array still loads as a
                // preset with no steps.
                if (!obj.TryGetPropertyValue("steps", out var stepsNode) || !(stepsNode is JsonArray stepsArray))
                {
                    continue;
                }

                var steps = new List<Step>();

                foreach (var item in stepsArray)
                {
                    var step = StepJson.Read(item);

                    if (step != null)
                    {
                        steps.Add(step);
                    }
                }

                // Marked as seen only once kept, so a broken first entry does not block a good
                // later one with the same name.
                seen.Add(name);
                presets.Add((name, steps));
            }

            return presets;
        }

        /// <summary>
        /// Saves the whole list, in this order, each with its steps.
        /// Returns whether the save went through. An empty name or a
        /// repeat (ignoring case and spaces at the ends) keeps its first
        /// entry, and a null list saves nothing and reports false.
        /// </summary>
        public bool Save(IReadOnlyList<(string name, IReadOnlyList<Step>? steps)>? presets)
        {
            if (presets == null)
            {
                return false;
            }

            var array = new JsonArray();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var (rawName, rawSteps) in presets)
            {
                var name = (rawName ?? string.Empty).Trim();

                // Add returning false marks a repeat, which keeps the first entry as Load does.
                if (name.Length == 0 || !seen.Add(name))
                {
                    continue;
                }

                var steps = new JsonArray();

                if (rawSteps != null)
                {
                    foreach (var step in rawSteps)
                    {
                        // A step the writer cannot express is dropped rather than failing the
                        // whole save.
                        var obj = step == null ? null : StepJson.Write(step);

                        if (obj != null)
                        {
                            steps.Add(obj);
                        }
                    }
                }

                array.Add(new JsonObject { ["name"] = name, ["steps"] = steps });
            }

            var json = new JsonObject { ["presets"] = array }
                .ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true });

            try
            {
                // The file is replaced whole, so every earlier preset not in this list is gone
                // afterwards.
                AtomicFile.Write(File, json);
                return true;
            }
            catch (Exception ex) when (StoreErrors.IsWriteError(ex))
            {
                return false;
            }
        }
    }
}
