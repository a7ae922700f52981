using System;
using System.Linq;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class RunwayBehavior : Behavior
    {
        ZoneServer _server;

        public RunwayBehavior(ZoneServer server, Entity entity)
            : base(entity)
        {
            _server = server;

            SetTimer(1.0f);
        }

        bool IsLandingCandidate(Entity e)
        {
            return (e.Parent == null &&
                e.Owner == null &&
                e.LaunchLandHost == null &&
                (_entity.Team < 0 || e.Team == _entity.Team) &&
                ((e.Category == Entity.CategoryEnum.Fighter) ||
                (e.Category == Entity.CategoryEnum.Bomber)));
        }

        protected override void OnTimer()
        {
            foreach (var e in _server.Entities)
            {
                if (IsLandingCandidate(e))
                {
                    Vector3 selfpos = Vector3.Transform(e.Position, _entity.TransformNoRotateInv);

                    foreach (var lp in _entity.LandPoints)
                    {
                        //numbers in here are probably a bit fudged, there are points and distances 
		                //which could cause false readings, so we make the numbers a little more inclusive
		                //to be on the safe side

                        var bounds = new Rectangle((int)(_entity.Bounds.Center.X - lp.dist - lp.length), (int)(lp.position.Z - lp.width / 2), (int)(lp.length), (int)(lp.width));
                        if (bounds.Contains((int)selfpos.X, (int)selfpos.Z)
			                && Vector3.Dot(Vector3.Normalize(e.Velocity), _entity.Direction) > 0.75f ) //should be within ~ 41 degrees
                        {
                            e.Behaviors.Insert(0, new LandBehavior(_server, _entity, lp, e));
                        }
                    }
                }
            }
            SetTimer(1.0f);
        }
    }
}
