/*
 * Reads the date a photo was taken from the Exif data at the front of a JPEG or TIFF file, without
 * decoding any image. FromFile reads at most MaxBytes and passes them to FromBytes, which picks
 * JPEG or TIFF from the leading bytes. FromJpeg walks the segment markers to the Exif block and
 * passes its TIFF structure to FromTiff. FromTiff looks in IFD0 for the Exif sub-directory and
 * prefers its DateTimeOriginal, falling back to IFD0's DateTime. Every multi-byte read goes
 * through U16 or U32, which give null outside the data, and any failure other than running out of
 * memory yields null.
 */
using System.Globalization;
using System.Text;

namespace Nameplate.Core.Steps;

static class ExifDate {

    /// <summary>A JPEG's Exif comes at the front, so only this much is read. Bounded here too, so the bound is not one caller's to remember.</summary>

    internal const int MaxBytes = 256 * 1024;

    /// <summary>An Exif IFD holds about a dozen entries in practice; this allows far more while still refusing the directory count that would make a lying file spin.</summary>

    const int MaxEntries = 1024;

    const ushort TagDateTime = 306;           // the weakest date, so DateTimeOriginal beats it
    const ushort TagExifIfd = 34665;
    const ushort TagDateTimeOriginal = 36867;

    internal static DateTime? FromFile( string? path ) {
        if( string.IsNullOrEmpty( path ) || !File.Exists( path ) ) {
            return null;
        }

        try {
            // Sharing read, write and delete lets the file be opened while another program has it
            // open.
            using var stream = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096, FileOptions.SequentialScan );
            var buffer = new byte[MaxBytes];
            var count = 0;
            // Read may return fewer bytes than asked for, so this loops until the buffer is full
            // or the stream ends. A short file leaves count below MaxBytes.
            while( count < buffer.Length ) {
                var read = stream.Read( buffer, count, buffer.Length - count );
                if( read <= 0 ) {
                    break;
                }

                count += read;
            }

            return FromBytes( buffer.AsSpan( 0, count ) );
        }
        catch( Exception ex ) when( ex is not OutOfMemoryException ) {
            return null;
        }
    }

    internal static DateTime? FromBytes( ReadOnlySpan<byte> data ) {
        try {
            // Callers that pass in more data get the same bound as FromFile.
            if( data.Length > MaxBytes ) {
                data = data.Slice( 0, MaxBytes );
            }

            // 0xFF 0xD8 is the JPEG start-of-image marker.
            if( data.Length >= 2 && data[0] == 0xFF && data[1] == 0xD8 ) {
                return FromJpeg( data );
            }

            if( IsTiffHeader( data ) ) {
                return FromTiff( data );
            }

            return null;
        }
        catch( Exception ex ) when( ex is not OutOfMemoryException ) {
            return null;
        }
    }

    /// <summary>Walks the JPEG segment list looking for "Exif\0\0" - never decodes anything, just reads lengths.</summary>

    static DateTime? FromJpeg( ReadOnlySpan<byte> data ) {
        var pos = 2;
        // pos sits on a marker, and four bytes are needed: two for the marker and two for its
        // length.
        while( pos + 4 <= data.Length ) {
            if( data[pos] != 0xFF ) {
                return null;                  // not a marker - no length to trust
            }

            var marker = data[pos + 1];
            if( marker == 0xFF ) {
                pos++;                        // fill byte
                continue;
            }

            // Start-of-image, TEM and restart markers stand alone with no length field, so only
            // their two bytes are skipped.
            if( marker == 0xD8 || marker == 0x01 || marker is >= 0xD0 and <= 0xD7 ) {
                pos += 2;
                continue;
            }

            if( marker == 0xD9 || marker == 0xDA ) {
                return null;                  // end of image, or end of the metadata segments
            }

            // The big-endian length counts its own two bytes but not the marker, so the segment
            // ends at pos + 2 + length. A length under 2 cannot be real.
            var length = ( data[pos + 2] << 8 ) | data[pos + 3];
            if( length < 2 ) {
                return null;
            }

            // A segment that runs past the data is cut at its end, so a truncated Exif block can
            // still be read.
            var next = pos + 2L + length;
            if( next > data.Length ) {
                next = data.Length;
            }

            var body = data.Slice( pos + 4, (int)next - ( pos + 4 ) );
            // This is an APP1 segment that starts with the Exif header. The TIFF data begins after
            // those six bytes, and its offsets count from there, so the slice starts at that
            // point.
            if( marker == 0xE1 && body.Length >= 6 && body[0] == 0x45 && body[1] == 0x78 && body[2] == 0x69 && body[3] == 0x66 && body[4] == 0 && body[5] == 0 ) {
                var found = FromTiff( body.Slice( 6 ) );
                if( found is not null ) {
                    return found;
                }
            }

            // next is at most data.Length here, so the cast cannot overflow. Reaching the end of
            // the data means there are no more markers to read.
            pos = (int)Math.Min( next, int.MaxValue );
            if( pos == data.Length ) {
                return null;
            }
        }

        return null;
    }

    static bool IsTiffHeader( ReadOnlySpan<byte> d ) {
        if( d.Length < 8 ) {
            return false;
        }

        // II marks little-endian byte order and MM big-endian, and each accepts its own set of
        // values in bytes 2 and 3.
        if( d[0] == 0x49 && d[1] == 0x49 ) {
            var magic = d[2] | ( d[3] << 8 );
            return magic == 42 || magic == 20306 || magic == 21330 || magic == 85;
        }

        if( d[0] == 0x4D && d[1] == 0x4D ) {
            var magic = ( d[2] << 8 ) | d[3];
            return magic == 42 || magic == 20306;
        }

        return false;
    }

    static DateTime? FromTiff( ReadOnlySpan<byte> t ) {
        if( t.Length < 8 ) {
            return null;
        }

        bool little;
        if( t[0] == 0x49 && t[1] == 0x49 ) {
            little = true;
        }
        else if( t[0] == 0x4D && t[1] == 0x4D ) {
            little = false;
        }
        else {
            return null;
        }

        // Bytes 4 to 7 hold IFD0's offset, counted from the start of t.
        var ifd0 = U32( t, 4, little );
        if( ifd0 is null || !IfdIsInside( t, ifd0.Value, little ) ) {
            return null;
        }

        var sub = FindEntry( t, ifd0.Value, little, TagExifIfd );
        if( sub >= 0 ) {
            var subOffset = U32( t, sub + 8, little );
            // The Exif sub-directory is skipped if its pointer leads back to IFD0, points outside
            // the data, or leads to an entry count outside 1 to MaxEntries.
            if( subOffset is not null && subOffset.Value != ifd0.Value && IfdIsInside( t, subOffset.Value, little ) ) {
                var original = FindEntry( t, subOffset.Value, little, TagDateTimeOriginal );
                if( original >= 0 ) {
                    var found = AsciiDate( t, original, little );
                    if( found is not null ) {
                        return found;
                    }
                }
            }
        }

        // This fallback is reached when there is no Exif sub-directory, no DateTimeOriginal entry,
        // or a DateTimeOriginal that does not parse.
        var modified = FindEntry( t, ifd0.Value, little, TagDateTime );
        return modified < 0 ? null : AsciiDate( t, modified, little );
    }

    static bool IfdIsInside( ReadOnlySpan<byte> t, long offset, bool little ) {
        // An offset under 8 would point into the header, and the two-byte entry count must fit
        // inside the data.
        if( offset < 8 || offset + 2 > t.Length ) {
            return false;
        }

        var count = U16( t, (int)offset, little );
        return count is > 0 and <= MaxEntries;
    }

    /// <summary>The entry in an IFD, or -1 when it is not there or the directory runs past the data before its declared end.</summary>

    static int FindEntry( ReadOnlySpan<byte> t, long offset, bool little, ushort tag ) {
        if( !IfdIsInside( t, offset, little ) ) {
            return -1;
        }

        var count = U16( t, (int)offset, little )!.Value;
        for( var i = 0; i < count; i++ ) {
            // Each entry is 12 bytes after the two-byte count: tag, type, count, and a four-byte
            // value or offset. For example, 3 entries at offset 8 span bytes 10 to 45.
            var at = offset + 2 + ( i * 12L );
            if( at + 12 > t.Length ) {
                return -1;
            }

            if( U16( t, (int)at, little ) == tag ) {
                return (int)at;
            }
        }

        return -1;
    }

    static DateTime? AsciiDate( ReadOnlySpan<byte> t, int entry, bool little ) {
        var type = U16( t, entry + 2, little );
        var count = U32( t, entry + 4, little );
        // Type 2 is ASCII in TIFF. Counts above 64 are refused, since that is far longer than any
        // date string.
        if( type != 2 || count is null || count.Value == 0 || count.Value > 64 ) {
            return null;
        }

        long data;
        // Strings of four bytes or fewer sit in the entry's own value field; longer ones are at an
        // offset counted from the start of t.
        if( count.Value <= 4 ) {
            data = entry + 8;
        }
        else {
            var at = U32( t, entry + 8, little );
            if( at is null ) {
                return null;
            }

            data = at.Value;
        }

        // The sum is done in long, so a huge offset from U32 cannot wrap around.
        if( data < 0 || data + count.Value > t.Length ) {
            return null;
        }

        var text = t.Slice( (int)data, (int)count.Value );
        // The text stops at the first NUL byte, and any other control or non-ASCII byte rejects
        // the value.
        var nul = text.IndexOf( (byte)0 );
        if( nul >= 0 ) {
            text = text.Slice( 0, nul );
        }

        foreach( var b in text ) {
            if( b < 0x20 || b > 0x7E ) {
                return null;
            }
        }

        // The standard Exif form, such as 2021:07:04 15:30:00, matches the first format. Trimming
        // removes padding spaces before parsing.
        return DateTime.TryParseExact( Encoding.ASCII.GetString( text ).Trim(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date ) ? date : null;
    }

    static ushort? U16( ReadOnlySpan<byte> t, int at, bool little ) {
        if( at < 0 || at + 2 > t.Length ) {
            return null;
        }

        // Builds the value from two bytes in the file's byte order.
        return little ? (ushort)( t[at] | ( t[at + 1] << 8 ) ) : (ushort)( ( t[at] << 8 ) | t[at + 1] );
    }

    static long? U32( ReadOnlySpan<byte> t, long at, bool little ) {
        if( at < 0 || at + 4 > t.Length ) {
            return null;
        }

        var i = (int)at;
        // Casting through uint keeps offsets above int.MaxValue positive, so range checks against
        // the span length reject them instead of seeing a negative number.
        return unchecked( (long)(uint)( little
            ? t[i] | ( t[i + 1] << 8 ) | ( t[i + 2] << 16 ) | ( t[i + 3] << 24 )
            : ( t[i] << 24 ) | ( t[i + 1] << 16 ) | ( t[i + 2] << 8 ) | t[i + 3] ) );
    }

    /// <summary>EXIF's own format first, then the ones other tools write.</summary>

    static readonly string[] Formats = new[] { "yyyy:MM:dd HH:mm:ss", "yyyy:MM:dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy/MM/dd HH:mm:ss" };
}
