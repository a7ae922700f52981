/*
 * Reads an XML definitions document once at construction and turns its entity, weapon, engine,
 * shield and link definitions into in-memory templates and component values. LoadEntityTemplates
 * walks every Entity element. For each one, LoadEntityTemplate builds an EntityTemplate, resolves
 * each hardpoint's fixture through LoadWeapon, LoadEngine, LoadShields or LoadLink, and stores the
 * result by name. LoadEntity later copies a stored template into a live Entity, so templates must
 * be loaded first. LoadEntityBounds reads the document directly rather than the stored templates.
 * The Get helpers supply defaults for missing elements, and the Set helpers write attributes and
 * text into the loaded document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class EntityConfig
    {
        #region Private data members

        /// <summary>
        /// Kept after loading so that every query and every Set helper works on the same in-memory
        /// document.
        /// </summary>
        private XmlDocument _doc;

        private string _filename = string.Empty;

        /// <summary>
        /// Filled by LoadEntityTemplate, keyed by each Entity element's name attribute, and read by
        /// LoadEntity.
        /// </summary>
        private Dictionary<string, EntityTemplate> _templates = new Dictionary<string, EntityTemplate>();

        #endregion

        #region Lifetime management

        public EntityConfig(string filename)
        {
            _filename = filename;
            _doc = new XmlDocument();
            // With no resolver, external resources the file references are not fetched during
            // Load.
            _doc.XmlResolver = null;
            _doc.Load(_filename);
        }

        #endregion

        #region Private helper functions

        /// <summary>
        /// A missing node yields an empty string, which matches no case in the category, type and
        /// trigger switches, so those fall to their default branch.
        /// </summary>
        private string GetString(XmlNode node, string path)
        {
            XmlNode sn = node.SelectSingleNode(path);
            if (sn != null)
            {
                return sn.InnerText;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses with Convert.ToBoolean, so the text must read true or false in any letter case.
        /// Other text, such as 1, throws FormatException.
        /// </summary>
        private bool GetBool(XmlNode node, string path, bool defaultValue)
        {
            XmlNode sn = node.SelectSingleNode(path);
            if (sn != null)
            {
                return Convert.ToBoolean(sn.InnerText, CultureInfo.InvariantCulture.NumberFormat);
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A present but empty or non-numeric element throws FormatException; only an absent
        /// element gives 0. The invariant culture keeps the decimal separator a dot whatever the
        /// system locale.
        /// </summary>
        private float GetFloat(XmlNode node, string path)
        {
            XmlNode sn = node.SelectSingleNode(path);
            if (sn != null)
            {
                return Convert.ToSingle(sn.InnerText, CultureInfo.InvariantCulture.NumberFormat);
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Follows the same rules as GetFloat but parses an integer, so text like 2.5 throws.
        /// </summary>
        private int GetInt(XmlNode node, string path)
        {
            XmlNode sn = node.SelectSingleNode(path);
            if (sn != null)
            {
                return Convert.ToInt32(sn.InnerText, CultureInfo.InvariantCulture.NumberFormat);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the x, y and z attributes of the node itself. A null node gives the zero vector,
        /// and any missing attribute leaves that component at zero.
        /// </summary>
        private Vector3 GetVector3(XmlNode node)
        {
            Vector3 v = Vector3.Zero;
            if (node != null)
            {
                v.X = GetFloat(node, "@x");
                v.Y = GetFloat(node, "@y");
                v.Z = GetFloat(node, "@z");
            }
            return v;
        }

        private Vector3 GetVector3(XmlNode node, string path)
        {
            return GetVector3(node.SelectSingleNode(path));
        }

        private XmlNode AddElement(XmlNode node, string elemName)
        {
            XmlNode childNode = _doc.CreateNode(XmlNodeType.Element, elemName, null);
            node.AppendChild(childNode);
            return childNode;
        }

        /// <summary>
        /// Returns the first existing child of that name and creates one only when none exists, so
        /// repeated calls do not duplicate elements.
        /// </summary>
        private XmlNode GetElement(XmlNode node, string elemName)
        {
            XmlNode childNode = node.SelectSingleNode(elemName);
            if (childNode == null)
            {
                childNode = AddElement(node, elemName);
            }
            return childNode;
        }

        /// <summary>
        /// Overwrites an existing attribute's value in place; otherwise creates the attribute and
        /// appends it.
        /// </summary>
        private void SetAttribute(XmlNode node, string attrName, string attrVal)
        {
            XmlAttribute atn = node.Attributes[attrName];
            if (atn == null)
            {
                atn = _doc.CreateAttribute(attrName);
                node.Attributes.Append(atn);
            }
            atn.Value = attrVal;
        }

        /// <summary>
        /// Rounds each component to three decimals before writing, so 1.23456 is stored as 1.235.
        /// Values read back may therefore differ slightly from those set.
        /// </summary>
        private void SetVector3(XmlNode node, Vector3 v)
        {
            SetAttribute(node, "x", Math.Round(v.X, 3).ToString(CultureInfo.InvariantCulture.NumberFormat));
            SetAttribute(node, "y", Math.Round(v.Y, 3).ToString(CultureInfo.InvariantCulture.NumberFormat));
            SetAttribute(node, "z", Math.Round(v.Z, 3).ToString(CultureInfo.InvariantCulture.NumberFormat));
        }

        /// <summary>
        /// Replaces all child content of the node with the rounded number, using the same
        /// three-decimal rounding as SetVector3.
        /// </summary>
        private void SetFloat(XmlNode node, float f)
        {
            node.InnerText = Math.Round(f, 3).ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        #endregion

        #region Public access to load functions

        /// <summary>
        /// Builds a sphere from the raw definition rather than from a template. Hull bound points
        /// keep their Y, while the shield adds the four extreme points of its ellipse along X and Z
        /// at Y zero. With Position (0,0,0) and Scale (10,0,4), those are (±10,0,0) and (0,0,±4).
        /// </summary>
        public BoundingSphere LoadEntityBounds(string name)
        {
            List<Vector3> verts = new List<Vector3>();
            XmlNode ent = _doc.SelectSingleNode(string.Format("Lotus/Entities/Entity[@name='{0}']", name));
            if (ent != null)
            {
                XmlNodeList boxes = ent.SelectNodes("Bounds/Bound");
                if (boxes != null)
                {
                    foreach (XmlNode box in boxes)
                    {
                        verts.Add(GetVector3(box));
                    }
                }
                XmlNode shield = ent.SelectSingleNode("Shield");
                if (shield != null)
                {
                    Vector3 p = GetVector3(shield, "Position");
                    Vector3 s = GetVector3(shield, "Scale");
                    verts.Add(new Vector3(p.X - s.X, 0.0f, p.Z));
                    verts.Add(new Vector3(p.X + s.X, 0.0f, p.Z));
                    verts.Add(new Vector3(p.X, 0.0f, p.Z - s.Z));
                    verts.Add(new Vector3(p.X, 0.0f, p.Z + s.Z));
                }
            }
            return BoundingSphere.CreateFromPoints(verts);
        }

        /// <summary>
        /// Requires the template for this name to be loaded first; an unknown name throws
        /// KeyNotFoundException from the dictionary lookup. Hit points start full, and every part
        /// list is added to through the entity's own Add methods after a Clone.
        /// </summary>
        public void LoadEntity(string name, ref Entity entity)
        {
            EntityTemplate et = _templates[name];
            entity.ModelName = et.ModelName;
            entity.Collide = et.Collide;
            entity.NoClip = et.NoClip;
            entity.Mass = et.Mass;
            entity.TurnRate = et.TurnRate;
            entity.MaxHitPoints = et.HitPoints;
            entity.CurrentHitPoints = et.HitPoints;
            entity.Lifetime = et.Lifetime;
            entity.EnergyGeneration = et.EnergyGeneration;
            entity.EnergyTransferRate = et.EnergyTransferRate;
            entity.EnergyTransferEfficiency = et.EnergyTransferEfficiency;
            entity.EnergyDistribution = et.EnergyDistribution;
            entity.MaxEnergy = et.EnergyCapacity;
            // Splits starting energy by the distribution vector: distribution (0.5, 0.3, 0.2) with
            // capacity 100 gives (50, 30, 20).
            entity.CurrentEnergy = entity.EnergyDistribution * entity.MaxEnergy;
            entity.Stealth = et.Stealth;
            entity.Category = et.Category;
            entity.Explosion = et.Explosion;
            entity.Bounds = et.Bounds;
            entity.Moment = et.Moment;
            // Each entity gets a fresh bounds object with its own point list and its own line
            // caches, separate from the template's.
            foreach (EntityBounds eb in et.EntityBounds)
            {
                entity.EntityBounds.Add(eb.Clone());
            }
            foreach (Entity.HardPoint lp in et.LaunchPoints)
            {
                entity.AddLaunchPoint(lp.Clone());
            }
            foreach (Entity.LandPoint lp in et.LandPoints)
            {
                entity.AddLandPoint(lp.Clone());
            }
            foreach (Entity.Link l in et.Links)
            {
                entity.AddLink(l.Clone());
            }
            foreach (Entity.Weapon w in et.Weapons)
            {
                entity.AddWeapon(w.Clone());
            }
            foreach (Entity.Engine e in et.Engines)
            {
                entity.AddEngine(e.Clone());
            }
            foreach (Entity.Shield s in et.Shields)
            {
                entity.AddShield(s.Clone());
            }
            foreach (Entity.HardPoint mp in et.ModelPoints)
            {
                entity.AddModelPoint(mp.Clone());
            }
        }

        /// <summary>
        /// If no weapon element has this name, the weapon is left as it was. Otherwise an absent or
        /// unknown Category, Type or Trigger throws, and the text must match the case labels
        /// exactly, including letter case.
        /// </summary>
        public void LoadWeapon(string name, ref Entity.Weapon weapon)
        {
            XmlNode wn = _doc.SelectSingleNode(string.Format("Lotus/Weapons/Weapon[@name='{0}']", name));
            if (wn != null)
            {
                weapon.modelName = GetString(wn, "Model");
                weapon.requireTarget = GetBool(wn, "RequireTarget", false);
                weapon.range = GetFloat(wn, "Range");
                weapon.damage = GetFloat(wn, "Damage");
                // The file gives turn rate in degrees; it is stored in radians.
                weapon.turnRate = MathHelper.ToRadians(GetFloat(wn, "TurnRate"));
                weapon.visible = GetBool(wn, "Visible", false);
                weapon.maxHitPoints = GetFloat(wn, "HitPoints");
                weapon.currentHitPoints = weapon.maxHitPoints;

                string category = GetString(wn, "Category");
                switch (category)
                {
                    case "decoy":
                        weapon.category = Entity.Weapon.Category.Decoy;
                        break;
                    case "laser":
                        weapon.category = Entity.Weapon.Category.Laser;
                        break;
                    case "lightlaser":
                        weapon.category = Entity.Weapon.Category.LightLaser;
                        break;
                    case "mediumlaser":
                        weapon.category = Entity.Weapon.Category.MediumLaser;
                        break;
                    case "heavylaser":
                        weapon.category = Entity.Weapon.Category.HeavyLaser;
                        break;
                    case "missile":
                        weapon.category = Entity.Weapon.Category.Missile;
                        break;
                    case "torpedo":
                        weapon.category = Entity.Weapon.Category.Torpedo;
                        break;
                    case "antishield":
                        weapon.category = Entity.Weapon.Category.AntiShield;
                        break;
                    case "mine":
                        weapon.category = Entity.Weapon.Category.Mine;
                        break;
                    default:
                        throw new Exception("bad category");
                }

                string type = GetString(wn, "Type");
                // Only beam and launcher weapons get a new emitter list; an entity weapon keeps
                // whatever emitters value it already had. Beams read an energy cost, while entity
                // and launcher weapons read reload and ammo values, with current ammo starting at
                // the maximum.
                switch (type)
                {
                    case "beam":
                        weapon.type = Entity.Weapon.Type.Beam;
                        weapon.energyConsumption = GetFloat(wn, "EnergyConsumption");
                        weapon.emitterScale = GetFloat(wn, "EmitterScale");
                        weapon.emitters = new List<Vector3>();
                        XmlNodeList ens = wn.SelectNodes("Emitters/Emitter");
                        if (ens != null)
                        {
                            foreach (XmlNode en in ens)
                            {
                                weapon.emitters.Add(GetVector3(en));
                            }
                        }
                        break;
                    case "entity":
                        weapon.type = Entity.Weapon.Type.Entity;
                        weapon.entityName = GetString(wn, "Entity");
                        weapon.maxReloadTime = GetFloat(wn, "ReloadTime");
                        weapon.maxAmmo = GetInt(wn, "Reloads");
                        weapon.currentAmmo = weapon.maxAmmo;
                        weapon.fireVelocity = GetFloat(wn, "FireVelocity");
                        break;
                    case "launcher":
                        weapon.type = Entity.Weapon.Type.Launcher;
                        weapon.entityName = GetString(wn, "Entity");
                        weapon.maxReloadTime = GetFloat(wn, "ReloadTime");
                        weapon.maxAmmo = GetInt(wn, "Reloads");
                        weapon.currentAmmo = weapon.maxAmmo;
                        weapon.fireVelocity = GetFloat(wn, "FireVelocity");
                        weapon.emitters = new List<Vector3>();
                        XmlNodeList els = wn.SelectNodes("Emitters/Emitter");
                        if (els != null)
                        {
                            foreach (XmlNode en in els)
                            {
                                weapon.emitters.Add(GetVector3(en));
                            }
                        }
                        break;
                    default:
                        throw new Exception("bad type");
                }

                string trigger = GetString(wn, "Trigger");
                switch (trigger)
                {
                    case "primary":
                        weapon.trigger = Entity.Weapon.Trigger.Primary;
                        break;
                    case "A":
                        weapon.trigger = Entity.Weapon.Trigger.A;
                        break;
                    case "B":
                        weapon.trigger = Entity.Weapon.Trigger.B;
                        break;
                    case "X":
                        weapon.trigger = Entity.Weapon.Trigger.X;
                        break;
                    case "Y":
                        weapon.trigger = Entity.Weapon.Trigger.Y;
                        break;
                    default:
                        throw new Exception("bad trigger");
                }
            }
        }

        /// <summary>
        /// A missing engine definition leaves the engine unchanged; a present one starts at full
        /// hit points.
        /// </summary>
        public void LoadEngine(string name, ref Entity.Engine engine)
        {
            XmlNode en = _doc.SelectSingleNode(string.Format("Lotus/Engines/Engine[@name='{0}']", name));
            if (en != null)
            {
                engine.maxHitPoints = GetFloat(en, "HitPoints");
                engine.currentHitPoints = engine.maxHitPoints;
                engine.energyConsumption = GetFloat(en, "EnergyConsumption");
                engine.thrust = GetFloat(en, "Thrust");
            }
        }

        /// <summary>
        /// A missing shield definition leaves the shield unchanged; a present one starts at full
        /// hit points.
        /// </summary>
        public void LoadShields(string name, ref Entity.Shield shield)
        {
            XmlNode sn = _doc.SelectSingleNode(string.Format("Lotus/Shields/Shield[@name='{0}']", name));
            if (sn != null)
            {
                shield.modelName = GetString(sn, "Model");
                shield.maxHitPoints = GetFloat(sn, "HitPoints");
                shield.currentHitPoints = shield.maxHitPoints;
            }
        }

        /// <summary>
        /// Only the first Emitters/Emitter element sets the emitter position; with none, the
        /// position is the zero vector.
        /// </summary>
        public void LoadLink(string name, ref Entity.Link link)
        {
            XmlNode ln = _doc.SelectSingleNode(string.Format("Lotus/Links/Link[@name='{0}']", name));
            if (ln != null)
            {
                link.modelName = GetString(ln, "Model");
                link.maxHitPoints = GetFloat(ln, "HitPoints");
                link.currentHitPoints = link.maxHitPoints;
                link.emitterScale = GetFloat(ln, "EmitterScale");
                link.emitterPos = GetVector3(ln, "Emitters/Emitter");
            }
        }
        #endregion

        #region Public access to read into entity templates

        /// <summary>
        /// Builds one template from an Entity element and registers it under the element's name
        /// attribute as the last step. Add throws ArgumentException on a duplicate name. Any
        /// exception thrown earlier leaves nothing registered for this element.
        /// </summary>
        public void LoadEntityTemplate(XmlNode entityRoot)
        {
            EntityTemplate t = new EntityTemplate();

            // Load root node stuff
            t.ModelName = GetString(entityRoot, "Model");
            // Collide defaults to true, unlike NoClip and Stealth, which default to false.
            t.Collide = GetBool(entityRoot, "Collide", true);
            t.NoClip = GetBool(entityRoot, "NoClip", false);
            t.Mass = GetFloat(entityRoot, "Mass");
            // The file gives turn rate in degrees; the template stores radians.
            t.TurnRate = MathHelper.ToRadians(GetFloat(entityRoot, "TurnRate"));
            t.HitPoints = GetFloat(entityRoot, "HitPoints");
            t.Lifetime = GetFloat(entityRoot, "Lifetime");
            t.EnergyGeneration = GetFloat(entityRoot, "EnergyGeneration");
            t.EnergyTransferRate = GetFloat(entityRoot, "EnergyTransferRate");
            t.EnergyTransferEfficiency = GetFloat(entityRoot, "EnergyTransferEfficiency");
            t.EnergyDistribution = GetVector3(entityRoot, "EnergyDistribution");
            t.EnergyCapacity = GetFloat(entityRoot, "EnergyCapacity");
            t.Stealth = GetBool(entityRoot, "Stealth", false);

            string category = GetString(entityRoot, "Category");
            // Category is required and an absent or unknown value throws. Explosion below instead
            // falls back to None.
            switch (category)
            {
                case "special":
                    t.Category = Entity.CategoryEnum.Special;
                    break;
                case "stationary":
                    t.Category = Entity.CategoryEnum.Stationary;
                    break;
                case "missile":
                    t.Category = Entity.CategoryEnum.Missile;
                    break;
                case "torpedo":
                    t.Category = Entity.CategoryEnum.Torpedo;
                    break;
                case "fighter":
                    t.Category = Entity.CategoryEnum.Fighter;
                    break;
                case "bomber":
                    t.Category = Entity.CategoryEnum.Bomber;
                    break;
                case "capital":
                    t.Category = Entity.CategoryEnum.Capital;
                    break;
                case "platform":
                    t.Category = Entity.CategoryEnum.Platform;
                    break;
                case "planet":
                    t.Category = Entity.CategoryEnum.Planet;
                    break;
                default:
                    throw new Exception("bad category");
            }

            string explosion = GetString(entityRoot, "Explosion");
            switch (explosion)
            {
                case "small":
                    t.Explosion = Entity.ExplosionEnum.Small;
                    break;
                case "medium":
                    t.Explosion = Entity.ExplosionEnum.Medium;
                    break;
                case "large":
                    t.Explosion = Entity.ExplosionEnum.Large;
                    break;
                case "emp":
                    t.Explosion = Entity.ExplosionEnum.Emp;
                    break;
                default:
                    t.Explosion = Entity.ExplosionEnum.None;
                    break;

            }

            // Load default bounds
            XmlNodeList bounds = entityRoot.SelectNodes("Bounds/Bound");
            // Whenever a node list comes back, a hull bounds entry is added, even if it holds no
            // points.
            if (bounds != null)
            {
                EntityBounds eb = new EntityBounds();
                eb.BoundsType = EntityBounds.BoundsTypeEnum.Hull;
                foreach (XmlNode bound in bounds)
                {
                    eb.AddBoundsPoint(GetVector3(bound));
                }
                t.EntityBounds.Add(eb);
            }

            // Load shield bounds
            XmlNode shield = entityRoot.SelectSingleNode("Shield");
            if (shield != null)
            {
                Vector3 p = GetVector3(shield, "Position");
                Vector3 s = GetVector3(shield, "Scale");
                // Approximates the ellipse perimeter as a circle whose radius is the root mean
                // square of the two radii.
                float circ = MathHelper.TwoPi * (float)Math.Sqrt(0.5f * (s.X * s.X + s.Z * s.Z));
                EntityBounds eb = new EntityBounds();
                eb.BoundsType = EntityBounds.BoundsTypeEnum.Shields;
                // Allows about one edge per six units of perimeter, using integer division and
                // clamping to 3..32. Radii 30 and 30 give circ 188.5, and 188/6 gives 31 segments.
                // Radii 10 and 10 give 62/6, or 10 segments. Radii 1 and 1 give 1, which is raised
                // to 3.
                int seg = Math.Max(3, Math.Min(32, (int)circ / 6));
                for (int i = 0; i < seg; i++)
                {
                    // Points step evenly in angle around an ellipse centred on Position, with
                    // Scale.X and Scale.Z as the radii; AddBoundsPoint drops Y.
                    Vector3 v = new Vector3(p.X + (float)Math.Cos(MathHelper.TwoPi * i / seg) * s.X, 0.0f, p.Z + (float)Math.Sin(MathHelper.TwoPi * i / seg) * s.Z);
                    eb.AddBoundsPoint(v);
                }
                t.EntityBounds.Add(eb);
            }

            // Update cached bounding sphere
            List<Vector3> verts = new List<Vector3>();
            foreach (EntityBounds eb in t.EntityBounds)
            {
                verts.AddRange(eb.BoundsPoints);
            }
            // With no points at all, t.Bounds is not set here and keeps whatever the template
            // already held. The moment that follows is m·r²/2.5, the solid-sphere value
            // (2/5)·m·r²; mass 10 and radius 5 give 100.
            if (verts.Count > 0)
            {
                t.Bounds = BoundingSphere.CreateFromPoints(verts);
            }

            // Update cached moment of inertia
            t.Moment = t.Mass * t.Bounds.Radius * t.Bounds.Radius / 2.5f;

            // Load HardPoints (launch points, land points, links, weapons, engines, shields, and models)
            XmlNodeList hardpoints = entityRoot.SelectNodes("HardPoints/HardPoint");
            // Each hardpoint's Fixture names a definition elsewhere in the document that fills the
            // rest of its fields. An unknown fixture name leaves those fields at their defaults,
            // while an unknown hardpoint Type throws.
            if (hardpoints != null)
            {
                foreach (XmlNode hp in hardpoints)
                {
                    switch (GetString(hp, "Type"))
                    {
                        case "launch":
                            Entity.HardPoint lp = new Entity.HardPoint();
                            lp.hardpointName = GetString(hp, "@name");
                            lp.position = GetVector3(hp, "Position");
                            t.LaunchPoints.Add(lp);
                            break;
                        case "land":
                            Entity.LandPoint ld = new Entity.LandPoint();
                            ld.hardpointName = GetString(hp, "@name");
                            ld.position = GetVector3(hp, "Position");
                            ld.width = GetFloat(hp, "Width");
                            ld.length = GetFloat(hp, "Length");
                            ld.dist = GetFloat(hp, "Distance");
                            t.LandPoints.Add(ld);
                            break;
                        case "link":
                            Entity.Link ln = new Entity.Link();
                            ln.hardpointName = GetString(hp, "@name");
                            ln.fixtureName = GetString(hp, "Fixture");
                            ln.position = GetVector3(hp, "Position");
                            ln.diagramAdjust = GetVector3(hp, "DiagramAdjust");
                            LoadLink(ln.fixtureName, ref ln);
                            t.Links.Add(ln);
                            break;
                        case "weapon":
                            Entity.Weapon wn = new Entity.Weapon();
                            wn.hardpointName = GetString(hp, "@name");
                            wn.fixtureName = GetString(hp, "Fixture");
                            // Arc values are read in degrees and converted to radians; the weapon
                            // starts aimed at the centre of its arc.
                            wn.arcCenter = MathHelper.ToRadians(GetFloat(hp, "ArcCenter"));
                            wn.arcRange = MathHelper.ToRadians(GetFloat(hp, "ArcRange"));
                            wn.angle = wn.arcCenter;
                            wn.position = GetVector3(hp, "Position");
                            wn.diagramAdjust = GetVector3(hp, "DiagramAdjust");
                            LoadWeapon(wn.fixtureName, ref wn);
                            t.Weapons.Add(wn);
                            break;
                        case "engine":
                            Entity.Engine en = new Entity.Engine();
                            en.hardpointName = GetString(hp, "@name");
                            en.fixtureName = GetString(hp, "Fixture");
                            en.position = GetVector3(hp, "Position");
                            en.diagramAdjust = GetVector3(hp, "DiagramAdjust");
                            en.angle = GetFloat(hp, "Angle");
                            en.plumeScale = GetFloat(hp, "PlumeScale");
                            en.plumeRotation = MathHelper.ToRadians(GetFloat(hp, "PlumeRotation"));
                            LoadEngine(en.fixtureName, ref en);
                            t.Engines.Add(en);
                            break;
                        case "shield":
                            Entity.Shield sh = new Entity.Shield();
                            sh.hardpointName = GetString(hp, "@name");
                            sh.fixtureName = GetString(hp, "Fixture");
                            sh.position = GetVector3(hp, "Position");
                            sh.diagramAdjust = GetVector3(hp, "DiagramAdjust");
                            LoadShields(sh.fixtureName, ref sh);
                            t.Shields.Add(sh);
                            break;
                        case "model":
                            Entity.HardPoint md = new Entity.HardPoint();
                            md.hardpointName = GetString(hp, "@name");
                            md.fixtureName = GetString(hp, "Fixture");
                            md.position = GetVector3(hp, "Position");
                            t.ModelPoints.Add(md);
                            break;
                        default:
                            throw new Exception("bad type");
                    }
                }
            }

            // Sort weapons by trigger
            t.Weapons.Sort(delegate(Entity.Weapon w1, Entity.Weapon w2) 
            {
                // Orders by trigger enum value, then by hardpoint name, so weapons sharing a
                // trigger get a fixed order even though List.Sort is not stable. GetString never
                // returns null, so the name comparison cannot fail on a missing name.
                int c = w1.trigger.CompareTo(w2.trigger);
                if (c == 0)
                {
                    c = w1.hardpointName.CompareTo(w2.hardpointName);
                }
                return c;
            });
            
            // And save the whole thing
            _templates.Add(GetString(entityRoot, "@name"), t);
        }

        /// <summary>
        /// Loads every Entity element in document order and must run before LoadEntity. An
        /// exception from one element stops the loop, with earlier templates already registered.
        /// </summary>
        public void LoadEntityTemplates()
        {
            XmlNodeList entities = _doc.SelectNodes("Lotus/Entities/Entity");
            foreach (XmlNode ent in entities)
            {
                LoadEntityTemplate(ent);
            }
        }

        #endregion
    }
}
