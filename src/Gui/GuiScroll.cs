/*
 * Scrolls child GUI objects inside this object's rectangle, either by dragging with a captured
 * mouse or, while focused, by the left thumbstick, D-pad and arrow keys on each update. Each
 * scroll request moves every child by the same offset and then clamps it so no child edge is
 * pulled inside the viewport. The optional end markers are dimmed when nothing lies beyond their
 * edge.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel.Lotus.Scenes;
using TelnoVel.Lotus;


namespace TelnoVel.Lotus.Gui
{
    // A minimal scrollbar implementation
    public class GuiScroll : GuiObject
    {
        /// <summary>
        /// Pixels moved per update for a D-pad or arrow press, and the multiplier for full
        /// thumbstick deflection.
        /// </summary>
        private const int _scrollSpeed = 5;

        protected GuiObject _scrollEndUp, _scrollEndDown;

        public GuiScroll(GuiObject child)
        {
            AddChild(child);
        }

        /// <summary>
        /// Always asks for focus; OnUpdate reads stick and key input only while HasFocus is true.
        /// </summary>
        public override bool WantsFocus()
        {
            return true;
        }

        /// <summary>
        /// Capture starts on any button press and ends on release, and OnMouseMove scrolls only
        /// while HasMouseCapture is true, which gives drag-to-scroll.
        /// </summary>
        protected override bool OnMouseDown(MouseButton btn, Point pos)
        {
            SetMouseCapture();
            return true;
        }

        protected override bool OnMouseUp(MouseButton btn, Point pos)
        {
            ReleaseMouseCapture();
            return true;
        }

        protected override bool OnMouseMove(Point pos, int dx, int dy)
        {
            if (HasMouseCapture)
            {
                Scroll(dx, dy);
                return true;
            }
            return false;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            if (HasFocus)
            {
                GamePadState state;

                state = GuiInput.Instance.GamePadState(GameMain.Instance.ActivePlayer);

                // X is negated, so pushing the stick right moves content left; a half-pushed stick
                // gives (int)(0.5 * 5) = 2 pixels, and deflections under 0.2 truncate to 0.
                int x = (int)(-state.ThumbSticks.Left.X * _scrollSpeed);
                int y = (int)(state.ThumbSticks.Left.Y * _scrollSpeed);

                // Key and D-pad steps add to the stick offset with the same signs: Up raises y,
                // which moves the children down to reveal content above.
                if (GuiInput.Instance.IsButtonPressed(Buttons.DPadUp) || GuiInput.Instance.IsKeyPressed(Keys.Up))
                    y += _scrollSpeed;
                if (GuiInput.Instance.IsButtonPressed(Buttons.DPadDown) || GuiInput.Instance.IsKeyPressed(Keys.Down))
                    y -= _scrollSpeed;
                if (GuiInput.Instance.IsButtonPressed(Buttons.DPadLeft) || GuiInput.Instance.IsKeyPressed(Keys.Left))
                    x += _scrollSpeed;
                if (GuiInput.Instance.IsButtonPressed(Buttons.DPadRight) || GuiInput.Instance.IsKeyPressed(Keys.Right))
                    x -= _scrollSpeed;

                if (x != 0 || y != 0)
                {
                    Scroll(x, y);
                }
            }

            // This runs whether or not the area has focus, so the markers always reflect the
            // current child positions.
            if (_scrollEndUp != null)
                _scrollEndUp.Opacity = (this.CanScrollUp ? 1f : .25f);
            if (_scrollEndDown != null)
                _scrollEndDown.Opacity = (this.CanScrollDown ? 1f : .25f);

            base.OnUpdate(gameTime);
        }

        public GuiObject ScrollEndUp
        {
            get { return _scrollEndUp; }
            set { _scrollEndUp = value; }
        }

        public GuiObject ScrollEndDown
        {
            get { return _scrollEndDown; }
            set { _scrollEndDown = value; }
        }

        /// <summary>
        /// True when any child's top lies above the viewport (negative Y), meaning there is content
        /// to scroll back to.
        /// </summary>
        public bool CanScrollUp
        {
            get
            {
                foreach (GuiObject child in _children)
                    if (child.Rect.Y < 0)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// True when any child's bottom extends below the viewport height.
        /// </summary>
        public bool CanScrollDown
        {
            get
            {
                foreach (GuiObject child in _children)
                    if (child.Rect.Y + child.Rect.Height > Rect.Height)
                        return true;
                return false;
            }
        }

        private void Scroll(int dx, int dy)
        {
            foreach (GuiObject child in _children)
                Scroll(child, dx, dy);
        }

        /// <summary>
        /// Example: with a 100-high viewport and a 300-high child at Y -150, dy -80 gives ny -230;
        /// since -230 + 300 &lt; 100, ny becomes -200, so the child's bottom sits on the viewport's
        /// bottom. A child smaller than the viewport is measured at the viewport size, so it stays
        /// pinned at 0.
        /// </summary>
        private void Scroll(GuiObject child, int dx, int dy)
        {
            int nx = child.Rect.X + dx;
            int ny = child.Rect.Y + dy;

            int width = Math.Max(child.Rect.Width, Rect.Width);
            int height = Math.Max(child.Rect.Height, Rect.Height);

            if (nx > 0)
                nx = 0;
            else if (nx + width < Rect.Width)
                nx = Rect.Width - width;

            if (ny > 0)
                ny = 0;
            else if (ny + height < Rect.Height)
                ny = Rect.Height - height;

            child.SetPosition(nx, ny);
        }
    }
}
