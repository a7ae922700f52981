/*
 * Tracks one satellite upload objective and fails it if the satellite is destroyed or leaves the
 * circle entity that marks the upload zone. Success is not set here; the scenario sets it through
 * the objective timer. The checks stop once the result is no longer Incomplete.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class MissionObjectiveUploadVirusToSatellite : MissionObjective
    {
        Entity _satellite;
        Entity _circle;

        public MissionObjectiveUploadVirusToSatellite(MissionBaseScenario mission, Entity satellite, Entity circle)
            : base(mission)
        {
            _satellite = satellite;
            _circle = circle;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // fail objective if satellite is destroyed or strays away from circle
            if (ObjectiveResult == Result.Incomplete)
            {
                // Destruction is checked before distance, so a destroyed satellite is always
                // reported with the destroyed reason.
                if (_satellite.Terminate)
                {
                    ResultText = "M01_FailedSatelliteDestroyed";
                    ObjectiveResult = Result.Failed;
                }
                else if (Vector3.Distance(_satellite.Position, _circle.Position) > _circle.Bounds.Radius)
                {
                    // Drifting past the circle's bounding radius from its centre fails the
                    // objective at once, even in the middle of an upload.
                    ResultText = "M01_FailedSatelliteOutOfCircle";
                    ObjectiveResult = Result.Failed;
                }
            }
        }
    }
}
