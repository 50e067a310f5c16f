/*
 * Asks the vendor's site for the newest release of a product and turns the answer into a sentence
 * to show. RunAsync calls LatestAsync, which sends one GET request with a timeout and passes the
 * body to Read. Read accepts only a well-formed latest object whose version parses and whose link,
 * if present, passes SafeUrl. Result then compares that version with the running one through
 * Compare and Parse. LatestRelease and UpdateCheckResult carry the values between these steps.
 */
using System.Globalization;
using System.Net.Http;
using System.Text.Json;

namespace Nameplate.Core.Updates;

public sealed class LatestRelease {

    public LatestRelease( string version, DateTime released, string url ) {
        Version = version ?? throw new ArgumentNullException( nameof( version ) );
        // Only the calendar day is kept; any time part is dropped.
        Released = released.Date;
        // A null link becomes empty, which Result passes on as a LinkUrl with nothing to download.
        Url = url ?? string.Empty;
    }

    public string Version {
        get;
    }

    public DateTime Released {
        get;
    }

    /// <summary>Absolute https and on the vendor's host, checked when the response is read.</summary>

    public string Url {
        get;
    }
}
public sealed class UpdateCheckResult {

    public UpdateCheckResult( string text, string linkUrl, bool problem ) {
        Text = text;
        LinkUrl = linkUrl;
        Problem = problem;
    }

    /// <summary>The whole sentence, ready to show.</summary>

    public string Text {
        get;
    }

    /// <summary>Empty when there is nothing to download.</summary>

    public string LinkUrl {
        get;
    }

    public bool Problem {
        get;
    }
}
public sealed class UpdateCheck {

    public const string Host = "vendor.example";
    public const string ButtonText = "Check for updates";
    public const string Unreachable = "Could not reach vendor.example. Check the internet connection and try again.";
    public const string DownloadText = "Download";

    /// <summary>
    /// When a handler is supplied it is reused across calls and never disposed here, so the caller
    /// owns it.
    /// </summary>
    readonly HttpMessageHandler? _handler;

    public UpdateCheck( HttpMessageHandler? handler = null ) {
        _handler = handler;
    }

    /// <summary>Asks the vendor's site for the product's latest release at /api/v1/latest?product=&lt;slug&gt;.</summary>

    public async Task<UpdateCheckResult> RunAsync( Product product ) {
        if( product is null ) {
            throw new ArgumentNullException( nameof( product ) );
        }

        var (reached, latest) = await LatestAsync( product.Slug ).ConfigureAwait( false );
        // VersionText gives Major.Minor.Build, which Parse reads with a zero fourth part.
        return Result( latest, product.VersionText, reached );
    }

    /// <summary><c>reached</c> is whether the site answered at all.</summary>

    public static UpdateCheckResult Result( LatestRelease? latest, string runningVersion, bool reached ) {
        // A site that answered with an error status or an unreadable body also ends up here, so
        // both are shown as unreachable.
        if( !reached || latest is null ) {
            return new UpdateCheckResult( Unreachable, string.Empty, true );
        }

        // A running version equal to the site's, or newer than it, counts as up to date.
        if( Compare( latest.Version, runningVersion ) <= 0 ) {
            return new UpdateCheckResult( $"You have the newest version ({runningVersion}).", string.Empty, false );
        }

        return new UpdateCheckResult(
            $"Version {latest.Version} is available (released {latest.Released.ToString( "yyyy-MM-dd", CultureInfo.InvariantCulture )}).",
            latest.Url,
            false );
    }

    /// <summary>How <c>a</c> compares to <c>b</c> as versions.</summary>

    public static int Compare( string? a, string? b ) {
        var x = Parse( a );
        var y = Parse( b );
        // A version that does not parse sorts below any that does, and two unparseable versions
        // are equal.
        if( x is null ) {
            return y is null ? 0 : -1;
        }

        if( y is null ) {
            return 1;
        }

        // Missing parts are zero, so 1.2 equals 1.2.0.0. Comparing 1.10 with 1.9.3 compares
        // (1,10,0,0) with (1,9,3,0), so 1.10 is newer.
        return x.CompareTo( y );
    }

    /// <summary>One "latest" object out of the answer, or null when the reply is not one.</summary>

