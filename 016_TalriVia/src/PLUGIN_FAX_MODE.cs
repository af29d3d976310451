using System;

namespace TalriVia {
  /// <summary>
  /// Plug-in side flags of a PLUGIN_FAX port; the short names are those the DotFax plug-in reads.
  /// </summary>
  [Flags]
  public enum PLUGIN_FAX_MODE : uint {
    DO_SET_WAIT_STATUS_CHANGE_EVENT_MASK    = 1u << 0,
    AUTO_ANSWER_MASK                        = 1u << 1,
    DOING_MANUAL_RECEIVE_MASK               = 1u << 2,
    DO_NEXT_RECEIVE_PAGE_MASK               = 1u << 3,
    DO_END_SEND_PAGE_WHEN_BUFFER_EMPTY_MASK = 1u << 4,
    MORE_PAGES_TO_FOLLOW_MASK               = 1u << 5,
    DONT_USE_DIAL_PREFIX_MASK               = 1u << 6,

    AUTO_ANSWER                             = AUTO_ANSWER_MASK,
    MANUAL_RECEIVE                          = DO_NEXT_RECEIVE_PAGE_MASK,
    PAGE                                    = DO_END_SEND_PAGE_WHEN_BUFFER_EMPTY_MASK,
    PALS                                    = MORE_PAGES_TO_FOLLOW_MASK,
    QUEUED                                  = DONT_USE_DIAL_PREFIX_MASK
  }
}
