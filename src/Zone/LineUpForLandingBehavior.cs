using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Fly to airfield landing spot and LAND
    /// </summary>
    public class LineUpForLandingBehavior : Behavior
    {
        #region Local Members

        private ZoneServer _server;
        private Entity _landHost;
        private Entity.LandPoint _landPoint;
        private float _maxLandDist = 500.0f;

        #endregion

        #region Begin...

        /// <summary>
        /// Construct a landing behavior
        /// </summary>
        /// <param name="server"></param>
        /// <param name="landHost"></param>
        /// <param name="landPoint"></param>
        /// <param name="entity"></param>
        public LineUpForLandingBehavior(ZoneServer server, Entity landHost, Entity.LandPoint landPoint, Entity entity) : base(entity)
        {
            _server = server;
            _landHost = landHost;
            _landPoint = landPoint;

            // planes will often be out of the max landing distance when this cmd starts, so just force positioning
            // so they don't have something wrong with client positioning (they'll already be out of sync)
            DoLanding();

            SetTimer(5.0f);
        }
        #endregion

        #region AI

        /// <summary>
        /// On timer update the position to go towards the spot
        /// </summary>
        protected override void OnTimer()
        {
            DoLanding();

            SetTimer(5.0f);
        }

        /// <summary>
        /// Land on the runway...
        /// </summary>
        private void DoLanding()
        {
            if (_terminate)
                return;

            // if we are (x) away from the carrier we have to keep moving toward it
            if (!IsLinedUpForLanding() || _entity.DistanceToEntity(_landHost) > _maxLandDist)
            {
                _entity.Command = new TargetedMoveCommand(LineUpForLandingTarget(), 10);
                _server.SendUpdateEntity(_entity);
                return;
            }

            _entity.Behaviors.Insert(0, new LandBehavior(_server, _landHost, _landPoint, _entity));
            _terminate = true;
        }


        /// <summary>
        /// Calculate if ready to land
        /// </summary>
        /// <returns></returns>
        private bool IsLinedUpForLanding()
        {
            return (Helpers.AngleBetween(_landHost.Position - _entity.Position, _landHost.Direction) < (MathHelper.ToRadians(30.0f)));
        }

        /// <summary>
        /// Calculate until we are lined up to land on the flight deck
        /// </summary>
        /// <returns></returns>
        private Vector3 LineUpForLandingTarget()
        {
            return _landHost.Position - _landHost.Direction * (_landPoint.dist + 2.0f * _landPoint.length);
        }

        /// <summary>
        /// On command complete, move back and begin landing
        /// </summary>
        /// <param name="cmd"></param>
        public override void OnCommandComplete(Command cmd)
        {
            DoLanding();
        }

        /// <summary>
        /// On server update -- determines what the entity should be doing
        /// </summary>
        /// <returns></returns>
        public override bool Update(GameTime gameTime)
        {
            base.Update(gameTime);
            return true;
        }
        #endregion
    }
}
