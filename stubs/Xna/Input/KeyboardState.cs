// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Input.KeyboardState (default: no key down).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public struct KeyboardState
    {
        private readonly Keys[] _down;

        /// <summary>
        /// Internal and taking a list, unlike XNA's public constructor that takes Keys as params.
        /// </summary>
        internal KeyboardState(List<Keys> down)
        {
            _down = down.ToArray();
        }

        public bool IsKeyDown(Keys key) => _down != null && Array.IndexOf(_down, key) >= 0;
        public bool IsKeyUp(Keys key) => !IsKeyDown(key);
        public Keys[] GetPressedKeys() => _down == null ? new Keys[0] : (Keys[])_down.Clone();
    }
}
