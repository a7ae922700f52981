/*
 * Once per timer tick, sets the entity's energy split to a preset chosen from its Z energy level.
 * It tells the server only when the split actually changed.
 */
using Microsoft.Xna.Framework;


namespace TelnoVel.Lotus.Zone
{
    public class EnergyDistributionBehavior : Behavior
    {
        private ZoneServer _server;

        public EnergyDistributionBehavior(ZoneServer server, Entity entity)
            : base(entity)
        {
            _server = server;
            SetTimer(1);
        }

        protected override void OnTimer()
        {
            Vector3 oldEnergyDist = _entity.EnergyDistribution;

            // modify energy distribution here
            if (_entity.CurrentEnergy.Z < 0.1f * _entity.MaxEnergy)
            {
                // Between 10% and 50% of MaxEnergy neither branch runs, so the previous split is
                // kept.
                _entity.EnergyDistribution = new Vector3(0.25f, 0.25f, 0.5f);
            }
            else if (_entity.CurrentEnergy.Z > 0.5f * _entity.MaxEnergy)
            {
                _entity.EnergyDistribution = new Vector3(0.3333f, 0.3333f, 0.3333f);
            }

            if (oldEnergyDist != _entity.EnergyDistribution)
            {
                _server.SendUpdateEnergy(_entity);
            }

            SetTimer(1);

        }
    }
}
