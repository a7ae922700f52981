/*
 * Builds a scenario objectives screen that shows the objective text beside a slowly turning 3D
 * preview of a ship. The constructor lays out the GUI, creates the ship entity and aims the camera
 * at it. Activate queues the objectives voice line and Deactivate cancels it. Each update turns
 * the ship a little, and leaves the scene once the client is no longer in the objectives state.
 * PreDraw creates its effects, buffers and render targets on first use. It then draws the ship's
 * parts with the depth effect into one 900x900 target, and composites a grid plus an edge-filtered
 * copy of that target into a second one, which the ship panel displays; Dispose releases those GPU
 * objects.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Scenes
{
    public class GameObjectivesScene : GameSceneBase
    {
        /// <summary>
        /// Side length in pixels, used for the ship panel's size and for the height of the text
        /// block.
        /// </summary>
        private const int _sizeShip = 450;

        /// <summary>
        /// Empty panel that gets the composited render target as its Visual when PreDraw first
        /// creates that target.
        /// </summary>
        private GuiObject _objShip = null;
        /// <summary>
        /// Stays null when the objectives key has no voice; Deactivate passes it to CancelVoice
        /// either way.
        /// </summary>
        private VoiceManager.Voice _voice = null;

        /// <summary>
        /// Ship whose hull, weapons, shields and model points PreDraw draws using its Transform.
        /// </summary>
        private TelnoVel.Lotus.Zone.Entity _entity;
        private Camera _camera = new Camera();
        private EntityRenderer _entityRenderer = new EntityRenderer();
        /// <summary>
        /// Final 900x900 image (grid plus edge-filtered ship) that _objShip shows.
        /// </summary>
        private RenderTarget2D _renderTarget;
        /// <summary>
        /// Intermediate 900x900 target holding the depth-effect pass of the ship, later sampled
        /// through the edge effect.
        /// </summary>
        private RenderTarget2D _depthRenderTarget;
        /// <summary>
        /// Private 900x900 depth buffer swapped in during PreDraw so depth testing works at the
        /// render targets' size.
        /// </summary>
        private DepthStencilBuffer _depthStencil;
        /// <summary>
        /// Both effects are loaded from content on the first PreDraw rather than here.
        /// </summary>
        private Effect _depthEffect;
        private Effect _edgeEffect;

        // ---

        public GameObjectivesScene()
        {
            GameInfo gameInfo = GameMain.Instance.Info;
            StringTable strings = GameMain.Instance.Strings;

            // Background

            GuiImage guiBkgrd = new GuiImage();
            guiBkgrd.ImageName = "background_panel";
            guiBkgrd.SetPosition(0, 0);
            guiBkgrd.SetSize(1280, 720);
            AddChild(guiBkgrd);

            // Menu button

            SetMenuButton(220, 635, "Buttons/buttonA", strings.Get("ButtonNext"));

            // Text

            _objShip = new GuiObject();
            _objShip.SetPosition(600, 140);
            _objShip.SetSize(_sizeShip, _sizeShip);
            AddChild(_objShip);

            // The same key supplies the displayed text here and the voice line in Activate.
            string objectivesKey = gameInfo.GetScenarioObjectivesKey(gameInfo.GameScenario);
            GuiText guiText = new GuiText();
            guiText.SetPosition(240, 140);
            guiText.SetSize(325, _sizeShip);
            guiText.TextColor = Color.White;
            guiText.Text = strings.Get(objectivesKey);
            AddChild(guiText);

            GuiImage guiOverlay = new GuiImage();
            guiOverlay.ImageName = "background_panel_overlay";
            guiOverlay.SetPosition(0, 0);
            guiOverlay.SetSize(1280, 720);
            AddChild(guiOverlay);

            // Ship

            string shipEntityName = GameMain.Instance.Strings.Get(string.Format("M{0:00}_ObjectivesEntity", gameInfo.GameScenario));
            _entity = Entity.Create(0, 0, shipEntityName, null);
            _entity.Position = _entity.Bounds.Center;
            // Fixed starting orientation; RotateShip then multiplies a further increment onto it
            // every frame.
            _entity.Rotate = new Quaternion(0.3186693f, 0.6295054f, -0.5331197f, -0.4668955f);

            BoundingSphere viewBounds = _entity.Bounds;
            // Clamping the radius to at least 10 keeps the camera at a positive distance for tiny
            // or empty bounds; radius 4 becomes 10, putting the camera about 26.1 units away.
            viewBounds.Radius = System.Math.Max(viewBounds.Radius, 10f);
            // An aspect ratio of 1.0 matches the square 900x900 targets the ship is drawn into,
            // not the screen.
            _camera.Update(viewBounds, 1.0f);
        }
        /// <summary>
        /// Frees the targets and depth buffer made in PreDraw; nulling _entityRenderer also makes
        /// any later PreDraw return at once. The two effects come from the content manager and are
        /// not disposed here.
        /// </summary>
        public override void Dispose()
        {
            if (_entityRenderer != null)
            {
                _entityRenderer.Dispose();
                _entityRenderer = null;
            }
            if (_renderTarget != null)
            {
                _renderTarget.Dispose();
                _renderTarget = null;
            }
            if (_depthRenderTarget != null)
            {
                _depthRenderTarget.Dispose();
                _depthRenderTarget = null;
            }
            if (_depthStencil != null)
            {
                _depthStencil.Dispose();
                _depthStencil = null;
            }
            base.Dispose();
        }
        public override void Activate(NavigateDir navDir)
        {
            GameInfo gameInfo = GameMain.Instance.Info;
            // The voice is queued only on forward navigation, so coming back to this scene does
            // not queue it again.
            if (navDir == NavigateDir.Forward)
            {
                string voiceKey = gameInfo.GetScenarioObjectivesKey(gameInfo.GameScenario);
                if (GameMain.Instance.Strings.HasVoice(voiceKey))
                {
                    _voice = GameMain.Instance.Voice.QueueVoice(voiceKey);
                }
            }
            base.Activate(navDir);
        }
        public override void Deactivate(NavigateDir navDir)
        {
            // Runs on every deactivation, including when no voice was queued and _voice is null.
            GameMain.Instance.Voice.CancelVoice(_voice);

            base.Deactivate(navDir);
        }

        /// <summary>
        /// x and y are rates in quarter turns per second; with x = 0.5 and a 1/60 s frame, radx =
        /// 0.5 × (1/60) × π/2 ≈ 0.0131 rad. In alt mode only radx is used, about the Y axis;
        /// otherwise radx turns about Z and rady about X.
        /// </summary>
        private void RotateShip(float x, float y, bool alt, float elapsedTime)
        {
            float radx = x * elapsedTime * MathHelper.PiOver2;
            float rady = y * elapsedTime * MathHelper.PiOver2;
            var mat = Matrix.CreateFromQuaternion(_entity.Rotate);
            
            // The axes are passed through the inverse of the current orientation matrix before the
            // increment quaternions are built from them.
            var imat = Matrix.Invert(mat);
            if (alt)
            {
                _entity.Rotate *=
                    Quaternion.CreateFromAxisAngle(Vector3.TransformNormal(Vector3.UnitY, imat), radx);
            }
            else
            {
                _entity.Rotate *=
                        Quaternion.CreateFromAxisAngle(Vector3.TransformNormal(Vector3.UnitZ, imat), radx) *
                        Quaternion.CreateFromAxisAngle(Vector3.TransformNormal(Vector3.UnitX, imat), rady);
            }
        }

        protected override bool OnButtonUp(Buttons btn, PlayerIndex idx)
        {
            if (btn == Buttons.A)
            {
                // A advances the client state and then still falls through to the base handler.
                GameMain.Instance.Client.NextState();
            }
            else if (btn == Buttons.B || btn == Buttons.Back)
            {
                // B and Back are swallowed by returning true, so the base handler never sees them
                // on this screen.
                return true;
            }
            return base.OnButtonUp(btn, idx);
        }
        protected override bool OnKeyUp(Keys key)
        {
            if (key == Keys.Enter)
            {
                // Enter mirrors the A button, and Backspace and Escape mirror B and Back.
                GameMain.Instance.Client.NextState();
            }
            else if (key == Keys.Back || key == Keys.Escape)
            {
                return true;
            }
            return base.OnKeyUp(key);
        }
        protected override void OnUpdate(GameTime gameTime)
        {
            // Once the client has moved past the objectives state, for example after NextState,
            // the scene navigates back; the rest of this update still runs.
            if (GameMain.Instance.Client.State != Zone.ZoneState.PreGame_Objectives)
            {
                NavigateBack();
            }

            // ---

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Half-rate turn about Z only, about 0.785 rad per second.
            RotateShip(0.5f, 0f, false, elapsedTime);

            base.OnUpdate(gameTime);
        }

        /// <summary>
        /// Fills rect, draws a 5-pixel border, shrinks rect to the inner area and then maps grid
        /// lines from range coordinates onto it. range needs a nonzero width and height because
        /// both are divisors. With rect 900 wide and range 0..2000, the inner width is 890 and line
        /// n = 100 lands at x = 5 + 89000/2000 = 49 after integer division.
        /// </summary>
        private void DrawGrid(SpriteBatch spriteBatch, Rectangle rect, Rectangle range, int spacing, Color bkColor, Color gridColor)
        {
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), rect, bkColor);
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(rect.Left, rect.Top, rect.Width, 5), gridColor);
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(rect.Left, rect.Bottom - 5, rect.Width, 5), gridColor);
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(rect.Left, rect.Top + 5, 5, rect.Height - 10), gridColor);
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(rect.Right - 5, rect.Top + 5, 5, rect.Height - 10), gridColor);
            rect.X = rect.X + 5;
            rect.Y = rect.Y + 5;
            rect.Width = rect.Width - 10;
            rect.Height = rect.Height - 10;

            // Rounds Left down to a multiple of spacing, then steps one spacing further when Left
            // is positive; Left = 150 with spacing 100 starts at 200. Integer division truncates
            // toward zero, so a negative Left such as -150 starts at -100.
            int startx = (range.Left / spacing) * spacing;
            if (range.Left > 0) startx += spacing;
            for (int n = startx; n < range.Right; n += spacing)
            {
                int x = rect.Left + (rect.Width * (n - range.X)) / range.Width;
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(x, rect.Top, 1, rect.Height), gridColor);
            }

            int starty = (range.Top / spacing) * spacing;
            if (range.Top > 0) starty += spacing;
            for (int n = starty; n < range.Bottom; n += spacing)
            {
                int y = rect.Top + (rect.Height * (n - range.Y)) / range.Height;
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(rect.Left, y, rect.Width, 1), gridColor);
            }
        }

        /// <summary>
        /// Does nothing for a missing model. Meshes named with a leading underscore are skipped.
        /// "spin_" meshes turn about their local Y at π rad/s (half a turn per second), and
        /// "spinslow_" meshes turn the other way at 0.1π rad/s. Every other mesh uses the bone and
        /// world transforms as given.
        /// </summary>
        private void DrawModel(GameTime gameTime, EntityRenderer.EntityModel entityModel, Matrix matWorld)
        {
            var gd = GameMain.Instance.GraphicsDevice;
            float curTime = (float)gameTime.TotalGameTime.TotalSeconds;

            if (entityModel == null || entityModel.model == null) return;

            foreach (ModelMesh mesh in entityModel.model.Meshes)
            {
                if (mesh.Name.StartsWith("_")) continue;

                // Bone transform chosen by the mesh's parent bone index, then placed by matWorld.
                var worldMatrix = entityModel.transforms[mesh.ParentBone.Index] * matWorld;

                if (mesh.Name.StartsWith("spin_"))
                {
                    worldMatrix = Matrix.CreateRotationY(curTime * MathHelper.Pi) * worldMatrix;
                }
                else if (mesh.Name.StartsWith("spinslow_"))
                {
                    worldMatrix = Matrix.CreateRotationY(-curTime * 0.1f * MathHelper.Pi) * worldMatrix;
                }

                _depthEffect.Parameters["WorldViewProj"].SetValue(worldMatrix * _camera.MatView * _camera.MatProj);
                _depthEffect.Parameters["World"].SetValue(worldMatrix);
                // Effect and pass Begin/End calls are paired per mesh so that every part of the
                // mesh draws with the same world matrices.
                _depthEffect.Begin();
                _depthEffect.Techniques[0].Passes[0].Begin();
                
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    gd.VertexDeclaration = part.VertexDeclaration;
                    gd.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                    gd.Indices = mesh.IndexBuffer;
                    gd.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                }

                _depthEffect.Techniques[0].Passes[0].End();
                _depthEffect.End();
            }
        }

        public override void PreDraw(GameTime gameTime)
        {
            GraphicsDevice gd = GameMain.Instance.GraphicsDevice;

            // Returns early after Dispose, or when there is no entity to draw.
            if (_entityRenderer == null || _entity == null) return;
            if (_depthEffect == null) _depthEffect = GameMain.Instance.Content.Load<Effect>("Effects/normaldepth");
            if (_edgeEffect == null) _edgeEffect = GameMain.Instance.Content.Load<Effect>("Effects/edge");
            // The new depth buffer keeps the current buffer's format and is only resized to the
            // targets.
            if (_depthStencil == null) _depthStencil = new DepthStencilBuffer(gd, 900, 900, gd.DepthStencilBuffer.Format);

            // Sync up the depth buffers

            gd.RenderState.DepthBufferEnable = true;
            gd.RenderState.DepthBufferWriteEnable = true;

            // The current depth buffer is kept so it can be put back once both targets are drawn.
            var oldSbuffer = gd.DepthStencilBuffer;
            gd.DepthStencilBuffer = _depthStencil;

            if (_depthRenderTarget == null) _depthRenderTarget = new RenderTarget2D(gd, 900, 900, 1, SurfaceFormat.Color);
            if (_renderTarget == null)
            {
                _renderTarget = new RenderTarget2D(gd, 900, 900, 1, SurfaceFormat.Color);
                // The panel's Visual is bound once, when the target is created, and then keeps
                // showing whatever later frames render into it.
                _objShip.Visual = new XnaVisualRenderTarget(_renderTarget);
            }

            // Let's draw the model depth and normal into the depth render target. We'll use that later.

            gd.SetRenderTarget(0, _depthRenderTarget);
            // Transparent clear leaves everything outside the ship empty for the edge pass and the
            // grid beneath it.
            gd.Clear(Color.TransparentBlack);

            foreach (var weapon in _entity.Weapons)
            {
                // Each part is turned by its angle about Y, moved to its position, then carried by
                // the entity transform; with depth test and write on, overlap is settled by depth
                // rather than by this order.
                DrawModel(gameTime, _entityRenderer.GetEntityModel(weapon.modelName), Matrix.CreateRotationY(weapon.angle) * Matrix.CreateTranslation(weapon.position) * _entity.Transform);
            }
            foreach (var shield in _entity.Shields)
            {
                DrawModel(gameTime, _entityRenderer.GetEntityModel(shield.modelName), Matrix.CreateTranslation(shield.position) * _entity.Transform);
            }
            foreach (var hardPoint in _entity.ModelPoints)
            {
                DrawModel(gameTime, _entityRenderer.GetEntityModel(hardPoint.fixtureName), Matrix.CreateTranslation(hardPoint.position) * _entity.Transform);
            }
            DrawModel(gameTime, _entityRenderer.GetEntityModel(_entity.ModelName), _entity.Transform);

            // Draw the grid and the edge-filtered model into the render target.

            gd.SetRenderTarget(0, _renderTarget);
            gd.Clear(Color.TransparentBlack);
            {
                SpriteBatch spriteBatch = GameMain.Instance.SpriteBatch;

                var mapRect = new Rectangle(0, 0, 900, 900);
                var mapZone = new Rectangle(0, 0, 2000, 2000);
                // Maps a 2000-unit square onto 900 pixels with a line every 100 units, which gives
                // 20 lines per axis (0 through 1900).
                var mapGridSpacing = 100;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                DrawGrid(spriteBatch, mapRect, mapZone, mapGridSpacing, GameColors.MapGridBackground, GameColors.MapGridLines);
                spriteBatch.End();

                // Immediate sort mode makes the sprite below draw while the edge effect's pass is
                // active.
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

                // The resolution matches the 900x900 source target the edge effect samples.
                _edgeEffect.Parameters["ScreenResolution"].SetValue(new Vector2(900.0f, 900.0f));
                _edgeEffect.Begin();
                _edgeEffect.CurrentTechnique.Passes[0].Begin();
                spriteBatch.Draw(_depthRenderTarget.GetTexture(), Vector2.Zero, Color.White);
                _edgeEffect.CurrentTechnique.Passes[0].End();
                _edgeEffect.End();

                spriteBatch.End();

                // Restore our render target to the original.

                gd.SetRenderTarget(0, null);
                gd.DepthStencilBuffer = oldSbuffer;
            }
        }
    }
}
