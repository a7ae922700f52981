/*
 * Holds the shared default colors, font names, image asset names and list-item sizes that GUI
 * objects read. Every field is public, static and writable, so assigning one changes that default
 * for every later reader in the program.
 */
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Gui
{
	// Default settings for use in GUIs.
	public static class GuiDefaults
    {
		public static Color ImageColor = Color.White;
        /// <summary>
        /// Color's integer constructor takes red, green, blue and alpha bytes, so this color is
        /// fully opaque with red lowered to 196.
        /// </summary>
        public static Color TextColor = new Color(196, 255, 255, 255);
        public static string TextFont = "Miramo16B";
        public static Color ButtonTextColor = new Color(196, 255, 255, 255);
        public static string ButtonTextFont = "Miramo16B";
        public static string ButtonImageNormal = "MenuButtons/button400x44_normal";
        public static string ButtonImageHighlight = "MenuButtons/button400x44_highlight";
        public static string WindowImageNormal = "MenuButtons/window128x128_normal";
        public static string WindowImageHighlight = "MenuButtons/window128x128_highlight";
        public static int WindowEdge = 16;
        public static int ListItemWidth = 400;
        public static int ListItemHeight = 44;
        public static int ListItemSpacing = 4;
    }
}
