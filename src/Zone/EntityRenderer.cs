/*
 * Draws 3D entities and their 2D hull diagrams from a per-name cache of model data. GetEntityModel
 * loads a model once, fixes its mesh draw order and collects its recolorable effects. DrawEntity
 * draws weapons, launcher loads, shields, links and fixtures before the hull, each through
 * DrawModel with the part's local transform placed before the entity's transform. All drawing
 * shares one SAS container that holds the constructor's fixed lights and the camera matrices, so
 * SetCamera must run before drawing. GenerateEntityDiagram builds edge textures, DrawEntityDiagram
 * overlays them with hardpoint icons, and Dispose releases them.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XSIXNARuntime;

namespace TelnoVel.Lotus.Zone
{
    public class EntityRenderer : IDisposable
    {
        #region Fields

        /// <summary>
        /// Diagrams are 128 pixels square; the half sizes let a 16-pixel hardpoint icon be centered
        /// on a projected point.
        /// </summary>
        private const int _diagramSize = 128;
        private const int _halfDiagramSize = _diagramSize / 2;
        private const int _hardpointSize = 16;
        private const int _halfHardpointSize = _hardpointSize / 2;

        /// <summary>
        /// Keyed by model name and shared by every entity using that model. Failed loads are not
        /// stored, so they are retried on each request.
        /// </summary>
        private Dictionary<string, EntityModel> _entityModels = new Dictionary<string, EntityModel>();
        /// <summary>
        /// Holds the lights, the camera matrices and the current world matrix; DrawModel overwrites
        /// Model for each mesh it draws.
        /// </summary>
        private XSISASContainer _sasContainer = new XSISASContainer();

        #endregion
        #region Constructors

        /// <summary>
        /// Adds three directional lights at indices 0 to 2 and one ambient light at index 0.
        /// DrawModel binds them to the lightDir, lightColor and lightAmbient parameters with the
        /// same indices.
        /// </summary>
        public EntityRenderer()
        {
            // Create lights for effect models
            XSISASDirectionalLight dlight0 = new XSISASDirectionalLight();
            dlight0.Direction = new Vector4(-0.526541f, -0.5735765f, -0.62750685f, 1.0f);
            dlight0.Color = new Vector4(1.0f, 0.9607844f, 0.80784315f, 1.0f);
            _sasContainer.DirectionalLights.Add(dlight0);

            XSISASDirectionalLight dlight1 = new XSISASDirectionalLight();
            dlight1.Direction = new Vector4(0.7198464f, 0.34202012f, 0.6040227f, 1.0f);
            dlight1.Color = new Vector4(0.9647059f, 0.7607844f, 0.40784314f, 1.0f);
            _sasContainer.DirectionalLights.Add(dlight1);

            XSISASDirectionalLight dlight2 = new XSISASDirectionalLight();
            dlight2.Direction = new Vector4(0.45451948f, -0.76604444f, 0.45451948f, 1.0f);
            dlight2.Color = new Vector4(0.3231373f, 0.3607844f, 0.39372548f, 1.0f);
            _sasContainer.DirectionalLights.Add(dlight2);

            XSISASAmbientLight alight0 = new XSISASAmbientLight();
            alight0.Color = new Vector4(0.05333332f, 0.09882354f, 0.1819608f, 1.0f);
            _sasContainer.AmbientLights.Add(alight0);
        }

        #endregion
        #region Destructor

        /// <summary>Clean up any resources being used.</summary>
        public void Dispose()
        {
            // Only the render targets built by GenerateEntityDiagram are released; the Model
            // objects come from the asset manager and are not disposed here. Clearing the cache
            // means later calls reload their models.
            foreach (EntityRenderer.EntityModel em in _entityModels.Values)
            {
                if (em.diagram != null)
                {
                    em.diagram.Dispose();
                    em.diagram = null;
                }

                if (em.map != null)
                {
                    em.map.Dispose();
                    em.map = null;
                }
            }
            _entityModels.Clear();
        }

        #endregion
        #region Public Methods

        public EntityRenderer.EntityModel GetEntityModel(string modelName)
        {
            // A null or empty name returns null, and every caller skips drawing on null.
            if (String.IsNullOrEmpty(modelName))
            {
                return null;
            }

            if (!_entityModels.ContainsKey(modelName))
            {
                // Any exception while building the entry, for example from a part whose Tag is not
                // a string, returns null and caches nothing.
                try
                {
                    EntityRenderer.EntityModel em = new EntityRenderer.EntityModel();

                    em.model = GameMain.Instance.Assets.GetModel(modelName);

                    em.transforms = new Matrix[em.model.Bones.Count];
                    // The absolute bone transforms are copied once. DrawModel indexes them by each
                    // mesh's ParentBone.Index, so the cached pose never changes.
                    em.model.CopyAbsoluteBoneTransformsTo(em.transforms);

                    em.meshes = new List<ModelMesh>();
                    foreach (ModelMesh mesh in em.model.Meshes)
                    {
                        // Meshes whose names begin with an underscore are special and stay out of
                        // the main pass.
                        if (!mesh.Name.StartsWith("_"))
                        {
                            em.meshes.Add(mesh);
                        }
                    }

                    int alphaModelNum = 0;

                    ModelMesh alphaModel = null;
                    // Numbered alpha meshes go after the regular ones, in order, until a number is
                    // missing. With _alpha0, _alpha1 and _alpha3 present, only the first two are
                    // drawn. The post-increment makes _alpha0 the first name tried.
                    while (em.model.Meshes.TryGetValue(String.Format("_alpha{0}", alphaModelNum++), out alphaModel))
                    {
                        em.meshes.Add(alphaModel);
                    }

                    // Stays null when the model has no _shield mesh; DrawModel checks for that.
                    em.model.Meshes.TryGetValue("_shield", out em.shieldMesh);

                    em.mat0Effects = new List<Effect>();
                    em.mat1Effects = new List<Effect>();

                    // Only parts of the drawn meshes are scanned, so a tagged part inside the
                    // shield mesh is not recolored.
                    foreach (ModelMesh mesh in em.meshes)
                    {
                        foreach (ModelMeshPart mmp in mesh.MeshParts)
                        {
                            string tag = (string)mmp.Tag;
                            if (tag == "_material0")
                            {
                                // Several parts may share one effect, so duplicates are skipped
                                // and each effect's color is set once per draw.
                                if (!em.mat0Effects.Contains(mmp.Effect))
                                {
                                    em.mat0Effects.Add(mmp.Effect);
                                }
                            }
                            else if (tag == "_material1")
                            {
                                if (!em.mat1Effects.Contains(mmp.Effect))
                                {
                                    em.mat1Effects.Add(mmp.Effect);
                                }
                            }
                        }
                    }

                    _entityModels[modelName] = em;
                }
                catch
                { 
                    return null; 
                }
            }

            return _entityModels[modelName];
        }

        public void SetCamera(Camera camera)
        {
            // DrawModel reads the view, projection and camera position from the container, so this
            // must run whenever the camera changes, before drawing.
            _sasContainer.Camera.Position   = new Vector4(camera.Position, 1);
            _sasContainer.Projection        = camera.MatProj;
            _sasContainer.View              = camera.MatView;
        }

        public void DrawModel(GameTime gameTime, EntityModel entityModel, Matrix matWorld)
        {
            // Draws with the default material colors and without the shield mesh.
            DrawModel(gameTime, entityModel, matWorld, false, GameColors.DefaultMat0, GameColors.DefaultMat1);
        }

        public void DrawModel(GameTime gameTime, EntityModel entityModel, Matrix matWorld, bool drawShields, Color mat0, Color mat1)
        {
            float gameTimeSeconds = (float)gameTime.TotalGameTime.TotalSeconds;

            // These effects are shared by every entity with this model, so team colors must be set
            // before each draw rather than once.
            foreach (Effect effect in entityModel.mat0Effects)
            {
                effect.Parameters["DiffuseColor"].SetValue(mat0.ToVector4());
            }

            foreach (Effect effect in entityModel.mat1Effects)
            {
                effect.Parameters["DiffuseColor"].SetValue(mat1.ToVector4());
            }

            foreach (ModelMesh mesh in entityModel.meshes)
            {
                // The bone transform comes first, then the world matrix, which puts the mesh in
                // its model pose before moving it into the scene.
                _sasContainer.Model = entityModel.transforms[mesh.ParentBone.Index] * matWorld;

                if (mesh.Name.StartsWith("spin_"))
                {
                    // Adds a spin about the mesh's local Y axis of pi radians per second of total
                    // game time, one turn every 2 seconds.
                    _sasContainer.Model = Matrix.CreateRotationY(gameTimeSeconds * (float)Math.PI) * _sasContainer.Model;
                }
                else if (mesh.Name.StartsWith("spinslow_"))
                {
                    // Turns the opposite way at a tenth of that rate, one turn every 20 seconds.
                    _sasContainer.Model = Matrix.CreateRotationY(-gameTimeSeconds * 0.1f *(float)Math.PI) * _sasContainer.Model;
                }

                foreach (Effect effect in mesh.Effects)
                {

                    effect.Parameters["World"].SetValue(_sasContainer.Model);
                    effect.Parameters["View"].SetValue(_sasContainer.View);
                    effect.Parameters["Projection"].SetValue(_sasContainer.Projection);
                    // The lights never change after the constructor, so they are bound only on
                    // this model's first draw; effectParams is set at the end of the call.
                    if (!entityModel.effectParams)
                    {
                        _sasContainer.BindAmbientLightColor(effect.Parameters["lightAmbient"], 0);
                        _sasContainer.BindDirectionalLightDirection(effect.Parameters["lightDir0"], 0);
                        _sasContainer.BindDirectionalLightColor(effect.Parameters["lightColor0"], 0);
                        _sasContainer.BindDirectionalLightDirection(effect.Parameters["lightDir1"], 1);
                        _sasContainer.BindDirectionalLightColor(effect.Parameters["lightColor1"], 1);
                        _sasContainer.BindDirectionalLightDirection(effect.Parameters["lightDir2"], 2);
                        _sasContainer.BindDirectionalLightColor(effect.Parameters["lightColor2"], 2);
                    }
                    // The camera position is bound on every draw because the camera can move.
                    _sasContainer.BindCameraPosition(effect.Parameters["campos"]);
                }
                mesh.Draw();
            }

            if (drawShields && (entityModel.shieldMesh != null))
            {
                // The shield mesh is drawn only on request, and it gets only matrices and the
                // camera position, no light parameters.
                _sasContainer.Model = entityModel.transforms[entityModel.shieldMesh.ParentBone.Index] * matWorld;

                foreach (Effect effect in entityModel.shieldMesh.Effects)
                {
                    effect.Parameters["World"].SetValue(_sasContainer.Model);
                    effect.Parameters["View"].SetValue(_sasContainer.View);
                    effect.Parameters["Projection"].SetValue(_sasContainer.Projection);
                    _sasContainer.BindCameraPosition(effect.Parameters["campos"]);
                }
                entityModel.shieldMesh.Draw();
            }

            // Every later draw of this model skips light binding.
            entityModel.effectParams = true;
        }

        public void DrawEntity(GameTime gameTime, Entity entity)
        {
            // Draw Weapons
            if (entity.Weapons.Count > 0)
            {
                // A weapon is drawn when it is visible and not destroyed. A weapon of type Entity
                // is also hidden while reloading or when its ammo is zero. For example, a
                // reloading Entity weapon with ammo left is hidden, while a Launcher in the same
                // state is drawn.
                foreach (Entity.Weapon weapon in entity.Weapons)
                {
                    if (weapon.visible &&
                       (weapon.state != Entity.Weapon.State.Destroyed) &&
                      ((weapon.type != Entity.Weapon.Type.Entity) ||
                       ((weapon.state != Entity.Weapon.State.Reloading) &&
                        (weapon.currentAmmo != 0))))
                    {
                        EntityRenderer.EntityModel weaponModel = GetEntityModel(weapon.modelName);
                        if ((weaponModel != null) && (weaponModel.model != null))
                        {
                            // Rotates by the weapon angle about Y, moves to the mount position,
                            // then applies the entity's transform.
                            DrawModel(gameTime, weaponModel, Matrix.CreateRotationY(weapon.angle) * Matrix.CreateTranslation(weapon.position) * entity.TransformWithFixup);
                        }

                        // A launcher that is not reloading and has ammo also draws the model named
                        // by entityName at its emitters.
                        if ((weapon.type == Entity.Weapon.Type.Launcher) &&
                            (weapon.state != Entity.Weapon.State.Reloading) &&
                            (weapon.currentAmmo != 0))
                        {
                            EntityRenderer.EntityModel entityModel = GetEntityModel(weapon.entityName);
                            if ((entityModel != null) && (entityModel.model != null))
                            {
                                // Starts at emitterIndex: with emitterIndex 2 and four emitters,
                                // copies are drawn at emitters 2 and 3 only.
                                for (int i = weapon.emitterIndex; i < weapon.emitters.Count; i++)
                                {
                                    // Emitter offsets are applied before the weapon's rotation, so
                                    // they turn with the launcher.
                                    DrawModel(gameTime, entityModel, Matrix.CreateTranslation(weapon.emitters[i]) * Matrix.CreateRotationY(weapon.angle) * Matrix.CreateTranslation(weapon.position) * entity.TransformWithFixup);
                                }
                            }
                        }
                    }
                }
            }

            // Draw Shields
            if (entity.Shields.Count > 0)
            {
                foreach (Entity.Shield shield in entity.Shields)
                {
                    if (shield.state != Entity.Shield.State.Destroyed)
                    {
                        EntityRenderer.EntityModel shieldModel = GetEntityModel(shield.modelName);
                        if ((shieldModel != null) && (shieldModel.model != null))
                        {
                            DrawModel(gameTime, shieldModel, Matrix.CreateTranslation(shield.position) * entity.TransformWithFixup);
                        }
                    }
                }
            }

            // Link
            if (entity.Links.Count > 0)
            {
                // Every link uses this one fixed model, placed per link by its angle and position.
                EntityRenderer.EntityModel linkModel = GetEntityModel("lotusdevice_link");
                if ((linkModel != null) && (linkModel.model != null))
                {
                    foreach (Entity.Link l in entity.Links)
                    {
                        DrawModel(gameTime, linkModel, Matrix.CreateRotationY(l.angle) * Matrix.CreateTranslation(l.position) * entity.TransformWithFixup);
                    }
                }
            }

            // Draw ModelPoints
            if (entity.ModelPoints.Count > 0)
            {
                foreach (Entity.HardPoint hp in entity.ModelPoints)
                {
                    EntityRenderer.EntityModel fixtureModel = GetEntityModel(hp.fixtureName);
                    if ((fixtureModel != null) && (fixtureModel.model != null))
                    {
                        DrawModel(gameTime, fixtureModel, Matrix.CreateTranslation(hp.position) * entity.TransformWithFixup);
                    }
                }
            }

            // Now draw entity
            EntityRenderer.EntityModel entityModelX = GetEntityModel(entity.ModelName);
            // The hull is drawn last, after all attached parts.
            if ((entityModelX != null) && (entityModelX.model != null))
            {
                // Planets always show their shield mesh; other entities show it only while their
                // shields are raised.
                bool raised = entity.ShieldsRaised || (entity.Category == Entity.CategoryEnum.Planet);
                Color mat0 = GameColors.DefaultMat0;
                Color mat1 = GameColors.DefaultMat1;

                // A negative team keeps the defaults. Campaign and skirmish use separate color
                // tables, and a team past the end of a table also keeps the default, for example
                // team 5 with a four-entry table.
                if (entity.Team >= 0)
                {
                    if (GameMain.Instance.Info.IsCampaign)
                    {
                        if (entity.Team < GameColors.CampaignTeamMat0.Length)
                        {
                            mat0 = GameColors.CampaignTeamMat0[entity.Team];
                        }
                        if (entity.Team < GameColors.CampaignTeamMat1.Length)
                        {
                            mat1 = GameColors.CampaignTeamMat1[entity.Team];
                        }
                    }
                    else
                    {
                        if (entity.Team < GameColors.SkirmishTeamMat0.Length)
                        {
                            mat0 = GameColors.SkirmishTeamMat0[entity.Team];
                        }
                        if (entity.Team < GameColors.SkirmishTeamMat1.Length)
                        {
                            mat1 = GameColors.SkirmishTeamMat1[entity.Team];
                        }
                    }
                }

                DrawModel(gameTime, entityModelX, entity.TransformWithFixup, raised, mat0, mat1);
            }
        }

        public void GenerateEntityDiagram(Entity entity)
        {
            EntityRenderer.EntityModel em = GetEntityModel(entity.ModelName);
            if (em != null)
            {
                // Textures are built once per model, not per entity, so the bounds of the first
                // entity passed in decide the texture for every entity sharing that model.
                if (em.diagram == null)
                {
                    em.diagram = EdgeDetector.GenerateEdgeTexture(em.model, entity.Bounds, _diagramSize, _diagramSize);
                }

                if (em.map == null)
                {
                    // The map size grows with the bounding radius: a radius of 100 gives 25 + 80 =
                    // 105 pixels square.
                    int mapSize = (int)(25.0f + (0.8f * entity.Bounds.Radius));
                    em.map = EdgeDetector.GenerateEdgeTexture(em.model, entity.Bounds, mapSize, mapSize);
                }
            }
        }

        public void DrawEntityDiagram(SpriteBatch spriteBatch, Entity entity, Entity.HardPoint hpSel, int x, int y)
        {
            EntityRenderer.EntityModel em = GetEntityModel(entity.ModelName);
            if (em != null)
            {
                if (em.diagram != null)
                {
                    Color dc = GameColors.EntityDiagramHullNormal;
                    // The hull tint follows health. With 200 max hit points, 40 is critical (below
                    // 50), 90 is damaged (below 100), and 100 or more is normal.
                    if (entity.CurrentHitPoints < (entity.MaxHitPoints * 0.25f))
                    {
                        dc = GameColors.EntityDiagramHullCritical;
                    }
                    else if (entity.CurrentHitPoints < (entity.MaxHitPoints * 0.5f))
                    {
                        dc = GameColors.EntityDiagramHullDamaged;
                    }

                    spriteBatch.Draw(em.diagram.GetTexture(), new Vector2(x, y), dc);

                    // This is the top-left corner of a hardpoint icon centered in the diagram: x +
                    // 64 - 8.
                    int cx = x + _halfDiagramSize - _halfHardpointSize;
                    int cy = y + _halfDiagramSize - _halfHardpointSize;

                    Vector3 m = entity.Bounds.Center;
                    // The bounding radius maps to half the diagram width, so a point on the
                    // bounding sphere lands on the diagram edge.
                    float  sd = entity.Bounds.Radius;

                    foreach (Entity.HardPoint hp in entity.HardPoints)
                    {
                        // A hardpoint of any other type keeps an empty icon name.
                        string iconName = String.Empty;
                        Color  color = GameColors.EntityDiagramActiveHardpoint;

                        if (hp is Entity.Weapon)
                        {
                            Entity.Weapon weapon = (hp as Entity.Weapon);
                            iconName = weapon.fixtureName + "_icon";

                            if ((weapon.state == Entity.Weapon.State.Disabled) ||
                                (weapon.state == Entity.Weapon.State.Destroyed))
                            {
                                color = GameColors.EntityDiagramDestroyedHardpoint;
                            }
                        }
                        else if (hp is Entity.Engine)
                        {
                            iconName = "engine_icon";

                            if ((hp as Entity.Engine).state == Entity.Engine.State.Destroyed)
                            {
                                color = GameColors.EntityDiagramDestroyedHardpoint;
                            }
                        }
                        else if (hp is Entity.Shield)
                        {
                            iconName = "shield_icon";

                            if ((hp as Entity.Shield).state == Entity.Shield.State.Destroyed)
                            {
                                color = GameColors.EntityDiagramDestroyedHardpoint;
                            }
                        }
                        else if (hp is Entity.Link)
                        {
                            iconName = "link_icon";
                        }

                        Texture2D iconTex = GameMain.Instance.Assets.GetTexture(iconName);

                        // The selected hardpoint gets a white square two pixels larger and offset
                        // by one pixel, drawn under its icon as an outline.
                        if (hp == hpSel)
                        {
                            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(cx + (int)(_halfDiagramSize * (hp.position.Z + hp.diagramAdjust.Z - m.Z) / sd) - 1,
                                 cy - (int)(_halfDiagramSize * (hp.position.X + hp.diagramAdjust.X - m.X) / sd) - 1, _hardpointSize + 2, _hardpointSize + 2), GameColors.EntityDiagramSelectedHardpoint);
                        }

                        // After diagramAdjust is added and the bounds center subtracted, model Z
                        // runs right and model X runs up, since screen Y is inverted. With radius
                        // 100 and a Z offset of 50, the icon moves 64 * 50 / 100 = 32 pixels
                        // right.
                        spriteBatch.Draw(iconTex, new Rectangle(cx + (int)(_halfDiagramSize * (hp.position.Z + hp.diagramAdjust.Z - m.Z) / sd),
                             cy - (int)(_halfDiagramSize * (hp.position.X + hp.diagramAdjust.X - m.X) / sd), _hardpointSize, _hardpointSize), color);
                    }
                }
            }
        }

        #endregion
        #region Nested Classes

        /// <summary>
        /// One cache entry per model name, built by GetEntityModel and shared by every entity with
        /// that name.
        /// </summary>
        public class EntityModel
        {
            public Model model;
            /// <summary>
            /// Absolute bone transforms, indexed by bone index.
            /// </summary>
            public Matrix[] transforms;

            /// <summary>
            /// Edge textures made by GenerateEntityDiagram and released in Dispose.
            /// </summary>
            public RenderTarget2D diagram;
            public RenderTarget2D map;

            /// <summary>
            /// True once the light parameters have been bound to this model's effects.
            /// </summary>
            public bool effectParams;

            /// <summary>
            /// The draw order: regular meshes first, then the numbered alpha meshes.
            /// </summary>
            public List<ModelMesh> meshes;
            public ModelMesh shieldMesh;

            /// <summary>
            /// Effects tagged _material0 and _material1, recolored on every draw.
            /// </summary>
            public List<Effect> mat0Effects;
            public List<Effect> mat1Effects;
        }
        #endregion

    }
}
