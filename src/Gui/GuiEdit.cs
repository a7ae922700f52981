/*
 * A one-line text box made of a background image and a text child inset by margins, which takes
 * focus when clicked. Typed characters are appended and backspace removes the last one. Enter key
 * presses are forwarded to an optional accept button. A "|" cursor shows only while the box has
 * focus.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TelnoVel.Lotus.Gui
{
    public class GuiEdit : GuiObject
    {
        private GuiText _text;

        private int _vertMargin;
        private int _horizMargin = 3;

        private GuiObject _acceptButton;

        public GuiEdit()
        {
            GuiImage background = new GuiImage();
            background.ImageName = GuiDefaults.ButtonImageNormal;
            background.SetPosition(0, 0);
            background.SetSize(Rect.Width, Rect.Height);
            background.Anchors = Anchor.RightBottom;

            AddChild(background);

            _text = new GuiText();
            _text.SetPosition(_horizMargin, _vertMargin);
            _text.TextAlignment = TextAlignment.VCenter;

            AddChild(_text);
        }

        public GuiObject AcceptButton
        {
            get { return _acceptButton; }
            set { _acceptButton = value; }
        }

        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        /// <summary>
        /// Enter is passed to AcceptButton as its own key press, and the result reports whether it
        /// handled it. Other keys are left unhandled.
        /// </summary>
        protected override bool OnKeyDown(Keys key)
        {
            if (key == Keys.Enter && _acceptButton != null)
            {
                bool handled = false;
                _acceptButton.ProcessKeyDown(key, ref handled);

                return handled;
            }

            return false;
        }

        protected override bool OnKeyUp(Keys key)
        {
            if (key == Keys.Enter && _acceptButton != null)
            {
                bool handled = false;
                _acceptButton.ProcessKeyUp(key, ref handled);

                return handled;
            }

            return false;
        }

        protected override bool OnKeyChar(char ch)
        {
            bool handled = true;

            switch (ch)
            {
                // Backspace on empty text changes nothing but is still reported as handled.
                case '\b':
                    if (_text.Text.Length > 0)
                        _text.Text = _text.Text.Remove(_text.Text.Length - 1, 1);
                    break;
                // Tab and return are not consumed, so other handlers can act on them. Enter is
                // handled through OnKeyDown instead.
                case '\t':
                case '\r':
                    handled = false;
                    break;
                // Any other character, control characters included, is appended as is.
                default:
                    _text.Text += ch;
                    break;
            }

            return handled;
        }

        /// <summary>
        /// The text fills the control minus the margins. A 200x40 edit gets a 194x40 text area,
        /// since _horizMargin is 3 and _vertMargin is 0.
        /// </summary>
        protected override void OnSizeChanged()
        {
            _text.SetSize(_rect.Width - _horizMargin * 2, _rect.Height - _vertMargin * 2);
        }

        protected override bool OnMouseDown(MouseButton btn, Point pos)
        {
            SetFocus();
            return true;        
        }

        public override bool WantsFocus()
        {
            return true;
        }

        protected override void OnSetFocus()
        {
            _text.Cursor = "|";
        }

        protected override void OnKillFocus()
        {
            _text.Cursor = string.Empty;
        }
    }
}
