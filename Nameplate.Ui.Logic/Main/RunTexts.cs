using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// The words that the running parts of the app put in front of a person: the toast after a
/// rename, the balloon after an undo, and the question when only part of a rename can be undone.
/// A preview's singular and plural words are the ones passed here.
/// </summary>
public static class RunTexts
{
    /// <summary>The words for a finished rename, including a part that went wrong.</summary>
    public static NoticeText Renamed(RunResult result, int attempted, int left, int failed, string one = "file", string many = "files")
    {
        if (result is null) throw new ArgumentNullException(nameof(result));
        var done = result.Done;
        // The larger of the passed count and the result's own list wins, so a caller that counts
        // fewer failures than the result holds still gets the error wording.
        failed = Math.Max(failed, result.Failed.Count);
        var count = Words.Count(done, one, many);
        var remaining = left switch
        {
            1 => "1 was left as it was.",
            0 => null,
            _ => $"{left} were left as they were.",
        };
        // With nothing failed the notice is a success; the remaining line is null when left is
        // zero, so no second sentence shows.
        if (failed == 0) return new NoticeText(PopupKind.Success, $"Renamed {count}.", remaining, null,
            [new NoticeLink(NoticeLinkKind.Undo, "Undo"), new NoticeLink(NoticeLinkKind.ShowInHistory, "Show in History")],
            result.BatchId);
        // The total is at least done plus failed, so "Renamed 3 of 5" never shows a total smaller
        // than what happened even if attempted is passed low, e.g. attempted 2, done 3, failed 2
        // gives "of 5 files".
        var heading = done == 0 ? $"No {many} were renamed." : $"Renamed {done} of {Words.Count(Math.Max(attempted, done + failed), one, many)}.";
        var detail = failed == 1 ? "1 could not be renamed. It keeps its old name." : $"{failed} could not be renamed. They keep their old names.";
        var links = new List<NoticeLink> { new(NoticeLinkKind.TryAgain, failed == 1 ? "Try it again" : $"Try those {failed} again") };
        // Undo is offered only when something was renamed; with done at zero the only link is to
        // try again.
        if (done > 0) links.Add(new NoticeLink(NoticeLinkKind.Undo, done == 1 ? "Undo" : $"Undo all {done}"));
        return new NoticeText(PopupKind.Error, heading, detail, Words.Lines(result.Failed), links, result.BatchId);
    }

    /// <summary>The words for a finished undo, including a file that could not be put back.</summary>
    public static NoticeText Undone(RunResult result, string one = "file", string many = "files")
    {
        if (result is null) throw new ArgumentNullException(nameof(result));
        var count = Words.Count(result.Done, one, many);
        // Done is not checked for zero, so an undo that put nothing back reads "Put 0 files back
        // to their old names."
        var heading = $"Put {count} back to {(result.Done == 1 ? "its old name." : "their old names.")}";
        var lines = new List<string>();
        if (result.Skipped.Count > 0)
            lines.Add(result.Skipped.Count == 1 ? "1 was left as it is: it was renamed again or moved since." : $"{result.Skipped.Count} were left as they are: they were renamed again or moved since.");
        // Undo notices carry an empty batch id and no links, unlike rename notices.
        if (result.Failed.Count == 0) return new NoticeText(PopupKind.Success, heading, string.Join(" ", lines), Words.Lines(result.Skipped), null, "");
        // Failures go first in the detail and in the listed lines, ahead of the files that were
        // skipped.
        lines.Insert(0, result.Failed.Count == 1 ? "1 could not be put back. It keeps its new name." : $"{result.Failed.Count} could not be put back. They keep their new names.");
        return new NoticeText(PopupKind.Warning, heading, string.Join(" ", lines), Words.Lines(result.Failed.Concat(result.Skipped)), null, "");
    }

    /// <summary>
    /// The question asking whether to undo the part that can still be put back; or <c>null</c>
    /// when there is nothing to ask about.
    /// </summary>
    public static UndoQuestion? UndoQuestion(Batch? batch, IReadOnlyList<(string, string)>? issues)
    {
        if (issues is null || issues.Count == 0) return null;
        // The total counts every move that neither failed nor was put back after a failure, but
        // never fewer than the issues, so later is never negative.
        var all = batch is null ? issues.Count : Math.Max(issues.Count, batch.Moves.Count(m => m.Stage != MoveStage.Failed && !(m.Stage == MoveStage.Reverted && m.Error.Length > 0)));
        var later = all - issues.Count;
        var detail = Words.Lines(issues);
        // When every file has an issue there is nothing left to undo: the question only informs,
        // has an empty action word and passes true.
        if (later <= 0)
        {
            var counted = all switch { 1 => "The file was renamed again or moved since.", _ => $"All {all} files were renamed again or moved since." };
            return new UndoQuestion("This rename cannot be undone", $"{counted} Nothing was changed.", detail, string.Empty, true);
        }
        var what = $"{issues.Count} of the {all} files {(issues.Count == 1 ? "was" : "were")} renamed again or moved since.";
        // The count is formatted with the invariant culture so the number reads the same on every
        // machine; a single file is spelled as "one".
        var other = $" {Nameplate.Core.Product.Current.Name} can put the other {(later == 1 ? "one" : later.ToString(System.Globalization.CultureInfo.InvariantCulture))} back.";
        return new UndoQuestion("Undo part of this rename?", what + other, detail, later == 1 ? "Undo the other one" : $"Undo the other {later}", false);
    }
}
