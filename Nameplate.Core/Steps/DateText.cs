/*
 * Finds calendar dates written inside file names and rewrites them in one fixed style. One regular
 * expression, Finder, locates candidates in six shapes. Read turns a match into a DateTime through
 * Make, which rejects impossible days; for the two number-only shapes where day and month could be
 * swapped, it goes through Ambiguous, which uses DateOrder to decide. HasDate reports whether any
 * match reads as a real day. Reformat replaces each match that reads and leaves the others as
 * written.
 */
using System.Text.RegularExpressions;
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Steps;

public static class DateText {

    /// <summary>Whether the name holds a real date.</summary>

    public static bool HasDate( string name, DateOrder order ) {
        if( string.IsNullOrEmpty( name ) ) {
            return false;
        }

        // A match that is not a real day, such as 2023-02-30, does not count, and later matches in
        // the name are still tried.
        foreach( Match m in Finder.Matches( name ) ) {
            if( Read( m, order ) is not null ) {
                return true;
            }
        }

        return false;
    }

    /// <summary>The same calendar day in the chosen style - text left alone in place.</summary>

    public static string Reformat( string name, DateOrder order, DateStyle style ) {
        if( string.IsNullOrEmpty( name ) ) {
            return name ?? string.Empty;
        }

        return Finder.Replace( name, m => {
            var date = Read( m, order );
            // Matches that do not read as a real day are returned as they were, so only genuine
            // dates change.
            return date is null ? m.Value : Write( date.Value, style );
        } );
    }

    /// <summary>
    /// The group suffixes 1 to 6 are the shapes: year first with a repeated separator; eight digits
    /// starting 19 or 20; day and month around a four-digit year; the same with a two-digit year;
    /// day then month name; and month name then day. The digit lookarounds stop a date being cut
    /// out of a longer number. The month-name-first shape sits outside the shared group and instead
    /// needs no letter directly before it.
    /// </summary>
    static readonly Regex Finder = new( @"(?<!\d)(?:(?<y1>\d{4})(?<s1>[-_.])(?<m1>\d{1,2})\k<s1>(?<d1>\d{1,2})|(?<y2>(?:19|20)\d{2})(?<m2>\d{2})(?<d2>\d{2})|(?<a3>\d{1,2})(?<s3>[-/.])(?<b3>\d{1,2})\k<s3>(?<y3>\d{4})|(?<a4>\d{2})(?<s4>[-/])(?<b4>\d{2})\k<s4>(?<y4>\d{2})|(?<d6>\d{1,2}) +(?<n6>" + Months + @")\.?,? +(?<y6>\d{4}))(?!\d)|(?<![A-Za-z])(?<n5>" + Months + @")\.? +(?<d5>\d{1,2}),? +(?<y5>\d{4})(?!\d)", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant, TimeSpan.FromSeconds( 1 ) );

    /// <summary>Months in full and as three letters, longest first so "March" is not half of "Mar".</summary>

    const string Months = "january|february|march|april|may|june|july|august|september|october|november|december|jan|feb|mar|apr|jun|jul|aug|sept|sep|oct|nov|dec";

    static readonly string[] MonthNames = new[] { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };

    static DateTime? Read( Match m, DateOrder order ) {
        var g = m.Groups;
        // Each match succeeds in only one shape's groups, so the first successful year group
        // decides how the match is read.
        if( g["y1"].Success ) {
            return Make( g["y1"].Value, g["m1"].Value, g["d1"].Value );
        }

        if( g["y2"].Success ) {
            return Make( g["y2"].Value, g["m2"].Value, g["d2"].Value );
        }

        if( g["y3"].Success ) {
            return Ambiguous( g["a3"].Value, g["b3"].Value, g["y3"].Value, order );
        }

        if( g["y4"].Success ) {
            // Two-digit years are taken as 20yy. With DayFirst, 05/06/07 reads as 5 June 2007.
            return Ambiguous( g["a4"].Value, g["b4"].Value, "20" + g["y4"].Value, order );
        }

        if( g["y5"].Success ) {
            return Make( g["y5"].Value, MonthOf( g["n5"].Value ), g["d5"].Value );
        }

        if( g["y6"].Success ) {
            return Make( g["y6"].Value, MonthOf( g["n6"].Value ), g["d6"].Value );
        }

        return null;
    }

    /// <summary>
    /// With DayFirst the first number is the day; otherwise it is the month. So 03.04.2024 is 3
    /// April with DayFirst and 4 March otherwise.
    /// </summary>
    static DateTime? Ambiguous( string a, string b, string year, DateOrder order ) =>
        order == DateOrder.DayFirst ? Make( year, b, a ) : Make( year, a, b );

    /// <summary>Whatever letters a month name was written in, on the first three of them.</summary>

    static string MonthOf( string name ) {
        // The regex only matches month names of at least three letters, so the substring is always
        // possible. Only those three letters count: sept and september both become sep, which is
        // index 8, giving month 9.
        var key = name.Substring( 0, 3 ).ToLowerInvariant();
        return ( Array.IndexOf( MonthNames, key ) + 1 ).ToString( System.Globalization.CultureInfo.InvariantCulture );
    }

    static DateTime? Make( string year, string month, string day ) {
        // NumberStyles.None accepts digits only, so a sign or a space makes the part fail.
        if( !int.TryParse( year, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var y ) ) {
            return null;
        }

        if( !int.TryParse( month, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var mo ) ) {
            return null;
        }

        if( !int.TryParse( day, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var d ) ) {
            return null;
        }

        // The day is checked against the length of its month, so 2023-02-29 gives null while
        // 2024-02-29 reads.
        return y >= 1 && y <= 9999 && mo >= 1 && mo <= 12 && d >= 1 && d <= DateTime.DaysInMonth( y, mo ) ? new DateTime( y, mo, d ) : null;
    }

    /// <summary>Fixed - no locale - so a name gets the same date on every PC.</summary>

    public static string Write( DateTime date, DateStyle style ) {
        var format = style switch {
            DateStyle.Compact => "yyyyMMdd",
            DateStyle.MonthDayYear => "MM-dd-yyyy",
            DateStyle.DayMonthYear => "dd-MM-yyyy",
            DateStyle.MonthNameFirst => "MMM d yyyy",
            DateStyle.DayMonthName => "d MMM yyyy",
            _ => "yyyy-MM-dd",
        };
        // With the invariant culture, MMM writes the English three-letter month abbreviation.
        return date.ToString( format, System.Globalization.CultureInfo.InvariantCulture );
    }
}
