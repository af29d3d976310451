/*
 * Wraps the Windows SSPI calls for the server side of an authentication handshake. A caller first
 * runs acquire_credentials_handle for a package, which opens inbound credentials and records the
 * package's maximum token size. It then passes each client token to accept_security_context and
 * sends back any bytes returned, until the method reports completion. With a context in place,
 * impersonate_security_context or get_user_info can use it, and free_security_support_provider
 * releases the token, context and credentials. Credential and context handles live in HGlobal
 * blocks owned by the instance, and boolean flags record whether the native side holds them open;
 * buffer descriptors are built and torn down within each call.
 */
namespace TalriVia

{
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Managed description of one buffer to place in a descriptor; alloc_buffer_descriptor reserves
/// cbBuffer native bytes for it and copies data in when data is not null.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct MANAGED_SECURITY_BUFFER
{
	public uint cbBuffer;
	public SECURITY_BUFFER_TYPE BufferType;
	public byte[] data;

	/// <summary>
	/// cbBuffer is taken from data.Length, so data must not be null here.
	/// </summary>
	public MANAGED_SECURITY_BUFFER(byte[] data, SECURITY_BUFFER_TYPE BufferType)
	{
		this.BufferType = BufferType;
		this.cbBuffer = (uint)data.Length;
		this.data = data;
	}

	/// <summary>
	/// Output form: reserves cbBuffer bytes with no contents, as accept_security_context does with
	/// max_token.
	/// </summary>
	public MANAGED_SECURITY_BUFFER(uint cbBuffer, SECURITY_BUFFER_TYPE BufferType)
	{
		this.BufferType = BufferType;
		this.cbBuffer = cbBuffer;
		this.data = null;
	}
}

//-- common imported dll methods

internal class SECURITY_IMPORTS
{
	/// <summary>
	/// These SSPI functions return an int status that callers compare with 0; for
	/// AcceptSecurityContext a positive value means the handshake continues and a negative one is
	/// an error.
	/// </summary>
	[DllImport("security.dll",CharSet=CharSet.Auto)]
	public static extern int AcquireCredentialsHandle(
		string pszPrincipal, 
		string pszPackage, 
		SECURITY_CREDENTIALS_USE fCredentialUse, 
		IntPtr pvLogonId, 
		IntPtr pAuthData, 
		IntPtr pGetKeyFn,
		IntPtr pvGetKeyArgument, 
		IntPtr phCredential, 
		out long ptsExpiry
		);

	[DllImport("security.dll",CharSet=CharSet.Auto)]
	public static extern int FreeCredentialsHandle(
		IntPtr phCredential
		);

	[DllImport("security.dll",CharSet=CharSet.Auto)]
	public static extern int AcceptSecurityContext(
		IntPtr phCredential,
		IntPtr phContext,
		IntPtr pInput,
		ACCEPT_SECURITY_CONTEXT_REQUEST_ATTRIBUTES fContextReq, 
		SECURITY_DATA_REPRESENTATION TargetDataRep,
		IntPtr phNewContext,
		IntPtr pOutput,
		out ACCEPT_SECURITY_CONTEXT_RETURN_ATTRIBUTES pfContextAttr, 
		out long ptsExpiry
		);

	[DllImport("security.dll",CharSet=CharSet.Auto)]
	public static extern int DeleteSecurityContext(
		IntPtr phContext
		);

	[DllImport("security.dll",CharSet=CharSet.Auto)]
	public static extern int ImpersonateSecurityContext(
		IntPtr phContext
		);

	[DllImport("security.dll",CharSet=CharSet.Auto)]
	public static extern int QuerySecurityPackageInfo(
		string pszPackageName,
		out IntPtr ppPackageInfo
		);

	[DllImport("security.dll",CharSet=CharSet.Auto)]
	public static extern int FreeContextBuffer(
		IntPtr pvContextBuffer
		);

	/// <summary>
	/// The token handle returned here must be closed with CloseHandle, which
	/// free_security_support_provider does.
	/// </summary>
	[DllImport("security.dll",CharSet=CharSet.Auto)]
	public static extern int QuerySecurityContextToken(
		IntPtr phContext,
		out IntPtr phToken
		);

	[DllImport("kernel32.dll",CharSet=CharSet.Auto)]
	public static extern bool CloseHandle(
		IntPtr handle
		);

