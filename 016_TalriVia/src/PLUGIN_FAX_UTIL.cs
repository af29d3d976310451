/*
 * Holds four static lookup tables, each pairing a lower-case or upper-case text name with an enum
 * member cast to uint. This lets one REGISTRY_NAMED_DATA type serve the SHOW_TYPE_AND_MODE,
 * FAX_DEVICE_MODE, FAX_IMAGE_TYPES and FAX_TRANSFER_TYPES enums.
 */
using System;

namespace TalriVia {
  /// <summary>
  /// Registry names of the PLUGIN_FAX device settings (read_device_registry). Mask values are
  /// lists of names, e.g. mode = "fax_in,fax_out".
  /// </summary>
  public class PLUGIN_FAX_UTIL {

    /// <summary>
    /// Only this table is called values rather than masks; its names are upper case.
    /// </summary>
    public static REGISTRY_NAMED_DATA[] show_output_named_values = {
      new REGISTRY_NAMED_DATA( "NONE",    (uint)SHOW_TYPE_AND_MODE.SHOW_OUTPUT_TYPE_NONE ),
      new REGISTRY_NAMED_DATA( "CONSOLE", (uint)SHOW_TYPE_AND_MODE.SHOW_OUTPUT_TYPE_CONSOLE ),
      new REGISTRY_NAMED_DATA( "FILE",    (uint)SHOW_TYPE_AND_MODE.SHOW_OUTPUT_TYPE_FILE )
    };

    public static REGISTRY_NAMED_DATA[] fax_device_mode_registry_named_masks = {
      new REGISTRY_NAMED_DATA( "fax_in",  (uint)FAX_DEVICE_MODE.FAX_IN ),
      new REGISTRY_NAMED_DATA( "fax_out", (uint)FAX_DEVICE_MODE.FAX_OUT )
    };

    /// <summary>
    /// Each entry here maps to a separate mask member of FAX_IMAGE_TYPES.
    /// </summary>
    public static REGISTRY_NAMED_DATA[] image_type_registry_named_masks = {
      new REGISTRY_NAMED_DATA( "bilevel",         (uint)FAX_IMAGE_TYPES.BILEVEL_MASK ),
      new REGISTRY_NAMED_DATA( "bilevel_mmr",     (uint)FAX_IMAGE_TYPES.BILEVEL_MMR_MASK ),
      new REGISTRY_NAMED_DATA( "bilevel_mmr_seg", (uint)FAX_IMAGE_TYPES.BILEVEL_MMR_SEG_MASK ),
      new REGISTRY_NAMED_DATA( "gray",            (uint)FAX_IMAGE_TYPES.GRAY_MASK ),
      new REGISTRY_NAMED_DATA( "color",           (uint)FAX_IMAGE_TYPES.COLOR_MASK )
    };

    /// <summary>
    /// The names are in lower case with underscores, like the image type names.
    /// </summary>
    public static REGISTRY_NAMED_DATA[] transfer_type_registry_named_masks = {
      new REGISTRY_NAMED_DATA( "image",                  (uint)FAX_TRANSFER_TYPES.IMAGE_MASK ),
      new REGISTRY_NAMED_DATA( "uncompressed_fixed",     (uint)FAX_TRANSFER_TYPES.UNCOMPRESSED_FIXED_MASK ),
      new REGISTRY_NAMED_DATA( "uncompressed_striped",   (uint)FAX_TRANSFER_TYPES.UNCOMPRESSED_STRIPED_MASK ),
      new REGISTRY_NAMED_DATA( "uncompressed_segmented", (uint)FAX_TRANSFER_TYPES.UNCOMPRESSED_SEGMENTED_MASK )
    };
  }
}
