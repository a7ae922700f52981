/*
 * Base class for logic attached to one entity. It runs a one-shot countdown that Update advances
 * and that calls OnTimer when it runs out, and it offers empty hooks that subclasses override for
 * launch, landing, command, collision and damage events. Helpers sort other entities into valid
 * targets, enemies or threats, and add up weapon effectiveness. The chatter helpers limit log
 * messages to players by the game time that Update records, so Update must have run for the limit
 * to track time.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class Behavior
    {
        protected bool _terminate = false;
        protected Entity _entity;
        /// <summary>
        /// One-shot countdown in seconds; only counts down while _timerEnabled is true.
        /// </summary>
        private float _timerRemaining;
        private bool _timerEnabled;
        private float _timeLastUpdate;
        /// <summary>
        /// Starts at 0, so chatter is first allowed once total game time passes 10 seconds.
        /// </summary>
        private float _timeLastChatter;

        public bool Terminate
        {
            get { return _terminate; }
            set { _terminate = value; }
        }
        
        public Behavior(Entity entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// Calling this again restarts the countdown and replaces any pending one.
        /// </summary>
        protected void SetTimer(float timerSeconds)
        {
            _timerRemaining = timerSeconds;
            _timerEnabled = true;
        }

        protected void CancelTimer()
        {
            _timerEnabled = false;
        }

        protected bool IsValidTarget(Entity e)
        {
            // An entity attached to a parent does not count as a target, nor does a terminated
            // one.
            return e.Parent == null && !e.Terminate;
        }

        protected bool IsEnemy(Entity e)
        {
            // A negative team, such as the -1 the scenarios give waypoints and asteroids, never
            // counts as an enemy.
            return (e.Team >= 0) && (e.Team != _entity.Team);
        }

        protected bool IsThreat(Entity e)
        {
            // A wingman also treats anything its leader has attacked or been threatened by as a
            // threat.
            return _entity.ThreatHistory.Contains(e) ||
                    (_entity.Leader != null &&
                    (_entity.Leader.AttackHistory.Contains(e) ||
                     _entity.Leader.ThreatHistory.Contains(e)));
        }

        protected bool IsWeaponAvailable(Entity.Weapon weapon)
        {
            // Any nonzero ammo count passes.
            return ((weapon.state != Entity.Weapon.State.Destroyed &&
                   weapon.state != Entity.Weapon.State.Disabled &&
                   weapon.currentAmmo != 0));
        }
                    
        /// <summary>
        /// Adds e2's effectiveness rating for each usable weapon of e1; gives 0 when either entity
        /// is null or no weapon is usable.
        /// </summary>
        protected float CalculateTotalWeaponEffectiveness(Entity e1, Entity e2)
        {
            float effectiveness = 0;

            if (e1 != null && e2 != null)
            {
                foreach (var weapon in e1.Weapons)
                {
                    if (IsWeaponAvailable(weapon))
                    {
                        effectiveness += e2.CalculateWeaponEffectiveness(weapon);
                    }
                }
            }
            
            return effectiveness;
        }

        /// <summary>
        /// The timer is disabled before OnTimer runs, so OnTimer can call SetTimer to arm it again.
        /// Example: SetTimer(2) with 0.5 s frames fires on the fourth update. The base version
        /// always returns false.
        /// </summary>
        public virtual bool Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            _timeLastUpdate = (float)gameTime.TotalGameTime.TotalSeconds;

            if (_timerEnabled)
            {
                _timerRemaining -= dt;
                if (_timerRemaining <= 0)
                {
                    _timerEnabled = false;
                    OnTimer();
                }
            }

            return false;
        }

        protected virtual void OnTimer()
        {
        }

        public virtual void OnLaunched()
        {
        }

        public virtual void OnLanded()
        {
        }

        public virtual void OnCommandComplete(Command cmd)
        {
        }

        public virtual void OnCollision(Entity collider, Vector3 collidePoint)
        {
        }

        public virtual void OnDamage(Entity source, Entity.DamageType damageType, float damage)
        {
        }

        /// <summary>
        /// One limit is shared by all chatter sent from this behavior. Example: chatter at 12 s is
        /// sent, at 20 s refused, at 22.5 s sent.
        /// </summary>
        protected bool OkayToSendChatter()
        {
            if (_timeLastUpdate - _timeLastChatter > 10)
            {
                _timeLastChatter = _timeLastUpdate;
                return true;
            }
            return false;
        }

        protected string ChatterVariants(ZoneServer server, string message)
        {
            // Keys ending in "variant" name a string whose text holds alternatives separated by
            // ';', and one is picked at random; other messages are returned unchanged.
            if (message.EndsWith("variant"))
            {
                var variants = GameMain.Instance.Strings.Get(message).Split(';');
                return variants[server.Random.Next(variants.Length)];
            }

            return message;
        }

        protected void SendChatterToPlayer(ZoneServer server, ZonePlayer player, string message, string param)
        {
            if (!OkayToSendChatter())
            {
                return;
            }

            server.SendLogMessageToPlayer(player, ChatterVariants(server, message), param, _entity.Id);
        }

        protected void SendChatterToFriendly(ZoneServer server, Entity e, string message, string param)
        {
            // The rate limit is checked inside SendChatterToPlayer, so a skipped recipient does
            // not use up the slot.
            if (e.Player != null && e.Team == _entity.Team)
            {
                SendChatterToPlayer(server, e.Player, message, param); 
            }
        }

        /// <summary>
        /// Goes to the wing leader (or e itself when it has no leader) and to every
        /// player-controlled follower of that leader except this behavior's own entity. All
        /// recipients share one rate-limit slot and one chosen variant.
        /// </summary>
        protected void SendChatterToWing(ZoneServer server, Entity e, string message, string param)
        {
            if (!OkayToSendChatter())
            {
                return;
            }

            message = ChatterVariants(server, message);
            Entity leader = (e.Leader != null) ? e.Leader : e;
            if (leader.Player != null)
            {
                server.SendLogMessageToPlayer(leader.Player, message, param, _entity.Id);
            }
            foreach (var entity in server.Entities)
            {
                if ((entity.Leader == leader) && (entity != _entity) && (entity.Player != null))
                {
                    server.SendLogMessageToPlayer(entity.Player, message, param, _entity.Id);
                }
            }
        }
    }
}
