// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Game: a headless game loop, fixed 60 Hz steps paced in real time.
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        static readonly TimeSpan Step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        // updates run back to back to catch up before a frame is drawn; a longer lag is dropped
        const int MaxCatchUp = 5;

        readonly GameComponentCollection _components = new GameComponentCollection();
        readonly ContentManager _content = new ContentManager(null);
        internal GraphicsDeviceManager GraphicsManager;
        volatile bool _exitRequested;
        bool _contentLoaded;
        bool _disposed;

        public GameComponentCollection Components { get { return _components; } }
        public ContentManager Content { get { return _content; } }
        public GraphicsDevice GraphicsDevice { get { return GraphicsManager == null ? null : GraphicsManager.GraphicsDevice; } }
        // the stand-in's window never loses the focus
        public bool IsActive { get { return true; } }
        public bool IsMouseVisible { get; set; }

        /// <summary>
        /// Creates the device, calls Initialize (components, then LoadContent), then runs
        /// Update/Draw at 60 Hz until Exit, then OnExiting.
        /// </summary>
        public void Run()
        {
            if (GraphicsManager == null)
                throw new InvalidOperationException("No graphics device service: create a GraphicsDeviceManager for the game.");
            GraphicsManager.CreateDevice();
            ScreenText.Start();
            Initialize();

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan totalGame = TimeSpan.Zero;
            TimeSpan lastReal = TimeSpan.Zero;
            TimeSpan due = TimeSpan.Zero;
            try
            {
                while (!_exitRequested)
                {
                    TimeSpan now = clock.Elapsed;
                    if (now < due)
                    {
                        Thread.Sleep(Math.Max(1, (int)(due - now).TotalMilliseconds));
                        continue;
                    }
                    GameTime time = null;
                    for (int n = 0; n < MaxCatchUp && now >= due && !_exitRequested; n++)
                    {
                        TimeSpan real = clock.Elapsed;
                        totalGame += Step;
                        time = new GameTime(real, real - lastReal, totalGame, Step);
                        lastReal = real;
                        due += Step;
                        Update(time);
                    }
                    if (now >= due)
                        due = now;
                    if (!_exitRequested)
                    {
                        Draw(time);
                        GraphicsDevice.EndFrame();
                    }
                }
            }
            finally
            {
                ScreenText.Flush();
            }
            OnExiting(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ends Run after the current step; may be called from any thread.
        /// </summary>
        public void Exit()
        {
            _exitRequested = true;
        }

        protected virtual void Initialize()
        {
            foreach (IGameComponent component in ToArray())
                component.Initialize();
            LoadContent();
            _contentLoaded = true;
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Updates every GameComponent in the order added, whereas XNA's Game updates only enabled
        /// IUpdateable components, sorted by UpdateOrder.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (IGameComponent component in ToArray())
            {
                GameComponent updateable = component as GameComponent;
                if (updateable != null)
                    updateable.Update(gameTime);
            }
        }

        // no drawable components exist in the stand-in
        protected virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_contentLoaded)
                UnloadContent();
        }

        IGameComponent[] ToArray()
        {
            IGameComponent[] components = new IGameComponent[_components.Count];
            _components.CopyTo(components, 0);
            return components;
        }
    }
}
