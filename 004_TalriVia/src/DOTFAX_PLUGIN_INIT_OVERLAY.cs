using System;

namespace TalriVia
{
	//! class to provide a fixed gateway from unmanaged code into the managed code
	// this class should only be used for LoadLibrary()-based interfacing (i.e.: any *_init_* interface)
	public class DOTFAX_PLUGIN_INIT_OVERLAY : LOADER_INTERFACE
	{
		/// <summary>
		/// Guarded by the type lock in init_overlay; it only ever moves between 0 and 1, because a
		/// start is refused while it is non-zero and a stop is refused while it is zero.
		/// </summary>
		internal static uint load_count = 0;
		
		/// <summary>
		/// Manages the initialization/termination of the plug-in 
		/// </summary>
		/// <param name="loader_callback_ptr">
		/// A hook to allow communications with the loader
		/// </param>
		/// <param name="cmd_line">
		/// A string containing command line parameters. Acceptable parameters are:
		/// /U = uninitialize the plug-in.
		/// </param>
		/// <returns>
		/// FB_ERROR of interface execution, regardless of success/failure.
		/// </returns>
		/*****************************************************************/
		public static FB_ERROR init_overlay(
			Object loader_callback_ptr,
			String cmd_line )
		{
      FB_ERROR fb_error = new FB_ERROR();
			
			try
			{
				lock(typeof(DOTFAX_PLUGIN_INIT_OVERLAY))
				{
					string signon_message = LOADER_INTERFACE.get_module_signon_message(FB_MSG_CLASSES.DOTFAX_PLUGIN, DOTFAX_PLUGIN_MSG_CLASS.DOTFAX_PLUGIN_SIGNON_MSG);
				  LOADER_INTERFACE.loader_output(loader_callback_ptr, 0, signon_message + "\r\n", 0);
					
					// The match is case-insensitive and can sit anywhere in cmd_line, so "/u" or
					// "x/Uy" also stops the plug-in. A null cmd_line throws here and is reported
					// through the catch.
					if( cmd_line.ToUpper().IndexOf("/U") != -1 )
					{
						if ( load_count == 0 )
						{
							fb_error.set_error(FB_MSG_CLASSES.GENERIC, GENERIC_MSG_CLASS.PLUGIN_INIT_UNLOADED);
						}
						else
						{
							DOTFAX_PLUGIN.uninit_dotfax_plugin();
							// Decremented only after uninit returns, so a throwing uninit leaves
							// the plug-in counted as loaded.
							load_count--;
							fb_error.set_error(FB_MSG_CLASSES.GENERIC, GENERIC_MSG_CLASS.PLUGIN_TERMINATION_SUCCESSFUL);
						}


					}
					else if( load_count != 0 )
					{
						fb_error.set_error(FB_MSG_CLASSES.GENERIC, GENERIC_MSG_CLASS.PLUGIN_INIT_RUNNING);
					}
					else
					{
						DOTFAX_PLUGIN.init_dotfax_plugin();
						load_count++;
						
						fb_error = new FB_ERROR(FB_MSG_CLASSES.GENERIC, GENERIC_MSG_CLASS.PLUGIN_INIT_SUCCESSFUL);
					}
				}

			}
			catch(Exception exception)
			{
				// Exact type test: subclasses of FB_EXCEPTION fall to the ToString() branch.
				if(exception.GetType() == typeof(FB_EXCEPTION))
				{
					fb_error = ((FB_EXCEPTION)exception).fb_error;
				}
				else
				{
					fb_error.error_message = exception.ToString();
				}
			}
			

			// Runs after the lock is released, and for every path, including exceptions.
			LOADER_INTERFACE.loader_output(loader_callback_ptr, 0, fb_error.error_message + "\r\n", 0);
			if(fb_error.detailed_error_message != string.Empty)
			{
				LOADER_INTERFACE.loader_output(loader_callback_ptr, 0, fb_error.detailed_error_message + "\r\n", 0);
			}
			return fb_error;
		}
	}
}
