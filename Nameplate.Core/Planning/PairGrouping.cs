using Nameplate.Core.Renaming;

namespace Nameplate.Core.Planning;

/// <summary>
/// Finds the files kept with another: a sidecar (".xmp", ".srt" and the rest) whose base name
/// matches another listed file's in the same folder moves with that file.
/// </summary>
public static class PairGrouping
{
    /// <summary>For each item, the index of its main item, or -1 for a main item and a file alone.</summary>
    public static int[] MainOf(IReadOnlyList<FileItem> items)
    {
        // The first listed file that is not a sidecar is the main file of its base name.
        var mains = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < items.Count; i++)
            if (!items[i].IsFolder && !NameRules.SidecarExtensions.Contains(items[i].Extension))
                mains.TryAdd(NameRules.Key(items[i].Folder, items[i].BaseName), i);
        var result = new int[items.Count];
        for (int i = 0; i < items.Count; i++)
            result[i] = !items[i].IsFolder && NameRules.SidecarExtensions.Contains(items[i].Extension)
                && mains.TryGetValue(NameRules.Key(items[i].Folder, items[i].BaseName), out int main) ? main : -1;
        return result;
    }
}
