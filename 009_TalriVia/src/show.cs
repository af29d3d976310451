using System;
using System.IO;

using TalriVia;

namespace TalriVia
{
    /// <summary>
    /// Standard show class for TalriVia. 
    /// DLL's and applications should use this to debug/diagnostic output.
    /// </summary>
    public class SHOW
    {
        /// <summary>
        /// Handle to the native show channel; zero means closed, and every write method then does
        /// nothing. It may be shared with a FAX_DEVICE, so it is only closed here when this
        /// instance opened it.
        /// </summary>
        public IntPtr show_handle = IntPtr.Zero;

        /// <summary>
        /// True only after open() created the handle itself; open(FAX_DEVICE) clears it so close()
        /// leaves a borrowed handle alone.
        /// </summary>
        private bool opened_show_handle = false;

        /// <summary>
        /// Write 
        /// </summary>
        /// <param name="str">The string/message to write.</param>
        public void write(string str)
        {
            if (show_handle != IntPtr.Zero)
                SHOW_IMPORTS.SHOW_STRING(show_handle, str);
        }

        /// <summary>
        /// Write 
        /// </summary>
        public void write(string format_str, params object[] args)
        {
            if (show_handle != IntPtr.Zero)
                write(String.Format(format_str, args));
        }

        /// <summary>
        /// Writes the contents across an entire line so partial lines can be written with the 
        /// <code>
        /// write(String)
        /// </code>
        /// or 
        /// <code>
        /// write(format_str, [args])
        /// </code>
        /// functions.
        /// </summary>
        /// <param name="str">The string/message to write.</param>
        public void line_write(string str)
        {
            if (show_handle != IntPtr.Zero)
            {
                // The start/end multi-call pair keeps the line break and text together as one
                // output unit.
                SHOW_IMPORTS.SHOW_START_MULTI_CALL_OUTPUT(show_handle);
                // Line break comes first, so the text starts a fresh line and stays open for later
                // write() calls to extend.
                SHOW_IMPORTS.SHOW_CR_LF(show_handle);
                SHOW_IMPORTS.SHOW_STRING(show_handle, str);
                SHOW_IMPORTS.SHOW_END_MULTI_CALL_OUTPUT(show_handle);
            }
        }

        /// <summary>
        /// Writes the contents across an entire line so partial lines can be written with the 
        /// <code>
        /// write(String)
        /// </code>
        /// or 
        /// <code>
        /// write(format_str, [args])
        /// </code>
        /// functions.
        /// </summary>
        public void line_write(string format_str, params object[] args)
        {
            if (show_handle != IntPtr.Zero)
                line_write(String.Format(format_str, args));
        }

        /// <summary>
        /// Writes a line after writing all the other partial lines. This will BEGIN a line after the already
        /// buffered partial line.
        /// </summary>
        /// <param name="str">The string/message to write.</param>
        public void write_line(string str)
        {
            if (show_handle != IntPtr.Zero)
            {
                SHOW_IMPORTS.SHOW_START_MULTI_CALL_OUTPUT(show_handle);
                // Text comes before the line break, so it finishes any partial line already
                // written and the next output starts on a new line.
                SHOW_IMPORTS.SHOW_STRING(show_handle, str);
                SHOW_IMPORTS.SHOW_CR_LF(show_handle);
                SHOW_IMPORTS.SHOW_END_MULTI_CALL_OUTPUT(show_handle);
            }
        }

        /// <summary>
        /// Writes a line after writing all the other partial lines. This will BEGIN a line after the already
        /// buffered partial line.
        /// </summary>
        public void write_line(string format_str, params object[] args)
        {
            if (show_handle != IntPtr.Zero)
                write_line(String.Format(format_str, args));
        }

        /// <summary>
        /// Serialize an opaque object class given using reflection.
        /// </summary>
        public void line_write_object(string message_str, object object_to_write, Type serialize_from_object_type)
        {
            if (show_handle == IntPtr.Zero)
                return;

            // A null message_str gives serialized object text only, with no header line.
            line_write(STRING_SERIALIZER.serialize_object_to_string(message_str, object_to_write, serialize_from_object_type));
        }


        public void line_write_object(object object_to_write, Type serialize_from_object_type)
        {
            if (show_handle == IntPtr.Zero)
                return;
            line_write_object(null, object_to_write, serialize_from_object_type);
        }

        public void line_write_object(string message_str, object object_to_write)
        {
            if (show_handle == IntPtr.Zero)
                return;

            // GetType() on a null object throws NullReferenceException; callers must pass a
            // non-null object to this overload.
            line_write_object(message_str, object_to_write, object_to_write.GetType());
        }

        public void line_write_object(object object_to_write)
        {
            if (show_handle == IntPtr.Zero)
                return;

            line_write_object(null, object_to_write, object_to_write.GetType());
        }

        /// <summary>
        /// Change the mode to add a date, time header, or had wait.
        /// </summary>
        public void change_mode(SHOW_TYPE_AND_MODE show_type_and_mode)
        {
            if (show_handle != IntPtr.Zero)
                SHOW_IMPORTS.SHOW_CHANGE_MODE(show_handle, show_type_and_mode);
        }

        public void close()
        {
            // Borrowed handles stay open and keep their value, so a later write still goes to the
            // device's channel.
            if (show_handle != IntPtr.Zero && opened_show_handle) // if not opened that others can use it.
            {
                SHOW_IMPORTS.SHOW_CLOSE(show_handle);
                show_handle = IntPtr.Zero;
            }
        }

