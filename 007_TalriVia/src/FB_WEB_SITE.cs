/*
 * A web site is the root web app. It sets default documents and ASP.NET extensions, and its init
 * prepares the ASP.NET registry entries, initialises itself and each additional web app, and fills
 * virtual_folder_map keyed by normalized virtual path. The map holds the site itself, its extra
 * folders, each additional app and that app's extra folders, and the first entry for a path wins,
 * so later duplicates are dropped. stop walks the map and stops every entry that is a web app, the
 * site included.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace TalriVia
{
    public class FB_WEB_SITE : FB_WEB_APP
    {
        private Hashtable _virtual_folder_map = new Hashtable();
        public FB_WEB_APP [] additional_web_apps;

        public Hashtable virtual_folder_map
        {
            get { return this._virtual_folder_map; } 
        }

        public FB_WEB_SITE()
        {
            this.default_documents = "default.html,default.htm,index.html,index.htm,default.aspx";
            this.asp_net_extensions = ".asmx,.aspx,.ashx,.axd,.vsdisco,.rem,.soap";
        }

        /// <summary>
        /// Looks up ASP.NET's install path in HKLM for the loaded System.Web version. When that
        /// version key is missing, it creates the key and writes Path and DllFullPath, built from
        /// the .NET Framework InstallRoot. Any exception, such as lacking rights to write HKLM, is
        /// swallowed.
        /// </summary>
        private void getInstallPathAndConfigureAspNetIfNeeded()
        {
            RegistryKey subkey = null;
            RegistryKey aspnetRegKey = null;
            RegistryKey regkey = null;

            try
            {
                // This is the file version of the assembly that defines System.Web.HttpRuntime, in
                // a.b.c.d form.
                string netFrameworkBuildVersion =
                    FileVersionInfo.GetVersionInfo(typeof(System.Web.HttpRuntime).Module.FullyQualifiedName).FileVersion;

                string lookupVersion =
                        "Software\\Microsoft\\ASP.NET" + System.IO.Path.DirectorySeparatorChar + netFrameworkBuildVersion;

                String szInstallPath;

                // For .NET 2.0, we map to 2.0.0.0 (since 2.0.50727.0 and 2.0.50727.42 should all be fine for this 2.0)        
                if (!(netFrameworkBuildVersion.StartsWith("1.0.")))
                    lookupVersion = lookupVersion.Substring(0, lookupVersion.LastIndexOf('.') + 1) + "0";

                // For any version not starting with "1.0." the last part has become 0 by this
                // point, so a.b.c.d looks up ...\ASP.NET\a.b.c.0; 1.0 versions keep the full
                // number.
                subkey = Registry.LocalMachine.OpenSubKey(lookupVersion);

                if (subkey != null)
                {
                    szInstallPath = (String)subkey.GetValue("Path");
                }
                else
                {
                    aspnetRegKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ASP.NET", false);

                    // create the ASP.NET key if it does not exist yet
                    if (aspnetRegKey == null)
                    {
                        // Created, with RootVer set to the full build version, only when no
                        // ASP.NET key exists at all.
                        aspnetRegKey = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\ASP.NET");
                        aspnetRegKey.SetValue("RootVer", netFrameworkBuildVersion);
                    }

                    // where is CLR installed
                    string runtimeVersion = "v" + netFrameworkBuildVersion.Substring(0, netFrameworkBuildVersion.LastIndexOf('.'));

                    regkey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\.NETFramework");
                    String NETFXPath = (String)regkey.GetValue("InstallRoot");
                    // A trailing separator is trimmed so the join below does not double it.
                    if (NETFXPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                        NETFXPath = NETFXPath.Substring(0, NETFXPath.Length - 1);

                    // CreateSubKey opens the key for writing and creates it if it is absent, so
                    // the SetValue calls below can store Path and DllFullPath.
                    subkey = Registry.LocalMachine.CreateSubKey(lookupVersion);

                    // Joins InstallRoot with "v" plus the build version minus its last part, e.g.
                    // a.b.c.d gives Framework\va.b.c, and DllFullPath adds aspnet_isapi.dll to
                    // that.
                    szInstallPath = NETFXPath + System.IO.Path.DirectorySeparatorChar + runtimeVersion;

                    subkey.SetValue("Path", szInstallPath);
                    subkey.SetValue("DllFullPath", szInstallPath + System.IO.Path.DirectorySeparatorChar + "aspnet_isapi.dll");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Every key that was opened is closed, whether the lookup succeeded or threw.
                if (regkey != null)
                    regkey.Close();

                if (aspnetRegKey != null)
                    aspnetRegKey.Close();

                if (subkey != null)
                    subkey.Close();
            }
        }

        public void init(FB_WEB_SERVER_INTERFACE web_server)
        {
            // Registry setup runs before the base init and before any app is started.
            getInstallPathAndConfigureAspNetIfNeeded();

            base.init(web_server, null);
            
            // The site claims its own path first, so no folder or app can replace it in the map.
            _virtual_folder_map[normalized_virtual_path] = this;
            if (additional_virtual_folders != null)
            {
                foreach (FB_VIRTUAL_FOLDER virtual_folder in additional_virtual_folders)
                {
                    // The ContainsKey checks keep the first entry for a path; e.g. if an
                    // additional app and one of the site's extra folders both normalise to /docs,
                    // the folder, added earlier, wins.
                    if (!(_virtual_folder_map.ContainsKey(virtual_folder.normalized_virtual_path)))
                    {
                        _virtual_folder_map[virtual_folder.normalized_virtual_path] = virtual_folder;
                    }
                }
            }
            if (additional_web_apps != null)
            {
                foreach (FB_WEB_APP web_app in additional_web_apps)
                {
                    // Each app is initialised with this site as its parent, whether or not its
                    // path is already taken in the map.
                    web_app.init(web_server, this);
                    if (!(_virtual_folder_map.ContainsKey(web_app.normalized_virtual_path)))
                    {
                        _virtual_folder_map[web_app.normalized_virtual_path] = web_app;
                    }
                    if (web_app.additional_virtual_folders != null)
                    {
                        foreach (FB_VIRTUAL_FOLDER virtual_folder in web_app.additional_virtual_folders)
                        {
                            if (!(_virtual_folder_map.ContainsKey(virtual_folder.normalized_virtual_path)))
                            {
                                _virtual_folder_map[virtual_folder.normalized_virtual_path] = virtual_folder;
                            }
                        }
                    }
                }
            }
        }

        public void stop()
        {
            try
            {
                // An exception from any entry ends the loop and is swallowed, so entries after it
                // in the map are not stopped by this call.
                foreach (FB_VIRTUAL_FOLDER virtual_folder in virtual_folder_map.Values)
                {
                    // The cast calls FB_WEB_APP's stop, not this class's, because neither method
                    // is virtual; the site is stopped this way as one of the map's entries,
                    // without recursion.
                    if (virtual_folder is FB_WEB_APP)
                    {
                        ((FB_WEB_APP)virtual_folder).stop();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
