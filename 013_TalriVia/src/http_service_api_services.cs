/*
 * Supplies interchangeable user-account providers behind the abstract USER_LIST_PROVIDER. One
 * forwards to a loaded user-service module, one grants everything and fabricates a supervisor
 * record, and one queries the native UserDB library through CAS tag lists. All of them answer the
 * same password, privilege and lookup calls, and lookups return a SMALL_PROPS bag whose error
 * flag, LastErrorStr and LastErrorNum mark failure. The UserDB provider encodes ids as 16 hex
 * characters and decodes the last 8 back, which lets its alias lookup chain into its id lookup.
 */
using System;
using System.Xml;
using System.Data.OleDb;
using System.Xml.XPath;

using System.Net.Sockets;

using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace TalriVia
{
	internal abstract class USER_LIST_PROVIDER : IDisposable
		{
		static Encoding utf8_encoding = Encoding.UTF8;

		/// <summary>
		/// Builds the error bag returned when no backend can answer; callers detect it through
		/// pl.error.
		/// </summary>
		protected SMALL_PROPS get_service_unavailable_prop_list()
			{
			SMALL_PROPS pl = new SMALL_PROPS();
			pl.Add("LastErrorStr", "UserService is unavailable (likely not loaded)");
			pl.Add("LastErrorNum", -1);
			pl.error = true;
			return pl;
			}

		public abstract bool using_user_service_api_v2();
		public abstract bool dispatch(DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output);
		public abstract bool test_password(string configured_pw1, string passed_in_pw2, USER_SERVICE_API.PASSWORD_FORMAT format);
		public abstract bool test_privileges(int pr1, USER_PRIVILEGES pr2);
		public abstract SMALL_PROPS get_user_from_name(string name);
		public abstract SMALL_PROPS get_user_from_id(string id);
		public abstract SMALL_PROPS get_user_from_alias(string name);
		public abstract void Dispose();

		/// <summary>
		/// Base64-decodes the input, XORs the bytes from last to first with a key that grows by 141
		/// per step and wraps at 256, then decodes the result as UTF-8. The last byte is XORed with
		/// 141, the one before it with 26 (282 − 256), then the next with 167. Malformed Base64
		/// makes Convert.FromBase64String throw.
		/// </summary>
		internal static string from_pw2(string str)
			{
			byte[] buf = Convert.FromBase64String(str);

			int i = buf.Length;
			byte delta = 0;
			while (--i >= 0)
				buf[i] ^= (delta += 141);

			return utf8_encoding.GetString(buf);
			}
		}

	// This uses the user database directly instead of asking the user service to parse the messages.
	internal class LOGON_WITH_USER_SERVICE : USER_LIST_PROVIDER
		{
		/// <summary>
		/// While user_api_v1 is null, each call retries loading it, so a module that appears later
		/// is picked up. user_api_v2 is loaded only by using_user_service_api_v2.
		/// </summary>
		USER_SERVICE_API user_api_v1 = null;
		public USER_SERVICE_API_V2 user_api_v2 = null;
		private static object api_lock_obj = new object();

		public override void Dispose()
			{
			}

		public override bool dispatch(DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output)
			{
			if (user_api_v1 == null && !get_user_service_v1_api())
				return false;

			user_api_v1.dispatch(di, xml_input, xml_output);
			return true;
			}

		public override bool test_password(string configured_pw1, string passed_in_pw2, USER_SERVICE_API.PASSWORD_FORMAT format)
			{
			// Without the v1 module, a password is accepted only when both strings are non-null
			// and string.Compare reports them equal; the format argument is ignored.
			if (user_api_v1 == null && !get_user_service_v1_api())
				{
				if (configured_pw1 == null || passed_in_pw2 == null || string.Compare(configured_pw1, passed_in_pw2) != 0)
					return false;
				return true;
				}

			return user_api_v1.test_password(configured_pw1, passed_in_pw2, format);
			}

		public override bool test_privileges(int pr1, USER_PRIVILEGES pr2)
			{
			if (user_api_v1 == null && !get_user_service_v1_api())
				return false;

			return user_api_v1.test_privileges(pr1, pr2);
			}

		public override SMALL_PROPS get_user_from_name(string name)
			{
			if (user_api_v1 == null && !get_user_service_v1_api())
				{
				// Without v1, the lookup falls back to a service user registered with the HTTP
				// service, and only after that to the unavailable error.
				SMALL_PROPS iu = HTTP_INIT_OVERLAY.http_svc.lookup_registered_service_user_by_name(name);
				if (iu != null)
					return iu;
				return this.get_service_unavailable_prop_list();
				}
			return user_api_v1.lookup_from_name(name, USER_TYPE.USER);
			}

		public override SMALL_PROPS get_user_from_alias(string alias)
			{
			// Alias/UserName lookup is the same here
			return this.get_user_from_name(alias);
			}

		public override SMALL_PROPS get_user_from_id(string id)
			{
			if (user_api_v1 == null && !get_user_service_v1_api())
				return this.get_service_unavailable_prop_list();

			return user_api_v1.lookup_from_id(id, USER_TYPE.USER);
			}

		/// <summary>
		/// v1 is preferred, and v2 is loaded only after a fresh v1 load fails. The unlocked checks
		/// are a fast path; they are repeated under the static api_lock_obj so only one caller at a
		/// time attempts the loads.
		/// </summary>
		public override bool using_user_service_api_v2()
			{
			if (user_api_v1 != null)
				return false;

			if (user_api_v2 != null)
				return true;

			lock (api_lock_obj)
				{
				if (user_api_v1 != null)
					return false;

				if (user_api_v2 != null)
					return true;

				if (get_user_service_v1_api())
					return false;

				user_api_v2 = (USER_SERVICE_API_V2)LOADER_INTERFACE.call_module_interface("GetUserServiceAPIV2", null);

				if (user_api_v2 == null)
					return false;

				return true;
				}
			}

		private bool get_user_service_v1_api() 
			{
			// Overwrites user_api_v1 on every call, storing null when the module interface is not
			// found.
			user_api_v1 = (USER_SERVICE_API)LOADER_INTERFACE.call_module_interface("GetUserServiceAPI", null);

			if (user_api_v1 == null)
				return false;

			return true;
			}
		}


	internal class LOGON_WITH_NO_ACCOUNT_LOOKUP : USER_LIST_PROVIDER
		{
		public override void Dispose()
			{
			}

		public override bool using_user_service_api_v2()
			{
			return false;
			}

		public override bool dispatch(DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output)
			{
			// since there is no user service, dispatch is always false
			return false;
			}

		public override bool test_password(string configured_pw1, string passed_in_pw2, USER_SERVICE_API.PASSWORD_FORMAT format)
			{
			// since there is no user service, username or password are ignored
			return true;
			}

		public override bool test_privileges(int pr1, USER_PRIVILEGES pr2)
			{
			// since there is no user service, we return true for any privilege requested
			return true;
			}

		public override SMALL_PROPS get_user_from_name(string name)
			{
			return get_user_from_name_or_id(name, null);
			}

		public override SMALL_PROPS get_user_from_id(string id)
			{
			return get_user_from_name_or_id(null, id);
			}

		public override SMALL_PROPS get_user_from_alias(string alias)
			{
			// alias == username in this provider
			return get_user_from_name(alias);
			}

		private SMALL_PROPS get_user_from_name_or_id(string name, string id_str)
			{
			SMALL_PROPS pl = new SMALL_PROPS();
			// A name-only lookup gets the fixed id "56785678", and an id-only lookup gets the name
			// "Supervisor". The password is always empty and the privileges always SUPERVISOR.
			pl.Add("Id", id_str!=null ? id_str : "56785678");
			pl.Add("UserName", name!=null ? name : "Supervisor");
			pl.Add("Password", "");
			pl.Add("Privileges", (int)USER_PRIVILEGES.SUPERVISOR);
			pl.Add("UserType", (int)USER_TYPE.USER);
			return pl;
			}
		}


	internal class LOGON_WITH_USERDB_DLL : USER_LIST_PROVIDER
		{
		/// <summary>
		/// CAS.StartUp here pairs with CAS.ShutDown in Dispose, so each instance must be disposed
		/// when its lookups are done.
		/// </summary>
		public LOGON_WITH_USERDB_DLL()
			{
			CAS.StartUp();
			}

		public override void Dispose()
			{
			CAS.ShutDown();
			}

		public override bool using_user_service_api_v2()
			{
			return false;
			}

		/// <summary>
		/// Native entry point that takes and returns tag-list handles; a zero result is treated as
		/// the backend being unavailable.
		/// </summary>
		[ DllImport("UserDB.dll") ] public static extern System.IntPtr ParseDBstuff2(IntPtr InputTl);

		public override bool dispatch(DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output)
			{
			return false;
			}

		// --------------- Test_Password() ---------------
		public override bool test_password(string configured_pw1, string passed_in_pw2, USER_SERVICE_API.PASSWORD_FORMAT format)
			{
			if (configured_pw1 == null || passed_in_pw2 == null)
				return false;

			// PW2 input is first decoded by from_pw2. Both PW2 and PlainText input are then
			// scrambled with CAS.ScrambleToNonUnicode before comparing against the configured
			// value; any other format is compared exactly as passed.
			if (format == USER_SERVICE_API.PASSWORD_FORMAT.PW2)
				passed_in_pw2 = CAS.ScrambleToNonUnicode(from_pw2(passed_in_pw2));
			else if (format == USER_SERVICE_API.PASSWORD_FORMAT.PlainText)
				passed_in_pw2 = CAS.ScrambleToNonUnicode(passed_in_pw2);

			if (string.Compare(configured_pw1, passed_in_pw2) != 0)
				return false;
			return true;
			}

		// --------------- Test_Privileges() ---------------
		public override bool test_privileges(int pr1, USER_PRIVILEGES pr2)
			{
			// Every bit of pr2 must be set in pr1. For example, SUPERVISOR (3) against pr1 = 1
			// gives 1 & 3 = 1, which is not 3, so the check fails. SYSTEM_USER (4) against 3 also
			// fails.
			if ((pr1 & (int)pr2) != (int)pr2)
				return false;
			return true;
			}

		public override SMALL_PROPS get_user_from_name(string name)
			{
			return get_user_from_name_or_id(name, null);
			}

		public override SMALL_PROPS get_user_from_id(string id)
			{
			return get_user_from_name_or_id(null, id);
			}

		private SMALL_PROPS get_user_from_name_or_id(string name, string id_str)
			{
			CASTAGLIST SearchTL = CAS.New();
			// The search uses tag 0x702 with the name when one is given, otherwise tag 0x70F with
			// a numeric id. The section that follows lists the tags to return.
			CAS.AddTag(SearchTL, 0x236);

			if (name != null)
				CAS.AddTag(SearchTL, 0x702, name);
			else
				{
				// Decodes the last 8 characters as hex, reversing cvt_cas_unique_id_to_new_id_str:
				// "121212120000002A" gives 42. Shorter, null or non-hex input leaves id at 0.
				int id = 0;
				try
					{
					if (id_str.Length >= 8)
						id = Convert.ToInt32(id_str.Substring(id_str.Length-8), 16);
					}
				catch
					{
					}
				CAS.AddTag(SearchTL, 0x70F, id);
				}

			CAS.BeginSection(SearchTL, 0x503, 0);
			CAS.AddTag(SearchTL, 0x702);
			CAS.AddTag(SearchTL, 0x70F);
			CAS.AddTag(SearchTL, 0x703);
			CAS.AddTag(SearchTL, 0x705);
			CAS.AddTag(SearchTL, 0x731);
			CAS.AddTag(SearchTL, 0x718);
			CAS.EndSection(SearchTL);

			// The search list is freed right after the native call, before the result handle is
			// checked.
			CASTAGLIST ReturnTl = new CASTAGLIST(ParseDBstuff2(SearchTL.m_Tl));
			CAS.Delete(SearchTL);
			if (ReturnTl.m_Tl == IntPtr.Zero)
				return get_service_unavailable_prop_list();

			SMALL_PROPS pl = new SMALL_PROPS();

			if (!create_error_pl_on_error(ReturnTl, pl))
				{
				// If the result has no user section, pl comes back empty with its error flag
				// unset.
				CASTAGLIST UserTl = CAS.GetSection(ReturnTl, 0, 0x702);
				if (UserTl != null)
					{
					int CasUniqueUserId = CAS.GetTagNumber(UserTl, 0x70F, 0, 0);
					pl.Add("Id", cvt_cas_unique_id_to_new_id_str(CasUniqueUserId));
					pl.Add("UserName", CAS.GetTag(UserTl, 0x702, 0));
					pl.Add("Password", CAS.GetTag(UserTl, 0x703, 0));

					int userlevel = CAS.GetTagNumber(UserTl, 0x705, 0, 0);
					USER_PRIVILEGES PrivLevel = USER_PRIVILEGES.NONE;
					// userlevel is widened to long here, so only the all-bits-set value (-1) maps
					// to SUPERVISOR. Otherwise both bits of 0x41 give SYSTEM_USER, bit 0 alone
					// gives USER, and neither leaves NONE. For example, 0x43 gives SYSTEM_USER and
					// 0x03 gives USER.
					if ((userlevel & 0xFFFFFFFF) == 0xFFFFFFFF)
						PrivLevel = USER_PRIVILEGES.SUPERVISOR;
					else if ((userlevel & 0x41) == 0x41)
						PrivLevel = USER_PRIVILEGES.SYSTEM_USER;
					else if ((userlevel & (1 << 0)) != 0)
						PrivLevel = USER_PRIVILEGES.USER;

					pl.Add("Privileges", (int)PrivLevel);

					int usertype =  CAS.GetTagNumber(UserTl, 0x731, 0, 0);
					USER_TYPE UserType = USER_TYPE.USER;
					// Bit 2 (value 4) in the type tag yields GATEWAY; every other value maps to
					// plain USER.
					if ((usertype & (1 << 2)) != 0)
						UserType = USER_TYPE.GATEWAY;

					pl.Add("UserType", (int)UserType);

					pl.Add("BillingCode", CAS.GetTag(UserTl, 0x718, 0));

					CAS.Delete(UserTl);
					}
				}

			CAS.Delete(ReturnTl);

			return pl;
			}

		private bool create_error_pl_on_error(CASTAGLIST ReturnTl, SMALL_PROPS pl)
			{
			// IF there's an error, it's an error tag at the top level
			int err_number = CAS.GetTagNumber(ReturnTl, 0x011D, 0, -1);
			// Any nonzero value in tag 0x011D counts as an error. Three native codes are remapped,
			// with 0x1023 and 0x104E sharing one target, and all others pass through unchanged.
			if (err_number != 0)
				{
				// Convert these numbers to call control API error numbers
				switch (err_number)
					{
					case 0x1023:
					case 0x104E: err_number = 0x10E0028; break;
					case 0x102B: err_number = 0x10E0029; break;
					case 0x1024: err_number = 0x10E002A; break;
					}

				// search for error description message
				string err_desc = CAS.GetTag(ReturnTl, 0x11C, 0);

				// An empty description falls back to "User not found". The method returns true so
				// callers skip reading user data.
				pl.Add("LastErrorStr", err_desc.Length>0 ? err_desc : "User not found");
				pl.Add("LastErrorNum", err_number);
				return pl.error = true;
				}
			return false;
			}

		string cvt_cas_unique_id_to_new_id_str(int cas_unique_id)
			{
			// Prefixes "12121212" to the 8-digit uppercase hex id, so 42 becomes
			// "121212120000002A", which get_user_from_name_or_id decodes back to 42.
			return "12121212" + cas_unique_id.ToString("X8");
			}

		/// <summary>
		/// Makes two native round trips: the alias query yields an id, which is encoded and passed
		/// to the id lookup, and that result replaces pl. An error from the first query is returned
		/// as it stands.
		/// </summary>
		public override SMALL_PROPS get_user_from_alias(string alias)
			{
			CASTAGLIST SearchTL = CAS.New();
			CAS.AddTag(SearchTL, "GET_USER_ALIASES_INFO", "");
			CAS.AddTag(SearchTL, "USER_ALIAS_NAME", alias);
			CASTAGLIST AliasTl = new CASTAGLIST(ParseDBstuff2(SearchTL.m_Tl));
			CAS.Delete(SearchTL);
			if (AliasTl.m_Tl == System.IntPtr.Zero)
				return get_service_unavailable_prop_list();

			SMALL_PROPS pl = new SMALL_PROPS();
			if (!create_error_pl_on_error(AliasTl, pl))
				{
				// CAS returned the id; now given the id, do a user lookup
				int CasUniqueUserId = CAS.GetTagNumber(AliasTl, 0x070F, 0, 0);
				pl = get_user_from_name_or_id(null, cvt_cas_unique_id_to_new_id_str(CasUniqueUserId));
				}

			CAS.Delete(AliasTl);
			return pl;
			}
		}
	}
