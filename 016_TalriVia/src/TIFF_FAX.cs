using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TalriVia {
  /// <summary>
  /// Reads the fax coded image data of a TIFF file page by page: next_read_page() goes to the next
  /// page (IFD) and read() then hands out that page's strips as they are stored.
  /// </summary>
  public class TIFF_FAX {

    private byte[] file_data;
    private bool   little_endian;
    private uint   next_ifd_offset;
    private byte[] page_data;
    private int    page_data_index;

    public TIFF_FAX( string file_name ) {
      file_data       = File.ReadAllBytes( file_name );
      little_endian   = file_data[0] == (byte)'I';
      next_ifd_offset = get_uint( 4, 4 );
    }

    private uint get_uint( uint offset, int size ) {
      uint value = 0;
      for ( int i = 0; i < size; i++ ) {
        value |= (uint)file_data[offset + ( little_endian ? i : size - 1 - i )] << ( 8 * i );
      }
      return value;
    }

    // Values of tag StripOffsets (273) or StripByteCounts (279), SHORT or LONG.
    private uint[] get_strip_values( uint ifd_offset, ushort tag ) {
      uint entry_count = get_uint( ifd_offset, 2 );
      for ( uint i = 0; i < entry_count; i++ ) {
        uint entry = ifd_offset + 2 + i * 12;
        if ( get_uint( entry, 2 ) != tag ) {
          continue;
        }
        int  size   = get_uint( entry + 2, 2 ) == 3 ? 2 : 4;
        uint count  = get_uint( entry + 4, 4 );
        uint offset = count * size <= 4 ? entry + 8 : get_uint( entry + 8, 4 );
        uint[] values = new uint[count];
        for ( uint j = 0; j < count; j++ ) {
          values[j] = get_uint( offset + j * (uint)size, size );
        }
        return values;
      }
      return new uint[0];
    }

    public bool next_read_page() {
      if ( next_ifd_offset == 0 ) {
        return false;
      }
      uint[] offsets = get_strip_values( next_ifd_offset, 273 );
      uint[] counts  = get_strip_values( next_ifd_offset, 279 );
      MemoryStream ms = new MemoryStream();
      for ( int i = 0; i < offsets.Length && i < counts.Length; i++ ) {
        ms.Write( file_data, (int)offsets[i], (int)counts[i] );
      }
      page_data       = ms.ToArray();
      page_data_index = 0;
      next_ifd_offset = get_uint( next_ifd_offset + 2 + get_uint( next_ifd_offset, 2 ) * 12, 4 );
      return true;
    }

    /// <summary>
    /// Copies up to count bytes of the current page to buffer_ptr; 0 at the end of the page.
    /// </summary>
    public uint read( IntPtr buffer_ptr, uint count ) {
      if ( page_data == null ) {
        return 0;
      }
      int n = Math.Min( (int)count, page_data.Length - page_data_index );
      Marshal.Copy( page_data, page_data_index, buffer_ptr, n );
      page_data_index += n;
      return (uint)n;
    }
  }
}
