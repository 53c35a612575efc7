/*
 * Records the first initialization in a flag; the widget argument is ignored.
 */
#pragma warning disable 1591

namespace Stetic
{
	internal class Gui
	{
		private static bool initialized = false;

		// Initialize the GUI library
		internal static void Initialize(Gtk.Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;
			}
		}		
	}
}
