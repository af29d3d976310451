/*
 * Unit tests for the plug-in fax port base class and its debug output: cloning ports from a
 * template, reading device settings from the registry, and writing SHOW lines to a per-device
 * file. TEST_PLUGIN_FAX overrides the fax_comm members with empty bodies, so a PLUGIN_FAX can be
 * built with no fax I/O. The registry test writes and reads its key in a second application domain
 * and passes the results back as out parameters of a MarshalByRefObject call.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// A PLUGIN_FAX port with no fax I/O, as the plug-ins derive their ports from it.
	/// </summary>
	public class TEST_PLUGIN_FAX : PLUGIN_FAX
	{
		public override uint fax_comm_open(IntPtr fax_comm_ptr) { return 0; }
		public override void fax_comm_close() { }
		public override void fax_comm_reset() { }
		public override void fax_comm_set_auto_answer_mode() { }
		public override void fax_comm_dial(bool dont_use_dial_prefix) { }
		public override void fax_comm_manual_receive() { }
		public override void fax_comm_put_read_image_ptr(uint count_to_put) { }
		public override void fax_comm_put_write_image_ptr(uint count_to_put) { }
		public override void fax_comm_next_receive_transfer_page() { }
		public override void fax_comm_end_send_transfer_page(bool more_pages_to_follow, uint page_line_count) { }
	}

	public class FaxLibTests
	{
		static string new_temp_dir()
		{
			// A GUID in the name keeps repeated or parallel runs from sharing a folder.
			string dir = Path.Combine(Path.GetTempPath(), "FaxLibTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void Ports_cloned_from_a_template_get_their_own_FAX_DEVICE()
		{
			TEST_PLUGIN_FAX template = new TEST_PLUGIN_FAX();
			// Values set on the template must reach each clone, while names set on one clone must
			// reach neither the template nor the other clone.
			template.fax_device.fax_device_name = "TEMPLATE";
			template.fax_device.allowed_send_image_types = FAX_IMAGE_TYPES.T4_1D | FAX_IMAGE_TYPES.T4_2D;
			template.io_buffer_size = 4096;

			// clone_publics must give each clone its own FAX_DEVICE. If they shared one, the
			// second name would overwrite the first, which NotSame and the two name asserts catch.
			TEST_PLUGIN_FAX port1 = (TEST_PLUGIN_FAX)Utils.clone_publics(template);
			TEST_PLUGIN_FAX port2 = (TEST_PLUGIN_FAX)Utils.clone_publics(template);
			port1.fax_device.fax_device_name = "DFPI_0001";
			port2.fax_device.fax_device_name = "DFPI_0002";

			Assert.NotSame(port1.fax_device, port2.fax_device);
			Assert.Equal("DFPI_0001", port1.fax_device.fax_device_name);
			Assert.Equal("DFPI_0002", port2.fax_device.fax_device_name);
			Assert.Equal("TEMPLATE", template.fax_device.fax_device_name);
			Assert.Equal(FAX_IMAGE_TYPES.T4_1D | FAX_IMAGE_TYPES.T4_2D, port2.fax_device.allowed_send_image_types);
			Assert.Equal(4096, port2.io_buffer_size);
		}

		/// <summary>
		/// Runs PLUGIN_FAX.read_device_registry on a key under HKLM\Software\TalriVia. It runs in its
		/// own application domain: Mono reads MONO_REGISTRY_PATH once per domain.
		/// </summary>
		public class DEVICE_REGISTRY_RUN : MarshalByRefObject
		{
			public void run(out uint mode, out uint rings, out uint io_buffer_size, out uint show_mode, out string csid,
			                out uint send_transfer_types, out uint send_image_types, out uint receive_image_types)
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TalriVia\test_plugin"))
				{
					// The values mix forms: a comma list of mode names, a DWORD for rings, a hex
					// string for the buffer size, lists split by commas or bars, and an unknown
					// name, bogus.
					key.SetValue("mode", "fax_in, fax_out");
					key.SetValue("rings_before_answer", 3);
					key.SetValue("io_buffer_size", "0x4000");
					key.SetValue("debug_show_output", "none");
					key.SetValue("csid", "555 0100");
					key.SetValue("allowed_send_transfer_types", "image,bogus");
					key.SetValue("allowed_send_image_types", "gray|color");
					key.SetValue("allowed_receive_transfer_types", "uncompressed_fixed");
					key.SetValue("allowed_receive_image_types", "gray|color");
				}
				TEST_PLUGIN_FAX plugin_fax = new TEST_PLUGIN_FAX();
				// Preset so the test can see that an unknown name leaves this value alone.
				plugin_fax.fax_device.allowed_send_transfer_types = FAX_TRANSFER_TYPES.T30;
				// The key is read back through Utils' base key rather than the key just written,
				// so the written path must match the one the plug-in reads.
				using (RegistryKey base_key = Utils.open_registry_base_path_key(false))
				using (RegistryKey key = base_key.OpenSubKey("test_plugin"))
					plugin_fax.read_device_registry(key);
				// Enums are cast to uint before they cross back to the calling domain.
				mode = (uint)plugin_fax.fax_device.mode;
				rings = plugin_fax.fax_device.rings_before_answer;
				io_buffer_size = plugin_fax.io_buffer_size;
				show_mode = (uint)plugin_fax.show_mode;
				csid = plugin_fax.fax_device.default_csid;
				send_transfer_types = (uint)plugin_fax.fax_device.allowed_send_transfer_types;
				send_image_types = (uint)plugin_fax.fax_device.allowed_send_image_types;
				receive_image_types = (uint)plugin_fax.fax_device.allowed_receive_image_types;
			}
		}

		[Fact]
		public void Device_registry_names_numbers_and_masks_are_read_and_image_types_follow_transfer_types()
		{
			// MONO_REGISTRY_PATH is set before the domain is created and restored after it
			// unloads, so the new domain's registry lives under reg_dir.
			string reg_dir = Path.Combine(new_temp_dir(), "registry");
			string old_reg_path = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			uint mode, rings, io_buffer_size, show_mode, send_transfer_types, send_image_types, receive_image_types;
			string csid;

			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", reg_dir);
			AppDomainSetup setup = new AppDomainSetup();
			// The test assembly's folder, so the new domain can load this assembly to create
			// DEVICE_REGISTRY_RUN.
			setup.ApplicationBase = Path.GetDirectoryName(typeof(FaxLibTests).Assembly.Location);
			AppDomain domain = AppDomain.CreateDomain("FaxLibTests.DeviceRegistry", null, setup);
			try
			{
				DEVICE_REGISTRY_RUN run = (DEVICE_REGISTRY_RUN)domain.CreateInstanceAndUnwrap(typeof(DEVICE_REGISTRY_RUN).Assembly.FullName, typeof(DEVICE_REGISTRY_RUN).FullName);
				run.run(out mode, out rings, out io_buffer_size, out show_mode, out csid, out send_transfer_types, out send_image_types, out receive_image_types);
			}
			finally
			{
				// Runs even if run throws, and puts back the old value so later tests see the
				// process's registry path.
				AppDomain.Unload(domain);
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", old_reg_path);
			}

			// The written key appears in lower case as folders under reg_dir.
			Assert.True(Directory.Exists(Path.Combine(reg_dir, "LocalMachine/software/talrivia/test_plugin")));
			Assert.Equal((uint)(FAX_DEVICE_MODE.FAX_IN | FAX_DEVICE_MODE.FAX_OUT), mode);
			Assert.Equal(3u, rings);
			// The string "0x4000" is read as the number 16384.
			Assert.Equal(0x4000u, io_buffer_size);
			Assert.Equal((uint)SHOW_TYPE_AND_MODE.SHOW_OUTPUT_TYPE_NONE, show_mode);
			Assert.Equal("555 0100", csid);
			// An unknown name keeps the old setting.
			Assert.Equal((uint)FAX_TRANSFER_TYPES.T30, send_transfer_types);
			// With image transfer allowed the gray and color types stay; without it they go. MMR is always added.
			Assert.Equal((uint)(FAX_IMAGE_TYPES.GRAY_MASK | FAX_IMAGE_TYPES.COLOR_MASK | FAX_IMAGE_TYPES.BILEVEL_MMR_MASK), send_image_types);
			// Receive transfer types were set to uncompressed_fixed without image, so gray and
			// color are dropped and only MMR remains.
			Assert.Equal((uint)FAX_IMAGE_TYPES.BILEVEL_MMR_MASK, receive_image_types);
		}

		[Fact]
		public void SHOW_writes_lines_to_the_device_file_and_a_borrowed_handle_is_not_closed()
		{
			string dir = new_temp_dir();
			FAX_DEVICE fax_device = new FAX_DEVICE();
			fax_device.fax_device_name = "DFPI_0001";

			SHOW show = new SHOW();
			// Opening to a file stores the handle in fax_device.show_ring3_handle, where a second
			// SHOW can borrow it.
			show.open(SHOW_TYPE_AND_MODE.SHOW_OUTPUT_TYPE_FILE, 0, dir, 0, fax_device);
			Assert.NotEqual(IntPtr.Zero, fax_device.show_ring3_handle);
			show.write_line("debug for {0}", fax_device.fax_device_name);
			// line_write starts with a line break, so after write_line's own newline it leaves an
			// empty line. write then appends to the current line, giving "\ndial 5550100".
			show.line_write("dial");
			show.write(" 5550100");

			SHOW borrowed = new SHOW();
			// open(fax_device) takes the handle from show_ring3_handle. Its close must leave the
			// file open, since the owner's later write_line still reaches the file.
			borrowed.open(fax_device);
			borrowed.line_write("from the session");
			borrowed.close();
			show.write_line(" done");
			show.close();
			// Only the owner's close clears show_handle.
			Assert.Equal(IntPtr.Zero, show.show_handle);

			// The file is named after the device, with .dbg, in dir.
			Assert.Equal("debug for DFPI_0001\n\ndial 5550100\nfrom the session done\n",
			             File.ReadAllText(Path.Combine(dir, "DFPI_0001.dbg")));
		}
	}
}
