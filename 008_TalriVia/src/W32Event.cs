using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
	/// <summary>
	/// Win32 API functions, library Kernel32.dll
	/// This functions are not part of the .NET libraries.
	/// I couldn't find a .NET or Monotouch equivalent,
	/// so added it here.
	/// </summary>
	public class W32Event
	{
		/// <summary>
		/// Defined in $\Program Files\Microsoft SDKs\Windows\v7.0a\Include\WinError.h
		/// error: the object already exists
		/// </summary>
		public const int ERROR_ALREADY_EXISTS = 183;

		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/ms886652.aspx#createevents_create_event 
		/// If the named event object existed before the function call, the function
		/// returns a handle to the existing object and GetLastError returns ERROR_ALREADY_EXISTS.
		/// Defined in $\Program Files\Microsoft SDKs\Windows\v7.0a\Include\WinError.h
		/// <code>
		///	MessageFLAGS Flags;
		///	Flags = (uint) W32Event.CreateEvent(false,false,EventName);
		///	if (Flags != 0 && W32Event.GetLastError() == W32Event.ERROR_ALREADY_EXISTS)
		///	{
		///		runLockStream.Close();
		///			W32Event.CloseHandle((uint) Flags);
		///	}
		/// </code>
		/// </summary>
		/// <param name="ManualReset">Use false </param>
		public static UInt32 CreateEvent(bool ManualReset,
			bool InitialState,
			string Name)
		{
			// Passing 0 for attributes means default security and a handle that cannot be
			// inherited.
			return Win32Event.CreateEvent(
				0, 
				ManualReset? 1 : 0, 
				InitialState? 1 : 0,
				Name);
		}

		public static int GetLastError()
		{
			//http://msdn.microsoft.com/en-us/library/system.runtime.interopservices.marshal.getlasterror.aspx
			// If this function is called and the error has not been changed
			// the retval is 0 == "NO_ERROR" This is not documented in
			// the Win32 API or by Microsoft
			return Marshal.GetLastWin32Error();
		}

		public static UInt32 CloseHandle(UInt32 Handle)
		{
			return Win32Event.CloseHandle(Handle);
		}

		public static UInt16 SetEvent(UInt32 Handle)
		{
			return Win32Event.SetEvent(Handle);
		}

		public static UInt32 WaitForSingleObject(uint Handle, uint Milliseconds)
		{
			return Win32Event.WaitForSingleObject(Handle, Milliseconds);
		}

		public static UInt32 OpenEvent(EVENT_FLASGS DesiredAccess,
			bool InheritHandle,
			string Name)
		{
			return Win32Event.OpenEvent(
				(uint) DesiredAccess,
				InheritHandle ? 1 : 0,
				Name);
		}


		/// <summary>
		/// Defined in $\Program Files\Microsoft SDKs\Windows\v7.0a\Include\WinNT.h
		/// </summary>
		public enum EVENT_FLASGS
		{
			/// <summary>
			/// These are access-mask bits; EVENT_ALL_ACCESS combines STANDARD_RIGHTS_REQUIRED,
			/// SYNCHRONIZE and the event-specific bits.
			/// </summary>
			STANDARD_RIGHTS_REQUIRED = 983040,
			SYNCHRONIZE = 1048576,
			EVENT_MODIFY_STATE = 2,
			EVENT_ALL_ACCESS = 2031619,
		}

		public class Win32Event
		{
			/// <summary>
			/// Handles are declared as 32-bit UInt32, so they will not fit in a 64-bit process.
			/// </summary>
			[DllImport("kernel32.dll",
				 CharSet = CharSet.Auto, SetLastError=true)]
			public static extern UInt32 CreateEvent(
				int lpEventAttributes, 
				int bManualReset, 
				int bInitialState, 
				string lpName);

			[DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
			public static extern ushort CloseHandle(UInt32 Handle);

			[DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
			public static extern UInt32 WaitForSingleObject(
				uint hHandle, 
				uint dwMilliseconds);

			[DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
			public static extern UInt16 SetEvent(
				uint hEvent);

			[DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
			public static extern UInt32 OpenEvent(
				uint dwDesiredAccess,
				int bInheritHandle,
				string lpName);
		}

	}
}
