namespace Nameplate.App.Windows;

/// <summary>The command pictograms. IconArt holds their parts; License is drawn from the product's own art.</summary>
public enum IconKind
{
    Import,
    NewComment,
    Assign,
    GroupBy,
    Print,
    Export,
    Overview,
    Entry,
    MarkReady,
    Search,
    Filter,
    Columns,
    Refresh,
    OpenProject,
    Edit,
    Settings,
    License
}
