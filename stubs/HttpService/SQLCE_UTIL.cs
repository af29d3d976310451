// Stand-in for SQLCE_UTIL, the SQL Server Compact back end (System.Data.SqlServerCe, Windows-native, not available here).
// A database named in <SqlService><SqlCeMap Db="..."> is answered with the error below; no connection is made.
namespace TalriVia
{
	public class SQLCE_UTIL : ODBC_UTIL
	{
		public SQLCE_UTIL()
		{
			db_type = DATABASE_TYPE.SQLCE;
		}

		public override bool connect_to_server(string server_name, string user_name, string user_password, string database_name, int connect_timeout_seconds)
		{
			last_error_str = "SQL Server Compact is not available on this platform";
			return false;
		}
	}
}
