/*
 * Base for messages that write themselves to a packet writer and read themselves back from a
 * reader.
 */
namespace TelnoVel.Lotus.Network
{
    public abstract class NetworkPacket
    {
        public abstract void Pack(NetworkPacketWriter pw);
        public abstract void Unpack(NetworkPacketReader pr);
    }
}
