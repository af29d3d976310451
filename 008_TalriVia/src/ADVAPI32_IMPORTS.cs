/*
 * P/Invoke declarations for advapi32 security calls, with the structures and enums they marshal.
 * They cover LSA policy handles and account rights, SID lookup, security descriptors, and DACLs on
 * named and kernel objects. The methods are thin imports, so buffer sizing, freeing returned
 * memory and closing handles are left to the callers.
 */
using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
	internal class ADVAPI32_IMPORTS
	{
		/// <summary>
		/// The Lsa* functions here return NTSTATUS values, and this call turns one into a Win32
		/// error code.
		/// </summary>
		[DllImport("advapi32.dll")]
		public extern static int LsaNtStatusToWinError(int status);

		[DllImport("advapi32.dll", SetLastError = true)]
		public extern static bool InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, uint dwRevision);

		[DllImport("advapi32.dll", SetLastError = true)]
		public extern static bool SetSecurityDescriptorDacl(IntPtr pSecurityDescriptor, bool bDaclPresent, IntPtr pDacl, bool bDaclDefaulted);

		[DllImport("advapi32.dll", SetLastError = true)]
		public extern static bool SetKernelObjectSecurity(IntPtr Handle, uint SecurityInformation, IntPtr SecurityDescriptor);

		/// <summary>
		/// Called first with null buffers and zero sizes, it fails with ERROR_INSUFFICIENT_BUFFER
		/// (122) and sets both counts to the sizes needed.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public extern static bool LookupAccountName(string lpSystemName, string lpAccountName, IntPtr Sid, ref uint cbSid, IntPtr ReferencedDomainName, ref uint cchReferencedDomainName, out SID_NAME_USE peUse);

		[DllImport("advapi32.dll", SetLastError = true)]
		public extern static int LsaAddAccountRights(IntPtr PolicyHandle, IntPtr AccountSid, LSA_UNICODE_STRING UserRights, int CountOfRights);

		[DllImport("advapi32.dll", SetLastError = true)]
		public extern static int LsaRemoveAccountRights(IntPtr PolicyHandle, IntPtr AccountSid, bool AllRights, LSA_UNICODE_STRING UserRights, int CountOfRights);

		[DllImport("advapi32.dll", SetLastError = true)]
		public extern static int LsaOpenPolicy(LSA_UNICODE_STRING SystemName, ref LSA_OBJECT_ATTRIBUTES ObjectAttributes, ACCESS_TYPES DesiredAccess, out IntPtr PolicyHandle);

		[DllImport("advapi32.dll")]
		public extern static int LsaClose(IntPtr PolicyHandle);

		/// <summary>
		/// Returns a Win32 error code, 0 on success; the descriptor it hands back is released with
		/// LocalFree.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		public extern static uint GetNamedSecurityInfo(string pObjectName, SE_OBJECT_TYPE ObjectType, SECURITY_INFORMATION SecurityInfo, out IntPtr pSidOwner, out IntPtr pSidGroup, out IntPtr pDacl, out IntPtr pSacl, out IntPtr pSecurityDescriptor);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		public extern static void BuildExplicitAccessWithName(ref EXPLICIT_ACCESS pExplicitAccess, string pTrusteeName, ACCESS_TYPES AccessPermissions, ACCESS_MODE AccessMode, byte Inheritance);

		/// <summary>
		/// The new ACL is allocated by the system and is freed with LocalFree.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		public extern static int SetEntriesInAcl(uint cCountOfExplicitEntries, ref EXPLICIT_ACCESS pListOfExplicitEntries, IntPtr OldAcl, out IntPtr NewAcl);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		public extern static int SetNamedSecurityInfo(string pObjectName, SE_OBJECT_TYPE ObjectType, SECURITY_INFORMATION SecurityInfo, IntPtr psidOwner, IntPtr psidGroup, IntPtr pDacl, IntPtr pSacl);
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SECURITY_DESCRIPTOR
	{
		public byte Revision;
		public byte Sbz1;
		public ushort Control;
		public IntPtr Owner;
		public IntPtr Group;
		public IntPtr Sacl;
		public IntPtr Dacl;
	}

	/// <summary>
	/// The value 4 selects the DACL part of a descriptor.
	/// </summary>
	[Flags]
	public enum SECURITY_INFORMATION : uint
	{
		DACL_SECURITY_INFORMATION = 4
	}

	public enum WIN32_ERROR : int
	{
		ERROR_INSUFFICIENT_BUFFER = 122
	}

	public enum SE_OBJECT_TYPE
	{
	}

	public enum ACCESS_MODE
	{
	}

	[Flags]
	public enum ACE_FLAGS : byte
	{
	}

	/// <summary>
	/// Declared as a class rather than a struct, so passing it by value gives the native side a
	/// pointer to the structure, which is what the LSA calls take.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public class LSA_UNICODE_STRING
	{
		public ushort Length;
		public ushort MaximumLength;
		public string Buffer;

		public LSA_UNICODE_STRING(string s)
		{
			Buffer = s;
			// Lengths are byte counts: "abc" gives a Length of 6 and a MaximumLength of 8. Because
			// both fields are 16-bit, strings over 32766 chars do not fit, and a null string
			// throws here.
			Length = (ushort)(s.Length * UnicodeEncodingSize);
			MaximumLength = (ushort)(Length + UnicodeEncodingSize);
		}

		const int UnicodeEncodingSize = 2;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct LSA_OBJECT_ATTRIBUTES
	{
		public int Length;
		public IntPtr RootDirectory;
		public IntPtr ObjectName;
		public uint Attributes;
		public IntPtr SecurityDescriptor;
		public IntPtr SecurityQualityOfService;
	}

	/// <summary>
	/// The fields of the TRUSTEE structure are laid out inline after the access fields, as in the
	/// native struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct EXPLICIT_ACCESS
	{
		public uint grfAccessPermissions;
		public ACCESS_MODE grfAccessMode;
		public uint grfInheritance;
		public IntPtr pMultipleTrustee;
		public int MultipleTrusteeOperation;
		public int TrusteeForm;
		public int TrusteeType;
		public IntPtr ptstrName;
	}

	/// <summary>
	/// Numbering starts at 1, matching the native enumeration.
	/// </summary>
	internal enum SID_NAME_USE : uint
	{
		SidTypeUser = 1,
		SidTypeGroup,
		SidTypeDomain,
		SidTypeAlias,
		SidTypeWellKnownGroup,
		SidTypeDeletedAccount,
		SidTypeInvalid,
		SidTypeUnknown,
		SidTypeComputer,
	};
}
