using System;
using System.Collections.Generic;

namespace TalriVia
{
	/// <summary>
	/// A fax driver linked through the fax_comm interface: its name, its interface pointer and
	/// the head of its native device list. A class, since DOTFAX_DIRECT fills the pointers as out
	/// arguments while it walks the list.
	/// </summary>
	public class DOTFAX_DRIVER
	{
		public string driver_name;
		public IntPtr fci_ptr = IntPtr.Zero;
		public IntPtr fax_device_list = IntPtr.Zero;

		public DOTFAX_DRIVER(string driver_name)
		{
			this.driver_name = driver_name;
		}
	}

	/// <summary>
	/// State shared by the whole DotFax library: the loaded drivers and the uninit flag, and the
	/// FB_ERROR helpers every back end uses.
	/// </summary>
	public static class DOTFAX
	{
		public static volatile bool doing_uninit = false;

		/// <summary>
		/// One entry per driver loaded by DOTFAX_COMMUNICATOR_DRIVER.init, removed again by its
		/// uninit.
		/// </summary>
		public static List<DOTFAX_DRIVER> drivers = new List<DOTFAX_DRIVER>();

		public static FB_ERROR get_fb_error_from_exception(Exception e)
		{
			// Exact type match, so subclasses of FB_EXCEPTION are reported as unexpected
			// exceptions.
			if (e.GetType() == typeof(FB_EXCEPTION))
				return ((FB_EXCEPTION)e).fb_error;

			return new FB_ERROR(string.Format("Unexpected exception:\r\n{0}", e.ToString()));
		}

		public static FB_ERROR create_fb_error(uint error_number, uint extended_error_number)
		{
			FB_ERROR fb_error = new FB_ERROR(error_number);

			fb_error.extended_error_number = extended_error_number;
			return fb_error;
		}
	}
}
