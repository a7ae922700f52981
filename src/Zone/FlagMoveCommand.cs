using Microsoft.Xna.Framework;

using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class FlagMoveCommand : Command
    {
        #region Initialization
        /// <summary>
        /// Constructor
        /// </summary>
        public FlagMoveCommand()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Execute the command
        /// </summary>
        /// <param name="entity">Entity that execute the command</param>
        /// <param name="gameTime">Timer</param>
        /// <param name="acceleration">Acceleration</param>
        /// <param name="angularAcc">Angular Acceleration</param>
        /// <returns>true if the command has been completed, false if not</returns>
        public override bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
        {
            if (entity.Target != null && entity.DistanceToEntity(entity.Target) > 10.0f)
            {
                acceleration = (entity.Target.Position - entity.Position) * 35f * entity.InvMass;
            }

            return false;
        }

        /// <summary>
        /// Pack command
        /// </summary>
        /// <param name="pw">Network packet</param>
        public override void Pack(NetworkPacketWriter pw)
        {
            
        }

        /// <summary>
        /// Unpack command
        /// </summary>
        /// <param name="pr">Network packet</param>
        public override void Unpack(NetworkPacketReader pr)
        {
            
        }
        #endregion
    }
}
