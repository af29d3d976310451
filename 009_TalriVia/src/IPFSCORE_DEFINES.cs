using System;

namespace TalriVia
{
    /// <summary>
    /// The fax status names as the communicator writes them (IPFS core style).
    /// </summary>
    public static class IPFSCORE_DEFINES
    {
        public const FAX_STATUS_MODE FST_SNDRCV = FAX_STATUS_MODE.SEND;
        public const FAX_STATUS_MODE FST_IDLE = FAX_STATUS_MODE.DONE;
        public const FAX_STATUS_MODE FST_LOCALCVT = FAX_STATUS_MODE.SANITIZED_IMAGE_MASK;
        public const FAX_STATUS_MODE FST_LOCALMLT = FAX_STATUS_MODE.READY_FOR_MORE_PAGES;
    }
}
