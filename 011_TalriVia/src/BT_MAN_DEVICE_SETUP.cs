/*
 * Drives automatic setup of a fax board driver by sending XML command strings to the native bt_xml
 * library and reading its XML replies. specific_detect initializes the library and, when check_isa
 * is set, probes ISA port addresses into io_ok_bitmap. It then cycles through install, load and
 * channel checks, trying one IRQ after another. check_enabled_channels writes faxinit.cfg, runs
 * faxinit.exe and fills detected_channel_list from per-channel queries, which becomes the detect
 * result. The driver_loaded flag carries state between the load and unload helpers, and
 * setup_btcall_cfg rewrites paths in btcall.cfg once a working configuration is found.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TalriVia
{

public class BT_MAN_DEVICE_SETUP : DEVICE_SETUP
{
/// <summary>
/// Tags whose btcall.cfg lines get their path rewritten; matching is by prefix and the first match
/// wins, so "firmware_2m" must stay ahead of "firmware" or its lines would be cut at the wrong
/// length.
/// </summary>
static private string [] fix_btcall_cfg_path_strings = { "digital", "firm16", "firmware_2m", "firmware", "isdn", "bt_cparm" };

[DllImport("bt_xml.dll", CharSet=CharSet.Auto)]
public static extern IntPtr process_xml(
    object input_xml_str,
    object optional_variable,
    uint reserved2,
    uint reserved3);

/// <summary>
/// Number of ISA port slots probed, 4 bytes apart from 0x100, so they span 0x100 to 0x3FC (0x100 +
/// 191 * 4).
/// </summary>
const uint HARDCODED_PORT_ADDRESS_COUNT = 192;
public bool check_isa;
                           
string program_path;
string os_sub_dir;

/// <summary>
/// Slot i is true when port 0x100 + 4 * i answered as free in the IS_IO_OK probe; it is filled in
/// specific_detect and read by check_enabled_channels.
/// </summary>
bool[] io_ok_bitmap;

/// <summary>
/// When true, call_bt_xml echoes each request and reply via xml_output; it is switched off around
/// the 192 port probes.
/// </summary>
bool display_xml;

bool found_an_isa;

/// <summary>
/// Rebuilt on every check_enabled_channels call; its count also sets the channel count for the
/// final driver install.
/// </summary>
ArrayList detected_channel_list;

/// <summary>
/// After unload_driver this stays true only when a driver was found loaded and the unload request
/// failed.
/// </summary>
bool driver_loaded;

public BT_MAN_DEVICE_SETUP ()
{
}

public BT_MAN_DEVICE_SETUP (bool check_isa) : this ()
{
this.check_isa = check_isa;
}

[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
public static extern uint GetShortPathName(
    string lpszLongPath,
    StringBuilder lpszShortPath,
    uint cchBuffer );

/// <summary>
/// Sends one XML request to process_xml, takes the returned BSTR as a string and frees it, then
/// parses the reply. It copies the reply's status into output_fb_error and forwards any
/// BT_SETUP_VERBOSE_OUTPUT text. The return value is the error number, where 0 means success. A
/// null reply pointer throws instead of returning.
/// </summary>
uint call_bt_xml (string input_xml_str, string tree_view_root_element_name, out XmlDocument xml_doc, FB_ERROR output_fb_error)
{
IntPtr output_xml_str_ptr;
String output_xml_str;

if (display_xml)
	xml_output(tree_view_root_element_name + " input", input_xml_str);

output_xml_str_ptr = process_xml(input_xml_str, null, 0, 0);

if (output_xml_str_ptr == IntPtr.Zero)
	throw new Exception("PROCESS XML RETURNED NULL");

output_xml_str = Marshal.PtrToStringBSTR(output_xml_str_ptr);
Marshal.FreeBSTR(output_xml_str_ptr);

if (display_xml)
	xml_output(tree_view_root_element_name + " output", output_xml_str);

xml_doc = new XmlDocument();
// With no resolver, loading the reply fetches no external DTDs or entities.
xml_doc.XmlResolver = null;
xml_doc.LoadXml(output_xml_str);
// make sure the fb_error is not null
if (output_fb_error == null)
	output_fb_error = new FB_ERROR();
// When the caller passed null, the status goes into a local FB_ERROR only. That lets probe calls
// test a condition without overwriting the shared fb_error.
XML_ITEM.get_status_and_update_fb_error(xml_doc.DocumentElement, output_fb_error);

if (output_callback != null && (allowed_output_modes & DEVICE_SETUP_OUTPUT_MODE.VERBOSE) != 0)
   {
   string verbose_output_string;
       
   verbose_output_string = XML_ITEM.find_and_convert_xml(xml_doc.DocumentElement,"BT_SETUP_VERBOSE_OUTPUT");
   if (verbose_output_string != null && verbose_output_string != String.Empty)
       verbose_output(verbose_output_string);
   }
    
return output_fb_error.error_number;
}

/// <summary>
/// Runs install.exe -r from the OS-specific install folder and reports success only on a zero exit
/// code.
/// </summary>
bool uninstall_driver ()
{
string install_dir, install_command_line;

install_dir = program_path + "\\BFAX\\" + os_sub_dir + "\\install";

install_command_line = " -r";

verbose_output("Uninstalling driver...");

if (run_console_program(install_dir + "\\install.exe", install_command_line, install_dir) == 0)
	{
	verbose_output("Driver uninstalled successfully");
	return true;
	}
else
	{
	verbose_output("Driver uninstall failed");
	return false;
	}
}

/// <summary>
/// Passes the channel count and IRQ as the first two values after -c; the other arguments are fixed
/// text passed through unchanged.
/// </summary>
bool install_driver (int number_of_channels, int interrupt_line)
{
string install_dir, install_command_line;

install_dir = program_path + "\\BFAX\\" + os_sub_dir + "\\install";

install_command_line = String.Format(" -c {0} {1} -1 8192 10 200 128 n \"\"",
    number_of_channels,
    interrupt_line);

verbose_output("Installing driver...");

if (run_console_program(install_dir + "\\install.exe", install_command_line, install_dir) == 0)
	{
	verbose_output("Driver installed successfully");
	return true;
	}
else
	{
	verbose_output("Driver installation failed");
	return false;
	}
}

/// <summary>
/// A nonzero reply from the loaded-check counts as "not loaded" and returns true without any unload
/// request. Only a failed unload of a loaded driver returns false.
/// </summary>
bool unload_driver ()
{
bool return_value = false;
string xml_str;
XmlDocument xml_doc;

verbose_output("Unloading driver...");

xml_str = "<TAGLIST><BT_SETUP_CHECK_DRIVER_LOADED_FUNC/></TAGLIST>";

if (call_bt_xml(xml_str, "CHECK_DRIVER_LOADED", out xml_doc, null) == 0)
	{
	driver_loaded = true;
	
	xml_str = "<TAGLIST><BT_SETUP_UNLOAD_DRIVER_FUNC/></TAGLIST>";

	if (call_bt_xml(xml_str, "UNLOAD_DRIVER", out xml_doc, fb_error) == 0)
		{
		driver_loaded = false;
		verbose_output("Driver unloaded successfully");
		return_value = true;
		}
	else
		verbose_output("{0}\r\nDriver unload failed", fb_error.error_message);
	}
else
	{
	driver_loaded = false;
	verbose_output("BFAX driver not loaded");
	return_value = true;
	}

return return_value;
}

/// <summary>
/// The reverse of unload_driver: a zero reply from the loaded-check means the driver is already
/// running and counts as success without a load request.
/// </summary>
bool load_driver ()
{
bool return_value = false;
string xml_str;
XmlDocument xml_doc;

verbose_output("Loading driver...");

driver_loaded = false;

xml_str = "<TAGLIST><BT_SETUP_CHECK_DRIVER_LOADED_FUNC/></TAGLIST>";
if (call_bt_xml(xml_str, "CHECK_DRIVER_LOADED", out xml_doc, null) != 0)
	{
	xml_str = "<TAGLIST><BT_SETUP_LOAD_DRIVER_FUNC/></TAGLIST>";

	if (call_bt_xml(xml_str, "LOAD_DRIVER", out xml_doc, fb_error) == 0)
		{
		driver_loaded = true;
		verbose_output("Driver loaded successfully");
		return_value = true;
		}
	else
		verbose_output("{0}\r\nDriver load failed", fb_error.error_message);
	}
else
	{
	driver_loaded = true;
	verbose_output("BFAX driver already loaded");
	return_value = true;
	}

return return_value;
}

/// <summary>
/// Finds and tests channels and returns true only if at least one passed with no error or cancel.
/// With check_isa, free ISA ports are written to faxinit.cfg before faxinit.exe runs. The file is
/// then recreated so that only addresses of tested ISA channels remain.
/// </summary>
bool check_enabled_channels ()
{
bool return_value = true;
bool print_to_init_cfg = false;
string make_cmdline_str;
uint channel_number;
uint found_port_address;
string found_board_type_str;
string found_port_address_str;
string xml_str;
XmlDocument xml_doc;
StreamWriter init_cfg_writer = null;

found_an_isa = false;

detected_channel_list = new ArrayList();

verbose_output("Checking channels...");

if (check_isa)
	{
	int isa_loop_index;

	// first, write isa ports to the file in case they are non-standard and 
	// the regular bt_check display detector is going to find the wrong ports
	if (return_value)
		{
		try
			{
			init_cfg_writer = File.CreateText(program_path + "\\BFAX\\faxinit.cfg");
			}
		catch (Exception ex)
			{
			verbose_output("{0}\r\nError creating {1}\\BFAX\\faxinit.cfg", ex.Message, program_path);
			return_value = false;
			}
		}

	if (return_value)
		{
		for (isa_loop_index = 0; isa_loop_index < HARDCODED_PORT_ADDRESS_COUNT; isa_loop_index++)
			{
			if (io_ok_bitmap[isa_loop_index] == true)
				{
				// For example, slot 3 gives 0x10C and writes "addr 10C".
				init_cfg_writer.WriteLine(String.Format("addr {0:X}", isa_loop_index * 4 + 0x100));
				print_to_init_cfg = true;
				}
			
			}
		}

	if (init_cfg_writer != null)
		{
		init_cfg_writer.Close();
		init_cfg_writer = null;
		}
	}

if (return_value)
	{
	make_cmdline_str = " -v ";

	// faxinit.exe gets the config file only if some port was written; otherwise it runs with -n.
	// Its exit code is ignored.
	if (print_to_init_cfg)
		make_cmdline_str += "\"" + program_path + "\\BFAX\\faxinit.cfg\"";
	else
		make_cmdline_str += "-n";

	run_console_program (program_path + "\\BFAX\\" + os_sub_dir + "\\user\\faxinit.exe", make_cmdline_str, null);
	
	if (check_isa)
		{
		// second, write isa ports again to the file so the regular bt_check display detector can find it
		try
			{
			// CreateText truncates, so the free-port list from the first pass is replaced here.
			init_cfg_writer = File.CreateText(program_path + "\\BFAX\\faxinit.cfg");
			}
		catch (Exception ex)
			{
			verbose_output("{0}\r\nError creating {1}\\BFAX\\faxinit.cfg", ex.Message, program_path);
			return_value = false;
			}
		}

	if (return_value)
		{
		channel_number = 0;

		// Channel numbers go up from 0 until a reply has no board type. Any info or test failure,
		// or a cancel, stops the loop with false.
		while (true)
			{
			if (is_cancelled()) {return_value = false; break;}

			verbose_output("Getting channel #{0} information", channel_number);
			
			xml_str = "<TAGLIST><BT_SETUP_GET_CHANNEL_INFO_FUNC>" + 
			    "<BT_SETUP_CHANNEL_NUMBER>" + channel_number + "</BT_SETUP_CHANNEL_NUMBER>" + 
			    "</BT_SETUP_GET_CHANNEL_INFO_FUNC></TAGLIST>";

			if (call_bt_xml(xml_str, "GET_CHANNEL_INFO", out xml_doc, fb_error) == 0)
				{
				found_board_type_str = XML_ITEM.find_and_convert_xml(xml_doc.DocumentElement, "BT_SETUP_BOARD_TYPE_STR");
				if (found_board_type_str == null || found_board_type_str == String.Empty)
					{
					verbose_output("No more channels");
					break;
					}

				// The address arrives as decimal text, the same form the probe requests use; a
				// missing tag gives 0, which falls outside the ISA range.
				if ((found_port_address_str = XML_ITEM.find_and_convert_xml(xml_doc.DocumentElement,"BT_SETUP_PORT_ADDRESS")) != null)
					found_port_address = UInt32.Parse(found_port_address_str);
				else 
					found_port_address = 0;

				verbose_output("Channel #{0} is at port address 0x{1:X} and is a {2}",
				    channel_number,
				    found_port_address,
				    found_board_type_str);

				if (return_value)	
					{ 
					verbose_output("Testing channel #{0}", channel_number);

					xml_str = "<TAGLIST><BT_SETUP_TEST_CHANNEL_FUNC>" + 
					    "<BT_SETUP_CHANNEL_NUMBER>" + channel_number + "</BT_SETUP_CHANNEL_NUMBER>" + 
					    "</BT_SETUP_TEST_CHANNEL_FUNC></TAGLIST>";
					
					if (call_bt_xml(xml_str, "TEST_CHANNEL", out xml_doc, fb_error) == 0)
						{
						// Addresses from 0x100 to 0x400 count as ISA, which later keeps the tried
						// IRQ instead of resetting it to -1.
						if (found_port_address >= 0x100 && found_port_address <= 0x400)
							{
							found_an_isa = true;
							
							if (init_cfg_writer != null)
								init_cfg_writer.WriteLine(String.Format("addr {0:X}", found_port_address));
							}

            			detected_channel_list.Add(new BT_MAN_CHANNEL_INFO(
							    channel_number,
							    found_port_address,
							    found_board_type_str));
						}
					else
						{
						verbose_output("Error testing channel #{0}\r\n{1}", channel_number, fb_error.error_message);
						return_value = false;
						break;
						}
					}
				}
			else
				{
				verbose_output("Error getting channel info for channel #{0}\r\n{1}", channel_number, fb_error.error_message);
				return_value = false;
				break;
				}

			channel_number ++;
			}
		}
		
	if (init_cfg_writer != null)
		{
		init_cfg_writer.Close();
		init_cfg_writer = null;
		}
	}

// A run that finds zero channels is reported as a failure even with no error.
if (return_value && detected_channel_list.Count > 0)
	verbose_output("Channels checked successfully");
else
	{
	verbose_output("Check of channels failed");
	return_value = false;
	}

return return_value;
}

/// <summary>
/// If the file is not found, it looks for the same file name directly under BFAX before asking
/// Windows for the 8.3 form. The buffer holds 256 characters.
/// </summary>
string get_short_path_name (string long_file_path)
{
StringBuilder short_file_path;

short_file_path = new StringBuilder(256);

if (!File.Exists(long_file_path))
	long_file_path = String.Format("{0}\\BFAX\\{1}", program_path, Path.GetFileName(long_file_path));

GetShortPathName(long_file_path, short_file_path, (uint)short_file_path.Capacity);
return short_file_path.ToString();
}

/// <summary>
/// Copies btcall.cfg to btcall.new line by line, replacing each tagged line with
/// "tag&lt;TAB&gt;&lt;TAB&gt;shortpath". It then rotates the files: .old is deleted, .cfg becomes
/// .old, and .new becomes .cfg. Open and create errors are only reported, and the cfg is left as it
/// was.
/// </summary>
void setup_btcall_cfg ()
{
StreamReader btcall_cfg_reader = null;
StreamWriter btcall_cfg_writer = null;
String line_str;
String line_lower_str;
String tag_str;
String prog_path_str;

try 
	{
	try
		{
		btcall_cfg_reader = File.OpenText(String.Format("{0}\\BFAX\\btcall.cfg", program_path));
		}
	catch (Exception ex)
		{
		verbose_output("{0}\r\nError opening {1}\\BFAX\\btcall.cfg", ex.Message, program_path);
		}

	if (btcall_cfg_reader != null)
		{
		try
			{
			btcall_cfg_writer = File.CreateText(String.Format("{0}\\BFAX\\btcall.new", program_path));
			}
		catch (Exception ex)
			{
			verbose_output("{0}\r\nError creating {1}\\BFAX\\btcall.new", ex.Message, program_path);
			}

		if (btcall_cfg_writer != null)
			{
			while ((line_str = btcall_cfg_reader.ReadLine()) != null)
				{
				line_lower_str = line_str.Trim().ToLower();
				
				foreach (string tag_str_tmp in fix_btcall_cfg_path_strings)
					{
					tag_str = tag_str_tmp;
					
					if (line_lower_str.StartsWith(tag_str))
						{
						// The path is taken from the trimmed, lower-cased copy of the line, after
						// the tag text.
						prog_path_str = line_lower_str.Substring(tag_str.Length).Trim();
						line_str = String.Format("{0}\t\t{1}", tag_str, get_short_path_name(prog_path_str));
						break;
						}
					}
					
				btcall_cfg_writer.WriteLine(line_str);
				}
					
			btcall_cfg_writer.Close();
			btcall_cfg_writer = null;

			btcall_cfg_reader.Close();
			btcall_cfg_reader = null;
			
			// Each rotation step ignores its own failure, so a later step still runs if an earlier
			// one fails.
			try
				{
				File.Delete(String.Format("{0}\\BFAX\\btcall.old", program_path));
				}
			catch {}
			try
				{
				File.Move(String.Format("{0}\\BFAX\\btcall.cfg", program_path), String.Format("{0}\\BFAX\\btcall.old", program_path));
				}
			catch {}
			try
				{
				File.Move(String.Format("{0}\\BFAX\\btcall.new", program_path), String.Format("{0}\\BFAX\\btcall.cfg", program_path));
				}
			catch {}
			}
		}
	}
catch (Exception ex)
	{
	verbose_output("Unexpected setup_btcall_cfg exception: {0}", ex.Message);
	}
finally
	{
	if (btcall_cfg_reader != null)
		btcall_cfg_reader.Close();
	if (btcall_cfg_writer != null)
		btcall_cfg_writer.Close();
	}
}

/// <summary>
/// Main detection sequence. Any exception ends it and becomes fb_error. An exception with an empty
/// message marks a cancel, and leaves fb_error null. The finally block unloads the IO_OK driver and
/// uninitializes BT_XML, but only for the steps that succeeded.
/// </summary>
internal override void specific_detect ()
{
string xml_str;
XmlDocument xml_doc;
int min_irq_index;
int max_irq_index;
int irq_index;
bool initialized_bt_xml = false;
bool loaded_io_ok_driver = false;

io_ok_bitmap = new bool[HARDCODED_PORT_ADDRESS_COUNT];

display_xml = true;

try
	{
	program_path = FB_PATH.fb_utils_dir_name;

	verbose_output("Initializing BT_XML...");
	
	// The path is XML-escaped because it is spliced into the request text.
	xml_str = "<TAGLIST><BT_SETUP_INIT_FUNC>" + 
	    "<BT_SETUP_PROGRAM_PATH>"+ System.Security.SecurityElement.Escape(program_path) + "</BT_SETUP_PROGRAM_PATH></BT_SETUP_INIT_FUNC></TAGLIST>";
		
	if (call_bt_xml(xml_str, "INIT", out xml_doc, fb_error) != 0)
		FB_EXCEPTION.throw_fb_exception(fb_error);

	initialized_bt_xml = true;
	
	// Without an OS sub-directory in the reply, the install and faxinit paths use "WINNT".
	if ((os_sub_dir = XML_ITEM.find_and_convert_xml(xml_doc.DocumentElement,"BT_SETUP_OS_SUB_DIR")) == null)
		os_sub_dir = "WINNT";
	
	if (check_isa)
		{
		verbose_output("Loading IO_OK Driver...");
		
		xml_str = "<TAGLIST><BT_SETUP_LOAD_IO_OK_DRIVER_FUNC/></TAGLIST>";
		if (call_bt_xml(xml_str, "LOAD_IO_OK_DRIVER", out xml_doc, fb_error) != 0)
			FB_EXCEPTION.throw_fb_exception(fb_error);
		else
			{
			loaded_io_ok_driver = true;
			
			verbose_output("Checking for IO ports in use...");
			for (uint isa_loop_index = 0; isa_loop_index < HARDCODED_PORT_ADDRESS_COUNT; isa_loop_index++)
				{
				// An empty-message exception is how cancellation reaches the catch below without
				// being reported as an error.
				if (is_cancelled()) 
				   throw new Exception(String.Empty);
				
				xml_str = "<TAGLIST><BT_SETUP_IS_IO_OK_FUNC>" + 
				    "<BT_SETUP_PORT_ADDRESS>" + (0x100 + isa_loop_index * 4) + "</BT_SETUP_PORT_ADDRESS></BT_SETUP_IS_IO_OK_FUNC></TAGLIST>";
				
				display_xml = false;
				if (call_bt_xml(xml_str, "IS_IO_OK", out xml_doc, null) != 0)
					{
					io_ok_bitmap[isa_loop_index] = false;
					}
				else
					{
					io_ok_bitmap[isa_loop_index] = true;
					}
				display_xml = true;
				
				verbose_output("{0:X} {1}", 0x100 + isa_loop_index * 4, io_ok_bitmap[isa_loop_index] == true ? "Free" : "In Use");
				}
			}
			
		// default IRQ for ISA devices is 10
		min_irq_index = 10;
		}
	else
		{
		// default IRQ for PCI only machines is -1
		min_irq_index = -1;
		}

	// IRQs run from min_irq_index up to 15, then wrap to 3.
	max_irq_index = 15;
	irq_index = min_irq_index;

	unload_driver();

	bool uninstall_install_driver;
	
	// This is false both when no driver was loaded and when unloading succeeded; either way the
	// driver is uninstalled and reinstalled for each IRQ tried. Otherwise the driver that is still
	// loaded is used once, as is.
	if (driver_loaded == false)
		{
		/* if there was no driver loaded on entry, uninstall everything */
		uninstall_install_driver = true;
		uninstall_driver();
		}
	else
		{
		/* if there was a driver loaded on entry, just unload it, don't do uninstall/install */
		uninstall_install_driver = false;
		}

   while (!is_cancelled())
  		{
  		if (uninstall_install_driver)
			install_driver((int)HARDCODED_PORT_ADDRESS_COUNT / 2, irq_index);

		if (uninstall_install_driver == false || load_driver())
			{
			if (check_enabled_channels())
				{
				// detected channels so finish, unless it was easy mode and then we have to 
				// account for the fact that isa/pci detection didn't matter when we picked up the channels
				if (found_an_isa == false)
					irq_index = -1;
					
				if (uninstall_install_driver)
   				{
   				unload_driver();
   				uninstall_driver();
  					// Reinstalls with the real channel count, e.g. 2 channels found gives "-c 2
  					// <irq>".
  					install_driver(detected_channel_list.Count, irq_index);
   				}
   			
   			setup_btcall_cfg();
   			
   			verbose_output("Automated install successfull");
   			detect_results = new BT_MAN_DEVICE_DETECT_RESULTS(detected_channel_list);
  				fb_error = null;
  				break;
  				}
  			}
  			
  		// Only the ISA path with a reinstallable driver steps through other IRQs; all others get a
  		// single attempt.
  		if (uninstall_install_driver == false || check_isa == false) break;
  		
  		if (unload_driver() == true)
  		   {
  			uninstall_driver();
  			
  			// increment IRQ IDX and wrap on max
  			do
			{
			// Steps to the next allowed IRQ. For example, from 12 it skips 13 to reach 14, from 15
			// it wraps to 3, and from 7 it skips 8 to reach 9.
			if (++irq_index > max_irq_index)
				irq_index = 3;
			}
		// IRQs 2, 8, & 13 are usually used on PC's, 1, 0, and 2 as well 
		while (irq_index != 3 && irq_index != 4 && irq_index != 5 && irq_index != 6 && irq_index != 7 && irq_index != 9 && irq_index != 10 && irq_index != 11 && irq_index != 12 && irq_index != 14 && irq_index != 15);

		// Arriving back at the starting IRQ means every allowed value failed, so the loop ends
		// with this error.
		if (irq_index == min_irq_index) 
			fb_error = new FB_ERROR("Automated install didn't find any configuration that works");
		else if (min_irq_index == -1)
			min_irq_index = irq_index;
		
		if (irq_index != min_irq_index) 
   			continue;
   		else
  				break;
  		   }
  		else
  		   {
  		   verbose_output("Automated install cant continue because it can not unload driver");
  		   break;
  		   }
  		}
	}
catch (Exception ex)
	{
	// A cancel clears fb_error; any other exception is converted into one.
	if (ex.Message == String.Empty)
		fb_error = null;
	else
		fb_error = DEVICE_SETUP.get_fb_error_from_exception(ex);
	}
finally
	{
	// Cleanup errors are swallowed so they cannot replace the result set above.
	if (loaded_io_ok_driver == true)
		{
      try
      	{
			verbose_output("Unloading IO_OK driver...");
   		xml_str = "<TAGLIST><BT_SETUP_UNLOAD_IO_OK_DRIVER_FUNC/></TAGLIST>";
			call_bt_xml(xml_str, "UNLOAD_IO_OK_DRIVER", out xml_doc, null);
			}
      catch 
      	{}
		}

	if (initialized_bt_xml == true)
		{
      try
      	{
			verbose_output("Uninitializing BT_XML...");
   		xml_str = "<TAGLIST><BT_SETUP_UNINIT_FUNC/></TAGLIST>";
			call_bt_xml(xml_str, "UNINIT", out xml_doc, null);
			}
      catch 
      	{}
      }
	}
}

internal override void specific_cancel ()
{
}

} // end class bt_man_device_setup
} // end namespace talrivia
