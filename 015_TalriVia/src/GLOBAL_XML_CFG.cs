/*
 * Reads a global XML file whose root holds a ConfigurationFiles element with File children, and
 * stores the enabled entries as full paths in all_cfg_file_names. The section lookups then open
 * each of those files and report which ones contain a given XML path. The four read overloads all
 * funnel into one method, and the four lookup methods into get_cfg_file_from_section. A read must
 * run first, because the lookups return null while the list is null.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;

namespace TalriVia
{
  public class GLOBAL_XML_CFG
  {
    /// <summary>
    /// Holds the path tried by the most recent read, even when that read failed.
    /// </summary>
    public string global_cfg_file_name;
    public string[] all_cfg_file_names;

    //-------------------------------------
    public FB_ERROR read_global_cfg()
    {
      XmlDocument global_xml_doc;
      return read_global_cfg(null, out global_xml_doc);
    }

    //-------------------------------------
    public FB_ERROR read_global_cfg(out XmlDocument global_xml_doc)
    {
      return read_global_cfg(null, out global_xml_doc);
    }

    //-------------------------------------
    public FB_ERROR read_global_cfg(string full_name_override)
    {
      XmlDocument global_xml_doc;
      return read_global_cfg(full_name_override, out global_xml_doc);
    }

    //-------------------------------------
    public FB_ERROR read_global_cfg(string full_name_override, out XmlDocument global_xml_doc)
    {
      FB_ERROR                                      fb_error = null;
      // The default global name and bare File entries are resolved against the executable's
      // startup directory, not the current directory.
      string exe_path = System.Windows.Forms.Application.StartupPath;
      byte[]                                       file_bytes = null;
      global_xml_doc = null;

      if (full_name_override == null)
      {
        full_name_override = Path.Combine(exe_path, "Global.xml");
      }
      try
      {
        System.IO.FileInfo fi = new System.IO.FileInfo(
                                  global_cfg_file_name = full_name_override);
        if (fi.Exists == false)
        {
          fb_error = new FB_ERROR("File not found: '" + global_cfg_file_name + "'");
          return fb_error;
        }
        // A file that cannot be opened is retried up to six times with 500 ms between tries. That
        // is five sleeps, about 2.5 s, before giving up with the last exception message.
        int tries = 0;
        string last_error_msg = "";
        while (true)
        {
          FileStream fst = null;
          try
          {
            fst = new FileStream(fi.FullName,
                                 FileMode.Open, FileAccess.Read, FileShare.Read);
            file_bytes = new byte[fst.Length];
            fst.Read(file_bytes, 0, file_bytes.Length);
            fst.Close();
            fst = null;
            break;
          }
          catch (Exception e)
          {
            last_error_msg = e.Message;
            file_bytes = null;
            // If the stream opened but the read then failed, there is no retry: the loop exits at
            // once with file_bytes null.
            if (fst != null)
            {
              fst.Close();
              break;
            }
          }
          if (++tries >= 6)
            break;
          System.Threading.Thread.Sleep(500);
        }
        if (file_bytes == null)
        {
          fb_error = new FB_ERROR(last_error_msg);
          return fb_error;
        }
        XmlDocument xmlDocDisplay = new XmlDocument();
        // With no resolver, loading does not fetch external resources such as DTDs.
        xmlDocDisplay.XmlResolver = null;
        // Parsing works on the in-memory copy, so the file is not held open while it is parsed.
        Stream set_config = new MemoryStream(file_bytes);
        xmlDocDisplay.Load(set_config);
        // The path is relative to the root element, so ConfigurationFiles must be a direct child
        // of the root.
        XmlNode xmlNodeListConfigurationFiles =
                  xmlDocDisplay.DocumentElement.SelectSingleNode(
                                          "ConfigurationFiles");
        if (xmlNodeListConfigurationFiles == null)
        {
          fb_error = new FB_ERROR("No <ConfigurationFiles> in " + full_name_override);
          return fb_error;
        }
        XmlNodeList xmlNodeListFile
              = xmlNodeListConfigurationFiles.SelectNodes("File");
        if (xmlNodeListFile.Count == 0)
        {
          fb_error = new FB_ERROR("No <Files> under <ConfigurationFiles> in "
                                  + full_name_override);
          return fb_error;
        }
        System.Collections.Generic.List<string> fans = new System.Collections.Generic.List<string>();
        foreach (XmlNode xmlNode in xmlNodeListFile)
        {
          // Only an Enabled value of exactly "0" skips an entry; a missing attribute or any other
          // value keeps it.
          XmlAttribute xmlAttr = xmlNode.Attributes["Enabled"];
          if (xmlAttr != null)
          {
            if (xmlAttr.Value == "0")
            {
              continue;
            }
          }
          string fan = xmlNode.InnerText;
          // Only a bare name such as "a.xml" is joined to the exe directory. An entry with any
          // slash, such as "sub\a.xml", is used as written, so a relative one resolves against the
          // current directory.
          if (fan.IndexOfAny(new char[] { '\\', '/' }) == -1)
          {
            fan = Path.Combine(exe_path, fan);
          }
          if (File.Exists(fan) == false)
          {
            fb_error = new FB_ERROR("File not found: '" + fan
                                    + "' (a specified <File> under "
                                    + "<ConfigurationFiles> in '" 
                                    + global_cfg_file_name + "')");
            // The scan stops at the first missing file, but the names gathered so far and the
            // parsed document are still stored below, alongside the returned error.
            break;
          }
          fans.Add(fan);
        }
        all_cfg_file_names = fans.ToArray();
        global_xml_doc = xmlDocDisplay;
      }
      catch (Exception e)
      {
        // Parse errors and other exceptions return the full exception text, including the stack
        // trace.
        fb_error = new FB_ERROR(e.ToString());
      }
      return fb_error;
    }

    //-------------------------------------
    public string get_cfg_file_name(string containing_this_xml_section)
    {
      // The flags (true, true) give the bare file name of the first file that matches.
      string[] cfg_file_names = get_cfg_file_from_section(containing_this_xml_section, true, true);
      if (cfg_file_names == null) return null;
      return cfg_file_names[0];
    }

    //-------------------------------------
    public string get_cfg_file_full_name(string containing_this_xml_section)
    {
      string[] cfg_file_names = get_cfg_file_from_section(containing_this_xml_section, false, true);
      if (cfg_file_names == null) return null;
      return cfg_file_names[0];
    }

    //-------------------------------------
    public string[] get_all_cfg_file_names(string containing_this_xml_section)
    {
      return get_cfg_file_from_section(containing_this_xml_section, true, false);
    }

    //-------------------------------------
    public string[] get_all_cfg_file_full_names(string containing_this_xml_section)
    {
      return get_cfg_file_from_section(containing_this_xml_section, false, false);
    }

    //-------------------------------------
    string[] get_cfg_file_from_section(string containing_this_xml_section,
                                              bool no_path, bool only_one)
    {
      // Every call reloads and parses each configured file from disk. A file that fails to load,
      // or a path expression that throws, is skipped silently. For example, if "A/B" is in the
      // second and third files, only_one yields the second and the full form yields both.
      if (all_cfg_file_names != null)
      {
        System.Collections.Generic.List<string> cfts = new System.Collections.Generic.List<string>();
        foreach (string cfg_file in all_cfg_file_names)
        {
          try
          {
            XmlDocument xml_doc = new XmlDocument();
            xml_doc.XmlResolver = null;
            xml_doc.Load(cfg_file);
            XmlNode node = xml_doc.DocumentElement.SelectSingleNode(
                                        containing_this_xml_section);
            if (node != null)
            {
              cfts.Add(no_path ? Path.GetFileName(cfg_file) : cfg_file);
              if (only_one) break;
            }
          }
          catch { }
        }
        // No match returns null rather than an empty array.
        if (cfts.Count > 0)
          return cfts.ToArray();
      }
      return null;
    }
  }
}
