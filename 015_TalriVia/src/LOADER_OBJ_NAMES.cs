using System;
using System.IO;
using System.Text;

namespace TalriVia
{
    /// <summary>
    /// Names of the objects a loader shares with other processes, derived from its config path
    /// alone so that every process finds the same ones.
    /// </summary>
    class LOADER_OBJ_NAMES
    {
        public string loader_config_full_name;
        public string loader_log_full_name;
        public string shared_mem_name;
        public string unload_event_name;

        public LOADER_OBJ_NAMES(string cfg_full_name)
        {
            loader_config_full_name = cfg_full_name;
            loader_log_full_name = LOADER_SERVER.cvt_loader_cfg_name_to_log_name(cfg_full_name);

            string id = Utils.calc_crc(Encoding.UTF8.GetBytes(Path.GetFullPath(cfg_full_name).ToUpperInvariant())).ToString("X8");
            shared_mem_name = "FBLDRMEM" + id;
            unload_event_name = "FBLDRUNLOAD" + id;
        }
    }
}
