/*
 * A clickable button that draws centred text over a button visual and raises OnPressed when the
 * press is released, not when it starts. Enter, gamepad A, or any mouse button sets a pressed flag
 * on the down event. The matching up event clears the flag, plays a click, and fires the event,
 * but only when a handler is attached. For the mouse, this happens when mouse capture ends. Losing
 * focus clears the flag silently, so a press cut short by a focus change never fires.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelnoVel.Lotus.Gui
{
    public class GuiButton : GuiObject
    {
        /// <summary>
        /// The label is a child GuiText; Text and TextAlignment read and write it directly rather
        /// than storing their own copies.
        /// </summary>
        GuiText _text;
        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        public event GuiButtonPressedEventHandler OnPressed;

        public TextAlignment TextAlignment
        {
            get { return _text.TextAlignment; }
            set { _text.TextAlignment = value; }
        }

        string _imageNameNormal = GuiDefaults.ButtonImageNormal;
        public string ImageNameNormal
        {
            get { return _imageNameNormal; }
            // Changing an image name only sets _dirty; nothing in this class applies the new image
            // itself.
            set { _imageNameNormal = value; _dirty = true; }
        }

        string _imageNameHighlight = GuiDefaults.ButtonImageHighlight;
        public string ImageNameHighlight
        {
            get { return _imageNameHighlight; }
            set { _imageNameHighlight = value; _dirty = true; }
        }

        bool _pressed = false;
        public bool Pressed { get { return _pressed; } }

        public GuiButton()
            : base()
        {
            this.Visual = new XnaVisualButton();

            _text = new GuiText();
            _text.TextAlignment = TextAlignment.HCenter | TextAlignment.VCenter;
            _text.TextColor = GuiDefaults.ButtonTextColor;
            _text.TextFont = GuiDefaults.ButtonTextFont;

            // Adding the label as a child is what makes it part of the button; OnSizeChanged then
            // keeps it the same size as the button.
            this.AddChild(_text);
        }

        protected override void OnSizeChanged()
        {
            // Filling the whole button rect is what lets the HCenter/VCenter alignment set in the
            // constructor centre the text on the button.
            _text.SetSize(_rect.Width, _rect.Height);
        }

        protected override bool OnKeyDown(Keys key)
        {
            if (key == Keys.Enter)
            {
                _pressed = true;
                return true;
            }
            else
                return false;
        }

        protected override bool OnKeyUp(Keys key)
        {
            // The _pressed check ignores an Enter release whose key-down this button never saw,
            // such as one that began before focus arrived.
            if (key == Keys.Enter && _pressed)
            {
                _pressed = false;

                if (OnPressed != null)
                {
                    GameMain.Instance.Assets.PlaySound("ui_press");
                    // A key has no player index of its own, so the game's active player is
                    // reported instead.
                    OnPressed(this, GameMain.Instance.ActivePlayer);
                }

                return true;
            }
            else
                return false;
        }

        protected override bool OnButtonDown(Buttons btn, PlayerIndex idx)
        {
            if (btn == Buttons.A)
            {
                _pressed = true;
                return true;
            }
            else
                return false;
        }

        protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
        {
            if (btn == Buttons.A && _pressed)
            {
                _pressed = false;

                if (OnPressed != null)
                {
                    GameMain.Instance.Assets.PlaySound("ui_press");
                    // Unlike the keyboard and mouse paths, the gamepad path reports the index of
                    // the pad that was released.
                    OnPressed(this, idx);
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Any mouse button counts and the position is ignored. Capturing the mouse keeps this
        /// button receiving the release even if the pointer moves off it.
        /// </summary>
        protected override bool OnMouseDown(MouseButton btn, Point pos)
        {
            _pressed = true;

            SetMouseCapture();
            SetFocus();

            return true;
        }

        /// <summary>
        /// Nothing fires here. Ending capture leaves the press to OnKillMouseCapture, and the
        /// release position is never checked.
        /// </summary>
        protected override bool OnMouseUp(MouseButton btn, Point pos)
        {
            if (_pressed)
            {
                ReleaseMouseCapture();

                return true;
            }
            else
                return false;
        }

        protected override void OnSetMouseCapture() { }

        protected override void OnKillMouseCapture()
        {
            if (_pressed)
            {
                _pressed = false;

                if (OnPressed != null)
                {
                    GameMain.Instance.Assets.PlaySound("ui_press");
                    OnPressed(this, GameMain.Instance.ActivePlayer);
                }
            }
        }

        public override bool WantsFocus()
        {
            return true;
        }

        protected override void OnSetFocus() { }

        /// <summary>
        /// Clearing without firing means a held Enter or A released after focus moves on does
        /// nothing.
        /// </summary>
        protected override void OnKillFocus()
        {
            _pressed = false;
        }

    }
}
