/*
 * Holds the option enums for the number, case, text and removal rules. CharacterKinds is a flag
 * set, so kinds combine with bitwise OR, and None is zero.
 */
namespace Nameplate.Core.Renaming;

/// <summary>Where the number goes in the name.</summary>
public enum NumberPlace
{
    Start,
    End,
    AfterCharacters,
    WholeName
}

public enum NumberSeparator
{
    Space,
    Dash,
    Underscore,
    Nothing
}

public enum CaseKind
{
    Lower,
    Upper,
    Title,
    Sentence,
    CapitalizeEveryWord
}

public enum TextPlace
{
    Start,
    End,
    AfterCharacters
}

public enum RemoveFrom
{
    Start,
    End,
    Range
}

/// <summary>What a removal takes off.</summary>
public enum RemoveWhat
{
    Characters,
    Words,
    Kinds
}

[Flags]
public enum CharacterKinds
{
    None = 0,
    Letters = 1,
    Digits = 2,
    Symbols = 4,
    Brackets = 8,
    These = 16
}
