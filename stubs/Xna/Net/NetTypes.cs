// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Net value types: enums, event arguments, session properties, search results, NetworkException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local = 0,
        SystemLink = 1,
        PlayerMatch = 2,
        Ranked = 3,
    }

    [Flags]
    public enum SendDataOptions
    {
        /// <summary>
        /// Only Reliable and InOrder are declared here, while the library also names None and
        /// ReliableInOrder, so code that uses those two does not compile against this stub.
        /// </summary>
        Reliable = 1,
        InOrder = 2,
    }

    public class NetworkException : Exception
    {
        public NetworkException(string message) : base(message)
        {
        }
    }

    // Eight optional integers describing a session; a search matches on the slots it sets.
    public sealed class NetworkSessionProperties
    {
        internal readonly int?[] _values = new int?[8];

        public int? this[int index]
        {
            get { return _values[index]; }
            set { _values[index] = value; }
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; }
    }

    /// <summary>
    /// Carries no gamer here, unlike the library, whose GamerLeftEventArgs has a Gamer property
    /// naming the gamer who left.
    /// </summary>
    public class GamerLeftEventArgs : EventArgs
    {
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    // Never raised: there is no host migration.
    public class HostChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Has no end reason here, whereas the library's arguments say why the session ended.
    /// </summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    // Never raised: nobody is on LIVE to send an invite.
    public class InviteAcceptedEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; }
    }

    public sealed class QualityOfService
    {
        internal QualityOfService(TimeSpan roundtrip)
        {
            AverageRoundtripTime = roundtrip;
        }

        /// <summary>
        /// Always true here, while in the library it stays false until the quality-of-service
        /// measurement has finished; the roundtrip is the time one Find probe took to connect, send
        /// its query and read the reply.
        /// </summary>
        public bool IsAvailable => true;
        public TimeSpan AverageRoundtripTime { get; }
    }

    // A snapshot of one open session, taken by Find.
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(int port, string hostGamertag, NetworkSessionProperties properties, TimeSpan roundtrip, string joinerGamertag)
        {
            Port = port;
            HostGamertag = hostGamertag;
            SessionProperties = properties;
            QualityOfService = new QualityOfService(roundtrip);
            JoinerGamertag = joinerGamertag;
        }

        internal int Port { get; }
        internal string JoinerGamertag { get; }
        public string HostGamertag { get; }
        public NetworkSessionProperties SessionProperties { get; }
        public QualityOfService QualityOfService { get; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }
}
