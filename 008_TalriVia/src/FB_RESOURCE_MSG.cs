/*
 * Serializable record of one resource message: its number plus brief text, detailed text and name,
 * which start as empty strings rather than null.
 */
namespace TalriVia
{
    [System.Serializable]
    public class FB_RESOURCE_MSG
    {
        public uint msg_number;

        public string brief_str = string.Empty;
        public string detailed_str = string.Empty;
        public string msg_name = string.Empty;

        public FB_RESOURCE_MSG()
        {
        }

        public FB_RESOURCE_MSG( uint msg_number )
        {
            this.msg_number = msg_number;
        }
    }
}