	/// <summary>
	/// get_user_info calls both of these twice: first with null buffers to learn the sizes, then
	/// with buffers of those sizes.
	/// </summary>
	[DllImport("advapi32.dll",CharSet=CharSet.Auto)]
	public static extern bool GetTokenInformation(
		IntPtr TokenHandle,
		TOKEN_INFORMATION_CLASS TokenInformationClass,
		IntPtr TokenInformation,
		uint TokenInformationLength,
		out uint ReturnLength
		);

	[DllImport("advapi32.dll",CharSet=CharSet.Auto)]
	public static extern bool LookupAccountSid(
		IntPtr lpSystemName,
		IntPtr lpSid,
		IntPtr lpName,
		ref uint cchName,
		IntPtr lpReferencedDomainName,
		ref uint cchReferencedDomainName,
		out uint peUse
		);
}

public class SECURITY_SUPPORT_PROVIDER
{
	/// <summary>
	/// Each points to an HGlobal block sized for SECURITY_HANDLE that the native call fills;
	/// IntPtr.Zero means no block is held.
	/// </summary>
	public IntPtr credential_handle_unmanaged = IntPtr.Zero;
	public IntPtr context_handle_unmanaged = IntPtr.Zero; 
	/// <summary>
	/// Handle returned by QuerySecurityContextToken rather than an allocated block;
	/// token_unmanaged_open marks that it needs closing.
	/// </summary>
	public IntPtr token_unmanaged = IntPtr.Zero;

	/// <summary>
	/// Set only after the matching native call succeeds. The free methods call the native release
	/// only while these are true, then clear them.
	/// </summary>
	public bool credential_handle_open;
	public bool context_handle_open;
	public bool token_unmanaged_open;

	private const int SECBUFFER_VERSION = 0;
	
	/// <summary>
	/// Byte size reserved for each output token buffer. acquire_credentials_handle takes it from
	/// the package info, or uses 1024 when that query fails.
	/// </summary>
	public uint max_token;

	/// <summary>
	/// The pointer is set to IntPtr.Zero even if FreeHGlobal throws, so a second call on the same
	/// reference does nothing.
	/// </summary>
	private static void free_unmanaged_data(ref IntPtr unmanaged_data)
	{
		if (unmanaged_data != IntPtr.Zero)
		{
			try{
				Marshal.FreeHGlobal(unmanaged_data);
			}catch{
			}finally{
				unmanaged_data = IntPtr.Zero;
			}
		}
	}

	/// <summary>
	/// Any block the reference already holds is freed first, so reusing a pointer releases the
	/// earlier allocation.
	/// </summary>
	private static void alloc_unmanaged_data(ref IntPtr unmanaged_data, uint size_to_alloc)
	{
		free_unmanaged_data(ref unmanaged_data);
		unmanaged_data = Marshal.AllocHGlobal((int)size_to_alloc);
	}

	/// <summary>
	/// Allocates exactly the marshaled size of the structure's type and copies it in; on failure
	/// the block is freed before rethrowing.
	/// </summary>
	private static void alloc_unmanaged_data_and_copy_structure(ref IntPtr unmanaged_data, object structure)
	{
		alloc_unmanaged_data(ref unmanaged_data, (uint)Marshal.SizeOf(structure.GetType()));
		try{
			Marshal.StructureToPtr(structure, unmanaged_data, false);
		}catch(Exception e){
			free_unmanaged_data(ref unmanaged_data);
			throw e;
		}
	}

	/// <summary>
	/// Reads the descriptor back from native memory and frees each of its cBuffers entries'
	/// pvBuffer, then the entry array, then the descriptor itself. Entry i sits at pBuffers plus i
	/// times the marshaled SECURITY_BUFFER size. Any exception is swallowed.
	/// </summary>
	private static void free_buffer_descriptor(ref IntPtr security_buffer_descriptor_unmanaged)
	{
		if (security_buffer_descriptor_unmanaged != IntPtr.Zero)
		{
			try{
				SECURITY_BUFFER_DESCRIPTOR security_buffer_descriptor;
			
				security_buffer_descriptor = (SECURITY_BUFFER_DESCRIPTOR)Marshal.PtrToStructure(security_buffer_descriptor_unmanaged, typeof(SECURITY_BUFFER_DESCRIPTOR));
				if (security_buffer_descriptor.pBuffers != IntPtr.Zero)
				{
					for (uint i=0; i<security_buffer_descriptor.cBuffers; i++)
					{
						SECURITY_BUFFER security_buffer;

						security_buffer = (SECURITY_BUFFER)Marshal.PtrToStructure((IntPtr)(security_buffer_descriptor.pBuffers.ToInt64() + (i * Marshal.SizeOf(typeof(SECURITY_BUFFER)))), typeof(SECURITY_BUFFER));

						if (security_buffer.pvBuffer != IntPtr.Zero)
						{
							// security_buffer is a managed copy, so this frees the native block
							// without changing the pointer stored in the array.
							free_unmanaged_data(ref security_buffer.pvBuffer);
						}
					}
					free_unmanaged_data(ref security_buffer_descriptor.pBuffers);
				}
				free_unmanaged_data(ref security_buffer_descriptor_unmanaged);
				security_buffer_descriptor_unmanaged = IntPtr.Zero;
			}catch{
			}
		}
	}

