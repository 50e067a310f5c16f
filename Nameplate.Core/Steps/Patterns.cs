using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Nameplate.Core.Steps;

/// <summary>
/// Every step that takes a pattern the user typed checks it against one cache and one list of ways the check can fail.
/// </summary>
static class Patterns {

    internal const string TooSlow = "The pattern is not valid. It takes too long to check.";

    /// <summary>A check the user typed must answer quickly enough to type the next key.</summary>

    internal static readonly TimeSpan Timeout = TimeSpan.FromMilliseconds( 200 );

    const int MaxCached = 256;

    static readonly ConcurrentDictionary<(string Pattern, bool MatchCase), Entry> Cache = new();

    /// <summary>Null when it is fine.</summary>

    internal static string? Problem( string pattern, bool matchCase ) =>
        Get( pattern, matchCase ).Problem;

    /// <summary>The name unchanged when the pattern is bad or too slow - a name is never blanked.</summary>

    internal static string Replace( string pattern, bool matchCase, string name, string with ) {
        var entry = Get( pattern, matchCase );
        // A pattern already marked too slow is not run again until the cache is cleared.
        if( entry.Regex is null || entry.Problem is not null ) {
            return name;
        }

        try {
            return entry.Regex.Replace( name, with );
        }
        catch( RegexMatchTimeoutException ) {
            // The verdict is stored on the cached entry so that Problem reports it, and later
            // calls return at once.
            entry.Problem = TooSlow;
            return name;
        }
        catch( ArgumentException ) {
            return name;
        }
    }

    internal static void Clear() => Cache.Clear();

    static Entry Get( string pattern, bool matchCase ) {
        var key = (pattern, matchCase);
        if( Cache.TryGetValue( key, out var cached ) ) {
            return cached;
        }

        // typing a pattern is one key per letter - an unbounded cache would grow with every key

        if( Cache.Count >= MaxCached ) {
            // Clearing everything is cheaper than tracking age. Under concurrency the count may
            // briefly exceed the limit, which only delays the next clear.
            Cache.Clear();
        }

        // GetOrAdd may call Build more than once in a race, but only one entry is kept, so every
        // caller shares the same Problem.
        return Cache.GetOrAdd( key, k => Build( k.Pattern, k.MatchCase ) );
    }

    static Entry Build( string pattern, bool matchCase ) {
        var options = RegexOptions.CultureInvariant | ( matchCase ? RegexOptions.None : RegexOptions.IgnoreCase );
        try {
            return new Entry { Regex = new Regex( pattern, options, Timeout ) };
        }
        catch( RegexParseException ex ) {
            return new Entry { Problem = "The pattern is not valid. " + Reason( ex.Error ) };
        }
        catch( ArgumentException ) {
            return new Entry { Problem = "The pattern is not valid. " + Reason( null ) };
        }
    }

    static string Reason( RegexParseError? error ) => error switch {
        RegexParseError.InsufficientClosingParentheses => "A ( has no matching ).",
        RegexParseError.InsufficientOpeningParentheses => "A ) has no matching (.",
        RegexParseError.UnterminatedBracket => "A [ has no matching ].",
        RegexParseError.QuantifierAfterNothing => "A *, + or ? has nothing before it.",
        RegexParseError.NestedQuantifiersNotParenthesized => "Two repeat marks such as ** are next to each other.",
        RegexParseError.UnescapedEndingBackslash => "It ends with a single \\.",
        RegexParseError.ReversedCharacterRange => "A range such as [z-a] is backwards.",
        RegexParseError.ReversedQuantifierRange => "A count such as {5,2} is backwards.",
        RegexParseError.UndefinedNamedReference or RegexParseError.UndefinedNumberedReference => "It refers to a group that is not there.",
        RegexParseError.UnrecognizedEscape => "It has a \\ before a letter that has no meaning.",
        _ => "Check the brackets and special characters.",
    };

    sealed class Entry {

        public Regex? Regex;

        /// <summary>
        /// Volatile so that a timeout recorded on one thread is seen by the others that share the
        /// entry.
        /// </summary>
        public volatile string? Problem;
    }
}
