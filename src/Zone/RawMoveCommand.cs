/*
 * Carries a thrust fraction and a turn fraction and turns them into linear and angular
 * acceleration each time it executes. Pack and Unpack write and read the two floats in the same
 * order, thrust then turn, so both sides must keep that order.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;
#endregion

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Move command where you specify the thrust and turn amounts to use. Thrust is the percentage of thrust to 
    /// be used (in a positive, or negative direction), and -1 means the entity should go in reverse. Turn is a 
    /// percentage of turnrate to be used, negative values turn left and positive values turn right.
    /// </summary>
    public class RawMoveCommand : Command
    {
        #region Fields

        float _thrust;
        float _turn;

        #endregion

        #region Properties

        public float Thrust
        {
            get { return _thrust; }
            set { _thrust = value; }
        }

        public float Turn
        {
            get { return _turn; }
            set { _turn = value; }
        }

        #endregion

        #region Lifetime

        public RawMoveCommand()
        { }

        public RawMoveCommand(float thrust, float turn) : this()
        {
            _thrust = thrust;
            _turn = turn;
        }
        #endregion

        public override bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
        {
            // Turn scales the entity's turn rate; a turn of 0.5 with a TurnRate of 2 gives an
            // angular acceleration of 1.
            angularAcc = _turn * entity.TurnRate;
            // Linear acceleration is force over mass along the facing direction. A thrust of 1
            // with Thrust 1000 and InvMass 0.01 gives 10 along Direction, and a negative thrust
            // points it backwards.
            acceleration = entity.Direction * _thrust * entity.Thrust * entity.InvMass;
            return false;
        }

        public override void Pack(NetworkPacketWriter pw)
        {
            pw.Write(_thrust);
            pw.Write(_turn);
        }

        public override void Unpack(NetworkPacketReader pr)
        {
            _thrust = pr.ReadSingle();
            _turn = pr.ReadSingle();
        }
    }
}
