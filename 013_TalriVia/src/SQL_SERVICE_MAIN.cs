/*
 * Runs the SQL service commands: reading rows from a table, listing a table's columns, and adding,
 * modifying or deleting a column. Each command reads its parameters from child elements of an XML
 * command node. open_target_api then picks a SQL Server, ODBC or SQL CE helper and may rewrite the
 * server and database names. DB_TRANSACTION opens the connection while holding a slot of a
 * four-slot semaphore, and it closes the connection and frees the slot on dispose. Results and a
 * final status are written to the DISPATCH_RESPONSE, and API_LOG records entry, exit and errors.
 * read_config loads the defaults and the SQL CE name map used when choosing the backend.
 */
namespace TalriVia 
{
	using System;
	using System.Threading;
	using System.Xml;
	using System.Collections.Generic;
	using static TalriVia.Utils;

	internal class SQL_SERVICE_MAIN : IDisposable {

		private string DefaultSqlServer = string.Empty;
		private string DefaultOdbcDsn = string.Empty;
		/// <summary>
		/// At most four DB_TRANSACTION instances hold connections at once; a fifth blocks in
		/// WaitOne until one is disposed.
		/// </summary>
		private Semaphore throttle = new Semaphore(4, 4);
		private byte[] byte_array_of_zero = new byte[1];

		private bool DefaultToOdbc;
        /// <summary>
        /// Keys are upper-cased database names and values are the mapped SQL CE paths. The map
        /// stays null until read_config finds a SqlCeMap entry.
        /// </summary>
        private Dictionary<string, string> SqlCeMap = null;

		/// <summary>
		/// DB_TRANSACTION.Dispose swallows exceptions from Release, so a transaction still open
		/// after this does not throw when it ends.
		/// </summary>
		public void Dispose() {
			if (throttle != null) {
				throttle.Close();
				throttle = null;
			}
		}

