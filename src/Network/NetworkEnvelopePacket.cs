/*
 * Wraps another packet as an opaque byte payload. Setting Payload serializes the packet through
 * the registrar, and every get deserializes a fresh object. Pack and Unpack move only the
 * length-prefixed bytes.
 */
namespace TelnoVel.Lotus.Network
{
    public class NetworkEnvelopePacket : NetworkPacket
    {
        public byte[] payload;


        public NetworkPacket Payload
        {
            get
            {
                return NetworkPacketRegistrar.Deserialize(payload);
            }
            set
            {
                payload = NetworkPacketRegistrar.SerializeToByteArray(value);
            }
        }


        public override void Pack(NetworkPacketWriter pw)
        {
            pw.WriteByteArray(payload);
        }

        public override void Unpack(NetworkPacketReader pr)
        {
            payload = pr.ReadByteArray();
        }
    }
}
