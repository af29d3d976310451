/*
 * Wraps a Microsoft.Win32.RegistryKey so that values can be read and written together with their
 * raw registry type, which the managed API cannot report for every type. Key navigation and plain
 * values go straight to the wrapped key. Type lookup and the less common types reopen the same key
 * through advapi32, after splitting the key's Name into a root hive and a subkey path. GetValue
 * first asks the native API for the value's type, then either returns the managed value or wraps
 * the raw bytes in an UnsupportedRegType subclass. SetValue takes that subclass's full name plus a
 * Base64 string and reverses the process. Native failures are swallowed, so callers see null or no
 * change rather than an exception.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TalriVia
{
#pragma warning disable 1591 // .NET API documentation missing
	public class FBRegistryKey
	{
		/// <summary>
		/// Predefined hive handles as passed to RegOpenKeyExA; GetRootKey maps the first segment of
		/// a key name to one of these.
		/// </summary>
		public enum REG_KEY : uint
		{
			HKEY_CURRENT_USER     = 0x80000001,
			HKEY_LOCAL_MACHINE    = 0x80000002,
			HKEY_USERS            = 0x80000003,
			HKEY_CLASSES_ROOT     = 0x80000004,
			HKEY_CURRENT_CONFIG   = 0x80000005,
		}

		/// <summary>
		/// Access masks for RegOpenKeyExA: the readers open with KEY_READ and every writer opens
		/// with KEY_READ_WRITE.
		/// </summary>
		public enum REG_RIGHTS : int 
		{
			KEY_READ        = 0x20019,
			KEY_WRITE       = 0x20006,
			KEY_READ_WRITE  = 0x2001F,
		}

		/// <summary>
		/// Value type codes as the native query reports them and the writers store them; GetValue
		/// switches on these, and None or any code without its own case ends in UnsupportedRegType.
		/// </summary>
		public enum REG_TYPE : uint  
		{
			None                 = 0,
			String               = 1,
			Expand               = 2,
			Binary               = 3,
			DWord                = 4,
			DWordBigEndian       = 5,
			Link                 = 6,
			MultiString          = 7,
			ResourceList         = 8,
			ResourceDescriptor   = 9,
			ResourceRequirements = 10
		}

		/// <summary>
		/// ValueCount and Name are snapshots taken in the constructor; ValueCount does not track
		/// values added or deleted later.
		/// </summary>
		public int ValueCount;
		/// <summary>
		/// The managed key every method works on; native calls reopen the same key from its Name
		/// rather than using this object's handle.
		/// </summary>
		private RegistryKey RegBase;
		public string Name;

		// advapi32.dll declarations

		[DllImport("advapi32.dll")]
		[return : MarshalAs(UnmanagedType.I4)]
		public extern static int RegOpenKeyExA([MarshalAs(UnmanagedType.U4)] REG_KEY hKey, [MarshalAs(UnmanagedType.LPStr)] string lpSubKey, [MarshalAs(UnmanagedType.U4)] uint ulOptions, [MarshalAs(UnmanagedType.U4)] REG_RIGHTS samDesired, ref uint phkResult);

		[DllImport("advapi32.dll")]
		[return : MarshalAs(UnmanagedType.I4)]
		public extern static int RegCloseKey(uint hKey);

		/// <summary>
		/// String-data overload; cbData is the number of bytes the API reads from the marshaled
		/// string.
		/// </summary>
		[DllImport("advapi32.dll")]
		[return : MarshalAs(UnmanagedType.I4)]
		public extern static int RegSetValueExA(uint hKey, [MarshalAs(UnmanagedType.LPStr)] string lpValueName, uint reserved, [MarshalAs(UnmanagedType.U4)] REG_TYPE type, [MarshalAs(UnmanagedType.LPStr)] string lpData, uint cbData);

		/// <summary>
		/// Overload passing a single uint by reference, used to write a zero-length REG_NONE value.
		/// </summary>
		[DllImport("advapi32.dll")]
		[return : MarshalAs(UnmanagedType.I4)]
		public extern static int RegSetValueExA(uint hKey, [MarshalAs(UnmanagedType.LPStr)] string lpValueName, uint reserved, [MarshalAs(UnmanagedType.U4)] REG_TYPE type, ref uint lpData, uint cbData);

		/// <summary>
		/// Byte-array overload, used for DWORD-sized data and raw REG_NONE data.
		/// </summary>
		[DllImport( "advapi32.dll" )]
		[return : MarshalAs( UnmanagedType.I4 )]
		public extern static int RegSetValueExA( uint hKey, [MarshalAs( UnmanagedType.LPStr )] string lpValueName, uint reserved, [MarshalAs( UnmanagedType.U4 )] REG_TYPE type, ref byte[] lpData, uint cbData );

		/// <summary>
		/// Query overload with a string buffer; GetExtendedType passes null with a size of 0 only
		/// to learn the value's type.
		/// </summary>
		[DllImport("advapi32.dll")]
		[return : MarshalAs(UnmanagedType.I4)]
		public extern static int RegQueryValueEx(uint hKey, [MarshalAs(UnmanagedType.LPStr)] string lpValueName, uint Reserved, [MarshalAs(UnmanagedType.U4)] ref REG_TYPE type, [MarshalAs(UnmanagedType.LPStr)] ref string lpData, ref uint cbData);

		/// <summary>
		/// Raw-buffer query, called first with IntPtr.Zero to get the size and then with an
		/// allocated block to get the bytes.
		/// </summary>
		[DllImport("advapi32.dll")]
		[return : MarshalAs(UnmanagedType.I4)]
		public extern static int RegQueryValueEx(uint hKey, [MarshalAs(UnmanagedType.LPStr)] string lpValueName, uint Reserved, [MarshalAs(UnmanagedType.U4)] ref REG_TYPE type, IntPtr lpData, ref uint cbData);

		/// <summary>
		/// Frees an AllocHGlobal block and zeroes the caller's pointer, so a second call, or a call
		/// on IntPtr.Zero, does nothing.
		/// </summary>
		void free_unmanaged_data(ref IntPtr unmanaged_data)
		{
			if(unmanaged_data != IntPtr.Zero)
			{
				try
				{
					Marshal.FreeHGlobal(unmanaged_data);
				}
				catch { }
				finally
				{
					// Cleared even if freeing throws, so the finally block in ReadValueAsByteArray
					// never frees the same block twice.
					unmanaged_data = IntPtr.Zero;
				}
			}
		}

		/// <summary>
		/// Releases any block the pointer already holds before allocating size_to_alloc bytes.
		/// </summary>
		void alloc_unmanaged_data(ref IntPtr unmanaged_data, uint size_to_alloc)
		{
			free_unmanaged_data(ref unmanaged_data);
			unmanaged_data = Marshal.AllocHGlobal((int)size_to_alloc);
		}

		/// <summary>
		/// A null key throws NullReferenceException, because Name is read at once.
		/// </summary>
		public FBRegistryKey(RegistryKey _RegBase)
		{
			RegBase = _RegBase;
			Name = RegBase.Name;
			ValueCount = RegBase.ValueCount;
		}

		public string[] GetSubKeyNames() 
		{
			return this.RegBase.GetSubKeyNames();
		}

		/// <summary>
		/// Opens the subkey read-only and returns null, not a wrapper, when the subkey is absent.
		/// </summary>
		public FBRegistryKey OpenSubKey(string _Name)
		{
			RegistryKey k = RegBase.OpenSubKey(_Name);

			if(k == null)
				return null;

			return new FBRegistryKey(k);
		}

		/// <summary>
		/// bCreate is passed as the writable flag of RegistryKey.OpenSubKey; a missing subkey is
		/// not created and still yields null.
		/// </summary>
		public FBRegistryKey OpenSubKey(string _Name, bool bCreate)
		{
			RegistryKey k = RegBase.OpenSubKey(_Name, bCreate);

			if(k == null)
				return null;

			return new FBRegistryKey(k);
		}

		public int SubKeyCount()
		{
			return RegBase.SubKeyCount;
		}

		public void DeleteSubKey(string _Name)
		{
			RegBase.DeleteSubKey(_Name);
		}

		public void Close()
		{
			RegBase.Close();
		}
		/// <summary>
		/// Splits a full key name at its first backslash; for example,
		/// "HKEY_CURRENT_USER\Software\X" gives root "HKEY_CURRENT_USER", subkey "Software\X" and
		/// REG_KEY.HKEY_CURRENT_USER.
		/// </summary>
		private REG_KEY GetRootKey(string KeyName, ref string RootNodeName, ref string SubKey)
		{
			string[] strlist;

			strlist = KeyName.Split("\\".ToCharArray(), 2);
			RootNodeName = strlist[0];
			// A hive name with no backslash leaves one element, so this throws
			// IndexOutOfRangeException, which every caller catches, skipping the native step.
			SubKey       = strlist[1];

			switch(RootNodeName)
			{
				case "HKEY_LOCAL_MACHINE":
					return REG_KEY.HKEY_LOCAL_MACHINE;

				case "HKEY_USERS":
					return REG_KEY.HKEY_USERS;

				case "HKEY_CURRENT_USER":
					return REG_KEY.HKEY_CURRENT_USER;

				case "HKEY_CLASSES_ROOT":
					return REG_KEY.HKEY_CLASSES_ROOT;

				case "HKEY_CURRENT_CONFIG":
					return REG_KEY.HKEY_CURRENT_CONFIG;

				// Any other root name falls back to HKEY_LOCAL_MACHINE.
				default:
					return REG_KEY.HKEY_LOCAL_MACHINE;
			}
		}      

		/// <summary>
		/// Returns None when the key can't be reopened or its name has no subkey part.
		/// </summary>
		private REG_TYPE GetExtendedType(RegistryKey BaseKey, string ValueName)
		{
			uint hKey=0, valuelen=0;
			string RootNodeName="", SubKey="";		
		
			string KeyValue=null;
			REG_TYPE type = REG_TYPE.None;

			try
			{     
				REG_KEY rKey = GetRootKey(BaseKey.Name, ref RootNodeName, ref SubKey);

				if(RegOpenKeyExA(rKey, SubKey, 0, REG_RIGHTS.KEY_READ, ref hKey) == 0)
				{
					// A null data buffer with length 0 asks only for the type and size; the
					// value's contents are not read.
					RegQueryValueEx(hKey, ValueName, 0, ref type, ref KeyValue, ref valuelen);
					RegCloseKey(hKey);
				}
			}
			catch
			{
			}
			return type;
		}

		/// <summary>
		/// The four common types come back from the managed key as string, byte[], int or string[];
		/// the other types come back as a wrapper around raw bytes. None, which GetExtendedType
		/// also returns on failure, lands in the default case as UnsupportedRegType with type 0.
		/// </summary>
		public object GetValue(string ValueName)
		{
			object o = null;
			REG_TYPE type = GetExtendedType(RegBase, ValueName);

			switch(type)
			{
				case REG_TYPE.String:
					o = RegBase.GetValue(ValueName);
					break;

				// Read as raw bytes rather than through RegistryKey.GetValue, which would expand
				// environment variables; the wrapper keeps the unexpanded data.
				case REG_TYPE.Expand:
					o = new Expand(this.ReadValueAsByteArray(RegBase, ValueName));
					break;

				case REG_TYPE.Binary:
                    o = RegBase.GetValue(ValueName);
					break;

				case REG_TYPE.DWord:
					o = RegBase.GetValue(ValueName);
					break;

				case REG_TYPE.DWordBigEndian:
					o = new DWordBigEndian(this.ReadValueAsByteArray(RegBase, ValueName));
					break;

				case REG_TYPE.Link:
					o = new Link(this.ReadValueAsByteArray(RegBase, ValueName));
					break;
						
				case REG_TYPE.MultiString:
					o = RegBase.GetValue(ValueName);
					break;

				case REG_TYPE.ResourceList:
					o = new ResourceList(this.ReadValueAsByteArray(RegBase, ValueName));
					break;

				case REG_TYPE.ResourceDescriptor:
					o = new ResourceDescriptor(this.ReadValueAsByteArray(RegBase, ValueName));
					break;

				case REG_TYPE.ResourceRequirements:
					o = new ResourceRequirements(this.ReadValueAsByteArray(RegBase, ValueName));
					break;

				default:
					o = new UnsupportedRegType((uint)type, this.ReadValueAsByteArray(RegBase, ValueName));
					break;
			}
			return o;
		}

		/// <summary>
		/// Returns null when the key can't be opened or any step throws; otherwise the bytes are
		/// copied into a managed array and the unmanaged block is released.
		/// </summary>
		private byte[] ReadValueAsByteArray(RegistryKey BaseKey, string ValueName)
		{
			uint hKey=0, valuelen=0;
			string RootNodeName="", SubKey="";

			IntPtr res = new IntPtr();
			byte[] b = null;
			REG_TYPE type = REG_TYPE.None;

			try
			{     
				REG_KEY rKey = GetRootKey(BaseKey.Name, ref RootNodeName, ref SubKey);

				if(RegOpenKeyExA( rKey, SubKey, 0, REG_RIGHTS.KEY_READ, ref hKey ) == 0)
				{
					// With res still IntPtr.Zero, this call only stores the value's byte size in
					// valuelen.
					RegQueryValueEx(hKey, ValueName, 0, ref type, res, ref valuelen);
					this.alloc_unmanaged_data(ref res, valuelen);

					// fetch the actual contents of the value
					RegQueryValueEx(hKey, ValueName, 0, ref type, res, ref valuelen);
					RegCloseKey(hKey);

					// For example, a 4-byte big-endian DWORD value gives valuelen 4 from the first
					// query and a 4-byte array here.
					b = new byte[valuelen];
					Marshal.Copy(res, b, 0, (int)valuelen);
					this.free_unmanaged_data(ref res);
					res = IntPtr.Zero;
				}
			}
			catch 
			{ 
			}
			finally
			{
				if(res != IntPtr.Zero)
					this.free_unmanaged_data(ref res);
			}
			return b;
		}

		/// <summary>
		/// Writes a REG_SZ value with a byte count of 1, which covers only the terminating NUL of
		/// the marshaled empty ANSI string; SetValue uses this for null values.
		/// </summary>
		public void WriteEmtpyString(string ValueName)
		{
			uint   hKey=0;
			string RootNodeName="", SubKey="";
			string KeyValue="";

			try
			{
				REG_KEY rKey = GetRootKey(this.RegBase.Name, ref RootNodeName, ref SubKey);

				if(RegOpenKeyExA(rKey, SubKey, 0, REG_RIGHTS.KEY_READ_WRITE, ref hKey ) == 0)
				{
					RegSetValueExA(hKey, ValueName, 0, REG_TYPE.String, KeyValue, 1);
					RegCloseKey(hKey);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes Value through the ANSI string overload under whatever type code is given; a null
		/// Value throws at Value.Length, and the catch skips the write.
		/// </summary>
		private void WriteString (RegistryKey BaseKey, string ValueName, string Value, REG_TYPE Type)
		{
			uint   hKey=0;
			string RootNodeName="", SubKey="";

			try
			{
				REG_KEY rKey = GetRootKey(BaseKey.Name, ref RootNodeName, ref SubKey);

				if(RegOpenKeyExA(rKey, SubKey, 0, REG_RIGHTS.KEY_READ_WRITE, ref hKey ) == 0)
				{
					RegSetValueExA(hKey, ValueName, 0, Type, Value, (uint)Value.Length); 
					RegCloseKey(hKey);
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Always writes REG_NONE: a non-empty array goes out with the given length, and an empty
		/// one goes out as zero bytes through the uint overload.
		/// </summary>
		private void WriteUnknownValue(RegistryKey BaseKey, string ValueName, ref byte[] Value, uint length)
		{
			uint   hKey=0;
			string RootNodeName="", SubKey="";

			try
			{
				REG_KEY rKey = GetRootKey(BaseKey.Name, ref RootNodeName, ref SubKey);

				if(RegOpenKeyExA(rKey, SubKey, 0, REG_RIGHTS.KEY_READ_WRITE, ref hKey ) == 0)
				{
					if ( Value.Length > 0 )
						// write as REG_NONE
						RegSetValueExA( hKey, ValueName, 0, REG_TYPE.None, ref Value, length );
					else
					{
						// write as REG_NONE
						uint empty = 0;
						RegSetValueExA( hKey, ValueName, 0, REG_TYPE.None, ref empty, 0 );
					}

					RegCloseKey( hKey );
				}
			}
			catch 
			{
			}
		}

		/// <summary>
		/// Writes exactly 4 bytes of Value under the given type, in the order given and without
		/// byte swapping, so Value needs at least 4 bytes.
		/// </summary>
		private void WriteDWord ( RegistryKey BaseKey, string ValueName, byte[] Value, REG_TYPE type )
		{
			uint   hKey=0;
			string RootNodeName="", SubKey="";

			try
			{
				REG_KEY rKey = GetRootKey(BaseKey.Name, ref RootNodeName, ref SubKey);

				if(RegOpenKeyExA(rKey, SubKey, 0, REG_RIGHTS.KEY_READ_WRITE, ref hKey ) == 0)
				{
					RegSetValueExA( hKey, ValueName, 0, type, ref Value, 4 );
					RegCloseKey( hKey );
				}
			}
			catch
			{
			}
		}

		public FBRegistryKey CreateSubKey(string _Name)
		{
			RegistryKey k = RegBase.CreateSubKey(_Name);

			if(k == null)
			{
				return null;
			}

			return new FBRegistryKey(k);
		}

		public void DeleteSubKeyTree(string _Name)
		{
			RegBase.DeleteSubKeyTree(_Name);
		}
		public void SetValue(string _Name, object Value)
		{
			RegBase.SetValue(_Name, Value);
		}

		/// <summary>
		/// Every failure, including a missing value that RegistryKey.DeleteValue reports by
		/// throwing, is swallowed.
		/// </summary>
		public void DeleteValue(string Name)
		{
            try
            {
                RegBase.DeleteValue(Name);
            }
            catch
            {
            }
		}
		public string[] GetValueNames()
		{
			return RegBase.GetValueNames();
		}
	
		/// <summary>
		/// Type is the full name of a GetValue wrapper class ('+' separates the nested class from
		/// FBRegistryKey), so a caller can pass back value.GetType().FullName with the wrapper's
		/// Base64 text. Payloads are decoded as UTF-8 for Expand and as UTF-16 for Link and the two
		/// resource types. Any other Type string goes to RegistryKey.SetValue.
		/// </summary>
		public void SetValue(string Name, object Value, string Type)
		{
			byte[] arrByte;
			System.Text.UTF8Encoding e = new UTF8Encoding(); 
			System.Text.UnicodeEncoding w = new UnicodeEncoding();

			switch(Type)
			{
				case "TalriVia.FBRegistryKey+DWordBigEndian":
					arrByte = Convert.FromBase64String((string)Value);
					this.WriteDWord(this.RegBase, Name,  arrByte, REG_TYPE.DWordBigEndian );
					break;

				// ResourceList is the only case that writes Value as given, without Base64
				// decoding.
				case "TalriVia.FBRegistryKey+ResourceList":
					this.WriteString(this.RegBase, Name, ((string)Value), REG_TYPE.ResourceList);
					break;

				case "TalriVia.FBRegistryKey+Expand":
					arrByte = Convert.FromBase64String((string)Value);
					this.WriteString(this.RegBase, Name, e.GetString(arrByte), REG_TYPE.Expand);
					break;

				case "TalriVia.FBRegistryKey+Link":
					arrByte = Convert.FromBase64String((string)Value);
					this.WriteString(this.RegBase, Name, w.GetString(arrByte), REG_TYPE.Link);
					break;

				case "TalriVia.FBRegistryKey+ResourceDescriptor":
					arrByte = Convert.FromBase64String((string)Value);
					this.WriteString(this.RegBase, Name, w.GetString(arrByte), REG_TYPE.ResourceDescriptor);
					break;

				case "TalriVia.FBRegistryKey+ResourceRequirements":
					arrByte = Convert.FromBase64String((string)Value);
					this.WriteString(this.RegBase, Name, w.GetString(arrByte), REG_TYPE.ResourceRequirements);
					break;

				// The type code the wrapper carried is not passed on, so the value is stored as
				// REG_NONE; a null Value becomes an empty array and then a zero-length value.
				case "TalriVia.FBRegistryKey+UnsupportedRegType":
					if ( Value != null )
						arrByte = Convert.FromBase64String( (string)Value );
					else
						arrByte = new byte[0];

					this.WriteUnknownValue( this.RegBase, Name, ref arrByte, (uint)arrByte.Length );
					break;

				// A null Value becomes an empty string, because RegistryKey.SetValue rejects null.
				default:
					if ( Value == null )
						this.WriteEmtpyString( Name );
					else
						this.RegBase.SetValue(Name, Value);

					break;
			}
		}

		/// <summary>
		/// Holds a value's numeric type and its raw bytes, which are null if the read failed; the
		/// nested subclasses fix RegType to their own code.
		/// </summary>
		public class UnsupportedRegType
		{
			public uint RegType;
			public byte[] Value;
            private System.Text.UnicodeEncoding encoder = new System.Text.UnicodeEncoding();

			public UnsupportedRegType(uint UnknownRegType, byte[] _Value)
			{
				RegType = UnknownRegType;
				Value = _Value;
			}
			/// <summary>
			/// Decodes Value as UTF-16; a null Value throws ArgumentNullException.
			/// </summary>
			public virtual string GetValueAsString()
			{
                return(encoder.GetString(Value));
			}
            public virtual string GetValueAsBase64String()
            {
                // Null is what ReadValueAsByteArray returns when it could not read the value.
                if (Value == null)
                    return "";
                return (Convert.ToBase64String(Value));
            }

		}

		/// <summary>
		/// Private, like Link and the resource classes, so outside code sees these only as
		/// UnsupportedRegType; their full names still serve as the Type keys in SetValue.
		/// </summary>
		private class DWordBigEndian : UnsupportedRegType
		{
			public DWordBigEndian(byte[] _Value) : base((uint)FBRegistryKey.REG_TYPE.DWordBigEndian, _Value) 
			{
				this.RegType = (uint)FBRegistryKey.REG_TYPE.DWordBigEndian;
			}
		}

		private class Link : UnsupportedRegType
		{
			public Link(byte[] _Value) : base((uint)FBRegistryKey.REG_TYPE.Link, _Value) 
			{
				this.RegType = (uint)FBRegistryKey.REG_TYPE.Link;
			}
		}

		private class ResourceList : UnsupportedRegType
		{
			public ResourceList(byte[] _Value) : base((uint)FBRegistryKey.REG_TYPE.ResourceList, _Value) 
			{
				this.RegType = (uint)FBRegistryKey.REG_TYPE.ResourceList;
			}
		}

		public class Expand : UnsupportedRegType
		{
            /// <summary>
            /// Goes through the UTF-16 decoded text, so byte sequences that are not valid UTF-16
            /// come back as replacement characters instead of the stored bytes.
            /// </summary>
            public override string GetValueAsBase64String()
            {
                byte[] bValueArray;
                System.Text.UnicodeEncoding w = new UnicodeEncoding();
                bValueArray = w.GetBytes(this.GetValueAsString());
                return (Convert.ToBase64String(bValueArray));
            }

			public Expand(byte[] _Value) : base((uint)FBRegistryKey.REG_TYPE.Expand, _Value) 
			{
				this.RegType = (uint)FBRegistryKey.REG_TYPE.Expand;
			}

			public string GetValue()
			{
				return this.GetValueAsString();
			}
		}

		private class ResourceDescriptor : UnsupportedRegType
		{
			public ResourceDescriptor(byte[] _Value) : base((uint)FBRegistryKey.REG_TYPE.ResourceDescriptor, _Value) 
			{
				this.RegType = (uint)FBRegistryKey.REG_TYPE.ResourceDescriptor;
			}
		}

		private class ResourceRequirements : UnsupportedRegType
		{
			public ResourceRequirements(byte[] _Value) : base((uint)FBRegistryKey.REG_TYPE.ResourceRequirements, _Value) 
			{
				this.RegType = (uint)FBRegistryKey.REG_TYPE.ResourceRequirements;
			}
		}
	}
#pragma warning restore 1591 // .NET API documentation missing
}
