/*
 * Each property asks the resource manager again on every read and casts the result to Bitmap; a
 * name missing from the resources gives null.
 */
using System.Drawing;
using System.Resources;

namespace TalriVia.Properties
{
	/// <summary>
	/// The program's shared images, from Resources.resx.
	/// </summary>
	internal static class Resources
	{
		static ResourceManager resource_manager = new ResourceManager("TalriVia.Resources", typeof(Resources).Assembly);

		internal static Bitmap ArrowUp { get { return (Bitmap)resource_manager.GetObject("ArrowUp"); } }
		internal static Bitmap ArrowDown { get { return (Bitmap)resource_manager.GetObject("ArrowDown"); } }
	}
}