	/// <summary>
	/// Builds a native descriptor for the given buffers and returns its address; the caller owns
	/// the result and must pass it to free_buffer_descriptor.
	/// </summary>
	private static IntPtr alloc_buffer_descriptor(params MANAGED_SECURITY_BUFFER[] managed_security_buffers)
	{
		IntPtr security_buffer_descriptor_unmanaged = IntPtr.Zero;
		SECURITY_BUFFER_DESCRIPTOR security_buffer_descriptor = new SECURITY_BUFFER_DESCRIPTOR();

		try{
			security_buffer_descriptor.ulVersion = SECBUFFER_VERSION;
			security_buffer_descriptor.cBuffers = (uint)managed_security_buffers.Length;

			// pBuffers is allocated before the descriptor is copied to native memory, so the
			// copied pointer is already final; the entries written in the loop land in that same
			// array.
			alloc_unmanaged_data(ref security_buffer_descriptor.pBuffers, (uint)(managed_security_buffers.Length * Marshal.SizeOf(typeof(SECURITY_BUFFER))));
			alloc_unmanaged_data_and_copy_structure(ref security_buffer_descriptor_unmanaged , security_buffer_descriptor);

			for (int i=0; i<managed_security_buffers.Length; i++)
			{
				MANAGED_SECURITY_BUFFER managed_security_buffer = managed_security_buffers[i];
				SECURITY_BUFFER security_buffer;

				security_buffer = new SECURITY_BUFFER();
				security_buffer.BufferType = managed_security_buffer.BufferType;
				security_buffer.cbBuffer = managed_security_buffer.cbBuffer;

				// Each buffer gets its own block of cbBuffer bytes; output buffers are left
				// unfilled for the native call to write.
				alloc_unmanaged_data(ref security_buffer.pvBuffer, security_buffer.cbBuffer);
				if (managed_security_buffer.data != null)
				{
					Marshal.Copy(managed_security_buffer.data, 0, security_buffer.pvBuffer, (int)managed_security_buffer.cbBuffer);
				}

				Marshal.StructureToPtr(security_buffer, (IntPtr)(security_buffer_descriptor.pBuffers.ToInt64() + (i * Marshal.SizeOf(typeof(SECURITY_BUFFER)))), false);
			}
		}catch(Exception e){
			// free_buffer_descriptor reads the descriptor back from native memory, so it releases
			// whatever was already written before the exception is rethrown.
			free_buffer_descriptor(ref security_buffer_descriptor_unmanaged);
			throw e;
		}

		return security_buffer_descriptor_unmanaged;
	}

	/// <summary>
	/// Calls FreeCredentialsHandle only while the flag says the handle is open, then always clears
	/// the flag and frees the handle block.
	/// </summary>
	private void free_credentials_handle()
	{
		try{
			if (credential_handle_open)
			{
				SECURITY_IMPORTS.FreeCredentialsHandle(credential_handle_unmanaged);
			}
		}catch {
		}

		credential_handle_open = false;
		free_unmanaged_data(ref credential_handle_unmanaged);
	}

	/// <summary>
	/// Requests inbound credentials for the named package, with null principal and auth data, into
	/// a newly allocated SECURITY_HANDLE block.
	/// </summary>
	public void acquire_credentials_handle(string package)
	{
		long ptsExpiry;
		int nRet;
		IntPtr security_package_info_unmanaged=IntPtr.Zero;
		
		try{
			alloc_unmanaged_data(ref credential_handle_unmanaged, (uint)Marshal.SizeOf(typeof(SECURITY_HANDLE)));

			nRet = SECURITY_IMPORTS.AcquireCredentialsHandle(
				null,
				package,
				SECURITY_CREDENTIALS_USE.INBOUND,
				System.IntPtr.Zero,
				System.IntPtr.Zero,
				System.IntPtr.Zero,
				System.IntPtr.Zero,
				credential_handle_unmanaged,
				out ptsExpiry 
				);

			// On a non-zero status the method returns without throwing, and credential_handle_open
			// stays false.
			if (nRet == 0){
				credential_handle_open = true;

				if (SECURITY_IMPORTS.QuerySecurityPackageInfo(package,out security_package_info_unmanaged) == 0)
				{
					SECURITY_PACKAGE_INFO security_package_info = (SECURITY_PACKAGE_INFO)Marshal.PtrToStructure(security_package_info_unmanaged, typeof(SECURITY_PACKAGE_INFO));
					max_token = security_package_info.cbMaxToken;
				}else{
					max_token = 1024;
				}
			}
		}catch(Exception e){
			free_credentials_handle();
			throw e;
		}finally{
			// The package info buffer is allocated by SSPI, so it is released with
			// FreeContextBuffer rather than FreeHGlobal.
			try{
				if (security_package_info_unmanaged != IntPtr.Zero)
				{
					SECURITY_IMPORTS.FreeContextBuffer(security_package_info_unmanaged);
				}
			}catch {
			}
		}
	}

