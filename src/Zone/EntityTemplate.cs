/*
 * Plain data record of per-type entity settings, from mass, turn rate and energy figures to bounds
 * and the lists of hard points, land points, links, weapons, engines and shields. It has no
 * behavior of its own, so whatever fills and reads it decides how the values are used.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Zone
{
    public class EntityTemplate
    {
        public string ModelName;
        public bool Collide;
        public bool NoClip;
        public float Mass;
        public float TurnRate;
        public float HitPoints;
        public float Lifetime;
        public float EnergyGeneration;
        public float EnergyTransferRate;
        public float EnergyTransferEfficiency;
        public Vector3 EnergyDistribution;
        public float EnergyCapacity;
        public bool Stealth;
        public Entity.CategoryEnum Category;
        public Entity.ExplosionEnum Explosion;

        /// <summary>
        /// Each list starts empty, so a new template never has a null list even if nothing is
        /// added.
        /// </summary>
        public List<EntityBounds> EntityBounds = new List<EntityBounds>();
        public List<Entity.HardPoint> LaunchPoints = new List<Entity.HardPoint>();
        public List<Entity.LandPoint> LandPoints = new List<Entity.LandPoint>();
        public List<Entity.Link> Links = new List<Entity.Link>();
        public List<Entity.Weapon> Weapons = new List<Entity.Weapon>();
        public List<Entity.Engine> Engines = new List<Entity.Engine>();
        public List<Entity.Shield> Shields = new List<Entity.Shield>();
        public List<Entity.HardPoint> ModelPoints = new List<Entity.HardPoint>();

        public BoundingSphere Bounds;
        public float Moment;

        public EntityTemplate() : base() { }
    }
}
