/*
 * Supplies the constants, flag enums and sequential-layout structures that the kernel32 imports
 * take and return, so calls use named values instead of raw numbers. OVERLAPPED also builds an
 * unmanaged copy of itself for overlapped pipe calls.
 */
using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
    public class KERNEL32_CONSTANTS
    {
        /// <summary>
        /// This is a static field rather than a const because IntPtr has no constant form.
        /// CreateNamedPipe and CreateFile report failure with this value, not with IntPtr.Zero.
        /// </summary>
        public static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Passing this to WaitForSingleObject waits with no timeout.
        /// </summary>
        public const uint INFINITE = 0xFFFFFFFF;
        public const int NMPWAIT_WAIT_FOREVER = 0x7FFFFFFF;
        public const int NMPWAIT_NOWAIT = 0x00000001;
        public const int NMPWAIT_USE_DEFAULT_WAIT = 0x00000000;
        public const int ERROR_PIPE_CONNECTED = 535;
        public const int ERROR_IO_PENDING = 997;
    }

    /// <summary>
    /// Members are combined with |. For example, set_privilege ORs two of them when opening the LSA
    /// policy.
    /// </summary>
    [Flags]
    public enum ACCESS_TYPES : uint
    {
        FILE_READ_DATA = 0x0001,
        FILE_WRITE_DATA = 0x0002,
        FILE_MAP_READ = 0x0004,
        FILE_WRITE_EA = 0x0010,
        POLICY_LOOKUP_NAMES = 0x0800,
        ALL_ACCESS = 0x000F001F,
        GENERIC_WRITE = 0x40000000,
        GENERIC_READ = 0x80000000
    }

    public enum FILE_VIEW_PROTECT : uint
    {
        READ_WRITE = 0x04
    }

    public enum CREATION_DISPOSITION : uint
    {
        OPEN_EXISTING = 3
    }

    [Flags]
    public enum FILE_FLAGS_AND_ATTRIBUTES : uint
    {
        FILE_FLAG_OVERLAPPED = 0x40000000
    }

    [Flags]
    public enum SHARE_MODE : uint
    {
    }

    [Flags]
    public enum PIPE_TYPE_MODE : uint
    {
        PIPE_WAIT = 0
    }

    [Flags]
    public enum FORMAT_MESSAGE_FLAGS : int
    {
        FORMAT_MESSAGE_FROM_SYSTEM = 0x1000
    }

    /// <summary>
    /// The values match the DWORD that WaitForSingleObject returns, so its result compares directly
    /// against these members.
    /// </summary>
    public enum WAIT_RESULT : uint
    {
        WAIT_OBJECT_0 = 0,
        WAIT_ABANDONED = 0x80,
        WAIT_TIMEOUT = 0x102,
        WAIT_FAILED = 0xFFFFFFFF
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct OSVERSIONINFOEX
    {
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public short wServicePackMajor;
        public short wServicePackMinor;
        public short wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }

	public struct OVERLAPPED
	{
		public IntPtr Internal;
        public IntPtr InternalHigh;
		public UInt32 Offset;
        public UInt32 OffsetHigh;
		public IntPtr hEvent;

		/// <summary>
		/// Builds a zeroed OVERLAPPED with only hEvent set, then has INTEROP_UTIL copy it into
		/// unmanaged memory. The caller gets that pointer back through the ref parameter.
		/// </summary>
		public static void init_and_get_unmanaged_overlapped(IntPtr hEvent, ref IntPtr unmanaged_overlapped)
		{
			OVERLAPPED oa = new OVERLAPPED();
			
			oa.Internal = IntPtr.Zero;
			oa.InternalHigh = IntPtr.Zero;
			oa.Offset = 0;
			oa.OffsetHigh = 0;
			oa.hEvent = hEvent;

			INTEROP_UTIL.alloc_unmanaged_data_and_copy_structure(ref unmanaged_overlapped, oa);
		}
	}
}
