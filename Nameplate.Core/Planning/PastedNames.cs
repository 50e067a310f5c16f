using Nameplate.Core.Renaming;

namespace Nameplate.Core.Planning;

/// <summary>Names pasted as a list, matched to the items one per row.</summary>
public static class PastedNames
{
    /// <summary>
    /// Row n gets the n-th name with the item's own extension; rows past the list keep their
    /// name, and extra names are ignored.
    /// </summary>
    public static Func<FileItem, int, int, string> NameFunction(IReadOnlyList<string> names) =>
        (item, number, _) => number < names.Count ? names[number] + item.Extension : item.Name;
}
