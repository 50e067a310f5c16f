using System;

namespace Nameplate.Ui.Logic.Main;

/// <summary>One way on from a notice: what following it does, and the words it shows.</summary>
public sealed class NoticeLink
{
    public NoticeLink(NoticeLinkKind kind, string label)
    {
        Kind = kind;
        // A null label fails here, so a link is never drawn without words.
        Label = label ?? throw new ArgumentNullException(nameof(label));
    }

    public NoticeLinkKind Kind { get; }

    public string Label { get; }
}

/// <summary>What following a notice's link does.</summary>
public enum NoticeLinkKind
{
    /// <summary>Undo the pass.</summary>
    Undo,

    /// <summary>Show the run in History.</summary>
    ShowInHistory,

    /// <summary>Start the work that failed again.</summary>
    TryAgain
}
