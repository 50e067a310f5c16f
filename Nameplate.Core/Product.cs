/*
 * Describes the running product (name, slug, tagline, version, release date and license), read
 * from assembly metadata attributes. FromAssembly builds an instance. Current builds one from this
 * library's own assembly the first time it is read, keeps it in _current and returns it after
 * that. The two page properties are composed from Slug.
 */
using System.Reflection;

namespace Nameplate.Core;

public sealed class Product {

    /// <summary>
    /// Reads the assembly that holds Product, not the entry assembly, so the metadata has to be set
    /// on this library's assembly.
    /// </summary>
    public static Product Current => _current ?? ( _current = FromAssembly( typeof( Product ).Assembly ) );

    internal Product( string name, string slug, string tagline, Version version, string releaseDate, bool paid ) {
        Name = name;
        Slug = slug;
        Tagline = tagline;
        Version = version;
        ReleaseDate = releaseDate;
        Paid = paid;
    }

    public string Name {
        get;
    }

    public string Slug {
        get;
    }

    public string Tagline {
        get;
    }

    public Version Version {
        get;
    }

    /// <summary>The running number as it was shipped: Major.Minor.Build - no other suffix.</summary>

    public string VersionText => $"{Version.Major}.{Version.Minor}.{Math.Max( 0, Version.Build )}";

    /// <summary><c>yyyy-MM-dd</c></summary>

    public string ReleaseDate {
        get;
    }

    public bool Paid {
        get;
    }


    public string WebPage => $"https://vendor.example/products/{Slug}";
    public string HelpPage => $"https://vendor.example/help/{Slug}";

    /// <summary>Built from an assembly's <c>SelfsameProduct</c>, <c>SelfsameProductSlug</c>, <c>SelfsameProductTagline</c>, <c>SelfsameReleaseDate</c> and <c>SelfsameLicense</c> metadata. A missing license is Free.</summary>

    public static Product FromAssembly( Assembly assembly ) {
        if( assembly is null ) {
            throw new ArgumentNullException( nameof( assembly ) );
        }

        var meta = assembly.GetCustomAttributes<AssemblyMetadataAttribute>().ToList();

        // The first attribute with the exact, case-sensitive key wins. A missing key gives an
        // empty string rather than null.
        string Value( string key ) => meta.FirstOrDefault( m => m.Key == key )?.Value ?? string.Empty;

        var version = assembly.GetName().Version ?? new Version( 0, 0, 0 );

        // Paid is true only for the exact, case-sensitive text Paid; any other value, including
        // paid, counts as Free.
        return new Product(
            Value( "SelfsameProduct" ),
            Value( "SelfsameProductSlug" ),
            Value( "SelfsameProductTagline" ),
            new Version( version.Major, version.Minor, Math.Max( 0, version.Build ) ),
            Value( "SelfsameReleaseDate" ),
            string.Equals( Value( "SelfsameLicense" ), "Paid", StringComparison.Ordinal ) );
    }

    static Product? _current;
}
