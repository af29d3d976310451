/*
 * Reads the global configuration's list of config files and asks the loader client for each file's
 * state. It folds those answers into one summary state, the index of the first file that reported
 * a module error, and the highest index found in memory. Callers construct it with a directory,
 * call set_state, and then read the public fields. Each call resets those fields before reading
 * anything.
 */
using System.Xml;

namespace TalriVia
{
  public class GLOBAL_LOAD_STATE
  {
    /// <summary>
    /// This object is to facilitate a multi-threaded environment where
    /// the lock below keeps reads and writes in sync.
    /// </summary>
    static object                lock_obj  = new object();
    public GLOBAL_XML_CFG        xml_cfg;
    public LOAD_STATE            load_state;
    /// <summary>
    /// Stays -1 when no file reported a module error; otherwise it is a position in
    /// all_cfg_file_names.
    /// </summary>
    public int                   cfg_index_of_first_error;
    /// <summary>
    /// Stays 0 when no file is in memory, so 0 can mean either that nothing is in memory or that
    /// only the first file is.
    /// </summary>
    public int                   highest_in_memory_cfg_index;
    string m_global_xml_full_name;
    
    public enum LOAD_STATE
    {
      Loaded               = 0,
      PartiallyLoaded      = 1,
      LoadingOrUnloading   = 2,
      NotLoaded            = 3   // (but not if some but not all are loading)
    }
    
    public GLOBAL_LOAD_STATE()
    {
      // A null name makes read_global_cfg fall back to Global.xml beside the executable.
      m_global_xml_full_name = null;
    }
    
    /// <param name="global_xml_directory">
    /// The directory containing Global.xml
    /// </param>
    public GLOBAL_LOAD_STATE(string global_xml_directory)
    {
      m_global_xml_full_name = System.IO.Path.Combine(
                                      global_xml_directory,
                                      "Global.xml");
    }
    
    //-------------------------------------
    public FB_ERROR set_state()
    {
      XmlNode module_node_of_first_error;
      return set_state(out module_node_of_first_error);
    }

    //-------------------------------------
    public FB_ERROR set_state(out XmlNode module_node_of_first_error)
    {
      FB_ERROR fb_error;
      // The fields are reset first, so a failed read leaves NotLoaded, -1, 0 and an empty
      // GLOBAL_XML_CFG.
      load_state = LOAD_STATE.NotLoaded;
      cfg_index_of_first_error = -1;
      highest_in_memory_cfg_index = 0;
      module_node_of_first_error = null;
      xml_cfg  = new GLOBAL_XML_CFG();
      // The lock object is static, so across all instances only one read of the global file runs
      // at a time.
      lock (lock_obj)
      {
        fb_error = xml_cfg.read_global_cfg(m_global_xml_full_name);
      }
      if (fb_error == null)
      {
        int in_memory_loaded_count = 0;
        int not_loaded_count = 0;
        int in_loading_or_unloading_count = 0;
        int current_index = 0;
        bool cfg_file_in_memory = false;
        XmlNode module_node_error;
        
        foreach (string cfg_file in xml_cfg.all_cfg_file_names)
        {
          LOADER_SERVER_STATE state
            = LOADER_CLIENT.get_load_state(cfg_file, out cfg_file_in_memory,
                                           out module_node_error);
          if (module_node_error != null)
          {
            if (cfg_index_of_first_error == -1)
            {
              cfg_index_of_first_error = current_index;
              module_node_of_first_error = module_node_error;
            }
          }

          // A file that is not in memory counts as not loaded, whatever state was returned.
          if (cfg_file_in_memory == false)
          {
            ++not_loaded_count;
          }
          else
          {
            // An in-memory file in the NotLoaded state is counted nowhere, so the summary can only
            // land in the final PartiallyLoaded branch.
            switch (state)
            {
              case LOADER_SERVER_STATE.Loaded:
                  ++in_memory_loaded_count;
                 break;
              case LOADER_SERVER_STATE.Loading:
              case LOADER_SERVER_STATE.Unloading:
                  ++in_loading_or_unloading_count;
                 break;
            }
            highest_in_memory_cfg_index = current_index;
          }
          ++current_index;
        }
        // With three files all loaded and no module error the result is Loaded; with one error it
        // is PartiallyLoaded. A list of zero entries gives 0 == 0 and therefore NotLoaded.
        if (in_memory_loaded_count == xml_cfg.all_cfg_file_names.Length)
        {
          if (in_memory_loaded_count == 0)
          {
            load_state = LOAD_STATE.NotLoaded;
          }
          else
          {
            load_state = cfg_index_of_first_error == -1 ? LOAD_STATE.Loaded
                                                  : LOAD_STATE.PartiallyLoaded;
          }
        }
        else if (not_loaded_count == xml_cfg.all_cfg_file_names.Length)
        {
          load_state = LOAD_STATE.NotLoaded;
        }
        else if (in_loading_or_unloading_count > 0)
        {
          load_state = LOAD_STATE.LoadingOrUnloading;
        }
        else
        {
          load_state = LOAD_STATE.PartiallyLoaded;
        }
      }
      return fb_error;
    }
  }
}
