using System;
using System.IO;
using System.Xml;

namespace TalriVia
{
    /// <summary>
    /// Holder for the single processor that handles CAS function requests; the processor is
    /// installed from outside and stays null until then.
    /// </summary>
    public class DESIGNATED_CAS_SERVER
    {
        [Flags]
        public enum ECS_FLAGS : uint
        {
            Xml  = 0x0001,  // process Xml request, send Xml response
            Json = 0x0002,  // process Json request, send Json response
        }

        public interface PROCESSOR
        {
            void process_cas_function(DISPATCH_INFO di, Stream input, Stream output, ECS_FLAGS flags);
        }

        /// <summary>
        /// Callers must check for null before use, since no processor is installed here.
        /// </summary>
        public static PROCESSOR processor = null;
    }
}
