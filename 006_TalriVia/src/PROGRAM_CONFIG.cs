using System.Xml;

namespace TalriVia
{
    /// <summary>
    /// PROGRAM_CONFIG
    /// </summary>
    public class PROGRAM_CONFIG : XmlDocument
    {
        /// <summary>
        /// PROGRAM_CONFIG
        /// </summary>
        public PROGRAM_CONFIG()
        {
        }
    }
}
