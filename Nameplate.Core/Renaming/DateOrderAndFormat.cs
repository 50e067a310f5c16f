namespace Nameplate.Core.Renaming;

/// <summary>Whether the month or the day comes first in a date written in numbers.</summary>
public enum DateOrder
{
    MonthFirst,
    DayFirst
}

/// <summary>How a date, with or without its time, is written.</summary>
/// <remarks>Whether a time is included depends on the format.</remarks>
public enum DateFormat
{
    IsoDate,
    IsoDateTime,
    Compact,
    Short
}
