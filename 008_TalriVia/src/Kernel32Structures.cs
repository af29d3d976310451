using System;

namespace TalriVia
{
    public class KERNEL32_CONSTANTS
    {
        public static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        public const uint INFINITE = 0xFFFFFFFF;
        public const int NMPWAIT_WAIT_FOREVER = 0x7FFFFFFF;
        public const int NMPWAIT_NOWAIT = 0x00000001;
        public const int NMPWAIT_USE_DEFAULT_WAIT = 0x00000000;
    }

	public struct OVERLAPPED
	{
		public IntPtr Internal;
        public IntPtr InternalHigh;
		public UInt32 Offset;
        public UInt32 OffsetHigh;
		public IntPtr hEvent;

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
