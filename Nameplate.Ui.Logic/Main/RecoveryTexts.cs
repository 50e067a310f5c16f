using Nameplate.Core;
using Nameplate.Core.Renaming;

namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// <para>
/// Main's words for a rename or an undo that never finished: the heading, the sentence that
/// names it, the choices offered and the line that tells what running a choice did.
/// </para>
/// <para>
/// The worded copy is kept here, not written into the wpf layer, so that the tone and the spelt out
/// numbers do not drift and the tests check them.
/// </para>
/// </summary>
public static class RecoveryTexts
{
    /// <summary>The heading of a rename that did not finish.</summary>
    public const string Heading = "The last rename did not finish";
    /// <summary>The heading when the undo of a rename did not finish — the question is about finishing that, not about a new rename.</summary>
    public const string UndoHeading = "The last undo did not finish";
    /// <summary>The single button that closes the pop-up without taking any of the choices.</summary>
    public const string Close = "Close";

    /// <summary>The heading matching what the pop-up is about — finishing an undo or a rename.</summary>
    /// <param name="batch">The unfinished batch, or <c>null</c>.</param>
    /// <returns>The heading.</returns>
    public static string HeadingFor(Batch? batch) => batch is { Undoing: true } ? UndoHeading : Heading;

    /// <summary>
    /// The sentence that names the unfinished rename in words — the wording suits both the
    /// undo it may have been and the apply that was recorded.
    /// </summary>
    /// <param name="batch">The unfinished batch.</param>
    /// <param name="zone">The time zone used for the time; defaults to the local one.</param>
    /// <returns>
    /// The text.
    /// </returns>
    public static string Text(Batch batch, TimeZoneInfo? zone = null)
    {
        // Checked at once, since every later line reads the batch.
        if (batch is null) throw new ArgumentNullException(nameof(batch));
        var local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(batch.StartedUtc, DateTimeKind.Utc), zone ?? TimeZoneInfo.Local);
        var when = local.ToString("MMMM d 'at' h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
        var total = batch.Moves.Count;
        // Only moves at the Done stage count as renamed; any other stage counts toward the
        // files still to do.
        var renamed = batch.Moves.Count(m => m.Stage == MoveStage.Done);

        // An interrupted undo is worded after what it is doing.
        if (batch.Undoing)
        {
            // With no folder recorded the sentence just leaves out the "in" part instead of naming
            // an empty folder.
            var scope = string.IsNullOrWhiteSpace(batch.Folder) ? string.Empty : $" in {Words.NameOf(batch.Folder)}";
            return $"{Product.Current.Name} was closed while undoing a rename{scope}, on {when}. Some files may have their old names again and some may still have the new ones.";
        }

        var subject = string.IsNullOrWhiteSpace(batch.Folder) ? "renaming files" : $"renaming files in {Words.NameOf(batch.Folder)}";
        // Zero renamed gets its own sentence so it never reads "0 of 5 files".
        var progress = renamed == 0
            ? $"None of the {Words.Count(total, "file", "files")} had its new name yet."
            : $"{renamed} of {Words.Count(total, "file", "files")} had their new names.";
        return $"{Product.Current.Name} was closed while {subject}, on {when}. {progress}";
    }

    /// <summary>
    /// The pop-up's options, highlight included: for an undo that did not finish,
    /// the sensible one is finishing it; otherwise, putting the files back.
    /// </summary>
    /// <param name="batch">The unfinished batch.</param>
    /// <returns>
    /// The options, in the order they are shown.
    /// </returns>
    public static IReadOnlyList<(PopupChoice Option, RecoveryChoice Choice)> Choices(Batch batch)
    {
        if (batch is null) throw new ArgumentNullException(nameof(batch));
        var total = batch.Moves.Count;
        // Remaining counts every move not yet Done, which is what Finish still has to do.
        var remaining = batch.Moves.Count(m => m.Stage != MoveStage.Done);
        // The undo and the rename lists both start with PutBack as the one recommended choice,
        // and their order is the order shown.
        return batch.Undoing
            ?
            [
                (new PopupChoice(
                    "Finish the undo",
                    "Recommended. Every file gets its old name again.",
                    recommended: true),                                      RecoveryChoice.PutBack),
                (new PopupChoice(
                    "Keep the new names",
                    "Every file gets the new name from the rename again, as if the undo never started.",
                    recommended: false),                                      RecoveryChoice.Finish),
                (new PopupChoice(
                    "Leave the files as they are",
                    "Some have old names and some new. The rename stays in History.",
                    recommended: false),                                      RecoveryChoice.Leave),
            ]
            :
            [
                (new PopupChoice(
                    total == 1 ? "Put the file back as it was" : $"Put all {total} back as they were",
                    "Recommended. Every file gets its old name again.",
                    recommended: true),                                      RecoveryChoice.PutBack),
                (new PopupChoice(
                    "Finish the rename",
                    remaining == 0
                        ? "Every file already has its new name. This marks the rename as done."
                        : $"Renames the other {remaining} as planned.",
                    recommended: false),                                      RecoveryChoice.Finish),
                (new PopupChoice(
                    "Leave the files as they are",
                    "Some have new names and some old. The list is kept in History.",
                    recommended: false),                                      RecoveryChoice.Leave),
            ];
    }

    /// <summary>What the pop-up shows once a choice has been resolved.</summary>
    /// <param name="choice">What the person chose.</param>
    /// <param name="result">What running the choice did.</param>
    /// <returns>
    /// The words the pop-up and any result line are built from.
    /// </returns>
    public static NoticeText Result(RecoveryChoice choice, RunResult result)
    {
        // The choice needs no check; any value other than the two named falls to the leave-as-is
        // wording.
        if (result is null) throw new ArgumentNullException(nameof(result));
        var message = choice switch
        {
            RecoveryChoice.PutBack => $"Put {Words.Count(result.Done, "file", "files")} back as they were.",
            RecoveryChoice.Finish => $"Finished the rename: {Words.Count(result.Done, "more file", "more files")} renamed.",
            _ => "Left the files as they are. The list is in History.",
        };

        // With no failures there is no count line and no list of files.
        if (result.Failed.Count == 0) return new NoticeText(PopupKind.Success, message, null, null, null, result.BatchId);
        // A blocked file is a warning — one particular file could not be put back, not an error with the whole step.
        var count = result.Failed.Count == 1 ? "1 file could not be changed." : $"{result.Failed.Count} files could not be changed.";
        // The message still says what was done even when some files failed; the count and the file
        // lines come after it.
        return new NoticeText(PopupKind.Warning, message, count, Words.Lines(result.Failed), null, result.BatchId);
    }
}
