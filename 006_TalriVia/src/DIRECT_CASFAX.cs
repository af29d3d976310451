/*
 * Calls the native CASFax library through P/Invoke after loading it by full path from the startup
 * folder. All instances share one static handle and one reference count, so each successful load
 * is paired with one free, and the DLL is released only when the count reaches zero. A session
 * runs Open, then ProcessXML calls, then Close.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace TalriVia
{
	class DIRECT_CASFAX
	{
		[DllImport("CASFax", CharSet = CharSet.Ansi)]
		extern static uint sdkOpen(uint mode, string dbg_file, uint dbg_size);

		[DllImport("CASFax")]
		extern static void sdkClose(uint cas_instance);

		[DllImport("CASFax")]
		extern static IntPtr sdkProcessXML(uint cas_instance, [MarshalAs(UnmanagedType.BStr)] string xml_cmd);

		[DllImport("CASFax", CharSet = CharSet.Ansi)]
		extern static bool parse_product_key(string product_key, StringBuilder info_txt);

		/// <summary>
		/// Emptied at the start of each Open and set when Open returns 0.
		/// </summary>
		public string last_error_str = String.Empty;

		public uint Open(uint mode, string dbg_string, uint dbg_size)
		{
			last_error_str = String.Empty;
			try
			{
				if (load_casfax_dll(out last_error_str))
				{
					return sdkOpen(mode, dbg_string, dbg_size);
				}
				else
				{
					return 0;
				}
			}
			catch (Exception e)
			{
				last_error_str = "Failed to open CASFax.dll. " + e.Message + "\r\n\n" + e.ToString() + "\r\n\nCurrent dir: " + Directory.GetCurrentDirectory();
				return 0;
			}
		}

		public void Close(uint cas_instance)
		{
			if (casfax_dll != IntPtr.Zero)
			{
				sdkClose(cas_instance);
				free_casfax_dll();
			}
		}

		public string ProcessXML(uint cas_instance, string input_xml)
		{
			return CvtBSTRToString(sdkProcessXML(cas_instance, input_xml));
		}

		/// <summary>
		/// The native call returns a BSTR that the caller owns, so it is copied and then freed
		/// here; a zero pointer gives an empty string.
		/// </summary>
		private string CvtBSTRToString(IntPtr returned_bstr)
		{
			if (returned_bstr == IntPtr.Zero)
			{
				return string.Empty;
			}
			string rv = Marshal.PtrToStringBSTR(returned_bstr);
			Marshal.FreeBSTR(returned_bstr);
			return rv;
		}


		static IntPtr casfax_dll = IntPtr.Zero;
		/// <summary>
		/// Counts loads not yet freed; for example, Open followed by call_parse_product_key moves
		/// it 1, 2, back to 1, so the session's DLL stays loaded.
		/// </summary>
		static int casfax_open_count = 0;

		public static bool call_parse_product_key(string key, StringBuilder results)
		{
			bool rv = false;
			string error_str;
			if (!load_casfax_dll(out error_str))
			{
				FaxExceptionDialog.ShowDialog(error_str, Program.get_product_name());
			}
			else
			{
				try
				{
					if (key == null)
					{
						return false;
					}
					rv = parse_product_key(key, results);
				}
				finally
				{
					// Also runs on the null-key early return, which balances the load above.
					free_casfax_dll();
				}
			}
			return rv;
		}

		static bool load_casfax_dll(out string error_str)
		{
			if (casfax_dll == IntPtr.Zero)
			{
				string casfax_path = Path.Combine(Application.StartupPath, "CASFax.dll");
				if ((casfax_dll = Program.LoadLibrary(casfax_path)) == IntPtr.Zero)
				{
					error_str = "Failed LoadLibrary(" + casfax_path + ")";
					return false;
				}
			}
			// The count rises even when the DLL is already loaded, so every true return needs one
			// free_casfax_dll.
			++casfax_open_count;
			error_str = null;
			return true;
		}

		static void free_casfax_dll()
		{
			// A free at zero is ignored, so the count never goes negative.
			if (casfax_open_count > 0)
			{
				--casfax_open_count;
				if (casfax_open_count == 0 && casfax_dll != IntPtr.Zero)
				{
					Program.FreeLibrary(casfax_dll);
					casfax_dll = IntPtr.Zero;
				}
			}
		}
	}
}
