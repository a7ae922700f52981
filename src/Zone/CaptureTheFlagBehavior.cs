/*
 * Runs a Capture-the-Flag AI by holding one inner behavior chosen by the current strategy and
 * forwarding Update, OnCommandComplete and OnDamage to it. The entity starts on AttackEnemies.
 * SetStrategy swaps the inner behavior only when the strategy actually changes: AttackEnemies
 * needs no target, and the three flag strategies all fly to the given target entity.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Represents an AI strategy for Capture The Flag.
    /// </summary>
    public class CaptureTheFlagBehavior : Behavior
    {
        ZoneServer _server;

        public enum Strategy
        {
            AttackEnemies,
            ReturnFlag,
            CaptureFlag,
            Score,
        }

        Strategy _strategy;
        Behavior _behavior;

        public CaptureTheFlagBehavior(ZoneServer server, Entity entity) : base(entity) 
        {
            _server = server;
            _strategy = Strategy.AttackEnemies;
            _behavior = new AttackEnemiesBehavior(server, entity);
        }

        /// <summary>
        /// Calling again with the same strategy but a different target keeps the old behavior and
        /// its old target. The target is ignored for AttackEnemies.
        /// </summary>
        public void SetStrategy(Strategy strategy, Entity target)
        {
            if (_strategy != strategy)
            {
                switch (strategy)
                {
                    case Strategy.AttackEnemies:
                        _behavior = new AttackEnemiesBehavior(_server, _entity);
                        break;
                    case Strategy.ReturnFlag:
                    case Strategy.CaptureFlag:
                    case Strategy.Score:
                        _behavior = new FlyToCircleBehavior(_server, _entity, target);
                        break;
                }

                _strategy = strategy;
            }
        }

        public override bool Update(GameTime gameTime)
        {
            if (_behavior != null)
            {
                _behavior.Update(gameTime);
            }

            // The inner behavior runs before the base, and only the base's return value is passed
            // back; the inner behavior's result is discarded.
            return base.Update(gameTime);
        }

        public override void OnCommandComplete(Command cmd)
        {
            if (_behavior != null)
            {
                _behavior.OnCommandComplete(cmd);
            }
        }

        public override void OnDamage(Entity source, Entity.DamageType damageType, float damage)
        {
            if (_behavior != null)
            {
                _behavior.OnDamage(source, damageType, damage);
            }
        }
    }
}
