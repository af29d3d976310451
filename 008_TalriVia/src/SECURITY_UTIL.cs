/*
 * Wraps advapi32 and kernel32 security calls. It can give a kernel object a null DACL, look up an
 * account's SID, add or remove an LSA account right, and merge an ACE into a named object's DACL.
 * Each routine releases the unmanaged buffers and handles it acquires in finally blocks, so they
 * are freed even when throw_security_error or FB_EXCEPTION throws. set_privilege calls OpenPolicy,
 * GetAccountSid and SetPrivilegeOnAccount in that order, because the last call needs both the
 * policy handle and the SID.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;

namespace TalriVia
{
    public class SECURITY_UTIL
    {
        /// <summary>
        /// Evaluated once. On other platforms, set_all_access and
        /// init_security_descriptor_all_access do nothing.
        /// </summary>
        private static bool platform_win32nt = System.Environment.OSVersion.Platform == PlatformID.Win32NT;

		public static void throw_security_error(string function_name, int status)
		{
			// The status is treated as an NTSTATUS and converted to a Win32 code. The system text
			// for that code fills a 1024-character buffer, with language 0 letting FormatMessage
			// choose. One exception then carries the function name, both codes in hex and the
			// text.
			int last_error = ADVAPI32_IMPORTS.LsaNtStatusToWinError(status);
			StringBuilder message_buffer = new StringBuilder(1024);
			KERNEL32_IMPORTS.FormatMessage(
				FORMAT_MESSAGE_FLAGS.FORMAT_MESSAGE_FROM_SYSTEM,
				IntPtr.Zero, last_error,
				0, message_buffer, message_buffer.Capacity,
				IntPtr.Zero);
			FB_EXCEPTION.throw_fb_exception(string.Format("{0} error 0x{1:X} (winerror = 0x{2:X} {3}",function_name, status, last_error, message_buffer.ToString()));
		}

        public static void free_security_descriptor_all_access(ref IntPtr security_descriptor_unmanaged)
        {
            INTEROP_UTIL.free_unmanaged_data(ref security_descriptor_unmanaged);
        }

        /// <summary>
        /// Passing a present-DACL flag with a null DACL pointer yields a descriptor that Windows
        /// treats as granting all access. The result of SetSecurityDescriptorDacl is ignored.
        /// </summary>
        public static void init_security_descriptor_all_access(ref IntPtr security_descriptor_unmanaged)
		{
            if (platform_win32nt)
            {
                // If initialisation fails, the method returns with this buffer still allocated.
                // set_all_access frees it in its finally block.
                INTEROP_UTIL.alloc_unmanaged_data(ref security_descriptor_unmanaged, Marshal.SizeOf(typeof(SECURITY_DESCRIPTOR)));

                // Init a new security descriptor
			    if (!ADVAPI32_IMPORTS.InitializeSecurityDescriptor(security_descriptor_unmanaged, 1)) // SECURITY_DESCRIPTOR_REVISION
                    return;

               // 0 is returned on fail
                ADVAPI32_IMPORTS.SetSecurityDescriptorDacl(security_descriptor_unmanaged, true, IntPtr.Zero, false);
            }
		}

		public static void set_handle_security_descriptor(IntPtr handle, IntPtr security_descriptor_unmanaged)
		{
			ADVAPI32_IMPORTS.SetKernelObjectSecurity(handle, (uint)SECURITY_INFORMATION.DACL_SECURITY_INFORMATION, security_descriptor_unmanaged);
		}

		public static void set_all_access(IntPtr handle)
		{
			if (platform_win32nt)
            {
                IntPtr security_descriptor_unmanaged = IntPtr.Zero;

                // Any exception here only trips a debug assertion, so in a release build the
                // handle keeps its previous security. The descriptor is freed either way.
                try
                {
                    init_security_descriptor_all_access(ref security_descriptor_unmanaged);
                    set_handle_security_descriptor(handle, security_descriptor_unmanaged);
                }
                catch
                {
                    Debug.Assert(false);
                }
                finally
                {
                    SECURITY_UTIL.free_security_descriptor_all_access(ref security_descriptor_unmanaged);
                }
            }
		}

		public static void GetAccountSid(string SystemName, string AccountName, ref System.IntPtr sid)
		{
			System.IntPtr unmanaged_domain_name = System.IntPtr.Zero;
			// These are first guesses: 128 bytes for the SID and 16 characters for the domain. On
			// ERROR_INSUFFICIENT_BUFFER, LookupAccountName writes the required sizes into these
			// variables and the loop retries with them. Any other error throws.
			System.UInt32 store_cb_sid = 128;
			System.UInt32 non_zero_cch_domain_name = 16;

			try
			{
				do
				{
                    INTEROP_UTIL.alloc_unmanaged_data(ref sid, (int)store_cb_sid);
                    // The domain size is counted in characters, so with a 2-byte
                    // SystemDefaultCharSize, 16 characters allocate 32 bytes.
                    INTEROP_UTIL.alloc_unmanaged_data(ref unmanaged_domain_name, (int)non_zero_cch_domain_name * System.Runtime.InteropServices.Marshal.SystemDefaultCharSize);

					SID_NAME_USE use;
					if (ADVAPI32_IMPORTS.LookupAccountName(SystemName, AccountName, sid, ref store_cb_sid, unmanaged_domain_name, ref non_zero_cch_domain_name, out use))
						break;
					else if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() != (int)WIN32_ERROR.ERROR_INSUFFICIENT_BUFFER)
                        FB_EXCEPTION.throw_fb_win32_last_error_exception("LookupAccountName");
				}
				while (true);
			}
			catch (System.Exception e)
			{
                // The SID buffer is released before rethrowing. The domain buffer is only scratch
                // and is freed on every path.
                INTEROP_UTIL.free_unmanaged_data(ref sid);
				throw e;
			}
			finally
			{
                INTEROP_UTIL.free_unmanaged_data(ref unmanaged_domain_name);
            }

		}

		public static int SetPrivilegeOnAccount(System.IntPtr PolicyHandle, System.IntPtr AccountSid, string PrivilegeName, bool bEnable)
		{
			LSA_UNICODE_STRING se_privilege;

			// One right is passed (count 1). The false argument to LsaRemoveAccountRights removes
			// just this right, not all of the account's rights.
			se_privilege = new LSA_UNICODE_STRING(PrivilegeName);

			if (bEnable)
				return ADVAPI32_IMPORTS.LsaAddAccountRights(PolicyHandle, AccountSid, se_privilege, 1);
			else
				return ADVAPI32_IMPORTS.LsaRemoveAccountRights(PolicyHandle, AccountSid, false, se_privilege, 1);
		}

		public static int OpenPolicy(string ServerName, ACCESS_TYPES DesiredAccess, out System.IntPtr PolicyHandle)
		{
			LSA_OBJECT_ATTRIBUTES oa;
			oa = new LSA_OBJECT_ATTRIBUTES();

			LSA_UNICODE_STRING system_name;
			// A null server name becomes a null LSA_UNICODE_STRING, which targets the local
			// system. The object attributes stay zero-initialised.
			if (ServerName != null)
				system_name = new LSA_UNICODE_STRING(ServerName);
			else
				system_name = null;

			return ADVAPI32_IMPORTS.LsaOpenPolicy(system_name, ref oa, DesiredAccess, out PolicyHandle);
		}

		public static void set_privilege(string account_name, string privilege_name, bool enable)
		{
			System.IntPtr policy_handle = System.IntPtr.Zero;
			bool success_opening_policy = false;
			System.IntPtr account_sid = System.IntPtr.Zero;

			try
			{
				int status;
				if ((status = SECURITY_UTIL.OpenPolicy(null, ACCESS_TYPES.FILE_WRITE_EA | ACCESS_TYPES.POLICY_LOOKUP_NAMES, out policy_handle)) != 0)
					throw_security_error("OpenPolicy", status);
				// Set only after a successful open, so LsaClose runs just for a handle that was
				// actually obtained.
				success_opening_policy = true;

				SECURITY_UTIL.GetAccountSid(null, account_name, ref account_sid);

                if ((status = SECURITY_UTIL.SetPrivilegeOnAccount(policy_handle, account_sid, privilege_name, enable)) != 0)
					throw_security_error("SetPrivilegeOnAccount", status);
			}
			finally
			{
                INTEROP_UTIL.free_unmanaged_data(ref account_sid);
				if (success_opening_policy)
					ADVAPI32_IMPORTS.LsaClose(policy_handle);
			}
		}

		public static void set_object_security(string object_name, string trustee_name, SE_OBJECT_TYPE object_type, ACCESS_MODE access_mode, ACCESS_TYPES access_types, ACE_FLAGS ace_flags)
		{
			EXPLICIT_ACCESS ea;
			ea = new EXPLICIT_ACCESS();
			

			System.IntPtr acl = System.IntPtr.Zero;
			System.IntPtr new_aclp = System.IntPtr.Zero;
			System.IntPtr sec_descp = System.IntPtr.Zero;

			try
			{
				int status;
				IntPtr ignore = IntPtr.Zero;
				// The DACL is read, one ACE for the trustee is merged into it by SetEntriesInAcl,
				// and the merged copy is written back. acl points inside sec_descp, so only
				// new_aclp and sec_descp are passed to LocalFree.
				if ((status = (int)ADVAPI32_IMPORTS.GetNamedSecurityInfo(object_name, object_type, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION, out ignore, out ignore, out acl, out ignore, out sec_descp)) != 0)
					throw_security_error("GetNamedSecurityInfo", status);

				ADVAPI32_IMPORTS.BuildExplicitAccessWithName(ref ea, trustee_name, access_types, access_mode, (byte)ace_flags);

				if ((status = ADVAPI32_IMPORTS.SetEntriesInAcl(1, ref ea, acl, out new_aclp)) != 0)
					throw_security_error("SetEntriesInAcl", status);
				
				if ((status = ADVAPI32_IMPORTS.SetNamedSecurityInfo(object_name, object_type, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION, System.IntPtr.Zero, System.IntPtr.Zero, new_aclp, System.IntPtr.Zero)) != 0)
					throw_security_error("SetNamedSecurityInfo", status);
			}
			finally
			{
				if (new_aclp != System.IntPtr.Zero)
					KERNEL32_IMPORTS.LocalFree(new_aclp);
				if (sec_descp != System.IntPtr.Zero)
					KERNEL32_IMPORTS.LocalFree(sec_descp);
			}
		}
    }
}
