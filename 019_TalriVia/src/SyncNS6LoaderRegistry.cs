/*
 * Reconciles a loader's Module elements in an XML configuration document with module entries
 * stored in the registry under numbered Load1, Load2, … subkeys of a base key. synchronize first
 * mirrors the registry Service flag, inverted, into a LoadAsApplication element. It then reads
 * every registry entry in order and pairs XML modules with those entries by position: it replaces
 * mismatched modules, removes surplus ones and appends missing ones. Modules marked
 * SynchronizeAfter are moved to sit after the module whose file name they name. UNIREG and
 * UNIREGKEY read the registry either through the .NET RegistryKey or through advapi32 calls
 * carrying a WOW64 view flag, so a 64-bit process can read the 32-bit view. The XML is edited in
 * place, and save_changed_xml tells the caller whether anything changed.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TalriVia
{
    /// <summary>
    /// Registry-to-XML synchronizer for the loader's module list; each call edits the given loader
    /// node directly.
    /// </summary>
    public class NS6_LOADER_SYNCHRONIZE : LOADER_SYNCHRONIZE
    {
        /// <summary>
        /// Resolved only on the first synchronize call; later calls on the same instance keep this
        /// path and the x86 flag, so a changed SyncRegPath node is not reread.
        /// </summary>
        private string reg_base_path_str = null;
        /// <summary>
        /// Only has effect when running_as_x64 is also true; a 32-bit process already sees the
        /// 32-bit view.
        /// </summary>
        private bool reg_is_WoWx86 = false;
        /// <summary>
        /// A pointer size of 8 bytes means the process runs as 64-bit.
        /// </summary>
        private bool running_as_x64 = (IntPtr.Size == 8);

        /// <summary>
        /// One registry value from a LoadN key: the value name becomes the description, and the
        /// value data is the full command line, split into file and arguments.
        /// </summary>
        private struct REG_LOADER_ENTRY
        {
            public string unmodified_file_name;
            public string split_filename;
            public string split_args;
            public string description;
        }

        public override bool synchronize(XmlDocument config_xml_doc, XmlNode loader_node, string config_file_name, string product_id_str, out bool save_changed_xml)
        {
            try
            {
                bool loader_node_is_modified = false;

                dbg_out("synchronize");

                // The default path applies unless a SyncRegPath element supplies non-empty text.
                if (reg_base_path_str == null)
                {
                    reg_base_path_str = @"SOFTWARE\TalriVia\WLoader";

                    XmlNode syncreg_node = loader_node.SelectSingleNode("SyncRegPath");
                    if (syncreg_node != null)
                    {
                        XmlAttribute attrib = syncreg_node.Attributes["x86"];
                        // The x86 attribute counts as set only for "1" or "True", per
                        // bool_from_obj.
                        if (attrib != null && bool_from_obj(attrib.Value))
                            reg_is_WoWx86 = true;

                        if (syncreg_node.InnerText != string.Empty)
                            reg_base_path_str = syncreg_node.InnerText;
                    }
                }

                List<REG_LOADER_ENTRY> reg_loader_entries = new List<REG_LOADER_ENTRY>();

                // The Wow32 view is chosen only for a 64-bit process asked for x86; otherwise the
                // constant 0 selects the default .NET path in UNIREG.
                using (UNIREG uniReg = new UNIREG(running_as_x64 && reg_is_WoWx86 ? UNIREG.HIVE.Wow32 : 0))
                {
                    // check the LoadAsService type value
                    using (UNIREGKEY baseRegKey = uniReg.LocalMachine.OpenSubKey(reg_base_path_str))
                    {
                        if (baseRegKey != null)
                        {
                            // A missing Service value yields 0 and so false; a DWORD 1 read
                            // through the Win32 path comes back as uint 1, whose text "1" counts
                            // as true.
                            bool loadAsService = bool_from_obj(baseRegKey.GetValue("Service", 0));

                            // Closing here is harmless because UNIREGKEY.Close sets a disposed
                            // flag, so the using block's Dispose does nothing more.
                            baseRegKey.Close();

                            // in version 6.0 and beyond the LoadAsService setting has become LoadAsApplication
                            XmlNode load_as_app_node = loader_node.SelectSingleNode("LoadAsApplication");
                            bool load_as_application = load_as_app_node != null ? bool_from_obj(load_as_app_node.InnerText) : false;

                            // The two settings must be inverses; equality means the XML disagrees.
                            // Example: Service=0 and no LoadAsApplication node gives false ==
                            // false, so "1" is written.
                            if (loadAsService == load_as_application)
                            {
                                string pv = !loadAsService ? "1" : "0";

                                dbg_out("Set LoadAsApplication to " + pv);

                                // A newly created element is placed as the first child of the
                                // loader node.
                                if (load_as_app_node == null)
                                    loader_node.PrependChild(config_xml_doc.CreateElement("LoadAsApplication")).AppendChild(config_xml_doc.CreateTextNode(pv));
                                else
                                    load_as_app_node.InnerText = pv;

                                loader_node_is_modified = true;
                            }
                        }
                    }

                    // read registry values into our module info
                    int load_index = 1;
                    // Keys are read as Load1, Load2, … until the first missing index, so with
                    // Load1 and Load3 only Load1 is read.
                    while (true)
                    {
                        using (UNIREGKEY loadRegKey = uniReg.LocalMachine.OpenSubKey(reg_base_path_str + @"\Load" + load_index))
                        {
                            if (loadRegKey == null)
                                break;

                            // Entries keep the key order and, within a key, the value enumeration
                            // order; this order drives the positional pairing below.
                            foreach (string valueName in loadRegKey.GetValueNames())
                            {
                                REG_LOADER_ENTRY rle = new REG_LOADER_ENTRY();
                                rle.description = valueName;
                                rle.unmodified_file_name = loadRegKey.GetValue(valueName, string.Empty).ToString();
                                // Values with empty data produce no entry and so take no slot in
                                // the pairing.
                                if (rle.unmodified_file_name.Length > 0)
                                {
                                    rle.split_filename = LOADER_SERVER.split_args(rle.unmodified_file_name, out rle.split_args);
                                    reg_loader_entries.Add(rle);
                                }
                            }

                            loadRegKey.Close();
                        }

                        load_index++;
                    }
                }

                // Index of the next registry entry to pair with an XML module; modules and entries
                // are matched purely by order.
                int reg_entry_index = 0;
                Dictionary<string, XmlNode> post_modules = new Dictionary<string, XmlNode>();
                XmlNode last_active_mod = null;
                foreach (XmlNode mod_node in loader_node.SelectNodes("Module"))
                {
                    // Modules flagged DoNotSynchronize take no registry entry and do not become
                    // last_active_mod.
                    if (xml_node_str(mod_node, "DoNotSynchronize", string.Empty) == "1")
                        continue;

                    string syncafter = xml_node_str(mod_node, "SynchronizeAfter", string.Empty);
                    if (syncafter.Length > 0)
                    {
                        // A deferred module that already follows its target, the last paired
                        // module, is left where it is; the name comparison ignores case.
                        if (last_active_mod != null && string.Compare(syncafter, FileName_from_node(last_active_mod), true) == 0)
                            continue;

                        // delay the processing of this node
                        mod_node.ParentNode.RemoveChild(mod_node);
                        // Keys are upper-cased to match the upper-cased lookup later. Two modules
                        // naming the same target make Add throw, which ends in the catch and
                        // returns false.
                        post_modules.Add(syncafter.ToUpper(), mod_node);
                        loader_node_is_modified = true;

                        continue;
                    }
                    else
                    {
                        // Surplus XML modules, beyond the number of registry entries, are deleted.
                        if (reg_entry_index >= reg_loader_entries.Count)
                        {
                            // delete module we have in xml but not in the registry
                            mod_node.ParentNode.RemoveChild(mod_node);
                            loader_node_is_modified = true;
                        }
                        else
                        {
                            // check for differences
                            REG_LOADER_ENTRY rle = reg_loader_entries[reg_entry_index++];

                            // Only the bare file names are compared, ignoring case, directory and
                            // arguments. Example: registry "C:\x\A.exe -q" and XML FileName
                            // "a.exe" match, so the node is kept unchanged.
                            if (string.Compare(Path.GetFileName(rle.split_filename), FileName_from_node(mod_node), true) != 0)
                            {
                                // updates module info
                                mod_node.ParentNode.ReplaceChild(build_mod_node(config_xml_doc, rle, product_id_str), mod_node);
                                loader_node_is_modified = true;
                            }
                        }

                        last_active_mod = mod_node;
                    }
                }

                // add new modules, if any
                while (reg_entry_index < reg_loader_entries.Count)
                {
                    REG_LOADER_ENTRY rle = reg_loader_entries[reg_entry_index++];

                    loader_node.InsertBefore(build_mod_node(config_xml_doc, rle, product_id_str), null);

                    loader_node_is_modified = true;
                }

                // reprocess removed nodes by the SynchronizeAfter attribute
                if (post_modules.Count > 0)
                {
                    // Passes repeat while at least one node was placed, so chains resolve.
                    // Example: C after B and B after A takes two passes when B is placed only
                    // after A has been handled.
                    bool inserted_any = true;
                    while (post_modules.Count > 0 && inserted_any)
                    {
                        inserted_any = false;
                        foreach (XmlNode mod_node in loader_node.SelectNodes("Module"))
                        {
                            // The upper-cased name matches the dictionary keys built from
                            // SynchronizeAfter.
                            string node_filename = FileName_from_node(mod_node).ToUpper();
                            if (post_modules.TryGetValue(node_filename, out XmlNode insert_node))
                            {
                                // The deferred module goes directly after its target; later
                                // modules naming the same target are inserted before earlier ones.
                                loader_node.InsertAfter(insert_node, mod_node);
                                loader_node_is_modified = true;
                                inserted_any = true;
                                post_modules.Remove(node_filename);
                                // Stops the pass early once nothing remains to place.
                                if (post_modules.Count == 0)
                                    break;
                            }

                        }
                    }

                    // modules whose target is not present are kept at the end
                    foreach (XmlNode insert_node in post_modules.Values)
                        loader_node.InsertBefore(insert_node, null);
                }

                save_changed_xml = loader_node_is_modified;

                return true;
            }
            catch (Exception e2)
            {
                // The full exception text is both stored in last_error_str and traced.
                dbg_out(last_error_str = e2.ToString());
            }

            // Failure path: the out flag is set to false and that same false is returned.
            return save_changed_xml = false;
        }

        /// <summary>
        /// Only the exact text "1" or bool.TrueString ("True") counts as true; "true", "yes" or
        /// null all give false.
        /// </summary>
        private bool bool_from_obj(object obj)
        {
            if (obj != null)
            {
                string s = obj.ToString();
                if (s == "1" || s == bool.TrueString)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Extracts the bare file name from the module's FileName command line; arguments and
        /// directory are dropped.
        /// </summary>
        private string FileName_from_node(XmlNode mod_node)
        {
            string unused_args;
            return Path.GetFileName(LOADER_SERVER.split_args(xml_node_str(mod_node, "FileName", string.Empty), out unused_args));
        }

        /// <summary>
        /// FileName keeps the unsplit command line with its arguments, while the certificate is
        /// looked up on the split file path alone.
        /// </summary>
        private XmlNode build_mod_node(XmlDocument xml_doc, REG_LOADER_ENTRY rle, string product_id)
        {
            XmlNode mod_node = xml_doc.CreateElement("Module");

            mod_node.AppendChild(xml_doc.CreateElement("FileName")).AppendChild(xml_doc.CreateTextNode(rle.unmodified_file_name));

            mod_node.AppendChild(xml_doc.CreateElement("Description")).AppendChild(xml_doc.CreateTextNode(rle.description));

            MODULE_CERTIFICATE_INFO mci = new MODULE_CERTIFICATE_INFO(product_id);
            string cert_info = mci.get_certificate_as_string(rle.split_filename);
            mod_node.AppendChild(xml_doc.CreateElement("Certificate")).AppendChild(xml_doc.CreateTextNode(cert_info));

            return mod_node;
        }

        /// <summary>
        /// Any XPath failure is swallowed, so a bad selector behaves like a missing node and
        /// returns the default.
        /// </summary>
        private string xml_node_str(XmlNode node, string select, string default_value)
        {
            try
            {
                XmlNode found_node = node.SelectSingleNode(select);
                if (found_node != null)
                    return found_node.InnerText;
            }
            catch { }

            return default_value;
        }

        /// <summary>
        /// Writes to the trace listeners, prefixed with the name of the assembly that first called
        /// this method.
        /// </summary>
        public static void dbg_out(string message)
        {
            if (dbg_name == null)
            {
                // GetCallingAssembly is the assembly that called dbg_out; its name is cached on
                // the first call and reused afterwards.
                dbg_name = Path.GetFileNameWithoutExtension(Assembly.GetCallingAssembly().Location);
            }

            Trace.WriteLine(dbg_name + " (sync): " + message);
        }

        static private string dbg_name = null;
    }

    /// <summary>
    /// Owns one HKEY_LOCAL_MACHINE wrapper, opened in the requested registry view.
    /// </summary>
    public class UNIREG : IDisposable
    {
        /// <summary>
        /// Values equal the WOW64 access-mask bits, so a HIVE can be OR-ed straight into the access
        /// rights passed to RegOpenKeyExW.
        /// </summary>
        public enum HIVE : uint
        {
            Default = 0,
            Wow32 = (uint)UNIREGKEY.REG_RIGHTS.KEY_WOW64_32KEY,
            Wow64 = (uint)UNIREGKEY.REG_RIGHTS.KEY_WOW64_64KEY
        }

        public UNIREGKEY LocalMachine;

        public UNIREG(HIVE hive)
        {
            // The default view goes through the .NET Registry class; other views use the raw
            // predefined handle together with the view flag.
            if ((uint)hive == 0)
                LocalMachine = new UNIREGKEY(Registry.LocalMachine);
            else
                LocalMachine = new UNIREGKEY(hive, (UIntPtr)(uint)UNIREGKEY.REG_KEY.HKEY_LOCAL_MACHINE);
        }

        public void Dispose()
        {
            // In Win32 mode this does not call RegCloseKey on the predefined root handle, because
            // Close skips those handles.
            LocalMachine.Dispose();
        }
    }

    /// <summary>
    /// Wraps either a .NET RegistryKey or a raw handle plus a view flag; a non-null dotnet field
    /// selects the .NET path in every method.
    /// </summary>
    public class UNIREGKEY : IDisposable
    {
        private RegistryKey dotnet = null;
        private UNIREG.HIVE win32_hive = 0;
        private UIntPtr win32_key = (UIntPtr)0;
        private bool disposed = false;

        /// <summary>
        /// Predefined root-key handle values used by the Win32 API.
        /// </summary>
        internal enum REG_KEY : uint
        {
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002
        }

        /// <summary>
        /// Access-mask bits for RegOpenKeyExW and RegCreateKeyExW.
        /// </summary>
        internal enum REG_RIGHTS : uint
        {
            KEY_DELETE = 0x10000,
            KEY_READ = 0x20019,
            KEY_WRITE = 0x20006,
            KEY_READ_WRITE = 0x2001F,
            KEY_WOW64_32KEY = 0x0200,
            KEY_WOW64_64KEY = 0x0100
        }

        /// <summary>
        /// Registry value type codes; GetValue treats every type other than DWord and Binary as a
        /// UTF-16 string.
        /// </summary>
        internal enum REG_TYPE : uint
        {
            String = 1,
            Expand = 2,
            Binary = 3,
            DWord = 4
        }

        // Win32 functions
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint RegEnumValue(UIntPtr hKey, uint dwIndex, StringBuilder lpValueName, ref uint lpcValueName, UIntPtr lpReserved, UIntPtr lpType, UIntPtr lpData, UIntPtr lpcbData);

        [DllImport("advapi32.dll")]
        internal static extern Int32 RegOpenKeyExW(UIntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey, [MarshalAs(UnmanagedType.U4)] UInt32 ulOptions, [MarshalAs(UnmanagedType.U4)] UInt32 samDesired, out UIntPtr phkResult);

        [DllImport("advapi32.dll")]
        internal static extern Int32 RegCreateKeyExW(UIntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpSubKey, uint dwReserved, string lpClass, uint dwOptions, uint samDesired, uint lpSecurityAttributes, out UIntPtr phkResult, uint lpdwDisposition);

        [DllImport("advapi32.dll")]
        internal static extern Int32 RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll")]
        internal static extern Int32 RegQueryValueExW(UIntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] string lpValueName, [MarshalAs(UnmanagedType.U4)] UInt32 Reserved, ref REG_TYPE type, [MarshalAs(UnmanagedType.LPArray)] byte[] lpData, ref UInt32 cbData);

        [DllImport("advapi32.dll")]
        private static extern uint RegEnumKeyEx(UIntPtr hKey, uint dwIndex, StringBuilder lpName, ref uint lpcName, UIntPtr lpReserved, UIntPtr lpClass, UIntPtr lpcClass, UIntPtr lpftLastWriteTime);

        #region constructors / open/close functions ...

        /// <summary>
        /// The view flag is stored so that subkeys opened from this key stay in the same registry
        /// view.
        /// </summary>
        internal UNIREGKEY(UNIREG.HIVE win32_hive, UIntPtr win32_key)
        {
            this.win32_hive = win32_hive;
            this.win32_key = win32_key;
        }

        internal UNIREGKEY(RegistryKey dotnet)
        {
            this.dotnet = dotnet;
        }

        public UNIREGKEY OpenSubKey(string name)
        {
            return OpenSubKey(name, false);
        }

        public UNIREGKEY OpenSubKey(string name, bool writable)
        {
            if (dotnet != null)
            {
                RegistryKey opened_key = dotnet.OpenSubKey(name, writable);
                if (opened_key != null)
                    return new UNIREGKEY(opened_key);
            }
            else
            {
                UIntPtr winkey = (UIntPtr)0;
                // The view flag is OR-ed into the access rights, so the child is opened in the
                // same 32- or 64-bit view as its parent.
                UInt32 flags = (uint)REG_RIGHTS.KEY_READ | (UInt32)win32_hive;
                if (writable)
                    flags |= ((uint)REG_RIGHTS.KEY_DELETE | (uint)REG_RIGHTS.KEY_WRITE);
                // A zero result means success; any other result returns null, the same as a
                // missing key on the .NET path.
                if (RegOpenKeyExW(win32_key, name, 0, flags, out winkey) == 0)
                    return new UNIREGKEY(win32_hive, winkey);
            }

            return null;
        }

        public UNIREGKEY CreateSubKey(string subkey)
        {

            if (dotnet != null)
            {
                RegistryKey opened_key = dotnet.CreateSubKey(subkey);
                if (opened_key != null)
                    return new UNIREGKEY(opened_key);
            }
            else
            {
                // Created keys are opened for writing in the same view as this key.
                uint flags = (uint)REG_RIGHTS.KEY_WRITE | (UInt32)win32_hive;
                UIntPtr key;
                if (0 == UNIREGKEY.RegCreateKeyExW(win32_key, subkey, 0, null, 0, (uint)flags, 0, out key, 0))
                    return new UNIREGKEY(win32_hive, key);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Enumerates by passing the current list length as the index and stops at the first
        /// non-zero result, which includes the end of the list.
        /// </summary>
        public string[] GetGetSubKeyNames()
        {
            if (dotnet != null)
            {
                return dotnet.GetSubKeyNames();
            }

            List<string> sub_keys = new List<string>();

            while (true)
            {
                // A new 128-character buffer is created each round, and its capacity is passed as
                // the size.
                StringBuilder sb = new StringBuilder(128);
                uint sb_buffer_size = (uint)sb.Capacity;
                if (RegEnumKeyEx(win32_key, (uint)sub_keys.Count, sb, ref sb_buffer_size, UIntPtr.Zero, UIntPtr.Zero, UIntPtr.Zero, UIntPtr.Zero) != 0)
                    break;
                sub_keys.Add(sb.ToString());
            }

            return sub_keys.ToArray();
        }

        /// <summary>
        /// Same enumeration scheme as for subkey names, applied to value names.
        /// </summary>
        public string[] GetValueNames()
        {
            if (dotnet != null)
            {
                return dotnet.GetValueNames();
            }

            List<string> sub_keys = new List<string>();

            while (true)
            {
                StringBuilder sb = new StringBuilder(128);
                uint sb_buffer_size = (uint)sb.Capacity;
                if (RegEnumValue(win32_key, (uint)sub_keys.Count, sb, ref sb_buffer_size, UIntPtr.Zero, UIntPtr.Zero, UIntPtr.Zero, UIntPtr.Zero) != 0)
                    break;
                sub_keys.Add(sb.ToString());
            }

            return sub_keys.ToArray();
        }

        /// <summary>
        /// Mirrors RegistryKey.GetValue: on the Win32 path it returns a uint, a byte array or a
        /// string, and returns default_value on failure.
        /// </summary>
        public object GetValue(string name, object default_value)
        {
            if (dotnet != null)
            {
                return dotnet.GetValue(name, default_value);

            }

            // else, because it is possible we are running a 64 bit version of the loader
            // types are limited in our particular use case

            REG_TYPE type = REG_TYPE.String;
            // Values larger than 4096 bytes make the query fail, so default_value is returned for
            // them.
            byte[] buffer = new byte[4096];
            UInt32 buffer_size = (uint)buffer.Length;

            if (RegQueryValueExW(win32_key, name, 0, ref type, buffer, ref buffer_size) == 0)
            {
                // The returned bytes are copied into an array trimmed to the size reported by the
                // query.
                byte[] writable_buffer = new byte[buffer_size];
                Array.Copy(buffer, writable_buffer, buffer_size);

                // A DWORD is decoded from the first four bytes in machine byte order.
                if (type == REG_TYPE.DWord)
                    return BitConverter.ToUInt32(writable_buffer, 0);

                if (type == REG_TYPE.Binary)
                    return ((byte[])writable_buffer);

                // The data is read two bytes at a time as UTF-16 and stops at the first NUL.
                // Example: bytes 61 00 62 00 00 00 give "ab".
                StringBuilder sb = new StringBuilder((int)buffer_size + 1);

                for (int n = 0; n < buffer_size; n += 2)
                {
                    char ch = BitConverter.ToChar(writable_buffer, n);
                    if (ch == 0)
                        break;

                    sb.Append(ch);
                }

                return sb.ToString();
            }

            // Reached when the query fails, including when the value is missing.
            return default_value;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// The disposed flag makes repeated Close or Dispose calls do nothing after the first.
        /// </summary>
        public void Close()
        {
            if (!disposed)
            {
                disposed = true;
                if (dotnet != null)
                {
                    dotnet.Close();
                }
                else
                {
                    // The predefined HKLM and HKCU handles are never passed to RegCloseKey; only
                    // handles opened through this class are closed.
                    if (win32_key.ToUInt32() != (uint)UNIREGKEY.REG_KEY.HKEY_LOCAL_MACHINE && win32_key.ToUInt32() != (uint)UNIREGKEY.REG_KEY.HKEY_CURRENT_USER)
                        UNIREGKEY.RegCloseKey(win32_key);
                }
            }
        }
    }
}
