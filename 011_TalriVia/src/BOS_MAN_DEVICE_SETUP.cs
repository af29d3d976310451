/*
 * Plain data holders for the results of detecting a bos device: per-channel, per-config-spec,
 * per-DSP and per-module records, gathered into one results object. Nothing here fills them in.
 * Their ToString methods nest into one report. BOS_MAN_DEVICE_DETECT_RESULTS prints the API and
 * driver versions and then each module. Each module prints its own fields, config specs and DSPs.
 * Under each module the results object then lists the channels whose module_number matches it.
 */
using System;
using System.Text;

namespace TalriVia
{
    /// <summary>
    /// Contains info about a bos channel.
    /// </summary>
    public class BOS_MAN_CHANNEL_INFO
    {
        /// <summary>
        /// Ties the channel to the BOS_MAN_MODULE_INFO with the same module_number;
        /// BOS_MAN_DEVICE_DETECT_RESULTS.ToString groups channels by this match.
        /// </summary>
        public uint module_number;
        public uint channel_number;

        public BOS_MAN_CHANNEL_INFO(uint module_number, uint channel_number)
        {
            this.module_number = module_number;
            this.channel_number = channel_number;
        }

        public override string ToString()
        {
            // Channel number comes first in the text even though the constructor takes the module
            // first; module 2, channel 5 gives "Channel number 5: module = 2".
            return String.Format("Channel number {0}: module = {1}", channel_number, module_number);
        }
    }

    /// <summary>
    /// Contains info about a bos module's config spec.
    /// </summary>
    public class BOS_MAN_CONFIG_SPEC
    {
        public uint config_spec_value;
        public string config_spec_desc;

        public BOS_MAN_CONFIG_SPEC(uint config_spec_value, string config_spec_desc)
        {
            this.config_spec_value = config_spec_value;
            this.config_spec_desc = config_spec_desc;
        }

        public override string ToString()
        {
            return String.Format("Config spec {0} = {1}", config_spec_value, config_spec_desc);
        }
    }

    /// <summary>
    /// Contains info about a bos module's dsp.
    /// </summary>
    public class BOS_MAN_DSP_INFO
    {
        public uint number;
        public uint ver_major;
        public uint ver_middle;
        public uint ver_minor;
        public uint ver_build;
        public string ver_date;
        public string ver_comment;

        public override string ToString()
        {
            // Prints the four version parts dotted, the date in parentheses and the comment in
            // quotes. For example, number 1 with 3.0.2 build 17 gives "DSP number 1: version =
            // 3.0.2 build 17  (…)  \"…\"".
            return String.Format("DSP number {0}: version = {1}.{2}.{3} build {4}  ({5})  \"{6}\"",
                                 number,
                                 ver_major,
                                 ver_middle,
                                 ver_minor,
                                 ver_build,
                                 ver_date,
                                 ver_comment);
        }
    }

    /// <summary>
    /// Contains info about a bos module.
    /// </summary>
    public class BOS_MAN_MODULE_INFO
    {
        public uint module_number;
        public uint boot_ver_major;
        public uint boot_ver_middle;
        public uint boot_ver_minor;
        public uint boot_ver_build;
        public string boot_ver_date;
        public string boot_ver_comment;
        public uint control_proc_ver_major;
        public uint control_proc_ver_middle;
        public uint control_proc_ver_minor;
        public uint control_proc_ver_build;
        public string control_proc_ver_date;
        public string control_proc_ver_comment;
        public uint num_channels;
        public string bus_type;
        public uint hw_type;
        public string hw_id;
        public uint ordinal_start;
        public uint num_ordinals;
        public uint pci_vend_id;
        public uint pci_dev_id;
        public uint pci_sub_vend_id;
        public uint pci_sub_id;
        public uint pci_interf_type;

        /// <summary>
        /// config_spec_array and dsp_array must be set (an empty array is fine) before ToString is
        /// called, because foreach over a null array throws NullReferenceException.
        /// </summary>
        public BOS_MAN_CONFIG_SPEC[] config_spec_array;
        public BOS_MAN_DSP_INFO[] dsp_array;
        public BOS_MAN_CHANNEL_INFO[] channel_array;

        public BOS_MAN_MODULE_INFO(uint module_number)
        {
            this.module_number = module_number;
        }

