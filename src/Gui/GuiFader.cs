using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Gui
{
    /// <summary>
    /// A control that fades its child GuiObjects in and out.
    /// </summary>
    public class GuiFader : GuiObject
    {
        float _period = 2;
        float _minOpacity = 0.5f;
        float _maxOpacity = 1f;

        public GuiFader(GuiObject child)
        {
            // Not much point in a fader sized to itself
            Clip = false;
            AddChild(child);
        }

        protected override void OnDraw(GameTime gameTime, Matrix matWorld, float opacity)
        {       
            // Sine wave into opacity range
            Opacity = _minOpacity + (_maxOpacity - _minOpacity) * 0.5f * (1f + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * MathHelper.TwoPi / _period));
        }
    }
}
