// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Net.NetworkGamer and LocalNetworkGamer: a gamer in a System Link session; the local one sends and receives.
using System;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession _session;
        internal volatile bool _isReady;

        internal NetworkGamer(NetworkSession session, byte id, string gamertag) : base(gamertag)
        {
            _session = session;
            Id = id;
        }

        // Assigned by the host, the same on every machine: the host is 0, then 1, 2, ... in join order.
        public byte Id { get; }

        // No host migration, so the host is always gamer 0.
        public bool IsHost => Id == 0;

        // Only the local gamer's flag can be set; it replicates to every machine.
        public bool IsReady
        {
            get { return _isReady; }
            set { _session.SetReady(this, value); }
        }

        // No voice chat.
        public bool IsTalking => false;
        public bool HasVoice => false;
        public bool IsMutedByLocalUser => false;
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(NetworkSession session, byte id, string gamertag) : base(session, id, gamertag)
        {
        }

        public bool IsDataAvailable => _session.IsDataAvailable;

        // One whole message; sender is the gamer in AllGamers that sent it, or null once that gamer has left.
        public int ReceiveData(byte[] data, out NetworkGamer sender) => _session.ReceiveData(data, out sender);

        // To every gamer, this one included. Delivery is always reliable and in order (TCP).
        public void SendData(byte[] data, int offset, int count, SendDataOptions options)
        {
            _session.SendData(data, offset, count, null);
        }

        public void SendData(byte[] data, int offset, int count, SendDataOptions options, NetworkGamer recipient)
        {
            if (recipient != null)
                _session.SendData(data, offset, count, recipient);
        }
    }
}
