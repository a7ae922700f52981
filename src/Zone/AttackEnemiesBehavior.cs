namespace TelnoVel.Lotus.Zone
{
	public class AttackEnemiesBehavior
		: Behavior
	{
		private ZoneServer _server;
        private float _targetFollowDist;
        private bool _allowTargetSwitch;
		
        public AttackEnemiesBehavior(ZoneServer server, Entity entity)
            : this(server, entity, 50f)
        {
        }

        public AttackEnemiesBehavior(ZoneServer server, Entity entity, float targetFollowDist)
			: base (entity)
		{
			_server = server;
			
			// Check for new targets.
			SetTimer (1f);
        
            _targetFollowDist = targetFollowDist;
		}
		
		protected override void OnTimer ()
		{
			Entity oldTarget = _entity.Target;
			
			if (_entity.Target == null && _entity.Parent == null && _entity.LaunchLandHost == null)
			{
			    // Find the most effective enemy entity to target.
			    Entity targetEnemy = null;
                float maxTotalEffectiveness = 0f;
                float minDistance = 0f;
		        foreach (Entity target in _server.Entities)
		        {
                    if (IsValidTarget(target) && target.Team >= 0 && target.Team != _entity.Team)
                    {
                        float totalEffectiveness = CalculateTotalWeaponEffectiveness(_entity, target);
                        if (totalEffectiveness > 0f) 
                        {
                            float distanceToTarget = _entity.DistanceToEntity(target);

                            if (targetEnemy == null || totalEffectiveness > maxTotalEffectiveness || 
                                (totalEffectiveness == maxTotalEffectiveness && distanceToTarget < minDistance))
                            {
                                targetEnemy = target;
                                maxTotalEffectiveness = totalEffectiveness;
                                minDistance = distanceToTarget;
                            }
                        }
                    }
                }
                _entity.Target = targetEnemy;
			}
			
			if (_entity.Target != oldTarget)
			{
				// Sync entity with clients.
				SendUpdateEntityAndTarget ();
			}
			
			SetTimer (1f);
            _allowTargetSwitch = true;
		}
		
		public override void OnCommandComplete (Command cmd)
		{
            // If we ever need to reset our target's position...
            if (_entity.Target != null)
            {
                _entity.Command = new FollowMoveCommand(_targetFollowDist);
			    _server.SendUpdateEntity(_entity);
            }
		}

		public override void OnDamage (Entity source, Entity.DamageType damageType, float damage)
		{
            // If we've been damaged by another ship and we can switch targets, attack the enemy we most want to destroy.
            // Throttle target switches to one per timer tick so we don't have a lot of flip-flopping.
            if (_allowTargetSwitch && source.Team != _entity.Team && source != _entity.Target && damageType != Entity.DamageType.Collision)
            {
                float existingWeaponEffectiveness = CalculateTotalWeaponEffectiveness(_entity, _entity.Target);
                float newWeaponEffectiveness = CalculateTotalWeaponEffectiveness(_entity, source);
                if (newWeaponEffectiveness >= existingWeaponEffectiveness)
                {
                    _entity.Target = source;
                    SendUpdateEntityAndTarget();
                    _allowTargetSwitch = false;
                }
            }
        }

        private void SendUpdateEntityAndTarget()
        {
            _entity.Command = _entity.Target != null ? new FollowMoveCommand(_targetFollowDist) : null;
            _entity.SubTarget = _entity.Target != null ? _entity.Target.GetHardPointDefaultTarget() : null;

            _server.SendUpdateTarget(_entity);
            _server.SendUpdateEntity(_entity);
            if (_entity.Target != null)
            {
                // Make sure the target is also updated in case it doesn't have an AI.
                _server.SendUpdateEntity(_entity.Target);
            }
        }
    }
}
