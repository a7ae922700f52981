/*
 * Steers an entity toward its launch host's heading and thrusts forward each step, until the host
 * is gone.
 */
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;
using TelnoVel.Lotus.Zone;

namespace TelnoVel.Lotus.Zone
{
public class LaunchMoveCommand : Command
{
    private PIDController _angularController;

    public LaunchMoveCommand()
    {
        _angularController = new PIDController(GameConstants.PIDArgs_Ship);
    }
	
	public override bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
	{
		if (entity.LaunchLandHost == null)
			return true; // remove the command
			
		// Wraps the heading error into about [-Pi, Pi] so the turn takes the short way; the PID
		// output is clamped to ±1 and scaled by TurnRate.
		float turnAmount = entity.LaunchLandHost.AngularPos - entity.AngularPos;
		if (turnAmount > MathHelper.Pi)
			turnAmount -= MathHelper.TwoPi;
		else if (turnAmount < -MathHelper.Pi)
			turnAmount += MathHelper.TwoPi;
			
        angularAcc = entity.TurnRate * MathHelper.Clamp(_angularController.Evaluate(turnAmount), -1, 1);
		acceleration = entity.Direction * entity.Thrust * entity.InvMass;
		return false;
	}
	
    public override void Pack(NetworkPacketWriter pw)
    {
    }

    public override void Unpack(NetworkPacketReader pr)
    {
    }
}

}
