/*
 * Reads and writes unsigned bit fields of up to 64 bits inside a byte array, numbering bits from
 * the most significant bit of byte 0, so bit offset 9 is mask 0x40 of byte 1.
 */
using System;


namespace TalriVia
{
#pragma warning disable 1591 // .NET API documentation missing

	public class FB_BIT_FIELD
	{
		/// <summary>
		/// Builds the result most significant bit first; for example, byte 0xA0 with offset 1 and
		/// count 3 reads bits 0, 1, 0 and returns 2. bit_count must be at least 1.
		/// </summary>
		public static UInt64 get_bit_field(byte[] bits, int starting_bit_offset, int bit_count)
		{
			UInt64 result = 0;

			int byte_index = starting_bit_offset / 8;
			byte mask = (byte)(0x80 >> (starting_bit_offset % 8));

			do
			{
				if((bits[byte_index] & mask) != 0)
					result |= (UInt64)0x01;
			
				if(--bit_count == 0)
					break;
			
				result <<= 1;

				if(mask == 0x01)
				{
					byte_index++;
					mask = 0x80;
				}
				else
					mask >>= 1;
			}
			while(true);

			return result;
		}

		/// <summary>
		/// Fills the field from its last bit backwards using the data's low bits, so get_bit_field
		/// returns the stored value.
		/// </summary>
		public static void set_bit_field(byte[] bits, int starting_bit_offset, int bit_count, UInt64 bit_field_data)
		{
			int last_bit_offset = starting_bit_offset + bit_count - 1;
		
			int byte_index = last_bit_offset / 8;
			byte mask = (byte)(0x80 >> (last_bit_offset % 8));
		
			while(bit_count-- != 0)
			{
				if((bit_field_data & 0x01) == 0x01)
					bits[byte_index] |= mask;
				else
					bits[byte_index] &= (byte)~mask;

				bit_field_data >>= 1;

				if(mask == 0x80)
				{
					mask = 0x01;
					byte_index--;
				}
				else
					mask <<= 1;
			}
		}

	}
#pragma warning restore 1591 // .NET API documentation missing
}
