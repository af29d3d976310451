/*
 * Parses one HTTP request from a connection and routes it to whatever produces the response.
 * process reads the request line, rejects suspicious paths, reads the headers and decides
 * keep-alive. It then maps the URL path to a physical path and virtual folder and applies the
 * folder's rules: app enabled, IP restriction, CORS and Negotiate/NTLM authentication. Finally it
 * hands the request to the folder's external processor, the server's modules, a directory listing,
 * a static file or the web app, in that order, stopping at the first that answers. Headers are
 * kept as a flat name/value list beside a list of known-header indexes, and static-file content
 * types are cached in a static dictionary shared by all requests.
 */
using System;
using System.IO;
using System.Text;
using System.Security;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Microsoft.Win32;
using TalriVia;

namespace TalriVia
{
public class FB_HTTP_REQUEST
{
    public FB_HTTP_CONNECTION	http_connection;
    public FB_HTTP_STREAM_READER	input_stream;

    // convenience references
    public FB_WEB_SERVER_INTERFACE	web_server;

    public bool dispatched_module_took_over_http_connection = false;
    public string request_line;

    public string http_verb_name;
    public string raw_url;
    public string http_version;

    /// <summary>
    /// uri_path is the decoded path without the query; file_path is its prefix up to any path_info,
    /// and path_info is the rest, starting with '/' or empty.
    /// </summary>
    public string uri_path;
    public string file_path;
    public string path_info;

    /// <summary>
    /// Set by map_path in process, and appended to by the default-document step of
    /// process_directory_listing_request.
    /// </summary>
    public string file_path_translated;
    public string query_string;

    public int content_length = 0;
    public string header_authorization;
    public string header_connection;
    public string header_origin;

    /// <summary>
    /// Even slots of header_pairs hold names and odd slots hold values; header_indexes has one
    /// entry per pair, the known-header index or a negative value for unknown names, so pair i is
    /// header_pairs[2i] and header_pairs[2i+1].
    /// </summary>
    public List<string> header_pairs;
    public List<int> header_indexes;

    public FB_WEB_SITE web_site;
    public FB_WEB_APP web_app;
    public FB_VIRTUAL_FOLDER virtual_folder;

    public string app_path;
    public string app_path_translated;

    /// <summary>
    /// Static, so it is shared by every request on every connection; it is keyed by the upper-case
    /// extension and is only touched inside the lock in process_static_file.
    /// </summary>
    static Dictionary<string, FB_CACHED_EXTENSION> cached_extensions = new Dictionary<string, FB_CACHED_EXTENSION> ();

    /// <summary>
    /// IndexOf returns the first pair with that known index, and its value sits at 2*index+1; for
    /// example, if the third header is Content-Length, index is 2 and the value is header_pairs[5].
    /// </summary>
    public string get_known_header_value (int known_index) {
        int index = header_indexes.IndexOf (known_index);
        if (index >= 0) {
            return header_pairs[index * 2 + 1];
        }
        return null;
    }

    /// <summary>
    /// Walks the pairs backwards, with index on each name slot and index/2 as the pair number, and
    /// skips names that have a known index; if a name repeats, the last occurrence wins.
    /// </summary>
    public string get_unknown_header_value (string name) {
        int index = header_pairs.Count;
        while ((index -= 2) >= 0) {
            if (header_indexes[index/2] < 0 && header_pairs[index].Equals (name, StringComparison.OrdinalIgnoreCase)) {
                return header_pairs[index+1];
            }
        }
        return null;
    }

    /// <summary>
    /// Same backward walk as above without the known-index filter, so duplicate headers also
    /// resolve to the last one received.
    /// </summary>
    public string get_any_header_value (string name) {
        int index = header_pairs.Count;
        while ((index -= 2) >= 0) {
            if (header_pairs[index].Equals (name, StringComparison.OrdinalIgnoreCase)) {
                return header_pairs[index+1];
            }
        }
        return null;
    }

