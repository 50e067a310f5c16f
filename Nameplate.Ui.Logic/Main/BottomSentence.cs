namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// <para>
/// The sentence at the bottom edge: what renaming would get done, or why it cannot. Not
/// the window's status copy and not a result; just the one line that always answers what
/// renaming would do.
/// </para>
/// </summary>
public sealed class BottomSentence
{
    /// <summary>A sentence, with a problem after it when there is one.</summary>
    /// <param name="lead">The lead part.</param>
    /// <param name="rest">The part after it.</param>
    /// <param name="problem">The problem's text, appended after the sentence, or "".</param>
    /// <param name="skipText">The Skip link's words, or "".</param>
    internal BottomSentence(string lead, string rest, string problem = "", string skipText = "")
    {
        // Problem and SkipText default to "" rather than null, so the Text getter can read their
        // length without a null check.
        Lead = lead;
        Rest = rest;
        Problem = problem;
        SkipText = skipText;
    }

    /// <summary>The phrase in the dark face — what is being counted.</summary>
    public string Lead { get; }

    /// <summary>The rest of the sentence.</summary>
    public string Rest { get; }

    /// <summary>Why it cannot be completed yet, or "" — appended after the sentence, never swapped for it.</summary>
    public string Problem { get; }

    /// <summary>The Skip link's words, or "".</summary>
    public string SkipText { get; }

    /// <summary>The sentence, flat.</summary>
    public string Text => (Lead + Rest + (Problem.Length > 0 ? " " + Problem : string.Empty)).Trim();

    /// <inheritdoc />
    public override string ToString() => Text;
}
