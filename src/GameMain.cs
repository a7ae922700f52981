using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using TelnoVel.Lotus.Scenes;
using TelnoVel.Lotus.Network;
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus
{
    #region GameMain / Base Game
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameMain : Game
    {
        // Manages drawing "sprites" and "text" (optimized DrawSprite)
        GraphicsDeviceManager       _graphics;
        SpriteBatch                 _spriteBatch;
        Rectangle _safeArea;
        // Manages game screens (movement, order, etc)
        SceneManager                _scenes;
        // Manager networking (leveraging XNA)
        NetworkManager              _network;
        // EntityConfig for loading/saving entity settings to disk
        EntityConfig                _entityConfig;
        // Helps load/save sprites, sounds, music, etc
        AssetManager                _assets;
        // Manages virtual voice buffers
        VoiceManager                _voice;
        // Manages haptic feedback for xbox controllers
        VibrateManager              _vibrate;
        // Manages persistant game data
        StorageManager              _storage;
        // Utility class for specifying various game parameters
        GameInfo                    _gameInfo;
        // Provides access to string tables for text (translated)
        StringTable _strings;
        // true when the game is paused
        bool _paused;
        // true when content has been loaded
        bool _contentLoaded;

        /// <summary>
        /// Accessor for GameMain instance
        /// </summary>
        private static GameMain _instance;
        public static GameMain Instance { get { return _instance; } }

        /// <summary>
        /// The title safe area of the device
        /// </summary>
        public Rectangle SafeArea { get { return _safeArea; } }
        /// <summary>
        /// Used for drawing sprites and text
        /// </summary>
        public SpriteBatch SpriteBatch { get { return _spriteBatch; } }

        /// <summary>
        /// Provides access to string tables for localized text
        /// </summary>
        public StringTable Strings { get { return _strings; } }

        /// <summary>
        /// Used for saving/loading assets (sprites, sounds, music, etc)
        /// </summary>
        public AssetManager Assets { get { return _assets; } }
        /// <summary>
        /// Play virtual voice buffers
        /// </summary>
        public VoiceManager Voice { get { return _voice; } }
        /// <summary>
        /// Handles haptic vibration feedback (on xbox360 controller)
        /// </summary>
        public VibrateManager Vibrate { get { return _vibrate; } }

        /// <summary>
        /// Retrieve global storage access and data management
        /// </summary>
        public StorageManager Storage { get { return _storage; } }

        /// <summary>
        /// Global game properties
        /// </summary>
        public GameInfo Info { get { return _gameInfo; } }

        // Network transport (XNA networking)
        public NetworkManager Network { get { return _network; } }

        /// <summary>
        /// Active gamer who signed in, or recieved an invitation
        /// </summary>
        private PlayerIndex _activePlayer;
        public PlayerIndex ActivePlayer { get { return _activePlayer; } }
        /// <summary>
        /// True when _activePlayer is the only gamer allowed to provide input to the game
        /// </summary>
        private bool _lockedToActivePlayer;
        public bool LockedToActivePlayer { get { return _lockedToActivePlayer; } }
        public void SetLockedToActivePlayer(PlayerIndex idx)
        {
            _activePlayer = idx;
            _lockedToActivePlayer = true;
        }
        public void ResetLockedToActivePlayer()
        {
            _activePlayer = PlayerIndex.One;
            _lockedToActivePlayer = false;
        }

        // require specific gamer to be signed in, or exit
        private bool _requireSignIn;
        private bool _requireLiveSignIn;

        public void SetPresence(GamerPresenceMode mode)
        {
            foreach (SignedInGamer g in Gamer.SignedInGamers)
                g.Presence.PresenceMode = mode;
        }

        public void SetPresence(GamerPresenceMode mode, int value)
        {
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                g.Presence.PresenceMode = mode;
                g.Presence.PresenceValue = value;
            }
        }

        public void RequireSignIn(bool xboxLive)
        {
            _requireSignIn = true; _requireLiveSignIn = xboxLive;
        }

        public void ReleaseSignIn()
        {
            _requireSignIn = false; _requireLiveSignIn = false;
        }

        public SignedInGamer GetActiveSignedInGamer()
        {
            foreach (SignedInGamer g in Gamer.SignedInGamers)
                if ( g.PlayerIndex == _activePlayer )
                    return g;
            return null;
        }

        public bool IsSignedIn(PlayerIndex idx, bool xboxLive)
        {
            foreach (SignedInGamer g in Gamer.SignedInGamers)
                if (g.PlayerIndex == idx)
                    return !xboxLive || g.IsSignedInToLive;
            return false;
        }

        public bool HasMultiplayerPrivilege(PlayerIndex idx)
        {
            foreach (SignedInGamer g in Gamer.SignedInGamers)
                if (g.PlayerIndex == idx)
                    return g.Privileges.AllowOnlineSessions;
            return false;
        }

        /// <summary>
        /// When true, the game will be paused unless there is a network game
        /// or the game is actively running in a lobby for other players.
        /// </summary>
        public bool IsPaused
        {
            get { return _paused || !IsActive; }
            set { _paused = value; }
        }

        SyncQueue<ZoneClientPacket> _clientQueue = new SyncQueue<ZoneClientPacket>();
        SyncQueue<ZoneServerPacket> _serverQueue = new SyncQueue<ZoneServerPacket>();
        System.Threading.Thread _serverThread;
        System.Threading.ManualResetEvent _serverRunEvent = new System.Threading.ManualResetEvent(false);
        ZoneClient _client;
        public ZoneClient Client
        {
            get { return _client; }
            set
            {
                if (_client != null)
                {
                    _client.Dispose();
                    _clientQueue.Clear();
                }
                _client = value;
                if (_client != null)
                {
                    _client.LoadContent();
                }
            }
        }

        public EntityConfig EntityConfig { get { return _entityConfig; } }

        public GameMain()
        {
            _instance = this;
            
            // graphics (video) device
            _graphics = new GraphicsDeviceManager(this);
            
            bool wideScreen = GraphicsAdapter.DefaultAdapter.IsWideScreen;
            _graphics.PreferredBackBufferWidth = wideScreen ? 1280 : 960;
            _graphics.PreferredBackBufferHeight = 720;
            _graphics.PreferMultiSampling = true;

            _graphics.DeviceResetting += new EventHandler(_graphics_DeviceResetting);
            _graphics.DeviceReset += new EventHandler(_graphics_DeviceReset);

            // xna game content directory (refers to fileset in project)
            Content.RootDirectory = "Content";

            // global services
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

            // invite acceptance
            Microsoft.Xna.Framework.Net.NetworkSession.InviteAccepted += new EventHandler<Microsoft.Xna.Framework.Net.InviteAcceptedEventArgs>(_network_InviteAccepted);

            // create entity configuration before actually loading anything!
            _entityConfig = new EntityConfig(System.IO.Path.Combine(Microsoft.Xna.Framework.Storage.StorageContainer.TitleLocation, "EntityConfig.xml"));
            _strings = new StringTable(
                System.IO.Path.Combine(Microsoft.Xna.Framework.Storage.StorageContainer.TitleLocation, "StringTable_en-us.xml")
            );

            // register zone packet types
            ZonePackets.Register();
        }

        void _network_InviteAccepted(object sender, Microsoft.Xna.Framework.Net.InviteAcceptedEventArgs e)
        {
            Reset();
            Info.sessionType = Microsoft.Xna.Framework.Net.NetworkSessionType.PlayerMatch;
            SetLockedToActivePlayer(e.Gamer.PlayerIndex);
            _scenes.NavigateBackToRoot();
            _scenes.NavigateForward(new GameJoinScene(null));
        }

        void _graphics_DeviceReset(object sender, EventArgs e)
        {
            LoadContent();
        }

        void _graphics_DeviceResetting(object sender, EventArgs e)
        {
            UnloadContent();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            IsMouseVisible = true;
            _assets = new AssetManager();
            _voice = new VoiceManager();
            _storage = new StorageManager();
            _vibrate = new VibrateManager();
            _network = new NetworkManager();
            _gameInfo = new GameInfo();
            _scenes = new SceneManager();

            // Give initial focus to menu
            _scenes.NavigateForward(new LoadingScene(), false, SceneManager.TransType.SlowFade);

            base.Initialize();
        }

        // reset to start menu
        public void Reset()
        {
            // reset the network state to idle
            Network.LeaveGame();

            // reset properties
            Vibrate.Stop();
            Voice.CancelAllVoice();

            // reset client
            Client = null;

            StopServer();

            SetPresence(GamerPresenceMode.AtMenu);
        }

        /// <summary>
        /// overide exit
        /// </summary>
        protected override void OnExiting(Object sender, EventArgs args)
        {
            Reset();
            _voice.Shutdown();
            _storage.Shutdown();
            _assets.StopMusic();
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Start asynchronous game server on separate thread.
        /// This method will create an async thread to execute the
        /// server packet messages async to the game loop
        /// The game server can be run without this (i.e. under
        /// another network implementation or even local/synchronous)
        /// as long as the packets are being queued and executed when
        /// the server needs to update.
        /// </summary>
        public void StartServer()
        {
            if (_serverThread != null)
                throw new Exception(); // shouldn't happen
            _serverRunEvent.Set();
            _serverThread = new System.Threading.Thread(ServerThreadProc);
            _serverThread.Start();
        }

        /// <summary>
        /// Stop the (optional) async game server running on the separate thread
        /// </summary>
        public void StopServer()
        {
            _serverRunEvent.Reset();
            _serverQueue.Enqueue(new ZoneServerPacket()); // trigger thread to validate event
            if (_serverThread != null)
            {
                _serverThread.Join();
                _serverThread = null;
            }
            _serverQueue.Clear();
        }

        private void ServerThreadProc()
        {
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 }); // set to run on "core 5"
            ZoneServer server = new ZoneServer();
            // init server level
            server.ScenarioStart();
            // run event loop that processes server queue
            while (_serverRunEvent.WaitOne(0, false))
            {
                // pull next message from the queue
                ZoneServerPacket packet = _serverQueue.Dequeue();
                // validate message
                if (packet != null)
                {
                    packet.Execute(server);
                }
            }
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            if (!_contentLoaded)
            {
                if (_client != null)
                {
                    _client.LoadContent();
                }

                // Create a new SpriteBatch, which can be used to draw textures.
                _spriteBatch = new SpriteBatch(GraphicsDevice);

                // screen safe area of device (XBox 360 TV "title safe" area)
                _safeArea = new Rectangle((int)(.05f * GraphicsDevice.Viewport.Width),
                                           (int)(.05f * GraphicsDevice.Viewport.Height),
                                           (int)(.9f * GraphicsDevice.Viewport.Width),
                                           (int)(.9f * GraphicsDevice.Viewport.Height));
                _contentLoaded = true;
            }
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            if (_client != null)
                _client.UnloadContent();

            if (_assets != null)
                _assets.UnloadContent();

            if (_spriteBatch != null)
            { _spriteBatch.Dispose(); _spriteBatch = null; }
            _contentLoaded = false;
        }

        // Recieve async packet from _network
        public void RecievePacket(NetworkGamer sender, NetworkPacket packet)
        {
            if (packet is ZoneServerPacket)
                _serverQueue.Enqueue(packet as ZoneServerPacket);
            else if (packet is ZoneClientPacket)
                _clientQueue.Enqueue(packet as ZoneClientPacket);
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            if (_network != null) _network.Update();
            if (_vibrate != null) _vibrate.Update(gameTime);

            // run nothing if _paused (prevents changes
            // while in system menu, etc)
            if (_gameInfo.IsMultiplayer || !IsPaused)
            {
                if (_serverRunEvent.WaitOne(0, false))
                {
                    // queue update command to server (sync update client) if running
                    ZoneServerUpdatePacket p = new ZoneServerUpdatePacket();
                    p.gameTime = new GameTime(
                        gameTime.TotalRealTime, gameTime.ElapsedRealTime, gameTime.TotalGameTime,
                        gameTime.ElapsedGameTime);
                    _serverQueue.Enqueue(p);
                }

                // if client is set, then update
                // (warning: server must be run manually by the controlling thread/code (!))
                if (_client != null)
                {
                    // process packets from server to client/host (local or remote)
                    while (_clientQueue.Count > 0)
                    {
                        ZoneClientPacket p = _clientQueue.Dequeue();
                        if (p != null)
                            p.Execute(_client);
                    }

                    // update client (freelook)
                    _client.Update(gameTime);
                }
            }

            // run screen manager
            if (_scenes != null)
            {
                if (_requireSignIn && !IsSignedIn(_activePlayer, _requireLiveSignIn))
                {
                    Reset();
                    _scenes.NavigateBackToRoot();
                }
                _scenes.Update(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // per-frame content
            if (_client != null)
                _client.PreDraw(gameTime);
            if (_scenes != null)
                _scenes.PreDraw(gameTime);

            // clear rendering surface
            _graphics.GraphicsDevice.Clear(Color.Black);

            if (_client != null)
                _client.Draw(gameTime);

            // render game screens
            if (_scenes != null)
                _scenes.Draw(gameTime);

            base.Draw(gameTime);
        }
    }
    #endregion
}
