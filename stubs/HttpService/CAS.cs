// Compile-only stand-in for the CAS tag-list API (native CAS/UserDB.dll wrapper, Windows only).
// HttpService uses it only with <ns6_user_lookup>true</ns6_user_lookup>; here every call fails, so that lookup cannot start.
using System;

namespace TalriVia
{
	public class CASTAGLIST
	{
		public IntPtr m_Tl;

		public CASTAGLIST(IntPtr tl)
		{
			m_Tl = tl;
		}
	}

	public static class CAS
	{
		static Exception not_available()
		{
			return new NotSupportedException("CAS tag-list API (UserDB.dll) is not available");
		}

		public static void StartUp() { throw not_available(); }
		public static void ShutDown() { throw not_available(); }
		public static string ScrambleToNonUnicode(string str) { throw not_available(); }
		public static CASTAGLIST New() { throw not_available(); }
		public static void AddTag(CASTAGLIST tl, int tag) { throw not_available(); }
		public static void AddTag(CASTAGLIST tl, int tag, string value) { throw not_available(); }
		public static void AddTag(CASTAGLIST tl, int tag, int value) { throw not_available(); }
		public static void AddTag(CASTAGLIST tl, string tag, string value) { throw not_available(); }
		public static void BeginSection(CASTAGLIST tl, int tag, int value) { throw not_available(); }
		public static void EndSection(CASTAGLIST tl) { throw not_available(); }
		public static void Delete(CASTAGLIST tl) { throw not_available(); }
		public static CASTAGLIST GetSection(CASTAGLIST tl, int index, int tag) { throw not_available(); }
		public static int GetTagNumber(CASTAGLIST tl, int tag, int index, int default_value) { throw not_available(); }
		public static string GetTag(CASTAGLIST tl, int tag, int index) { throw not_available(); }
	}
}
