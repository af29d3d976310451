/*
 * Builds the HTML the server sends for a failed request and for a browsable folder. Every piece of
 * text from the caller or the file system is HTML-encoded before it goes into the page, and link
 * targets are also URL-path-encoded.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

namespace TalriVia
{
    /// <summary>
    /// HTML bodies the server writes itself: error pages and directory listings.
    /// </summary>
    public static class FB_HTTP_MESSAGES
    {
        public static string format_error_message_body(string server_name, string version_string, int status_code, string extra)
        {
            // This is the standard reason phrase for the code; for example, 404 gives "Not Found".
            string description = HttpWorkerRequest.GetStatusDescription(status_code);
            StringBuilder sb = new StringBuilder(512);
            sb.AppendFormat("<html><head><title>{0} {1}</title></head><body>\r\n", status_code, HttpUtility.HtmlEncode(description));
            sb.AppendFormat("<h1>{0} {1}</h1>\r\n", status_code, HttpUtility.HtmlEncode(description));
            // A null or empty extra leaves out the paragraph.
            if (!string.IsNullOrEmpty(extra))
                sb.AppendFormat("<p>{0}</p>\r\n", HttpUtility.HtmlEncode(extra));
            sb.AppendFormat("<hr><address>{0} {1}</address>\r\n", HttpUtility.HtmlEncode(server_name), HttpUtility.HtmlEncode(version_string));
            sb.Append("</body></html>\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// uri_path ends in '/'; back is the parent path, or null at the root; list may be null.
        /// </summary>
        public static string format_directory_listing(string server_name, string version_string, string uri_path, string back, FileSystemInfo[] list)
        {
            StringBuilder sb = new StringBuilder(4096);
            string title = HttpUtility.HtmlEncode(uri_path);
            sb.AppendFormat("<html><head><title>{0}</title></head><body>\r\n<h2>{0}</h2>\r\n<pre>\r\n", title);
            // At the root, back is null and no parent link is written.
            if (back != null)
                sb.AppendFormat("<a href=\"{0}\">[To Parent Directory]</a>\r\n\r\n", HttpUtility.HtmlAttributeEncode(HttpUtility.UrlPathEncode(back)));
            if (list != null)
            {
                foreach (FileSystemInfo info in list)
                {
                    // Entries without the directory attribute are cast to FileInfo to read their
                    // length.
                    bool is_dir = (info.Attributes & FileAttributes.Directory) != 0;
                    string name = info.Name + (is_dir ? "/" : "");
                    // The date is padded to 20 columns and the size is right-aligned in 12, so the
                    // names line up in the pre block. For example, uri_path "/docs/" and the file
                    // "my file.txt" link to "/docs/my%20file.txt".
                    sb.AppendFormat("{0,-20} {1,12} <a href=\"{2}\">{3}</a>\r\n",
                        info.LastWriteTime.ToString("yyyy-MM-dd HH:mm"),
                        is_dir ? "&lt;dir&gt;" : ((FileInfo)info).Length.ToString(),
                        HttpUtility.HtmlAttributeEncode(HttpUtility.UrlPathEncode(uri_path + name)),
                        HttpUtility.HtmlEncode(name));
                }
            }
            // The footer is the same as on the error page.
            sb.AppendFormat("</pre>\r\n<hr><address>{0} {1}</address>\r\n</body></html>\r\n", HttpUtility.HtmlEncode(server_name), HttpUtility.HtmlEncode(version_string));
            return sb.ToString();
        }
    }
}
