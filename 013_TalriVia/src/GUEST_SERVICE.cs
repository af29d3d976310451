/*
 * Answers guest requests written as XML. dispatch reads one request element, treats each child
 * element as a command, and writes a GuestService section containing one response section per
 * command. Command names are matched to GUEST_FUNCTION regardless of case. The only handled
 * command, UserLookup, resolves Alias values through USER_LIST_PROVIDER and returns the first
 * match's name, id and billing code. A rollback position is set before each command, so a failed
 * command's partial output is replaced by a section holding just the final status. An exception
 * that escapes the whole response is written to the event log instead of being thrown to the
 * caller.
 */
using System;
using System.Xml;

namespace TalriVia
{
    internal class GUEST_SERVICE
    {
        private HTTP_SVC_EVENT_LOG Log;

        private USER_LIST_PROVIDER user_list_provider;

        /// <summary>
        /// Unknown also serves as the default when parsing fails, so a child element named Unknown
        /// is rejected like any other unrecognised name.
        /// </summary>
        private enum GUEST_FUNCTION
        {
            UserLookup,
            Unknown
        }

        public GUEST_SERVICE(HTTP_SVC_EVENT_LOG Log, USER_LIST_PROVIDER user_list_provider)
        {
            this.Log = Log;

            this.user_list_provider = user_list_provider;
        }

        public void dispatch(XmlTextReader xml_input, XmlTextWriter xml_output)
        {
            try
            {
                DISPATCH_RESPONSE DispatchResponse = new DISPATCH_RESPONSE(xml_output);
                DispatchResponse.BeginSection("GuestService");
                XmlNode xn_req = null;

                // A malformed request sets status -1 and leaves xn_req null, so no commands run
                // and only the final status is written.
                try
                {
                    XmlDocument xd_req = new XmlDocument();
                    xn_req = xd_req.ReadNode(xml_input);
                }
                catch (Exception ex)
                {
                    DispatchResponse.set_status(-1, ex.Message, ex.StackTrace);
                }

                if (xn_req != null)
                {
                    XmlNodeList req_cmds = xn_req.SelectNodes("*");
                    foreach (XmlNode xn_cmd in req_cmds)
                    {
                        // Marks the output position so the check after the command can discard
                        // this command's partial response.
                        DispatchResponse.set_rollback_position();
                        try
                        {
                            GUEST_FUNCTION function = GUEST_FUNCTION.Unknown;
                            try
                            {
                                // Parse throws for names outside the enumeration; the catch leaves
                                // function at Unknown.
                                function = (GUEST_FUNCTION)(System.Enum.Parse(typeof(GUEST_FUNCTION), xn_cmd.Name, true));
                            }
                            catch { }

                            if (function == GUEST_FUNCTION.Unknown)
                            {
                                DispatchResponse.set_status(-1, "Unknown command: " + xn_cmd.Name, "");
                            }
                            else
                            {
                                DispatchResponse.BeginSection(xn_cmd.Name + "Response");

                                switch (function)
                                {
                                    case GUEST_FUNCTION.UserLookup:
                                        XmlNodeList aliases = xn_cmd.SelectNodes("Alias");
                                        // A UserLookup with no Alias children reports status -1
                                        // inside its response section.
                                        if (aliases.Count == 0)
                                        {
                                            DispatchResponse.AddStatus("Missing alias", -1);
                                        }
                                        else
                                        {
                                            FB_ERROR fbe = null;
                                            // Aliases are tried in order. The first one that
                                            // resolves writes the user, clears any error left by
                                            // earlier aliases and ends the loop. If none resolves,
                                            // fbe holds the error of the last alias tried. For
                                            // example, with alias A failing and alias B found, the
                                            // response carries B's user and no error.
                                            foreach (XmlNode xn_node in aliases)
                                            {
                                                SMALL_PROPS spl = user_list_provider.get_user_from_alias(xn_node.InnerText);

                                                if (spl.error)
                                                {
                                                    fbe = USER_SERVICE_API.get_fb_error_from_pl(spl);
                                                }
                                                else
                                                {
                                                    USER_ID GuestUser = new USER_ID(spl);
                                                    DispatchResponse.AddTag("UserName", GuestUser.name);
                                                    DispatchResponse.AddTag("UserId", GuestUser.id_str);
                                                    // A missing billing code is sent as an empty tag
                                                    // rather than left out.
                                                    string BillingCode = spl.get_str("BillingCode");
                                                    if (BillingCode == null)
                                                    {
                                                        BillingCode = string.Empty;
                                                    }
                                                    DispatchResponse.AddTag("BillingCode", BillingCode);
                                                    // Echoes the response's current status text and
                                                    // number into this command's section.
                                                    DispatchResponse.AddStatus(DispatchResponse.Status, DispatchResponse.StatusNum);
                                                    fbe = null;
                                                    break;
                                                }
                                            }
                                            if (fbe != null)
                                            {
                                                DispatchResponse.AddStatus(fbe.error_message, (int)fbe.error_number);
                                            }
                                        }
                                        break;
                                }

                                DispatchResponse.EndSection();
                            }
                        }
                        catch (Exception ex)
                        {
                            DispatchResponse.set_status(-1, ex.Message, ex.StackTrace);
                        }

                        // A nonzero status after the command, whether from the Unknown case, a
                        // caught exception or the response object itself, discards the output
                        // written since the rollback position. In its place goes a fresh section
                        // holding only the final status.
                        if (DispatchResponse.StatusNum != 0)
                        {
                            DispatchResponse.rollback();
                            DispatchResponse.BeginSection(xn_cmd.Name + "Response");
                            DispatchResponse.add_final_status();
                            DispatchResponse.EndSection();
                        }
                    }
                }
                // Writes the overall status and closes the GuestService section opened at the
                // start.
                DispatchResponse.add_final_status();
                DispatchResponse.EndSection();
            }
            catch (Exception exception)
            {
                // Errors here are only logged: the caller gets no exception, and the output may be
                // left incomplete.
                Log.WriteEvent("GuestService", "EXCEPTION:" + exception.Message, EVENT_LOG_SERVICE_API.str_to_dbg_xml(exception.ToString()));
            }
        }
    }
}
