/*
 * Runs a batch of SQL-service requests from one XML document against a single SQL_SERVICE_MAIN
 * instance. open wires in the event log and loads configuration, and close shuts the controller
 * down. dispatch gates each call through API_CONTROLLER, maps each child element of the request to
 * a function, and writes one response section per function. All of that output sits inside one
 * "SqlService" section, which closes with the final status.
 */
using System;
using System.Xml;
using System.Security.Cryptography;

namespace TalriVia
{
	class SQL_SERVICE_DLL_API
		{
		enum API_FUNCTION { Query, QueryColumns, AddColumn, ModifyColumn, DeleteColumn, Unknown };

		API_CONTROLLER api_ctl = new API_CONTROLLER();

		SQL_SERVICE_MAIN ssm = new SQL_SERVICE_MAIN();

		/// <summary>
		/// ssm.Log is set only here, and the outer exception handler in dispatch writes through it,
		/// so open must run before dispatch.
		/// </summary>
		public FB_ERROR open(HTTP_SVC_EVENT_LOG _Log, string override_config_file_name)
		{
		ssm.Log = _Log;
		return ssm.read_config(override_config_file_name);
		}

		public void close()
		{
		api_ctl.shutdown_api();
		}

		public void dispatch(DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output)
		{
		// When the controller refuses entry, nothing is written to xml_output and exit_api is not
		// called.
		if (!api_ctl.enter_api_if_ok())
			return;

		try
			{
			DISPATCH_RESPONSE resp = new DISPATCH_RESPONSE(xml_output);

			resp.BeginSection("SqlService");

			XmlNode xml_request = null;
			try
				{
				// Only the first node is read. A parse failure sets status -1 and skips the
				// function loop, but the final status is still emitted.
				xml_request = new XmlDocument().ReadNode(xml_input);
				}
			catch (Exception x)
				{
				resp.set_status(-1, x.Message, x.StackTrace);
				}

			if (xml_request != null)
				{
				USER_ID user_id = new USER_ID(di.user_pl);

				if (user_id.id_str == null)
					resp.set_status(-1, "Missing registered user information");
				else
					{
					XmlNodeList function_list = xml_request.SelectNodes("*");
					API_FUNCTION func;
					foreach (XmlNode function_xml in function_list)
						{
						// Marks where this function's output begins, so a failure can discard just
						// that part and leave earlier functions' sections intact.
						resp.set_rollback_position();

						try
							{
							func = API_FUNCTION.Unknown;
							try
								{
								// Element names are matched case-insensitively, so "querycolumns"
								// maps to QueryColumns. Enum.Parse throws for names that match no
								// member, and the empty catch leaves func as Unknown.
								func = (API_FUNCTION)Enum.Parse(typeof(API_FUNCTION), function_xml.Name, true);
								}
							catch (Exception) {}

							if (func == API_FUNCTION.Unknown)
								{
								resp.set_status(-1, "Unknown command: " + function_xml.Name);
								}
							else
								{
								resp.BeginSection(function_xml.Name + "Response");

								switch (func)
									{
									case API_FUNCTION.Query:
										ssm.Query(function_xml, resp);
										break;
									case API_FUNCTION.QueryColumns:
										ssm.QueryColumns(function_xml, resp);
										break;
									case API_FUNCTION.AddColumn:
										ssm.ColumnFunctions(function_xml, user_id, SQL_SERVICE_MAIN.COLUMN_FUNCTION.Add, resp);
										break;
									case API_FUNCTION.ModifyColumn:
										ssm.ColumnFunctions(function_xml, user_id, SQL_SERVICE_MAIN.COLUMN_FUNCTION.Modify, resp);
										break;
									case API_FUNCTION.DeleteColumn:
										ssm.ColumnFunctions(function_xml, user_id, SQL_SERVICE_MAIN.COLUMN_FUNCTION.Delete, resp);
										break;
									}

								resp.EndSection();
								}
							}
						catch (Exception x)
							{
							resp.set_status(-1, x.Message, x.StackTrace);
							}

						// A failed function's partial output is rolled back and replaced by an
						// empty "<name>Response" section that carries only the status.
						if (resp.StatusNum != 0)
							{
							resp.rollback();

							resp.BeginSection(function_xml.Name + "Response");
							resp.add_final_status();
							resp.EndSection();
							}
						}
					}
				}
			resp.add_final_status();
			resp.EndSection();
			}
		catch (Exception x)
			{
			ssm.Log.WriteEvent("SqlService", "EXCEPTION:" + x.Message, EVENT_LOG_SERVICE_API.str_to_dbg_xml(x.ToString()));
			}

		api_ctl.exit_api();
		}
		}
}