        public void open(FAX_DEVICE fax_device)
        {
            opened_show_handle = false;
            // Borrows the device's handle without owning it; a zero handle here leaves this
            // instance silent.
            show_handle = fax_device.show_ring3_handle;
        }

        public void open(SHOW_TYPE_AND_MODE show_type_and_mode, UInt32 ring3_buffer_size, string file_path, string default_file_name, string console_title, UInt32 console_scroll_back_buffer_size)
        {
            // SHOW_OUTPUT_TYPE_NONE equals the whole type mask (15), so asking for no output opens
            // nothing and the handle keeps its old value.
            if ((show_type_and_mode & SHOW_TYPE_AND_MODE.SHOW_OUTPUT_TYPE_MASK) != SHOW_TYPE_AND_MODE.SHOW_OUTPUT_TYPE_MASK)
            {
                UInt32 lret;
                // The current directory is changed below for the native open and restored in
                // finally, even when the open throws.
                string orig_dir = Directory.GetCurrentDirectory();
                try
                {
                    SHOW_OUTPUT_FILE_PARAMS show_file_params = new SHOW_OUTPUT_FILE_PARAMS();
                    SHOW_OUTPUT_CONSOLE_PARAMS show_console_params = new SHOW_OUTPUT_CONSOLE_PARAMS();

                    if (file_path != null)
                    {
                        // A blank or whitespace-only path counts as no path, so no capture file is
                        // requested for console output.
                        file_path = file_path.Trim();
                        if (file_path != String.Empty)
                        {
                            show_file_params.file_name_ptr = file_path;
                            show_console_params.mode |= SHOW_OUTPUT_CONSOLE_MODE.OPEN_CAPTURE_FILE_MASK;
                        }
                    }
                    show_console_params.console_title = console_title;
                    show_console_params.buffer_size = console_scroll_back_buffer_size;

                    // The native open runs with fb_utils_dir_name as the current directory; it
                    // affects the whole process until restored.
                    Directory.SetCurrentDirectory(FB_PATH.fb_utils_dir_name);

                    if (show_file_params.file_name_ptr != String.Empty)
                    {
                        // A path naming an existing directory gets default_file_name appended,
                        // e.g. "logs" plus "fax1.dbg" gives "logs\fax1.dbg".
                        if (Directory.Exists(show_file_params.file_name_ptr)) // if dir is set then user default_file_name
                            show_file_params.file_name_ptr = Path.Combine(show_file_params.file_name_ptr, default_file_name);
                    }
                    else
                    {
                        // With no path, the file name defaults to default_file_name inside
                        // fb_utils_dir_name.
                        show_file_params.file_name_ptr = Path.Combine(FB_PATH.fb_utils_dir_name, default_file_name);
                    }

                    // Console type is 0 in the low four bits; file and logger types take the
                    // branch below and pass the file params directly.
                    if ((show_type_and_mode & SHOW_TYPE_AND_MODE.SHOW_OUTPUT_TYPE_MASK) == 0) // console mode
                    {
                        try
                        {
                            if ((show_console_params.mode & SHOW_OUTPUT_CONSOLE_MODE.OPEN_CAPTURE_FILE_MASK) != 0)
                                INTEROP_UTIL.alloc_unmanaged_data_and_copy_structure(ref show_console_params.sofp_ptr, show_file_params);

                            if ((lret = SHOW_IMPORTS.SHOW_OPEN(show_type_and_mode, show_console_params, out show_handle, ring3_buffer_size, IntPtr.Zero, 0, IntPtr.Zero, 256, IntPtr.Zero)) != 0)
                                FB_EXCEPTION.throw_fb_exception(new FB_ERROR(lret));
                        }
                        finally
                        {
                            // Runs whether or not the open failed, so the unmanaged copy is
                            // released on both paths.
                            INTEROP_UTIL.free_unmanaged_data(ref show_console_params.sofp_ptr);
                        }
                    }
                    else
                    {
                        if ((lret = SHOW_IMPORTS.SHOW_OPEN(show_type_and_mode, show_file_params, out show_handle, ring3_buffer_size, IntPtr.Zero, 0, IntPtr.Zero, 256, IntPtr.Zero)) != 0)
                            FB_EXCEPTION.throw_fb_exception(new FB_ERROR(lret));
                    }
                    // Set only after a successful native open, since a failed open throws first.
                    opened_show_handle = true;
                }
                finally
                {
                    try
                    {
                        // Failure to restore the directory is swallowed so it cannot hide an
                        // exception from the open.
                        Directory.SetCurrentDirectory(orig_dir);
                    }
                    catch
                    {}
                }
            }
        }


        /// <summary>
        /// Opens a show channel for the fax device, using "<i>device name</i>.dbg" as the
        /// default file name and the device name as the console title, and stores the
        /// handle in the fax device.
        /// </summary>
        public void open(SHOW_TYPE_AND_MODE show_type_and_mode, UInt32 ring3_buffer_size, string file_path, UInt32 console_scroll_back_buffer_size, FAX_DEVICE fax_device)
        {
            // Open up the show channel for this program (who's ever has loaded this class library's code).
            open(show_type_and_mode, ring3_buffer_size, file_path, fax_device.fax_device_name + ".dbg", fax_device.fax_device_name, console_scroll_back_buffer_size);
            // Stores the handle in the device so other SHOW instances can borrow it with
            // open(FAX_DEVICE). When the type is NONE it copies the unchanged handle.
            fax_device.show_ring3_handle = show_handle;
        }
    }
}
