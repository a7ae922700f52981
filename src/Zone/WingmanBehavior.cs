using System;
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Wingman behavior, makes a wingman defend its wing during a mission.
    /// </summary>
    public class WingmanBehavior : Behavior
    {
        private const float _targetAcquireDist = 200.0f;
        private const float _targetReleaseDist = 300.0f;
        private const float _targetFollowDist = 50.0f;
        private const float _leaderFollowDist = 30.0f;

        private ZoneServer _server;

        private float _lastDamageReport = 100.0f;

        public WingmanBehavior(ZoneServer server, Entity entity)
            : base(entity)
        {
            _server = server;

            // Start by setting an update timer.
            this.SetTimer(1.0f);
        }

        protected override void OnTimer()
        {
            // Make sure we have a leader
            if (_entity.Leader == null)
                return;

            // If we're somewhere on a carrier, just wait for the next update
            if (_entity.Parent != null)
            {
                this.SetTimer(1.0f);
                return;
            }
            
            Entity oldTarget = _entity.Target;

            // Check if we should unlock from our current target.
            if (_entity.Target != null && _entity.Leader.DistanceToEntity(_entity.Target) > _targetReleaseDist)
            {
                _entity.Target = null;
            }

            // Look for the best threatening target near the leader
            Entity bestTarget = null;
            float bestScore = 0;
            float bestDist = 0;

            foreach (Entity entity in _server.Entities)
            {
                if (IsValidTarget(entity) &&
                    IsThreat(entity) &&
                    _entity.Leader.DistanceToEntity(entity) < _targetAcquireDist)
                {
                    // Check if the target is in a range where we can effectively fire at it
                    float score = CalculateTotalWeaponEffectiveness(_entity, entity);
                    if (score > 0.0f)
                    {
                        float dist = _entity.DistanceToEntity(entity);

                        // We want pursue the enemy with the highest score, and closest in range of the entity.
                        if (bestTarget == null || 
                            score > bestScore || 
                            (score == bestScore && dist < bestDist))
                        {
                            bestTarget = entity;
                            bestScore = score;
                            bestDist = dist;
                        }
                    }
                }
            }

            // Assign new target
            if (bestTarget != null)
            {
                _entity.Target = bestTarget;
            }


            // If we lost our target, halt.
            if (_entity.Target == null && _entity.Command is FollowMoveCommand)
            {
                _entity.Command = null;
            }

            // If our target changed, re-transmit move commands
            if (oldTarget != _entity.Target || _entity.Command == null)
            {
                if (_entity.Target != null)
                {
                    _entity.Command = new FollowMoveCommand(_targetFollowDist);
                }
                else
                {
                    // We need to resume following
                    _entity.Command = new WingmanMoveCommand( _leaderFollowDist);
                }
                this.SendUpdateEntityAndTarget();
            }

            // Check for leader's energy change
            if (_entity.EnergyDistribution != _entity.Leader.EnergyDistribution)
            {
                _entity.EnergyDistribution = _entity.Leader.EnergyDistribution;
                _server.SendUpdateEnergy(_entity);
            }

            // Check if our leader is landing and if so, tailgate him.
            if (_entity.Leader.LaunchLandHost != null && _entity.Leader.Command is LandMoveCommand)
            {
                Entity host = _entity.Leader.LaunchLandHost;
                _entity.Behaviors.Insert(0, new LineUpForLandingBehavior(_server, host, host.LandPoints[_server.Random.Next(host.LandPoints.Count)], _entity));
            }


            // Set a new timer.
            this.SetTimer(1.0f);
        }

        private void SendUpdateEntityAndTarget()
        {
            _entity.SubTarget = _entity.Target == null ? null : _entity.Target.GetHardPointDefaultTarget();
            _server.SendUpdateTarget(_entity);
            _server.SendUpdateEntity(_entity);
            if (_entity.Target != null)
            {
                _server.SendUpdateEntity(_entity.Target);
            }
        }

        public override void OnCollision(Entity collider, Vector3 collidePoint)
        {
            // Say something
            if (_server.Random.NextDouble() < 0.25)
            {
                SendChatterToFriendly(_server, collider, "Chatter_WingmanCollision_variant", string.Empty);
            }

            base.OnCollision(collider, collidePoint);
        }

        public override void OnDamage(Entity source, Entity.DamageType damageType, float damage)
        {
            if (damageType != Entity.DamageType.Collision)
            {
                // Check if we damaged by a friendly
                if (source.Team == this._entity.Team)
                {
                    if (_server.Random.NextDouble() < 0.5)
                    {
                        SendChatterToFriendly(_server, source, "Chatter_WingmanFriendlyDamage_variant", string.Empty);
                    }
                }
                else if (source.Team > 0)
                {
                    float hp = (100.0f * _entity.CurrentHitPoints) / _entity.MaxHitPoints;

                    // Only say something when our health drops a significant amount
                    if (_lastDamageReport - hp >= 10.0f)
                    {
                        _lastDamageReport = hp;
                        SendChatterToWing(_server, _entity, "Chatter_WingmanEnemyDamage_variant", ((int)hp).ToString());
                    }
                }
            }
            base.OnDamage(source, damageType, damage);
        }
    }
}
