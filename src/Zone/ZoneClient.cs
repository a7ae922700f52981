/*
 * Keeps the client's copy of one game zone: the host's updates arrive through the Process methods,
 * which patch a local list of entities and players, and Update and Draw then animate that list,
 * render it and draw the HUD each frame. Input flows the other way: HandleInput, called from
 * Update, turns keyboard and gamepad state into targeting, trigger, energy, movement and
 * afterburner packets for the host. It also writes several of those values straight onto the
 * player's entity, so the screen reacts before the host answers. _entities must stay in ascending
 * Id order, because every id lookup is a binary search. Destroyed medium and large ships move to a
 * second list, where Update plays out their fall. LoadContent must run before Reset, Update or
 * Draw, since those use the particle systems, renderers and starfield it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System.Text;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.ParticleSystems;
using TelnoVel.Lotus.BloomPostprocess;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Entities are created with this object as their event sink (see ProcessAddEntity), which is
    /// how EntityDamageEvent reaches it.
    /// </summary>
    public class ZoneClient : IDisposable, IEntityEventSink
    {
        /// <summary>
        /// Fields get their values from their initializers; the graphics and particle objects are
        /// created later, by LoadContent.
        /// </summary>
        public ZoneClient()
        {
        }


        // reset

        public void Reset()
        {
            // Returns the zone to an idle, empty state between scenarios. The starfield and the
            // four particle systems must already exist, so this only works after LoadContent. The
            // view sphere goes back to the origin at full radius, and the looping engine sound is
            // stopped but kept for reuse.
            _entities.Clear();
            _entitiesToTerminate.Clear();
            _playerShip = null;
            _playerShipLastMoveTime = 0.0f;
            _playerShipLastEnergyDistTime = 0.0f;
            _playerShipEnergyDistDirty = false;
            _playerTeam = 0;
            _state = ZoneState.Idle;
            _log.Clear();
            _view = new BoundingSphere(Vector3.Zero, GameConstants.MaxViewRadius);
            _starfield.Reset(Vector2.Zero, true);
            _explosionParticles.Reset();
            _engineParticles.Reset();
            _sparkleParticles.Reset();
            _smokeParticles.Reset();

            if (_engineSound != null)
            {
                _engineSound.Stop();
            }
        }

        // xna functions

        public void LoadContent()
        {
            // Creates every renderer, particle system, the bloom pass and the starfield;
            // UnloadContent undoes this. The engine sound instance is not made here but on demand
            // by PlayEngineSound.
            _entityRenderer = new EntityRenderer();
            _beamRenderer = new BeamRenderer();
            _explosionParticles = new ExplosionParticleSystem();
            _engineParticles = new EngineParticleSystem();
            _sparkleParticles = new SparkleParticleSystem();
            _smokeParticles = new SmokeParticleSystem();
            _bloomComponent = new BloomComponent();
            _starfield = new Starfield(Vector2.Zero);
        }

        public void UnloadContent()
        {
            // Each object is disposed and its field set to null, so a second call, such as Dispose
            // after UnloadContent, passes over what is already gone. The engine sound is included
            // because PlayEngineSound may have created it.
            if (_explosionParticles != null) { _explosionParticles.Dispose(); _explosionParticles = null; }
            if (_engineParticles != null) { _engineParticles.Dispose(); _engineParticles = null; }
            if (_sparkleParticles != null) { _sparkleParticles.Dispose(); _sparkleParticles = null; }
            if (_smokeParticles != null) { _smokeParticles.Dispose(); _smokeParticles = null; }
            if (_bloomComponent != null) { _bloomComponent.Dispose(); _bloomComponent = null; }
            if (_entityRenderer != null) { _entityRenderer.Dispose(); _entityRenderer = null; }
            if (_beamRenderer != null) { _beamRenderer.Dispose(); _beamRenderer = null; }
            if (_engineSound != null) { _engineSound.Dispose(); _engineSound = null; }
        }

        public void Dispose()
        {
            // Disposal is only unloading content; the entity, player and log lists are left as
            // they are.
            UnloadContent();
        }

        // server callbacks

        public ZoneState State
        {
            // Changes only when the host sends a state through ProcessUpdateState, or on Reset;
            // NextState never sets it.
            get { return _state; }
        }

        public void NextState()
        {
            // Reports to the host the state this client is in. The local _state is not touched
            // here and only changes when ProcessUpdateState receives the host's answer.
            ZoneServerNextStatePacket packet = new ZoneServerNextStatePacket();

            packet.state = _state;

            SendPacketToServer(packet);
        }

        public ZonePlayerStats PlayerStats
        {
            // Null until ProcessPlayerStats has run.
            get { return _playerStats; }
        }

        public ExplosionParticleSystem ExplosionParticles
        {
            // The same instances are advanced in Update and drawn in DrawParticles; they are null
            // before LoadContent and after UnloadContent.
            get { return _explosionParticles; }
        }

        public EngineParticleSystem EngineParticles
        {
            get { return _engineParticles; }
        }

        public SparkleParticleSystem SparkleParticles
        {
            get { return _sparkleParticles; }
        }

        public SmokeParticleSystem SmokeParticles
        {
            get { return _smokeParticles; }
        }

        /// <summary>
        /// Drives the single looping engine sound from a level where 1 is full. Levels above 1 are
        /// capped, the result is scaled by the sound effects volume setting, and zero or less stops
        /// the loop. Example: level 1.4 with a setting of 0.5 plays at volume 0.5. The instance is
        /// created on first use and reused. Any exception thrown while loading or playing is
        /// swallowed, so the caller's frame carries on without sound.
        /// </summary>
        public void PlayEngineSound(float volume)
        {
            try
            {
                if (volume > 0.0f)
                {
                    float volumeActual = Math.Min(volume, 1.0f) * GameMain.Instance.Info.volumeSoundEffects;
                    if (_engineSound == null)
                    {
                        SoundEffect snd = GameMain.Instance.Assets.GetSound("engine_loop");
                        _engineSound = snd.CreateInstance();
                        _engineSound.IsLooped = true;
                    }
                    _engineSound.Volume = volumeActual;
                    // Checking the state first keeps repeated per-frame calls from starting the
                    // instance again while only the volume changes.
                    if (_engineSound.State != SoundState.Playing)
                    {
                        _engineSound.Play();
                    }
                }
                else if (_engineSound != null)
                {
                    _engineSound.Stop();
                }
            }
            catch
            {
            }
        }

        //
        // utility
        //

        public Entity FindEntityWithId(int id)
        {
            // Binary search over _entities, which therefore has to be sorted by ascending Id.
            // Entries are appended in ProcessAddEntity and removed with List.Remove, which keeps
            // the order, so lookups stay correct as long as new ids arrive larger than existing
            // ones. Negative ids, which packets use as -1 for none, return null without searching.
            // Example: ids [2, 5, 9], looking for 9: i=1 holds 5, which is less, so lo=2; i=2 then
            // matches.
            if (id >= 0)
            {
                int lo = 0;
                int hi = _entities.Count - 1;
                while (lo <= hi)
                {
                    int i = (lo + hi) / 2;
                    Entity tempEntity = _entities[i];
                    if (tempEntity.Id == id)
                    {
                        // found it
                        return tempEntity;
                    }
                    else if (tempEntity.Id > id)
                    {
                        hi = i - 1;
                    }
                    else
                    {
                        lo = i + 1;
                    }
                }
            }
            return null;
        }

        //
        // network senders
        //

        private void SendPacketToServer(NetworkPacket packet)
        {
            // Every outgoing packet of this class passes through here and goes to the session
            // host.
            GameMain.Instance.Network.SendToHost(packet);
        }

        private void SendSetTargetPacket()
        {
            // Requires _playerShip to be set. Target and sub-target go out as ids, with -1 for
            // none. The sub-target is sent as its index in the target's HardPoints list, the same
            // index that ProcessUpdateTarget and ProcessAddEntity use to resolve it back. A
            // sub-target without a target is sent as -1.
            ZoneServerSetTargetPacket packet = new ZoneServerSetTargetPacket();
            packet.entityId = _playerShip.Id;
            packet.targetEntityId = (_playerShip.Target != null) ? _playerShip.Target.Id : -1;
            packet.subTargetId = (_playerShip.Target != null && _playerShip.SubTarget != null) ? _playerShip.Target.HardPoints.IndexOf(_playerShip.SubTarget) : -1;
            SendPacketToServer(packet);
        }

        private void SendCommand(int entityId, Command cmd)
        {
            // HandleInput assigns the same command object to the local entity right after sending,
            // so the next frame compares against what was last sent.
            ZoneServerCommandPacket packet = new ZoneServerCommandPacket();
            packet.entityId = entityId;
            packet.command = cmd;
            SendPacketToServer(packet);
        }

        public ZonePlayer FindPlayerById(byte playerId)
        {
            // Linear search that returns the first player with the id, or null when none matches.
            foreach (ZonePlayer player in _players)
            {
                if (player.Id == playerId)
                {
                    return player;
                }
            }
            return null;
        }

        public bool IsLocalPlayer(ZonePlayer player)
        {
            // In single player every non-null player counts as local. Otherwise a player is local
            // when one of this machine's gamers in the network session has the same id. Outside
            // single player and any session, nothing is local. The result decides vibration and
            // which entity becomes _playerShip.
            if (player == null)
            {
                return false;
            }
            if (GameMain.Instance.Info.IsSinglePlayer)
            {
                return true;
            }
            if (GameMain.Instance.Network.IsInSession)
            {
                foreach (LocalNetworkGamer localGamer in GameMain.Instance.Network.Session.LocalGamers)
                {
                    if (localGamer.Id == player.Id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //
        // network receivers
        //

        public void ProcessAddPlayer(byte playerId, string playerName, int playerTeamId)
        {
            // Appends without checking for an existing id; with a duplicate, FindPlayerById keeps
            // returning the earlier entry.
            ZonePlayer player = new ZonePlayer();
            player.Id = playerId;
            player.Name = playerName;
            player.TeamId = playerTeamId;
            _players.Add(player);
        }

        public void ProcessRemovePlayer(byte playerId)
        {
            // Removes only the first player with that id; unknown ids are ignored. Entities keep
            // whatever Player reference they had.
            for (int i = 0; i < _players.Count; i++)
            {
                ZonePlayer player = _players[i];
                if (player.Id == playerId)
                {
                    _players.RemoveAt(i);
                    break;
                }
            }
        }

        public void ProcessAddEntity(int entityId, string entityType, Vector3 position, Vector3 velocity, float angularPos, float angularVel, Command command, float afterburner, int targetEntityId, int subTargetId, int ownerEntityId, int team)
        {
            // Two entries with one id would break the id lookup, so a duplicate throws instead of
            // being added.
            if (FindEntityWithId(entityId) != null)
            {
                throw new Exception("duplicate entity id");
            }
            // Target, sub-target and owner are resolved from ids immediately, so they link only to
            // entities that already exist on this client; -1 gives null. The sub-target id indexes
            // the target's HardPoints.
            Entity entity = Entity.Create(entityId, team, entityType, this);
            entity.Target = FindEntityWithId(targetEntityId);
            entity.SubTarget = (entity.Target != null && subTargetId != -1) ? entity.Target.HardPoints[subTargetId] : null;
            entity.Owner = FindEntityWithId(ownerEntityId);
            // Appending keeps _entities in id order only while the host sends entities in
            // ascending id order.
            _entities.Add(entity);
            // Position and motion are applied by ProcessUpdateEntity, which also adds a smoothing
            // fixup from the entity's starting position. The two lines after it zero that fixup,
            // so a new entity appears exactly where the host placed it instead of sliding in.
            ProcessUpdateEntity(entityId, position, velocity, angularPos, angularVel, command, afterburner);
            entity.Fixup = Vector3.Zero;
            entity.AngularFixup = 0.0f;

            // Feedback is chosen by name before category, so a decoy gets the decoy sound even if
            // its category were missile or torpedo.
            if (entity.Name.StartsWith("decoy"))
            {
                // play flare sound
                GameMain.Instance.Assets.PlaySound("decoy");
            }
            else if (entity.Category == Entity.CategoryEnum.Missile || entity.Category == Entity.CategoryEnum.Torpedo)
            {
                // play missile launch sound
                GameMain.Instance.Assets.PlaySound("missile_launch");
            }
            else if (entity.Name.StartsWith("lotusbee"))
            {
                // spawn some sparkles
                GameMain.Instance.Assets.PlaySound("decoy");
                // A "lotusbee" spawn reuses the decoy sound and bursts 25 sparkles that move with
                // the new entity.
                for (int i = 0; i < 25; i++)
                {
                    _sparkleParticles.AddParticle(position, velocity);
                }
            }
        }

        public void ProcessUpdateEntity(int entityId, Vector3 position, Vector3 velocity, float angularPos, float angularVel, Command command, float afterburner)
        {
            // Host updates arrive at discrete times, so instead of snapping, the gap between the
            // old and new state is added into Fixup and AngularFixup, which rendering
            // (TransformWithFixup, the reticles) adds back on top of Position. Example: the entity
            // is at x=100 and the update says x=104, so Fixup gains -4 and position plus fixup is
            // still 100 right after the update. The angle difference is normalized into -pi..pi,
            // so crossing the 0/2pi seam adds a small correction instead of nearly a full turn.
            // Unknown ids are ignored.
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // adjust fixup so the object seamlessly transitions to its new position
                entity.Fixup += entity.Position - position;
                entity.AngularFixup += Helpers.NormalizeAngleNegativePiToPi(entity.AngularPos - angularPos);
                // update state
                entity.Position = position;
                entity.Velocity = velocity;
                entity.AngularPos = angularPos;
                entity.AngularVel = angularVel;
                // Command and afterburner are overwritten for every entity, the player's ship
                // included, so values set locally by HandleInput give way to whatever the host
                // last sent.
                entity.Command = command;
                entity.Afterburner = afterburner;
            }
        }

        public void ProcessEntityCollision(int entityId, Vector3 position, Vector3 velocity, float angularPos, float angularVel, int entityId2, Vector3 position2, Vector3 velocity2, float angularPos2, float angularVel2, Vector3 collidePoint, float collideDamage)
        {
            // Applies the host's state after a collision to both entities, with the same fixup
            // smoothing as ProcessUpdateEntity. Either id may be unknown; then only the other side
            // is updated. Each known entity takes collideDamage with the other as the source, so
            // both lose the same amount. Zero damage still produces sparkles, the impact sound
            // and, when either ship is flown locally, a vibration.
            Entity entity = FindEntityWithId(entityId);
            Entity entity2 = FindEntityWithId(entityId2);
            if (entity != null)
            {
                // adjust fixup so the object seamlessly transitions to its new position
                entity.Fixup += entity.Position - position;
                entity.AngularFixup += Helpers.NormalizeAngleNegativePiToPi(entity.AngularPos - angularPos);
                // update state
                entity.Position = position;
                entity.Velocity = velocity;
                entity.AngularPos = angularPos;
                entity.AngularVel = angularVel;
                if (collideDamage > 0.0f)
                {
                    entity.DoDamage(entity2, null, 0.0f, Entity.DamageType.Collision, collideDamage);
                }
            }
            if (entity2 != null)
            {
                // adjust fixup so the object seamlessly transitions to its new position
                entity2.Fixup += entity2.Position - position2;
                entity2.AngularFixup += Helpers.NormalizeAngleNegativePiToPi(entity2.AngularPos - angularPos2);
                // update state
                entity2.Position = position2;
                entity2.Velocity = velocity2;
                entity2.AngularPos = angularPos2;
                entity2.AngularVel = angularVel2;
                if (collideDamage > 0.0f)
                {
                    entity2.DoDamage(entity, null, 0.0f, Entity.DamageType.Collision, collideDamage);
                }
            }
            // create sparkles
            for (int i = 0; i < 5; i++)
            {
                _sparkleParticles.AddParticle(collidePoint, Vector3.Zero);
            }
            // play an impact sound
            GameMain.Instance.Assets.PlaySound("collide");
            // The rumble plays if either party of the collision is a local player's ship.
            if ((entity != null && IsLocalPlayer(entity.Player)) || (entity2 != null && IsLocalPlayer(entity2.Player)))
            {
                GameMain.Instance.Vibrate.Play(0.5f, 1.0f, 1.0f);
            }
        }

        public void ProcessTerminateHardpoint(Entity entity, Entity.HardPoint hardpoint)
        {
            // Places a big explosion at a hardpoint. Its model-space position is carried into
            // world space by the entity's transform (without fixup), and the particles inherit the
            // ship's velocity, so the burst travels with it. It is called when a shield, engine or
            // weapon changes to Destroyed.
            Vector3 pos = Vector3.Transform(hardpoint.position, entity.Transform);
            Vector3 vel = entity.Velocity;
            for (int i = 0; i < GameConstants.BigExplosionParticles; i++)
            {
                _explosionParticles.AddParticle(pos, vel);
            }
        }

        public void ProcessTerminateEntity(int entityId)
        {
            // Removes an entity the host destroyed, with the effect chosen by its Explosion kind.
            // Medium and Large burst, play the ship explosion and move to _entitiesToTerminate for
            // the falling animation in Update; Small bursts with fewer particles; Emp turns into
            // sparkles; any other kind disappears without an effect. In every case the entity
            // leaves _entities, so id lookups, targeting, the radar and the map stop seeing it.
            // Unknown ids are ignored.
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                if (entity.Explosion == Entity.ExplosionEnum.Medium || entity.Explosion == Entity.ExplosionEnum.Large)
                {
                    // spawn some massive explosions
                    for (int i = 0; i < GameConstants.BigExplosionParticles; i++)
                    {
                        _explosionParticles.AddParticle(entity.Position, entity.Velocity);
                    }

                    // play an explosion sound
                    GameMain.Instance.Assets.PlaySound("explosion_ship");

                    // spiral and explode the death of the ship
                    _entitiesToTerminate.Add(entity);
                }
                else if (entity.Explosion == Entity.ExplosionEnum.Small)
                {
                    // spawn some less massive explosions
                    for (int i = 0; i < GameConstants.SmallExplosionParticles; i++)
                    {
                        _explosionParticles.AddParticle(entity.Position, entity.Velocity);
                    }

                    // play an anti-climactic explosion type sound
                    GameMain.Instance.Assets.PlaySound("explosion_missile");
                }
                else if (entity.Explosion == Entity.ExplosionEnum.Emp)
                {
                    // anti-climactic explode into sparkles
                    for (int i = 0; i < GameConstants.BigExplosionParticles; i++)
                    {
                        _sparkleParticles.AddParticle(entity.Position, entity.Velocity);
                    }

                    // play an anti-climactic explosion type sound
                    GameMain.Instance.Assets.PlaySound("explosion_missile");
                }

                // vibrate if local player
                if (IsLocalPlayer(entity.Player))
                {
                    GameMain.Instance.Vibrate.Play(1.0f, 1.0f, 1.0f);
                }

                // cleanup game entity
                entity.Terminate = true;
                // List.Remove keeps the remaining order, so the binary search in FindEntityWithId
                // stays valid.
                _entities.Remove(entity);
            }
        }

        public void ProcessAssignEntityToPlayer(byte playerId, int entityId)
        {
            // Links a player and an entity in both directions. EntityId is recorded even when the
            // entity has not arrived yet, but then entity.Player is not set. For a local player,
            // _playerShip takes the looked-up entity, which may be null. _playerTeam is updated
            // only when the entity exists, so team colors keep the previous team until then. An
            // unknown player id does nothing.
            ZonePlayer player = FindPlayerById(playerId);
            if (player != null)
            {
                player.EntityId = entityId;
                Entity entity = FindEntityWithId(entityId);
                if (entity != null) entity.Player = player;
                if (IsLocalPlayer(player))
                {
                    _playerShip = entity;
                    if (entity != null) _playerTeam = entity.Team;
                }
            }
        }

        /// <summary>
        /// Sounds and hardpoint explosions fire only when the state actually changes, so repeated
        /// packets with the same state stay silent. The recharge time is copied on every packet.
        /// </summary>
        public void ProcessUpdateShield(int entityId, int shieldId, Entity.Shield.State shieldState, float shieldRechargeTime)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                Entity.Shield shield = entity.Shields[shieldId];
                if (shield != null)
                {
                    if (shieldState != shield.state)
                    {
                        if (shieldState == Entity.Shield.State.Raised)
                        {
                            GameMain.Instance.Assets.PlaySound("shield_raised");
                        }
                        else if (shieldState == Entity.Shield.State.Lowered)
                        {
                            GameMain.Instance.Assets.PlaySound("shield_lowered");
                        }
                        else if (shieldState == Entity.Shield.State.Destroyed)
                        {
                            ProcessTerminateHardpoint(entity, shield);
                        }
                        shield.state = shieldState;
                    }
                    shield.rechargeTime = shieldRechargeTime;
                }
            }
        }

        public void ProcessUpdateEngine(int entityId, int engineId, Entity.Engine.State engineState)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // Same pattern as shields, but without sounds; only the change to Destroyed
                // produces an effect.
                Entity.Engine engine = entity.Engines[engineId];
                if (engine != null && engineState != engine.state)
                {
                    if (engineState == Entity.Engine.State.Destroyed)
                    {
                        ProcessTerminateHardpoint(entity, engine);
                    }
                    engine.state = engineState;
                }
            }
        }

        public void ProcessUpdateWeapon(int entityId, int weaponId, int weaponTargetId, Entity.Weapon.State weaponState, float weaponReloadTime, int weaponAmmo, int weaponEmitterIndex)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // Reload time is kept only while the host reports Reloading and is zeroed
                // otherwise, so the HUD reload bar, which DrawHud counts down between packets,
                // disappears once the state changes. Ammo, emitter index and the weapon's own
                // target are taken from every packet; a target id of -1 clears the target.
                Entity.Weapon weapon = entity.Weapons[weaponId];
                if (weapon != null)
                {
                    weapon.currentReloadTime = (weaponState == Entity.Weapon.State.Reloading) ? weaponReloadTime : 0.0f;
                    weapon.currentAmmo = weaponAmmo;
                    weapon.emitterIndex = weaponEmitterIndex;
                    weapon.target = FindEntityWithId(weaponTargetId);
                    if (weaponState != weapon.state)
                    {
                        // On the change to Firing, the hit sound depends on whether the target's
                        // shields are raised.
                        if (weaponState == Entity.Weapon.State.Firing)
                        {
                            Entity weaponTarget = entity.WeaponTarget(weapon);
                            if (weaponTarget != null)
                            {
                                if (weaponTarget.ShieldsRaised)
                                {
                                    GameMain.Instance.Assets.PlaySound("laser_hit_shields");
                                }
                                else
                                {
                                    GameMain.Instance.Assets.PlaySound("laser_hit_ship");
                                }
                            }
                        }
                        else if (weaponState == Entity.Weapon.State.Destroyed)
                        {
                            ProcessTerminateHardpoint(entity, weapon);
                        }
                        weapon.state = weaponState;
                    }
                }
            }
        }

        public void ProcessUpdateTarget(int entityId, int targetEntityId, int subTargetId, bool targetLock)
        {
            // Mirror of SendSetTargetPacket: subTargetId is an index into the new target's
            // HardPoints, -1 for none. For the player's ship this replaces any selection made in
            // HandleInput with the host's value.
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                entity.Target = FindEntityWithId(targetEntityId);
                entity.SubTarget = (entity.Target != null && subTargetId != -1) ? entity.Target.HardPoints[subTargetId] : null;
                entity.TargetLocked = targetLock;
            }
        }

        public void ProcessUpdateLink(int entityId, int linkId, int targetEntityId, int targetLinkId)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // linkId and targetLinkId index the two entities' Links lists. A missing target
                // clears both fields on this side. Update and DrawLinks act on a link only when
                // both target and targetLink are set.
                Entity.Link link = entity.Links[linkId];
                if (link != null)
                {
                    link.target = FindEntityWithId(targetEntityId);
                    link.targetLink = (link.target != null) ? link.target.Links[targetLinkId] : null;
                }
            }
        }

        public void ProcessUpdateParent(int entityId, int parentEntityId, Vector3 parentRelativePos)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // A parent id of -1 or an unknown id clears Parent. Parented entities are left off
                // the radar and out of smart targeting.
                entity.Parent = FindEntityWithId(parentEntityId);
                entity.ParentRelativePos = parentRelativePos;
            }
        }

        public void ProcessUpdateLeader(int entityId, int leaderEntityId)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // Leaders and followers of the player's ship within range are pulled into the
                // camera framing in Draw.
                entity.Leader = FindEntityWithId(leaderEntityId);
            }
        }

        public void ProcessUpdateLaunchLand(int entityId, int launchLandHostEntityId)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // A host id of -1 or an unknown id clears LaunchLandHost.
                entity.LaunchLandHost = FindEntityWithId(launchLandHostEntityId);
            }
        }

        public void ProcessUpdateVisible(int entityId, bool visible, bool stealth)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // Invisible entities are skipped by rendering, the radar, the map and offscreen
                // markers. Stealthy ones are still drawn, but they leave the radar and the map,
                // and can be targeted only while on screen.
                entity.Visible = visible;
                entity.Stealth = stealth;
            }
        }

        public void ProcessUpdateHardPointDefaultTargets(int entityId, List<int> hpDefaultTargets)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // The list is rebuilt from scratch on each packet; each value is an index into the
                // entity's own HardPoints.
                entity.HardPointDefaultTargets.Clear();
                foreach (int hpIndex in hpDefaultTargets)
                {
                    entity.HardPointDefaultTargets.Add(entity.HardPoints[hpIndex]);
                }
            }
        }

        public void ProcessUpdateHitPoints(int entityId, float hitPoints, List<float> hpHitPoints)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                entity.CurrentHitPoints = hitPoints;
                // Hardpoint hit points are matched to HardPoints by position, so the counts must
                // agree. On a mismatch, the overall hit points have already been stored when the
                // exception is thrown. A hardpoint left at exactly 0 is then skipped by
                // IsValidSubTarget.
                if (entity.HardPoints.Count != hpHitPoints.Count)
                {
                    throw new Exception("hardpoint count does not match in update hitpoints packet");
                }
                else
                {
                    int i = 0;
                    foreach (Entity.HardPoint hp in entity.HardPoints)
                    {
                        hp.currentHitPoints = hpHitPoints[i++];
                    }
                }
            }
        }

        public void ProcessUpdateEnergy(int entityId, Vector3 currentEnergy, Vector3 energyDistribution)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // The player's own distribution is kept locally because HandleInput changes it
                // continuously and sends it at most every 0.1 s; taking the host's copy would pull
                // the setting back to an older value between sends.
                entity.CurrentEnergy = currentEnergy;
                // do not receive player ship energy dist setting from server
                if (entity != _playerShip)
                {
                    entity.EnergyDistribution = energyDistribution;
                }
            }
        }

        public void ProcessUpdateWaypoint(int entityId, int waypointEntityId)
        {
            Entity entity = FindEntityWithId(entityId);
            if (entity != null)
            {
                // The player's waypoint drives the highlighted map marker, the offscreen arrow
                // with its distance, the landing paths and the camera framing.
                entity.Waypoint = FindEntityWithId(waypointEntityId);
            }
        }

        public void ProcessUpdateState(ZoneState state)
        {
            // Entering GameComplete hides the timer and progress header by emptying both formats,
            // which DrawLog and Update treat as nothing to show.
            _state = state;
            if (state == ZoneState.GameComplete)
            {
                _timerFormat = string.Empty;
                _progressFormat = string.Empty;
            }
        }

        public void ProcessPlayerStats(ZonePlayerStats stats)
        {
            // Adds one scenario's results to the campaign or the skirmish totals, depending on the
            // current game mode, and saves storage at once. Each call adds again, so the same
            // stats received twice would count the scenario twice.
            _playerStats = stats;
            GameInfo info = GameMain.Instance.Info;
            GameStats gameStats = info.IsCampaign ? info.campaignGameStats : info.skirmishGameStats;
            gameStats.scenariosPlayed++;
            if (stats.scenarioResult == ZonePlayerStats.ScenarioResult.Success)
            {
                gameStats.scenariosWon++;
            }
            gameStats.totalPlayTime += stats.scenarioTimeToComplete;
            gameStats.playerDeaths += stats.playerDeaths;
            gameStats.enemyShipsAiDestroyed += stats.enemyShipsAiDestroyed;
            gameStats.enemyShipsAiAssists += stats.enemyShipsAiAssists;
            gameStats.enemyShipsHumanDestroyed += stats.enemyShipsHumanDestroyed;
            gameStats.enemyShipsHumanAssists += stats.enemyShipsHumanAssists;
            // save mission stats
            GameMain.Instance.Storage.Save();
        }

        public void ProcessLogMessage(string message, string param, int entityId)
        {
            // Builds a log line from a string-table key, filling {0} with param when one is given.
            // Messages last 20 s. Lines tied to an entity are chatter, drawn in italics with a
            // speech bubble near the speaker. Older messages from the same entity get entityId -1,
            // so only the newest keeps the bubble and the camera interest, while their text stays
            // in the list. A voice clip is queued when the key has one.
            LogMessage logMessage = new LogMessage();

            if (!string.IsNullOrEmpty(param))
            {
                logMessage.message = string.Format(GameMain.Instance.Strings.Get(message), param);
            }
            else
            {
                logMessage.message = GameMain.Instance.Strings.Get(message);
            }
            logMessage.timeRemaining = 20.0f;
            logMessage.entityId = entityId;
            logMessage.chatter = entityId != -1;
            if (entityId != -1)
            {
                // remove old messages from the same entity id
                foreach (LogMessage tempLogMessage in _log)
                {
                    if (tempLogMessage.entityId == entityId)
                    {
                        tempLogMessage.entityId = -1;
                    }
                }
            }
            _log.Add(logMessage);

            // voice
            if (GameMain.Instance.Strings.HasVoice(message))
            {
                GameMain.Instance.Voice.QueueVoice(message);
            }
        }

        /// <summary>
        /// Starts a countdown header. The format comes from the string table and receives minutes,
        /// seconds and tenths in DrawLog; Update counts it down to 0. A timer takes precedence over
        /// any progress header.
        /// </summary>
        public void ProcessShowTimer(string format, float seconds)
        {
            _timerFormat = GameMain.Instance.Strings.Get(format);
            _timerSeconds = seconds;
        }

        /// <summary>
        /// The progress format receives remaining and total; it is shown only while no timer format
        /// is set.
        /// </summary>
        public void ProcessShowProgress(string format, int remaining, int total)
        {
            _progressFormat = GameMain.Instance.Strings.Get(format);
            _progressRemaining = remaining;
            _progressTotal = total;
        }

        //
        // world <---> screen
        //

        private bool ScreenToWorldXZ(int screenX, int screenY, ref Vector3 world)
        {
            // Turns a screen pixel into the point under it on the y=0 plane. The pixel is
            // unprojected at depth 0 and at depth 1 to get a ray through the scene, and that ray
            // is intersected with the plane. It returns false and leaves world unchanged when the
            // ray does not meet the plane, for example when it runs parallel to it.
            GraphicsDevice graphicsDevice = GameMain.Instance.GraphicsDevice;

            Vector3 nearSource = new Vector3(screenX, screenY, 0.0f);
            Vector3 farSource = new Vector3(screenX, screenY, 1.0f);

            Vector3 nearPoint = graphicsDevice.Viewport.Unproject(nearSource, _camera.MatProj, _camera.MatView, Matrix.Identity);
            Vector3 farPoint = graphicsDevice.Viewport.Unproject(farSource, _camera.MatProj, _camera.MatView, Matrix.Identity);

            Vector3 direction = farPoint - nearPoint;
            direction.Normalize();

            Ray ray = new Ray(nearPoint, direction);

            // Create a new plane representing the xz plane.
            Plane plane = new Plane(0.0f, 1.0f, 0.0f, 0.0f);

            // Obtain the intersection distance from the source of the ray
            // to the surface of the plane.
            float? distance = ray.Intersects(plane);

            if (distance != null)
            {
                // Using the distance of the ray, calculate a 3d point that is the intersection of the ray with the plane.
                world = ray.Position + ray.Direction * distance.Value;

                return true;
            }

            return false;
        }

        //
        // entity circles
        //

        private bool IsInRange(Entity target, float dist)
        {
            // Distance from the player's ship on the XZ plane only, with height ignored, compared
            // in squares to avoid a square root. Example: dx 30 and dz 40 against dist 50 is not
            // in range, because 2500 < 2500 fails. Needs _playerShip to be set.
            float deltaX = _playerShip.Position.X - target.Position.X;
            float deltaZ = _playerShip.Position.Z - target.Position.Z;
            return (deltaX * deltaX + deltaZ * deltaZ) < (dist * dist);
        }

        private bool IsInView(Entity target)
        {
            // True when any part of the entity's transformed bounds lies inside the camera
            // frustum, meaning it is at least partly on screen.
            return _camera.Frustum.Contains(target.TransformedBounds) != ContainmentType.Disjoint;
        }

        private float SmartTargetPriority(Entity target)
        {
            // Scores an entity from 0 (not a smart target) up to 1. It qualifies when it passes
            // the All filter, belongs to a real team (Team >= 0) other than the player's, has no
            // parent, and either has no owner or is aiming at the player's side. The parent of the
            // player's waypoint qualifies regardless. Capitals and platforms always score 1. Other
            // scores scale with closeness: distPriority is 1 at the player's position and 0 at
            // radar radius and beyond.
            bool defValid = IsValidTarget(target, TargetFilter.All);
            defValid &= target.Team >= 0 && target.Team != _playerTeam &&
                (target.Owner == null || (target.Target != null && target.Target.Team == _playerTeam)) &&
                target.Parent == null;
            defValid |= (_playerShip.Waypoint != null && _playerShip.Waypoint.Parent == target);
            if (!defValid)
            {
                // fail fast?
                return 0.0f;
            }
            if (target.Category == Entity.CategoryEnum.Capital || target.Category == Entity.CategoryEnum.Platform)
            {
                // always show capitals and platforms
                return 1.0f;
            }

            // otherwise calculate a combined distance / playerShipTarget score
            float distPriority = 1.0f - MathHelper.Clamp(_playerShip.DistanceToEntity(target) / GameConstants.RadarRadius, 0.0f, 1.0f);
            // Fighters and bombers score between 0.5 and 1, so they outrank owned entities and
            // everything else at the same distance. Example at half radar radius: a fighter scores
            // 0.75, an owned entity targeting the player 0.4, anything else 0.25.
            if (target.Category == Entity.CategoryEnum.Fighter || target.Category == Entity.CategoryEnum.Bomber)
            {
                return 0.5f + 0.5f * distPriority;
            }
            if (target.Owner != null && target.Target == _playerShip)
            {
                return 0.8f * distPriority;
            }
            return 0.5f * distPriority;
        }

        /// <summary>
        /// Rescores every entity, storing the result in entity.Priority, keeps the positive ones
        /// sorted highest first, then drops everything past MaxSmartTargets. The Smart filter and
        /// the auto-targeting in HandleInput both read this trimmed list, so smart cycling reaches
        /// only the top few.
        /// </summary>
        private void UpdateSmartTargets()
        {
            _smartTargets.Clear();
            foreach (Entity entity in _entities)
            {
                entity.Priority = SmartTargetPriority(entity);
                if (entity.Priority > 0.0f)
                {
                    _smartTargets.Add(entity);
                }
            }
            _smartTargets.Sort(delegate(Entity e1, Entity e2)
            {
                // Descending order. Equal priorities compare as 0, and List.Sort is not stable, so
                // ties can come out in any order.
                if (e1.Priority > e2.Priority) return -1;
                else if (e2.Priority > e1.Priority) return 1;
                else return 0;
            });
            if (_smartTargets.Count > GameConstants.MaxSmartTargets)
            {
                _smartTargets.RemoveRange(GameConstants.MaxSmartTargets, _smartTargets.Count - GameConstants.MaxSmartTargets);
            }
        }

        /// <summary>
        /// All admits any targetable entity in radar range or on screen; Smart narrows that to
        /// _smartTargets; Waypoints admits only entities whose name starts with "waypoint".
        /// </summary>
        private enum TargetFilter
        {
            All,
            Smart,
            Waypoints,
        }

        /// <summary>
        /// Null, the player's own ship and planets are never valid. With the Waypoints filter only
        /// waypoint-named entities pass. Otherwise an entity must be in radar range and not
        /// stealthy, or be on screen whatever its stealth, and must not be a waypoint, circle,
        /// decoy or asteroid. The Smart filter also requires membership in _smartTargets, which
        /// must already be up to date.
        /// </summary>
        private bool IsValidTarget(Entity target, TargetFilter filter)
        {
            // check for null and passed target
            bool targetValid = target != null && target != _playerShip;
            
            // don't switch to planets
            targetValid = targetValid && target.Category != Entity.CategoryEnum.Planet;

            // on smart targets use only entities within radar range or in view range
            if (targetValid)
            {
                if (filter == TargetFilter.Waypoints)
                {
                    targetValid &= target.Name.StartsWith("waypoint");
                }
                else
                {
                    // && binds tighter than ||, so stealth blocks only the radar-range half; a
                    // stealthy entity on screen still passes.
                    targetValid &= (IsInRange(target, GameConstants.RadarRadius) && !target.Stealth || IsInView(target))
                        && !target.Name.StartsWith("waypoint")
                        && !target.Name.StartsWith("circle")
                        && !target.Name.StartsWith("decoy")
                        && !target.Name.StartsWith("asteroid");
                    if (targetValid && filter == TargetFilter.Smart)
                    {
                        targetValid = _smartTargets.Contains(target);
                    }
                }
            }
            return targetValid;
        }

        /// <summary>
        /// Direction for stepping through the entity list or a target's hardpoints.
        /// </summary>
        private enum TargetDir
        {
            Next,
            Prev
        }

        private Entity GetNextTarget(Entity prevTarget, TargetDir dir, TargetFilter filter)
        {
            // Steps through _entities in list order, from the previous target to the next entry
            // that passes the filter. Without a usable previous target, the start is the last
            // entry for Next and the first for Prev.
            int incr = (dir == TargetDir.Next) ? 1 : -1;
            // An empty list, or one holding only the player's ship, has nothing to step to.
            if (_entities.Count == 0 || (_entities.Count == 1 && _entities[0] == _playerShip))
            {
                // no entities...
                return null;
            }
            if (filter == TargetFilter.Smart)
            {
                UpdateSmartTargets();
            }
            // A previous target that has since left the list, for example by being destroyed, is
            // treated as no previous target.
            if (prevTarget != null && !_entities.Contains(prevTarget))
            {
                prevTarget = null;
            }
            int startIndex = (dir == TargetDir.Next) ? _entities.Count - 1 : 0;
            if (prevTarget != null)
            {
                startIndex = _entities.IndexOf(prevTarget);
            }
            else
            {
                // When the scan returns to its start without a match, the previous target is kept
                // if it is still valid, otherwise null comes back; the entry at startIndex is
                // considered only through that fallback.
                prevTarget = _entities[startIndex];        // prevTarget will be the last hit
            }
            int index = Helpers.Wrap(startIndex + incr, _entities.Count);
            while (!IsValidTarget(_entities[index], filter))
            {
                index = Helpers.Wrap(index + incr, _entities.Count);
                if (index == startIndex)
                {
                    // end of array
                    if (IsValidTarget(prevTarget, filter))
                    {
                        return prevTarget;
                    }
                    return null;
                }
            }
            return _entities[index];
        }

        //
        // target
        //

        // determines if subTarget is viable
        private bool IsValidSubTarget(Entity.HardPoint subTarget)
        {
            // A hardpoint at exactly zero hit points counts as gone; any other value, including a
            // negative one, stays selectable.
            return (subTarget != null && subTarget.currentHitPoints != 0.0f);
        }

        // changes subtarget of the target based
        private Entity.HardPoint GetNextSubTarget(Entity target, Entity.HardPoint prevSubTarget, TargetDir dir)
        {
            // Same walk as GetNextTarget, but over the target's HardPoints, skipping those at zero
            // hit points. A null target or a target without hardpoints gives null.
            if (target == null)
            {
                return null;
            }

            int incr = (dir == TargetDir.Next) ? 1 : -1;

            List<Entity.HardPoint> subTargets = target.HardPoints;

            if (subTargets.Count == 0)
            {
                // no entities...
                return null;
            }

            if (prevSubTarget != null && !subTargets.Contains(prevSubTarget))
            {
                prevSubTarget = null;
            }
            int startIndex = (dir == TargetDir.Next) ? subTargets.Count - 1 : 0;
            if (prevSubTarget != null)
            {
                startIndex = subTargets.IndexOf(prevSubTarget);
            }
            else
            {
                prevSubTarget = subTargets[startIndex];        // prevSubTarget will be the last hit
            }
            int index = Helpers.Wrap(startIndex + incr, subTargets.Count);
            while (!IsValidSubTarget(subTargets[index]))
            {
                index = Helpers.Wrap(index + incr, subTargets.Count);
                if (index == startIndex)
                {
                    // end of array
                    if (IsValidSubTarget(prevSubTarget))
                    {
                        return prevSubTarget;
                    }
                    return null;
                }
            }
            return subTargets[index];
        }

        //
        // player control
        //

        private bool OnKeyPressed(KeyboardState keyState, Keys key)
        {
            // Edge detection: true only on the frame the key goes down, compared against
            // _keyState, which holds the state saved at the end of the previous HandleInput. The
            // Released and Button helpers work the same way for the opposite edge and for the
            // gamepad.
            return keyState.IsKeyDown(key) && _keyState.IsKeyUp(key);
        }

        private bool OnKeyReleased(KeyboardState keyState, Keys key)
        {
            return keyState.IsKeyUp(key) && _keyState.IsKeyDown(key);
        }

        private bool OnButtonPressed(GamePadState gamepadState, Buttons btn)
        {
            return gamepadState.IsButtonDown(btn) && _gamepadState.IsButtonUp(btn);
        }

        private bool OnButtonReleased(GamePadState gamepadState, Buttons btn)
        {
            return gamepadState.IsButtonUp(btn) && _gamepadState.IsButtonDown(btn);
        }

        private void HandleInput(GameTime gameTime)
        {
            // There is nothing to control until the host has assigned a local ship.
            if (_playerShip == null)
            {
                return;
            }

            // While paused or outside GamePlay, empty states replace polling, so every key and
            // button reads as up. The rest of the method still runs: held triggers are released, a
            // raw move that is still moving is sent as zero, and the empty states are stored, so a
            // key already held when input returns registers as a fresh press.
            bool ignoreInput = GameMain.Instance.IsPaused || _state != ZoneState.GamePlay;

            float timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            float timeTotal = (float)gameTime.TotalGameTime.TotalSeconds;

            // poll input
            KeyboardState keyState = (!ignoreInput) ? Keyboard.GetState() : new KeyboardState();
            // Only the active player's gamepad is read.
            GamePadState gamepadState = (!ignoreInput) ? GamePad.GetState(GameMain.Instance.ActivePlayer) : new GamePadState();
            bool shiftKeyDown = keyState.IsKeyDown(Keys.LeftShift) || keyState.IsKeyDown(Keys.RightShift);
            
            // cache source values
            Entity origTarget = _playerShip.Target;
            Entity.HardPoint origSubTarget = _playerShip.SubTarget;

            // target selection
            if (OnKeyPressed(keyState, Keys.R) || OnButtonPressed(gamepadState, Buttons.DPadRight))
            {
                _playerShip.Target = GetNextTarget(_playerShip.Target, TargetDir.Next, TargetFilter.All);
                _playerShip.SubTarget = null;
            }
            else if (OnKeyPressed(keyState, Keys.T) || OnButtonPressed(gamepadState, Buttons.RightShoulder))
            {
                _playerShip.Target = (shiftKeyDown) ? null : GetNextTarget(_playerShip.Target, TargetDir.Next, TargetFilter.Smart);
                _playerShip.SubTarget = (_playerShip.Target != null) ? _playerShip.Target.GetHardPointDefaultTarget() : null;
            }
            else if (OnButtonPressed(gamepadState, Buttons.DPadLeft))
            {
                _playerShip.Target = GetNextTarget(_playerShip.Target, TargetDir.Prev, TargetFilter.All);
                _playerShip.SubTarget = null;
            }
            else if (OnButtonPressed(gamepadState, Buttons.LeftShoulder))
            {
                _playerShip.Target = GetNextTarget(_playerShip.Target, TargetDir.Prev, TargetFilter.Smart);
                _playerShip.SubTarget = (_playerShip.Target != null) ? _playerShip.Target.GetHardPointDefaultTarget() : null;
            }
            else if (OnKeyPressed(keyState, Keys.S) || OnButtonPressed(gamepadState, Buttons.DPadUp))
            {
                _playerShip.SubTarget = (shiftKeyDown) ? null : GetNextSubTarget(_playerShip.Target, _playerShip.SubTarget, TargetDir.Next);
            }
            else if (OnButtonPressed(gamepadState, Buttons.DPadDown))
            {
                // shiftKeyDown comes from the keyboard, so Shift held on the keyboard also turns a
                // gamepad sub-target press into a clear.
                _playerShip.SubTarget = (shiftKeyDown) ? null : GetNextSubTarget(_playerShip.Target, _playerShip.SubTarget, TargetDir.Prev);
            }

            // deselect out of range target as subtargets out of range are meaningless
            if (_playerShip.Target != null && !_playerShip.Target.Name.StartsWith("waypoint") && !IsInRange(_playerShip.Target, GameConstants.RadarRadius))
            {
                _playerShip.Target = null;
                _playerShip.SubTarget = null;
            }

            // send set target command if anything changed
            if (origTarget != _playerShip.Target || origSubTarget != _playerShip.SubTarget)
            {
                SendSetTargetPacket();
            }

            // detect weapon trigger change
            bool pullTriggerPrimary = keyState.IsKeyDown(Keys.Space) || gamepadState.IsButtonDown(Buttons.RightTrigger);
            bool pullTriggerA = keyState.IsKeyDown(Keys.A) || gamepadState.IsButtonDown(Buttons.A);
            bool pullTriggerB = keyState.IsKeyDown(Keys.B) || gamepadState.IsButtonDown(Buttons.B);
            bool pullTriggerX = keyState.IsKeyDown(Keys.X) || gamepadState.IsButtonDown(Buttons.X);
            bool pullTriggerY = keyState.IsKeyDown(Keys.Y) || gamepadState.IsButtonDown(Buttons.Y);
            if (pullTriggerPrimary != _playerShip.Trigger[0] || pullTriggerA != _playerShip.Trigger[1] || pullTriggerB != _playerShip.Trigger[2] || pullTriggerX != _playerShip.Trigger[3] || pullTriggerY != _playerShip.Trigger[4])
            {
                _playerShip.Trigger[0] = pullTriggerPrimary;
                _playerShip.Trigger[1] = pullTriggerA;
                _playerShip.Trigger[2] = pullTriggerB;
                _playerShip.Trigger[3] = pullTriggerX;
                _playerShip.Trigger[4] = pullTriggerY;

                // auto targeting fire at will
                if (_playerShip.Target == null)
                {
                    // look for targetable weapons being fired w/o target
                    bool targetRequired = false;
                    foreach (Entity.Weapon weapon in _playerShip.Weapons)
                    {
                        if (weapon.requireTarget && weapon.state == Entity.Weapon.State.Idle && weapon.target == null && _playerShip.Trigger[(int)weapon.trigger])
                        {
                            targetRequired = true;
                            break;
                        }
                    }
                    if (targetRequired)
                    {
                        UpdateSmartTargets();
                        foreach (Entity target in _smartTargets)
                        {
                            if (target.Category != Entity.CategoryEnum.Capital && target.Category != Entity.CategoryEnum.Platform)
                            {
                                foreach (Entity.Weapon weapon in _playerShip.Weapons)
                                {
                                    if (weapon.requireTarget && weapon.state == Entity.Weapon.State.Idle && _playerShip.Trigger[(int)weapon.trigger] && Helpers.CheckWeaponArcAndRange(_playerShip, weapon, target, null, false))
                                    {
                                        _playerShip.Target = target;
                                        break;
                                    }
                                }
                                if (_playerShip.Target != null)
                                {
                                    _playerShip.SubTarget = _playerShip.Target.GetHardPointDefaultTarget();
                                    SendSetTargetPacket();
                                    break;
                                }
                            }
                        }
                    }
                }

                // send weapon trigger change
                ZoneServerWeaponTriggerPacket packet = new ZoneServerWeaponTriggerPacket();
                packet.entityId = _playerShip.Id;
                // A new list built from the array, so the packet does not share the ship's trigger
                // array.
                packet.trigger = new List<bool>(_playerShip.Trigger);
                SendPacketToServer(packet);
            }

            // energy distribution
            Vector3 origEnergyDistribution = _playerShip.EnergyDistribution;
            // The rate is a third of the full range per second of holding; for example, holding 1
            // for 0.6 s passes 0.2 to AdjustShields. Several of these inputs can act in the same
            // frame.
            const float ENERGY_DIST_RATE = 1.0f / 3.0f;
            if (keyState.IsKeyDown(Keys.D1) || gamepadState.IsButtonDown(Buttons.RightThumbstickLeft))
            {
                _playerShip.AdjustShields(timeElapsed * ENERGY_DIST_RATE);
            }
            if (keyState.IsKeyDown(Keys.D2) || gamepadState.IsButtonDown(Buttons.RightThumbstickUp))
            {
                _playerShip.AdjustEngines(timeElapsed * ENERGY_DIST_RATE);
            }
            if (keyState.IsKeyDown(Keys.D3) || gamepadState.IsButtonDown(Buttons.RightThumbstickRight))
            {
                _playerShip.AdjustWeapons(timeElapsed * ENERGY_DIST_RATE);
            }
            if (keyState.IsKeyDown(Keys.D4) || gamepadState.IsButtonDown(Buttons.RightThumbstickDown))
            {
                _playerShip.LevelEnergyDistribution(timeElapsed * ENERGY_DIST_RATE);
            }
            if (origEnergyDistribution != _playerShip.EnergyDistribution)
            {
                _playerShipEnergyDistDirty = true;
            }
            // Distribution packets are limited to one per 0.1 s, and the dirty flag keeps a change
            // made in between so it is sent later. Example: with the last send at 5.00 and a
            // change at 5.02, the packet waits for the first frame later than 5.10 and then
            // carries the newest value.
            if (_playerShipEnergyDistDirty && _playerShipLastEnergyDistTime < timeTotal - 0.1f)
            {
                // send energy distribution change
                ZoneServerSetEnergyDistributionPacket energyDistPacket = new ZoneServerSetEnergyDistributionPacket();
                energyDistPacket.entityId = _playerShip.Id;
                energyDistPacket.energyDistribution = _playerShip.EnergyDistribution;
                SendPacketToServer(energyDistPacket);
                _playerShipLastEnergyDistTime = timeTotal;
                _playerShipEnergyDistDirty = false;
            }
            // movement commands
            if (_playerShipLastMoveTime < timeTotal - 0.1f && !(_playerShip.Command is LaunchMoveCommand) && !(_playerShip.Command is LandMoveCommand) && _playerShip.Parent == null)
            {
                // raw movement
                float thumbX = gamepadState.ThumbSticks.Left.X;
                float thumbY = gamepadState.ThumbSticks.Left.Y;
                float thrustTarget = 0.0f;
                float turnTarget = 0.0f;
                float thrust = 0.0f;
                float turn = 0.0f;
                // Raw movement is compared against the ship's current RawMoveCommand, so a packet
                // goes out only when thrust or turn changes. Arrow keys give a full ±1. In
                // TurnAndThrust mode a deflected left stick overrides them, with X negated so that
                // pushing right turns negative, like the Right key. Once a raw command is active,
                // letting go still counts as a raw move and sends 0/0.
                bool doRawMove = _playerShip.Command is RawMoveCommand;
                if (doRawMove)
                {
                    thrustTarget = (_playerShip.Command as RawMoveCommand).Thrust;
                    turnTarget = (_playerShip.Command as RawMoveCommand).Turn;
                }
                if (keyState.IsKeyDown(Keys.Up))
                {
                    thrust = 1.0f;
                    doRawMove = true;
                }
                else if (keyState.IsKeyDown(Keys.Down))
                {
                    thrust = -1.0f;
                    doRawMove = true;
                }
                if (keyState.IsKeyDown(Keys.Left))
                {
                    turn = 1.0f;
                    doRawMove = true;
                }
                else if (keyState.IsKeyDown(Keys.Right))
                {
                    turn = -1.0f;
                    doRawMove = true;
                }
                if (GameMain.Instance.Info.inputMode == InputMode.TurnAndThrust)
                {
                    if (thumbX != 0.0f)
                    {
                        turn = -thumbX;
                        doRawMove = true;
                    }
                    if (thumbY != 0.0f)
                    {
                        thrust = thumbY;
                        doRawMove = true;
                    }
                }
                if (doRawMove)
                {
                    if (turn != turnTarget || thrust != thrustTarget)
                    {
                        RawMoveCommand rawMoveCmd = new RawMoveCommand();
                        rawMoveCmd.Thrust = thrust;
                        rawMoveCmd.Turn = turn;
                        SendCommand(_playerShip.Id, rawMoveCmd);
                        _playerShip.Command = rawMoveCmd;
                        _playerShipLastMoveTime = timeTotal;
                    }
                }

                // directional movement
                float angleTarget = 0.0f;
                float thrustMagnitudeTarget = 0.0f;
                float angle = 0.0f;
                float thrustMagnitude = 0.0f;
                bool doDirectionalMove = _playerShip.Command is DirectionalMoveCommand;
                if (doDirectionalMove)
                {
                    angleTarget = (_playerShip.Command as DirectionalMoveCommand).Angle;
                    thrustMagnitudeTarget = (_playerShip.Command as DirectionalMoveCommand).Thrust;
                }
                if (GameMain.Instance.Info.inputMode == InputMode.Directional)
                {
                    if (doDirectionalMove || thumbX != 0.0f || thumbY != 0.0f)
                    {
                        angle = (float)Math.Atan2(thumbY, thumbX);
                        thrustMagnitude = Vector2.Distance(Vector2.Zero, new Vector2(thumbX, thumbY));
                        doDirectionalMove = true;
                    }
                }
                if (doDirectionalMove)
                {
                    if (angle != angleTarget || thrustMagnitude != thrustMagnitudeTarget)
                    {
                        DirectionalMoveCommand directionalMoveCommand = new DirectionalMoveCommand();
                        directionalMoveCommand.Angle = angle;
                        directionalMoveCommand.Thrust = thrustMagnitude;
                        SendCommand(_playerShip.Id, directionalMoveCommand);
                        _playerShip.Command = directionalMoveCommand;
                        _playerShipLastMoveTime = timeTotal;
                    }
                }

                // afterburner
                float afterburner = _playerShip.Afterburner;
                float afterburnerTarget = gamepadState.Triggers.Left;
                if (keyState.IsKeyDown(Keys.LeftAlt))
                {
                    afterburnerTarget = 1.0f;
                }
                if (afterburner != afterburnerTarget)
                {
                    ZoneServerAfterburnerPacket afterburnerPacket = new ZoneServerAfterburnerPacket();
                    afterburnerPacket.entityId = _playerShip.Id;
                    afterburnerPacket.afterburner = afterburnerTarget;
                    SendPacketToServer(afterburnerPacket);

                    // update state simulatanously on client and server
                    _playerShip.Afterburner = afterburnerTarget;
                }
            }

            // cache input state
            _gamepadState = gamepadState;
            _keyState = keyState;
        }

        //
        // update
        //

        public void Update(GameTime gameTime)
        {
            // Only GamePlay and GameComplete advance. In other states, entities, particles, the
            // log and the timer stay frozen.
            float timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if(_state != ZoneState.GamePlay && _state != ZoneState.GameComplete)
            {
                return;
            }

            // read user input and move the player ship
            HandleInput(gameTime);

            // update all the simulation entities
            foreach (Entity entity in _entities)
            {
                entity.Update(gameTime);

                // add engine particles
                foreach (Entity.Engine engine in entity.Engines)
                {
                    if (engine.state == Entity.Engine.State.Firing)
                    {
                        // Engine plume: the loop emits one particle per whole unit of the count,
                        // plus one more with a chance equal to the fraction left. The count is
                        // max(1, plumeScale/2) times plumeIntensity; for example, scale 4 and
                        // intensity 0.75 give 1.5, so one particle always and a second half the
                        // time. Particles are spread across the nozzle on a line tilted by
                        // plumeRotation in model space, moved to world space with the fixup so
                        // they leave the drawn ship, and sent backwards at up to 50 units/s
                        // relative to the ship.
                        float shipThrust = 50.0f * Math.Min(1.0f, engine.plumeIntensity);
                        for (float i = Math.Max(1.0f, 0.5f * engine.plumeScale) * engine.plumeIntensity; i > 1.0f || (float)_random.NextDouble() < i; i--)
                        {
                            Vector3 pos = engine.position;
                            float ptclMod = engine.plumeScale * (2.0f * (float)_random.NextDouble() - 1.0f);
                            pos.Z += (float)Math.Cos(-engine.plumeRotation) * ptclMod;
                            pos.Y += (float)Math.Sin(-engine.plumeRotation) * ptclMod;
                            _engineParticles.AddParticle(Vector3.Transform(pos, entity.TransformWithFixup), entity.Velocity - entity.Direction * shipThrust);
                        }
                    }
                }

                // terminated hardpoint smoke
                foreach (Entity.HardPoint hp in entity.HardPoints)
                {
                    // Each hardpoint marked Terminate gives off fire and smoke on about a quarter
                    // of frames.
                    if (hp.Terminate && _random.NextDouble() < 0.25)
                    {
                        Vector3 pos = Vector3.Transform(hp.position, entity.TransformWithFixup);
                        _engineParticles.AddParticle(pos, entity.Velocity);
                        _smokeParticles.AddParticle(pos, entity.Velocity);
                    }
                }

                // process links
                foreach (Entity.Link link in entity.Links)
                {
                    // Each linked pair is handled once, by the end with the lower id, and only
                    // when both ends are connected. Every other colliding entity that is moving or
                    // turning is tested segment by segment against its hull outline, or its shield
                    // outline when shields are raised. Each crossing adds a sparkle, and an entity
                    // crossed at least once takes LotusLinkDamage per second, scaled by this
                    // frame's time. Stationary entities are not tested.
                    if (link.target != null && entity.Id < link.target.Id && link.targetLink != null)
                    {
                        Line linkLine = entity.GetLinkLine(link);
                        foreach (Entity target in _entities)
                        {
                            bool inCollision = false;
                            if (target != entity && target != link.target && target.Collide)
                            {
                                if (target.Velocity.X != 0.0f || target.Velocity.Z != 0.0f || target.AngularVel != 0.0f)
                                {
                                    foreach (EntityBounds bounds in target.EntityBounds)
                                    {
                                        if (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Hull ||
                                            (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Shields && target.ShieldsRaised))
                                        {
                                            List<Line> lines = bounds.GetTransformedLines(target.TransformNoRotate);
                                            foreach (Line line in lines)
                                            {
                                                float t, u;
                                                if (Line.Intersect(linkLine, line, out t, out u))
                                                {
                                                    inCollision = true;
                                                    _sparkleParticles.AddParticle(linkLine.At(t), Vector3.Zero);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (inCollision)
                            {
                                target.DoDamage(entity, null, 0.0f, Entity.DamageType.BeamWeapon, GameConstants.LotusLinkDamage * timeElapsed);
                            }
                        }
                    }
                }

                // decoy sparkles
                if (entity.Name.StartsWith("decoy"))
                {
                    // Decoys trail one sparkle per frame.
                    _sparkleParticles.AddParticle(entity.Position, entity.Velocity);
                }
            }

            // simulate entities destruction
            for (int i = 0; i < _entitiesToTerminate.Count; i++)
            {
                // Falling death animation for entities moved here by ProcessTerminateEntity.
                // Medium ships sink at 75 units/s on top of their velocity, spin and tumble, flare
                // on about 10% of frames, and end with a big burst below y = -125. Large ships
                // sink at 50 units/s while their motion damps, blow a random hardpoint on about 5%
                // of frames, and end below y = -250 with a burst at every hardpoint. RemoveAt(i--)
                // keeps the loop on the entry that slid into the removed slot.
                Entity entity = _entitiesToTerminate[i];
                if (entity.Explosion != Entity.ExplosionEnum.Large)
                {
                    entity.Position += timeElapsed * (entity.Velocity + new Vector3(0.0f, -75.0f, 0.0f));
                    entity.AngularPos += timeElapsed * (entity.AngularVel - 0.5f);
                    entity.Rotate *= Quaternion.CreateFromAxisAngle(Vector3.UnitX, timeElapsed * 1.0f)
                        * Quaternion.CreateFromAxisAngle(Vector3.UnitZ, timeElapsed * 0.5f);
                    if (_random.NextDouble() < 0.1)
                    {
                        for (int j = 0; j < GameConstants.SmallExplosionParticles; j++)
                        {
                            _explosionParticles.AddParticle(entity.Position, entity.Velocity);
                        }
                    }
                    if (entity.Position.Y < -125.0f)
                    {
                        for (int j = 0; j < GameConstants.BigExplosionParticles; j++)
                        {
                            _explosionParticles.AddParticle(entity.Position, entity.Velocity);
                        }
                        GameMain.Instance.Assets.PlaySound("explosion_ship");
                        _entitiesToTerminate.RemoveAt(i--);
                    }
                }
                else
                {
                    entity.Position += timeElapsed * (entity.Velocity + new Vector3(0.0f, -50.0f, 0.0f));
                    entity.AngularPos += timeElapsed * (entity.AngularVel - 0.05f);
                    // Damping is applied per frame, so it depends on frame rate: at 60 frames a
                    // second, velocity drops to about 74% after one second (0.995^60).
                    entity.Velocity *= 0.995f;
                    entity.AngularVel *= 0.98f;
                    entity.Rotate *= Quaternion.CreateFromAxisAngle(Vector3.UnitX, timeElapsed * 0.1f);
                    if (_random.NextDouble() < 0.05)
                    {
                        if (entity.HardPoints.Count > 0)
                        {
                            int explodeHPIndex = _random.Next(entity.HardPoints.Count);
                            for (int j = 0; j < GameConstants.BigExplosionParticles; j++)
                            {
                                _explosionParticles.AddParticle(Vector3.Transform(entity.HardPoints[explodeHPIndex].position, entity.Transform), entity.Velocity);
                            }
                        }
                        GameMain.Instance.Assets.PlaySound("explosion_ship");
                    }
                    if (entity.Position.Y < -250.0f)
                    {
                        int hardPointCount = entity.HardPoints.Count;
                        // The loop visits each hardpoint BigExplosionParticles times through j %
                        // count; with no hardpoints it runs zero times, so the modulo never
                        // divides by zero.
                        for (int j = 0; j < GameConstants.BigExplosionParticles * hardPointCount; j++)
                        {
                            _explosionParticles.AddParticle(Vector3.Transform(entity.HardPoints[j % hardPointCount].position, entity.Transform), entity.Velocity);
                        }
                        GameMain.Instance.Assets.PlaySound("explosion_ship");
                        _entitiesToTerminate.RemoveAt(i--);
                    }
                }
            }

            // update particle systems
            _explosionParticles.Update(gameTime);
            _engineParticles.Update(gameTime);
            _sparkleParticles.Update(gameTime);
            _smokeParticles.Update(gameTime);

            // play engine sound
            if (_playerShip != null)
            {
                // The engine sound level is the average of the capped intensities of the player's
                // firing engines; for example, two engines at 0.4 and 1.5 give (0.4 + 1.0) / 2 =
                // 0.7. With none firing the level is 0, which stops the loop.
                float totalPlumeIntensity = 0.0f;
                int count = 0;
                foreach (Entity.Engine engine in _playerShip.Engines)
                {
                    if (engine.state == Entity.Engine.State.Firing)
                    {
                        totalPlumeIntensity += Math.Min(1.0f, engine.plumeIntensity);
                        count++;
                    }
                }
                if (count > 0)
                {
                    totalPlumeIntensity /= count;
                }
                PlayEngineSound(totalPlumeIntensity);
            }

            // update log
            for (int i = _log.Count - 1; i >= 0; i--)
            {
                _log[i].timeRemaining -= timeElapsed;
                if (_log[i].timeRemaining < 0)
                {
                    _log.RemoveAt(i);
                }
            }
            if (!string.IsNullOrEmpty(_timerFormat))
            {
                // The countdown stops at 0 and stays shown until the format is cleared.
                _timerSeconds -= timeElapsed;
                if (_timerSeconds < 0.0f)
                {
                    _timerSeconds = 0.0f;
                }
            }
        }

        public void EntityDamageEvent(Entity damagedEntity, Entity sourceEntity, Entity.DamageType damageType, float damageToShields, float damageToHull, float damageToHardpoints, int hardpointsDestroyed)
        {
            // Callback from entities: the local player's ship gets a short, light rumble for beam
            // damage; other damage types and other ships cause nothing here.
            if (IsLocalPlayer(damagedEntity.Player))
            {
                if (damageType == Entity.DamageType.BeamWeapon)
                {
                    GameMain.Instance.Vibrate.Play(0.1f, 0.0f, 0.5f);
                }
            }
        }

        //
        // draw
        //

        public void PreDraw(GameTime gameTime)
        {
            // Regenerates the diagram of every live entity before Draw; DrawHud later shows the
            // diagrams of the player's ship and target. Dying entities in _entitiesToTerminate are
            // not included.
            foreach (Entity entity in _entities)
            {
                _entityRenderer.GenerateEntityDiagram(entity);
            }
        }

        public void Draw(GameTime gameTime)
        {
            // Idle draws nothing.
            if (_state == ZoneState.Idle)
            {
                return;
            }

            // frame the player ship and its points of interest
            if (_playerShip != null)
            {
                // Framing starts from a sphere around the ship, at least MinViewRadius or the
                // ship's own radius, raised to at least the ship's speed in units and capped at
                // MaxViewRadius.
                if (_state == ZoneState.GamePlay || _state == ZoneState.GameComplete)
                {
                    BoundingSphere targetView = new BoundingSphere(_playerShip.Position, Math.Max(GameConstants.MinViewRadius, _playerShip.Bounds.Radius));
                    targetView.Radius = MathHelper.Clamp(targetView.Radius, _playerShip.Velocity.Length() * 1.0f, GameConstants.MaxViewRadius);

                    // Points of interest are the target, dying ships nearby (any distance for
                    // capitals and platforms), the leader and followers within 0.75 of
                    // MaxViewRadius, the waypoint within MaxViewRadius, and log speakers within
                    // 1.5 of it.
                    _entityPointsOfInterest.Clear();
                    if (_playerShip.Target != null)
                    {
                        _entityPointsOfInterest.Add(_playerShip.Target);
                    }
                    foreach (Entity entity in _entitiesToTerminate)
                    {
                        if (entity.Category == Entity.CategoryEnum.Capital || entity.Category == Entity.CategoryEnum.Platform || Vector3.Distance(_playerShip.Position, entity.Position) < GameConstants.MaxViewRadius)
                        {
                            _entityPointsOfInterest.Add(entity);
                        }
                    }
                    if (_playerShip.Leader != null && Vector3.Distance(_playerShip.Position, _playerShip.Leader.Position) < 0.75f * GameConstants.MaxViewRadius)
                    {
                        _entityPointsOfInterest.Add(_playerShip.Leader);
                    }
                    foreach (Entity entity in _entities)
                    {
                        if (entity.Leader == _playerShip && Vector3.Distance(_playerShip.Position, entity.Position) < 0.75f * GameConstants.MaxViewRadius)
                        {
                            _entityPointsOfInterest.Add(entity);
                        }
                    }
                    if (_playerShip.Waypoint != null && Vector3.Distance(_playerShip.Position, _playerShip.Waypoint.Position) < GameConstants.MaxViewRadius)
                    {
                        _entityPointsOfInterest.Add(_playerShip.Waypoint);
                    }
                    foreach (LogMessage logMessage in _log)
                    {
                        if (logMessage.entityId >= 0)
                        {
                            Entity speaker = FindEntityWithId(logMessage.entityId);
                            if (speaker != null && Vector3.Distance(_playerShip.Position, speaker.Position) < 1.5f * GameConstants.MaxViewRadius)
                            {
                                _entityPointsOfInterest.Add(speaker);
                            }
                        }
                    }
                    foreach (Entity entity in _entityPointsOfInterest)
                    {
                        // Each point is merged into the sphere. When that pushes the radius past
                        // MaxViewRadius, the centre moves toward the player's ship by the excess
                        // and the radius is capped, so the cut falls mainly on the far side, away
                        // from the player.
                        targetView = BoundingSphere.CreateMerged(targetView, new BoundingSphere(entity.Position, entity.Bounds.Radius));
                        if (targetView.Radius > GameConstants.MaxViewRadius)
                        {
                            targetView.Center += (targetView.Radius - GameConstants.MaxViewRadius) * Vector3.Normalize(_playerShip.Position - entity.Position);
                            targetView.Radius = GameConstants.MaxViewRadius;
                        }
                    }

                    // smoothly move the view towards the target view
                    const float VIEW_SMOOTHING = 0.96f;
                    // Exponential smoothing: each frame covers 4% of the remaining distance, so a
                    // centre x of 0 heading for 100 reads 4, then 7.84. It runs per frame, so the
                    // speed depends on frame rate. Without a player's ship, or outside GamePlay
                    // and GameComplete, the view keeps its last value.
                    _view.Center = _view.Center * VIEW_SMOOTHING + targetView.Center * (1.0f - VIEW_SMOOTHING);
                    _view.Radius = _view.Radius * VIEW_SMOOTHING + targetView.Radius * (1.0f - VIEW_SMOOTHING);
                }
            }

            // Camera and particle matrices are refreshed on every frame that is not idle, before
            // anything is drawn.
            _camera.Update(_view);
            _explosionParticles.SetCamera(_camera.MatView, _camera.MatProj);
            _engineParticles.SetCamera(_camera.MatView, _camera.MatProj);
            _sparkleParticles.SetCamera(_camera.MatView, _camera.MatProj);
            _smokeParticles.SetCamera(_camera.MatView, _camera.MatProj);

            // The starfield scrolls opposite the camera's XZ position and scales with zoom: 1 at
            // MinViewRadius, larger as the view widens.
            _starfield.Draw(new Vector2(-_camera.Position.X, -_camera.Position.Z), _view.Radius / GameConstants.MinViewRadius);

            // Pre-game screens show only planets. In play, bloom runs after the 3D scene and
            // particles, and the log and HUD are drawn after it.
            if (_state == ZoneState.PreGame_Briefing || _state == ZoneState.PreGame_Story || _state == ZoneState.PreGame_Objectives)
            {
                DrawPreGameEntities(gameTime);
                if (_useBloom)
                {
                    _bloomComponent.Draw();
                }
            }
            else if (_state == ZoneState.GamePlay || _state == ZoneState.GameComplete)
            {
                DrawEntities(gameTime);
                DrawBeams();
                DrawLinks();
                DrawParticles(gameTime);
                if (_useBloom)
                {
                    _bloomComponent.Draw();
                }
                DrawLog(gameTime);
            }
            // The HUD is hidden once the game is complete, while the log stays.
            if (_state == ZoneState.GamePlay)
            {
                DrawHud(gameTime);
            }
        }

        private void DrawPreGameEntities(GameTime gameTime)
        {
            // Only planets are drawn during the briefing, story and objectives screens, with the
            // default material colors.
            _entityRenderer.SetCamera(_camera);

            EntityRenderer.EntityModel entityModel;
            foreach (Entity entity in _entities)
            {
                if (entity.Category == Entity.CategoryEnum.Planet)
                {
                    entityModel = _entityRenderer.GetEntityModel(entity.ModelName);
                    if (entityModel != null && entityModel.model != null)
                    {
                        _entityRenderer.DrawModel(gameTime, entityModel, entity.TransformWithFixup,
                                                  true, GameColors.DefaultMat0, GameColors.DefaultMat1);
                    }
                }
            }
        }

        private void DrawEntities(GameTime gameTime)
        {
            // An entity is drawn when it is visible and either marked NoClip or at least partly
            // inside the frustum. Dying entities follow the same rule and are drawn after the live
            // ones.
            _entityRenderer.SetCamera(_camera);
            foreach (Entity entity in _entities)
            {
                if (entity.Visible && (entity.NoClip || _camera.Frustum.Contains(entity.TransformedBounds) != ContainmentType.Disjoint))
                {
                    _entityRenderer.DrawEntity(gameTime, entity);
                }
            }
            foreach (Entity entity in _entitiesToTerminate)
            {
                if (entity.Visible && (entity.NoClip || _camera.Frustum.Contains(entity.TransformedBounds) != ContainmentType.Disjoint))
                {
                    _entityRenderer.DrawEntity(gameTime, entity);
                }
            }
        }

        private void DrawParticles(GameTime gameTime)
        {
            _explosionParticles.Draw(gameTime);
            _engineParticles.Draw(gameTime);
            _sparkleParticles.Draw(gameTime);
            _smokeParticles.Draw(gameTime);
        }

        private void DrawBeams()
        {
            // dynamic beam rendering
            foreach (Entity entity in _entities)
            {
                foreach (Entity.Weapon weapon in entity.Weapons)
                {
                    // Every firing weapon with a target draws one beam per emitter. The emitter
                    // offset is rotated by the weapon's angle, shifted to the weapon's mount, then
                    // carried to world space with the fixup. The beam aims at the sub-target's
                    // world position, or else the target's centre, and is cut at the nearest
                    // crossing with the target's hull outline, or the shield outline when shields
                    // are raised. t runs from 0 at the emitter to 1 at the aim point, so the
                    // smallest t wins.
                    Entity weaponTarget = entity.WeaponTarget(weapon);
                    Entity.HardPoint weaponSubTarget = entity.WeaponSubTarget(weapon);
                    if (weaponTarget != null && weapon.state == Entity.Weapon.State.Firing)
                    {
                        foreach (Vector3 emitter in weapon.emitters)
                        {
                            Vector3 emitterWorld = Vector3.Transform(emitter, Matrix.CreateRotationY(weapon.angle));
                            emitterWorld = Vector3.Transform(weapon.position + emitterWorld, entity.TransformWithFixup);
                            Line beamLine = new Line(emitterWorld, (weaponSubTarget != null) ? Vector3.Transform(weaponSubTarget.position, weaponTarget.Transform) : weaponTarget.Position);
                            float beamEndT = 1.0f;
                            foreach (EntityBounds bounds in weaponTarget.EntityBounds)
                            {
                                if (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Hull ||
                                    (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Shields &&
                                    weaponTarget.ShieldsRaised
                                    ))
                                {
                                    List<Line> lines = bounds.GetTransformedLines(weaponTarget.TransformNoRotate);
                                    foreach (Line line in lines)
                                    {
                                        float t, u;
                                        if (Line.Intersect(beamLine, line, out t, out u))
                                        {
                                            if (t < beamEndT)
                                            {
                                                beamEndT = t;
                                            }
                                        }
                                    }
                                }
                            }
                            Vector3 beamEnd = beamLine.At(beamEndT);
                            // Beams from the player's team use the friendly color. A sparkle is
                            // spawned at the impact point on every drawn frame, moving with the
                            // target.
                            _beamRenderer.Draw(emitterWorld, beamEnd, weapon.emitterScale, (entity.Team == _playerTeam) ? GameColors.LaserBeamFriendly : GameColors.LaserBeamEnemy, _camera);
                            _sparkleParticles.AddParticle(beamEnd, weaponTarget.Velocity);
                        }
                    }
                }
            }
        }

        private void DrawLinks()
        {
            foreach (Entity entity in _entities)
            {
                // dynamic lotus link rendering
                foreach (Entity.Link link in entity.Links)
                {
                    // Same lower-id rule as in Update, so each link is drawn once.
                    if (link.target != null && entity.Id < link.target.Id && link.targetLink != null)
                    {
                        Line linkLine = entity.GetLinkLine(link);
                        _beamRenderer.Draw(linkLine.p1, linkLine.p2, link.emitterScale, GameColors.LotusLinks, _camera);
                    }
                }
                // A "soccerball" entity with a target draws a yellow line to it, with both ends at
                // their drawn, fixup-adjusted positions.
                if (entity.Name.StartsWith("soccerball") && entity.Target != null)
                {
                    _beamRenderer.Draw(entity.Position + entity.Fixup, entity.Target.Position + entity.Target.Fixup, 2.0f, Color.Yellow, _camera);
                }
            }
        }

        public void DrawMap(Rectangle mapRect, bool highlightWaypoints)
        {
            SpriteBatch spriteBatch = GameMain.Instance.SpriteBatch;
            // Draws an overhead map of the live entities into mapRect, in its own sprite batch. A
            // 5-pixel frame is drawn first, and mapRect is then shrunk to the inside of it.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            // draw background
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), mapRect, GameColors.MapGridBackground);
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(mapRect.Left, mapRect.Top, mapRect.Width, 5), GameColors.MapGridLines);
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(mapRect.Left, mapRect.Bottom - 5, mapRect.Width, 5), GameColors.MapGridLines);
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(mapRect.Left, mapRect.Top + 5, 5, mapRect.Height - 10), GameColors.MapGridLines);
            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(mapRect.Right - 5, mapRect.Top + 5, 5, mapRect.Height - 10), GameColors.MapGridLines);
            mapRect.X += 5;
            mapRect.Y += 5;
            mapRect.Width -= 10;
            mapRect.Height -= 10;

            // World extent on XZ. It starts from an empty rectangle at the origin, so the origin
            // always lies inside the mapped area; each axis only grows, the left and top edges by
            // moving out and the right and bottom by widening.
            Rectangle entitySpace = new Rectangle();
            foreach (Entity entity in _entities)
            {
                int x = (int)entity.Position.X;
                int z = (int)entity.Position.Z;
                if (x < entitySpace.Left)
                {
                    entitySpace.Width += (entitySpace.Left - x);
                    entitySpace.X = x;
                }
                else if (x > entitySpace.Right)
                {
                    entitySpace.Width += (x - entitySpace.Right);
                }
                if (z < entitySpace.Top)
                {
                    entitySpace.Height += (entitySpace.Top - z);
                    entitySpace.Y = z;
                }
                else if (z > entitySpace.Bottom)
                {
                    entitySpace.Height += (z - entitySpace.Bottom);
                }
            }
            // A 250-unit margin is added on each side, then the shorter side is widened around its
            // centre so the map is square and both axes share one scale. Example: 1000 x 600
            // becomes 1000 x 1000, with Y moved up by 200.
            entitySpace.X -= 250;
            entitySpace.Y -= 250;
            entitySpace.Width += 500;
            entitySpace.Height += 500;
            if (entitySpace.Width > entitySpace.Height)
            {
                entitySpace.Y -= (entitySpace.Width - entitySpace.Height) / 2;
                entitySpace.Height = entitySpace.Width;
            }
            else if (entitySpace.Height > entitySpace.Width)
            {
                entitySpace.X -= (entitySpace.Height - entitySpace.Width) / 2;
                entitySpace.Width = entitySpace.Height;
            }

            // draw grid-marks
            {
                // Grid lines every 100 world units. Integer division truncates toward zero, so for
                // a negative edge the first line is already inside (Left -350 gives -300), while a
                // positive edge needs one more step (Left 250 gives 200, then 300). World x maps
                // to sx = mapLeft + mapWidth * (x - X) / Width, in whole pixels.
                int startX = entitySpace.Left / 100 * 100;
                if (entitySpace.Left > 0) startX += 100;
                for (int x = startX; x < entitySpace.Right; x += 100)
                {
                    int sx = mapRect.Left + ((mapRect.Width * (x - entitySpace.X)) / entitySpace.Width);
                    spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(sx, mapRect.Top, 1, mapRect.Height), GameColors.MapGridLines);
                }

                int startZ = entitySpace.Top / 100 * 100;
                if (entitySpace.Top > 0) startZ += 100;
                for (int z = startZ; z < entitySpace.Bottom; z += 100)
                {
                    int sz = mapRect.Top + ((mapRect.Height * (z - entitySpace.Y)) / entitySpace.Height);
                    spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(mapRect.Left, sz, mapRect.Width, 1), GameColors.MapGridLines);
                }
            }

            // draw entities
            EntityRenderer.EntityModel entityModel;

            int waypointCtr = 1;
            foreach (Entity entity in _entities)
            {
                if (!entity.Stealth && entity.Visible)
                {
                    // The color stays neutral for the player's ship itself, for teamless entities
                    // (Team < 0) and whenever there is no player ship; otherwise it is friendly or
                    // enemy by team.
                    Color color = GameColors.MapEntityNeutral;
                    if (_playerShip != null && entity != _playerShip && entity.Team >= 0)
                    {
                        color = (entity.Team == _playerTeam) ? GameColors.MapEntityFriendly : GameColors.MapEntityEnemy;
                    }
                    int sx = mapRect.Left + ((mapRect.Width * ((int)entity.Position.X - entitySpace.X)) / entitySpace.Width);
                    int sz = mapRect.Top + ((mapRect.Height * ((int)entity.Position.Z - entitySpace.Y)) / entitySpace.Height);
                    if (entity.Owner != null)
                    {
                        // dotted instead of map for missiles and decoys
                        spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("radar_blip"), new Rectangle(sx - 2, sz - 2, 4, 4), color);
                    }
                    else if (entity.Name.StartsWith("waypoint"))
                    {
                        SpriteFont font = GameMain.Instance.Assets.GetFont("Miramo14B");
                        // Waypoints are numbered 1, 2, ... in list order, in campaign games only;
                        // the counter advances only when a number is drawn.
                        Color colorWaypoint = (_playerShip != null && entity == _playerShip.Waypoint) || highlightWaypoints ? GameColors.MapWaypointHighlight : GameColors.MapWaypointNormal;
                        if (GameMain.Instance.Info.IsCampaign)
                        {
                            spriteBatch.DrawString(font, string.Format("{0}", waypointCtr++),
                                new Vector2(sx + 8, sz - font.LineSpacing / 2), colorWaypoint);
                        }
                        spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("waypoint"), new Rectangle(sx - 8, sz - 8, 16, 16), colorWaypoint);
                    }
                    else
                    {
                        // Other entities use their model's map sprite, drawn 25 + 0.8 * radius
                        // pixels across and rotated by pi/2 - AngularPos; an entity without a map
                        // sprite is not drawn.
                        float scale = 25.0f + 0.8f * entity.Bounds.Radius;
                        entityModel = _entityRenderer.GetEntityModel(entity.ModelName);
                        if (entityModel != null && entityModel.map != null)
                        {
                            int size = entityModel.map.Width;
                            spriteBatch.Draw(entityModel.map.GetTexture(), new Vector2(sx, sz), null, color, (float)(Math.PI / 2 - entity.AngularPos), new Vector2(size / 2, size / 2), scale / size, SpriteEffects.None, 0.0f);
                        }
                    }
                }
            }
            spriteBatch.End();
        }

        /// <summary>
        /// A reused one-character buffer for vertical text, so no new string is built per
        /// character.
        /// </summary>
        private StringBuilder _drawTextVertHelperSb = new StringBuilder(" ");

        private void DrawLog(GameTime gameTime)
        {
            Rectangle safeArea = GameMain.Instance.SafeArea;
            // Log lines stack downward from near the top left of the safe area. Their alpha is
            // min(timeRemaining, 0.8), so they are drawn at most 0.8 opaque and fade out over
            // their last 0.8 s.
            Vector2 logPos = new Vector2(safeArea.X + 36, safeArea.Y + 70);

            SpriteBatch spriteBatch = GameMain.Instance.SpriteBatch;
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            // log
            foreach (LogMessage logMessage in _log)
            {
                Color color = new Color(GameColors.LogText, Math.Min(logMessage.timeRemaining, 0.8f));
                SpriteFont font = GameMain.Instance.Assets.GetFont(logMessage.chatter ? "Miramo14BI" : "Miramo14B");
                Vector2 size = font.MeasureString(logMessage.message);
                spriteBatch.DrawString(font, logMessage.message, logPos, color);
                logPos.Y += size.Y;
                if (logMessage.entityId >= 0)
                {
                    Entity e = FindEntityWithId(logMessage.entityId);
                    if (e != null)
                    {
                        Vector2 screen = Vector2.Zero;
                        float rot = 0.0f;
                        // WorldToScreenClamp returns false when the speaker is inside the
                        // viewport, and only then is a bubble drawn, centred 30 pixels below the
                        // speaker. The wrapped text is computed once per message, at 300 pixels
                        // wide, and cached on the message.
                        if (!WorldToScreenClamp(e.Position, ref screen, ref rot))
                        {
                            font = GameMain.Instance.Assets.GetFont("Miramo12");
                            if (string.IsNullOrEmpty(logMessage.messageWordWrapped))
                            {
                                logMessage.messageWordWrapped = Helpers.WordWrap(font, logMessage.message, 300.0f);
                            }
                            size = font.MeasureString(logMessage.messageWordWrapped);
                            screen.Y += 30;
                            Vector2 sizeDiff = screen - 0.5f * size;
                            Rectangle rect = new Rectangle((int)sizeDiff.X - 10, (int)sizeDiff.Y - 10, (int)size.X + 20, (int)size.Y + 20);
                            // The bubble's alpha is a quarter of full opacity and fades over the
                            // message's last second.
                            Color colorBubble = new Color(GameColors.LogBubble, 0.25f * Math.Min(logMessage.timeRemaining, 1.0f));
                            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("chatBubble"), rect, colorBubble);
                            spriteBatch.DrawString(font, logMessage.messageWordWrapped, screen - 0.5f * size, color);
                        }
                    }
                }
            }

            spriteBatch.End();

            // header
            if (_logHeader == null)
            {
                // The header label is created on first draw and reused, keeping the position and
                // size from the safe area of that first call.
                _logHeader = new GuiText();
                _logHeader.SetPosition(safeArea.X + 36, safeArea.Y + 40);
                _logHeader.SetSize(safeArea.Width - 72, 30);
                _logHeader.TextFont = "Miramo18B";
                _logHeader.TextColor = GameColors.LogHeader;
            }

            if (!string.IsNullOrEmpty(_timerFormat))
            {
                TimeSpan time = TimeSpan.FromSeconds(_timerSeconds);
                // The timer receives minutes, seconds and tenths; for example, 75.36 s gives 1, 15
                // and 3. TimeSpan.Minutes leaves out whole hours.
                _logHeader.Text = string.Format(_timerFormat, time.Minutes, time.Seconds, time.Milliseconds / 100);

                _logHeader.Draw(gameTime, Matrix.Identity, 1.0f, safeArea);
            }

            else if (!string.IsNullOrEmpty(_progressFormat))
            {
                _logHeader.Text = string.Format(_progressFormat, _progressRemaining, _progressTotal);

                _logHeader.Draw(gameTime, Matrix.Identity, 1.0f, safeArea);
            }
        }

        //
        // draw utility
        //

        private Vector2 WorldToScreen(Vector3 world)
        {
            GraphicsDevice graphicsDevice = GameMain.Instance.GraphicsDevice;

            // Projects with the camera's matrices onto the viewport and drops the depth.
            Vector3 pt = graphicsDevice.Viewport.Project(world, _camera.MatProj, _camera.MatView, Matrix.Identity);
            return new Vector2(pt.X, pt.Y);
        }

        private bool WorldToScreenClamp(Vector3 world, ref Vector2 screen, ref float rot)
        {
            // Returns false with the plain projection when the point is inside the viewport.
            // Otherwise the point, taken relative to the viewport centre, is pulled along its line
            // toward the centre until it meets the border, first for X and then for Y, so points
            // beyond a corner also end on the border. It then returns true, with rot set from the
            // angle between the clamped and the original point. Example: in a 1280x720 viewport,
            // an offset of (1280, 100) from the centre becomes (640, 50).
            Viewport viewport = GameMain.Instance.GraphicsDevice.Viewport;
            Rectangle viewportRect = new Rectangle(viewport.X, viewport.Y, viewport.Width, viewport.Height);
            screen = WorldToScreen(world);

            // always pass-thru a point thats already in the viewport
            if (viewportRect.Contains((int)screen.X, (int)screen.Y))
            {
                return false;
            }

            int viewportHalfWidth = viewportRect.Width / 2;
            int viewportHalfHeight = viewportRect.Height / 2;

            // leave a copy of the original point
            Vector2 orig = screen;

            // transform the screen so the origin is the center of the screen
            screen.X -= (viewportHalfWidth + viewportRect.X);
            screen.Y -= (viewportHalfHeight + viewportRect.Y);

            // gross clamp code guaranteed to keep points on the viewport rect border
            if (screen.X < -viewportHalfWidth)
            {
                screen.Y = -viewportHalfWidth * screen.Y / screen.X;
                screen.X = -viewportHalfWidth;
            }
            else if (screen.X > viewportHalfWidth)
            {
                screen.Y = viewportHalfWidth * screen.Y / screen.X;
                screen.X = viewportHalfWidth;
            }
            if (screen.Y < -viewportHalfHeight)
            {
                screen.X = -viewportHalfHeight * screen.X / screen.Y;
                screen.Y = -viewportHalfHeight;
            }
            else if (screen.Y > viewportHalfHeight)
            {
                screen.X = viewportHalfHeight * screen.X / screen.Y;
                screen.Y = viewportHalfHeight;
            }

            // reverse the transform
            screen.X += (viewportHalfWidth + viewportRect.X);
            screen.Y += (viewportHalfHeight + viewportRect.Y);

            // auto-compute rotation from source point to clamped point
            rot = -Helpers.AngleToTarget(screen, orig);

            return true;
        }

        private void DrawTextHoriz(SpriteBatch spriteBatch, int x, int y, string text)
        {
            DrawTextHoriz(spriteBatch, x, y, text, Color.White);
        }

        private void DrawTextHoriz(SpriteBatch spriteBatch, int x, int y, string text, Color color)
        {
            SpriteFont font = GameMain.Instance.Assets.GetFont("Miramo14B");
            // Four black copies, offset one pixel left, right, up and down, outline the colored
            // text drawn last.
            spriteBatch.DrawString(font, text, new Vector2(x - 1, y), Color.Black);
            spriteBatch.DrawString(font, text, new Vector2(x + 1, y), Color.Black);
            spriteBatch.DrawString(font, text, new Vector2(x, y - 1), Color.Black);
            spriteBatch.DrawString(font, text, new Vector2(x, y + 1), Color.Black);
            spriteBatch.DrawString(font, text, new Vector2(x, y), color);
        }

        private void DrawTextVertHelper(SpriteBatch spriteBatch, int x, int y, int width, SpriteFont font, string text, Color color)
        {
            // Stacks the characters vertically, each centred within width and one line spacing
            // below the last.
            foreach (char c in text)
            {
                _drawTextVertHelperSb[0] = c;
                float size = font.MeasureString(_drawTextVertHelperSb).X;
                spriteBatch.DrawString(font, _drawTextVertHelperSb, new Vector2(x + ((width - size) / 2), y), color);
                y += font.LineSpacing;
            }
        }

        private void DrawTextVert(SpriteBatch spriteBatch, int x, int y, int width, string text)
        {
            DrawTextVert(spriteBatch, x, y, width, text, Color.White);
        }

        private void DrawTextVert(SpriteBatch spriteBatch, int x, int y, int width, string text, Color color)
        {
            SpriteFont font = GameMain.Instance.Assets.GetFont("Miramo14B");
            DrawTextVertHelper(spriteBatch, x - 1, y, width, font, text, Color.Black);
            DrawTextVertHelper(spriteBatch, x + 1, y, width, font, text, Color.Black);
            DrawTextVertHelper(spriteBatch, x, y - 1, width, font, text, Color.Black);
            DrawTextVertHelper(spriteBatch, x, y + 1, width, font, text, Color.Black);
            DrawTextVertHelper(spriteBatch, x, y, width, font, text, color);
        }

        private void DrawHud(GameTime gameTime)
        {
            float timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            float timeTotal = (float)gameTime.TotalGameTime.TotalSeconds;

            Viewport viewport = GameMain.Instance.GraphicsDevice.Viewport;
            Rectangle safeArea = GameMain.Instance.SafeArea;

            SpriteBatch spriteBatch = GameMain.Instance.SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            // radar
            if (_playerShip != null)
            {
                // The radar is 200 pixels square, at the top right. Offsets from the player are
                // scaled so RadarRadius maps to 100 pixels, then shifted by 100 to the radar
                // centre; an entity half the radar radius away in +X sits 50 pixels right of
                // centre. Only entities in range that are not planets, have no parent, are not
                // stealthy and are visible appear.
                const int RADAR_DIM = 200;
                int x = safeArea.Right - 20 - RADAR_DIM;
                int y = safeArea.Top + 0;
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("radar"), new Rectangle(x - 10, y - 10, RADAR_DIM + 20, RADAR_DIM + 20), GameColors.RadarBackground);
                foreach (Entity target in _entities)
                {
                    if (IsInRange(target, GameConstants.RadarRadius) && target.Category != Entity.CategoryEnum.Planet && target.Parent == null && !target.Stealth && target.Visible)
                    {
                        string texName = "radar_blip";
                        int targetX = (int)((target.Position.X - _playerShip.Position.X) * 100.0f / GameConstants.RadarRadius);
                        int targetY = (int)((target.Position.Z - _playerShip.Position.Z) * 100.0f / GameConstants.RadarRadius);
                        int targetDim = 4;
                        Color color = GameColors.RadarEntityNeutral;
                        // Owned entities get 2-pixel blips in their own colors; the player's ship
                        // and teamless entities stay neutral.
                        if (target != _playerShip && target.Team >= 0)
                        {
                            if (target.Owner == null)
                            {
                                color = (target.Team == _playerTeam) ? GameColors.RadarEntityFriendly : GameColors.RadarEntityEnemy;
                            }
                            else
                            {
                                color = (target.Team == _playerTeam) ? GameColors.RadarEntitySmallFriendly : GameColors.RadarEntitySmallEnemy;
                                targetDim = 2;
                            }
                        }
                        if (target.Name.StartsWith("soccerball"))
                        {
                            texName = "radar_flag";
                            targetDim = 8;
                        }
                        else if (target == _playerShip.Target)
                        {
                            // The current target gets a highlight square 2 pixels larger, drawn
                            // beneath its blip.
                            int targetDimExtra = targetDim + 2;
                            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("pixel_white"), new Rectangle(x + targetX + 100 - targetDimExtra / 2, y + targetY + 100 - targetDimExtra / 2, targetDimExtra, targetDimExtra), GameColors.RadarTargetHighlight);
                        }
                        spriteBatch.Draw(GameMain.Instance.Assets.GetTexture(texName), new Rectangle(x + targetX + 100 - targetDim / 2, y + targetY + 100 - targetDim / 2, targetDim, targetDim), color);
                    }
                }
            }
            // offscreen objectifiers
            if (_playerShip != null)
            {
                Texture2D arrowTex = GameMain.Instance.Assets.GetTexture("offscreen");
                Texture2D waypointTex = GameMain.Instance.Assets.GetTexture("waypoint");

                Vector2 screen = Vector2.Zero;
                float rot = 0.0f;
                int waypointCtr = 1;
                foreach (Entity target in _entities)
                {
                    // Offscreen markers cover visible entities without an owner. When the clamp
                    // reports an entity off screen, team entities in radar range that are not
                    // stealthy get an edge arrow, and the player's current waypoint gets a pulsing
                    // arrow with its distance, in km from 1000 upward.
                    if (target.Owner == null && target.Visible)
                    {
                        if (WorldToScreenClamp(target.Position, ref screen, ref rot))
                        {
                            Color color = GameColors.OffscreenEntityNeutral;
                            float scale = 1.0f;
                            bool draw = false;
                            if (target.Team >= 0)
                            {
                                if (IsInRange(target, GameConstants.RadarRadius) && !target.Stealth)
                                {
                                    draw = true;
                                    color = (target.Team == _playerTeam) ? GameColors.OffscreenEntityFriendly : GameColors.OffscreenEntityEnemy;
                                }
                            }
                            else if (target.Name.StartsWith("waypoint"))
                            {
                                // Off-screen waypoints advance the counter even when no arrow is
                                // drawn, so on-screen numbers follow list order.
                                waypointCtr++;
                                if (target == _playerShip.Waypoint)
                                {
                                    draw = true;
                                    // The scale pulses between 1.0 and 1.5 once per second. The
                                    // label sits 125 pixels back from the arrow along its
                                    // rotation; 1530 units, for example, reads as 1.5km.
                                    scale = 1.25f + 0.25f * (float)Math.Sin(timeTotal * 2.0f * Math.PI);
                                    float dist = Vector3.Distance(_playerShip.Position, _playerShip.Waypoint.Position);
                                    string waypointText = (dist >= 1000.0f) ? string.Format("waypoint\n {0:0.0}km", dist / 1000.0f) : string.Format("waypoint\n {0:0}m", dist);
                                    SpriteFont font = GameMain.Instance.Assets.GetFont("Miramo14B");
                                    Vector2 textSize = font.MeasureString(waypointText);
                                    Vector2 textPos = screen - 125.0f * new Vector2((float)Math.Cos(rot), (float)Math.Sin(rot)) - textSize / 2.0f;
                                    spriteBatch.DrawString(font, waypointText, textPos, color);
                                }
                            }
                            if (draw)
                            {
                                spriteBatch.Draw(arrowTex, screen, null,
                                                 color, rot, new Vector2(arrowTex.Width, arrowTex.Height / 2),
                                                 scale, SpriteEffects.None, 0.0f);
                            }
                        }
                        else if (target.Parent == null && target.Name.StartsWith("waypoint"))
                        {
                            // Unparented waypoints on screen get their icon, pulsing slightly when
                            // current, and a campaign number beside it.
                            SpriteFont font = GameMain.Instance.Assets.GetFont("Miramo14B");
                            Color colorWaypoint = GameColors.WaypointNormal;
                            float scaleWaypoint = 1.0f;
                            if (target == _playerShip.Waypoint)
                            {
                                colorWaypoint = GameColors.WaypointHighlight;
                                scaleWaypoint = 1.1f + 0.1f * (float)Math.Sin(timeTotal * 2.0f * Math.PI);
                            }
                            Vector2 waypointSpriteCenter = new Vector2(waypointTex.Width / 2, (waypointTex.Height - font.LineSpacing) / 2);
                            if (GameMain.Instance.Info.IsCampaign)
                            {
                                spriteBatch.DrawString(font, string.Format("{0}", waypointCtr++),
                                    screen + waypointSpriteCenter * scaleWaypoint, colorWaypoint);
                            }
                            spriteBatch.Draw(waypointTex, screen, null, colorWaypoint, 0.0f,
                                Helpers.TextureCenter(waypointTex), scaleWaypoint, SpriteEffects.None, 0.0f);
                        }
                        else if (target.Parent == null && target.Player != null && !string.IsNullOrEmpty(target.Player.Name))
                        {
                            SpriteFont font = GameMain.Instance.Assets.GetFont("Miramo12");
                            Vector2 textSize = font.MeasureString(target.Player.Name);
                            // Names of player-flown entities blink: alpha follows a 0.2 Hz sine
                            // clipped at zero, so a name shows for 2.5 s out of every 5.
                            float textAlpha = Math.Max(0.0f, (float)Math.Sin(2.0f * MathHelper.Pi * 0.2f * timeTotal));
                            spriteBatch.DrawString(font, target.Player.Name, screen - 0.5f * textSize, new Color(GameColors.EntityDisplayName, textAlpha));
                        }
                        // Runs whether or not the entity was clamped. For a waypoint with a
                        // parent, each landing point of the parent gets a bar across its slot: the
                        // slot's two ends are placed in the parent's unrotated frame and
                        // projected, and the bar texture is stretched to the on-screen gap and
                        // rotated with the parent. The current waypoint's bars pulse between
                        // normal and 10% wider.
                        if (target.Parent != null && target.Parent.LandPoints.Count >= 0 && target.Name.StartsWith("waypoint"))
                        {
                            Texture2D readyWidthTex = GameMain.Instance.Assets.GetTexture("land_path");
                            Color colorReadyWidth = (target == _playerShip.Waypoint) ? GameColors.LandingPathHighlight : GameColors.LandingPathNormal;
                            foreach (Entity.LandPoint lp in target.Parent.LandPoints)
                            {
                                float parkX = target.Parent.Bounds.Center.X - lp.dist;
                                Vector3 parkPos0 = new Vector3(parkX, 0.0f, lp.position.Z - lp.width / 2.0f);
                                Vector3 parkPos1 = new Vector3(parkX, 0.0f, lp.position.Z + lp.width / 2.0f);
                                parkPos0 = Vector3.Transform(parkPos0, target.Parent.TransformNoRotate);
                                parkPos1 = Vector3.Transform(parkPos1, target.Parent.TransformNoRotate);
                                Vector2 screenStart = WorldToScreen(parkPos0);
                                Vector2 screenEnd = WorldToScreen(parkPos1);
                                float readyWidth = Vector2.Distance(screenStart, screenEnd) / (float)readyWidthTex.Width;
                                if (target == _playerShip.Waypoint)
                                {
                                    readyWidth *= 1.05f + 0.05f * (float)Math.Sin(timeTotal * 2.0f * Math.PI);
                                }
                                Vector2 screenPos = 0.5f * (screenStart + screenEnd);
                                spriteBatch.Draw(readyWidthTex, screenPos, null,
                                                colorReadyWidth, (float)(Math.PI / 2 - target.Parent.AngularPos), new Vector2(readyWidthTex.Width / 2, 0), readyWidth,
                                                SpriteEffects.None, 0.0f);
                            }

                        }
                        else if (target.Name.StartsWith("circle"))
                        {
                            // Circles are drawn to scale: the texture is stretched to the
                            // on-screen distance between two points one diameter apart and
                            // anchored at the projection of the (-radius, -radius) corner. Radii
                            // above 100 use the large texture.
                            Texture2D circleTex = GameMain.Instance.Assets.GetTexture(target.Bounds.Radius > 100.0f ? "circle_large" : "circle");
                            Vector3 circleLo = target.Position + new Vector3(-target.Bounds.Radius, 0.0f, -target.Bounds.Radius);
                            Vector3 circleHi = target.Position + new Vector3(target.Bounds.Radius, 0.0f, -target.Bounds.Radius);
                            Vector2 screenLo = WorldToScreen(circleLo);
                            Vector2 screenHi = WorldToScreen(circleHi);
                            float circleScale = Vector2.Distance(screenLo, screenHi) / (float)circleTex.Width;
                            spriteBatch.Draw(circleTex, screenLo, null,
                                            GameColors.EntityCircle, 0.0f, Vector2.Zero, circleScale,
                                            SpriteEffects.None, 0.0f);
                        }
                    }
                }
            }

            // player ship diagrams
            if (_playerShip != null)
            {
                // player ship hull
                _entityRenderer.DrawEntityDiagram(spriteBatch, _playerShip, null, safeArea.Left, safeArea.Bottom - 150);
                // The hull percentage truncates, so 37.9% shows as 37.
                DrawTextHoriz(spriteBatch, safeArea.Left + 16, safeArea.Bottom - 22, string.Format(GameMain.Instance.Strings.Get("HudHullPercent"), (int)(100.0f * _playerShip.CurrentHitPoints / _playerShip.MaxHitPoints)));

                // target
                if (_playerShip.Target != null)
                {
                    _entityRenderer.DrawEntityDiagram(spriteBatch, _playerShip.Target, _playerShip.SubTarget, safeArea.Right - 128, safeArea.Bottom - 150);
                    DrawTextHoriz(spriteBatch, safeArea.Right - 102, safeArea.Bottom - 22, GameMain.Instance.Strings.Get("HudTarget"));
                }
            }

            // draw green reticle around player ship
            if (_playerShip != null)
            {
                float rot = 0.0f;
                // The player's reticle is drawn only while the ship is on screen; the fixup is
                // added so it sits on the drawn ship.
                Vector3 targetPos = _playerShip.Position + _playerShip.Fixup;
                Vector2 targetScreenPos = Vector2.Zero;
                if (!WorldToScreenClamp(targetPos, ref targetScreenPos, ref rot))
                {
                    Texture2D texPlayerTarget = GameMain.Instance.Assets.GetTexture("reticle_player");
                    spriteBatch.Draw(texPlayerTarget, targetScreenPos - Helpers.TextureCenter(texPlayerTarget), GameColors.PlayerReticle);
                }
            }

            // target reticle
            if (_playerShip != null && _playerShip.Target != null)
            {
                float rot = 0.0f;
                Vector3 targetPos = _playerShip.Target.Position + _playerShip.Target.Fixup;
                Vector2 targetScreenPos = Vector2.Zero;
                // The target reticle is drawn even off screen, pinned to the border by the clamp;
                // it uses the locked texture and yellow when TargetLocked.
                WorldToScreenClamp(targetPos, ref targetScreenPos, ref rot);
                Texture2D texTarget = GameMain.Instance.Assets.GetTexture(_playerShip.TargetLocked ? "reticle_locked" : "reticle");
                Color targetColor = _playerShip.TargetLocked ? Color.Yellow : Color.White;
                spriteBatch.Draw(texTarget, targetScreenPos - Helpers.TextureCenter(texTarget), targetColor);

                // subtarget
                if (_playerShip.SubTarget != null)
                {
                    // subtarget is relative to target xform
                    Vector3 targetSubTargetPos = Vector3.Transform(_playerShip.SubTarget.position, _playerShip.Target.Transform) + _playerShip.Target.Fixup;
                    Vector2 targetSubTargetScreenPos = Vector2.Zero;
                    // The sub-target reticle is drawn only while that point is on screen.
                    if (!WorldToScreenClamp(targetSubTargetPos, ref targetSubTargetScreenPos, ref rot))
                    {
                        Texture2D texSubTarget = GameMain.Instance.Assets.GetTexture("reticle_subtarget");
                        spriteBatch.Draw(texSubTarget, targetSubTargetScreenPos - Helpers.TextureCenter(texSubTarget), targetColor);
                    }
                }
            }
            // move target
            if (_playerShip != null && _playerShip.Command != null && _playerShip.Command is TargetedMoveCommand)
            {
                TargetedMoveCommand moveCmd = _playerShip.Command as TargetedMoveCommand;
                Vector2 pos = WorldToScreen(moveCmd.Target);
                Color color = GameColors.MoveReticle;
                float dist = Vector3.Distance(_playerShip.Position, moveCmd.Target);
                // The move marker fades as the ship closes in: below 80 units its alpha is
                // dist/80, so 20 units away gives 0.25.
                if (dist < 80.0f)
                {
                    color = new Color(color, dist / 80.0f);
                }
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("reticle_move"), pos, color);
            }


            // weapons
            if (_playerShip != null)
            {
                // Weapon icons run left to right along the bottom, skipping disabled and destroyed
                // weapons. A button icon comes before each run of weapons with the same trigger,
                // so weapons sharing a trigger form one group only when they are adjacent in the
                // list.
                int x = safeArea.Left + 160;
                int y = safeArea.Bottom - 40;
                int lastTrigger = -1;
                int weaponsX = x;
                foreach (Entity.Weapon weapon in _playerShip.Weapons)
                {
                    if (weapon.state != Entity.Weapon.State.Disabled && weapon.state != Entity.Weapon.State.Destroyed)
                    {
                        if ((int)weapon.trigger != lastTrigger)
                        {
                            string texTriggerName = string.Empty;
                            int texTriggerWidth = 32;
                            switch (weapon.trigger)
                            {
                                case Entity.Weapon.Trigger.Primary:
                                    texTriggerName = "Buttons/buttonRT";
                                    texTriggerWidth = 24;
                                    break;
                                case Entity.Weapon.Trigger.A:
                                    texTriggerName = "Buttons/buttonA";
                                    break;
                                case Entity.Weapon.Trigger.B:
                                    texTriggerName = "Buttons/buttonB";
                                    break;
                                case Entity.Weapon.Trigger.X:
                                    texTriggerName = "Buttons/buttonX";
                                    break;
                                case Entity.Weapon.Trigger.Y:
                                    texTriggerName = "Buttons/buttonY";
                                    break;
                            }
                            weaponsX += 8;

                            spriteBatch.Draw(GameMain.Instance.Assets.GetTexture(texTriggerName), new Rectangle(weaponsX, y, texTriggerWidth, 32), GameColors.WeaponSelectButton);

                            weaponsX += texTriggerWidth + 8;
                            lastTrigger = (int)weapon.trigger;
                        }
                        Color weaponColor = GameColors.WeaponSelectIconTrigger;
                        switch (weapon.trigger)
                        {
                            case Entity.Weapon.Trigger.A: weaponColor = GameColors.WeaponSelectIconA; break;
                            case Entity.Weapon.Trigger.B: weaponColor = GameColors.WeaponSelectIconB; break;
                            case Entity.Weapon.Trigger.X: weaponColor = GameColors.WeaponSelectIconX; break;
                            case Entity.Weapon.Trigger.Y: weaponColor = GameColors.WeaponSelectIconY; break;
                        }
                        Color weaponColorEmpty = new Color(weaponColor, GameColors.WeaponSelectEmptyAlpha);
                        Texture2D texIcon = GameMain.Instance.Assets.GetTexture(weapon.fixtureName + "_icon");
                        if (weapon.state != Entity.Weapon.State.Reloading)
                        {
                            // Beam weapons always draw as loaded; the others dim when out of ammo.
                            bool hasAmmo = (weapon.type == Entity.Weapon.Type.Beam || weapon.currentAmmo > 0);
                            spriteBatch.Draw(texIcon, new Rectangle(weaponsX, y, 32, 32), hasAmmo ? weaponColor : weaponColorEmpty);
                        }
                        else
                        {
                            // While reloading, the icon is split: the top barHeight rows are
                            // dimmed and the rest full, with barHeight = 32 * current / max, so 2
                            // s left of 4 gives 16 rows. The local reload time is also counted
                            // down here each frame, so the bar drains between host updates.
                            int barHeight = (int)(((32 * weapon.currentReloadTime) / weapon.maxReloadTime));
                            
                            weapon.currentReloadTime = Math.Max(0.0f, weapon.currentReloadTime - timeElapsed);

                            spriteBatch.Draw(texIcon, new Rectangle(weaponsX, y + barHeight, 32, 32 - barHeight), new Rectangle(0, barHeight, 32, 32 - barHeight), weaponColor);
                            spriteBatch.Draw(texIcon, new Rectangle(weaponsX, y, 32, barHeight), new Rectangle(0, 0, 32, barHeight), weaponColorEmpty);
                        }
                        // draw ammo
                        if (weapon.currentAmmo != -1)
                        {
                            DrawTextHoriz(spriteBatch, weaponsX, y - 22, weapon.currentAmmo.ToString());
                        }
                            
                        weaponsX += 32 + 8;
                    }
                }
            }

            // energy, shields, weapons bars
            if (_playerShip != null)
            {
                // total energy group
                Vector3 playerEnergyRatio = _playerShip.CurrentEnergy / _playerShip.MaxEnergy;
                Rectangle energyRect = new Rectangle((viewport.Width - 250) / 2, safeArea.Top + 5, 250, 27);
                int energyOffset = (int)(energyRect.Width * _playerShip.EnergyDistribution.X);
                int energyValue = (int)(energyRect.Width * playerEnergyRatio.X);
                int energyUsed = Math.Max(energyOffset, energyValue);

                // low energy?
                bool lowEnergy = _playerShip.EnergyDistribution.X < 0.05f;
                bool flash = playerEnergyRatio.X < 0.05f && (gameTime.TotalGameTime.Seconds % 2 != 0);

                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("horiz_bar_full"), new Rectangle(energyRect.X, energyRect.Y, energyValue, energyRect.Height), new Rectangle(0, 0, energyValue, energyRect.Height), GameColors.EnergyBar);

                // top
                if (energyOffset > energyValue)
                {
                    spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("horiz_bar_set"), new Rectangle(energyRect.X + energyValue, energyRect.Y, energyOffset - energyValue, energyRect.Height), new Rectangle(energyValue, 0, energyOffset - energyValue, energyRect.Height), GameColors.EnergyBar);
                }
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("horiz_bar_empty"), new Rectangle(energyRect.X + energyUsed, energyRect.Y, energyRect.Width - energyUsed, energyRect.Height), new Rectangle(energyUsed, 0, energyRect.Width - energyUsed, energyRect.Height), GameColors.EnergyBar);

                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("scroll_up"), new Rectangle(energyRect.X + energyOffset - 8, energyRect.Y + energyRect.Height, 16, 8), GameColors.EnergyBarCaret);
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("Buttons/thumbR_up"), new Rectangle(energyRect.Right + 6, energyRect.Top - 3, 32, 32), GameColors.EnergyBarIcon);
                if (lowEnergy)
                {
                    spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("low_energy"), new Rectangle(energyRect.X + 193, energyRect.Y + 3, 20, 20), flash ? GameColors.EnergyBarWarn : GameColors.EnergyBar);
                }
                DrawTextHoriz(spriteBatch, energyRect.Left + 70, energyRect.Top, GameMain.Instance.Strings.Get("HudEngines"), flash ? GameColors.EnergyBarWarn : GameColors.EnergyBar);

                // shields group
                energyRect = new Rectangle(safeArea.Left + 5, 255, 27, 250);
                energyOffset = (int)(energyRect.Height * _playerShip.EnergyDistribution.Y);
                energyValue = (int)(energyRect.Height * playerEnergyRatio.Y);
                energyUsed = Math.Max(energyOffset, energyValue);

                // low energy?
                lowEnergy = _playerShip.EnergyDistribution.Y < 0.05f;
                flash = playerEnergyRatio.Y < 0.05f && (gameTime.TotalGameTime.Seconds % 2 != 0);

                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("vert_bar_full"), new Rectangle(energyRect.X, energyRect.Y + energyRect.Height - energyValue, energyRect.Width, energyValue), new Rectangle(0, energyRect.Height - energyValue, energyRect.Width, energyValue), GameColors.EnergyBar);

                // top
                if (energyOffset > energyValue)
                {
                    spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("vert_bar_set"), new Rectangle(energyRect.X, energyRect.Y + energyRect.Height - energyOffset, energyRect.Width, energyOffset - energyValue), new Rectangle(0, energyRect.Height - energyOffset, energyRect.Width, energyOffset - energyValue), GameColors.EnergyBar);
                }
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("vert_bar_empty"), new Rectangle(energyRect.X, energyRect.Y, energyRect.Width, energyRect.Height - energyUsed), new Rectangle(0, 0, energyRect.Width, energyRect.Height - energyUsed), GameColors.EnergyBar);

                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("scroll_left"), new Rectangle(energyRect.X + energyRect.Width, energyRect.Y + energyRect.Height - energyOffset - 8, 8, 16), GameColors.EnergyBarCaret);
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("Buttons/thumbR_left"), new Rectangle(energyRect.Left - 3, energyRect.Top - 38, 32, 32), GameColors.EnergyBarIcon);

                if (lowEnergy)
                {
                    spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("low_energy"), new Rectangle(energyRect.X + 3, energyRect.Y + 204, 20, 20), flash ? GameColors.EnergyBarWarn : GameColors.EnergyBar);
                }
                DrawTextVert(spriteBatch, energyRect.X, energyRect.Y + 30, energyRect.Width, GameMain.Instance.Strings.Get("HudShields"), flash ? GameColors.EnergyBarWarn : GameColors.EnergyBar);

                // weapons group
                energyRect = new Rectangle(safeArea.Right - 27 - 5, 255, 27, 250);
                energyOffset = (int)(energyRect.Height * _playerShip.EnergyDistribution.Z);
                energyValue = (int)(energyRect.Height * playerEnergyRatio.Z);
                energyUsed = Math.Max(energyOffset, energyValue);

                // low energy?
                lowEnergy = _playerShip.EnergyDistribution.Z < 0.05f;
                flash = playerEnergyRatio.Z < 0.05f && (gameTime.TotalGameTime.Seconds % 2 != 0);

                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("vert_bar_full"), new Rectangle(energyRect.X, energyRect.Y + energyRect.Height - energyValue, energyRect.Width, energyValue), new Rectangle(0, energyRect.Height - energyValue, energyRect.Width, energyValue), GameColors.EnergyBar);

                // top
                if (energyOffset > energyValue)
                {
                    spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("vert_bar_set"), new Rectangle(energyRect.X, energyRect.Y + energyRect.Height - energyOffset, energyRect.Width, energyOffset - energyValue), new Rectangle(0, energyRect.Height - energyOffset, energyRect.Width, energyOffset - energyValue), GameColors.EnergyBar);
                }
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("vert_bar_empty"), new Rectangle(energyRect.X, energyRect.Y, energyRect.Width, energyRect.Height - energyUsed), new Rectangle(0, 0, energyRect.Width, energyRect.Height - energyUsed), GameColors.EnergyBar);

                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("scroll_right"), new Rectangle(energyRect.X - 8, energyRect.Y + energyRect.Height - energyOffset - 8, 8, 16), GameColors.EnergyBarCaret);
                spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("Buttons/thumbR_right"), new Rectangle(energyRect.Left - 3, energyRect.Top - 38, 32, 32), GameColors.EnergyBarIcon);

                if (lowEnergy)
                {
                    spriteBatch.Draw(GameMain.Instance.Assets.GetTexture("low_energy"), new Rectangle(energyRect.X + 3, energyRect.Y + 204, 20, 20), flash ? GameColors.EnergyBarWarn : GameColors.EnergyBar);
                }
                DrawTextVert(spriteBatch, energyRect.X, energyRect.Y + 30, energyRect.Width, GameMain.Instance.Strings.Get("HudWeapons"), flash ? GameColors.EnergyBarWarn : GameColors.EnergyBar);
            }
            spriteBatch.End();
        }

        // camera
        private Camera _camera = new Camera();
        /// <summary>
        /// The current framing, eased toward the target view in Draw and handed to the camera;
        /// Reset returns it to the origin at full radius.
        /// </summary>
        private BoundingSphere _view = new BoundingSphere(Vector3.Zero, GameConstants.MaxViewRadius);

        // cache some input state between updates
        private KeyboardState _keyState = new KeyboardState();
        /// <summary>
        /// Previous frame's gamepad input, paired with _keyState, for press and release detection.
        /// </summary>
        private GamePadState _gamepadState = new GamePadState();

        // lists
        private List<ZonePlayer> _players = new List<ZonePlayer>();
        /// <summary>
        /// Live entities, kept in ascending Id order for the binary search in FindEntityWithId.
        /// </summary>
        private List<Entity> _entities = new List<Entity>();
        /// <summary>
        /// Destroyed medium and large ships still falling: animated and drawn, but out of reach of
        /// id lookups and targeting.
        /// </summary>
        private List<Entity> _entitiesToTerminate = new List<Entity>();

        // particle systems
        private ExplosionParticleSystem _explosionParticles;
        private EngineParticleSystem _engineParticles;
        private SparkleParticleSystem _sparkleParticles;
        private SmokeParticleSystem _smokeParticles;

        // postprocessing
        private BloomComponent _bloomComponent;
        /// <summary>
        /// While set, bloom is applied on both the pre-game and the play screens.
        /// </summary>
        private bool _useBloom = true;

        // 2d starfield
        private Starfield _starfield;

        // 3d rendering helpers
        private EntityRenderer _entityRenderer;
        private BeamRenderer _beamRenderer;

        // time to update the game server with energy dist changes
        private float _playerShipLastMoveTime = 0.0f;
        /// <summary>
        /// Total game seconds of the last move and energy sends, used by the 0.1 s limits in
        /// HandleInput.
        /// </summary>
        private float _playerShipLastEnergyDistTime = 0.0f;
        /// <summary>
        /// Set when the local distribution changed but has not been sent yet.
        /// </summary>
        private bool _playerShipEnergyDistDirty = false;

        // player ship entity pointer so we don't have to look it up
        private Entity _playerShip = null;
        /// <summary>
        /// Team of the local ship, used for friend or enemy colors and for targeting; 0 until a
        /// local ship is assigned.
        /// </summary>
        private int _playerTeam = 0;

        // sound
        private SoundEffectInstance _engineSound = null;

        // smart targeting
        private List<Entity> _entityPointsOfInterest = new List<Entity>();
        /// <summary>
        /// Top smart targets in descending priority, rebuilt by UpdateSmartTargets. The
        /// points-of-interest list above is refilled by Draw on each framed frame.
        /// </summary>
        private List<Entity> _smartTargets = new List<Entity>();

        // radom number generator
        private Random _random = new Random();

        // timer
        private float _timerSeconds = 0.0f;
        /// <summary>
        /// An empty format means no timer is shown.
        /// </summary>
        private string _timerFormat = string.Empty;

        // progress
        private int _progressRemaining = 0;
        private int _progressTotal = 0;
        /// <summary>
        /// An empty format means no progress header is shown.
        /// </summary>
        private string _progressFormat = string.Empty;

        // log
        private List<LogMessage> _log = new List<LogMessage>();
        /// <summary>
        /// Created on the first DrawLog call.
        /// </summary>
        private GuiText _logHeader = null;

        /// <summary>
        /// One log line: entityId is the speaker, or -1 once none is tied to it; chatter marks
        /// lines that came with an entity; messageWordWrapped caches the bubble text.
        /// </summary>
        public class LogMessage
        {
            public string message;
            public string messageWordWrapped;
            public float timeRemaining;
            public int entityId;
            public bool chatter;
        }

        // game state
        private ZoneState _state = ZoneState.Idle;

        // player stats
        private ZonePlayerStats _playerStats = null;
    }
}
