using System.Linq;
using Microsoft.Xna.Framework;


namespace TelnoVel.Lotus.Zone
{
    public class LaunchBehavior : Behavior
    {
        ZoneServer _server;
        Entity _launchHost;

        private bool _launchStarted;
        private float _launchStartTime;

        private bool _inLaunchQueue;
        private float _launchQueueRemoveDist;

        private float _launchCompleteDist;

        public LaunchBehavior(ZoneServer server, Entity launchHost, Entity entity)
            : base(entity)
        {
            _server = server;
            _launchHost = launchHost;

            // init launch start flag
            _launchStarted = false;

            // set entity parent to null so it can follow an independent path after launch
            _entity.Parent = null;
            _server.SendUpdateParent(_entity);

            // set entity launch host
            _entity.LaunchLandHost = _launchHost;
            _server.SendUpdateLaunchLand(_entity);

            // add entity to host launch queue
            _launchHost.AddToLaunchQueue(_entity);
            _inLaunchQueue = true;

            // calculate launch queue remove distance
            _launchQueueRemoveDist = (_entity.Bounds.Radius + _launchHost.Bounds.Radius) * 0.6f;

            // calculate launch complete distance
            _launchCompleteDist = (_entity.Bounds.Radius + _launchHost.Bounds.Radius) * 1.1f;
        }

        public override bool Update(GameTime gameTime)
        {
            float currentTime = (float)gameTime.TotalGameTime.TotalSeconds;

            // check if launch has started
            if (!_launchStarted && _launchHost.IsAtHeadOfLaunchQueue(_entity))
            {
                _launchStarted = true;
                _launchStartTime = currentTime;

                if (_server.Scenario != null)
                {
                    _server.Scenario.OnLaunchStart(_entity);
                }
            }

            // if launch process has started
            if (_launchStarted)
            {
                // enforce LaunchMoveCommand if there isn't any other command
                if (_entity.Command == null || 
                    !(_entity.Command is LaunchMoveCommand))
                {
                    // align entity orientation with launch host
                    _entity.AngularPos = _launchHost.AngularPos;
                    _entity.Velocity = _entity.Direction * 10;

                    // create a launch move command
                    _entity.Command = new LaunchMoveCommand();
                    _server.SendUpdateEntity(_entity);
                }

                // check if entity is far enough from the host to leave the queue
                if (_inLaunchQueue &&
                    Vector3.Distance(_entity.Position, _launchHost.Position) > _launchQueueRemoveDist)
                {
                    _launchHost.RemoveFromLaunchQueue(_entity);
                    _inLaunchQueue = false;
                }

                // check if completed launching
                if (Vector3.Distance(_entity.Position, _launchHost.Position) > _launchCompleteDist)
                {
                    _terminate = true;
                    _entity.Command = null;
                    _server.SendUpdateEntity(_entity);
                    _entity.LaunchLandHost = null;
                    _server.SendUpdateLaunchLand(_entity);

                    if (_inLaunchQueue)
                    {
                        _launchHost.RemoveFromLaunchQueue(_entity);
                        _inLaunchQueue = false;
                    }

                    if (_server.Scenario != null)
                    {
                        _server.Scenario.OnLaunchComplete(_entity);
                    }

                    foreach (Behavior b in _entity.Behaviors)
                    {
                        b.OnLaunched();
                    }
                }
            }

            base.Update(gameTime);
            return true;
        }
    }
}
