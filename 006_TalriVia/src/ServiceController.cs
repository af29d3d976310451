namespace TalriVia
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Principal;
	using System.ComponentModel;
	using System.IO;
	using System.ServiceProcess;
	using System.Threading;

	/*
	https://learn.microsoft.com/en-us/windows/win32/services/service-security-and-access-rights
	Service Security and Access Rights
	Each service has a discretionary access control list (DACL) that controls which user accounts can access the service. 
	The security descriptor specifies which users and groups have permission to call specific service functions. 
	For example, the security descriptor might allow the members of the Power Users group to start and stop the service but not delete it. 
	For more information, see Service Security and Access Rights. For more information about security descriptors and access control, see File Security and Access Rights.
	*/
	
	internal class Win32SCManager
	{
		private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;

		private const uint SERVICE_CONFIG_DELAYED_AUTO_START_INFO = 3;

		// For more information, see https://learn.microsoft.com/en-us/windows/win32/api/winsvc/nf-winsvc-changeserviceconfiga
		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern UIntPtr OpenSCManager(string machineName, string databaseName, ServiceAccessRights desiredAccess);
		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CloseServiceHandle(UIntPtr hSCObject);
		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool DeleteService(UIntPtr hSCObject);
		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern UIntPtr OpenService(UIntPtr hSCManager, string serviceName, ServiceAccessRights desiredAccess);
		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool ChangeServiceConfig(UIntPtr hService, uint dwServiceType, ServiceStartType dwStartType, uint dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);
		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern UIntPtr CreateService(UIntPtr hService, string lpServiceName, string lpDisplayName, ServiceAccessRights desiredAccess, ServiceControlType dwServiceType, ServiceStartType dwStartType, ServiceError dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);
		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool QueryServiceConfig(UIntPtr hService, ref QUERY_SERVICE_CONFIG lpServiceConfig, int cbBufSize, ref uint pcbBytesNeeded);
		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool ChangeServiceConfig2(UIntPtr hService, uint dwInfoLevel, ref SERVICE_DELAYED_AUTO_START_INFO lpInfo);

		public int m_last_error_num;
		public string m_last_error_str;

		// Set the "Start Type" of an existing service.
		// Returns "false" on error.
		// On error:
		//   m_last_error_num =  0 indicates success.
		//   m_last_error_num = -1 indicates an exception.
		//   m_last_error_num is some other value to indicate a Windows error.
		//   m_last_error_str contains the error message.
		// Actual permissions error code sometimes returned: m_last_error_num = 1273.
		// For more information, see https://learn.microsoft.com/en-us/windows/win32/api/winsvc/nf-winsvc-changeserviceconfiga
		public bool cfg_service(string service_internal_name, ServiceStartType start_type)
		{
			// Starts at -1 so that any path that skips setting it reports failure.
			m_last_error_num = -1;
			m_last_error_str = String.Empty;

			try
			{	// Get a handle to the SCM database.
				UIntPtr schSCManager = OpenSCManager(null,			// local computer
													 null,			// db is SERVICES_ACTIVE_DATABASE
													 ServiceAccessRights.AllAccess);		// full access rights

				if (schSCManager == UIntPtr.Zero)
				{
					m_last_error_num = GetLastError();
				}
				else
				{
					// Get a handle to the service.
					UIntPtr schService = OpenService(schSCManager,		// SCM database 
													 service_internal_name,			// name of service 
													 ServiceAccessRights.AllAccess);	// need all access

					if (schService == UIntPtr.Zero)
					{
						m_last_error_num = GetLastError();
					}
					else
					{
						// Change the service configuration.
						if (!ChangeServiceConfig(
							schService,			// handle of service
							SERVICE_NO_CHANGE,  // service type: no change
							start_type,			// service start type: as specified
							SERVICE_NO_CHANGE,  // error control: no change
							null,				// binary path: no change
							null,				// group order: unspecified
							IntPtr.Zero,        // tag id: unspecified
							null,				// dependencies
							null,				// account name
							null,				// password
							null))               // display name: no change
						{
							m_last_error_num = GetLastError();
						}
						else
						{
							m_last_error_num = 0;
						}
						// Handles are closed innermost first, and only those that were opened.
						CloseServiceHandle(schService);
					}
					CloseServiceHandle(schSCManager);
				}
				// Windows error codes become readable text here; -1 from an exception keeps
				// e.Message instead.
				if (m_last_error_num != 0)
				{
					m_last_error_str = new Win32Exception(m_last_error_num).Message;
				}
			}
			catch (Exception e)
			{
				m_last_error_num = -1;
				m_last_error_str = e.Message;
			}
			return m_last_error_num == 0;
		}

		// Create a new service, or update the definition of an existing one.
		// Returns "false" on error.
		// On error:
		//   m_last_error_num =  0 indicates success.
		//   m_last_error_num = -1 indicates an exception.
		//   m_last_error_num is some other value to indicate a Windows error.
		//   m_last_error_str contains the error message.
		// Actual permissions error code sometimes returned: m_last_error_num = 1273.
		// "domain" is typically ".\" or "NT AUTHORITY\".
		// "svc_start" may be AutoStart, DemandStart or Disabled.
		// Servicename is the internal name; display_name is what shows up in the Services console.
		// For more information, see https://learn.microsoft.com/en-us/windows/win32/api/winsvc/nf-winsvc-changeserviceconfiga
		public bool create_service(string service_executable, string service_internal_name, string service_display_name, ServiceStartType svc_start, string domain_and_user, string password)
		{
			// Starts at 0, unlike cfg_service, so success depends on every failing branch setting
			// an error.
			m_last_error_num = 0;
			m_last_error_str = String.Empty;

			try
			{	if (!File.Exists(service_executable))
				{
					m_last_error_num = 2;
					m_last_error_str = "File not found: " + service_executable;
					return false;
				}

				UIntPtr schSCManager = OpenSCManager(null,			// local computer
												     null,			// db is SERVICES_ACTIVE_DATABASE
												     ServiceAccessRights.AllAccess);			// full access rights

				if (schSCManager == UIntPtr.Zero)
				{
					m_last_error_num = GetLastError();
				}
				else
				{
					bool config_worked;
					bool delete_worked;
					
					delete_worked =
					config_worked = false;

					UIntPtr schService = OpenService(schSCManager,		// SCM database 
									 service_internal_name,			// name of service 
									 ServiceAccessRights.AllAccess);	// need all access

					// A nonzero handle means the service already exists and is reconfigured in
					// place; otherwise it falls through to CreateService.
					if (schService != UIntPtr.Zero)
					{
						// The 1 passed for error control is the same value as ServiceError.Normal.
						if (!(config_worked = ChangeServiceConfig(schService,
													(uint)ServiceControlType.Win32OwnProcess,
													svc_start,
													1,
													service_executable,
													null,
													IntPtr.Zero,
													null,
													domain_and_user,
													password,
													service_display_name)))
						{	// If the service already exists and we can't configure it fully,
							// we must delete it, then recreate it
							DeleteService(schService);
							// This flag is set even when DeleteService fails, because its result
							// is not checked; it only decides whether to wait.
							delete_worked = true;
						}
						CloseServiceHandle(schService);
					}

					CloseServiceHandle(schSCManager);

					// Reached when the service did not exist or reconfiguring it failed; both
					// cases create it.
					if (!config_worked)
					{	// See if the service must be deleted first
						//  * DeleteService does not immediately delete a Service from the Services Console, so
						//    we aren't pumping Windows messages, so we have to sleep to wait for the delete to
						//    propagate thru the system.  If we didn't, there are several seconds in
						//    which a CreateService() would fail with a generic ERROR_FILE_NOT_FOUND
						//    since both Create/DeleteService are asynchronous (!!!?!?!?).
						if (delete_worked)
							Thread.Sleep(3000);

						// The manager handle was closed above, so a fresh one is opened for the
						// create.
						schSCManager = OpenSCManager(null,			// local computer
												 	 null,			// db is SERVICES_ACTIVE_DATABASE
												     ServiceAccessRights.AllAccess);		// full access rights

						if (schSCManager == UIntPtr.Zero)
						{
							m_last_error_num = GetLastError();
						}
						else
						{
							schService = CreateService(schSCManager,     // handle to SCM database
								service_internal_name,                   // name of services
								service_display_name,                    // service name to display
								ServiceAccessRights.AllAccess,           // desired access
								Win32SCManager.ServiceControlType.Win32OwnProcess,   // service type
								svc_start,                                           // start type
								Win32SCManager.ServiceError.Normal,                  // error control type
								service_executable,                      // service's binary
								null,                                    // no load ordering group
								IntPtr.Zero,                             // no tag identifier
								null,                                    // dependencies
								domain_and_user,                         // account name
								password);                               // password

							if (schService == UIntPtr.Zero)
							{
								m_last_error_num = GetLastError();
							}
							else
							{
								CloseServiceHandle(schService);
							}

							CloseServiceHandle(schSCManager);
						}
					}
				}

				// If CreateService fails the error is kept, and a deleted service is not restored.
				if (m_last_error_num != 0)
				{
					m_last_error_str = new Win32Exception(m_last_error_num).Message;
				}
			}
			catch (Exception e)
			{
				m_last_error_num = -1;
				m_last_error_str = e.Message;
			}
			return m_last_error_num == 0;
		}

		// Allows a service to run standalone, but the service does finite duration operations,
		// since the service will not respond to normal Stop/Shutdown messages.
		// For example test modes will display a test configuration and GUI, or they may simply
		// produce an operational test (text-ish?) and then exit silently.
		public bool test_service(string service_internal_name, string[] args)
		{
			m_last_error_num = 0;
			m_last_error_str = String.Empty;

			try
			{	ServiceController sc = new ServiceController(service_internal_name);
				sc.Start(args);
				sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
				sc.Stop();
				sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
			}
			catch (Exception e)
			{
				m_last_error_num = -1;
				Exception ie = e.InnerException;
				if (ie != null)
					m_last_error_str = ie.Message;
				else
					m_last_error_str = e.Message;
				return false;
			}
			return true;
		}

		public bool delete_service(string service_internal_name)
		{
			m_last_error_num = 0;
			m_last_error_str = String.Empty;

			try
			{	// Get a handle to the SCM database.
				UIntPtr schSCManager = OpenSCManager(null,			// local computer
											         null,			// db is SERVICES_ACTIVE_DATABASE
											         ServiceAccessRights.AllAccess);			// full access rights

				if (schSCManager == UIntPtr.Zero)
				{
					m_last_error_num = GetLastError();
				}
				else
				{
					UIntPtr schService = OpenService(schSCManager,			// SCM database 
										             service_internal_name,				// name of service 
										             ServiceAccessRights.AllAccess);		// need all access

					if (schService == UIntPtr.Zero)
					{
						m_last_error_num = GetLastError();
					}
					else
					{
						// DeleteService's result is ignored, so a refused delete still reports
						// success. Deletion may also finish only after all handles close.
						DeleteService(schService);
						CloseServiceHandle(schService);
					}
					CloseServiceHandle(schSCManager);
				}
				if (m_last_error_num != 0)
				{
					m_last_error_str = new Win32Exception(m_last_error_num).Message;
				}
			}
			catch (Exception e)
			{
				m_last_error_num = -1;
				m_last_error_str = e.Message;
			}
			return m_last_error_num == 0;
		}

        // Calls Marshal.GetLastWin32Error() rather than Win32ErrorNative.GetLastWin32Error()
        // so we don't do a a demand for UnmanagedCode permission, which isn't available 
        // during a shutdown.  Using Marshal.GetLastWin32Error() also reduces the amount
        // of stack space that's required.
        private static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

    /// <summary>
    /// The trailing 4096 bytes give QueryServiceConfig room for the strings it writes after the
    /// fixed fields.
    /// </summary>
    private struct QUERY_SERVICE_CONFIG
    {
        public ServiceControlType dwServiceType;
        public ServiceStartType dwStartType;
        public ServiceError dwErrorControl;
        public string lpBinaryPathName;
        public string lpLoadOrderGroup;
        public uint dwTagId;
        public string lpDependencies;
        public string lpServiceStartName;
        public string lpDisplayName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] padding;
    }

    private struct SERVICE_DELAYED_AUTO_START_INFO
    {
        public bool fDelayedAutostart;
    }

		/// <summary>
		/// AllAccess includes StandardRightsRequired plus every manager right, so callers need
		/// administrator rights. Error 1273 or access denied can result otherwise.
		/// </summary>
		private enum ServiceAccessRights : uint
		{
			// standard access rights:
			StandardRightsRequired = 0xF0000,

			// service manager specific access rights:
			Connect = 0x0001,
			CreateService = 0x0002,
			EnumerateService = 0x0004,
			Lock = 0x0008,
			QueryLockStatus = 0x0010,
			ModifyBootConfig = 0x0020,
			AllAccess = 0xF003F,
		}

		private enum ServiceControlType : uint
		{
			Win32OwnProcess = 0x00000010,
			Win32ShareProcess = 0x00000020,
			KernelDriver = 0x00000001,
			FileSystemDriver = 0x00000002,
			InteractiveProcess = 0x00000100,
		}

		// error control
		private enum ServiceError : uint
		{
			Ignore = 0x0,
			Normal = 0x1,
			Severe = 0x2,
			Critical = 0x3,
		}

		// start type
		public enum ServiceStartType : uint
		{
			BootStart = 0x0,
			SystemStart = 0x1,
			AutoStart = 0x2,
			DemandStart = 0x3,
			Disabled = 0x4,
		}
	}
}