		/// <summary>
		/// Validates the parameters, resolves the column list and runs one query, writing each row
		/// as a Record section. A validation or database error becomes the response status instead
		/// of an exception.
		/// </summary>
		public void Query(XmlNode cmd_node, DISPATCH_RESPONSE response) {

			DATABASE_UTIL db = null;
			// Log must be assigned before any command runs. API_LOG reads its LogLevel in the
			// constructor, which sits outside the try block.
			API_LOG l = new API_LOG(Log);
			l.enter("Query");

			try {
				FB_ERROR error_or_null = null;

				// get data from XML
				string server_name = xml_node_str(cmd_node, "Server", "");
				string odbc_dsn = xml_node_str(cmd_node, "OdbcDsn", "");
				string database_name = xml_node_str(cmd_node, "Database", "");
				string table_name = xml_node_str(cmd_node, "Table", "");
				string where_str = xml_node_str(cmd_node, "Select", "");
				string orderby_str = xml_node_str(cmd_node, "OrderBy", "");
				int dt_is_local  = xml_node_int(cmd_node, "DateTimeIsLocal", 0);
				XmlNodeList col_list_nodes = cmd_node.SelectNodes("Column");

				// server_name and database_name may be rewritten here, so the logging and the
				// checks below see the resolved values.
				db = open_target_api(ref server_name, odbc_dsn, ref database_name);

				if (Log.LogDebug) { l.WriteEvent("Server: "  +  server_name, null); }
				if (Log.LogDebug) { l.WriteEvent("Database: " + database_name, null); }
				if (Log.LogDebug) { l.WriteEvent("Table: " + table_name, null); }
				if (Log.LogDebug) { l.WriteEvent("Select: " + where_str, null); }
				if (Log.LogDebug) { l.WriteEvent("OrderBy: " + orderby_str, null); }
				if (Log.LogDebug) { l.WriteEvent("DateTimeIsLocal: " + dt_is_local, null); }

				// A server name is required only for the MSSQL helper. For ODBC, server_name
				// already holds the DSN, and SQL CE is connected through the mapped path.
				if ((server_name.Length == 0) && (db.db_type == DATABASE_UTIL.DATABASE_TYPE.MSSQL)) {
					error_or_null = new FB_ERROR("Missing 'Server' name");
				} else if (database_name.Length == 0) {
					error_or_null = new FB_ERROR("Missing 'Database' name");
				} else if (table_name.Length == 0) {
					error_or_null = new FB_ERROR("Missing 'Table' name");
				} else if (col_list_nodes.Count == 0) {
					error_or_null = new FB_ERROR("Missing 'Column' definitions");
				} else if ( ! validate_sql_syntax(where_str)) {
					error_or_null = new FB_ERROR("Invalid 'Select'");
				} else {
					string[] names = new string[col_list_nodes.Count];
					string[] sqls = new string[col_list_nodes.Count];
					SQL_QUERY_DATA_TYPE[] types = new SQL_QUERY_DATA_TYPE[col_list_nodes.Count];

					int unique_column_index = -1;
					bool binary_field_seen = false;

					int i = 0;
					foreach (XmlNode col_node in  col_list_nodes) {

						names[i] = xml_node_str(col_node, "Name", "");
						// The SQL expression defaults to the column's Name.
						sqls[i] = xml_node_str(col_node, "Sql", names[i]);

						try {
							string type_str = xml_node_str(col_node, "Type", SQL_QUERY_DATA_TYPE.UNKNOWN.ToString());
							// Type names are matched case-insensitively, so "image" gives IMAGE.
							// An unknown name throws and falls back to UNKNOWN in the catch, and
							// binary columns are then not detected.
							SQL_QUERY_DATA_TYPE sqt = (SQL_QUERY_DATA_TYPE) Enum.Parse(typeof(SQL_QUERY_DATA_TYPE), type_str, true);
							types[i] = sqt;

							if (sqt == SQL_QUERY_DATA_TYPE.BINARY || sqt == SQL_QUERY_DATA_TYPE.IMAGE) {
								binary_field_seen = true;
							} else {
								// If several columns are flagged, the last one wins. Binary and
								// image columns are never used as the key.
								if (xml_node_int(col_node, "Unique", 0) != 0 ||
									 xml_node_int(col_node, "Identity", 0) != 0) {
										unique_column_index = i;
								}
							}
						} catch {
							types[i] = SQL_QUERY_DATA_TYPE.UNKNOWN;
						}
						i++;
					}

					if (binary_field_seen && unique_column_index == -1) {
						error_or_null = new FB_ERROR("A 'Unique' column must be specified to retrieve binary data");
					} else {

						using (DB_TRANSACTION db_transaction = new DB_TRANSACTION()) {

							if (!db_transaction.init(this, db, server_name, database_name, cmd_node)) {
								error_or_null = new FB_ERROR(db.last_error_str);
							} else {

								db.datetime_is_local = dt_is_local != 0;

								// Count caps the rows, with the helper's default applying when
								// Count is missing. OrderBy "a, b DESC" becomes the list ["a", " b
								// DESC"], and an empty Select passes null.
								object[][] arrays_of_rows = (object[][])
									db.query(table_name, xml_node_int(cmd_node, "Count", DATABASE_UTIL.DEFAULT_MAX_QUERY_RESULT_ROWS),
										sqls, where_str.Length > 0 ? where_str : null, (orderby_str.Length > 0) ? orderby_str.Split(new char[] { ',' }) : null);

								if (arrays_of_rows != null) {
									foreach (object[] row in arrays_of_rows) {
										response.BeginSection("Record");

										// Values are paired with names and types by position, so a
										// row is read in the order of the Column elements.
										int column_index = 0;
										foreach (object result in row) {

											if (result == null) {
												response.AddTag(names[column_index], "null");
											} else {
												switch (types[column_index]) {
													case SQL_QUERY_DATA_TYPE.XML:
														// XML columns are written raw, not escaped as text.
														response.AddRaw(result.ToString());
														break;
													case SQL_QUERY_DATA_TYPE.BINARY:
													case SQL_QUERY_DATA_TYPE.IMAGE:
														response.BeginSection(names[column_index]);
														// Each binary value is fetched with a second lookup
														// keyed on the unique column, with single quotes
														// doubled. For example, id O'Brien gives
														// id='O''Brien'.
														if (!db.read_base64_string_from_column(table_name,
															names[unique_column_index] + "='" + row[unique_column_index].ToString().Replace("'", "''") + "'",
															names[column_index], response.xml_text_writer, byte_array_of_zero)) {
															error_or_null = new FB_ERROR(db.last_error_str);
														}
														response.EndSection();
														break;
													default:
														response.AddTag(names[column_index], result.ToString());
														break;
												}
											}
											column_index++;
										}
										response.EndSection();
										// After a binary read fails, the current Record is closed
										// and the remaining rows are skipped.
										if (error_or_null != null) {
											break;
										}
									}
								} else {
									error_or_null = new FB_ERROR(db.last_error_str);
								}
							}
						}
					}
				}

				if (error_or_null == null) {
					response.AddStatus(response.Status);
				} else {
					l.set_dbg_str(error_or_null.error_message);
					response.AddStatus(error_or_null.error_message, error_or_null.error_number);
				}
			} catch (Exception e) {
				response.set_status(FB_ROOT.ERROR, e.Message, e.StackTrace);
				l.set_exception_dbg_str(e.ToString());
			}
			l.leave();
		}

