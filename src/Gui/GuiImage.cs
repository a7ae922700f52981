/*
 * A GUI object showing an image chosen by name with a tint colour, drawn by the XnaVisualImage set
 * in the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Gui
{
    public class GuiImage : GuiObject
    {
        Color _color = GuiDefaults.ImageColor;
        string _image = string.Empty;

        public GuiImage()
        {
            base.Visual = new XnaVisualImage();
        }

        public string ImageName
        {
            get { return _image; }
            // Only a name change marks the object dirty; colour changes do not.
            set { _image = value; _dirty = true; }
        }

        public Color ImageColor
        {
            get { return _color; }
            set { _color = value; }
        }
    }
}
