// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GraphicsDeviceManager: makes the (drawing-free) device at the preferred back buffer size.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager
    {
        GraphicsDevice _device;

        public GraphicsDeviceManager(Game game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            game.GraphicsManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool PreferMultiSampling { get; set; }
        public GraphicsDevice GraphicsDevice { get { return _device; } }

        // never raised: the stand-in's device is never lost or reset
        public event EventHandler DeviceResetting;
        public event EventHandler DeviceReset;

        internal void CreateDevice()
        {
            _device = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }
    }
}