		enum SQL_QUERY_DATA_TYPE { INT, STRING, XML, BINARY, IMAGE, UNKNOWN };

		/// <summary>
		/// Returns false only when a ';' appears outside a single-quoted literal; inside a literal,
		/// two quotes in a row count as an escaped quote. For example, "a='x;y'" and "a='it''s'"
		/// pass, while "a=1; b" fails. An empty string passes.
		/// </summary>
		private bool validate_sql_syntax(string where_str) {

			bool in_string_literal = false;
			char[] ca = where_str.ToCharArray();
			int j = ca.Length;
			int i = 0;

			while (i < j) {
				char c = ca[i++];
				if (c == '\'') {
					if (!in_string_literal) {
						in_string_literal = true;
					} else {
						// A quote that is the last character ends the scan with a true result.
						if (i >= j) {
							break;
						}
						// in string literal
						if (ca[i] == '\'') {
							// escaped quote
							i++;
						} else {
							in_string_literal = false;
						}
					}
				} else if (c == ';' && !in_string_literal) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes one Column section per column of the table, holding its name, type and size,
		/// using the same validation and status handling as Query.
		/// </summary>
		public void QueryColumns(XmlNode cmd_node, DISPATCH_RESPONSE response) {

			DATABASE_UTIL db = null;
			API_LOG l = new API_LOG(Log);
			l.enter("QueryColumns");

			try {
				FB_ERROR error_or_null = null;

				string server_name = xml_node_str(cmd_node, "Server", "");
				string odbc_dsn = xml_node_str(cmd_node, "OdbcDsn", "");
				string database_name = xml_node_str(cmd_node, "Database", "");
				string table_name = xml_node_str(cmd_node, "Table", "");

				db = open_target_api(ref server_name, odbc_dsn, ref database_name);

				if (Log.LogDebug) { l.WriteEvent("Server: " + server_name, null); }
				if (Log.LogDebug) { l.WriteEvent("Database: " + database_name, null); }
				if (Log.LogDebug) { l.WriteEvent("Table: " + table_name, null); }

				if ((server_name.Length == 0) && (db.db_type == DATABASE_UTIL.DATABASE_TYPE.MSSQL)) {
					error_or_null = new FB_ERROR("Missing 'Server' name");
				} else if (database_name.Length == 0) {
					error_or_null = new FB_ERROR("Missing 'Database' name");
				} else if (table_name.Length == 0) {
					error_or_null = new FB_ERROR("Missing 'Table' name");
				} else {
					using (DB_TRANSACTION db_transaction = new DB_TRANSACTION()) {
						if (!db_transaction.init(this, db, server_name, database_name, cmd_node)) {
							error_or_null = new FB_ERROR(db.last_error_str);
						} else {
							// do the actual work here, call other objects, etc.
							SMALL_PROPS[] results_or_null  =  db.get_columns(table_name);
							if (results_or_null != null) {
								foreach (SMALL_PROPS row in results_or_null) {
									response.BeginSection("Column");
									response.AddTag("Name", row.get_str("Name"));
									response.AddTag("Type", row.get_str("Type"));
									response.AddTag("Length", row.get_int("Size").ToString());
									response.EndSection();
								}
							} else {
								error_or_null = new FB_ERROR(db.last_error_str);
							}
						}
					}
				}

				if (error_or_null == null) {
					response.AddStatus(response.Status);
				} else {
					l.set_dbg_str(error_or_null.error_message);
					response.AddStatus(error_or_null.error_message, error_or_null.error_number);
				}
			} catch (Exception e) {
				response.set_status(FB_ROOT.ERROR, e.Message, e.StackTrace);
				l.set_exception_dbg_str(e.ToString());
			}
			l.leave();
		}

		public enum COLUMN_FUNCTION { Add, Modify, Delete };
		public void ColumnFunctions(XmlNode cmd_node, USER_ID user_id, COLUMN_FUNCTION cf, DISPATCH_RESPONSE response) {

			DATABASE_UTIL db = null;
			API_LOG l = new API_LOG(Log);
			if (cf == COLUMN_FUNCTION.Add) {
				l.enter("AddColumn");
			} else if (cf == COLUMN_FUNCTION.Modify) {
				l.enter("ModifyColumn");
			} else {
				l.enter("DeleteColumn");
			}

			try {
				FB_ERROR error_or_null = null;

				// Both bits must be present. A user with P_READ alone fails, because the masked
				// value then differs from the combined mask.
				if ((user_id.privileges & (USER_ID.P_READ | USER_ID.P_MODIFY)) != (USER_ID.P_READ | USER_ID.P_MODIFY)) {
					error_or_null = new FB_ERROR("Access denied");
				} else {
					string server_name = xml_node_str(cmd_node, "Server", "");
					string odbc_dsn = xml_node_str(cmd_node, "OdbcDsn", "");
					string database_name = xml_node_str(cmd_node, "Database", "");
					string table_name = xml_node_str(cmd_node, "Table", "");
					string col_str = xml_node_str(cmd_node, "Column", "");

					db = open_target_api(ref server_name, odbc_dsn, ref database_name);

					if (Log.LogDebug) { l.WriteEvent("Server: " + server_name, null); }
					if (Log.LogDebug) { l.WriteEvent("Database: " + database_name, null); }
					if (Log.LogDebug) { l.WriteEvent("Table: " + table_name, null); }
					if (Log.LogDebug) { l.WriteEvent("Column: " + col_str, null); }

					if ((server_name.Length == 0) && (db.db_type == DATABASE_UTIL.DATABASE_TYPE.MSSQL)) {
						error_or_null = new FB_ERROR("Missing 'Server' name");
					} else if (database_name.Length == 0) {
						error_or_null = new FB_ERROR("Missing 'Database' name");
					} else if (table_name.Length == 0) {
						error_or_null = new FB_ERROR("Missing 'Table' name");
					} else if (col_str.Length == 0) {
						error_or_null = new FB_ERROR("Missing 'Column' definition");
					} else {
						using (DB_TRANSACTION db_transaction = new DB_TRANSACTION()) {
							if (!db_transaction.init(this, db, server_name, database_name, cmd_node)) {
								error_or_null = new FB_ERROR(db.last_error_str);
							} else {
								// do the actual work here, call other objects, etc.
								bool result;
								// col_str is passed unchanged to the database helper, which
								// interprets it.
								if (cf == COLUMN_FUNCTION.Add) {
									result = db.add_column(table_name, col_str);
								} else if (cf == COLUMN_FUNCTION.Modify) {
									result = db.modify_column(table_name, col_str);
								} else {
									result = db.delete_column(table_name, col_str);
								}
								if (!result) {
									error_or_null = new FB_ERROR(db.last_error_str);
								}
							}
						}
					}
				}

				if (error_or_null == null) {
					response.AddStatus(response.Status);
				} else {
					l.set_dbg_str(error_or_null.error_message);
					response.AddStatus(error_or_null.error_message, error_or_null.error_number);
				}
			} catch (Exception e) {
				response.set_status(FB_ROOT.ERROR, e.Message, e.StackTrace);
				l.set_exception_dbg_str(e.ToString());
			}
			l.leave();
		}

		/// <summary>
		/// Backend choice runs in a fixed order. A SqlCeMap hit wins first, even when a server is
		/// given. Next, with no server, ODBC is used if DefaultToOdbc is set or a DSN is given,
		/// with the DSN in server_name and "ODBC" as the database name. Otherwise SQL Server is
		/// used with the default server.
		/// </summary>
		private DATABASE_UTIL open_target_api(ref string server_name, string odbc_dsn, ref string database_name) {

            string mappedPath;
            if (SqlCeMap != null && 
                SqlCeMap.TryGetValue(database_name.ToUpper(), out mappedPath)) {
                database_name  =  mappedPath;
                return new SQLCE_UTIL();
            }

			if (server_name.Length == 0) {
				if (DefaultToOdbc  ||  odbc_dsn.Length != 0) {
					server_name = (odbc_dsn.Length != 0) ? odbc_dsn : DefaultOdbcDsn;
					database_name = "ODBC";
					return new ODBC_UTIL();
				} else {
					server_name = DefaultSqlServer;
				}
			}
			return new SQL_UTIL(false);
		}

		//
		// Reads .config file
		//
		public FB_ERROR read_config(string override_config_file_name) {

			FB_ERROR error_or_null = null;
			string fullpath_config_xml = LOADER_SERVER.config_filename;

			int retries = 6;

			while (true) {

				// we do a re-read config and this created a locking problem with the XmlDocument Load
				// lets do several retries here.
				try {
					error_or_null = null;

					XmlDocument doc = new XmlDocument();
					doc.Load(fullpath_config_xml);

					//
					// SqlService
					//
					XmlNode sqlService_node = doc.DocumentElement.SelectSingleNode("SqlService");

					if (sqlService_node != null) {
						try {
							DefaultSqlServer = xml_node_str(sqlService_node, "SqlServer", string.Empty);
							DefaultOdbcDsn = xml_node_str(sqlService_node, "OdbcDsn", string.Empty);
							DefaultToOdbc = (xml_node_str(sqlService_node, "DefaultApi", "SQL").ToUpper() == "ODBC");
							// DefaultApi is compared case-insensitively, so "odbc" also selects
							// ODBC.
							if (DefaultToOdbc && DefaultOdbcDsn.Length == 0) {
								error_or_null = new FB_ERROR(HTTP_SERVICE_MSG_CLASS.IIS_SERVICE_CONFIG_ERROR, "Must provide OdbcDsn if DefaultApi is ODBC");
							}
                            foreach (XmlNode sqceMapNode in sqlService_node.SelectNodes("SqlCeMap")) {
                                XmlAttribute nameAttr = sqceMapNode.Attributes["Db"];
                                if (nameAttr != null &&
                                    sqceMapNode.InnerText.Length > 0) {
                                    if (SqlCeMap == null) {
                                        SqlCeMap = new Dictionary<string, string>();
                                    }
                                    // The map is not cleared between reads. A later read
                                    // overwrites entries with the same name and keeps the others.
                                    SqlCeMap[nameAttr.Value.ToUpper()] = sqceMapNode.InnerText.Trim();
                                }
                            }
						} catch (Exception e) {
							error_or_null = new FB_ERROR(HTTP_SERVICE_MSG_CLASS.IIS_SERVICE_CONFIG_FILE_ERROR, e.ToString());
						}
					}
					// A successful load ends the loop even when the SqlService section produced an
					// error.
					break;
				} catch (Exception) {
					//
					// otherwise cannot open the config file...
					//
					error_or_null = new FB_ERROR(HTTP_SERVICE_MSG_CLASS.IIS_SERVICE_CONFIG_MISSING_ERROR, fullpath_config_xml);
				}
				
				// The file is loaded at most six times, with a 100 ms pause between failed
				// attempts.
				if ((retries -= 1) <= 0)
					break;
				System.Threading.Thread.Sleep(100);
			}
			return error_or_null;
		}

		/// <summary>
		/// Returns the node's trimmed inner text. The default is returned when the node is missing
		/// or the XPath throws.
		/// </summary>
		internal static string xml_node_str(XmlNode node, string select, string default_value) {
			string result = default_value;
			try {
				XmlNode new_node = node.SelectSingleNode(select);
				if (new_node != null) {
					result = new_node.InnerText.Trim();
				}
			} catch (Exception) {
			}
			return result;
		}

		internal int xml_node_int(XmlNode node, string select, int default_value) {
			int result = default_value;
			try {
				XmlNode new_node = node.SelectSingleNode(select);
				if (new_node != null) {
					// Non-numeric text makes Convert throw, which is swallowed, so the default is
					// returned.
					result = Convert.ToInt32(new_node.InnerText);
				}
			} catch (Exception) {
			}
			return result;
		}

		
		/// <summary>
		/// Pairs a connection with one throttle slot for the length of a using block.
		/// </summary>
		class DB_TRANSACTION : IDisposable {

			private DATABASE_UTIL db;
			private SQL_SERVICE_MAIN sql_main;


			public bool init(SQL_SERVICE_MAIN sql_main, DATABASE_UTIL db, string server_name, string database_name, XmlNode cmd_node)
			{
				return init(sql_main, db, server_name, database_name, xml_node_str(cmd_node, "UserName", string.Empty), xml_node_str(cmd_node, "Password", string.Empty));
			}

			public bool init(SQL_SERVICE_MAIN sql_main, DATABASE_UTIL db, string server_name, string database_name, string user_name, string password)
			{
				try {

					// sql_main is set only after the slot is acquired. Dispose therefore releases
					// the slot only when it was taken, even if connecting later fails.
					if (sql_main.throttle.WaitOne()) {

						this.sql_main = sql_main;

                        if (db.db_type == DATABASE_UTIL.DATABASE_TYPE.SQLCE) {
                            // For SQL CE, database_name already holds the mapped path from
                            // open_target_api.
                            server_name = "Data Source="  +  database_name;
                        }

						// An empty UserName sends null credentials, and any Password is then
						// ignored.
						if (user_name.Length == 0) {
							password = null;
							user_name = null;
						}

						if (db.connect_to_server(server_name, user_name, password, database_name) 
							&& db.open_connection(database_name)) {
							this.db = db;
							return true;
						}
					}
				} catch (Exception e) {
					// The exception message is stored where the callers read it for their error
					// status.
					db.last_error_str = e.Message;
				}
				return false;
			}

			/// <summary>
			/// Closes the connection and releases the slot, swallowing errors from either step so
			/// both are attempted.
			/// </summary>
			public void Dispose() {
				if (db != null) {
					try {
						db.close_connection();
					} catch { 
					}
					db = null;
				}
				if (sql_main != null) {
					try {
						sql_main.throttle.Release();
					} catch { 
					}
					sql_main = null;
				}
			}
		}

		/// <summary>
		/// Logs a command's entry and exit to the event log under "SqlService". It attaches debug
		/// text wrapped as a Debug XML element.
		/// </summary>
		class API_LOG {

			private HTTP_SVC_EVENT_LOG m_ls;
			private bool m_do_logging, m_exception;
			private string m_function_name_str;
			private string m_dbg_str_xml;

			public API_LOG(HTTP_SVC_EVENT_LOG ls) {
				init(ls, LogLevels.DEBUG);
			}

			public API_LOG(HTTP_SVC_EVENT_LOG ls, LogLevels log_at_or_above_this_level) {
				init(ls, log_at_or_above_this_level);
			}

			private void init(HTTP_SVC_EVENT_LOG ls, LogLevels log_at_or_above_this_level) {
				m_ls = ls;
				m_exception = false;
				m_dbg_str_xml = null;
				// Logging is on when the log's level is at or above the threshold, which defaults
				// to DEBUG.
				m_do_logging  =  ((int) m_ls.LogLevel >= (int) log_at_or_above_this_level);
			}

			public void enter(string function_name_str) {

				m_function_name_str = function_name_str;
				if (m_do_logging) {
					WriteEvent("ENTER " + function_name_str, null);
				}
			}

			public void leave() {
				leave(null);
			}

			/// <summary>
			/// With logging off, a line is written only when an exception was recorded.
			/// </summary>
			public void leave(string extra_stuff) {
				if (m_do_logging) {
					WriteEvent("LEAVE " + m_function_name_str + ((extra_stuff != null) ? extra_stuff : ""), m_dbg_str_xml);
				} else if (m_exception) {
					WriteEvent("EXCEPTION in " + m_function_name_str + ((extra_stuff != null) ? extra_stuff : ""), m_dbg_str_xml);
				}
			}

			/// <summary>
			/// XmlDocument escapes the text. Null input, or a failure while building the element,
			/// gives null.
			/// </summary>
			public static string str_to_dbg_xml(string dbg_str) {
				if (dbg_str != null) {
					try {
						XmlDocument doc = new XmlDocument();
						doc.AppendChild(doc.CreateElement("Debug")).AppendChild(doc.CreateTextNode(dbg_str));
						return doc.InnerXml;
					} catch (Exception) {
					}
				}
				return null;
			}

			public void set_dbg_str(string dbg_str) {
				m_dbg_str_xml = str_to_dbg_xml(dbg_str);
			}

			public void set_exception_dbg_str(string dbg_str) {
				m_exception = true;
				m_dbg_str_xml = str_to_dbg_xml(dbg_str);
			}

			public void WriteEvent(string msg, string dbg_xml_or_null) {
				m_ls.WriteEvent("SqlService", msg, dbg_xml_or_null);
			}
		}

		/// <summary>
		/// Must be assigned before any command method is called.
		/// </summary>
		public HTTP_SVC_EVENT_LOG Log;
	} // END CLASS SQL_SERVICE_MAIN
} // END NAMESPACE
