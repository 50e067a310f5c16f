namespace Nameplate.Ui.Logic.Main;

/// <summary>One element of a diff between two texts.</summary>
public enum DiffKind
{
    /// <summary>In both texts.</summary>
    Kept,

    /// <summary>In the old text only.</summary>
    Deleted,

    /// <summary>In the new text only.</summary>
    Inserted
}