	private void free_security_context()
	{
		try{
			if (context_handle_open)
			{
				SECURITY_IMPORTS.DeleteSecurityContext(context_handle_unmanaged);
			}
		}catch {
		}

		context_handle_open = false;
		free_unmanaged_data(ref context_handle_unmanaged);
	}

	/// <summary>
	/// Runs one step of the handshake: in_data is the client's token, and out_data receives the
	/// reply token, or an empty array when there is none. Returns true only on status 0. A positive
	/// status leaves the context open and returns false, so the caller sends out_data and calls
	/// again with the next client token.
	/// </summary>
	public bool accept_security_context(byte[] in_data, out byte[] out_data)
	{
		long ptsExpiry;
		int nRet;
		IntPtr in_descriptor_unmanaged=IntPtr.Zero;
		IntPtr out_descriptor_unmanaged=IntPtr.Zero;
		ACCEPT_SECURITY_CONTEXT_RETURN_ATTRIBUTES pfContextAttr;
		bool ok=false;

		try{
			out_data = new byte[0];

			// The first call allocates a new handle block; later calls reuse it.
			if (!this.context_handle_open)
			{
				alloc_unmanaged_data(ref context_handle_unmanaged, (uint)Marshal.SizeOf(typeof(SECURITY_HANDLE)));
			}

			in_descriptor_unmanaged = alloc_buffer_descriptor(new MANAGED_SECURITY_BUFFER(in_data,SECURITY_BUFFER_TYPE.TOKEN));

			out_descriptor_unmanaged = alloc_buffer_descriptor(new MANAGED_SECURITY_BUFFER(this.max_token, SECURITY_BUFFER_TYPE.TOKEN));

			// On the first call no existing context is passed and the new one is written into
			// context_handle_unmanaged. Later calls pass that handle as the existing context with
			// no new-context pointer, which is why the two conditional arguments are opposites.
			nRet = SECURITY_IMPORTS.AcceptSecurityContext(
				credential_handle_unmanaged, 
				this.context_handle_open ? context_handle_unmanaged : IntPtr.Zero,
				in_descriptor_unmanaged,
				ACCEPT_SECURITY_CONTEXT_REQUEST_ATTRIBUTES.NONE,
				SECURITY_DATA_REPRESENTATION.NATIVE,
				this.context_handle_open ? IntPtr.Zero : context_handle_unmanaged,
				out_descriptor_unmanaged,
				out pfContextAttr,
				out ptsExpiry
				);

			// On a negative status the method returns false with empty out_data and leaves the
			// context flag unchanged.
			if (nRet >= 0)
			{
				this.context_handle_open = true;

				SECURITY_BUFFER_DESCRIPTOR out_descriptor;
				SECURITY_BUFFER buffer0;
			
				out_descriptor = (SECURITY_BUFFER_DESCRIPTOR)Marshal.PtrToStructure(out_descriptor_unmanaged, typeof(SECURITY_BUFFER_DESCRIPTOR));
				// Only the first output buffer is read. The native call sets its cbBuffer to the
				// number of bytes written, which is 0 when no reply token is needed.
				buffer0 = (SECURITY_BUFFER)Marshal.PtrToStructure(out_descriptor.pBuffers, typeof(SECURITY_BUFFER));

				if (buffer0.cbBuffer > 0)
				{
					out_data = new byte[buffer0.cbBuffer];
					Marshal.Copy(buffer0.pvBuffer, out_data,0,(int)buffer0.cbBuffer);
				}

				if (nRet == 0){
					ok = true;
				}
			}
		}catch(Exception e){
			// Any exception tears down both context and credentials, so acquire_credentials_handle
			// must run again before another handshake.
			free_security_context();
			free_credentials_handle();
			throw e;
		}finally{
			// Both descriptors are freed on every path, success included, because out_data already
			// holds a managed copy of the reply.
			free_buffer_descriptor(ref out_descriptor_unmanaged);
			free_buffer_descriptor(ref in_descriptor_unmanaged);
		}

		return ok;
	}