        public override string ToString()
        {
            // Each field goes on its own line, prefixed by CRLF and a tab, and config specs and
            // DSPs get two tabs. The module nests one level under the report built by
            // BOS_MAN_DEVICE_DETECT_RESULTS, and the text has no trailing newline.
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("module_number = {0}", module_number);
            sb.AppendFormat("\r\n\tBoot version = {0}.{1}.{2} build {3} ({4})  \"{5}\"",
                            boot_ver_major, boot_ver_middle, boot_ver_minor, boot_ver_build, boot_ver_date, boot_ver_comment);
            sb.AppendFormat("\r\n\tControl Proc version = {0}.{1}.{2} build {3} ({4})  \"{5}\"",
                            control_proc_ver_major, control_proc_ver_middle, control_proc_ver_minor, control_proc_ver_build, control_proc_ver_date, control_proc_ver_comment);
            sb.AppendFormat("\r\n\tnum_channels = {0}", num_channels);
            sb.AppendFormat("\r\n\tbus_type = {0}", bus_type);
            sb.AppendFormat("\r\n\thw_type = {0}", hw_type);
            sb.AppendFormat("\r\n\thw_id = {0}", hw_id);
            sb.AppendFormat("\r\n\tordinal_start = {0}", ordinal_start);
            sb.AppendFormat("\r\n\tnum_ordinals = {0}", num_ordinals);
            sb.AppendFormat("\r\n\tpci_vend_id = {0}", pci_vend_id);
            sb.AppendFormat("\r\n\tpci_dev_id = {0}", pci_dev_id);
            sb.AppendFormat("\r\n\tpci_sub_vend_id = {0}", pci_sub_vend_id);
            sb.AppendFormat("\r\n\tpci_sub_id = {0}", pci_sub_id);
            sb.AppendFormat("\r\n\tpci_interf_type = {0}", pci_interf_type);

            // An empty array still prints the "Config specs:" heading with nothing under it.
            sb.Append("\r\n\tConfig specs:");
            foreach (BOS_MAN_CONFIG_SPEC bos_man_config_spec in config_spec_array)
            {
                sb.AppendFormat("\r\n\t\t{0}", bos_man_config_spec.ToString());
            }

            sb.Append("\r\n\tDSP's:");
            foreach (BOS_MAN_DSP_INFO bos_man_dsp_info in dsp_array)
            {
                sb.AppendFormat("\r\n\t\t{0}", bos_man_dsp_info.ToString());
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Contains detect result info for a bos device.
    /// </summary>
    public class BOS_MAN_DEVICE_DETECT_RESULTS : DEVICE_DETECT_RESULTS
    {
        public uint api_ver_major;
        public uint api_ver_middle;
        public uint api_ver_minor;
        public uint api_ver_build;
        public uint driver_ver_major;
        public uint driver_ver_middle;
        public uint driver_ver_minor;
        public uint driver_ver_build;

        /// <summary>
        /// Both arrays must be non-null before ToString, which reads their Length and walks them
        /// with foreach.
        /// </summary>
        public BOS_MAN_MODULE_INFO[] detected_module_array;
        public BOS_MAN_CHANNEL_INFO[] detected_channel_array;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("API version = {0}.{1}.{2} build {3}", api_ver_major, api_ver_middle, api_ver_minor, api_ver_build);
            sb.AppendFormat("\r\nDriver version = {0}.{1}.{2} build {3}", driver_ver_major, driver_ver_middle, driver_ver_minor, driver_ver_build);

            sb.AppendFormat("\r\nDetected module count = {0}", detected_module_array.Length);
            // The whole channel array is scanned once per module, picking channels by
            // module_number. With modules 1 and 2 and channels (1,0), (1,1) and (3,0), module 1
            // lists channels 0 and 1 and module 2 lists none. Channel (3,0) appears under no
            // module.
            foreach (BOS_MAN_MODULE_INFO bos_man_module_info in detected_module_array)
            {
                sb.AppendFormat("\r\n{0}", bos_man_module_info.ToString());
                sb.Append("\r\n\tChannels for this module:");
                foreach (BOS_MAN_CHANNEL_INFO bos_man_channel_info in detected_channel_array)
                {
                    if (bos_man_module_info.module_number == bos_man_channel_info.module_number)
                    {
                        sb.AppendFormat("\r\n\t\tchannel number = {0}", bos_man_channel_info.channel_number);
                    }
                }
            }
            // The total counts every entry in detected_channel_array, including channels that
            // matched no module, so in the example above it is 3.
            sb.AppendFormat("\r\nTotal detected fax channel count = {0}", detected_channel_array.Length);

            return sb.ToString();
        }
    }
}
