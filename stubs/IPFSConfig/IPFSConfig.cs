// Stand-in for the Port Server's configuration program IPFSConfig.exe (not in the tree): runs the database commands of the file named by /COMMAND=<file> that the setup program (006) writes, on the SQL server named in each, and writes each command's status back into the file.
using System;
using System.Data.Common;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Knows GetTableCountsPreDelete (the tables of the database, with their record counts),
	/// CreateDatabase (an existing one is dropped first) for DbType MySQL and MSSQL, and the
	/// servers list of UpdateServer and RemoveServer in a table of its own layout. The table
	/// layouts of the Port Server are not in this tree, so CreateTable and every other command
	/// are answered with an error status.
	/// </summary>
	static class IPFSConfig
	{
		static int Main(string[] args)
		{
			string file = null;
			foreach (string arg in args)
				if (arg.StartsWith("/COMMAND=", StringComparison.OrdinalIgnoreCase))
					file = arg.Substring(9).Trim('"');
			if (file == null)
			{
				Console.Error.WriteLine("usage: IPFSConfig /COMMAND=<file>");
				return 1;
			}

			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlNode cmd in doc.DocumentElement.SelectNodes("*"))
			{
				string status = null;
				try
				{
					status = run(cmd);
				}
				catch (Exception ex)
				{
					status = ex.Message;
				}
				XmlDoc.SetElementText(cmd, "Status", status ?? "OK");
				XmlDoc.SetElementText(cmd, "StatusNum", status == null ? "0" : "1");
			}
			doc.Save(file);
			return 0;
		}

		/// <summary>
		/// Returns null when done, else the error.
		/// </summary>
		static string run(XmlNode cmd)
		{
			if (cmd.Name != "CreateDatabase" && cmd.Name != "GetTableCountsPreDelete" && cmd.Name != "UpdateServer" && cmd.Name != "RemoveServer")
				return "IPFSConfig stand-in: " + cmd.Name + " is not done here (the Port Server's table layouts are not in this tree)";

			DATABASE_UTIL db;
			switch (XmlDoc.GetElementText(cmd, "DbType"))
			{
				case "MySQL": db = new MySQL_UTIL(false); break;
				case "MSSQL": db = new SQL_UTIL(false); break;
				default: return "IPFSConfig stand-in: only MySQL and SQL Server databases are handled";
			}
			string database = XmlDoc.GetElementText(cmd, "Database");
			if (!db.connect_to_server(XmlDoc.GetElementText(cmd, "SqlServer"), XmlDoc.GetElementText(cmd, "UserName"), IPFS_CORE.pw2(XmlDoc.GetElementText(cmd, "PW2"), false), null)
			 || !db.open_connection(null))
				return db.last_error_str;
			try
			{
				if (cmd.Name == "UpdateServer" || cmd.Name == "RemoveServer")
					return db.change_database(database) ? server_list(db, cmd) : db.last_error_str;
				bool exists = db.find_database(database);
				if (cmd.Name == "CreateDatabase")
				{
					if (exists && !db.delete_database(database))
						return db.last_error_str;
					return db.create_database(database, null, 0) ? null : db.last_error_str;
				}
				if (exists)
				{
					if (!db.change_database(database))
						return db.last_error_str;
					foreach (SMALL_PROPS table in db.get_tables())
					{
						string name = table.get_str(DATABASE_UTIL.prop_Name);
						XmlNode node = XmlDoc.AddElement(cmd, "Table", name);
						XmlDoc.AddAttribute(node, "RecordCount", db.get_record_count(name).ToString());
					}
				}
				return null;
			}
			finally
			{
				db.close_connection();
			}
		}

		/// <summary>
		/// One row per server. UpdateServer adds or changes the server's row and answers
		/// NameConflict when another server has its name, OtherServers when it is new and servers
		/// of its type are there already; RemoveServer deletes the row.
		/// </summary>
		static string server_list(DATABASE_UTIL db, XmlNode cmd)
		{
			string table = "`" + XmlDoc.GetElementText(cmd, "Table").Replace("`", "``") + "`";
			sql(db, "CREATE TABLE IF NOT EXISTS " + table + " (ServerGuid VARCHAR(36) NOT NULL PRIMARY KEY, ServerType VARCHAR(16), ServerId VARCHAR(255), Url VARCHAR(1024), ProxyUrl VARCHAR(1024))");
			string guid = XmlDoc.GetElementText(cmd, "ServerGuid").ToLowerInvariant(), type = XmlDoc.GetElementText(cmd, "ServerType");
			if (cmd.Name == "RemoveServer")
			{
				sql(db, "DELETE FROM " + table + " WHERE ServerGuid=@g", "@g", guid);
				return null;
			}
			string id = XmlDoc.GetElementText(cmd, "ServerId");
			if (Convert.ToInt64(sql(db, "SELECT COUNT(*) FROM " + table + " WHERE ServerId=@id AND ServerGuid<>@g", "@id", id, "@g", guid)) > 0)
			{
				XmlDoc.SetElementText(cmd, "NameConflict", "1");
				return null;
			}
			bool is_new = Convert.ToInt64(sql(db, "SELECT COUNT(*) FROM " + table + " WHERE ServerGuid=@g", "@g", guid)) == 0;
			if (is_new && Convert.ToInt64(sql(db, "SELECT COUNT(*) FROM " + table + " WHERE ServerType=@t", "@t", type)) > 0)
				XmlDoc.SetElementText(cmd, "OtherServers", "1");
			sql(db, "REPLACE INTO " + table + " (ServerGuid, ServerType, ServerId, Url, ProxyUrl) VALUES (@g, @t, @id, @u, @p)",
				"@g", guid, "@t", type, "@id", id, "@u", XmlDoc.GetElementText(cmd, "Url"), "@p", XmlDoc.GetElementText(cmd, "ProxyUrl"));
			return null;
		}

		static object sql(DATABASE_UTIL db, string text, params string[] parameters)
		{
			using (DbCommand c = db.create_command())
			{
				c.CommandText = text;
				for (int i = 0; i < parameters.Length; i += 2)
				{
					DbParameter p = c.CreateParameter();
					p.ParameterName = parameters[i];
					p.Value = (object)parameters[i + 1] ?? DBNull.Value;
					c.Parameters.Add(p);
				}
				return c.ExecuteScalar();
			}
		}
	}
}
