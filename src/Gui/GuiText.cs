/*
 * A text element that installs a text visual on construction and stores alignment, font, colour,
 * text, cursor string and outline for it. Alignment, font and text set the dirty flag only when
 * the value actually changes, which makes Draw call the visual's OnUpdate once. Colour, cursor and
 * outline never set the flag.
 */
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Gui
{
    public class GuiText : GuiObject
    {
        private TextAlignment   _align;
        private bool            _outline;
        private Color           _color = GuiDefaults.TextColor;
        private string          _font = GuiDefaults.TextFont;
        private string          _text = string.Empty;
        private string          _cursor = string.Empty;
        
        public GuiText()
            : base()
        {
            // Assigned through the Visual setter, which clears the init flag so OnInit runs on the
            // first Draw.
            Visual = new XnaVisualText();
        }
        
        public TextAlignment TextAlignment
        {
            get { return _align; }
            set
            {
                if (_align != value)
                {
                    _align = value;
                    _dirty = true;
                }
            }
        }
        
        public Color TextColor
        {
            get { return _color; }
            set { _color = value; }
        }
        
        public string TextFont
        {
            get { return _font; }
            set
            {
                if (_font != value)
                {
                    _font = value;
                    _dirty = true;
                }
            }
        }
        
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    _dirty = true;
                }
            }
        }
        
        public string Cursor
        {
            get { return _cursor; }
            set { _cursor = value; }
        }
        
        public bool Outline
        {
            get { return _outline; }
            set { _outline = value; }
        }
    }
}
