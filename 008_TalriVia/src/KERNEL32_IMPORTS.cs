using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TalriVia
{

    public class KERNEL32_IMPORTS
	{
		// -------------------------------------------------------------------------------
		//  I M P O R T   F U N C T I O N S   F R O M   T H E   K E R N E L  3 2   D L L
		// -------------------------------------------------------------------------------

		// BOOL
		// VerifyVersionInfo(
		//   LPOSVERSIONINFOEXA lpVersionInfo,
		//   DWORD dwTypeMask,
		//   DWORDLONG dwlConditionMask
		// );
        // VOID
        // Provides the Win32 VerifyVersionInfo function.
        // Parameters
        // lpVersionInfo
        // LPOSVERSIONINFOEX structure containing the operating system info that this function compares to the actual system info.
        // dwTypeMask
        // The DWORD to compare to see if the input values match.
        // dwlConditionMask
        // The DWORDLONG containing the compare condition(s) between the input values and SDK values.
        [DllImport("kernel32.dll")]
        public extern static bool VerifyVersionInfo(ref OSVERSIONINFOEX lpVersionInfo,
												    uint dwTypeMask,
												    ulong dwlConditionMask);

		// DWORDLONG
		// VerSetConditionMask(
		//  DWORDLONG dwlConditionMask,
		//  DWORD dwTypeBitMask,
		//  BYTE  dwConditionMask
		// );
        // Parameters
        // dwlConditionMask
        //   The current condition mask to be tested.
        // dwTypeBitMask
        //   An example of a dwTypeBitMask bitmask is OR'ing the VER_MINORVERSION | VER_BUILDNUMBER | VER_PLATFORMID members.
        // dwConditionMask
        //   An example of a dwConditionMask bitmask is OR'ing the VER_LESS_EQUAL | VER_EQUAL constants.
        [DllImport("kernel32.dll")]
        public extern static ulong VerSetConditionMask(ulong dwlConditionMask,
													uint dwTypeBitMask,
													byte dwConditionMask);

		// ------------------
		//  F I L E - M A P
		// ------------------

		// HANDLE
		// CreateFileMapping(
		//   HANDLE hFile,
		//   LPSECURITY_ATTRIBUTES lpAttributes,
		//   DWORD flProtect,
		//   DWORD dwMaximumSizeHigh,
		//   DWORD dwMaximumSizeLow,
		//   LPCTSTR lpName
		// );
        // VOID
        // Creates a named or unnamed file-mapping object for the specified file.
        // Parameters
        // hFile
        // Handle to the file from which to create a mapping object. The file must be opened with an access mode that is compatible with the protection flags specified by the flProtect parameter.
        // lpFileMappingAttributes
        // Pointer to a SECURITY_ATTRIBUTES structure that determines whether a returned handle can be inherited by child processes.
        // flProtect
        // Specifies the page protection of the file mapping object. All mapped views of the object must be compatible with this protection. This parameter can take one of the following FILE_VIEW_PROTECT attributes.
        // dwMaximumSizeHigh
        // High-order 32 bits of the maximum size of the file mapping object.
        // dwMaximumSizeLow
        // Low-order 32 bits of the maximum size of the file mapping object.
        // lpName
        // Pointer to a null-terminated string that specifies the name of the file-mapping object.
        // Returns
        // If the function succeeds, the return value is a handle to the newly created file mapping object.
        // If the function fails, the return value is NULL.
        // If the object exists before the function call, the GetLastError function returns ERROR_ALREADY_EXISTS and the return value is a valid handle to the existing file-mapping object. The security descriptor for the existing object is ignored, and the handle is checked for FILE_MAP_WRITE access.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static IntPtr CreateFileMapping(IntPtr hFile,
													  IntPtr lpAttributes,
													  FILE_VIEW_PROTECT flProtect,
													  uint dwMaximumSizeHigh,
													  uint dwMaximumSizeLow,
													  string lpName);

		// HANDLE
		// OpenFileMapping(
		//   DWORD dwDesiredAccess,
		//   BOOL bInheritHandle,
		//   LPCTSTR lpName
		// );
        // VOID
        // Returns a handle to an existing named file-mapping object.
        // Parameters
        // dwDesiredAccess
        // Access to the file-mapping object. This access is checked against the security descriptor for the file-mapping object. This parameter can specify one or more flags.
        // bInheritHandle
        // If this parameter is TRUE, the returned handle is inherited by processes that are created by the process that calls OpenFile.
        // lpName
        // Pointer to a null-terminated string that specifies the name of the file-mapping object to be opened.
        //
        // Letters in object names may have any combination of upper- and lowercase.
        // Returns
        // If the function succeeds, the return value is a handle to the file-mapping object.
        // If the function fails, the return value is NULL.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static IntPtr OpenFileMapping(ACCESS_TYPES dwDesiredAccess,
													bool bInheritHandle,
													string lpName);

		// LPVOID
		// MapViewOfFile(
		//   HANDLE hFileMappingObject,
		//   DWORD dwDesiredAccess,
		//   DWORD dwFileOffsetHigh,
		//   DWORD dwFileOffsetLow,
		//   DWORD dwNumberOfBytesToMap
		// );
        // VOID
        // Maps a view of a file into the address space of the calling process.
        // Parameters
        // hFileMappingObject
        // Handle to a file mapping object. The CreateFileMapping and OpenFileMapping functions return this handle.
        // dwDesiredAccess
        // Access mode reading/writing to/from the object. You can combine mode flags as needed.
        // dwFileOffsetHigh
        // High-order 32 bits of the file offset where mapping is to begin.
        // dwFileOffsetLow
        // Low-order 32 bits of the file offset where mapping is to begin. The combination of the high and low offsets must specify an offset within the file mapping. They must also match the memory allocation granularity of the system. That is, the offset must be a multiple of the allocation granularity. To obtain the memory allocation granularity of the system, use the GetSystemInfo function, which fills in the members of a SYSTEM_INFO structure.
        // dwNumberOfBytesToMap
        // Number of bytes of a file mapping to map to the view. All bytes must be within the maximum size specified by CreateFileMapping. If this parameter is 0 (zero), the mapping extends from the specified offset to the end of the file mapping.
        // Returns
        // If the function succeeds, the return value is the starting address of the mapped view.
        // If the function fails, the return value is NULL. To get extended error information, call GetLastError.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static IntPtr MapViewOfFile(IntPtr hFileMappingObject,
												  ACCESS_TYPES dwDesiredAccess,
												  uint dwFileOffsetHigh,
												  uint dwFileOffsetLow,
												  uint dwNumberOfBytesToMap);

        // BOOL
        // UnmapViewOfFile(
        //   LPCVOID lpBaseAddress
        // );
        // VOID
        // Causes the system to decrement the view count of the mapping object and remove a mapped view of a file from the address space of a process.
        // Parameters
        // lpBaseAddress
        //   Starting address of the mapped view. The UnmapViewOfFile function must be able to find a mapping object similar to the one previously mapped into the address space for the file. Specify the address that was returned in response to a previous call to the MapViewOfFile or MapViewOfFileEx function.
        // Returns
        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error information, call GetLastError.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool UnmapViewOfFile(IntPtr file_mapping_ptr);

		// ---------
		//  H A N D L E
		// ---------

		// BOOL
		// CloseHandle(
		//   HANDLE hObject
		// );
        // VOID
        // Closes an open object handle.
        // Parameters
        // hObject
        //   Handle to an open object. This parameter can be a pseudo handle or INVALID_HANDLE_VALUE.
        // Returns
        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error information, call GetLastError.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool CloseHandle(IntPtr handle);

		// ---------------------------
		//  E V E N T - S E M A P H O R E S
		// ---------------------------

		// HANDLE
		// CreateEvent(
		//   LPSECURITY_ATTRIBUTES lpEventAttributes,
		//   BOOL bManualReset,
		//   BOOL bInitialState,
		//   LPCTSTR lpName
		// );
        // VOID
        // Creates or opens a named or unnamed event object. 
        // Parameters
        // lpEventAttributes
        // Security attributes of the event object. All objects have default security attributes. The default object creates an event object and gives the event object a handle that is not inherited by any new processes the caller may create.
        // bManualReset
        // TRUE for manual-reset event object. The function creates a manual-reset event object that requires the use of the ResetEvent function to set the event state to nonsignaled. Otherwise, the event object is an auto-reset event object that automatically resets to nonsignaled after a single waiting thread has been released. When multiple threads are waiting for a single event object, SetEvent wakes all the threads that are waiting//      
        // bInitialState
        // Initial state of the event object. If TRUE, state signaled - none signaled
        // Returns
        // must be careful about how this is used due to security descriptor on the IntPtr can only set it once
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public extern static IntPtr CreateEvent(IntPtr lpEventAttributes,
												bool bManualReset,
												bool bInitialState,
												string lpName);

        // HANDLE 
        // OpenEvent( 
        //   DWORD dwDesiredAccess,  // access right 
        //   BOOL bInheritHandle,    // inheritance option 
        //   LPCTSTR lpName          // pointer to event object name 
        // );
        // VOID
        // Opens a named event object.
        // Parameters
        // dwDesiredAccess
        // Access to the event object. This access right is checked against any security descriptor for the object. 
        // bInheritHandle
        // If this parameter is TRUE, the returned handle is inherited by any new processes the caller creates. 
        // lpName
        // Pointer to a null-terminated string that specifies the name of the event object to be opened. The name is limited to MAX_PATH characters. Name comparison is case sensitive. 
        //
        // Windows 95/98/Me: Synchronization object names must follow the standard naming conventions, except that the backslash character (\) cannot be used.
        // Returns
        // If the function succeeds, the return value is a handle to the event object.
        // If the function fails, the return value is NULL.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static IntPtr OpenEvent(ACCESS_TYPES dwDesiredAccess,
											  bool bInheritHandle,
											  string lpName);

        // BOOL
        // SetEvent(
        //   HANDLE hEvent
        // );
        // VOID
        // Sets the specified event object to the signaled state.
        // Parameters
        // hEvent
        // Handle to the event object. The CreateEvent or OpenEvent function returns this handle. 
        // Returns
        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error information, call GetLastError.
        // HANDLE hEvent == mode manual reset - SetEvent to the signaled state until the ResetEvent function is used. == mode There are two modes of events, the Auto reset. In this mode, each time you call SetEvent, only one WaitForSingleObject is returned.  These events are helpful in synchronizing two IO threads so that they don't step on each other. The SetEvent function sets the specified event object to the signaled state. The state of a manual-reset event object remains signaled until it is set explicitly to the nonsignaled state by the ResetEvent function. Any number of waiting threads, or threads that subsequently begin wait operations for the specified event object, can be released while the object's state is signaled.
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public extern static bool SetEvent(IntPtr hEvent);

        // BOOL
        // ResetEvent(
        //   HANDLE hEvent
        // );
        // VOID
        // Sets the state of the specified event object to nonsignaled. 
        // Parameters
        // hEvent
        // Handle to the event object.
        // Returns
        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error information, call GetLastError.
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public extern static bool ResetEvent(IntPtr hEvent);

		// ------------
		//  M U T E X E S
		// ------------

		// HANDLE
		// CreateMutex(
		//   LPSECURITY_ATTRIBUTES lpMutexAttributes,
		//   BOOL bInitialOwner,
		//   LPCTSTR lpName
		// );
        // VOID
        // Creates or opens a named or unnamed mutex object. 
        // Parameters
        // lpMutexAttributes
        // Security attributes of the mutex object.
        // bInitialOwner
        // TRUE if the calling thread is to obtain initial ownership of the mutex object, and FALSE if not. 
        // lpName
        // Pointer to a null-terminated string that specifies the name of the mutex object.
        // Returns
        // If the function succeeds, the return value is an IntPtr to the newly created mutex object.
        // If the function fails, the return value is NULL.
        // If the object exists before the function call, the GetLastError function returns ERROR_ALREADY_EXISTS. In this case, the bInitialOwner parameter must be ignored.
        // must be careful about how this is used due to security descriptor on the IntPtr can only set it once
        // bInitialOwner TRUE INITIAL ownership is extended
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static IntPtr CreateMutex(IntPtr lpMutexAttributes,
												bool bInitialOwner,
												string lpName); 

		// HANDLE
		// OpenMutex(
		//   DWORD dwDesiredAccess, 
		//   BOOL bInheritHandle, 
		//   LPCTSTR lpName
		// );
        // VOID
        // Opens an existing named mutex object.
        // Parameters
        // dwDesiredAccess
        // Access to the mutex object. This access is checked against any security descriptor on the target mutex object.
        // bInheritHandle
        // If this parameter is TRUE, the returned handle is inherited by any child processes the calling process may create.
        // lpName
        // Pointer to a null-terminated string that specifies the name of the mutex object.
        // Returns
        // If the function succeeds, the return value is an IntPtr to the mutex object.
        // If the function fails, the return value is NULL.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static IntPtr OpenMutex(ACCESS_TYPES dwDesiredAccess,
											  bool bInheritHandle,
											  string lpName);

		// BOOL
		// ReleaseMutex(
		//   HANDLE hMutex
		// );
        // VOID
        // Releases ownership of the specified mutex object.
        // Parameters
        // hMutex
        // Handle to the mutex object. The CreateMutex or OpenMutex function returns this handle.
        // Returns
        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error information, call GetLastError. Possible errors include ERROR_NOT_OWNER.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool ReleaseMutex(IntPtr hMutex);

		// ------------------
		//  W A I T   F U N C T I O N S
		// ------------------

		// DWORD
		// WaitForSingleObject(
		//   HANDLE hHandle,
		//   DWORD dwMilliseconds
		// );
        // VOID
        // Waits until the specified object is in the signaled state or the time-out interval elapses.
        // Parameters
        // hHandle
        // Handle to the event object. 
        // dwMilliseconds
        // time-out interval, in milliseconds. If a nonzero value is specified, the function waits until the object is signaled or the interval elapses. If dwMilliseconds is zero, the function does not enter a wait state if the object is not signaled; it always returns immediately. If dwMilliseconds is INFINITE, the function will return only when the object is signaled. 
        // Returns
        // If the function succeeds, the return value indicates the event that caused the function to return. It can be one of the following values.
        // WAIT_ABANDONED - object is a mutex object whose owning thread has not released the mutex before the owning thread terminated. The ownership of the mutex is transfered to the calling thread. 
        // WAIT_OBJECT_0 - The specified object is in the signaled state.
        // WAIT_TIMEOUT - The time-out interval elapsed and the object's state is nonsignaled. 
        // If the function fails, the return value is WAIT_FAILED ((DWORD)0xFFFFFFFF). To get extended error information, call GetLastError. 
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public extern static WAIT_RESULT WaitForSingleObject(
					   IntPtr hHandle,
					   uint dwMilliseconds);

		// ------------------------
		//  N A M E D   P I P E S
		// ------------------------

		// HANDLE
		// CreateNamedPipe(
		//   LPCTSTR lpName,
		//   DWORD dwOpenMode,
		//   DWORD dwPipeMode,
		//   DWORD nMaxInstances,
		//   DWORD nOutBufferSize,
		//   DWORD nInBufferSize,
		//   DWORD nDefaultTimeOut,
		//   SECURITY_ATTRIBUTES security_attrs 
		// );
        // VOID
        // The pipe's mode (type, readmode, and waitmode) of the instance can be (re)set using SetNamedPipeHandleState.
        // Parameters
        // lpName
        // Pointer to a null-terminated string that specifies a unique pipe name for the duplex pipe. 
        // dwOpenMode 
        // Specifies the pipe's open mode, whether the file handle is overlapped or not, file-access, and security access of the named pipe object.
        // dwPipeMode
        // The pipe's mode (type, readmode, and waitmode) of the instance can be (re)set using SetNamedPipeHandleState.
        // nMaxInstances
        // The maximum number of instances that can be created for this pipe. The first instance of the pipe can specify this value. 
        // nOutBufferSize
        // The number of bytes to reserve for the output buffer.
        // nInBufferSize
        // The number of bytes to reserve for the input buffer.
        // nDefaultTimeOut
        // The time-out interval, in milliseconds, to be used with the WaitNamedPipe function. Zero indicates a default time-out of 50 milliseconds. 
        // security_attrs
        // The security attributes to be placed on the named pipe object created by the the CreateNamedPipe function.
        // Returns
        // If the function succeeds, the return value is a handle to the server end of a named pipe instance.
        // If the function fails, the return value is INVALID_HANDLE_VALUE. To get extended error information, call GetLastError. 
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static IntPtr CreateNamedPipe(
            string lpName,
            ACCESS_TYPES dwOpenMode,
            PIPE_TYPE_MODE dwPipeMode,
            int nMaxInstances,
            int nOutBufferSize,
            int nInBufferSize,
            int nDefaultTimeOut,
            ref SECURITY_ATTRIBUTES lpSecurityAttributes);

		// BOOL
		// ConnectNamedPipe(
		//   HANDLE hNamedPipe,
		//   LPOVERLAPPED lpOverlapped
		// );
        // VOID
        // Enables a named pipe server process to wait for a client process to connect to an instance of a named pipe. A client process connects by calling either the CreateFile or CallNamedPipe function. 
        // Parameters
        // hNamedPipe
        // Handle to the instance of the named pipe.
        // lpOverlapped
        // Pointer to an OVERLAPPED structure. If hNamedPipe was opened with FILE_FLAG_OVERLAPPED, lpOverlapped must point to a valid OVERLAPPED structure. If hNamedPipe was opened with FILE_FLAG_OVERLAPPED and lpOverlapped is NULL, the function returns zero and the GetLastError function returns the ERROR_INVALID_PARAMETER error code.
        // If hNamedPipe was not opened with FILE_FLAG_OVERLAPPED, ConnectNamedPipe does not return until a client is connected. The return value is nonzero if a client connects. In this case, the GetLastError function returns the ERROR_PIPE_CONNECTED error code. The return value is zero if an error other than ERROR_PIPE_CONNECTED occurs during the connect operation, and GetLastError returns that error.
        // 
        // If hNamedPipe was opened with FILE_FLAG_OVERLAPPED and lpOverlapped points to an OVERLAPPED structure, the operation returns immediately. If a client is connected when the function is called, the event object is signaled and the functionreturns zero. If a client is not connected when the function is called, there are three possibilities: 
        // 
        // If the OVERLAPPED structure was initialized with a valid event object handle in its hEvent member, the function returns zero, GetLastError returns ERROR_IO_PENDING, and when a client connects, the event object is set to the signaled state.
        // If the OVERLAPPED structure contains a valid event object handle in its hEvent member and ConnectNamedPipe was called by the same process that called the CreatePipe function, when a client does connect, the operating system sends the event object handle to the caller's event object queue. 
        // If the OVERLAPPED structure was initialized with NULL in its hEvent member, then by default, the event handle of the calling process is signaled when a client has connected to the named pipe. This is not recommended, because a server cannot perform multiple asynchronous operations on the named pipe if the event handle of the calling process is signaled every time one of the testable operations completes.
        // To determine when a client has connected, use the GetOverlappedResult function. To cancel the operation in progress, use the CancelIo function. 
        // If ConnectNamedPipe is called after a client has already connected to the server end of a named pipe, the function returns zero with GetLastError returning ERROR_PIPE_CONNECTED. This can happen if you use a loop to create a pipe instance and ConnectNamedPipe to wait for a client. If a client connects after the CreateNamedPipe function but before the ConnectNamedPipe function, the client's connection is not lost; the next call to the ConnectNamedPipe function notes that the client is already connected, so it returns zero with GetLastError returning ERROR_PIPE_CONNECTED. 
        // Windows NT: If a client process references a named pipe after the server process has called CloseHandle to close its connecting pipe handle, but before the server process has called DisconnectNamedPipe, the client process cannot successfully open the named pipe. This increases the probability of failure with a busy system. 

        // Returns
        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error information, call GetLastError.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool ConnectNamedPipe(IntPtr hNamedPipe, IntPtr lpOverlapped);

		// ------------
		//  C R E A T E   F I L E
		// ------------
		// HANDLE
		// CreateFile(
		//   LPCTSTR lpFileName,
		//   DWORD dwDesiredAccess,
		//   DWORD dwShareMode,
		//   LPSECURITY_ATTRIBUTES lpSecurityAttributes,
		//   DWORD dwCreationDisposition,
		//   DWORD dwFlagsAndAttributes,
		//   HANDLE hTemplateFile
		// );
        // VOID
        // 
        // Parameters
        // lpFileName
        // Pointer to a null-terminated string that specifies the name of an object to create or open (file pipe - device). 
        // dwDesiredAccess
        // Specifies the type of access to the object. An application can obtain read access, obtain write access, or obtain read-write access.
        // dwShareMode
        // Set of bit flags that specifies how the object can be shared.
        // lpSecurityAttributes
        // Pointer to a SECURITY_ATTRIBUTES structure that determines whether the returned handle can be inherited by child processes.
        // dwCreationDisposition
        // How to perform if the file base file exist.
        // dwFlagsAndAttributes
        // File attributes
        // hTemplateFile
        // Specify zero for a new file.
        // Returns
        // If the function succeeds, the return value is an open handle to the specified file.
        // If the function fails, the return value is INVALID_HANDLE_VALUE.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static IntPtr CreateFile(string lpFileName,
											   ACCESS_TYPES dwDesiredAccess,
											   SHARE_MODE dwShareMode,
											   IntPtr securityAttrs,
											   CREATION_DISPOSITION dwCreationDisposition,
											   FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes,
											   IntPtr hTemplateFile);

        // BOOL
        // FlushFileBuffers(
        //   HANDLE hFile
        // );
        // VOID
        // Flushes the buffers of a specified file and causes all buffered data to be written to a file.
        // Parameters
        // hFile
        // Handle to an open file. The file handle must have the GENERIC_WRITE access right. Then reader can reconnect.
        // By contrast, when a server application disconnects a pipe and then attempts to write data, the attempt succeeds but the data is discarded.
        // Return Values
        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error information, call GetLastError.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool FlushFileBuffers(IntPtr hFile);

        // BOOL
        // GetOverlappedResult(
        //   HANDLE hFile
        //   LPOVERLAPPED lpOverlapped,
        //   LPDWORD lpNumberOfBytesTransferred,
        //   BOOL bWait
        // );
        // VOID
        //Parameters
        // hFile
        // Handle to the file, named pipe, or communications device. This parameter can be the same file handle opened by the CreateFile function using the FILE_FLAG_OVERLAPPED flag, or one of the socket handles returned by the socket or accept function. 
        // Returns
        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error information, call GetLastError.  
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool GetOverlappedResult(
            IntPtr hFile,
			IntPtr lpOverlapped,
            out int lpNumberOfBytesTransferred,
            bool bWait);

        // VOID
        // Formats a message string. The function requires a message definition as input. The definition can come from a buffer passed into the function. 
        // Parameters
        // dwFlags
        // Formatting options, and how to interpret the lpSource parameter. 
        // lpSource
        // Location of the message definition. The type of this parameter depends upon the settings in the dwFlags parameter.
        // dwMessageId
        // Message identifier for the requested message. This parameter is ignored if dwFlags includes FORMAT_MESSAGE_FROM_STRING. 
        // dwLanguageId
        // Language identifier for the requested message. This parameter is ignored if dwFlags includes FORMAT_MESSAGE_FROM_STRING.
        // If you pass a specific LANGID in this parameter, FormatMessage will return a message for that LANGID only. If the function cannot find a message for that LANGID, it returns ERROR_RESOURCE_LANG_NOT_FOUND.
        // If you pass in zero, FormatMessage will look for a message for LANGIDs in the following order:
        // MAKELANGID(LANG_USER_DEFAULT, SUBLANG_DEFAULT)
        //    Locale-specific message for the current user. 
        // MAKELANGID(LANG_SYSTEM_DEFAULT, SUBLANG_SYS_DEFAULT)
        //    Locale-specific message for the system locale. 
        // MAKELANGID(LANG_NEUTRAL, SUBLANG_DEFAULT)
        //    Language-neutral message.  This identifier is set aside for future use and is not supported in Win2K. 
        // MAKELANGID(LANG_ENGLISH, SUBLANG_DEFAULT)
        //    US English message.
        // If FormatMessage does not locate a message for any of the preceding LANGIDs, it returns any language message string that is present.
        // If that also fails, it returns ERROR_RESOURCE_LANG_NOT_FOUND.  
        // lpBuffer
        // Pointer to a buffer that receives the null-terminated string that specifies the formatted message.
        // nSize
        // If the FORMAT_MESSAGE_ALLOCATE_BUFFER flag is not set, this parameter specifies the maximum number of TCHARs that can be stored in the output buffer. */
        // va_list 
        // Pointer to an array of values that are used as insert values in the formatted message. 
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static int FormatMessage(
            int flags,
            IntPtr source,
            int messageId,
            int languageId,
            IntPtr buffer,
            int size,
            IntPtr arguments);

        // VOID
        // This is a DLL import with StringBuilder rather than IntPtr see bellow. 
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static int FormatMessage(
            FORMAT_MESSAGE_FLAGS flags,
            IntPtr source,
            int messageId,
            int languageId,
            StringBuilder buffer,
            int size,
            IntPtr arguments);

        // DWORD
        // GetPrivateProfileSection(
        //   LPCTSTR lpAppName,
        //   LPTSTR lpReturnedString,
        //   DWORD nSize,
        //   LPCTSTR lpFileName
        // );

        // Parameters
        // lpAppName
        //   Pointer to a null-terminated string specifying the section name in the initialization file.
        // lpReturnedString
        //   Pointer to the buffer that receives the key name and value pairs associated with the named section. The buffer is filled with one or more null-terminated strings; the last string is followed by a second null character.
        // nSize
        //   Number of characters beyond lpReturnedString. The return value will be at most nSize characters.
        // lpFileName
        //   Pointer to a null-terminated string that names the initialization file. If this parameter does not contain a full path to the file, the system searches for the file in the Windows directory.

        // Return Values
        //   If the function succeeds, the return value specifies the number of characters copied to the buffer pointed to by lpReturnedString, not including the terminating null character.
        //   If the buffer pointed to by lpReturnedString is not large enough to hold all of the key name and value pairs associated with the named section, the return value is equal to nSize minus two.
        //   If the function fails, the return value is zero. To get extended error information, call GetLastError.
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, SetLastError = true)]
        public extern static  uint GetPrivateProfileSection(string lpAppName, IntPtr lpReturnedString, uint nSize, string lpFileName);


        // BOOL
        // WritePrivateProfileSection(
        //   LPCTSTR lpAppName,
        //   LPCTSTR lpString,
        //   LPCTSTR lpFileName
        // );

        // Parameters
        // lpAppName
        //   Pointer to a null-terminated string containing the name of the section to which the string will be copied. If the section does not exist, it is created. The name of the section is case-independent; the string can be any combination of uppercase and lowercase letters.
        //   lpString
        //   Pointer to a buffer containing the new key and value pairs. The buffer must in the form:
        // key=string<NULL>
        // key=string<NULL>
        // <NULL>
        // If this parameter is NULL, the entire section, including all entries within the section, is deleted.
        // lpFileName
        //   Pointer to a null-terminated string that names the initialization file. If this parameter does not contain a full path to the file, the system searches for the file in the Windows directory.

        // If the function succeeds, the return value is nonzero.
        // If the function fails, the return value is zero. To get extended error information, call GetLastError.
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, SetLastError = true)]
        public extern static bool WritePrivateProfileSection(string lpAppName, IntPtr lpString, string lpFileName);

        // UINT
        // GetShortPathName(
        //    LPCTSTR lpszLongPath, // address of path to shorten 
        //    LPTSTR lpszShortPath, // address of short path 
        //    DWORD cchBuffer       // size of short-path buffer 
        // );

        // Parameters
        //   lpszLongPath
        //       Points to a null-terminated path to shorten.The path may be short or long, Unicode or ANSI, and must refer to either a file or a directory. In addition, the path may specify a volume.
        //   lpszShortPath
        //       Points to a buffer to store the shortened path.
        //       If the function fails, this buffer is not altered.
        //   cchBuffer
        //       Specifies the size, in TCHARs, of the buffer that stores the shortened path.
        // Return Value
        //   If the function succeeds, the return value is the length, in TCHARs, of the string copied to lpszShortPath, not counting the terminating null character.
        //   If the function fails, the return value is zero.To get extended error information, use the GetLastError function.
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, SetLastError = true)]
        public extern static uint GetShortPathName(string lpszLongPath, IntPtr lpszShortPath, uint cchBuffer);

        // HLOCAL 
        // LocalFree(
        //     HLOCAL hMem
        // );
        // Frees the specified local memory object and invalidates its handle.
        // Parameters
        // hMem
        // Handle to the local memory object. This handle is returned by either the LocalAlloc or LocalReAlloc function. It is not safe to free memory allocated with GlobalAlloc. 
        // If the function succeeds, the return value is NULL.
        // If the function fails, the return value is equal to a handle to the local memory object. To get extended error information, call GetLastError.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static System.IntPtr LocalFree(System.IntPtr hMem);
    }
}
