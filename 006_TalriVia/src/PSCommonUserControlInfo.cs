/*
 * Declares proxy queries: whether a proxy is enabled, whether a URL is a proxy, and proxy URLs.
 */
namespace TalriVia
{
   internal interface PSCommonUserControlInfo
   {
      bool is_proxy_enabled();
      bool is_proxy_url(
         string url
         );
      string[] get_proxy_urls(
         string url
         );
      string get_proxy_url();
   }
}
