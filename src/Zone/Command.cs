/*
 * A network packet with no fields whose Execute hook may adjust an entity's acceleration and
 * angular acceleration. By default it changes neither and returns true.
 */
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class Command : NetworkPacket
    {
        public virtual bool Execute(Entity entity, GameTime gameTime, ref Vector3 acceleration, ref float angularAcc)
        {
            return true;
        }
        
        public override void Pack(NetworkPacketWriter pw)
        {
        }
        
        public override void Unpack(NetworkPacketReader pr)
        {                
        }
    }
}
