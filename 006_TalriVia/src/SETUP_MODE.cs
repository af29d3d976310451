/*
 * Bit flags for setup modes; LocalAndNetworkSDK sets both the LocalSDK and NetworkSDK bits (value
 * 5).
 */
namespace TalriVia
{
   [System.Flags]
   public enum SETUP_MODE : uint
   {
      Unknown							= 0,
      LocalSDK						= 1,
      PortServer						= 2,
      NetworkSDK						= 4,
      LocalAndNetworkSDK				= 1 | 4,
   }
}
