/*
 * Wraps a named Windows file mapping used as shared memory for text. create makes the mapping and
 * claims a "_created_mutex" so that only one thread owns creation, while open attaches to an
 * existing mapping by name. Both take the named "_mutex" through lock_file and keep it on success,
 * so the caller must call unlock_file afterwards. The view starts with a 4-byte uint length
 * (file_size) followed by string data, and write and read both move the shared file_offset, which
 * map_view_of_file resets to 0. close releases the lock, unmaps the view, closes the handle and
 * releases the creation mutex; the finalizer calls it too.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace TalriVia
{
    public class FB_SHARED_MEMORY
    {
        /// <summary>
        /// A value of zero means no mapping is held, which close checks before calling CloseHandle.
        /// </summary>
        IntPtr   file_mapping_handle = IntPtr.Zero;
        IntPtr   file_mapping_ptr = IntPtr.Zero;

        /// <summary>
        /// Held for the instance's lifetime, so a later create with the same name on a different
        /// thread finds it owned and fails.
        /// </summary>
        public Mutex create_mutex;
        public Mutex mutex;
        /// <summary>
        /// Byte position within the data area, counted from just past the 4-byte length header.
        /// </summary>
        public uint file_offset;

        ~FB_SHARED_MEMORY()
        {
            close();
        }

        /// <summary>
        /// Nesting depth of lock_file calls. For example, lock, lock, unlock leaves the mutex held
        /// until one more unlock_file.
        /// </summary>
        uint lock_count = 0;

        /// <summary>
        /// Layout matching the Win32 structure filled by VirtualQuery; only RegionSize is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MEMORY_BASIC_INFORMATION
        {
            public IntPtr BaseAddress;
            public IntPtr AllocationBase;
            public uint AllocationProtect;
            public IntPtr RegionSize;
            public uint State;
            public uint Protect;
            public uint Type;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern UIntPtr VirtualQuery( IntPtr lpAddress,
            out MEMORY_BASIC_INFORMATION lpBuffer, UIntPtr dwLength );

        /// <summary>
        /// Size of the region at the view's base as reported by VirtualQuery, page-rounded; write
        /// uses it as its upper bound.
        /// </summary>
        long view_size = 0;

        /// <summary>
        /// Maps the whole mapping (offset 0, length 0) and then asks VirtualQuery how large the
        /// mapped region is.
        /// </summary>
        void map_view_of_file( ACCESS_TYPES file_mapping_access )
        {
            file_offset = 0;

            if ( ( file_mapping_ptr = KERNEL32_IMPORTS.MapViewOfFile(
                file_mapping_handle, file_mapping_access, 0, 0, 0 ) )
                == IntPtr.Zero ) {
                FB_EXCEPTION.throw_fb_win32_last_error_exception("MapViewOfFile");
            }

            MEMORY_BASIC_INFORMATION mbi;
            if ( VirtualQuery( file_mapping_ptr, out mbi,
                (UIntPtr)(uint)Marshal.SizeOf(typeof(MEMORY_BASIC_INFORMATION)) ) == UIntPtr.Zero ) {
                FB_EXCEPTION.throw_fb_win32_last_error_exception("VirtualQuery");
            }
            view_size = mbi.RegionSize.ToInt64();
        }

        /// <summary>
        /// Passes 0 as the high size word, so maximum_size_low alone gives the mapping size, which
        /// stays below 4 GiB.
        /// </summary>
        public void create( int existing_win32_file_handle,
            string shared_memory_name, FILE_VIEW_PROTECT flProtect,
            ACCESS_TYPES file_mapping_access, uint maximum_size_low )
        {
            create_mutex = new Mutex(false, shared_memory_name + "_created_mutex");
            // Zero timeout: this returns at once instead of waiting for another owner to finish.
            if ( ! create_mutex.WaitOne( 0, false ) ) {
                FB_EXCEPTION.throw_fb_exception(
                    shared_memory_name + " already created");
            }
            
            mutex = new Mutex(false, shared_memory_name + "_mutex");

            lock_file();
            try {
                if ( ( file_mapping_handle = KERNEL32_IMPORTS.CreateFileMapping(
                (IntPtr)existing_win32_file_handle,IntPtr.Zero,
                    flProtect,
                   0, maximum_size_low, shared_memory_name ) )
                    == IntPtr.Zero ) {
                    FB_EXCEPTION.throw_fb_win32_last_error_exception("CreateFileMapping");
                }

                SECURITY_UTIL.set_all_access(file_mapping_handle);
                SECURITY_UTIL.set_all_access(mutex.Handle);

                map_view_of_file( file_mapping_access );
            } catch( Exception fb_e ) {
                // close drops lock_count to 0 and releases the data mutex and creation mutex
                // before rethrowing.
                close();
                unlock_file();
                throw fb_e;
            }
        }

        /// <summary>
        /// Does not touch create_mutex, so close on an opened instance only unmaps and releases the
        /// data mutex.
        /// </summary>
        public void open( string shared_memory_name, ACCESS_TYPES file_mapping_access )
        {
            mutex = new Mutex(false, shared_memory_name + "_mutex");

            lock_file();
            try {
                if ( ( file_mapping_handle = KERNEL32_IMPORTS.OpenFileMapping(
                    file_mapping_access,
                    false, shared_memory_name ) )
                    == IntPtr.Zero ) {
                    FB_EXCEPTION.throw_fb_win32_last_error_exception("OpenFileMapping");
                }

                map_view_of_file( file_mapping_access );
            } catch( Exception fb_e ) {
                unlock_file();
                throw fb_e;
            }
        }

        public void lock_file()
        {
            // Only the outermost call waits, and it waits without a timeout.
            if ( ++lock_count == 1 )
                mutex.WaitOne();
        }

        public void unlock_file()
        {
            // Guards against unlocking without a lock, so lock_count never wraps below zero.
            if ( lock_count > 0 ) {
                if ( --lock_count == 0 ) {
                    try {
                        // Errors such as releasing from a thread that does not own the mutex are
                        // ignored.
                        mutex.ReleaseMutex();
                    } catch {
                    }
                }
            }
        }

        /// <summary>
        /// Reads the uint header at offset 0 of the view. It tracks the highest data byte written,
        /// not the mapping size.
        /// </summary>
        public uint
        file_size
        {
            get {
                return (uint)Marshal.ReadInt32(file_mapping_ptr);
            }
            set {
                Marshal.WriteInt32( file_mapping_ptr, (int)value );
            }
        }

        /// <summary>
        /// Writes each character and then a terminating zero, as a 2-byte UTF-16 unit or a single
        /// byte truncated from the char. For example, "ab" in byte mode fills data bytes 0–2, and
        /// file_offset goes from 0 to 3.
        /// </summary>
        public void write( string string_to_write ,bool do_unicode )
        {
            uint increment;

            if ( do_unicode ) {
                increment = 2;
            } else {
                increment = 1;
            }

            char dest_char;

            for ( int source_indx = 0; source_indx <= string_to_write.Length; source_indx++ ) {
                if ( source_indx == string_to_write.Length ) {
                    dest_char = '\0';
                } else {
                    dest_char = string_to_write[source_indx];
                }

                // Checked before each store, counting the 4-byte header, so characters written
                // before the throw stay in the view.
                if ( Marshal.SizeOf(typeof(uint)) + (long)file_offset + increment > view_size ) {
                    FB_EXCEPTION.throw_fb_exception("write exceeds shared memory size");
                }

                if ( do_unicode ) {
                    Marshal.WriteInt16( file_mapping_ptr,
                        Marshal.SizeOf(typeof(uint)) + (int)file_offset,
                        (Int16)dest_char );
                } else {
                    Marshal.WriteByte( file_mapping_ptr,
                        Marshal.SizeOf(typeof(uint)) + (int)file_offset,
                        (byte)dest_char );
                }
                
                // file_size only grows, so writing a shorter string over earlier data keeps the
                // old length.
                if ( ( file_offset += increment ) > file_size ) {
                    file_size = file_offset;
                }
            }
        }

        /// <summary>
        /// Collects characters from file_offset until a zero or file_size, and consumes the zero.
        /// For example, after "ab" and "c" are written in byte mode and file_offset is reset to 0,
        /// two reads return "ab" (offset 3) and then "c" (offset 5).
        /// </summary>
        public string read( bool do_unicode )
        {
            ushort dest_char;

            System.Text.StringBuilder str = new System.Text.StringBuilder( );

            while ( file_offset < file_size ) {
                if ( do_unicode ) {
                    dest_char = (ushort)Marshal.ReadInt16( file_mapping_ptr,
                        Marshal.SizeOf(typeof(uint)) + (int)file_offset );
                    file_offset += 2;
                } else {
                    dest_char = Marshal.ReadByte( file_mapping_ptr,
                        Marshal.SizeOf(typeof(uint)) + (int)file_offset );

                    file_offset++;
                }
                
                if ( dest_char == 0 )
                    break;

                str.Append( (char)dest_char );
            }

            return str.ToString();
        }

        public void close()
        {
            // Forces a single unlock_file to release the mutex whatever the nesting depth.
            if ( lock_count > 0 )
                lock_count = 1;
            unlock_file();

            if ( file_mapping_ptr != IntPtr.Zero ) {
                KERNEL32_IMPORTS.UnmapViewOfFile( file_mapping_ptr );
                file_mapping_ptr = IntPtr.Zero;
            }

            if ( file_mapping_handle != IntPtr.Zero ) {
                KERNEL32_IMPORTS.CloseHandle( file_mapping_handle );
                file_mapping_handle = IntPtr.Zero;
            }

            if ( create_mutex != null ) {
                try {
                    create_mutex.ReleaseMutex();
                } catch {
                }
                create_mutex = null;
            }
        }


    }
}
