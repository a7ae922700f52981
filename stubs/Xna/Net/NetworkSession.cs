// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Net.NetworkSession: System Link sessions between processes over TCP on 127.0.0.1, the host being the hub.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    // Hosts listen on the first free port of [LOTUS_NET_PORT (default 31400), +7]; Find probes that range.
    // Wire: frames of [int32 length][byte kind][body]. A client sends Join, Ready and Data (to one gamer or
    // everyone) to the host; the host applies them and relays, and sends each client, once per Update, all it
    // queued for it since the last one, closed by BatchEnd. A client takes in only whole batches.
    // Events and state changes wait as items in the inbox and are raised by Update(), on its caller's thread, in
    // order; Update stops at the first data item, and ReceiveData serves data up to the next event.
    public sealed class NetworkSession : IDisposable
    {
        const int PortCount = 8;
        const byte Everyone = 255;

        enum Kind : byte
        {
            Query = 1, Info, Join, Welcome, Reject, Joined, Left, Ready, Props, State, Data, BatchEnd, Ended,
        }

        // Something that happened, waiting for Update (or, for Data, for ReceiveData).
        sealed class Item
        {
            public Item(Kind kind)
            {
                Kind = kind;
            }

            public readonly Kind Kind;
            public byte Id;
            public bool Flag;
            public byte[] Data;
            public int?[] Props;
            public NetworkGamer Gamer;
            public Connection Conn;
            public string Gamertag;
        }

        sealed class Connection
        {
            public Connection(TcpClient client)
            {
                Client = client;
                Client.NoDelay = true;
                Stream = client.GetStream();
            }

            public readonly TcpClient Client;
            public readonly NetworkStream Stream;
            public List<byte[]> Out = new List<byte[]>();
            // The gamer at the other end: a joined client on the host, the host on a client.
            public NetworkGamer Gamer;
        }

        readonly object _lock = new object();
        readonly Queue<Item> _inbox = new Queue<Item>();
        readonly List<Connection> _conns = new List<Connection>();
        readonly NetworkSessionProperties _properties = new NetworkSessionProperties();
        readonly ManualResetEventSlim _firstBatch = new ManualResetEventSlim();
        int?[] _sentProperties;
        LocalNetworkGamer _local;
        NetworkGamer _host;
        volatile GamerCollection<NetworkGamer> _allGamers = new GamerCollection<NetworkGamer>(new List<NetworkGamer>());
        GamerCollection<LocalNetworkGamer> _localGamers;
        TcpListener _listener;
        int _maxGamers;
        byte _nextId = 1;
        volatile bool _playing;
        volatile bool _disposed;

        NetworkSession()
        {
        }

        // Never raised: invites come through LIVE, which nobody is signed in to.
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        // Copy-on-write: another thread may enumerate while gamers join or leave.
        public GamerCollection<NetworkGamer> AllGamers => _allGamers;
        public GamerCollection<LocalNetworkGamer> LocalGamers => _localGamers;
        public NetworkGamer Host => _host;
        public bool IsHost => _local.IsHost;
        public int MaxGamers => _maxGamers;
        public NetworkSessionProperties SessionProperties => _properties;
        public bool IsEveryoneReady => _allGamers.All(g => g.IsReady);

        static int BasePort => int.TryParse(Environment.GetEnvironmentVariable("LOTUS_NET_PORT"), out int port) ? port : 31400;

        // privateGamerSlots is ignored: only LIVE sessions have private slots, and they are refused.
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return AsyncResults.Run(() => Create(sessionType, localGamers, maxGamers, sessionProperties), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result) => AsyncResults.End<NetworkSession>(result);

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return AsyncResults.Run(() => Find(sessionType, localGamers, searchProperties), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result) => AsyncResults.End<AvailableNetworkSessionCollection>(result);

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return AsyncResults.Run(() => Join(availableSession), callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result) => AsyncResults.End<NetworkSession>(result);

        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            // Fails on every call with NetworkException, whereas in the library this joins the
            // session whose invitation was accepted.
            return AsyncResults.Run<NetworkSession>(() => throw new NetworkException("No invitation has been accepted."), callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result) => AsyncResults.End<NetworkSession>(result);

        // Nobody is signed in to LIVE, so LIVE sessions are refused as for a gamer without that privilege.
        static void RefuseLive(NetworkSessionType sessionType)
        {
            if (sessionType == NetworkSessionType.PlayerMatch || sessionType == NetworkSessionType.Ranked)
                throw new GamerPrivilegeException("This session type needs a gamer signed in to LIVE.");
        }

        static string GamertagOf(IEnumerable<SignedInGamer> localGamers)
        {
            // Only the first non-null gamer counts, and without one the default gamertag is used,
            // so each machine has a single local gamer; the library makes a network gamer of every
            // signed-in gamer passed, up to four per machine.
            SignedInGamer gamer = localGamers?.FirstOrDefault(g => g != null);
            return gamer != null ? gamer.Gamertag : Gamer.DefaultGamertag;
        }

        static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, NetworkSessionProperties properties)
        {
            RefuseLive(sessionType);
            NetworkSession session = new NetworkSession();
            // Stored as given with no range check, while the library refuses a maxGamers outside 2
            // to 31. Here a value of 1 makes AddJoiner turn away every joiner, because the host's
            // Joined item is applied before any Join item and already fills the one place.
            session._maxGamers = maxGamers;
            session._local = new LocalNetworkGamer(session, 0, GamertagOf(localGamers));
            session._host = session._local;
            session._localGamers = new GamerCollection<LocalNetworkGamer>(new[] { session._local });
            if (properties != null)
                properties._values.CopyTo(session._properties._values, 0);
            session._sentProperties = (int?[])session._properties._values.Clone();
            session._inbox.Enqueue(new Item(Kind.Joined) { Gamer = session._local });
            if (sessionType == NetworkSessionType.SystemLink)
            {
                session._listener = Listen();
                new Thread(session.AcceptLoop) { IsBackground = true }.Start();
            }
            return session;
        }

        static TcpListener Listen()
        {
            for (int port = BasePort; port < BasePort + PortCount; port++)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                    return listener;
                }
                catch (SocketException)
                {
                }
            }
            throw new NetworkException("No free port to host a session on.");
        }

        // Open sessions of this machine that are in the lobby, have room, and match every search slot that is set.
        static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties search)
        {
            RefuseLive(sessionType);
            if (sessionType == NetworkSessionType.Local)
                throw new ArgumentException("Local sessions cannot be searched for.");
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            for (int port = BasePort; port < BasePort + PortCount; port++)
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        Stopwatch watch = Stopwatch.StartNew();
                        if (!client.ConnectAsync(IPAddress.Loopback, port).Wait(500))
                            continue;
                        client.ReceiveTimeout = 1000;
                        client.GetStream().Write(Frame(Kind.Query));
                        byte[] frame = ReadFrame(client.GetStream());
                        TimeSpan roundtrip = watch.Elapsed;
                        if ((Kind)frame[0] != Kind.Info)
                            continue;
                        BinaryReader r = Body(frame);
                        bool playing = r.ReadBoolean();
                        int count = r.ReadInt32();
                        int max = r.ReadInt32();
                        string hostGamertag = r.ReadString();
                        NetworkSessionProperties properties = new NetworkSessionProperties();
                        ReadProps(r, properties._values);
                        bool matches = search == null || Enumerable.Range(0, 8).All(i => search[i] == null || search[i] == properties[i]);
                        if (!playing && count < max && matches)
                            found.Add(new AvailableNetworkSession(port, hostGamertag, properties, roundtrip, GamertagOf(localGamers)));
                    }
                }
                catch (Exception)
                {
                    // Nothing of ours on that port.
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        // Completes once the host's first batch (its welcome, and what its GamerJoined handlers sent) is in.
        static NetworkSession Join(AvailableNetworkSession available)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(IPAddress.Loopback, available.Port);
                client.ReceiveTimeout = 10000;
                Connection c = new Connection(client);
                Write(c, new[] { Frame(Kind.Join, w => w.Write(available.JoinerGamertag)) });
                byte[] frame = ReadFrame(c.Stream);
                if ((Kind)frame[0] != Kind.Welcome)
                    throw new NetworkException("The session is full, playing or gone.");
                client.ReceiveTimeout = 0;

                NetworkSession session = new NetworkSession();
                BinaryReader r = Body(frame);
                byte localId = r.ReadByte();
                session._maxGamers = r.ReadInt32();
                ReadProps(r, session._properties._values);
                for (int n = r.ReadInt32(); n > 0; n--)
                {
                    NetworkGamer gamer = session.ReadGamer(r, localId);
                    if (gamer.Id == localId)
                        session._local = (LocalNetworkGamer)gamer;
                    session._inbox.Enqueue(new Item(Kind.Joined) { Gamer = gamer });
                }
                session._localGamers = new GamerCollection<LocalNetworkGamer>(new[] { session._local });
                c.Gamer = session._host;
                session._conns.Add(c);
                new Thread(() => session.ClientReadLoop(c)) { IsBackground = true }.Start();
                session._firstBatch.Wait();
                return session;
            }
            catch (Exception)
            {
                client.Close();
                throw;
            }
        }

        NetworkGamer ReadGamer(BinaryReader r, byte localId)
        {
            byte id = r.ReadByte();
            string gamertag = r.ReadString();
            NetworkGamer gamer = id == localId ? new LocalNetworkGamer(this, id, gamertag) : new NetworkGamer(this, id, gamertag);
            gamer._isReady = r.ReadBoolean();
            if (gamer.IsHost)
                _host = gamer;
            return gamer;
        }

        static void WriteGamer(BinaryWriter w, NetworkGamer gamer)
        {
            w.Write(gamer.Id);
            w.Write(gamer.Gamertag);
            w.Write(gamer._isReady);
        }

        static void WriteProps(BinaryWriter w, int?[] values)
        {
            foreach (int? value in values)
            {
                w.Write(value.HasValue);
                w.Write(value ?? 0);
            }
        }

        static void ReadProps(BinaryReader r, int?[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                bool hasValue = r.ReadBoolean();
                int value = r.ReadInt32();
                values[i] = hasValue ? value : (int?)null;
            }
        }

        static byte[] Frame(Kind kind, Action<BinaryWriter> body = null)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write(0);
            w.Write((byte)kind);
            body?.Invoke(w);
            w.Flush();
            byte[] frame = m.ToArray();
            BinaryPrimitives.WriteInt32LittleEndian(frame, frame.Length - 4);
            return frame;
        }

        // Kind and body; throws at the end of the stream.
        static byte[] ReadFrame(Stream stream)
        {
            byte[] head = new byte[4];
            stream.ReadExactly(head);
            int length = BinaryPrimitives.ReadInt32LittleEndian(head);
            if (length < 1 || length > 1 << 20)
                throw new IOException("Not a session frame.");
            byte[] frame = new byte[length];
            stream.ReadExactly(frame);
            return frame;
        }

        static BinaryReader Body(byte[] frame) => new BinaryReader(new MemoryStream(frame, 1, frame.Length - 1));

        static byte[] ReadyFrame(NetworkGamer gamer) => Frame(Kind.Ready, w => { w.Write(gamer.Id); w.Write(gamer._isReady); });

        static byte[] DataFrame(byte id, byte[] payload) => Frame(Kind.Data, w => { w.Write(id); w.Write(payload); });

        // A failed write closes the connection; its reader thread then reports the loss.
        static void Write(Connection c, IEnumerable<byte[]> frames)
        {
            MemoryStream m = new MemoryStream();
            foreach (byte[] frame in frames)
                m.Write(frame);
            try
            {
                c.Stream.Write(m.GetBuffer(), 0, (int)m.Length);
            }
            catch (Exception)
            {
                c.Client.Close();
            }
        }

        // Caller holds _lock. To every joined client (on a client: to the host).
        void QueueAll(byte[] frame)
        {
            foreach (Connection c in _conns)
            {
                if (c.Gamer != null)
                    c.Out.Add(frame);
            }
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    Connection c = new Connection(_listener.AcceptTcpClient());
                    new Thread(() => HostReadLoop(c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        // Host side of one connection: a probe from Find, or a client.
        void HostReadLoop(Connection c)
        {
            try
            {
                while (true)
                {
                    byte[] frame = ReadFrame(c.Stream);
                    BinaryReader r = Body(frame);
                    switch ((Kind)frame[0])
                    {
                        case Kind.Query:
                            Write(c, new[] { Frame(Kind.Info, w =>
                            {
                                w.Write(_playing);
                                w.Write(_allGamers.Count);
                                w.Write(_maxGamers);
                                w.Write(_local.Gamertag);
                                WriteProps(w, _properties._values);
                            }) });
                            return;
                        case Kind.Join:
                            lock (_lock)
                            {
                                if (_disposed)
                                    return;
                                _conns.Add(c);
                                _inbox.Enqueue(new Item(Kind.Join) { Conn = c, Gamertag = r.ReadString() });
                            }
                            break;
                        case Kind.Ready:
                            r.ReadByte();
                            lock (_lock)
                                _inbox.Enqueue(new Item(Kind.Ready) { Id = c.Gamer.Id, Flag = r.ReadBoolean() });
                            break;
                        case Kind.Data:
                            byte target = r.ReadByte();
                            byte[] payload = frame[2..];
                            lock (_lock)
                            {
                                byte from = c.Gamer.Id;
                                if (target == Everyone || target == _local.Id)
                                    _inbox.Enqueue(new Item(Kind.Data) { Id = from, Data = payload });
                                byte[] relay = DataFrame(from, payload);
                                foreach (Connection other in _conns)
                                {
                                    if (other != c && other.Gamer != null && (target == Everyone || other.Gamer.Id == target))
                                        other.Out.Add(relay);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Closed by either end.
            }
            finally
            {
                lock (_lock)
                {
                    _conns.Remove(c);
                    if (c.Gamer != null && !_disposed)
                        _inbox.Enqueue(new Item(Kind.Left) { Id = c.Gamer.Id });
                }
                c.Client.Close();
            }
        }

        // Client side: whole batches go to the inbox; the end of the connection ends the session.
        void ClientReadLoop(Connection c)
        {
            List<Item> batch = new List<Item>();
            try
            {
                while (true)
                {
                    byte[] frame = ReadFrame(c.Stream);
                    BinaryReader r = Body(frame);
                    Kind kind = (Kind)frame[0];
                    if (kind == Kind.Ended)
                        break;
                    if (kind == Kind.BatchEnd)
                    {
                        lock (_lock)
                        {
                            foreach (Item queued in batch)
                                _inbox.Enqueue(queued);
                        }
                        batch.Clear();
                        _firstBatch.Set();
                        continue;
                    }
                    Item item = new Item(kind);
                    switch (kind)
                    {
                        case Kind.Joined:
                            item.Gamer = ReadGamer(r, _local.Id);
                            break;
                        case Kind.Left:
                            item.Id = r.ReadByte();
                            break;
                        case Kind.Ready:
                            item.Id = r.ReadByte();
                            item.Flag = r.ReadBoolean();
                            break;
                        case Kind.State:
                            item.Flag = r.ReadBoolean();
                            break;
                        case Kind.Props:
                            item.Props = new int?[8];
                            ReadProps(r, item.Props);
                            break;
                        case Kind.Data:
                            item.Id = r.ReadByte();
                            item.Data = frame[2..];
                            break;
                    }
                    batch.Add(item);
                }
            }
            catch (Exception)
            {
                // Lost the host, or closed by Dispose.
            }
            lock (_lock)
            {
                if (!_disposed)
                    _inbox.Enqueue(new Item(Kind.Ended));
            }
            _firstBatch.Set();
            c.Client.Close();
        }

        // Raises the waiting events in order, up to the first data; then sends what was queued, as one batch per client.
        public void Update()
        {
            while (true)
            {
                Item item;
                lock (_lock)
                {
                    if (_disposed || _inbox.Count == 0 || _inbox.Peek().Kind == Kind.Data)
                        break;
                    item = _inbox.Dequeue();
                }
                Apply(item);
            }
            if (_disposed)
                return;

            List<KeyValuePair<Connection, List<byte[]>>> batches = new List<KeyValuePair<Connection, List<byte[]>>>();
            lock (_lock)
            {
                if (IsHost && !_properties._values.SequenceEqual(_sentProperties))
                {
                    _sentProperties = (int?[])_properties._values.Clone();
                    QueueAll(Frame(Kind.Props, w => WriteProps(w, _sentProperties)));
                }
                foreach (Connection c in _conns)
                {
                    if (c.Out.Count > 0)
                    {
                        batches.Add(new KeyValuePair<Connection, List<byte[]>>(c, c.Out));
                        c.Out = new List<byte[]>();
                    }
                }
            }
            foreach (KeyValuePair<Connection, List<byte[]>> batch in batches)
            {
                batch.Value.Add(Frame(Kind.BatchEnd));
                Write(batch.Key, batch.Value);
            }
        }

        void Apply(Item item)
        {
            switch (item.Kind)
            {
                case Kind.Join:
                    AddJoiner(item.Conn, item.Gamertag);
                    break;
                case Kind.Joined:
                    // In AllGamers just before its own event, so handlers never see a gamer whose Tag is unset.
                    _allGamers = new GamerCollection<NetworkGamer>(_allGamers.Append(item.Gamer).ToList());
                    GamerJoined?.Invoke(this, new GamerJoinedEventArgs(item.Gamer));
                    break;
                case Kind.Left:
                    NetworkGamer gone = FindGamer(item.Id);
                    if (gone == null)
                        break;
                    _allGamers = new GamerCollection<NetworkGamer>(_allGamers.Where(g => g != gone).ToList());
                    if (IsHost)
                    {
                        lock (_lock)
                            QueueAll(Frame(Kind.Left, w => w.Write(item.Id)));
                    }
                    // Handlers cannot learn from the arguments who left, and by now that gamer is
                    // already gone from AllGamers.
                    GamerLeft?.Invoke(this, new GamerLeftEventArgs());
                    break;
                case Kind.Ready:
                    // A client's own flag is newer than the host's echo of it.
                    NetworkGamer gamer = FindGamer(item.Id);
                    if (gamer == null || gamer == _local)
                        break;
                    gamer._isReady = item.Flag;
                    if (IsHost)
                    {
                        lock (_lock)
                            QueueAll(ReadyFrame(gamer));
                    }
                    break;
                case Kind.Props:
                    item.Props.CopyTo(_properties._values, 0);
                    break;
                case Kind.State:
                    if (!IsHost)
                        SetPlaying(item.Flag);
                    if (item.Flag)
                        GameStarted?.Invoke(this, new GameStartedEventArgs());
                    else
                        GameEnded?.Invoke(this, new GameEndedEventArgs());
                    break;
                case Kind.Ended:
                    SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs());
                    break;
            }
        }

        // Host: a client asks to join. Ids are never reused, so the newcomer has the highest and goes last.
        void AddJoiner(Connection c, string gamertag)
        {
            NetworkGamer gamer = null;
            lock (_lock)
            {
                if (!_conns.Contains(c))
                    return;
                // A game in progress always turns joiners away here, whereas the library does so
                // only while AllowJoinInProgress is false, its default.
                if (_playing || _allGamers.Count >= _maxGamers)
                {
                    _conns.Remove(c);
                }
                else
                {
                    gamer = new NetworkGamer(this, _nextId++, gamertag);
                    List<NetworkGamer> all = _allGamers.Append(gamer).ToList();
                    QueueAll(Frame(Kind.Joined, w => WriteGamer(w, gamer)));
                    c.Gamer = gamer;
                    c.Out.Add(Frame(Kind.Welcome, w =>
                    {
                        w.Write(gamer.Id);
                        w.Write(_maxGamers);
                        WriteProps(w, _properties._values);
                        w.Write(all.Count);
                        foreach (NetworkGamer g in all)
                            WriteGamer(w, g);
                    }));
                }
            }
            if (gamer == null)
            {
                Write(c, new[] { Frame(Kind.Reject) });
                c.Client.Close();
                return;
            }
            Apply(new Item(Kind.Joined) { Gamer = gamer });
        }

        NetworkGamer FindGamer(byte id) => _allGamers.FirstOrDefault(g => g.Id == id);

        // Caller holds _lock or is a client applying the host's state. Back in the lobby, nobody is ready.
        void SetPlaying(bool playing)
        {
            _playing = playing;
            if (!playing)
            {
                foreach (NetworkGamer gamer in _allGamers)
                    gamer._isReady = false;
            }
        }

        // Host only, in the lobby; a repeated call while playing does nothing.
        public void StartGame()
        {
            lock (_lock)
            {
                if (_disposed || !IsHost || _playing)
                    return;
                SetPlaying(true);
                _inbox.Enqueue(new Item(Kind.State) { Flag = true });
                QueueAll(Frame(Kind.State, w => w.Write(true)));
            }
        }

        // Host only, while playing; every ready flag is cleared.
        public void EndGame()
        {
            lock (_lock)
            {
                if (_disposed || !IsHost || !_playing)
                    return;
                SetPlaying(false);
                _inbox.Enqueue(new Item(Kind.State) { Flag = false });
                QueueAll(Frame(Kind.State, w => w.Write(false)));
            }
        }

        internal void SetReady(NetworkGamer gamer, bool value)
        {
            if (gamer != _local)
                throw new InvalidOperationException("Only a local gamer's ready flag can be set.");
            if (_playing)
                throw new InvalidOperationException("Ready flags cannot change during a game.");
            lock (_lock)
            {
                if (_disposed)
                    return;
                gamer._isReady = value;
                QueueAll(ReadyFrame(gamer));
            }
        }

        // Any thread. The bytes are copied; a send to oneself or to everyone also comes back to the sender.
        // Sends to a gamer who has left, or on a disposed session, do nothing.
        internal void SendData(byte[] data, int offset, int count, NetworkGamer recipient)
        {
            byte[] payload = data.AsSpan(offset, count).ToArray();
            lock (_lock)
            {
                if (_disposed)
                    return;
                if (recipient == null || recipient == _local)
                    _inbox.Enqueue(new Item(Kind.Data) { Id = _local.Id, Data = payload });
                if (recipient == _local)
                    return;
                if (!IsHost)
                {
                    QueueAll(DataFrame(recipient == null ? Everyone : recipient.Id, payload));
                    return;
                }
                byte[] frame = DataFrame(_local.Id, payload);
                foreach (Connection c in _conns)
                {
                    if (c.Gamer != null && (recipient == null || c.Gamer == recipient))
                        c.Out.Add(frame);
                }
            }
        }

        internal bool IsDataAvailable
        {
            get
            {
                lock (_lock)
                    return !_disposed && _inbox.Count > 0 && _inbox.Peek().Kind == Kind.Data;
            }
        }

        internal int ReceiveData(byte[] data, out NetworkGamer sender)
        {
            Item item;
            sender = null;
            lock (_lock)
            {
                if (!IsDataAvailable)
                    return 0;
                item = _inbox.Dequeue();
            }
            item.Data.CopyTo(data, 0);
            sender = FindGamer(item.Id);
            return item.Data.Length;
        }

        // The host tells its clients the session has ended; a client just goes. Later calls do nothing.
        public void Dispose()
        {
            List<Connection> conns;
            lock (_lock)
            {
                if (_disposed)
                    return;
                _disposed = true;
                _inbox.Clear();
                conns = new List<Connection>(_conns);
            }
            _listener?.Stop();
            foreach (Connection c in conns)
            {
                if (IsHost && c.Gamer != null)
                    Write(c, new[] { Frame(Kind.Ended) });
                c.Client.Close();
            }
        }
    }
}
