namespace Nameplate.Core.Renaming;

/// <summary>
/// One step of a renaming: a small, plain rule you can name.
/// </summary>
/// <remarks>
/// A base record so <see cref="Equals(Step)"/> is plain value equality.
/// </remarks>
public abstract record Step;

/// <summary>
/// Removes text from the name: a count of characters from a position, given
/// words, kinds of characters or given characters, optionally keeping only
/// what matches instead.
/// </summary>
public sealed record RemoveStep(
    RemoveFrom From = RemoveFrom.Start,
    int Count = 1,
    int Position = 1,
    RemoveWhat What = RemoveWhat.Characters,
    string Words = "",
    CharacterKinds Kinds = CharacterKinds.None,
    string These = "",
    RemoveWhere Where = RemoveWhere.Everywhere,
    bool KeepOnly = false) : Step;

/// <summary>Adds text to the name at the chosen place.</summary>
public sealed record AddTextStep(
    string Text,
    TextPlace Where = TextPlace.Start,
    int AfterCharacters = 0) : Step;

/// <summary>
/// Replaces a search text in the name.  When <see cref="UsePattern"/> is off,
/// the search text is matched literally.
/// </summary>
public sealed record ReplaceTextStep(
    string Find, string ReplaceWith,
    bool MatchCase = false,
    bool UsePattern = false) : Step;

/// <summary>
/// Adds a running number to the name: where it starts, how many digits, where
/// it goes and how it is separated from the rest.
/// </summary>
public sealed record NumberStep(
    int StartAt = 1,
    int Digits = 3,
    NumberPlace Where = NumberPlace.End,
    NumberSeparator Separator = NumberSeparator.Space,
    int CountBy = 1,
    int Repeat = 1,
    bool EachFolder = false,
    int AfterCharacters = 0) : Step;
