using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TalriVia
{
	/// <summary>
	/// A fax driver DLL loaded for the direct back end: init loads it and calls its
	/// init_overlay(display_proc, app, ""), uninit calls init_overlay again with "/U" and frees
	/// it. The driver is listed in DOTFAX.drivers while it is loaded, for DOTFAX_DIRECT to link.
	/// </summary>
	class DOTFAX_COMMUNICATOR_DRIVER
	{
		public uint init_overlay_return_value;

		string driver_name;
		IntPtr instance = IntPtr.Zero;
		DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_UNMANAGED init_overlay;
		DOTFAX_DRIVER driver;

		// Mono has no kernel32; there the driver is loaded with libdl, like the other native
		// libraries.
		[DllImport("libdl.so.2")]
		static extern IntPtr dlopen(string file_name, int flags);

		[DllImport("libdl.so.2")]
		static extern IntPtr dlsym(IntPtr handle, string symbol);

		[DllImport("libdl.so.2")]
		static extern int dlclose(IntPtr handle);

		const int RTLD_NOW = 2;

		public DOTFAX_COMMUNICATOR_DRIVER(string driver_name)
		{
			this.driver_name = driver_name;
		}

		public void init(DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK display_proc)
		{
			IntPtr proc;

			if (FB_PORTABLE.Mono_Runtime != null)
			{
				string path = Path.Combine(Path.GetDirectoryName(typeof(DOTFAX_COMMUNICATOR_DRIVER).Assembly.Location), driver_name + ".dll");

				if ((instance = dlopen(path, RTLD_NOW)) == IntPtr.Zero)
					FB_EXCEPTION.throw_fb_exception("Failed LoadLibrary(" + path + ")");
				proc = dlsym(instance, "init_overlay");
			}
			else
			{
				if ((instance = DOTFAX_COMMUNICATOR_INTEROP.LoadLibrary(driver_name)) == IntPtr.Zero)
					FB_EXCEPTION.throw_fb_exception("Failed LoadLibrary(" + driver_name + ")");
				proc = DOTFAX_COMMUNICATOR_INTEROP.GetProcAddress(instance, "init_overlay");
			}
			if (proc == IntPtr.Zero)
				FB_EXCEPTION.throw_fb_exception("Failed GetProcAddress(" + driver_name + ", init_overlay)");

			init_overlay = (DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_UNMANAGED)Marshal.GetDelegateForFunctionPointer(proc, typeof(DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_UNMANAGED));
			init_overlay_return_value = init_overlay(display_proc, IntPtr.Zero, "");

			driver = new DOTFAX_DRIVER(driver_name);
			lock (DOTFAX.drivers)
				DOTFAX.drivers.Add(driver);
		}

		public void uninit(DOTFAX_COMMUNICATOR_INTEROP.INIT_OVERLAY_DISPLAY_PROC_UNMANAGED_CALLBACK display_proc)
		{
			if (driver != null)
			{
				lock (DOTFAX.drivers)
					DOTFAX.drivers.Remove(driver);
				driver = null;
			}
			if (init_overlay != null)
			{
				init_overlay_return_value = init_overlay(display_proc, IntPtr.Zero, "/U");
				init_overlay = null;
			}
			if (instance != IntPtr.Zero)
			{
				if (FB_PORTABLE.Mono_Runtime != null)
					dlclose(instance);
				else
					DOTFAX_COMMUNICATOR_INTEROP.FreeLibrary(instance);
				instance = IntPtr.Zero;
			}
		}
	}
}
