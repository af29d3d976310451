using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
	/// <summary>
	/// The fax image converter in dotfax_w32.dll. convert pulls the optional header and then the
	/// page through their CVT_CONVERT_INPUT read delegates, recodes them to out_image_types at
	/// the given line width, and pushes the result through write_image; progress gets a
	/// CVT_CONVERT_PROGRESS.
	/// </summary>
	public static class DOTFAX_W32
	{
		const string DOTFAX_W32_DLL = "dotfax_w32.dll";

		[DllImport(DOTFAX_W32_DLL, EntryPoint = "is_jbig_supported")]
		static extern int _is_jbig_supported();

		[DllImport(DOTFAX_W32_DLL, EntryPoint = "convert")]
		static extern uint _convert(IntPtr progress_ptr, uint width, uint out_image_types, WRITE_IMAGE_DELEGATE write_image, IntPtr header_input_ptr, IntPtr page_input_ptr);

		public static bool is_jbig_supported()
		{
			return _is_jbig_supported() != 0;
		}

		public static uint convert(IntPtr progress_ptr, uint width, FAX_IMAGE_TYPES out_image_types, WRITE_IMAGE_DELEGATE write_image, IntPtr header_input_ptr, IntPtr page_input_ptr)
		{
			return _convert(progress_ptr, width, (uint)out_image_types, write_image, header_input_ptr, page_input_ptr);
		}
	}

	/// <summary>
	/// One input of DOTFAX_W32.convert: its image types and the delegate it is read through.
	/// duplicate_lines doubles every line (200 to 400 lines per inch); strip_line_count drops that
	/// many lines after each one kept.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class CVT_CONVERT_INPUT
	{
		public uint image_types;
		public READ_IMAGE_DELEGATE read_image;
		public int duplicate_lines;
		public uint strip_line_count;

		public CVT_CONVERT_INPUT(FAX_IMAGE_TYPES image_types, READ_IMAGE_DELEGATE read_image, bool duplicate_lines, uint strip_line_count)
		{
			this.image_types = (uint)image_types;
			this.read_image = read_image;
			this.duplicate_lines = duplicate_lines ? 1 : 0;
			this.strip_line_count = strip_line_count;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public class CVT_CONVERT_PROGRESS
	{
		public uint status;
		public uint extended_error;
		public uint output_line_count;
		public uint error_count;
	}
}
