/*
 * Shared enums and callback types for the loader. They cover the kind of module file, the server
 * state reported per config file, and the per-module life cycle. The two delegate shapes carry
 * module output; the server shape also carries the module interface that produced it.
 */
namespace TalriVia
{
  //----------------------------------------------------------------------
  #region LOADER typedefs, enums and extra definitions
  //----------------------------------------------------------------------
  public enum LOADER_FILE_TYPE
  {
    UNKNOWN  = 0,
    DOTNET   = 1,
    WIN32    = 2
  }

  /// <summary>
  /// GLOBAL_LOAD_STATE treats Loading and Unloading alike when it summarises states across config
  /// files.
  /// </summary>
  public enum LOADER_SERVER_STATE
  {
    NotLoaded       = 0,
    Loaded          = 1,
    Loading         = 2,
    Unloading       = 3
  }
  public enum LOADER_MODULE_STATE
  {
    Unknown        = 0,
    Loading        = 1,
    Loaded         = 2,
    Unloading      = 3,
    Unloaded       = 4
  }

  /// <summary>
  /// WIN32_LOADER_MODULE forwards every native message to this delegate except message type 666.
  /// </summary>
  internal delegate void ModuleOutputDelegate(uint message_type,
                                              string message,
                                              uint param);

  internal delegate void ServerOutputDelegate(LOADER_MODULE_INTERFACE lmi,
                                              uint message_type,
                                              string message,
                                              uint param);
  #endregion
}