    /// <summary>
    /// The connection's field values are read once here; later reassignments on the connection are
    /// not seen through these fields.
    /// </summary>
    public FB_HTTP_REQUEST (FB_HTTP_CONNECTION http_connection) {
        this.http_connection = http_connection;

        // these will be the same objects and therefore can be used interchangeably
        this.web_server      = http_connection.web_server;
        this.web_site        = http_connection.web_site;

        this.input_stream    = http_connection.input_stream;
    }

    // Any path containing these can be considered an attack and may cause translation exceptions
    static char[] bad_path_chars = { '%', '>', '<', '$', ':' };

    /// <summary>
    /// Returns true for a null path, any character in bad_path_chars, "..", or "/bin/" in any case;
    /// for example "/a/../b" and "/BIN/x.dll" are rejected, while "/bin" without a trailing slash
    /// passes.
    /// </summary>
    bool is_bad_path () {
        // this should really never be null but let's assume the worst if it is
        if (uri_path == null) {
            return true;
        }

        // check for bad characters
        if (uri_path.IndexOfAny (bad_path_chars) >= 0 ||
            uri_path.IndexOf ("..") >= 0 ||
            uri_path.IndexOf ("/bin/", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Holds the directory separator as a one-character string; map_path uses it to strip a
    /// trailing separator.
    /// </summary>
    static string drive_separator_string = Path.DirectorySeparatorChar.ToString();

    /// <summary>
    /// Returns false only for a malformed request line, and process then returns without writing
    /// any response; all later parsing depends on the fields set here.
    /// </summary>
    bool read_request_line () {

        // GET /default.asp HTTP/1.1
        //
        request_line = input_stream.read_line ();

        // Splits on single spaces, so a line with doubled spaces or a space inside the URL gives
        // more than three parts and is rejected; a two-part line such as "GET /" is treated as
        // HTTP/1.0.
        string[] components = request_line.Split (new char[]{' '});

        if (components.Length < 2 || components.Length > 3) {
            return false;
        }

        http_verb_name = components[0];

        raw_url = components[1];

        http_version = (components.Length == 3) ? components[2] : "HTTP/1.0";

        int index;
        // The test is "> 0", so a '?' in the first position does not split; with no split,
        // query_string stays null rather than empty.
        if ((index = raw_url.IndexOf ('?')) > 0) {
            uri_path = raw_url.Substring (0, index);
            query_string = raw_url.Substring (index + 1);
        } else {
            uri_path = raw_url;
        }

        // unescape the url if needed
        if (uri_path.IndexOf ('%') >= 0) {
            // Only the path is decoded; the query string keeps its original encoding.
            uri_path = HttpUtility.UrlDecode (uri_path);
        }

        // check for path_info
        int file_extension_i = uri_path.LastIndexOf ('.');
        int last_slash_i = uri_path.LastIndexOf ('/');

        // A dot before the last slash marks a file segment followed by path_info; for example
        // "/app/x.aspx/extra/info" gives file_path "/app/x.aspx" and path_info "/extra/info", and
        // a folder name such as "/dir.v2/page" splits the same way into "/dir.v2" and "/page".
        if (file_extension_i >= 0 && last_slash_i >= 0 && file_extension_i < last_slash_i) {
            // found path_info
            int second_slash_i = uri_path.IndexOf ('/', file_extension_i);
            file_path = uri_path.Substring (0, second_slash_i);
            path_info = uri_path.Substring (second_slash_i);
        } else {
            file_path = uri_path;
            path_info = String.Empty;
        }

        return true;
    }

    /// <summary>
    /// No Connection header keeps the connection alive only for HTTP/1.1; "Close" always ends it;
    /// with HTTP/1.1 any other value keeps it; otherwise only "Keep-Alive" keeps it.
    /// </summary>
    void check_keep_alive () {
        if (String.IsNullOrEmpty(header_connection)) {
            // keep keep-alive connection if HTTP/1.1
            http_connection.keep_alive = http_version == "HTTP/1.1";
        } else if (header_connection.Equals("Close", StringComparison.OrdinalIgnoreCase)) {
            http_connection.keep_alive = false;
        } else if (http_version == "HTTP/1.1") {
            http_connection.keep_alive = true;
        } else {
            http_connection.keep_alive = header_connection.Equals("Keep-Alive", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Reads lines until an empty or null one and always returns true; content_length,
    /// header_authorization, header_connection and header_origin are filled from the headers as
    /// they pass.
    /// </summary>
    bool read_headers () {

        string header_line;

        // sb exists only at DEBUG level, and every later use of it is guarded by the same level
        // test.
        StringBuilder sb = null;
        if (web_server.log_level >= FB_WEB_LOG_LEVEL.DEBUG) {
            sb = new StringBuilder (256);
            sb.AppendFormat ("\r\n\t{0}", request_line);
        }

        header_pairs = new List<string> (20);
        header_indexes = new List<int> (10);

        // read in headers until we get an empty line
        while (true) {
            header_line = input_stream.read_line ();
            if (String.IsNullOrEmpty(header_line)) {
                break;
            }

            if (web_server.log_level >= FB_WEB_LOG_LEVEL.DEBUG) {
                // never write credentials to the log
                sb.AppendFormat ("\r\n\t{0}", header_line.StartsWith ("Authorization", StringComparison.OrdinalIgnoreCase) ? "Authorization: ***" : header_line);
            }

            // store the header pair
            int index = header_line.IndexOf(':');
            // Lines without a colon are dropped from both lists, which keeps header_pairs exactly
            // twice the length of header_indexes.
            if (index >= 0) {
                string name = header_line.Substring(0, index).Trim();
                header_pairs.Add (name); // name

                string value = header_line.Substring(index + 1).Trim();
                header_pairs.Add (value); // value

                // The index comes from ASP.NET's known request-header table; only three known
                // headers are copied into fields, and the unknown Origin header is matched
                // case-sensitively here.
                int known_index = HttpWorkerRequest.GetKnownRequestHeaderIndex (name);
                header_indexes.Add (known_index);

                if (known_index >= 0) {
                    switch (known_index) {
                    case HttpWorkerRequest.HeaderContentLength:
                        content_length = int.Parse (value);
                        break;
                    case HttpWorkerRequest.HeaderAuthorization:
                        header_authorization = value;
                        break;
                    case HttpWorkerRequest.HeaderConnection:
                        header_connection = value;
                        break;
                    }
                } else if (name == "Origin") {
                    header_origin = value;
                }
            }
        }

        if (web_server.log_level >= FB_WEB_LOG_LEVEL.DEBUG) {
            FB_WEB_UTILS.write_log (web_server, "TCP Connection", "Session #{0} request header:{1}", null, http_connection.id, sb.ToString());
        }

        return true;
    }

    /// <summary>
    /// Lower-cases the path, ensures a trailing slash and tries ever shorter prefixes in
    /// virtual_folder_map, falling back to the site; for example "/Apps/Site/page.aspx" tries
    /// "/apps/site/page.aspx/", "/apps/site/" and "/apps/", and then returns web_site because the
    /// root "/" itself is never looked up.
    /// </summary>
    FB_VIRTUAL_FOLDER parse_virtual_folder (string virtual_path) {

        virtual_path = virtual_path.ToLower ();

        if (!virtual_path.EndsWith("/")) {
            virtual_path += "/";
        }
        while (virtual_path != "/") {
            FB_VIRTUAL_FOLDER virtual_folder = (FB_VIRTUAL_FOLDER) web_site.virtual_folder_map [virtual_path];
            if (virtual_folder != null) {
                return virtual_folder;
            }

            int last_slash_index = virtual_path.LastIndexOf ("/", virtual_path.Length - 2);
            if (last_slash_index <= 0) {
                break;
            }

            virtual_path = virtual_path.Substring (0, last_slash_index+1);
        }

        return web_site;
    }

    /// <summary>
    /// Returns true when it has written a response, and false to let process_static_file and the
    /// later steps handle the request; only GET and HEAD on an existing directory get this far.
    /// </summary>
    bool process_directory_listing_request () {

        if (http_verb_name != "GET" && http_verb_name != "HEAD") {
            return false;
        }

        if (!Directory.Exists (file_path_translated)) {
            return false;
        }

        // redirect to trailing slash so that it the user base url looks correct
        if (!uri_path.EndsWith("/")) {
            string response_headers;
            string redirect_path = HttpUtility.UrlPathEncode (uri_path + "/");

            response_headers = "Location: " + redirect_path + "\r\n";

            string response_body = "<html><head><title>Object moved</title></head><body>\r\n"
                                 + "<h2>Object moved to <a href='" + HttpUtility.HtmlAttributeEncode (redirect_path) + "'>here</a>.</h2>\r\n"
                                 + "</body></html>\r\n";

            http_connection.keep_alive = false;
            http_connection.write_entire_response_from_string (302, response_headers, response_body);

            return true;
        }

        // check for default page
        string default_document;
        // When a default document exists, the path fields are rewritten to point at it and false
        // is returned, so process_static_file (or the web app) serves that file in this same
        // request; raw_url keeps any query string.
        if ((default_document = virtual_folder.get_default_document (file_path_translated)) != null) {
            string new_file_path_translated = file_path_translated + default_document;

            uri_path += default_document;
            file_path = uri_path;
            raw_url = (query_string != null) ? uri_path + "?" + query_string : uri_path;
            file_path_translated = new_file_path_translated;

            return false;
        }

        // return 403 error if not allowed
        //
        if (!virtual_folder.allow_browsing) {
            http_connection.write_error_and_close (403);
            return true;
        }

        string back = null;
        // Builds the parent link; for example "/a/b/" gives "/a", "/a/" gives "/", and "/" leaves
        // back null.
        if (uri_path.Length > 1) {
            int last_char_index = uri_path.LastIndexOf ('/', uri_path.Length - 2);
            back = (last_char_index > 0) ? uri_path.Substring (0, last_char_index) : "/";
        }
        FileSystemInfo[] list = null;
        // If listing fails, list stays null and format_directory_listing receives null.
        try {
            list = new DirectoryInfo (file_path_translated).GetFileSystemInfos ();
        } catch {
            // there are several errors we can get - the directory could have been removed,
            // we might not have permission, etc
        }

        http_connection.write_entire_response_from_string (200,
                                                            "Content-type: text/html; charset=utf-8\r\n", 
                                                            FB_HTTP_MESSAGES.format_directory_listing (web_server.server_name, 
                                                                                                          web_server.version_string, 
                                                                                                          uri_path, 
                                                                                                          back, 
                                                                                                          list));
        return true;
    }

    /// <summary>
    /// Reads the "Content Type" value under HKEY_CLASSES_ROOT\&lt;extension&gt;; it returns null
    /// when either the key or the value is absent.
    /// </summary>
    string content_type_for_extension (string extension) {
        string content_type = null;

        RegistryKey file_extension_key = Registry.ClassesRoot.OpenSubKey (extension);
        if (file_extension_key != null) {
            content_type = (string) file_extension_key.GetValue ("Content Type");
            file_extension_key.Close ();
        }

        return content_type;
    }

    /// <summary>
    /// Returns true whenever it has answered, including with 404 or 304, and false for verbs other
    /// than GET and HEAD or for ASP.NET extensions, so those fall through to the web app.
    /// </summary>
    bool process_static_file () {

        bool header_only;
        if (http_verb_name == "GET") {
            header_only = false;
        } else if (http_verb_name == "HEAD") {
            header_only = true;
        } else {
            return false;
        }

        // This lower-case extension, taken from the last '.' in the physical path, drives the deny
        // and allow lists; a separate upper-case key is used for content types below.
        int file_extension_index = file_path_translated.LastIndexOf ('.');
        string file_extension = (file_extension_index >= 0) 
                              ? CultureInfo.InvariantCulture.TextInfo.ToLower (file_path_translated.Substring (file_extension_index))
                              : String.Empty;

        // The deny list is checked before the allow list, and both refusals answer 404 rather than
        // 403.
        if (virtual_folder.is_deny_extension (file_extension)) {
            http_connection.write_error_and_close (404);
            return true;
        }

        if (!virtual_folder.is_allow_extension (file_extension)) {
            http_connection.write_error_and_close (404);
            return true;
        }

        if (virtual_folder.is_asp_net_extension (file_extension)) {
            return false;
        }

        try {

            FileInfo file_info = new FileInfo (file_path_translated);
            if (!file_info.Exists) {
                // A missing file is routed through the catch below, so it also ends in 404.
                throw new Exception ();
            }

            //
            // check if browser is giving us a cache-control header
            //

            string modified_since = get_known_header_value (HttpWorkerRequest.HeaderIfModifiedSince);

            // A missing or unparsable If-Modified-Since leaves MinValue, whose fields do not match
            // the file's real write time, so the full file is sent.
            DateTime check_modified_time = DateTime.MinValue;
            if (modified_since != null) {
                try {
                    check_modified_time = DateTime.Parse(modified_since);
                } catch {
                }
            }

            // only compare second precision
            if (   check_modified_time.Second == file_info.LastWriteTime.Second
                && check_modified_time.Minute == file_info.LastWriteTime.Minute
                && check_modified_time.Hour   == file_info.LastWriteTime.Hour
                && check_modified_time.Day    == file_info.LastWriteTime.Day
                && check_modified_time.Month  == file_info.LastWriteTime.Month
                && check_modified_time.Year   == file_info.LastWriteTime.Year) {

                // not modified since...
                http_connection.write_entire_response_from_string (304, null, null);

                return true;
            }

            // The file body is copied in 16 KB chunks.
            byte[] buffer = new byte[16384];

            // FileInfo.Extension upper-cased, so ".Htm" and ".HTM" share one cache entry.
            string normal_upper_file_extension = file_info.Extension.ToUpper();

            FB_CACHED_EXTENSION cached_extension_info;

            // Lookup and Add happen under one lock, so two requests for a new extension cannot
            // both add it, which would make Dictionary.Add throw.
            lock (cached_extensions) {
                if (!cached_extensions.TryGetValue (normal_upper_file_extension, out cached_extension_info)) {
                    //
                    // we haven't already figured out some of the details about this extension, do it now
                    //
                    cached_extension_info = new FB_CACHED_EXTENSION ();

                    switch (normal_upper_file_extension) {
                    case ".HTM":
                    case ".HTML":
                        {
                            cached_extension_info.content_type = "text/html";
                            break;
                        }
                    case ".XML":
                    case ".XSL":
                        {
                            cached_extension_info.content_type = "text/xml";
                            break;
                        }
                    case ".GIF":
                        {
                            cached_extension_info.content_type = "image/gif";
                            break;
                        }
                    case ".JPG":
                        {
                            cached_extension_info.content_type = "image/jpeg";
                            break;
                        }
                    case ".CSS":
                        {
                            cached_extension_info.content_type = "text/css";
                            break;
                        }
                    case ".JS":
                        cached_extension_info.content_type = "application/x-javascript";
                        cached_extension_info.send_as_attachment = true;
                        break;
                    case ".VBS":
                        cached_extension_info.content_type = "application/x-vbscript";
                        cached_extension_info.send_as_attachment = true;
                        break;
                    case ".HTA":
                        cached_extension_info.content_type = "application/hta";
                        cached_extension_info.send_as_attachment = true;
                        break;
                    case ".EXE":
                    case ".COM":
                        // This null is replaced by application/octet-stream in the fallback below,
                        // so a Content-Type header is still sent for these files.
                        cached_extension_info.content_type = null; // let IE figure it out
                        cached_extension_info.send_as_attachment = cached_extension_info.browser_should_not_cache = true;
                        break;
                    case ".MSI":
                    case ".MSP":
                    case ".ZIP":
                    case ".CAB":
                        cached_extension_info.content_type = content_type_for_extension (normal_upper_file_extension);
                        cached_extension_info.send_as_attachment = cached_extension_info.browser_should_not_cache = true;
                        break;
                    default:
                        // this is a good a time as any to see if we can find a content-type for this extension in the registry
                        cached_extension_info.content_type = content_type_for_extension (normal_upper_file_extension);
                        break;
                    }

                    if (cached_extension_info.content_type == null) {
                        // if we couldn't find anything then use a generic content-type
                        cached_extension_info.content_type = "application/octet-stream";
                    }

                    // cache it so we don't have to check the extension and look it up in the registry again
                    cached_extensions.Add (normal_upper_file_extension, cached_extension_info);
                }
            }

            // format and send the headers now
            //
            StringBuilder response_headers_sb = new StringBuilder (256);

            // Types marked not to be cached get an Expires of now; others get a Last-Modified that
            // a client can send back as If-Modified-Since to reach the 304 path above.
            if (cached_extension_info.browser_should_not_cache) {
                response_headers_sb.Append ("Expires: " + DateTime.UtcNow.ToString ("r") + "\r\n");
            } else {
                response_headers_sb.AppendFormat ("Last-Modified: {0}\r\n", file_info.LastWriteTimeUtc.ToString ("R", DateTimeFormatInfo.InvariantInfo));
            }

            if (cached_extension_info.content_type != null) {
                response_headers_sb.AppendFormat ("Content-Type: {0}\r\n", cached_extension_info.content_type);
            }

            if (cached_extension_info.send_as_attachment) {
                response_headers_sb.AppendFormat ("Content-Disposition: attachment; filename={0}\r\n", file_info.Name);
            }

            // Content-Length is the file length cast to int, and HEAD requests get the same
            // headers without the body.
            http_connection.send (http_connection.make_response_headers 
                                  (200, null, 
                                   response_headers_sb.ToString(), (int)file_info.Length));

            // The headers go through output_stream while the body goes straight to network_stream,
            // so this flush keeps the headers ahead of the body bytes.
            http_connection.output_stream.Flush();

            if (!header_only) {
                using (FileStream fs = new FileStream (file_info.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    int read_bytes;
                    while ((read_bytes = fs.Read (buffer, 0, buffer.Length)) > 0) {
                        http_connection.network_stream.Write (buffer, 0, read_bytes);
                    }
                    fs.Close ();
                }
            }
        } catch {
            http_connection.write_error_and_close (404);
        }

        return true;
    }

    /// <summary>
    /// Besides returning the physical path, this sets the virtual_folder field, which process reads
    /// right afterwards; "" and "/" map to the site root.
    /// </summary>
    public string map_path (string path) {

        string physical_path;

        int path_length = path.Length;

        if (path_length == 0 || (path_length == 1 && path[0] == '/')) {
            physical_path = web_site.physical_path;
            virtual_folder = web_site;
        } else {
            virtual_folder = parse_virtual_folder (path);
            // Skips the folder's virtual prefix plus its slash; for example, with virtual_path
            // "/apps/" (length 6), "/apps/x/y.htm" appends "x\y.htm" on Windows to the folder's
            // physical path.
            int length = virtual_folder.virtual_path.Length;
            if (virtual_folder.virtual_path.EndsWith ("/")) {
                // as-is
            } else {
                length++;
            }
            physical_path = virtual_folder.physical_path;
            if (length < path.Length) {
                if (Path.DirectorySeparatorChar == '\\') {
                    physical_path += path.Substring (length).Replace ('/', '\\');
                } else {
                    physical_path += path.Substring (length);
                }
            }
        }

        // don't allow bare roots without slashes, they can't be addressed properly
        if (!path.EndsWith("/") && physical_path.EndsWith(drive_separator_string)) {
            physical_path = physical_path.Substring (0, physical_path.Length - 1);
        }

        return physical_path;
    }

    /// <summary>
    /// When keep_alive is true, the connection stays open for the next request.
    /// </summary>
    public void flush_response() {
        if (!http_connection.keep_alive) {
            http_connection.close();
        }
    }

    /// <summary>
    /// Each early return below has already written a response, except a malformed request line,
    /// which writes nothing.
    /// </summary>
    public void process() {

        // receive (blocking)
        //
        if (!read_request_line()) {
            return;
        }

        // check for bad paths (..)
        //
        if (is_bad_path()) {
            http_connection.write_error_and_close (400);
            return;
        }

        // receive (blocking)
        //
        if (!read_headers()) {
            return;
        }

        // do some preliminary header checks
        check_keep_alive();

        // Must come before the web_app choice because map_path sets virtual_folder.
        file_path_translated = map_path (file_path);

        // A folder that is itself a web app serves as its own app; any other folder uses its
        // parent app.
        if (virtual_folder is FB_WEB_APP) {
            web_app = (FB_WEB_APP) virtual_folder;
        } else {
            web_app = virtual_folder.parent_web_app;
        }

        if (web_server.log_level >= FB_WEB_LOG_LEVEL.DEBUG) {
            FB_WEB_UTILS.write_log (web_server, "TCP Connection", "Session #{0}\r\n\tweb_app =  {1}\r\n\tvirtual_dir = {2}\r\n\tphysical_dir = {3}", null, http_connection.id, web_app.name, virtual_folder.virtual_path, virtual_folder.physical_path);
        }

        // http://localhost/asp.net/test.aspx
        // -----------------------------------
        //
        // verb                      = GET
        // uri_path                  = /asp.net/test.aspx
        // query_string              = (empty string)
        // file_path_translated      = c:\path\asp.net\test.aspx
        //
        // virtual_folder.virtual_path (web_site folder)     = /
        // virtual_folder.virtual_path (asp.net virtual folder) = /asp.net/
        //
        // virtual_folder.physical_path = c:\path\asp.net\
        //

        //================= start 'web.config' =====================
        //

        // check if the web.config file disables this web_app
        if (!web_app.enabled) {
            http_connection.write_error_and_close (410);
            return;
        }

        // http://ipaddress/
        if (http_connection.virtual_folder == null || ! object.ReferenceEquals (http_connection.virtual_folder, virtual_folder)) {
            http_connection.virtual_folder = virtual_folder;

            // check for ip address lockdown
            if (http_connection.remote_address != String.Empty && ! virtual_folder.is_ip_address_allowed (http_connection.remote_address)) {
                http_connection.write_error_and_close (403);
                return;
            }
        }

        //
        // ================== end 'web.config' ==================

        if (header_origin != null && virtual_folder.cors != null) {
            // The first entry that matches wins, and an entry with a null origin matches any
            // Origin.
            foreach (FB_VIRTUAL_FOLDER.CORS cors in virtual_folder.cors) {
                if (cors.origin == null || cors.origin.Equals (header_origin, StringComparison.OrdinalIgnoreCase)) {
                    http_connection.cors_response_headers = cors.response_headers_str;
                    break;
                }
            }
        }

        //
        // ========== NTLM http authentication - start ==========
        //

        if (virtual_folder.security_packages_www_authenticate != null) {

            StringBuilder response_headers = null;

            // A present Authorization header clears the connection's user and domain first, so a
            // failed attempt leaves no earlier identity behind.
            if (header_authorization != null) {

                //
                // ignore any incoming user-name/domain header, we don't need it
                //

                http_connection.user_name = String.Empty;
                http_connection.domain_name = String.Empty;

                //
                // 'header_authorization' contains something like:
                //
                // "Negotiate TlRMTVFTU1AAAwAAABgAGAB4AAAAGgAaAJYAAAAQABAAcAAAABwAHACAAA..."
                //
                // or just:
                //
                // "Negotiate TlRMTVFTUFAAAwAAABgAGABpAA..."
                //

                int index;

                String security_package_name;
                byte[] token;

                // The package name is the text before the first space and the rest is base64
                // decoded; with no space, the token is empty.
                if ((index = header_authorization.IndexOf (' ')) != -1) {
                    security_package_name = header_authorization.Substring (0, index);
                    token = Convert.FromBase64String (header_authorization.Substring (index).TrimStart (null));
                } else {
                    security_package_name = header_authorization.Trim ();
                    token = new byte[0];
                }

                // create the ssp if we haven't done so already
                if (http_connection.ssp == null) {
                    http_connection.ssp = new SECURITY_SUPPORT_PROVIDER ();

                    http_connection.ssp.acquire_credentials_handle (security_package_name);
                }

                byte[] out_token;

                // true  = success
                // false = continue needed or failed
                if (!http_connection.ssp.accept_security_context (token, out out_token)) {

                    //
                    // put a space after the package name for the reply
                    //
                    response_headers = new StringBuilder (String.Format ("WWW-Authenticate: {0}", security_package_name)); // no space before \r\n!

                    if (out_token != null && out_token.Length > 0) {
                        //
                        // we are here if we got a negotiate token and are sending
                        // back the challenge token in 'out_token'
                        //

                        response_headers.AppendFormat (" {0}\r\n",
                                                       Convert.ToBase64String (out_token));

                        //
                        // the authentication handshake needs a kept-alive connection
                        //
                        if (! http_connection.keep_alive) {
                            // Later handshake legs must arrive on this same connection because the
                            // provider state lives on it.
                            response_headers.Append ("Connection: Keep-Alive\r\n");
                            http_connection.keep_alive = true;
                        }
                    } else {
                        //
                        // NTLM/Negotiate authentication problem
                        // authentication failed, user is denied access, just bail-out
                        //

                        // 'WWW-Authenticate: ' would have already been inserted above
                        response_headers.Append ("\r\n");
                    }
                } else {
                    //
                    // user was logged-in with valid credentials
                    //

                    string name;
                    string dns_domain_name;

                    // Success sets the identity and falls through to normal dispatch without
                    // writing a response here.
                    http_connection.ssp.get_user_info (out name, out dns_domain_name);

                    http_connection.user_name = name;
                    http_connection.domain_name = dns_domain_name;

                    if (web_server.log_level >= FB_WEB_LOG_LEVEL.DEBUG) {
                        FB_WEB_UTILS.write_log (web_server, "TCP Connection", "Session #{0}\r\n\tSecure domain/user =  {1}/{2}", null, http_connection.id, http_connection.domain_name, http_connection.user_name);
                    }
                }
            } else {
                //
                // we want authentication, but we didn't get any authentication headers at all
                // or the headers we got with credentials were bogus, authenticate from the
                // beginning (Integrated Windows Authentication - IWA)
                //
                if (http_connection.user_name == String.Empty) {

                    // e.g. 'WWW-Authenticate: Basic, Negotiate'
                    response_headers = new StringBuilder (virtual_folder.security_packages_www_authenticate);

                    // this forces a new TCP session for the authentication steps so we don't mess up
                    // our keep-alive connection
                    http_connection.keep_alive = false;
                }
            }

            if (response_headers != null) {
                // very important so that IE will not clear the username/password it caches
                response_headers.AppendFormat ("{0}: text/html\r\n", HttpWorkerRequest.GetKnownResponseHeaderName (HttpWorkerRequest.HeaderContentType));
                http_connection.write_entire_response_from_string (401, response_headers.ToString(), FB_HTTP_MESSAGES.format_error_message_body (web_server.server_name, web_server.version_string, 401, web_app.name));
                return;
            }
        }

        //
        // ========== NTLM http authentication - stop ==========
        //


        //
        // === give the modules a chance to handle before any file checks are made ===
        //


        if (virtual_folder.external_processor != null) {
            try {
                virtual_folder.external_processor.process (this);
            } catch {
                http_connection.write_error_and_close (500);
            }

            return;
        } else if (web_server.process_http_request (this)) {
            return;
        } else if (process_directory_listing_request()) {
            return;
        } else if (process_static_file()) {
            return;
        } else if (http_verb_name != "GET" && http_verb_name != "POST") {
            http_connection.write_error_and_close (405);
            return;
        }

        //
        // === start - prepare CGI environment ===
        //

        // it does not make sense when we can be dispatching external handlers to
        // do an absolute-ish path_translated conversion...but it is 10% faster on
        // a static query
        app_path            = virtual_folder.virtual_path;
        app_path_translated = virtual_folder.physical_path;

        //
        // === finish - prepare CGI environment ===
        //


        bool processed_request = web_app.process (this);
        // A web app that reports failure gets a 500.
        if (!processed_request) {
            http_connection.write_error_and_close (500);
        }
    }
}

}
