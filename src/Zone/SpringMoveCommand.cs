using Microsoft.Xna.Framework;

using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    /// <summary>
    /// Class to move dynamically the ship to a point (usefull for spring move)
    /// </summary>
    public class SpringMoveCommand : Command
    {
        #region Variables
        // Position where we want the ship
        private Vector3 _pos;
        // Angular position where we want the ship
        private float _angPos;
        #endregion

        #region Initialization
        /// <summary>
        /// Default constructor
        /// </summary>
        public SpringMoveCommand()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pos">Position where we want the ship</param>
        /// <param name="angPos">Angular position where we want the ship</param>
        public SpringMoveCommand(Vector3 pos, float angPos) : this()
        {
            _pos = pos;
            _angPos = angPos;
        }

        /// <summary>
        /// Set or get the Position
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return _pos;
            }
            set
            {
                _pos = value;
            }
        }

        /// <summary>
        /// Set or get the angular position
        /// </summary>
        public float AngularPosition
        {
            get
            {
                return _angPos;
            }
            set
            {
                _angPos = value;
            }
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
            angularAcc = Helpers.NormalizeAngleNegativePiToPi(_angPos - entity.AngularPos) * 0.15f;

            acceleration = (_pos - entity.Position) * 75f * entity.InvMass;
            
            return false;
        }

        /// <summary>
        /// Pack command
        /// </summary>
        /// <param name="pw">Network packet</param>
        public override void Pack(NetworkPacketWriter pw)
        {
            pw.WriteVector3(_pos);
            pw.Write(_angPos);
        }

        /// <summary>
        /// Unpack command
        /// </summary>
        /// <param name="pr">Network packet</param>
        public override void Unpack(NetworkPacketReader pr)
        {
            _pos = pr.ReadVector3();
            _angPos = pr.ReadSingle();
        }
        #endregion
    }
}
