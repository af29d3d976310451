/*
 * Shared static toolkit for the TalriVia IPFS code. Short tag constants name the protocol's XML
 * elements and attributes. A family of XML readers fetch node or attribute values and fall back to
 * a default instead of throwing. Other helpers build ids, hashes, hex strings and encoded
 * passwords. load_ipfs_config returns the IPFS element of a config file, and the set_* methods
 * read named children of that element through xml_node_int and xml_node_bool to configure
 * process-wide ServicePointManager and WebRequest settings; the only mutable shared state is the
 * counter, Random and StringBuilder behind create_date_local_id, guarded by one lock.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using System.Threading;
using System.Security.Cryptography;

namespace TalriVia
{
  public class IPFS_CORE
  {

// security
public const string AccountId_str = "ACT";
public const string Password_str = "PWD";
public const string Password2_str = "PW2";
public const string Password3_str = "PW3";
public const string EnrollAction_str = "ENA";
public const string EnrollAccountId_str = "EACT";
public const string EnrollPassword_str = "EPWD";
public const string FormalLogin_str = "FL";
public const string ClientInfo_str = "IN";
public const string IntranetLogin_str = "IL";
public const string Identification_str = "ID";
public const string ClientInstance_str = "CI";
public const string LicenseKey_str = "LK";
public const string ReLoginSeconds_str = "RLS";
public const string UploadLogs_str = "ULG";
// queries
public const string SessionId_str = "SID";
public const string RelatedId_str = "RID";
public const string OustFailedSessionId_str = "OUST";
// client status
public const string SeqNum_str = "SQN";
public const string MaxCliRcv_str = "MCR";
public const string MaxSrvRcv_str = "MSR";
public const string FreedBytes_str = "FB";
// machine
public const string SendRequest_str = "SR";
public const string SendRequestAck_str = "SRA";
public const string ReceiveRequest_str = "RR";
public const string ReceiveRequestAck_str = "RRA";
public const string ReceiveRequestNak_str = "RRN";
public const string ReceiveRequestArgs_str = "RRG";
public const string AnswerRcvRouter_str = "ART";
public const string AnswerRequest_str = "AR";
public const string AnswerRequestResponse_str = "ARR";
public const string AnswerRequestNak_str = "ARN";
public const string AnswerRequestArgs_str = "ARA";
// target routing - during <RR> & <AR> request from router
public const string TargetRouting_str = "TR";
public const string TargetRoutingNumber_str = "TN";
public const string TargetRoutingAccountId_str = "TI";
public const string TargetRoutingAccountGuid_str = "TA";
public const string TargetRoutingAccountLogin_str = "TL";
public const string TargetRoutingServers_str = "TS";
public const string TargetRoutingDepth_str = "TD";
public const string TargetRoutingExclude_str = "TX";
public const string TargetRoutingDbGroup_str = "TG";
// dial
public const string DialString_str = "DS";
public const string DialRequest_str = "DR";
public const string DialRequestResponse_str = "DRR";
// session
public const string ValidateSession_str = "VS";
public const string ValidateSessionResponse_str = "VSR";
// internal - the only session commands sent TO CLIENT
public const string SessionWrite_str = "SW";
public const string SessionUpdate_str = "SU";
public const string CloseSession_str = "CS";
public const string ReturnForMore_str = "RFM"; // used in EPReceiveFax_WWW.aspx, to ask for more R packets
// internal - the only session commands sent FROM CLIENT
public const string ClientRead_str = "CR";
public const string SessionState_str = "SS";
public const string SessionStop_str = "S0"; // stop
public const string SessionAlive_str = "S1"; // alive reply
// data
public const string Data_str = "D";
/// <summary>
/// Each tag in this group exists both as a char and as a one-letter string with the same letter, so
/// it can be matched against a single character or against a string.
/// </summary>
public const char Flags_chr = 'F';
public const string Flags_str = "F";
public const char Bytes_chr = 'B';
public const string Bytes_str = "B";
public const char Offset_chr = 'O';
public const string Offset_str = "O";
// sent by client in requests
public const string Stat_str = "Stat";

public const string ConServPreOpenXml_str = "CSXml";
public const string EndPointPreOpenXml_str = "EPXml";

public const string PortServerProxyUrl_str = "PSPU";
public const string PortServerUrl_str = "PSU";
public const string ParkSeconds_str = "PS";
public const string Version_str = "V";

public const string BillingInfo_str = "BI";
// 3.7.0.346 - logging, used in SendRequest
public const string RcvCSID_str = "RCS";

public const string ConnectSeconds_str = "ConS";
public const string ConnectionServerProxyUrl_str = "CSPU";
public const string ConnectionServerUrl_str = "CSU";
public const string MaxRcvSessionCount_str = "MRSC"; // part of ClientPresence
public const string UsesRcvSession_str = "URS";      // part of ClientPresence
public const string ClientRcvState_str = "CRS";      // part of ClientPresence
public const string ClientPresence_str = "CP";       // ClientRcvPresence, may be empty element
public const string SetReceiveState_str = "SRS";
public const string SaveCDR_str = "SCDR";            // add CDR on server

// BillingPassword - set as <Login.BillingPassword> from client config
// for every SEND REQ, send to SPM in <BillingInfo><BillingAccount><BillingPassword> element
public const string BillingPassword_str = "BP";

// RR & AR's
public const string LogOut_str = "LogOut";
public const string KeepSessions_str = "KS";

// polled & queue information
public const string TransferType_str = "TT";
/// <summary>
/// These are the values of the TransferType_str attribute; xml_attr_txfer_str_to_enum maps them and
/// treats a missing attribute as realtime.
/// </summary>
public const string TransferType_Realtime_str = "R";
public const string TransferType_Queue_str = "Q";
public const string TransferType_Generic_str = "G";

public const string PolledReceive_str = "PR";

public const string QueueProfileXml_str = "QPXml";
public const string EMPTY_QUEUE_PROFILE_XML = "<QPXml/>";

// ATA/ATC params from SPME driver
public const string FaxAtaCSID_str = "ATCS";
public const string FaxAtaCallAhead_str = "ATCA";
public const string FaxAtaRemoteCaps_str = "ATRC";

// login interchange between IPFS & HTTP,  not from cRIA interface
public const string LoginInterchange_str = "LN";
public const string LoginPriority_str = "LP";
public const string DownloadClient_str = "DC";

public const string ForceReLogin_str = "FRL";
public const string ClientCmd_str = "CC";
public const string Tunneling_str = "TU";
public const string ProxyUrlImpaired = "PUI";

// 6.7.0.211 - connection server combines RR with AR to reduce hops
public const string OneExchange = "OX";
public const string CreateResponseXml = "CRX";

//Common
public const string EMPTY_GUID_STR = "00000000-0000-0000-0000-000000000000";
/// <summary>
/// A UTF8Encoding built with false has an empty preamble, so writers using it emit no byte-order
/// mark; utf8_encoding further down is the BOM-emitting Encoding.UTF8.
/// </summary>
public static readonly System.Text.Encoding utf8_without_bom =
                                new System.Text.UTF8Encoding(false);
public static readonly string NewLine = System.Environment.NewLine;
public static readonly string NewLineDouble = System.Environment.NewLine + 
                                              System.Environment.NewLine;
public static string create_session_id()
  {
  // Format "N" gives 32 hex digits with no hyphens or braces; make_id_str produces ids of the same
  // shape.
  return Guid.NewGuid().ToString("N");
  }
public static string make_id_str()
  {
  return Guid.NewGuid().ToString("N");
  }
/// <summary>
/// Shared by every create_date_local_id call and only touched inside its lock; the ushort counter
/// wraps from 65535 back to 0.
/// </summary>
static ushort next_id_num = 0;
static Random next_id_rnd = new Random();
static StringBuilder next_id_sb  = new StringBuilder();
/// <summary>
/// Builds prefix, then the UTC time as "yyyyMMdd-HHmmss", then '-', then four hex digits from
/// Random.Next(0xffff) (0000 to FFFE), then four hex digits of the running counter, then suffix; a
/// null prefix or suffix is skipped. The random part and the counter keep ids made within the same
/// second apart until the counter wraps.
/// </summary>
public static string create_date_local_id(string prefix, string suffix)
  {
  // The lock covers the reused builder, the Random (which is not safe for concurrent use) and the
  // read and increment of the counter.
  lock (next_id_sb)
    {
    // Clears the text left from the previous call, because the builder is reused.
    next_id_sb.Length = 0;
    if (prefix != null)
      next_id_sb.Append(prefix);

    next_id_sb.Append(DateTime.UtcNow.ToString("yyyyMMdd-HHmmss"));
    next_id_sb.Append('-');
    next_id_sb.Append(next_id_rnd.Next(0xffff).ToString("X4"));
    next_id_sb.Append(next_id_num.ToString("X4"));
    if (suffix != null)
      { next_id_sb.Append(suffix); }

    ++next_id_num;
    return next_id_sb.ToString();
    }
  }
/// <summary>
/// Overwrites target only when a value was supplied, so a null leaves the caller's default in
/// place.
/// </summary>
public static void set_not_null(
  ref string target,
  string     value_str)
  {
  if (value_str != null)
    target = value_str;
  }
/// <summary>
/// A non-numeric string throws from int.Parse and leaves target unchanged; try_parse_int_null_ok
/// can check the string beforehand.
/// </summary>
public static void set_not_null
  (ref int    target,
   string     value_str)
  {
  if (value_str != null)
    target = int.Parse(value_str);
  }
/// <summary>
/// Any integer other than zero becomes true, so "2" gives true and "0" gives false; non-numeric
/// text throws.
/// </summary>
public static void set_not_null(
  ref bool target,
  string int_value_str)
  {
  if (int_value_str != null)
    target = (int.Parse(int_value_str) != 0);
  }
/// <summary>
/// Returns true for null because the set_not_null overloads skip null values, so only a non-null
/// string that int.TryParse rejects is reported as invalid.
/// </summary>
public static bool try_parse_int_null_ok(string value_str)
  {
  int result;
  return value_str == null ? true : int.TryParse(value_str, out result);
  }
/// <summary>
/// Reads the selected node's text and parses it as a Guid. A missing node, empty text, the all-zero
/// text and any text the Guid constructor rejects all give Guid.Empty.
/// </summary>
public static Guid xml_node_guid(
  XmlNode node, 
  string  select)
  {
  try
    {
    string id_str = xml_node_str(node, select, String.Empty);
    if (id_str.Length != 0 && id_str != EMPTY_GUID_STR)
      return new Guid(id_str);
    }
  catch {}
  return Guid.Empty;
  }
/// <summary>
/// A null node, an invalid XPath or a missing node all yield default_value; an existing empty
/// element returns an empty string, not the default.
/// </summary>
public static string xml_node_str(
  XmlNode node, 
  string  select, 
  string  default_value)
  {
  try
    {
    XmlNode sel = node.SelectSingleNode(select);
    if (sel != null)
      return sel.InnerText;
    }
  catch {}
  return default_value;
  }
public static string xml_node_str(
  XmlNode node, 
  string  select)
  {
  return xml_node_str(node, select, String.Empty);
  }
/// <summary>
/// Returns the markup of the selected node's children, or an empty string when the node is missing
/// or node is null.
/// </summary>
public static string xml_node_xml(
  XmlNode node, 
  string  select)
  {
  try
    {
    XmlNode sel = node.SelectSingleNode(select);
    if (sel != null)
      return sel.InnerXml;
    }
  catch {}
  return String.Empty;
  }
/// <summary>
/// With a null select, parses node's own text; otherwise parses the selected child's text. A
/// missing or null node, empty or non-numeric text, and values outside the Int32 range all return
/// default_value, so "12a" gives the default.
/// </summary>
public static int xml_node_int
  (XmlNode  node, 
   string   select, 
   int      default_value)
  {
  try
    {
    if (select != null)
      {
      XmlNode sel = node.SelectSingleNode(select);
      if (sel != null)
        return Int32.Parse(sel.InnerText);
      }
    else
      return Int32.Parse(node.InnerText);
    }
  catch {}
  return default_value;
  }
public static int xml_node_int(XmlNode node)
  {
  return xml_node_int(node, null, 0);
  }
public static int xml_node_int(XmlNode node, int default_value)
  {
  return xml_node_int(node, null, default_value);
  }
/// <summary>
/// Follows the same rules as xml_node_int but uses UInt32.Parse, so negative text such as "-1"
/// falls back to default_value.
/// </summary>
public static uint xml_node_uint
  (XmlNode node,
   string  select,
   uint    default_value)
  {
  try
    {
    if (select != null) 
      {
      XmlNode n = node.SelectSingleNode(select);
      if (n != null)
        return UInt32.Parse(n.InnerText);
      }
    else
      return UInt32.Parse(node.InnerText);
    }
  catch {}
  return default_value;
  }
public static uint xml_node_uint
  (XmlNode node,
   uint    default_value)
  {
  return xml_node_uint(node, null, default_value);
  }
public static string xml_attr_str
  (XmlAttributeCollection attr_col, 
   string                 select)
  {
  return xml_attr_str(attr_col, select, String.Empty);
  }

/// <summary>
/// A missing attribute or "R" gives Realtime, "Q" gives Queue, and any other text, including "G",
/// gives Generic.
/// </summary>
internal static IPFS_TRANSFER_TYPE
  xml_attr_txfer_str_to_enum(XmlAttributeCollection attr_col)
  {
  switch (IPFS_CORE.xml_attr_str(attr_col, IPFS_CORE.TransferType_str))
    {
    case IPFS_CORE.TransferType_Realtime_str :
    case "" :
      return IPFS_TRANSFER_TYPE.Realtime;
    case IPFS_CORE.TransferType_Queue_str :
      return IPFS_TRANSFER_TYPE.Queue;
    default :
      return IPFS_TRANSFER_TYPE.Generic;
    }
  }

/// <summary>
/// The indexer returns null for an absent attribute and a null collection throws; both cases end in
/// default_value.
/// </summary>
public static string xml_attr_str
  (XmlAttributeCollection attr_col, 
   string                 select,
   string                 default_value)
  {
  try
    {
    XmlAttribute attr = attr_col[select];
    if (attr != null)
      { return attr.Value; }
    }
  catch {}
  return default_value;
  }
public static int xml_attr_int
  (XmlAttributeCollection  attr_col, 
   string                  select)
  {
  return xml_attr_int(attr_col, select, 0);
  }
/// <summary>
/// Missing, non-numeric or out-of-range attribute text returns default_value.
/// </summary>
public static int xml_attr_int
  (XmlAttributeCollection  attr_col, 
   string                  select,
   int                     default_value)
  {
  try
    {
    XmlAttribute attr = attr_col[select];
    if (attr != null)
      { return Int32.Parse(attr.Value); }
    }
  catch {}
  return default_value;
  }
public static uint xml_attr_uint
  (XmlAttributeCollection  attr_col, 
   string                  select)
  {
  return xml_attr_uint(attr_col, select, 0);
  }
public static uint xml_attr_uint
  (XmlAttributeCollection  attr_col, 
   string                  select,
   uint                    default_value)
  {
  try
    {
    XmlAttribute attr = attr_col[select];
    if (attr != null)
      { return UInt32.Parse(attr.Value); }
    }
  catch {}
  return default_value;
  }
/// <summary>
/// A present attribute goes through parse_bool_str, so "1" or "true" in any case gives true, other
/// non-empty text gives false, and an empty value returns default_value.
/// </summary>
public static bool xml_attr_bool
  (XmlAttributeCollection  attr_col, 
   string                  select,
   bool                    default_value)
  {
  try
    {
    XmlAttribute attr = attr_col[select];
    if (attr != null)
      return parse_bool_str(attr.Value, default_value);
    }
  catch {}
  return default_value;
  }

/// <summary>
/// Applies the same rules as xml_attr_bool to the selected child's text.
/// </summary>
public static bool xml_node_bool
  (XmlNode     node, 
   string      select,
   bool        default_value)
  {
  try
    {
    XmlNode n = node.SelectSingleNode(select);
    if (n != null)
      return parse_bool_str(n.InnerText, default_value);
    }
  catch {}
  return default_value;
  }
/// <summary>
/// A missing node and text that does not parse both return the current UTC time.
/// </summary>
public static DateTime xml_node_dt
  (XmlNode  node, 
   string   select)
  {
  try
    {
    XmlNode sel = node.SelectSingleNode(select);
    if (sel != null)
      return xml_node_dt(sel, DateTime.UtcNow);
    }
  catch {}
  return DateTime.UtcNow;
  }
public static DateTime xml_node_dt
  (XmlNode   node, 
   DateTime  default_dt)
  {
  if (node != null)
    {
    try
      {
      // InvariantInfo makes parsing independent of the machine's culture, and AdjustToUniversal
      // converts a parsed time that carries an offset to UTC.
      return DateTime.Parse(
        node.InnerText, 
        DateTimeFormatInfo.InvariantInfo, 
        DateTimeStyles.AdjustToUniversal);
      }
    catch {}
    }
  return default_dt;
  }
/// <summary>
/// Only "1" or a case-insensitive "true" give true. "0", "false", "yes" and any other non-empty
/// text give false, and null or empty returns default_value.
/// </summary>
public static bool parse_bool_str(
  string bool_str,
  bool   default_value)
  {
  if (!string.IsNullOrEmpty(bool_str))
    {
    try
      {
      // accept "1" OR text "true" in any case
      return ((bool_str == "1") || 
              string.Compare(bool_str, "true", StringComparison.OrdinalIgnoreCase) == 0);
      }
    catch {}
    }
  return default_value;
  }
/// <summary>
/// select serves both as the XPath and as the name of any element created, so it must be a plain
/// child element name. A non-empty value replaces the existing element's text. A missing element is
/// appended as the last child, with a text node only when value is non-empty.
/// </summary>
public static XmlNode xml_set_node_text(
  XmlNode  node, 
  string   select, 
  string   value)
  {
  XmlNode sel = node.SelectSingleNode(select);
  if (sel != null)
    {
    if (!string.IsNullOrEmpty(value))
      sel.InnerText = value;
    else
      {
      // InnerText is not cleared here. Instead, an element whose first child is text is removed,
      // and a new empty element with the same name is inserted right after its former previous
      // sibling, so it keeps its position.
      XmlNode child = sel.FirstChild;
      if (child != null && child.NodeType == XmlNodeType.Text)
        {
        XmlNode previous = sel.PreviousSibling;
        node.RemoveChild(sel);
        // create a new empty element in place of the old element
        node.InsertAfter(node.OwnerDocument.CreateElement(select), previous);
        }
      }
    }
  else
    {
    sel = node.OwnerDocument.CreateElement(select);
    if (!String.IsNullOrEmpty(value))
      sel.AppendChild(node.OwnerDocument.CreateTextNode(value));
    
    node.AppendChild(sel);
    }
  return sel;
  }
  
/// <summary>
/// Linear search with string equality, which is ordinal. Returns the first matching index or -1; a
/// null str matches the first null entry.
/// </summary>
public static int str_in_array(string str, string[] str_array)
  {
  int n = str_array.Length;
  for (int x = 0; x < n; ++x)
    {
    if (str == str_array[x])
      return x;
    }
  return -1;
  }
  
/// <summary>
/// Tries up to three times and sleeps 100 ms after each failed attempt. A file that loads but has
/// no IPFS element under the root returns null with a NoConfigOption error and is not retried. Any
/// exception during loading records ConfigFileNotFound and triggers a retry, and after the third
/// failure the method returns null with that error set.
/// </summary>
public static XmlNode load_ipfs_config(
  string          xml_config_file_name, 
  out FB_ERROR    fb_err)
  {
  XmlNode cfg_node = null;
  int tries = 3;
  while (true)
    {
    // Cleared on every pass, so a load that succeeds after an earlier failure returns no error.
    fb_err = null;
    try
      {
      XmlDocument cfg = new XmlDocument();
      cfg.PreserveWhitespace = false;
      cfg.Load(xml_config_file_name);
      if ((cfg_node = cfg.DocumentElement.SelectSingleNode("IPFS")) == null)
        fb_err = new FB_ERROR(IPFS_MSG_CLASS.NoConfigOption, "IPFS", 
          xml_config_file_name);
      break; // file loaded, break
      }
    catch 
      {
      fb_err = new FB_ERROR(IPFS_MSG_CLASS.ConfigFileNotFound, 
        xml_config_file_name);
      }
    --tries;
    if (tries <= 0) //retries exceeded, break
      { break; }
    System.Threading.Thread.Sleep(100);
    }
  return cfg_node;
  }

/// <summary>
/// An exception that carries an FB_ERROR keeps it; any other exception becomes an UnknownException
/// error holding the exception message. In both cases an empty detailed message is filled from
/// e.ToString(), which includes the type and the stack trace.
/// </summary>
public static FB_ERROR make_ipfs_exception_fb_err(Exception e)
  {
  FB_ERROR fb_err;

  if (e is FB_EXCEPTION)
    fb_err = ((FB_EXCEPTION)e).fb_error;
  else
    fb_err = new FB_ERROR(IPFS_MSG_CLASS.UnknownException, e.Message);

  if (string.IsNullOrEmpty(fb_err.detailed_error_message))
    fb_err.detailed_error_message = e.ToString();

  return fb_err;
  }

/// <summary>
/// The values are milliseconds passed to ServicePointManager.SetTcpKeepAlive, and a setting of zero
/// or below leaves keep-alive untouched. The resend interval defaults to 10000 and is raised to at
/// least 5000, so a configured 2000 becomes 5000.
/// </summary>
public static void set_SetTcpKeepAlive(
  XmlNode cfg_node,
  int default_value)
  {
  int tcp_keep_alive 
    = IPFS_CORE.xml_node_int(cfg_node, "SetTcpKeepAlive", default_value);
  if (tcp_keep_alive > 0)
    {
    int tcp_keep_alive_resend 
      = IPFS_CORE.xml_node_int(cfg_node, "SetTcpKeepAliveResend", 10000);
    if (tcp_keep_alive_resend < 5000)
      { tcp_keep_alive_resend = 5000; }
    System.Net.ServicePointManager.SetTcpKeepAlive(true, 
      tcp_keep_alive, tcp_keep_alive_resend);
    }
  }

/// <summary>
/// Only ever raises the process-wide limit: with a current limit of 2, a configured 10 sets 10,
/// while a configured 1 leaves 2.
/// </summary>
public static void set_ConnectionLimit(
  XmlNode cfg_node,
  int default_value)
  {
  int con_limit 
    = IPFS_CORE.xml_node_int(cfg_node, "ConnectionLimit", default_value);
  if (System.Net.ServicePointManager.DefaultConnectionLimit < con_limit)
    { System.Net.ServicePointManager.DefaultConnectionLimit = con_limit; }
  }

/// <summary>
/// Always assigns the setting; a missing or empty element falls back to default_value.
/// </summary>
public static void set_UseNagleAlgorithm(
  XmlNode cfg_node,
  bool default_value)
  {
  System.Net.ServicePointManager.UseNagleAlgorithm 
    = IPFS_CORE.xml_node_bool(cfg_node, "UseNagleAlgorithm", default_value);
  }

/// <summary>
/// Without a true TrustAllCertificates element, the existing process-wide callback is left in
/// place.
/// </summary>
public static void set_TrustAllCertificates(XmlNode cfg_node)
  {
  if (IPFS_CORE.xml_node_bool(cfg_node, "TrustAllCertificates", false))
    {
    System.Net.ServicePointManager.ServerCertificateValidationCallback 
      = trust_all_certificates;
    }
  }
/// <summary>
/// The default of true leaves the system proxy alone. Only an element that parses as false, such as
/// "0", removes the default proxy for all WebRequest calls.
/// </summary>
public static void set_UseLocalProxy(XmlNode cfg_node)
  {
  if (!IPFS_CORE.xml_node_bool(cfg_node, "UseLocalProxy", true))
    {
    System.Net.WebRequest.DefaultWebProxy = null;
    }
  }
/// <summary>
/// Returns true only when the SSL policy check reported no errors.
/// </summary>
private static bool trust_all_certificates(
                      object   sender,
                      System.Security.Cryptography.X509Certificates.X509Certificate cert,
                      System.Security.Cryptography.X509Certificates.X509Chain chain,
                      System.Net.Security.SslPolicyErrors errors)
  {
  return errors == System.Net.Security.SslPolicyErrors.None;
  }

/// <summary>
/// Returns the trimmed text. When it is empty, missing or whitespace only, "&lt;xpath&gt;" is added
/// to missing, so several absent settings can be collected in one pass; missing must be non-null
/// whenever a value can be absent.
/// </summary>
public static string xml_get_cfg_str(
  XmlNode node, 
  string xpath,
  List<string> missing)
  {
  string val = xml_node_str(node, xpath).Trim();
  if (val == string.Empty)
    { missing.Add("<" + xpath + ">"); }
  return val;
  }
  

/// <summary>
/// Joins days, hours, minutes and seconds with colons and no padding, so 1 day, 2 hours, 3 minutes
/// and 4 seconds gives "1:2:3:4"; milliseconds are dropped.
/// </summary>
public static string get_duration_str(TimeSpan ts)
  {
  return ts.Days.ToString() + ':' + ts.Hours.ToString() + ':' + 
                                     ts.Minutes.ToString() + ':' +
                                     ts.Seconds.ToString();
  }

private static System.Text.Encoding utf8_encoding = System.Text.Encoding.UTF8;

// encode or decode a pw2 string
public static string pw2(string str, bool encode)
  {
  // Encoding starts from UTF-8 bytes and ends in Base64; decoding starts from Base64 and ends in
  // UTF-8 text.
  byte[] bytes = encode 
    ? utf8_encoding.GetBytes(str) : Convert.FromBase64String(str);
  int i = bytes.Length;
  // The key byte depends only on the distance from the end of the array: the last byte is XORed
  // with 141, the one before with 26 (282 wrapped to a byte), then 167, and so on. XOR with the
  // same sequence undoes itself, so encode and decode share this loop.
  byte xor = 0;
  while (--i >= 0)
    { 
    bytes[i] ^= (xor += 141); 
    }
  if (!encode)
    { return utf8_encoding.GetString(bytes); }
  return Convert.ToBase64String(bytes); 
  }

static char[] hex_chars = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', 
                                     '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

/// <summary>
/// Hashes the UTF-8 bytes of the given string with SHA-1 and returns the 20-byte digest as 40
/// uppercase hex characters.
/// </summary>
public static string pw3(string pw2_str)
  {
  byte[] byte_array;
  using (SHA1 hasher = new SHA1CryptoServiceProvider())
    {
    // encode the pw2 string using "UTF8" encoding
    byte_array = hasher.ComputeHash(IPFS_CORE.utf8_encoding.GetBytes(pw2_str));
    }
  return to_hex_str(byte_array);
  }

/// <summary>
/// Writes the high nibble first, so 0x3C becomes "3C"; an empty array gives an empty string.
/// </summary>
public static string to_hex_str(byte[] byte_array)
  {
  int n = byte_array.Length;
  char[] pw3_chars = new char[n * 2];
  int pw3_ch = 0;
  for (int i = 0; i < n; ++i)
    {
    byte byt = byte_array[i];
    pw3_chars[pw3_ch++] = hex_chars[byt >> 4];
    pw3_chars[pw3_ch++] = hex_chars[byt & 0x0F];
    }
  return new string(pw3_chars);
  }
  
/// <summary>
/// Upper-casing first makes URLs that differ only in letter case produce the same value.
/// </summary>
public static int get_url_hashcode(string url)
  {
  return url.ToUpper().GetHashCode();
  }
  
/// <summary>
/// For negative input, ~error equals -error-1, so in an unchecked context the expression reduces to
/// error reinterpreted as unsigned: -1 gives 0xFFFFFFFF.
/// </summary>
public static uint convert_error_int(int error)
  {
  if (error >= 0)
    return (uint)error;
  else
    return ((uint)(-(1 + ~error)));
  }

/// <summary>
/// Returns the name of the message class found by cvt_int_to_msg_class. When an FB_ERROR can be
/// built from the number, the name becomes "class.message"; otherwise it is just the class name. A
/// number whose class is not a defined FB_MSG_CLASSES value, or any failure, gives
/// "UNKNOWN_MSG_CLASS".
/// </summary>
public static string get_msg_class_name(uint error_number)
  {
  try
    {
    FB_MSG_CLASSES msg_class = cvt_int_to_msg_class(error_number);
    if (Enum.IsDefined(typeof(FB_MSG_CLASSES), msg_class))
      {
      string msg = msg_class.ToString();
      try
        {
        FB_ERROR err = new FB_ERROR(error_number);
        msg = err.class_enum_name + '.' + err.msg_enum_name;
        }
      catch
        {}
      return msg;
      }
    }
  catch
    {}
  return "UNKNOWN_MSG_CLASS";
  }

/// <summary>
/// The class sits in the top 16 bits when any of them are set, and otherwise in bits 8 to 15:
/// 0x00030005 gives 3, and 0x00000412 gives 4.
/// </summary>
private static FB_MSG_CLASSES cvt_int_to_msg_class(uint error_number)
  {
  uint x = error_number & 0xFFFF0000;
  uint full_error;
  if (x != 0) // 16 bits
    full_error = x >> 16;
  else // 8 bits
    {
    x = error_number & 0x0000FF00;
    full_error = x >> 8;
    }
  return (FB_MSG_CLASSES)full_error;
  }
  
/// <summary>
/// Walks the string from both ends at once. Each step adds the char at ch from the front, shifts
/// left by 5, adds the old value and the old value shifted right by 27, then XORs with the char at
/// i from the back; + binds tighter than ^, so the XOR applies last. In the default unchecked
/// context the arithmetic wraps at 64 bits, and an empty string returns the starting constant.
/// </summary>
public static ulong hash(string str)
  {
  char[] chars = str.ToCharArray();
  ulong x = 0x14F2CE99C6D9F5C5;
  int i = chars.Length;
  int ch = 0;
  while (--i >= 0)
    {
    x = ((x + chars[ch]) << 5) + x + 
        (x >> 27) ^ chars[i];
    ch++;
    }
  return x;
  }

/*
  - used in parsing user-config XML, download client DB config to 
    typical setup files, ie IPFSHttpService.config.template - to precede tokens
  - called in CRIA server processes, which has a section equal to
    the process name, instead of one generic process named IPFS, 
    and from READ WCF Webservice configurators
*/
public static void cfg_set_by_api(
  XmlNode source_cfg_node, 
  XmlNode dest_node, 
  string node_name)
  {
  // A null source or a source without the named child leaves dest_node unchanged. Otherwise only
  // the child's concatenated text is copied, through xml_set_node_text, so its attributes and
  // child elements are not.
  if (source_cfg_node != null)
    {
    XmlNode node;
    if ((node = source_cfg_node.SelectSingleNode(node_name)) != null)
      { xml_set_node_text(dest_node, node_name, node.InnerText); }
    }
  }

/// <summary>
/// Copies the whole named element, with its attributes and descendants, into dest_node's document.
/// It replaces the existing child of that name or is appended at the end. Returns the new node, or
/// the existing child (possibly null) when the source lacks the element.
/// </summary>
public static XmlNode cfg_set_node_by_api(
  XmlNode source_cfg_node, 
  XmlNode dest_node, 
  string node_name)
  {
  XmlNode existing_node = dest_node.SelectSingleNode(node_name);
  XmlNode source_node;
  if (source_cfg_node == null ||
      (source_node = source_cfg_node.SelectSingleNode(node_name)) == null)
    { return existing_node; }
   
  // ImportNode with deep set to true is needed because a node owned by another XmlDocument cannot
  // be inserted directly.
  XmlNode imported_node = dest_node.OwnerDocument.ImportNode(source_node, true);
  
  if (existing_node == null) dest_node.AppendChild(imported_node);
  else dest_node.ReplaceChild(imported_node, existing_node);
  
  return imported_node;
  }

  } // IPFS_CORE
  
} // TalriVia
