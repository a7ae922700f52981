/*
 * Shows the central device as a slowly orbiting 3D model with glow inside a fixed panel over a
 * planet backdrop. The constructor builds a hub, an inner ring of 8 parts and an outer ring of 12,
 * wires their link slots in pairs, and stores each link's aim angle. OnUpdate moves the camera
 * around the model. PreDraw renders entities and link beams into an offscreen target, then runs
 * bloom extract, two blur passes and a combine back into that target, which the panel displays.
 * GPU resources are created on the first PreDraw and released by Dispose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelnoVel.Lotus.BloomPostprocess;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Zone;
namespace TelnoVel.Lotus.Scenes
{
    #region LotusDeviceScene

    public class LotusDeviceScene : MenuSceneBase
    {
        /// <summary>
        /// Panel size in pixels. The model target is created at twice this size (2400x900), and the
        /// bloom intermediates at this size (1200x450), so bloom runs on a half-resolution copy.
        /// </summary>
        const int _widthLotusDevice = 1200;
        const int _heightLotusDevice = 450;

        /// <summary>
        /// Shows the finished render target once the first PreDraw assigns it as this object's
        /// Visual.
        /// </summary>
        private GuiObject _objLotusDevice;

        /// <summary>
        /// Next id handed to Entity.Create. Ids rise in creation order, and PreDraw compares them
        /// to draw each link beam once.
        /// </summary>
        private int _entityId;

        private Camera _camera = new Camera();
        private EntityRenderer _entityRenderer = new EntityRenderer();
        private BeamRenderer _beamRenderer = new BeamRenderer();
        /// <summary>
        /// The order is fixed: index 0 is the hub, 1–8 the inner ring, 9–20 the outer ring. The
        /// hard-coded AddLink indices depend on it.
        /// </summary>
        private List<Entity> _entities = new List<Entity>();

        private RenderTarget2D _renderTarget;
        private DepthStencilBuffer _depthStencil;
        private BloomComponent _bloomComponent = new BloomComponent();

        public LotusDeviceScene()
        {

            GuiImage img = new GuiImage();
            img.ImageName = "background_planet";
            img.SetPosition(0, 240);
            img.SetSize(1280, 480);
            AddChild(img);

            _objLotusDevice = new GuiObject();
            _objLotusDevice.SetPosition(200, 300);
            _objLotusDevice.SetSize(_widthLotusDevice, _heightLotusDevice);
            AddChild(_objLotusDevice);

            Vector3 origin = Vector3.Zero;

            // Inner parts sit 250 units from the centre and outer parts 400, in the plane given by
            // Helpers.AngleToDirection.
            float radius1 = 250.0f;
            float radius2 = 400.0f;

            // Added first, so the hub is _entities[0].
            AddEntity("lotusdevice_hub", origin, 0.0f);

            for (int i = 0; i < 8; i++)
            {
                // Ring slots are 45° apart. For example, i=3 gives angle 3π/4; it is odd, so a
                // part3 is placed there and turned by angle+π, while even slots hold a part5
                // turned by the angle itself.
                float angle = 2.0f * MathHelper.Pi * i / 8.0f;
                bool isTrinity = i % 2 == 0;
                AddEntity(isTrinity ? "lotusdevice_part5" : "lotusdevice_part3",
                          origin + radius1 * Helpers.AngleToDirection(angle),
                          isTrinity ? angle : angle + MathHelper.Pi);
            }
            for (int i = 0; i < 12; i++)
            {
                float angle = 2.0f * MathHelper.Pi * i / 12.0f;
                // Ring slots are 30° apart. Every third slot (i=0,3,6,9) gets a part3 turned by
                // angle+π, and the rest get part4 at angle 0. For example, i=3 is _entities[12] at
                // π/2 with orientation 3π/2.
                bool isTrinity = i % 3 == 0;
                AddEntity(isTrinity ? "lotusdevice_part3" : "lotusdevice_part4",
                          origin + radius2 * Helpers.AngleToDirection(angle),
                          isTrinity ? angle + MathHelper.Pi : 0.0f);
            }

            // Each call joins slot l1 of the first entity to slot l2 of the second. The hub uses
            // its slots 0–11 to reach inner parts, and the next calls join inner parts to outer
            // ones.
            AddLink(_entities[0], 0, _entities[1], 2);
            AddLink(_entities[0], 1, _entities[8], 0);
            AddLink(_entities[0], 2, _entities[7], 3);
            AddLink(_entities[0], 3, _entities[7], 2);
            AddLink(_entities[0], 4, _entities[6], 0);
            AddLink(_entities[0], 5, _entities[5], 3);
            AddLink(_entities[0], 6, _entities[5], 2);
            AddLink(_entities[0], 7, _entities[4], 0);
            AddLink(_entities[0], 8, _entities[3], 3);
            AddLink(_entities[0], 9, _entities[3], 2);
            AddLink(_entities[0], 10, _entities[2], 0);
            AddLink(_entities[0], 11, _entities[1], 3);
            AddLink(_entities[1], 0, _entities[9], 0);
            AddLink(_entities[1], 4, _entities[10], 1);
            AddLink(_entities[2], 2, _entities[10], 2);
            AddLink(_entities[2], 1, _entities[11], 1);
            AddLink(_entities[3], 1, _entities[11], 2);
            AddLink(_entities[3], 0, _entities[12], 0);
            AddLink(_entities[3], 4, _entities[13], 0);
            AddLink(_entities[4], 2, _entities[13], 1);
            AddLink(_entities[4], 1, _entities[14], 0);
            AddLink(_entities[5], 1, _entities[14], 1);
            AddLink(_entities[5], 0, _entities[15], 0);
            AddLink(_entities[5], 4, _entities[16], 3);
            AddLink(_entities[6], 2, _entities[16], 0);
            AddLink(_entities[6], 1, _entities[17], 3);
            AddLink(_entities[7], 1, _entities[17], 0);
            AddLink(_entities[7], 0, _entities[18], 0);
            AddLink(_entities[7], 4, _entities[19], 2);
            AddLink(_entities[8], 2, _entities[19], 3);
            AddLink(_entities[8], 1, _entities[20], 2);
            AddLink(_entities[1], 1, _entities[20], 3);
            // The last twelve calls chain the outer ring 9→10→…→20 and close it back to 9.
            AddLink(_entities[9], 1, _entities[10], 0);
            AddLink(_entities[10], 3, _entities[11], 0);
            AddLink(_entities[11], 3, _entities[12], 2);
            AddLink(_entities[12], 1, _entities[13], 3);
            AddLink(_entities[13], 2, _entities[14], 3);
            AddLink(_entities[14], 2, _entities[15], 2);
            AddLink(_entities[15], 1, _entities[16], 2);
            AddLink(_entities[16], 1, _entities[17], 2);
            AddLink(_entities[17], 1, _entities[18], 2);
            AddLink(_entities[18], 1, _entities[19], 1);
            AddLink(_entities[19], 0, _entities[20], 1);
            AddLink(_entities[20], 0, _entities[9], 2);

            // Only links joined above get an angle. Because every link is stored on both ends,
            // each pair is visited twice, once from each side.
            foreach (Entity e in _entities)
            {
                foreach (Entity.Link l in e.Links)
                {
                    if ((l.target != null) && (l.targetLink != null))
                    {
                        Vector3 vLink = Vector3.Transform(l.position, e.Transform);
                        Vector3 vLinkTarget = Vector3.Transform(l.targetLink.position, l.target.Transform);
                        float angle = Helpers.AngleToTarget(vLink, vLinkTarget);
                        // Subtracting the entity's own AngularPos stores the aim relative to the
                        // part's orientation rather than in world terms.
                        l.angle = angle - e.AngularPos;
                    }
                }
            }
        }

        /// <summary>
        /// Each GPU resource is disposed and then nulled, so a second Dispose does nothing, and
        /// PreDraw's null check makes later draws return early.
        /// </summary>
        public override void Dispose()
        {
            if (_bloomComponent != null)
            {
                _bloomComponent.Dispose();
                _bloomComponent = null;
            }
            if (_entityRenderer != null)
            {
                _entityRenderer.Dispose();
                _entityRenderer = null;
            }
            if (_beamRenderer != null)
            {
                _beamRenderer.Dispose();
                _beamRenderer = null;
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

        private void AddEntity(string entityName, Vector3 entityPos, float entityAngPos)
        {

            // When Create returns null the entity is skipped, but its id has still been used up.
            Entity e = Entity.Create(_entityId++, 0, entityName, null);
            if (e != null)
            {
                e.Position = entityPos;
                e.AngularPos = entityAngPos;
                _entities.Add(e);
            }
        }

        private void AddLink(Entity e1, int l1, Entity e2, int l2)
        {
            // Both ends point at each other. Any link already in either slot is overwritten.
            e1.Links[l1].target = e2;
            e1.Links[l1].targetLink = e2.Links[l2];
            e2.Links[l2].target = e1;
            e2.Links[l2].targetLink = e1.Links[l1];
        }


        protected override void OnUpdate(GameTime gameTime)
        {
            // angle = 2π·0.01·t, which is one full orbit every 100 seconds. For example, at t=25
            // the angle is π/2, so the camera sits at (500, 250, 0) looking at the origin.
            double t = gameTime.TotalGameTime.TotalSeconds;
            float angle = MathHelper.TwoPi * (float)t * 0.01f;

            float dist = 500.0f;
            // The last argument, 800/300 ≈ 2.67, matches the 1200:450 proportion of the panel and
            // its target.
            _camera.Update(new Vector3(dist * (float)Math.Sin(angle), 250.0f, dist * (float)Math.Cos(angle)),
                           new Vector3(0.0f, 0.0f, 0.0f),
                           new Vector3(0.0f, 1.0f, 0.0f),
                           800.0f / 300.0f);

            base.OnUpdate(gameTime);
        }

        public override void PreDraw(GameTime gameTime)
        {
            // Dispose nulls the renderers, so after disposal this returns before touching any
            // released resource.
            if ((_objLotusDevice == null) || (_entityRenderer == null) || (_beamRenderer == null))
                return;

            GraphicsDevice device = GameMain.Instance.GraphicsDevice;

            // Lazily create render target and depth stencil.
            if (_depthStencil == null)
            {
                // Sized like the render target (2400x900), while keeping the device's current
                // depth format.
                _depthStencil = new DepthStencilBuffer(device,
                                                       _widthLotusDevice * 2,
                                                       _heightLotusDevice * 2,
                                                       device.DepthStencilBuffer.Format);
            }
            // Saved here and restored at the end so later drawing uses the device's own buffer
            // again.
            DepthStencilBuffer oldDepthStencilBuffer = device.DepthStencilBuffer;
            device.DepthStencilBuffer = _depthStencil;

            if (_renderTarget == null)
            {
                _renderTarget = new RenderTarget2D(device,
                                                  _widthLotusDevice * 2,
                                                  _heightLotusDevice * 2,
                                                  1, SurfaceFormat.Color);
                // Set only once, when the target is created, so the panel keeps showing this same
                // target every frame.
                _objLotusDevice.Visual = new XnaVisualRenderTarget(_renderTarget);
            }

            // Draw the model using the offscreen rendertarget.
            device.SetRenderTarget(0, _renderTarget);
            // Cleared to transparent black so pixels the model does not cover keep zero alpha.
            device.Clear(Color.TransparentBlack);

            // With One/One for alpha only, the alpha of overlapping draws adds up, while colour
            // blending stays as each renderer sets it.
            device.RenderState.SeparateAlphaBlendEnabled = true;
            device.RenderState.AlphaSourceBlend = Blend.One;
            device.RenderState.AlphaDestinationBlend = Blend.One;
            _entityRenderer.SetCamera(_camera);
            foreach (Entity e in _entities)
            {
                _entityRenderer.DrawEntity(gameTime, e);
            }

            foreach (Entity e1 in _entities)
            {
                foreach (Entity.Link l in e1.Links)
                {
                    // Links are stored on both ends, so drawing only from the lower-id end draws
                    // each beam once. For example, the hub (id 0) to part 1 is drawn from the hub
                    // only.
                    if ((l.target != null) && (l.targetLink != null) && (e1.Id < l.target.Id))
                    {
                        Line line = e1.GetLinkLine(l);
                        // Beam width follows the link's emitterScale, enlarged 1.5 times.
                        _beamRenderer.Draw(line.p1, line.p2, l.emitterScale * 1.5f, GameColors.LotusLinks, _camera);
                    }
                }
            }

            // The 2D bloom passes that follow run without a depth buffer.
            device.RenderState.SeparateAlphaBlendEnabled = false;
            device.DepthStencilBuffer = null;

            _bloomComponent.Draw(_renderTarget.GetTexture(), _renderTarget);

            // Returns drawing to the back buffer and the saved depth buffer before the base class
            // draws the GUI.
            device.SetRenderTarget(0, null);
            device.DepthStencilBuffer = oldDepthStencilBuffer;
            base.PreDraw(gameTime);
        }
    }

    #endregion // LotusDeviceScene
}
