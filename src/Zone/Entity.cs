/*
 * Simulates one game object: its hardpoints, physics, energy, targeting and damage. Each frame,
 * Update runs the behaviors first. It then applies the current command's acceleration, limited by
 * engine energy, and integrates motion. After that it aims weapons and links, clears references to
 * terminated entities and rebalances the three energy pools. Engines, shields and weapons draw on
 * the X, Y and Z parts of the energy vectors. DoDamage charges the shield pool first, then an
 * optional hardpoint, then the hull, and reports the split to the event sink. The world matrices
 * are cached and rebuilt only when a setter or Update marks them dirty.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace TelnoVel.Lotus.Zone
{
	/// <summary>
	/// This class represents entities in the game.
	/// 
	/// NOTE: all angles are expected to be in radians.
	/// </summary>
	public class Entity
	{
		#region Declarations
		public enum ExplosionEnum
		{
			None,
			Small,
			Medium,
			Large,
			Emp,
		};
		/// <summary>
		/// The order of these values is the column index into the weapon effectiveness tables
		/// below, so inserting or reordering members shifts every lookup.
		/// </summary>
		public enum CategoryEnum
		{
			Special,
			Stationary,
			Missile,
			Torpedo,
			Fighter,
			Bomber,
			Capital,
			Platform,
			Planet,
		};
		public enum DamageType
		{
			BeamWeapon,
			ExplosiveWeapon,
			AntiShieldWeapon,
			Collision,
		};

		/// <summary>
		/// A named mount point on the entity, placed at a local-space position. Engines, shields,
		/// weapons and links derive from it.
		/// </summary>
		public class HardPoint
		{
			// files
			public string hardpointName;
			public string fixtureName;
			// data
			public Vector3 position;
			public Vector3 diagramAdjust;
			public float currentHitPoints;
			public float maxHitPoints;
			// clone
			public HardPoint Clone()
			{
				// MemberwiseClone is a shallow copy, so reference fields such as a weapon's
				// emitters list or a link's target stay shared with the source.
				return MemberwiseClone() as HardPoint;
			}
			// helper
			public bool Terminate { get { return (currentHitPoints == 0f); } }
		};

		/// <summary>
		/// Scales angular velocity into the roll angle Update blends toward. For example, turning
		/// at 1 rad/s targets a roll of -0.35 rad about the X axis.
		/// </summary>
		const float _rollFactor = -0.35f;

		protected ZonePlayer _player;
		protected IEntityEventSink _eventSink;
		protected int _id = -1;
		protected string _name = string.Empty;
		protected string _modelName = string.Empty;
		protected int _team = -1;
		protected float _priority;

		/// <summary>
		/// Set by every setter that moves or turns the entity. UpdateTransforms clears it after
		/// rebuilding the four cached matrices.
		/// </summary>
		protected bool _transformsDirty = true;
		protected Matrix _transform;
		protected Matrix _transformNoRotate;
		protected Matrix _transformNoRotateInv;
		protected Matrix _transformWithFixup;
		protected Entity _parent;
		protected Vector3 _parentRelativePos = Vector3.Zero;
		protected Entity _leader;
		protected Entity _launchLandHost;

		protected Vector3 _position;
		protected Vector3 _velocity;
		protected float _angularPos;
		protected float _angularVel;
		protected float _mass;
		protected float _invMass;
		protected float _moment;
		protected float _invMoment;
		protected float _turnRate;

		protected float _lifetime = -1f;
		protected Quaternion _rotate = Quaternion.Identity;

		protected bool _collide;
		protected bool _stealth;
		protected bool _visible = true;
		protected bool _noClip;

		protected Vector3 _fixup;
		protected float _angularFixup;

		protected BoundingSphere _bounds = new BoundingSphere();
		protected List<EntityBounds> _entityBounds = new List<EntityBounds>();

		protected List<Behavior> _behaviors = new List<Behavior>();
		protected Command _command;
		/// <summary>
		/// Both arrays are sized by Weapon.Trigger._Count, so they have one slot per trigger member
		/// that comes before _Count (five).
		/// </summary>
		protected bool[] _trigger = new bool[(int)Entity.Weapon.Trigger._Count];
		protected float[] _triggerLastFire = new float[(int)Entity.Weapon.Trigger._Count];

		protected Entity _target;
		protected HardPoint _subtarget;
		protected bool _targetLocked;
		protected Entity _waypoint;
		protected Entity _owner;
		protected bool _terminate;

		protected float _afterburner;
		protected Vector3 _energyDistribution;
		protected Vector3 _currentEnergy;
		protected float _maxEnergy;
		protected float _energyGeneration;
		protected float _energyTransferRate;
		protected float _energyTransferEfficiency;
		protected float _currentHitPoints;
		protected float _maxHitPoints;

		protected List<HardPoint> _hardPoints = new List<HardPoint>();
		protected List<HardPoint> _hardPointDefaultTargets = new List<HardPoint>();
		protected List<Engine> _engines = new List<Engine>();
		protected List<Shield> _shields = new List<Shield>();
		protected List<Weapon> _weapons = new List<Weapon>();
		public List<Engine> Engines { get { return _engines; } }
		/// <summary>
		/// Engines, shields, weapons and links are added both to their own list and to _hardPoints.
		/// Launch, land and model points are not, so they are never hit by GetNearestHardpoint or
		/// DoDamage.
		/// </summary>
		public void AddEngine(Engine engine) { _engines.Add(engine); _hardPoints.Add(engine); }
		public List<Shield> Shields { get { return _shields; } }
		public void AddShield(Shield shield) { _shields.Add(shield); _hardPoints.Add(shield); }
		public List<Weapon> Weapons { get { return _weapons; } }
		public void AddWeapon(Weapon weapon) { _weapons.Add(weapon); _hardPoints.Add(weapon); }
		public List<HardPoint> HardPoints { get { return _hardPoints; } }
		/// <summary>
		/// Linear search that returns the first hardpoint with a matching name, or null if none
		/// matches.
		/// </summary>
		public HardPoint GetHardPoint(string name)
		{
			foreach (var hp in _hardPoints)
				if (hp.hardpointName == name)
					return hp;
			return null;
		}
		public List<HardPoint> HardPointDefaultTargets { get { return _hardPointDefaultTargets; } }
		/// <summary>
		/// Returns the first default target that is still alive, so destroyed ones are skipped in
		/// list order. It returns null when all are destroyed or the list is empty.
		/// </summary>
		public HardPoint GetHardPointDefaultTarget()
		{
			foreach (var hpdt in _hardPointDefaultTargets)
				if (!hpdt.Terminate)
					return hpdt;
			return null;
		}

		public class Engine : HardPoint
		{
			public enum State { Idle, Firing, Destroyed, };
			public State state;
			public float angle;
			public float thrust;
			public float energyConsumption;
			// rendering-related
			public float plumeScale;
			public float plumeRotation;
			public float plumeIntensity;
			// clone
			public Engine Clone() { return MemberwiseClone() as Engine; }
		};
		public class Shield : HardPoint
		{
			public enum State { Lowered, Raised, Destroyed, };
			// files
			public string modelName;
			// status
			public State state;
			public float rechargeTime;
			// clone
			public Shield Clone() { return MemberwiseClone() as Shield; }
		};
		public class Weapon : HardPoint
		{
			public enum Category
			{
				Decoy,
				Laser,
				LightLaser,
				MediumLaser,
				HeavyLaser,
				Missile,
				Torpedo,
				AntiShield,
				Mine,
			};
			public enum State { Idle, Firing, Reloading, Disabled, Destroyed, };
			public enum Type { Beam, Entity, Launcher, };
			public enum Trigger { Primary, A, B, X, Y, _Count };
			// files
			public string modelName;
			public string entityName;
			// behavior
			public bool requireTarget;
			public Type type;
			public Category category;
			public Trigger trigger;
			// status
			public State state;
			public float currentReloadTime;
			public float maxReloadTime;
			public float energyConsumption;
			// simulation
			public float arcCenter;
			public float arcRange;
			public float angle;
			public float turnRate;
			public float range;
			public float damage;
			// rendering
			public bool visible;
			// launcher attributes
			public float fireVelocity;
			public float emitterScale;
			public List<Vector3> emitters;
			public int emitterIndex;
			public int currentAmmo = -1;
			public int maxAmmo = -1;
			// overridden target
			public Entity target;
			// clone
			public Weapon Clone() { return MemberwiseClone() as Weapon; }
		};
		public class Link : HardPoint
		{
			// files
			public string modelName;
			// type
			public Entity target;
			public Link targetLink;
			// simulation
			public float angle;
			public float emitterScale;
			public Vector3 emitterPos;
			// clone
			public Link Clone() { return MemberwiseClone() as Link; }
		};
		protected List<Link> _links = new List<Link>();
		public List<Link> Links { get { return _links; } }
		public void AddLink(Link link) { _links.Add(link); _hardPoints.Add(link); }
		/// <summary>
		/// Builds the world-space segment between two linked hardpoints. Each end is the emitter
		/// offset rotated by its link's angle, added to the link position, then moved through its
		/// owner's TransformWithFixup. Both target and targetLink must be set.
		/// </summary>
		public Line GetLinkLine(Link link)
		{
			Vector3 v;

			v = Vector3.Transform(link.emitterPos, Matrix.CreateRotationY(link.angle));
			v = Vector3.Transform(link.position + v, TransformWithFixup);

			Vector3 u;

			u = Vector3.Transform(link.targetLink.emitterPos, Matrix.CreateRotationY(link.targetLink.angle));
			u = Vector3.Transform(link.targetLink.position + u, link.target.TransformWithFixup);

			return new Line(v, u);
		}

		protected List<HardPoint> _launchPoints = new List<HardPoint>();
		protected int _idxLaunchPoint;
		protected List<Entity> _launchQueue;
		public Entity LaunchLandHost { get { return _launchLandHost; } set { _launchLandHost = value; } }
		public List<HardPoint> LaunchPoints { get { return _launchPoints; } }
		public void AddLaunchPoint(HardPoint launch) { _launchPoints.Add(launch); }
		/// <summary>
		/// Returns the launch points in rotation: with three points, successive calls use indices
		/// 0, 1, 2, 0 and so on. The result is in world space and ignores roll.
		/// </summary>
		public Vector3 GetNextLaunchPointPosition()
		{
			// get the next launch point (oscillate)
			int n = _launchPoints.Count;
			if (n == 0)
				return Vector3.Zero;
			return Vector3.Transform(_launchPoints[(_idxLaunchPoint++) % n].position, TransformNoRotate);
		}
		/// <summary>
		/// The queue is created on first use, so the other queue methods must handle it being null.
		/// </summary>
		public void AddToLaunchQueue(Entity entity)
		{
			if (_launchQueue == null)
				_launchQueue = new List<Entity>();
			_launchQueue.Add(entity);
		}
		/// <summary>
		/// True only for the entity at index 0. An empty or never-created queue returns false.
		/// </summary>
		public bool IsAtHeadOfLaunchQueue(Entity entity)
		{
			return (_launchQueue != null && _launchQueue.Count >= 1 && _launchQueue[0] == entity);
		}
		public void RemoveFromLaunchQueue(Entity entity)
		{
			if (_launchQueue != null)
				_launchQueue.Remove(entity);
		}

		public class LandPoint : HardPoint
		{
			public float width;
			public float length;
			public float dist;
			// clone
			public LandPoint Clone() { return MemberwiseClone() as LandPoint; }
		};
		protected List<LandPoint> _landPoints = new List<LandPoint>();
		public List<LandPoint> LandPoints { get { return _landPoints; } }
		public void AddLandPoint(LandPoint land) { _landPoints.Add(land); }

		protected List<HardPoint> _modelPoints = new List<HardPoint>();
		public List<HardPoint> ModelPoints { get { return _modelPoints; } }
		public void AddModelPoint(HardPoint model) { _modelPoints.Add(model); }

		protected List<Entity>	_attackHistory = new List<Entity>();
		public List<Entity> AttackHistory { get { return _attackHistory; } }
		/// <summary>
		/// The newest entry goes to the front, and duplicates are ignored. Entities on this
		/// entity's own team are never recorded.
		/// </summary>
		public void AddToAttackHistory(Entity entity)
		{
			if (!(_attackHistory.Contains(entity)) && (entity.Team != _team))
				_attackHistory.Insert(0, entity);
		}
		
		protected List<Entity>	_threatHistory = new List<Entity>();
		public List<Entity> ThreatHistory { get { return _threatHistory; } }
		public void AddToThreatHistory(Entity entity)
		{
			if (!(_threatHistory.Contains(entity)) && (entity.Team != _team))
				_threatHistory.Insert(0, entity);
		}
		public void RemoveFromThreatHistory(Entity entity) { _threatHistory.Remove(entity); }

		/// <summary>
		/// Remove entities that were targeted but are no longer relevant
		/// </summary>
		public void PurgeHistory()
		{
			// Both loops walk backwards so RemoveAt does not shift entries that have not been
			// checked yet.
			for (int idx = _attackHistory.Count - 1; idx >= 0; idx--)
				if (_attackHistory[idx].Terminate)
					_attackHistory.RemoveAt(idx);
			for (int idx = _threatHistory.Count - 1; idx >= 0; idx--)
				if (_threatHistory[idx].Terminate)
					_threatHistory.RemoveAt(idx);
		}

		/// <summary>
		/// True if any shield is raised. With no shields it is false, so DoDamage skips the shield
		/// pool.
		/// </summary>
		public bool ShieldsRaised
		{
			get
			{
				foreach (var s in _shields)
					if (s.state == Shield.State.Raised)
						return true;
				return false;
			}
		}
		/// <summary>
		/// Converts the world point into local space without roll, then compares it with each
		/// hardpoint's local position. The earliest of equally near hardpoints wins. Returns null
		/// when the entity has no hardpoints.
		/// </summary>
		public HardPoint GetNearestHardpoint(Vector3 pos)
		{
			Vector3 p = Vector3.Transform(pos, TransformNoRotateInv);
			HardPoint nearest = null;
			float dist = 0;
			float d;
			foreach (var hp in HardPoints)
			{
				d = Vector3.Distance(p, hp.position);
				if (nearest == null || d < dist)
				{
					nearest = hp;
					dist = d;
				}
			}
			return nearest;
		}

		/// <summary>
		/// A weapon's own target overrides the entity's main target.
		/// </summary>
		public Entity WeaponTarget(Weapon weapon)
		{
			return ((weapon.target != null) ? weapon.target : _target);
		}
		public HardPoint WeaponSubTarget(Weapon weapon)
		{
			// The entity's subtarget applies only when the weapon has no override or the override
			// is the main target. This keeps a weapon from aiming at a hardpoint on a different
			// entity.
			return ((weapon.target == null || weapon.target == _target) ? _subtarget : null);
		}

		public bool[] Trigger { get { return _trigger; } set { _trigger = value; } }
		public float[] TriggerLastFire { get { return _triggerLastFire; } }

		public int Id { get { return _id; } }

		public ZonePlayer Player { get { return _player; } set { _player = value; } }
		public string Name { get { return _name; } }

		public Entity Parent { get { return _parent; } set { _parent = value; } }
		public Vector3 ParentRelativePos { get { return _parentRelativePos; } set { _parentRelativePos = value; UpdatePositionRelativeToParent(); } }
		/// <summary>
		/// A child takes its position from the parent's no-roll transform and copies the parent's
		/// yaw. It does nothing when there is no parent.
		/// </summary>
		public void UpdatePositionRelativeToParent()
		{
			if (_parent != null)
			{
				_position = Vector3.Transform(_parentRelativePos, _parent.TransformNoRotate);
				_angularPos = _parent.AngularPos;
				_transformsDirty = true;
			}
		}

		public Entity Leader { get { return _leader; } set { _leader = value; } }
		public int Team { get { return _team; } set { _team = value; } }
		public float Priority { get { return _priority; } set { _priority = value; } }

		/// <summary>
		/// The inverse is cached on every set, so the physics code multiplies instead of dividing.
		/// </summary>
		public float Mass { get { return _mass; } set { _mass = value; _invMass = 1f / _mass; } }
		public float InvMass { get { return _invMass; } }
		public float Moment { get { return _moment; } set { _moment = value; _invMoment = 1f / _moment; } }
		public float InvMoment { get { return _invMoment; } }
		public float TurnRate { get { return _turnRate; } set { _turnRate = value; } }
		/// <summary>
		/// Sums the thrust of engines that are not destroyed. Idle and firing engines both count.
		/// </summary>
		public float Thrust
		{
			get
			{
				float v = 0f;
				foreach (var e in _engines)
					if (e.state != Engine.State.Destroyed)
						v += e.thrust;
				return v;
			}
		}
		public float Afterburner { get { return _afterburner; } set { _afterburner = value; } }
		public BoundingSphere Bounds { get { return _bounds; } set { _bounds = value; } }

		public List<EntityBounds> EntityBounds { get { return _entityBounds; } }

		/// <summary>
		/// Only the center is transformed. The radius is used as is, since none of the cached
		/// matrices scale.
		/// </summary>
		public BoundingSphere TransformedBounds { get { return new BoundingSphere(Vector3.Transform(_bounds.Center, Transform), _bounds.Radius); } }

		public string ModelName { get { return _modelName; } set { _modelName = value; } }

		/// <summary>
		/// Terminated entities stop colliding even if _collide is still set.
		/// </summary>
		public bool Collide { get { return (_collide && !_terminate); } set { _collide = value; } }
		public bool Stealth { get { return _stealth; } set { _stealth = value; } }
		public bool NoClip { get { return _noClip; } set { _noClip = value; } }
		public bool Visible { get { return _visible; } set { _visible = value; } }

		public Command Command { get { return _command; } set { _command = value; } }

		public List<Behavior> Behaviors { get { return _behaviors; } set { _behaviors = value; } }
		/// <summary>
		/// Removes only the first behavior whose runtime type equals the argument exactly.
		/// Subclasses do not match.
		/// </summary>
		public void RemoveBehavior(Type behaviorType)
		{
			for (int idx = 0; idx < _behaviors.Count; idx++)
			{
				if (_behaviors[idx].GetType() == behaviorType)
				{
					_behaviors.RemoveAt(idx);
					return;
				}
			}
		}
		public Behavior GetBehavior(Type behaviorType)
		{
			foreach (var b in _behaviors)
				if (b.GetType() == behaviorType)
					return b;
			return null;
		}
		public bool HasBehavior(Type behaviorType) { return (GetBehavior(behaviorType) != null); }

		public Vector3 Position { get { return _position; } set { _position = value; _transformsDirty = true; } }
		public Vector3 Velocity { get { return _velocity; } set { _velocity = value; } }
		public float AngularPos	{ get { return _angularPos; } set { _angularPos = value; _transformsDirty = true; } }
		public float AngularVel { get { return _angularVel; } set { _angularVel = value; } }
		public Quaternion Rotate { get { return _rotate; } set { _rotate = value; _transformsDirty = true; } }

		public Entity Target { get { return _target; } set { _target = value; } }
		public HardPoint SubTarget { get { return _subtarget; } set { _subtarget = value; } }
		public bool TargetLocked { get { return _targetLocked; } set { _targetLocked = value; } }
		public Entity Waypoint { get { return _waypoint; } set { _waypoint = value; } }
		public Entity Owner { get { return _owner; } set { _owner = value; } }

		/// <summary>
		/// Unit forward vector in the XZ plane: angle 0 gives +X and pi/2 gives -Z. This is the
		/// local +X axis turned by the same Y rotation used in the transforms.
		/// </summary>
		public Vector3 Direction { get { return new Vector3((float)Math.Cos(_angularPos), 0f, (float)-Math.Sin(_angularPos)); } }

		public Vector3 EnergyDistribution { get { return _energyDistribution; } set { _energyDistribution = value; } }
		public Vector3 CurrentEnergy { get { return _currentEnergy; } set { _currentEnergy = value; } }
		public float MaxEnergy { get { return _maxEnergy; } set { _maxEnergy = value; } }
		public float EnergyGeneration { get { return _energyGeneration; } set { _energyGeneration = value; } }
		public float EnergyTransferRate { get { return _energyTransferRate; } set { _energyTransferRate = value; } }
		public float EnergyTransferEfficiency { get { return _energyTransferEfficiency; } set { _energyTransferEfficiency = value; } }

		public float CurrentHitPoints { get { return _currentHitPoints; } set { _currentHitPoints = value; } }
		public float MaxHitPoints { get { return _maxHitPoints; } set { _maxHitPoints = value; } }

		public bool Terminate { get { return _terminate; } set { _terminate = value; } }
		public float Lifetime { get { return _lifetime; } set { _lifetime = value; } }

		protected CategoryEnum _category;
		public CategoryEnum Category { get { return _category; } set { _category = value; } }
		protected ExplosionEnum _explosion;
		public ExplosionEnum Explosion { get { return _explosion; } set { _explosion = value; } }

		#endregion

		#region Construction
		public Entity(int id, int team, string name, IEntityEventSink eventSink) { _id = id; _team = team; _name = name; _eventSink = eventSink; }
		#endregion

		#region Transforms
		/// <summary>
		/// Rebuilds four matrices from position, yaw, roll and fixup. TransformNoRotate uses yaw
		/// and translation only. Transform also applies the roll quaternion first.
		/// TransformWithFixup adds the decaying fixup offsets to both yaw and position.
		/// </summary>
		void UpdateTransforms()
		{
			if (_transformsDirty)
			{
				_transformNoRotate =
					Matrix.CreateRotationY(_angularPos) *
					Matrix.CreateTranslation(_position);
				// The inverse is kept so GetNearestHardpoint can take world points back into local
				// space.
				_transformNoRotateInv = Matrix.Invert(_transformNoRotate);
				_transform =
					Matrix.CreateFromQuaternion(_rotate) *
					_transformNoRotate;
				_transformWithFixup =
					Matrix.CreateFromQuaternion(_rotate) *
					Matrix.CreateRotationY(_angularPos + _angularFixup) *
					Matrix.CreateTranslation(_position + _fixup);
				_transformsDirty = false;
			}
		}
		public Matrix Transform { get { UpdateTransforms(); return _transform; } }
		public Matrix TransformNoRotate { get { UpdateTransforms(); return _transformNoRotate; } }
		public Matrix TransformNoRotateInv { get { UpdateTransforms(); return _transformNoRotateInv; } }
		public Matrix TransformWithFixup { get { UpdateTransforms(); return _transformWithFixup; } }

		public Vector3 Fixup { get { return _fixup; } set { _fixup = value; _transformsDirty = true; } }
		public float AngularFixup { get { return _angularFixup; } set { _angularFixup = value; _transformsDirty = true; } }
		#endregion

		#region Entity Factory
		public static Entity Create(int id, int team, string name, IEntityEventSink eventSink)
		{
			Entity entity = new Entity(id, team, name, eventSink);
			// The base entity is filled in from the entity configuration under the same name, so
			// everything except id, team, name and event sink comes from there.
			GameMain.Instance.EntityConfig.LoadEntity(name, ref entity);

			// handle difficulty mods
			GameInfo info = GameMain.Instance.Info;
			if ((info.IsCampaign || (info.IsSkirmish && info.IsSinglePlayer)))
			{
				// Easy mode strengthens team 0, and hard mode strengthens every team above 0. For
				// example, 200 max hit points become 300, and 100 max energy becomes 110. Current
				// energy is not scaled.
				if ((info.gameDifficulty == GameDifficulty.Easy && team == 0) || (info.gameDifficulty == GameDifficulty.Hard && team > 0))
				{
					// increase hit points and energy
					entity.MaxHitPoints *= 1.5f;
					entity.CurrentHitPoints *= 1.5f;
					entity.MaxEnergy *= 1.10f;
				}
			}

			return entity;
		}
		#endregion

		#region Public Methods
		public void AdjustShields(float adjust)
		{
			AdjustEnergyDistribution(adjust, ref _energyDistribution.Y, ref _energyDistribution.X, ref _energyDistribution.Z);
		}
		public void AdjustEngines(float adjust)
		{
			AdjustEnergyDistribution(adjust, ref _energyDistribution.X, ref _energyDistribution.Y, ref _energyDistribution.Z);
		}
		public void AdjustWeapons(float adjust)
		{
			AdjustEnergyDistribution(adjust, ref _energyDistribution.Z, ref _energyDistribution.X, ref _energyDistribution.Y);
		}
		/// <summary>
		/// Moves one share of the distribution and splits the opposite change between the other
		/// two, so the sum is preserved. Example: Y=0.25, X=0.5, Z=0.25 with AdjustShields(0.2)
		/// gives Y 0.45, X 0.4 and Z 0.15.
		/// </summary>
		void AdjustEnergyDistribution(float adjust, ref float e1, ref float e2, ref float e3)
		{
			// Clamps the adjusted share to 0..1. For example, e1=0.9 with adjust 0.3 becomes
			// adjust 0.1.
			if ((e1 + adjust) > 1f)
				adjust = 1f - e1;
			else if ((e1 + adjust) < 0f)
				adjust = 0f - e1;

			e1 += adjust;

			// If one donor cannot give half, the other covers the rest. Example: e1=0.6, e2=0.05,
			// e3=0.35 with adjust 0.2 gives e1 0.8, e2 0 and e3 0.2.
			if (adjust > 0f)
			{
				/* take back from others */
				if (e2 < (adjust / 2f))
				{
					e3 -= (adjust - e2);
					e2 = 0f;
				}
				else if (e3 < (adjust / 2f))
				{
					e2 -= (adjust - e3);
					e3 = 0f;
				}
				else
				{
					e2 -= (adjust / 2f);
					e3 -= (adjust / 2f);
				}
			}
			else
			{
				/* distribute to others */
				e2 -= (adjust / 2f);
				e3 -= (adjust / 2f);
			}
		}

		/// <summary>
		/// Pulls all three shares toward one third so that their total absolute change is 2*adjust,
		/// capped at reaching one third. Example: (0.6, 0.2, 0.2) with adjust 0.1 gives diff 0.533
		/// and mul 0.375, so the result is (0.5, 0.25, 0.25).
		/// </summary>
		public void LevelEnergyDistribution(float adjust)
		{
			float diff = Math.Abs(0.33333334f - _energyDistribution.X) + Math.Abs(0.33333334f - _energyDistribution.Y) + Math.Abs(0.33333334f - _energyDistribution.Z);
			float mul = Math.Min(1.0f, 2.0f * adjust / diff);
			_energyDistribution.X += (0.33333334f - _energyDistribution.X) * mul;
			_energyDistribution.Y += (0.33333334f - _energyDistribution.Y) * mul;
			_energyDistribution.Z += (0.33333334f - _energyDistribution.Z) * mul;
		}

		/// <summary>
		/// Drains a pool that is above its target by at most transferRate. Only the efficiency
		/// fraction of the drained amount enters the shared pool.
		/// </summary>
		void EnergyTransferHelper(float transferRate, float energyTarget, ref float currentEnergy, ref float energyToDistribute)
		{
			if (energyTarget < currentEnergy)
			{
				float x = Math.Min(currentEnergy - energyTarget, transferRate);
				currentEnergy -= x;
				// apply efficiency
				energyToDistribute += (x * _energyTransferEfficiency);
			}
		}

		/// <summary>
		/// Fills a pool below its target by at most its offered share. Any part of the share it
		/// cannot take is not passed on.
		/// </summary>
		void EnergyDistributionHelper(float energyToDistribute, float energyTarget, ref float currentEnergy)
		{
			if (energyTarget > currentEnergy)
			{
				energyToDistribute = Math.Min(energyTarget - currentEnergy, energyToDistribute);
				currentEnergy += energyToDistribute;
			}
		}

		/// <summary>
		/// Per frame, each pool's target is its distribution share times max energy. Generated
		/// energy plus efficient transfers from overfull pools is split by share. Example: max 100
		/// and shares (0.5, 0.25, 0.25) give targets (50, 25, 25), and a 2-unit pool hands X 1.0, Y
		/// 0.5 and Z 0.5.
		/// </summary>
		void AdjustEnergyLevels(float elapsedTime)
		{
			float energyToDistribute = _energyGeneration * elapsedTime;
			Vector3 energyTarget = _energyDistribution * _maxEnergy;

			float transferRate = _energyTransferRate * elapsedTime;
			EnergyTransferHelper(transferRate, energyTarget.X, ref _currentEnergy.X, ref energyToDistribute);
			EnergyTransferHelper(transferRate, energyTarget.Y, ref _currentEnergy.Y, ref energyToDistribute);
			EnergyTransferHelper(transferRate, energyTarget.Z, ref _currentEnergy.Z, ref energyToDistribute);

			EnergyDistributionHelper(energyToDistribute * _energyDistribution.X, energyTarget.X, ref _currentEnergy.X);
			EnergyDistributionHelper(energyToDistribute * _energyDistribution.Y, energyTarget.Y, ref _currentEnergy.Y);
			EnergyDistributionHelper(energyToDistribute * _energyDistribution.Z, energyTarget.Z, ref _currentEnergy.Z);
		}

		/// <summary>
		/// Gap between bounding spheres, clamped to 0 when they overlap. Centers 10 apart with
		/// radii 3 and 4 give 3.
		/// </summary>
		public float DistanceToEntity(Entity target) { return Math.Max(0f, Vector3.Distance(_position, target._position) - (_bounds.Radius + target._bounds.Radius)); }

		static readonly float[] _decoyEffectiveness = { 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, };
		static readonly float[] _laserEffectiveness = { 0.0f, 1.0f, 0.7f, 0.8f, 1.0f, 0.9f, 0.5f, 0.4f, 0.0f, };
		static readonly float[] _lightLaserEffectiveness = { 0.0f, 0.8f, 0.7f, 1.0f, 0.8f, 0.9f, 0.5f, 0.4f, 0.0f, };
		static readonly float[] _mediumLaserEffectiveness = { 0.0f, 0.7f, 0.5f, 0.9f, 0.7f, 1.0f, 0.8f, 0.6f, 0.0f, };
		static readonly float[] _heavyLaserEffectiveness = { 0.0f, 0.4f, 0.1f, 0.5f, 0.4f, 0.6f, 1.0f, 0.9f, 0.0f, };
		static readonly float[] _missileEffectiveness = { 0.0f, 1.0f, 0.0f, 0.4f, 1.0f, 0.9f, 0.6f, 0.5f, 0.0f, };
		static readonly float[] _torpedoEffectiveness = { 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.1f, 1.0f, 0.9f, 0.0f, };
		static readonly float[] _mineEffectiveness = { 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, };
		/// <summary>
		/// Each row belongs to one weapon category and is indexed by this entity's CategoryEnum, so
		/// it scores the weapon against this entity as a target. For example, HeavyLaser gives 1.0
		/// against Capital and 0.4 against Fighter. AntiShield reads the torpedo row only while
		/// shields are raised, otherwise 0.
		/// </summary>
		public float CalculateWeaponEffectiveness(Weapon weapon)
		{
			switch (weapon.category)
			{
				case Weapon.Category.Decoy: return _decoyEffectiveness[(int)_category];
				case Weapon.Category.Laser: return _laserEffectiveness[(int)_category];
				case Weapon.Category.LightLaser: return _lightLaserEffectiveness[(int)_category];
				case Weapon.Category.MediumLaser: return _mediumLaserEffectiveness[(int)_category];
				case Weapon.Category.HeavyLaser: return _heavyLaserEffectiveness[(int)_category];
				case Weapon.Category.Missile: return _missileEffectiveness[(int)_category];
				case Weapon.Category.Torpedo: return _torpedoEffectiveness[(int)_category];
				case Weapon.Category.AntiShield: return (ShieldsRaised ? _torpedoEffectiveness[(int)_category] : 0.0f);
				case Weapon.Category.Mine: return _mineEffectiveness[(int)_category];
				default: return 0f;
			}
		}

		public virtual void Update(GameTime gameTime)
		{
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			GameInfo info = GameMain.Instance.Info;

			int i;
			// Behaviors update in list order, and one returning true stops the rest for this
			// frame.
			for (i = 0; i < _behaviors.Count; i++)
				if (_behaviors[i].Update(gameTime))
					break;

			// Behaviors that finished are removed backwards so the indices stay valid.
			for (i = _behaviors.Count - 1; i >= 0; i--)
				if (_behaviors[i].Terminate)
					_behaviors.RemoveAt(i);

			// update the parent relative position
			UpdatePositionRelativeToParent();

			// process the command
			Vector3 acceleration = Vector3.Zero;
			float angularAcceleration = 0f;
			// A command returning true is finished. It is cleared before the behaviors are told,
			// so they can assign a new one.
			if ((_command != null) && (_command.Execute(this, gameTime, ref acceleration, ref angularAcceleration)))
			{
				Command oldCommand = _command;
				_command = null;
				for (i = 0; i < _behaviors.Count; i++)
					_behaviors[i].OnCommandComplete(oldCommand);
			}

			// limit thrust if afterburners are running
			float entityThrust = Thrust;
			// While the afterburner is on, the command's acceleration is replaced by full thrust
			// along the facing, scaled by 1 plus the afterburner.
			if (_afterburner > 0f)
				acceleration = Direction * (1f + _afterburner) * entityThrust * InvMass;

			// power the engines
			float energyPerSecond = 0f;
			foreach (var e in _engines)
				if (e.state != Engine.State.Destroyed)
					energyPerSecond += e.energyConsumption;
			// Engine energy scales with the magnitude of the requested acceleration, so coasting
			// costs nothing.
			float energyConsumed = energyPerSecond * elapsedTime * acceleration.Length();
			if (info.GameControlsSimple)
				energyConsumed *= GameConstants.EngineEnergyConsumptionMultiplier_Simple;
			if (energyConsumed > 0
&& _currentEnergy.X < energyConsumed
			)
			{
				// With too little engine energy, acceleration falls with the square of the
				// available fraction. For example, 2 available out of 4 needed leaves a quarter of
				// the acceleration.
				float adjust = _currentEnergy.X / energyConsumed;
				acceleration *= (adjust * adjust);
			}
			_currentEnergy.X = Math.Max(0f, _currentEnergy.X - energyConsumed);

			// apply thrust
			float currentThrust = Vector3.Dot(acceleration, Direction);
			bool applyingThrust = (currentThrust > 1f);
			// Forward acceleration above 1 counts as firing. Intensity is that acceleration times
			// mass over total thrust, so 1.0 means full engine thrust.
			float currentPlumeIntensity = (applyingThrust ? currentThrust * Mass / entityThrust : 0f);

			foreach (var e in _engines)
			{
				if (e.state != Engine.State.Destroyed)
				{
					e.state = (applyingThrust ? Engine.State.Firing : Engine.State.Idle);
					e.plumeIntensity = currentPlumeIntensity;
				}
			}

			// easy mode increases acceleration
			if (info.GameControlsSimple)
			{
				acceleration *= GameConstants.AccelerationMultiplier_Simple;
				angularAcceleration *= GameConstants.AngularAccelerationMultiplier_Simple;
			}

			// update angular position
			_angularVel += elapsedTime * angularAcceleration;
			_angularPos += elapsedTime * _angularVel;
			_angularPos = Helpers.NormalizeAngleZeroToTwoPi(_angularPos);

			// update rotation quaternion for rolling animation
			Quaternion rq = Quaternion.CreateFromAxisAngle(Vector3.UnitX, _rollFactor * _angularVel);
			// Each frame moves 5% of the way toward the roll that matches the current turn rate,
			// which smooths the banking.
			_rotate = Quaternion.Lerp(_rotate, rq, 0.05f);

			// update position
			Vector3 oldPos = _position;
			_velocity += elapsedTime * acceleration;
			_position += elapsedTime * _velocity;

			// limit, simple=stop, advanced=thrust only
			_velocity *= (info.GameControlsSimple ? GameConstants.VelocityDamp_Simple : GameConstants.VelocityDamp_Advanced);
			_angularVel *= (info.GameControlsSimple ? GameConstants.AngularVelocityDamp_Simple : GameConstants.AngularVelocityDamp_Advanced);

			_fixup *= GameConstants.FixupDamp;
			_angularFixup *= GameConstants.AngularFixupDamp;

			// If any value became NaN, motion is reset and the entity stays where it was before
			// this frame.
			if (Helpers.IsNaN(_fixup) || Helpers.IsNaN(_velocity) || Helpers.IsNaN(_position))
			{
				_fixup = Vector3.Zero;
				_velocity = Vector3.Zero;
				_position = oldPos;
			}

			// mark the transform dirty only after changing position
			_transformsDirty = true;

			foreach (var w in _weapons)
			{
				if (w.state != Weapon.State.Disabled && w.state != Weapon.State.Destroyed)
				{
					// update angle to target
					float desiredAngle = w.arcCenter;
					Entity target = WeaponTarget(w);
					HardPoint subtarget = WeaponSubTarget(w);
					if (target != null)
					{
						Vector3 pos = Vector3.Transform(w.position, Transform);
						Vector3 tpos = ((subtarget != null) ? Vector3.Transform(subtarget.position, target.Transform) : target.Position);

						float angleToTargetGame = Helpers.AngleToTarget(pos, tpos);
						// The bearing to the target is taken relative to the arc center in world
						// yaw and wrapped to -pi..pi. It is then clamped to plus or minus
						// arcRange, so the weapon never turns outside its arc.
						float angleToTargetRelative = Helpers.NormalizeAngleNegativePiToPi(angleToTargetGame - (w.arcCenter + _angularPos));
						float angleToTarget = MathHelper.Clamp(angleToTargetRelative, -w.arcRange, w.arcRange);
						desiredAngle = angleToTarget + w.arcCenter;

						if (w.state == Weapon.State.Firing)
						{
							float dist = Vector3.Distance(pos, tpos);
							
							// apply damage
							float d = w.damage * elapsedTime;

							// beam closer to maximum range weakens
							float decay = 1.00f - (0.50f * dist / w.range);

							// Beam damage goes through DoDamage with 0.9 accuracy, so 90% of what
							// gets past the shields is aimed at the subtarget.
							target.DoDamage(this, subtarget, 0.9f, DamageType.BeamWeapon, d * decay);

							// update player stats if target has stats (is a player)
							if ((target.Player != null) && (target.Player.Stats != null))
							{
								target.Player.Stats.laserDamage += d * decay;
								target.Player.Stats.possibleLaserDamage += d;
							}

							// consume weapon energy
							energyConsumed = w.energyConsumption * elapsedTime;
							_currentEnergy.Z = Math.Max(0f, _currentEnergy.Z - energyConsumed);
						}
					}

					// adbjust angle to desired
					w.angle = Helpers.AdjustWithRate(w.angle, desiredAngle, w.turnRate * elapsedTime);

					if ((w.target != null) && w.target.Terminate)
						w.target = null;
				}
			}

			foreach (var l in _links)
			{
				if (l.target != null && l.targetLink != null)
				{
					Vector3 pos = Vector3.Transform(l.position, Transform);
					Vector3 tpos = Vector3.Transform(l.targetLink.position, l.target.Transform);
					float angleToTargetGame = Helpers.AngleToTarget(pos, tpos);
					// The link angle is stored relative to this entity's yaw, to match how
					// GetLinkLine rotates the emitter offset.
					l.angle = angleToTargetGame - _angularPos;
				}
				if (l.target != null && l.target.Terminate)
				{
					l.target = null;
					l.targetLink = null;
				}
			}

			// check targets
			if (_target != null && _target.Terminate)
			{
				_target = null;
				_subtarget = null;
			}
			else if (_subtarget != null && _subtarget.Terminate)
			{
				// A destroyed subtarget that was one of the target's default targets is replaced
				// by the next live default target. Otherwise the subtarget is dropped.
				_subtarget = (_target.HardPointDefaultTargets.Contains(_subtarget) ? _target.GetHardPointDefaultTarget() : null);
			}

			// check leader
			while (_leader != null && _leader.Terminate)
			{
				_leader = _leader.Leader;
			}

			// update energy levels
			if (_maxEnergy > 0f)
				AdjustEnergyLevels(elapsedTime);

			// update history
			PurgeHistory();
		}

		/// <summary>
		/// Damage is absorbed in order: shield energy while shields are raised, then hpTarget, then
		/// hull. Anti-shield damage stops after the shields. Example: 30 shield energy and 50
		/// damage leave 20; at 0.9 accuracy a hardpoint with 10 hit points is destroyed, and the
		/// hull takes the other 10.
		/// </summary>
		public void DoDamage(Entity source, HardPoint hpTarget, float hpAccuracy, DamageType damageType, float damage)
		{
			bool isAntiShield = (damageType == Entity.DamageType.AntiShieldWeapon);
			float d = damage;
			float damagedShields = 0f;
			float damagedEntity = 0f;
			float damagedHardpoint = 0f;
			int hardpointsDestroyed = 0;

			// Terminated entities ignore damage and send no notifications.
			if (Terminate)
				return;

			// apply damage to shields
			if (ShieldsRaised)
			{
				if (_currentEnergy.Y < d)
				{
					// shields completely depleted
					damagedShields += _currentEnergy.Y;
					d -= _currentEnergy.Y;
					_currentEnergy.Y = 0f;
					foreach (var s in _shields)
						s.rechargeTime = Math.Max(((isAntiShield) ? 10f : 2f), s.rechargeTime);
				}
				else
				{
					// shields remain
					damagedShields += d;
					_currentEnergy.Y -= d;
					d = 0f;
				}
			}

			if (!isAntiShield)
			{
				// The hardpoint must belong to this entity. A hardpoint of another entity is
				// ignored and all the damage goes to the hull.
				if (hpTarget != null && HardPoints.Contains(hpTarget))
				{
					// distribute damage to hardpoint
					float allocatedDamage = d * hpAccuracy;
					// A destroyed hardpoint absorbs only its remaining hit points. The rest of its
					// allocation continues to the hull.
					if (hpTarget.currentHitPoints < allocatedDamage)
					{
						// destroy the hardpoint
						hardpointsDestroyed++;
						damagedHardpoint += hpTarget.currentHitPoints;
						d -= hpTarget.currentHitPoints;
						hpTarget.currentHitPoints = 0f;
					}
					else
					{
						// damage the hardpoint
						damagedHardpoint += allocatedDamage;
						hpTarget.currentHitPoints -= allocatedDamage;
						d -= allocatedDamage;
					}
				}

				// apply remainder to entity
				if (_currentHitPoints < d)
				{
					// entity destroyed
					damagedEntity += _currentHitPoints;
					_currentHitPoints = 0f;
				}
				else
				{
					// hit surface but no penetration
					damagedEntity += d;
					_currentHitPoints -= d;
				}
			}
			// notify behaviors
			foreach (var b in _behaviors)
				b.OnDamage(source, damageType, damage);

			// notify event sink
			if (_eventSink != null)
				_eventSink.EntityDamageEvent(this, source, damageType, damagedShields, damagedEntity, damagedHardpoint, hardpointsDestroyed);
		}

		#endregion
	}
}
