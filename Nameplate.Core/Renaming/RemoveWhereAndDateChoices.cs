namespace Nameplate.Core.Renaming;

/// <summary>Which part of the name a removal applies to.</summary>
public enum RemoveWhere
{
    Everywhere,
    Start,
    End
}

/// <summary>How a date is written into the name.</summary>
public enum DateStyle
{
    IsoDate,
    Compact,
    MonthDayYear,
    DayMonthYear,
    MonthNameFirst,
    DayMonthName
}

public enum DateSource
{
    /// <summary>
    /// Taken can be missing for a file; Modified and Created are always present.
    /// </summary>
    Taken,
    Modified,
    Created
}

public enum DatePlace
{
    Start,
    End,
    /// <summary>
    /// The date takes the place of the name.
    /// </summary>
    ReplaceName
}
