/*
 * Keeps an entity locked on a target entity. A timer check reasserts the target and notifies the
 * zone server whenever the entity's target differs. Each finished command is replaced by a new
 * follow-move at the configured distance and angle. The behavior ends once the target is null or
 * flagged to terminate.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class AttackEntityBehavior : Behavior
    {
        private ZoneServer _server;
        private Entity     _target;
        private float      _targetFollowDist;
        private float      _targetFollowAngle;

        /// <summary>
        /// Uses a default follow distance of 50 and an angle of 0.
        /// </summary>
        public AttackEntityBehavior(ZoneServer server, Entity entity, Entity target)
            : this(server, entity, target, 50.0f, 0.0f)
        {
        }

        public AttackEntityBehavior(ZoneServer server, Entity entity, Entity target, float targetFollowDist)
            : this(server, entity, target, targetFollowDist, 0.0f)
        {
        }

        public AttackEntityBehavior(ZoneServer server, Entity entity, Entity target, float targetFollowDist, float targetFollowAngle)
            : base(entity)
        {
            this._server            = server;
            this._target            = target;
            this._targetFollowDist  = targetFollowDist;
            this._targetFollowAngle = targetFollowAngle;
            this.SetTimer(1.0f);
        }

        /// <summary>
        /// The terminate path returns before SetTimer, so the timer is not re-armed once the
        /// behavior ends.
        /// </summary>
        protected override void OnTimer()
        {
            if ((this._target == null) || this._target.Terminate)
            {
                this._terminate = true;
                return;
            }

            // This covers the first tick, when the entity may not yet point at the target, and any
            // later change of the entity's target made elsewhere.
            if (this._entity.Target != this._target)
            {
                this._entity.Target = this._target;
                this.SendUpdateEntityAndTarget();
            }

            this.SetTimer(1.0f);
        }

        public override void OnCommandComplete(Command cmd)
        {
            // This reads the entity's current Target rather than _target, so the follow resumes
            // whichever target the entity holds.
            if (this._entity.Target != null)
            {
                this._entity.Command = new FollowMoveCommand(_targetFollowDist, _targetFollowAngle);
                this._server.SendUpdateEntity(this._entity);
            }
        }

        private void SendUpdateEntityAndTarget()
        {
            this._entity.Command   = (this._entity.Target != null) ? new FollowMoveCommand(_targetFollowDist, _targetFollowAngle) : null;
            this._entity.SubTarget = (this._entity.Target != null) ? this._entity.Target.GetHardPointDefaultTarget() : null;

            // The target update goes out before the entity update. The target's own entity state
            // is also sent when there is one.
            this._server.SendUpdateTarget(this._entity);
            this._server.SendUpdateEntity(this._entity);

            if (this._entity.Target != null)
            {
                this._server.SendUpdateEntity(this._entity.Target);
            }
        }
    }
}