	/// <summary>
	/// Returns false when no context is open or the call fails; exceptions are swallowed.
	/// </summary>
	public bool impersonate_security_context()
	{
		bool ok=false;

		try{
			if (context_handle_open)
			{
				if (SECURITY_IMPORTS.ImpersonateSecurityContext(context_handle_unmanaged) == 0)
				{
					ok=true;
				}
			}
		}catch (Exception){
		}

		return ok;
	}

	/// <summary>
	/// Resolves the authenticated account in steps: context to token, token to TokenUser SID, SID
	/// to account and domain names. The method throws when the context is not open or a step fails,
	/// and the out values then stay empty.
	/// </summary>
	public void get_user_info(out string user_name, out string domain_name)
	{
		user_name = String.Empty;
		domain_name = String.Empty;

		IntPtr user_name_unmanaged = IntPtr.Zero;
		IntPtr domain_name_unmanaged = IntPtr.Zero;
		IntPtr token_information_unmanaged = IntPtr.Zero;

		try{
			if (!context_handle_open)
			{
				throw new Exception("Context handle not open");
			}

			if (SECURITY_IMPORTS.QuerySecurityContextToken(context_handle_unmanaged, out token_unmanaged) != 0)
			{
				throw new Exception("QuerySecurityContextToken error");
			}
			token_unmanaged_open = true;

			uint return_length;

			// Sizing call: with a null buffer and length 0 it fails but stores the needed byte
			// count in return_length.
			SECURITY_IMPORTS.GetTokenInformation(token_unmanaged, TOKEN_INFORMATION_CLASS.TokenUser, IntPtr.Zero, 0, out return_length);
			alloc_unmanaged_data(ref token_information_unmanaged, return_length);

			if(!SECURITY_IMPORTS.GetTokenInformation(token_unmanaged, TOKEN_INFORMATION_CLASS.TokenUser, token_information_unmanaged, return_length, out return_length))
			{
				throw new Exception("GetTokenInformation error");
			}

			uint user_name_length=0, domain_name_length=0;
			uint peUse;

			// TOKEN_USER holds a pointer to the SID inside this same block, so
			// token_information_unmanaged must stay allocated until LookupAccountSid has finished.
			TOKEN_USER token_user = (TOKEN_USER)Marshal.PtrToStructure(token_information_unmanaged, typeof(TOKEN_USER));
			SECURITY_IMPORTS.LookupAccountSid(
				IntPtr.Zero,
				token_user.User.Sid,
				IntPtr.Zero,
				ref user_name_length,
				IntPtr.Zero,
				ref domain_name_length,
				out peUse
				);

			// The sizing call reports lengths in characters, terminator included, so they are
			// multiplied by the platform character size; for example, 8 characters with 2-byte
			// characters reserves 16 bytes.
			alloc_unmanaged_data(ref user_name_unmanaged, (uint)(user_name_length * Marshal.SystemDefaultCharSize));
			alloc_unmanaged_data(ref domain_name_unmanaged, (uint)(domain_name_length * Marshal.SystemDefaultCharSize));

			if(!SECURITY_IMPORTS.LookupAccountSid(
				IntPtr.Zero,
				token_user.User.Sid,
				user_name_unmanaged,
				ref user_name_length,
				domain_name_unmanaged,
				ref domain_name_length,
				out peUse
				))
			{
				throw new Exception("LookupAccountSid error");
			}

			user_name = Marshal.PtrToStringAuto(user_name_unmanaged);
			domain_name = Marshal.PtrToStringAuto(domain_name_unmanaged);
		}finally{
			// The token handle is not closed here; it stays open and flagged until
			// free_security_support_provider.
			free_unmanaged_data(ref domain_name_unmanaged);
			free_unmanaged_data(ref user_name_unmanaged);
			free_unmanaged_data(ref token_information_unmanaged);
		}
	}

	/// <summary>
	/// Releases in reverse order of acquisition: token, then context, then credentials.
	/// </summary>
	public void free_security_support_provider()
	{
		if (this.token_unmanaged_open)
		{
			SECURITY_IMPORTS.CloseHandle(token_unmanaged);
		}
		free_security_context();
		free_credentials_handle();
	}
}

}