    public static LatestRelease? Read( string json ) {
        try {
            using var document = JsonDocument.Parse( json );
            // Any missing field or wrong value kind makes the whole reply null rather than a
            // partial release.
            if( !document.RootElement.TryGetProperty( "latest", out var latest )
                || latest.ValueKind != JsonValueKind.Object ) {
                return null;
            }

            if( !latest.TryGetProperty( "version", out var versionElement )
                || versionElement.ValueKind != JsonValueKind.String
                || Parse( versionElement.GetString() ) is null ) {
                return null;
            }

            if( !latest.TryGetProperty( "released", out var releasedElement )
                || releasedElement.ValueKind != JsonValueKind.String
                || !DateTime.TryParseExact( releasedElement.GetString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var released ) ) {
                return null;
            }

            // If the url field is absent or not a string, the release is still returned, just
            // without a link.
            var url = latest.TryGetProperty( "url", out var urlElement ) && urlElement.ValueKind is JsonValueKind.String
                ? ( urlElement.GetString() ?? string.Empty ).Trim()
                : string.Empty;
            // A link that is present but fails SafeUrl rejects the whole release, not only the
            // link.
            if( url.Length > 0 && !SafeUrl( url ) ) {
                return null;
            }

            return new LatestRelease( versionElement.GetString()!.Trim(), released, url );
        }
        catch( JsonException ) {
            return null;
        }
    }

    /// <summary>The release's download page - absolute, https, on the vendor's host.</summary>

    public static bool SafeUrl( string url ) {
        // Uri.TryCreate fails on relative or malformed text, and only the https scheme passes
        // after that.
        if( url.Length > 300 || !Uri.TryCreate( url, UriKind.Absolute, out var uri ) || uri.Scheme != Uri.UriSchemeHttps ) {
            return false;
        }

        // The host must equal Host exactly or end with a dot followed by Host, so a name that
        // merely ends in Host's letters is refused. A non-default port or user info in the link
        // also fails.
        return ( string.Equals( uri.Host, Host, StringComparison.OrdinalIgnoreCase )
                 || uri.Host.EndsWith( "." + Host, StringComparison.OrdinalIgnoreCase ) )
               && uri.IsDefaultPort
               && string.IsNullOrEmpty( uri.UserInfo );
    }
    async Task<(bool Reached, LatestRelease? Latest)> LatestAsync( string slug )
    {
        try
        {
            // A new client is created for each call. With a supplied handler, disposeHandler false
            // keeps that handler usable for later calls.
            using var client = _handler is null ? new HttpClient() : new HttpClient( _handler, disposeHandler: false );
            // Cancels the send after Timeout. The cancellation surfaces as
            // OperationCanceledException and is reported as not reached.
            using var cancel = new CancellationTokenSource( Timeout );
            // The slug is escaped so every character in it stays inside the query value.
            using var request = new HttpRequestMessage( HttpMethod.Get, "https://" + Host + "/api/v1/latest?product=" + Uri.EscapeDataString( slug ) );
            request.Headers.Accept.ParseAdd( "application/json" );

            using var response = await client.SendAsync( request, cancel.Token ).ConfigureAwait( false );
            if( !response.IsSuccessStatusCode ) {
                // The site did answer, so reached stays true even though there is no release to
                // report.
                return (true, null);
            }

            var json = await response.Content.ReadAsStringAsync().ConfigureAwait( false );
            return (true, Read( json ));
        }
        catch( Exception ex ) when( ex is HttpRequestException or OperationCanceledException or IOException or InvalidOperationException ) {
            return (false, null);
        }
    }

    static Version? Parse( string? s ) {
        if( string.IsNullOrWhiteSpace( s ) ) {
            return null;
        }

        var parts = s.Trim().Split( '.' );
        if( parts.Length is < 2 or > 4 ) {
            return null;
        }

        var numbers = new int[4];
        for( var i = 0; i < parts.Length; i++ ) {
            // Each part is one to five digits, so it always fits in an int, and NumberStyles.None
            // refuses signs and spaces. When there are fewer than four parts, the rest stay zero.
            if( parts[i].Length is 0 or > 5 || !int.TryParse( parts[i], System.Globalization.NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i] ) ) {
                return null;
            }
        }

        return new Version( numbers[0], numbers[1], numbers[2], numbers[3] );
    }

    static readonly TimeSpan Timeout = TimeSpan.FromSeconds( 15 );
}
