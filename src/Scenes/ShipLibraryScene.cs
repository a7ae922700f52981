/*
 * Shows a menu where the player scrolls through entity types and views a rotatable 3D render of
 * the selected one beside its description. Picking a list item builds a fresh Entity and fits the
 * camera to its bounds, and each update turns that entity with the right thumbstick. PreDraw
 * renders it into an off-screen target that the _objShip box displays, and OnPostDraw draws the
 * entity diagram with the sprite batch. The render target and depth buffer are created on first
 * draw and released in Dispose.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Scenes
{
    /// <summary>
    /// Ship Library Scene.
    /// </summary>
    public class ShipLibraryScene : MenuSceneBase
    {
        private TelnoVel.Lotus.Zone.Camera _camera = new Camera();
        private EntityRenderer _entityRenderer = new EntityRenderer();
        /// <summary>
        /// Side length of the box the render is shown in, half the size of the 1200 render target.
        /// </summary>
        private const int _sizeShip = 600;

        private GuiList _listShip;
        private GuiObject _objShip;
        private GuiText _textShip;
        /// <summary>
        /// Current preview entity, replaced on each selection. It is null until a selection is
        /// made, which PreDraw checks.
        /// </summary>
        private Entity _entity;
        private RenderTarget2D _renderTarget;
        private DepthStencilBuffer _depthStencil;

        public override void Dispose()
        {
            // Each resource is nulled after disposal, so a second Dispose skips it, and PreDraw,
            // which checks _entityRenderer, stops drawing.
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
            if (_depthStencil != null)
            {
                _depthStencil.Dispose();
                _depthStencil = null;
            }
            base.Dispose();
        }

        public ShipLibraryScene()
        {
            // Register menu
            SetMenuTitle(GameMain.Instance.Strings.Get("HeaderShipLibrary"));
            SetMenuButton(220, 635, "Buttons/buttonB", GameMain.Instance.Strings.Get("ButtonBack"));

            _objShip = new GuiObject();
            _objShip.SetPosition(500, 50);
            _objShip.SetSize(_sizeShip, _sizeShip);
            AddChild(_objShip);

            _textShip = new GuiText();
            _textShip.SetPosition(240, 310);
            _textShip.SetSize(325, 300);
            AddChild(_textShip);

            GuiImage scrollLeft = new GuiImage();
            scrollLeft.ImageName = "scroll_left";
            scrollLeft.ImageColor = GameColors.ScrollEnd;
            scrollLeft.SetPosition(225, 246);
            scrollLeft.SetSize(16, 32);
            AddChild(scrollLeft);

            GuiImage scrollRight = new GuiImage();
            scrollRight.ImageName = "scroll_right";
            scrollRight.ImageColor = GameColors.ScrollEnd;
            scrollRight.SetPosition(551, 246);
            scrollRight.SetSize(16, 32);
            AddChild(scrollRight);

            // Ships
            _listShip = new GuiList();
            _listShip.SetPosition(246, 240);
            _listShip.SetSize(300, 44);
            _listShip.ListItemLayout = GuiList.Layout.HorizontalScroll;
            _listShip.ListItemWidth = 300;
            AddShip("ship4");
            AddShip("ship2");
            AddShip("ship6");
            AddShip("capital2");
            AddShip("station1");
            AddShip("drone1");
            AddShip("ship1");
            AddShip("ship3");
            AddShip("ship5");
            AddShip("capital1");
            AddShip("capital3");
            AddShip("satellite1");
            AddShip("satellite2");
            AddShip("satellite3");
            AddShip("depot1");
            AddShip("starbase1");
            AddShip("missile");
            AddShip("torpedo1");
            AddShip("torpedo2");
            AddShip("crate");
            // The arrow images are linked to the list as its previous and next scroll indicators.
            _listShip.ListScrollPrev = scrollLeft;
            _listShip.ListScrollNext = scrollRight;
            _listShip.OnSelectionChanged += new GuiListSelectionChangedEventHandler(listShip_OnSelectionChanged);
            _listShip.Selected = 0;
            _listShip.UpdateListItems();
            AddChildWithFocus(_listShip);
        }

        private void AddShip(string name)
        {
            // The display name comes from the {type}_Name string and falls back to the raw type
            // name when that is missing or empty. The type name itself is stored as the item tag
            // for the selection handler.
            string text = GameMain.Instance.Strings.TryGet(string.Format("{0}_Name", name));
            if (string.IsNullOrEmpty(text))
            {
                text = name;
            }
            _listShip.AddListItem(text, name);
        }

        private void listShip_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
        {
            // The tag is the type name stored by AddShip, and a new entity is created on every
            // change rather than reused.
            string entityType = (string)newSelItem.Tag;
            _entity = Entity.Create(0, -1, entityType, null);
            _entity.Position = _entity.Bounds.Center;
            _entity.Rotate = new Quaternion(0.3186693f, 0.6295054f, -0.5331197f, -0.4668955f);
            BoundingSphere s = _entity.Bounds;
            // Keep the radius at least 10 so the camera doesn't get too close
            s.Radius = Math.Max(s.Radius, 10);
            // The camera fits the clamped sphere; a radius of 3 is raised to 10 before fitting.
            _camera.Update(s, 1);

            _textShip.Text = GameMain.Instance.Strings.TryGet(string.Format("{0}_Desc", entityType));
        }

        private void RotateShip(float x, float y, bool alt, float elapsedTime)
        {
            // Full stick deflection turns PI/2 radians per second, so holding x at 1 for half a
            // second turns 45 degrees.
            float dYaw = x * elapsedTime * (float)Math.PI / 2;
            float dPitch = y * elapsedTime * (float)Math.PI / 2;
            Matrix rot = Matrix.CreateFromQuaternion(_entity.Rotate);
            // The world axes are passed through the inverse of the current rotation before each
            // increment is built, which expresses them in the entity's own frame.
            Matrix revRot = Matrix.Invert(rot);

            if (alt)
            {
                // With the stick pressed, x turns the entity about Up and y is ignored.
                _entity.Rotate *= Quaternion.CreateFromAxisAngle(Vector3.TransformNormal(Vector3.Up, revRot), dYaw);
            }
            else
            {
                // Otherwise x turns the entity about Backward and y about Right; dYaw drives both
                // the Up and the Backward turns.
                _entity.Rotate *= Quaternion.CreateFromAxisAngle(Vector3.TransformNormal(Vector3.Backward, revRot), dYaw) * Quaternion.CreateFromAxisAngle(Vector3.TransformNormal(Vector3.Right, revRot), dPitch);
            }
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            GamePadState gamePadState = TelnoVel.Lotus.Gui.GuiInput.Instance.GamePadState(GameMain.Instance.ActivePlayer);
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Stick input is scaled by elapsed seconds, so rotation speed does not depend on frame
            // rate.
            RotateShip(gamePadState.ThumbSticks.Right.X, gamePadState.ThumbSticks.Right.Y, gamePadState.Buttons.RightStick == ButtonState.Pressed, elapsedTime);

            // Base update
            base.OnUpdate(gameTime);
        }

        protected override bool OnKeyUp(Keys key)
        {
            return base.OnKeyUp(key);
        }

        public override void PreDraw(GameTime gameTime)
        {
            // There is nothing to draw before a selection or after Dispose.
            if (_entityRenderer == null || _entity == null)
            {
                return;
            }

            // Generate entity diagram in render target
            _entityRenderer.GenerateEntityDiagram(_entity);
            GraphicsDevice graphics = GameMain.Instance.GraphicsDevice;

            // Grab a 1200x1200 stencil buffer
            if (_depthStencil == null)
            {
                // Created once at the render target's size, because in XNA the depth buffer bound
                // while rendering must be at least as large as the target. It reuses the current
                // buffer's format.
                _depthStencil = new DepthStencilBuffer(graphics, 1200, 1200, graphics.DepthStencilBuffer.Format);
            }

            // Save the current stencil buffer and switch to ours
            DepthStencilBuffer oldDepthStencil = graphics.DepthStencilBuffer;
            // The previous buffer is restored at the end; leaving this one bound would affect
            // later drawing to the back buffer.
            graphics.DepthStencilBuffer = _depthStencil;

            // Grab a render target
            if (_renderTarget == null)
            {
                _renderTarget = new RenderTarget2D(graphics, 1200, 1200, 1, SurfaceFormat.Color);
                // The GUI box is given the target only once; later frames redraw into the same
                // target, so the shown image updates.
                _objShip.Visual = new XnaVisualRenderTarget(_renderTarget);
            }
            graphics.SetRenderTarget(0, _renderTarget);
            // Clearing to transparent black leaves everything around the ship see-through when the
            // target is shown.
            graphics.Clear(Color.TransparentBlack);
            // Alpha is blended One/One separately from color, so alpha adds up where the model
            // draws over itself.
            graphics.RenderState.SeparateAlphaBlendEnabled = true;
            graphics.RenderState.AlphaSourceBlend = Blend.One;
            graphics.RenderState.AlphaDestinationBlend = Blend.One;
            _entityRenderer.SetCamera(_camera);
            _entityRenderer.DrawEntity(gameTime, _entity);
            // Separate alpha blending is switched off before the target is unbound, so later
            // drawing uses the normal blend.
            graphics.RenderState.SeparateAlphaBlendEnabled = false;
            graphics.SetRenderTarget(0, null);
            graphics.DepthStencilBuffer = oldDepthStencil;
        }

        protected override void OnPostDraw(GameTime gameTime, Matrix matWorld, float opacity)
        {
            // Move over the Sprite Batch to draw entity diagram
            SpriteBatch spriteBatch = GameMain.Instance.SpriteBatch;
            // matWorld is passed as the sprite batch transform, so the diagram follows the menu's
            // own transform.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, matWorld);
            _entityRenderer.DrawEntityDiagram(spriteBatch, _entity, null, 570, 520);
            spriteBatch.End();
        }
    }
}
