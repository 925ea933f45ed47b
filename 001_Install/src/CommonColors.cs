using System.Drawing;

namespace SumoSettings
{
	/// <summary>
	/// The shared colours the installer draws with, the same as the main program's CommonColors.
	/// </summary>
	internal static class CommonColors
	{
		public static Color Col_Back = Color.White;
		public static Color Col_GrayTextbox = Color.Gray;
	}
}
