using System;
using System.Collections.Generic;
using System.Linq;

namespace Nameplate.Ui.Logic.Main;

/// <summary>A notice's words kept apart — its heading, its second sentence and its details — plus the links it offers.</summary>
public sealed class NoticeText
{
    /// <param name="kind">What the notice says happened.</param>
    /// <param name="heading">The one plain sentence that names what happened; shown first.</param>
    /// <param name="body">A second sentence; null when there is none.</param>
    /// <param name="details">The full list behind a short heading; null when there is none.</param>
    /// <param name="links">The ways on from the notice; null or empty for a notice with none.</param>
    /// <param name="batchId">The run the notice belongs to; empty when there is none.</param>
    public NoticeText(PopupKind kind, string heading, string? body = null, string? details = null,
        IReadOnlyList<NoticeLink>? links = null, string batchId = "")
    {
        Kind = kind;
        // Only the heading must be present; every other part has a null or empty form.
        Heading = heading ?? throw new ArgumentNullException(nameof(heading));
        // A blank body or details becomes null, so the shells need to test for null only, never
        // for whitespace.
        Body = string.IsNullOrWhiteSpace(body) ? null : body;
        Details = string.IsNullOrWhiteSpace(details) ? null : details;
        // Links is never null after construction, so callers can enumerate it without a check.
        Links = links ?? Array.Empty<NoticeLink>();
        // A null batch id is stored as empty, in line with the rule that empty means the notice
        // has no run.
        BatchId = batchId ?? string.Empty;
    }

    /// <summary>
    /// The kind drives how the shell styles the notice; it does not change any of the text.
    /// </summary>
    public PopupKind Kind { get; }

    public string Heading { get; }

    /// <summary>The second sentence the notice carries, or null when the heading is complete without it.</summary>
    public string? Body { get; }

    /// <summary>Whatever the notice is about in full — one item per line — when the short line is a summary of it.</summary>
    public string? Details { get; }

    /// <summary>The choices the notice offers; empty for a plain sentence.</summary>
    public IReadOnlyList<NoticeLink> Links { get; }

    /// <summary>The run the notice belongs to; empty for a notice with no run behind it.</summary>
    public string BatchId { get; }

    /// <summary>The whole of the notice on one line, for logs and for tests.</summary>
    public override string ToString() => string.Join(" ", new[] { Heading, Body, Details }
        .Where(s => !string.IsNullOrEmpty(s)));
}
