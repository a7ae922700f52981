/*
 * Drives a flag entity once per second. Each tick it tracks whether the flag is inside its
 * home-base radius and reports leaving or returning through IFlagBehaviorNotify. A free flag is
 * captured by the first enemy fighter or bomber within 25 units. A dropped flag touched by a
 * friendly fighter or bomber is sent home. A carried flag is released when its carrier is gone or
 * more than 50 units away. Capture and release are made visible by setting the entity's Target and
 * Command and sending both updates to the server.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
	public class FlagBehavior : Behavior
	{
		const float _captureDist = 25f;
        /// <summary>
        /// This is twice the capture distance, so a carrier that drifts just past 25 units still
        /// keeps the flag.
        /// </summary>
        const float _releaseDist = 50f;

		ZoneServer _server;
		IFlagBehaviorNotify _notify;
		Vector3 _homePos;
		Vector3 _homeBasePos;
		float _homeBaseDist;
		bool _atHomeBase = true;
		bool _captured = false;

		public bool IsAtHomeBase
		{
			get { return _atHomeBase; }
		}

		public bool IsCaptured
		{
			get { return _captured; }
		}

		public FlagBehavior(ZoneServer server, Entity entity, Vector3 homeBasePos, float homeBaseDist, 
            IFlagBehaviorNotify notify) : base(entity)
		{
			_server = server;
			// The return spot is wherever the entity was at construction. It is kept apart from
			// _homeBasePos, which is only the center of the at-home distance test.
			_homePos = entity.Position;
			_homeBasePos = homeBasePos;
            _homeBaseDist = homeBaseDist;
			_notify = notify;

			SetTimer(1);
		}

		/// <summary>
		/// Clears the target and command, sends each update, and notifies only after _captured is
		/// false, so the listener sees the released state.
		/// </summary>
		public void ReleaseCapture()
		{
			_entity.Target = null;
			_server.SendUpdateTarget(_entity);

			_entity.Command = null;
			_server.SendUpdateEntity(_entity);

			_captured = false;
			_notify.OnFlagReleased(this, _entity);
		}

		/// <summary>
		/// A carried flag is released first, so the listener gets OnFlagReleased before any
		/// OnFlagReturnHome. The velocity is zeroed so the flag stays at its home spot.
		/// </summary>
		public void ReturnHome(bool fNotify)
		{
            if (_captured)
            {
                ReleaseCapture();
            }

			_entity.Position = _homePos;
			_entity.Velocity = Vector3.Zero;
			_server.SendUpdateEntity(_entity);

			_atHomeBase = true;

			if (fNotify)
			{
				_notify.OnFlagReturnHome(this, _entity);
			}
		}

		protected override void OnTimer()
		{
			bool wasAtHomeBase = _atHomeBase;

            // A captured flag never counts as at home, even inside the radius.
            _atHomeBase = (Vector3.Distance(_entity.Position, _homeBasePos) < _homeBaseDist && !_captured);
            if (_atHomeBase != wasAtHomeBase)
            {
                if (_atHomeBase)
                {
                    _notify.OnFlagReturnHome(this, _entity);
                }
                else
                {
                    _notify.OnFlagLeaveHome(this, _entity);
                }
            }

			if (!_captured)
			{
				foreach (Entity entity in _server.Entities)
				{
					// Entities on negative teams and entities on the flag's own team are never
					// captors.
					if (entity.Team >= 0 && entity.Team != _entity.Team)
					{
						if (entity.Category == Entity.CategoryEnum.Fighter ||
							entity.Category == Entity.CategoryEnum.Bomber)
						{
							if (_entity.DistanceToEntity(entity) < _captureDist)
							{
								_entity.Target = entity;
								_server.SendUpdateTarget(_entity);

                                _entity.Command = new FlagMoveCommand();
                                _server.SendUpdateEntity(_entity);

								// The at-home flag is set false here, so the next tick's
								// transition check sees no change; a capture is reported only
								// through OnFlagCaptured, never OnFlagLeaveHome.
								_atHomeBase = false;
								_captured = true;
								_notify.OnFlagCaptured(this, _entity, entity);
								break;
							}
						}
					}

					// This uses the value after the capture check, so only a flag away from home
					// can be returned, and only by its own team's fighters or bombers.
					if (!_atHomeBase && entity.Team == _entity.Team)
					{
						if (entity.Category == Entity.CategoryEnum.Fighter ||
							entity.Category == Entity.CategoryEnum.Bomber)
						{
							if (_entity.DistanceToEntity(entity) < _captureDist)
							{
								// The flag is not captured here, so ReturnHome only moves it and
								// notifies. The next tick then finds it at home, with no second
								// notice, provided the home spot lies inside the home-base radius.
								ReturnHome(true);
								break;
							}
						}
					}
				}
			}
            else if (_entity.Target == null ||
                     _entity.DistanceToEntity(_entity.Target) > _releaseDist)
			{
				// The flag stays where it was dropped; a later friendly touch or another capture
				// moves it again.
				ReleaseCapture();
			}

			SetTimer(1);
		}
	}
}
