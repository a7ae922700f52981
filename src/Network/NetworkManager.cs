/*
 * Runs a network session's lifecycle (hosting, searching, joining) as a state machine driven by
 * repeated Update calls. Each call starts or polls one asynchronous request, pumps the session,
 * and drains incoming packets. Outgoing packets are serialized into a shared buffer and sent by
 * the first local gamer; when there is no session they are looped back locally instead. Received
 * packets derived from NetworkManagerPacket are executed here, and the rest go to GameMain. The
 * host keeps a team number in each gamer's NetworkGamerInfo tag and broadcasts the whole list,
 * which clients then copy.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace TelnoVel.Lotus.Network
{
    public class NetworkManager : IDisposable
    {
        //	Maximum size of a data packet.
        const int _maxPacketSize = 4096;
        /// <summary>
        /// Session type used by the next host or search request.
        /// </summary>
        NetworkSessionType _sessionType;
        /// <summary>
        /// Requested player limit, reported by SessionMaxPlayers only while no session exists.
        /// </summary>
        int _sessionMaxPlayers;
        /// <summary>
        /// Team count: set by the host, and overwritten on clients by NotifyTeamsPacket.
        /// </summary>
        int _sessionMaxTeams;
        /// <summary>
        /// When true, hosting reserves every slot except one as a private slot.
        /// </summary>
        bool _privateSession;
        NetworkSession _session;
        /// <summary>
        /// Results of the last search, owned here and disposed when replaced or in Dispose.
        /// </summary>
        AvailableNetworkSessionCollection _availableSessions;
        /// <summary>
        /// Set by JoinGame. Null makes Update_Joining accept an invite instead, and it is cleared
        /// once the join has begun.
        /// </summary>
        AvailableNetworkSession _sessionToJoin;
        NetworkSessionProperties _sessionProps;
        /// <summary>
        /// Counts packets delivered both from the network and from loopback.
        /// </summary>
        int _recvCount;
        //	For managing async results.
        IAsyncResult _asyncResult;
        /// <summary>
        /// Set by LeaveGame while a request is pending. While it is true, Update skips the state
        /// handlers until that request completes and is ended.
        /// </summary>
        bool _asyncAbort;
        /// <summary>
        /// Records which Begin call produced _asyncResult, so the matching End call is used.
        /// </summary>
        AsyncOp _asyncOp;
        NetworkState _state;

        enum AsyncOp
        {
            None,
            Find,
            Create,
            Join,
            JoinInvited,
        }

        public NetworkState State { get { return _state; } }
        public NetworkSession Session { get { return _session; } }
        public bool IsInSession { get { return _session != null; } }

        public int SessionMaxPlayers
        {
            get
            {
                // Before a session exists, this returns the requested limit instead of the
                // session's limit.
                if (!IsInSession)
                    return _sessionMaxPlayers;
                return _session.MaxGamers;
            }
        }

        public int SessionMaxTeams
        {
            get { return _sessionMaxTeams; }
            // Changing the count makes the host redistribute all gamers at once and broadcast the
            // result.
            set { _sessionMaxTeams = value; RebalanceTeams(); }
        }

        /// <summary>
        /// Ceiling division: 8 players and 3 teams give (8 + 3 - 1) / 3 = 3 players per team.
        /// </summary>
        public int SessionMaxPlayersPerTeam { get { return (SessionMaxPlayers + SessionMaxTeams - 1) / SessionMaxTeams; } }

        public bool IsHost { get { return (IsInSession && _session.IsHost); } }

        //	Buffers for holding incoming and outgoing packets.
        byte[] _sendBuf = new byte[_maxPacketSize];
        byte[] _recvBuf = new byte[_maxPacketSize];
        public int RecvPacketCount { set { _recvCount = value; } get { return _recvCount; } }

        //	NetworkManagerPacket's
        //
        //	Network session-level management packets are handled separately, so we register
        //	them here and ensure Pack/Unpack is optimized.
        class NetworkManagerPacket : NetworkPacket
        {
            public override void Pack(NetworkPacketWriter pw) { }
            public override void Unpack(NetworkPacketReader pr) { }

            /// <summary>
            /// Called by RecievePacket with this manager and the sending gamer, which is null for
            /// looped-back packets.
            /// </summary>
            public virtual void Execute(NetworkManager network, NetworkGamer sender) { }
        }

        /// <summary>
        /// A client's request to the host to move it to another team. It carries no data, because
        /// the sender's identity is the whole request.
        /// </summary>
        class RequestSwitchTeamPacket : NetworkManagerPacket
        {
            public override void Pack(NetworkPacketWriter pw) { }
            public override void Unpack(NetworkPacketReader pr) { }

            public override void Execute(NetworkManager network, NetworkGamer sender)
            {
                // Host rebalances the teams
                if (network.IsHost && sender != null)
                {
                    // Counts members per team. Gamers with team -1 are unassigned and are skipped;
                    // the sender counts in its own team.
                    int[] teamCounts = new int[network._sessionMaxTeams];
                    foreach (NetworkGamer gamer in network._session.AllGamers)
                    {
                        int team = (gamer.Tag as NetworkGamerInfo).team;
                        if (team != -1) teamCounts[team]++;
                    }

                    int currentTeam = (sender.Tag as NetworkGamerInfo).team;
                    // Tries every other team in turn after the current one, wrapping around. For
                    // example, with 3 teams and current team 2 it tries 0 and then 1. The first
                    // team under the per-team cap wins, and if none is under the cap the sender
                    // stays where it is.
                    for (int i = 1; i < network._sessionMaxTeams; i++)
                    {
                        int nextTeam = (currentTeam + i) % network._sessionMaxTeams;
                        if (teamCounts[nextTeam] < network.SessionMaxPlayersPerTeam)
                        {
                            (sender.Tag as NetworkGamerInfo).team = nextTeam;
                            break;
                        }
                    }

                    // The teams are broadcast even when nothing changed.
                    network.SendNotifyTeams();
                }
            }
        }

        /// <summary>
        /// Host-to-client message with the team count and every gamer's team, in the host's
        /// AllGamers order.
        /// </summary>
        class NotifyTeamsPacket : NetworkManagerPacket
        {
            public int maxTeams;
            public List<int> teams;

            public override void Pack(NetworkPacketWriter pw) { pw.WritePackedInt(maxTeams); pw.WriteIntList(teams); }
            public override void Unpack(NetworkPacketReader pr) { maxTeams = pr.ReadPackedInt(); teams = pr.ReadIntList(); }

            public override void Execute(NetworkManager network, NetworkGamer sender)
            {
                // Only a client applies this, and only when the sender is the host. Looped-back
                // copies have a null sender and are ignored.
                if (!network.IsHost && sender != null && sender.IsHost)
                {
                    // Rejects a team count below 1, a list shorter than the gamer count, or any
                    // team outside -1..maxTeams-1, and leaves the current teams unchanged. Extra
                    // entries beyond the gamer count are ignored.
                    if (maxTeams < 1 || teams == null || teams.Count < network.Session.AllGamers.Count)
                        return;
                    foreach (int team in teams)
                    {
                        if (team < -1 || team >= maxTeams)
                            return;
                    }

                    // Pairs entries with gamers by position, so this depends on AllGamers having
                    // the same order as on the host.
                    int index = 0;
                    foreach (NetworkGamer gamer in network.Session.AllGamers)
                        (gamer.Tag as NetworkGamerInfo).team = teams[index++];
                    network._sessionMaxTeams = maxTeams;
                }
            }
        }

        public NetworkManager()
        {
            // Packet ids are assigned from 1000 in registration order, so RequestSwitchTeam gets
            // 1000 and NotifyTeams gets 1001. The order must match on every machine.
            int type = 1000;
            NetworkPacketRegistrar.Register(type++, typeof(RequestSwitchTeamPacket));
            NetworkPacketRegistrar.Register(type++, typeof(NotifyTeamsPacket));
        }

        public void Dispose()
        {
            if (_session != null)
            {
                _session.Dispose();
                _session = null;
            }
            if (_availableSessions != null)
                _availableSessions.Dispose();
        }

        //	Hook NetworkSession events.
        void HookSessionEvents()
        {
            _session.GameStarted += new EventHandler<GameStartedEventArgs>(Event_GameStarted);
            _session.GameEnded += new EventHandler<GameEndedEventArgs>(Event_GameEnded);
            _session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(Event_GamerJoined);
            _session.GamerLeft += new EventHandler<GamerLeftEventArgs>(Event_GamerLeft);
            _session.HostChanged += new EventHandler<HostChangedEventArgs>(Event_HostChanged);
            _session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(Event_SessionEnded);
        }

        /// <summary>
        /// Raised when the session ends underneath us: release it and go back to Idle.
        /// </summary>
        void Event_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            if (_session != null)
            {
                _session.Dispose();
                _session = null;
            }
            _state = NetworkState.Idle;
        }

        //	Respond to NetworkSession events.
        void Event_HostChanged(object sender, HostChangedEventArgs e)
        {
        }

        void Event_GamerLeft(object sender, GamerLeftEventArgs e)
        {
        }

        void Event_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Every joining gamer gets a fresh info tag, because the team code casts Tag to
            // NetworkGamerInfo. The profile arrives later through GamerProfileCallback.
            e.Gamer.Tag = new NetworkGamerInfo();
            e.Gamer.BeginGetProfile(new AsyncCallback(GamerProfileCallback), e.Gamer);

            // Host assigns team for new joiners
            if ((sender as NetworkSession).IsHost)
            {
                int[] teamCounts = new int[_sessionMaxTeams];
                foreach (NetworkGamer gamer in _session.AllGamers)
                {
                    int team = (gamer.Tag as NetworkGamerInfo).team;
                    if (team != -1) teamCounts[team]++;
                }

                // Picks the team with the fewest members, with ties going to the lowest index. For
                // example, counts {2, 1, 1} give team 1.
                int bestTeam = 0;
                for (int i = 1; i < _sessionMaxTeams; i++)
                    if (teamCounts[i] < teamCounts[bestTeam]) bestTeam = i;
                (e.Gamer.Tag as NetworkGamerInfo).team = bestTeam;

                SendNotifyTeams();
            }
        }

        // Reassign teams so everyone is on a team
        void RebalanceTeams()
        {
            // Only the host reassigns teams; clients wait for NotifyTeamsPacket.
            if (IsHost)
            {
                // First pass: a gamer keeps its team only if the team is still in range and under
                // the cap, otherwise it becomes -1. For example, dropping from 3 teams to 2
                // unassigns everyone on team 2.
                int[] teamCounts = new int[_sessionMaxTeams];
                foreach (NetworkGamer gamer in _session.AllGamers)
                {
                    int team = (gamer.Tag as NetworkGamerInfo).team;
                    if (team != -1)
                    {
                        if (team < teamCounts.Length && teamCounts[team] < SessionMaxPlayersPerTeam) teamCounts[team]++;
                        else (gamer.Tag as NetworkGamerInfo).team = -1;
                    }
                }

                // Second pass: each unassigned gamer goes to the currently smallest team. The
                // count is incremented each time, so later gamers spread across the teams.
                foreach (NetworkGamer gamer in _session.AllGamers)
                {
                    if ((gamer.Tag as NetworkGamerInfo).team == -1)
                    {
                        int bestTeam = 0;
                        for (int i = 1; i < _sessionMaxTeams; i++)
                            if (teamCounts[i] < teamCounts[bestTeam]) bestTeam = i;
                        (gamer.Tag as NetworkGamerInfo).team = bestTeam;
                        teamCounts[bestTeam]++;
                    }
                }

                SendNotifyTeams();
            }
        }

        public void RequestSwitchTeam()
        {
            // With a single team there is nowhere to switch to, so no request is sent.
            if (_sessionMaxTeams > 1)
            {
                RequestSwitchTeamPacket packet = new RequestSwitchTeamPacket();
                SendToHost(packet);
            }
        }

        /// <summary>
        /// Builds the list in AllGamers order, which NotifyTeamsPacket.Execute relies on when it
        /// pairs entries with gamers.
        /// </summary>
        void SendNotifyTeams()
        {
            if (IsHost)
            {
                NotifyTeamsPacket packet = new NotifyTeamsPacket();
                packet.maxTeams = _sessionMaxTeams;
                packet.teams = new List<int>();
                foreach (NetworkGamer gamer in _session.AllGamers)
                {
                    packet.teams.Add((gamer.Tag as NetworkGamerInfo).team);
                }
                SendToAll(packet);
            }
        }

        //	Gamer profile retrieved.
        void GamerProfileCallback(IAsyncResult asyncResult)
        {
            // AsyncState is the gamer passed to BeginGetProfile. If the profile call fails,
            // gamerProfile is left unset.
            NetworkGamer gamer = (NetworkGamer)asyncResult.AsyncState;
            try
            {
                (gamer.Tag as NetworkGamerInfo).gamerProfile = gamer.EndGetProfile(asyncResult);
            }
            catch (NetworkException) { }
            catch (GamerPrivilegeException) { }
        }

        //	Game has ended.
        void Event_GameEnded(object sender, GameEndedEventArgs e)
        {
            _state = NetworkState.GameLobby;
        }

        //	Game has started.
        void Event_GameStarted(object sender, GameStartedEventArgs e)
        {
            _state = NetworkState.GamePlay;
        }

        //	Update network state: I am currently hosting a new session.
        //	Wait for hosting to complete.
        void Update_Hosting()
        {
            // The first call begins creation and later calls poll for completion. A private
            // session reserves all slots but the host's as private.
            if (_asyncResult == null)
            {
                //	Start hosting.
                _asyncResult = NetworkSession.BeginCreate(_sessionType,
                    new SignedInGamer[] { GameMain.Instance.GetActiveSignedInGamer() }, _sessionMaxPlayers,
                    _privateSession ? _sessionMaxPlayers - 1 : 0, _sessionProps,
                    null, null);
                _asyncOp = AsyncOp.Create;
            }
            else if (_asyncResult.IsCompleted == true)
            {
                //	Hosting ended. Dispose previous session.
                if (_session != null)
                {
                    _session.Dispose();
                    _session = null;
                }
                try
                {
                    //	Session created successfully.
                    IAsyncResult result = _asyncResult;
                    // The request is cleared before EndCreate, so a throw still leaves no pending
                    // request to poll.
                    _asyncResult = null;
                    _asyncOp = AsyncOp.None;
                    _session = NetworkSession.EndCreate(result);
                    HookSessionEvents();
                    // Success goes to the lobby. On failure _session stays null and the state
                    // becomes Idle.
                    _state = NetworkState.GameLobby;
                }
                catch (Exception)
                {
                    //	Session failed to create.
                    _state = NetworkState.Idle;
                }
            }
        }

        //	Update network state: I am currently joining a session.
        //	Wait for joining to complete.
        void Update_Joining()
        {
            // The first call begins the join, either to the chosen session or to a pending invite.
            // Later calls poll for completion.
            if (_asyncResult == null)
            {
                if (_sessionToJoin != null)
                {
                    _asyncResult = NetworkSession.BeginJoin(_sessionToJoin, null, null);
                    _asyncOp = AsyncOp.Join;
                }
                else
                {
                    _asyncResult = NetworkSession.BeginJoinInvited(
                        new SignedInGamer[] { GameMain.Instance.GetActiveSignedInGamer() }, null, null);
                    _asyncOp = AsyncOp.JoinInvited;
                }
                _sessionToJoin = null;
            }
            else if (_asyncResult.IsCompleted == true)
            {
                //	Join completed. Dispose previous session.
                if (_session != null)
                {
                    _session.Dispose();
                    _session = null;
                }
                try
                {
                    // The operation is read before it is reset, so the End call matches the Begin
                    // call.
                    bool joinInvited = (_asyncOp == AsyncOp.JoinInvited);
                    IAsyncResult result = _asyncResult;
                    _asyncResult = null;
                    _asyncOp = AsyncOp.None;

                    if (!joinInvited)
                        _session = NetworkSession.EndJoin(result);
                    else
                        _session = NetworkSession.EndJoinInvited(result);
                    HookSessionEvents();
                    _state = NetworkState.GameLobby;
                }
                catch (Exception)
                {
                    //	Session failed to join.
                    _state = NetworkState.Idle;
                }
            }
        }

        //	Update network state: I am searching for available sessions.
        //	Wait for search to complete.
        void Update_Searching()
        {
            // The first call begins the search and later calls poll for completion.
            if (_asyncResult == null)
            {
                //	Start search
                _asyncResult = NetworkSession.BeginFind(_sessionType,
                    new SignedInGamer[] { GameMain.Instance.GetActiveSignedInGamer() }, _sessionProps,
                    null, null);
                _asyncOp = AsyncOp.Find;
            }
            else if (_asyncResult.IsCompleted == true)
            {
                //	Search completed. Dispose previous session.
                if (_session != null)
                {
                    _session.Dispose();
                    _session = null;
                }
                try
                {
                    IAsyncResult result = _asyncResult;
                    _asyncResult = null;
                    _asyncOp = AsyncOp.None;
                    if (_availableSessions != null)
                        _availableSessions.Dispose();
                    _availableSessions = NetworkSession.EndFind(result);
                    // Success and failure both return to Idle; callers then read SearchResults.
                    _state = NetworkState.Idle;
                }
                catch (Exception)
                {
                    //	Search failed.
                    _state = NetworkState.Idle;
                }
            }
        }

        /// <summary>
        /// Meant to be called every frame. The order is: end an aborted request, step the current
        /// state, update the session, then drain packets.
        /// </summary>
        public void Update()
        {
            // While an aborted request is still running, nothing is ended here and the state
            // handlers below are skipped.
            if (_asyncAbort == true && _asyncResult != null && _asyncResult.IsCompleted == true)
            {
                //	Consume async errors. When network requests like hosting and joining fail,
                //	we need to invoke EndXXX() so the exception is consumed. But we don't really
                //	care anymore about the result.
                try
                {
                    switch (_asyncOp)
                    {
                        case AsyncOp.Find:
                            // The aborted result is ended and disposed at once, because no one
                            // wants it any more.
                            NetworkSession.EndFind(_asyncResult).Dispose();
                            break;

                        case AsyncOp.Create:
                            NetworkSession.EndCreate(_asyncResult).Dispose();
                            break;

                        case AsyncOp.Join:
                            NetworkSession.EndJoin(_asyncResult).Dispose();
                            break;

                        case AsyncOp.JoinInvited:
                            NetworkSession.EndJoinInvited(_asyncResult).Dispose();
                            break;
                    }
                }
                catch (Exception)
                {
                    //	Request failed.
                }
                _asyncResult = null;
                _asyncAbort = false;
                _asyncOp = AsyncOp.None;
            }

            //	Update state of async requests.
            if (_asyncAbort == false)
            {
                // Idle, GameLobby and GamePlay need no polling.
                switch (_state)
                {
                    case NetworkState.Hosting:
                        {
                            Update_Hosting();
                            break;
                        }
                    case NetworkState.Joining:
                        {
                            Update_Joining();
                            break;
                        }
                    case NetworkState.Searching:
                        {
                            Update_Searching();
                            break;
                        }
                }
            }

            //	Process current network session.
            if (_session != null)
            {
                try
                {
                    //	Update multiplayer session.
                    _session.Update();
                }
                catch (NetworkException)
                {
                    //	Network issues have occurred - quit the session.
                    LeaveGame();
                }
            }

            //	Drain any incoming network packets, and deal with them.
            if (_session != null)
            {
                // Packets are read only in the lobby or during play.
                if (_state == NetworkState.GameLobby || _state == NetworkState.GamePlay)
                {
                    foreach (LocalNetworkGamer localGamer in _session.LocalGamers)
                    {
                        // Empties each local gamer's queue completely on every Update.
                        while (localGamer.IsDataAvailable == true)
                        {
                            NetworkGamer sender;

                            //	Read a network packet.
                            int recvbytes = localGamer.ReceiveData(_recvBuf, out sender);
                            // The stream is limited to the received bytes, so the reader cannot
                            // run into stale buffer data.
                            MemoryStream mem = new MemoryStream(_recvBuf, 0, recvbytes);
                            NetworkPacketReader rp = new NetworkPacketReader(mem);
                            NetworkPacket packet;
                            try
                            {
                                packet = rp.ReadPacket();
                                // A packet that does not consume exactly all received bytes, for
                                // example one with trailing bytes, is treated as malformed.
                                if (mem.Position != recvbytes)
                                    throw new Exception();
                            }
                            catch (Exception)
                            {
                                //	A malformed packet is dropped, not let out of Update.
                                continue;
                            }
                            RecievePacket(sender, packet);
                            _recvCount++;
                        }
                    }
                }
            }
        }

        //	Receive network packet.
        private void RecievePacket(NetworkGamer sender, NetworkPacket packet)
        {
            // Session-management packets act on this manager; all other packets go to the game.
            if (packet is NetworkManagerPacket)
            {
                (packet as NetworkManagerPacket).Execute(this, sender);
            }
            else
            {
                GameMain.Instance.RecievePacket(sender, packet);
            }
        }

        //	Host a new game, with the specified properties and number of players.
        public void HostGame(NetworkSessionType sessionType, NetworkSessionProperties sessionProps, int sessionMaxPlayers, int sessionMaxTeams, bool privateSession)
        {
            // Leaving first drops any previous session or request before the new settings take
            // effect.
            LeaveGame();
            _sessionType = sessionType;
            _sessionProps = sessionProps;
            _sessionMaxPlayers = sessionMaxPlayers;
            _sessionMaxTeams = sessionMaxTeams;
            _privateSession = privateSession;
            // A Local session type goes straight to GamePlay without creating a session, so later
            // sends use loopback.
            if (_sessionType == NetworkSessionType.Local)
            {
                _state = NetworkState.GamePlay;
            }
            else
            {
                _state = NetworkState.Hosting;
            }
        }

        //	Search for a game, with the specified properties and number of players.
        public void SearchForGames(NetworkSessionType sessionType, NetworkSessionProperties sessionProps)
        {
            LeaveGame();
            _sessionType = sessionType;
            _sessionProps = sessionProps;
            // The next Update call begins the search.
            _state = NetworkState.Searching;
        }

        //	Get search results.
        public AvailableNetworkSessionCollection SearchResults
        {
            get { return _availableSessions; }
        }

        //	Join the specified names session.
        public void JoinGame(AvailableNetworkSession sessionToJoin)
        {
            LeaveGame();
            // A non-null session here makes Update_Joining call BeginJoin rather than the invite
            // path.
            _sessionToJoin = sessionToJoin;
            _state = NetworkState.Joining;
        }

        //	If hosting, begin the game.
        public void StartGame()
        {
            // Only valid from the lobby. The state changes later, through the GameStarted event.
            if (_session != null && _state == NetworkState.GameLobby)
            {
                _session.StartGame();
            }
        }

        //	If playing, end the game.
        public void EndGame()
        {
            // The state returns to GameLobby through the GameEnded event.
            if (_session != null && _state == NetworkState.GamePlay)
            {
                _session.EndGame();
            }
        }

        //	Leave from any session.
        public void LeaveGame()
        {
            // In Idle there is nothing to leave.
            if (_state != NetworkState.Idle)
            {
                if (_asyncResult != null)
                {
                    // A pending request is not ended here; Update ends and disposes it once it
                    // completes.
                    _asyncAbort = true;
                }
                if (_session != null)
                {
                    _session.Dispose();
                    _session = null;
                }
                _state = NetworkState.Idle;
            }
        }

        //	Loop a packet back to this machine without going through a session.
        public void SendToLoopback(NetworkPacket packet)
        {
            // Runs the packet through the same Pack and Unpack as network traffic, so local
            // delivery behaves like remote delivery. The lock guards the shared send buffer.
            NetworkPacket loopedPacket;
            long bytesWritten;
            long bytesRead;
            lock (_sendBuf)
            {
                MemoryStream sendmem = new MemoryStream(_sendBuf, 0, _maxPacketSize);
                NetworkPacketWriter wp = new NetworkPacketWriter(sendmem);
                wp.WritePacket(packet);
                bytesWritten = sendmem.Position;
                sendmem.Position = 0;
                NetworkPacketReader rp = new NetworkPacketReader(sendmem);
                loopedPacket = rp.ReadPacket();
                bytesRead = sendmem.Position;
            }
            // A byte-count mismatch means Unpack read a different amount than Pack wrote, and it
            // throws.
            if (bytesWritten != bytesRead)
                throw new Exception();
            // The sender is null for loopback, which NetworkManagerPacket handlers check for.
            RecievePacket(null, loopedPacket);
            _recvCount++;
        }

        /// <summary>
        /// Sends reliably and in order from this machine's first local gamer to every gamer.
        /// Without a session, the packet is looped back instead.
        /// </summary>
        public void SendToAll(NetworkPacket packet)
        {
            if (_session != null)
            {
                lock (_sendBuf)
                {
                    MemoryStream sendmem = new MemoryStream(_sendBuf, 0, _maxPacketSize);
                    NetworkPacketWriter wp = new NetworkPacketWriter(sendmem);
                    wp.WritePacket(packet);
                    LocalNetworkGamer gamer = _session.LocalGamers[0];
                    gamer.SendData(_sendBuf, 0, (int)sendmem.Position, SendDataOptions.InOrder | SendDataOptions.Reliable);
                }
            }
            else
            {
                SendToLoopback(packet);
            }
        }

        public void SendToHost(NetworkPacket packet)
        {
            if (_session != null)
            {
                lock (_sendBuf)
                {
                    MemoryStream sendmem = new MemoryStream(_sendBuf, 0, _maxPacketSize);
                    NetworkPacketWriter wp = new NetworkPacketWriter(sendmem);
                    wp.WritePacket(packet);
                    LocalNetworkGamer gamer = _session.LocalGamers[0];
                    // Same as SendToAll, but addressed only to the session host.
                    gamer.SendData(_sendBuf, 0, (int)sendmem.Position, SendDataOptions.InOrder | SendDataOptions.Reliable, _session.Host);
                }
            }
            else
            {
                SendToLoopback(packet);
            }
        }

        /// <summary>
        /// Same as SendToAll, but addressed to one gamer.
        /// </summary>
        public void SendToGamer(NetworkGamer gamer, NetworkPacket packet)
        {
            if (_session != null)
            {
                lock (_sendBuf)
                {
                    MemoryStream sendmem = new MemoryStream(_sendBuf, 0, _maxPacketSize);
                    NetworkPacketWriter wp = new NetworkPacketWriter(sendmem);
                    wp.WritePacket(packet);
                    LocalNetworkGamer lg = _session.LocalGamers[0];
                    lg.SendData(_sendBuf, 0, (int)sendmem.Position, SendDataOptions.InOrder | SendDataOptions.Reliable, gamer);
                }
            }
            else
            {
                SendToLoopback(packet);
            }
        }

        /// <summary>
        /// The first local gamer, or null when there is no session.
        /// </summary>
        public NetworkGamer LocalGamer
        {
            get
            {
                if (_session == null)
                    return null;
                return _session.LocalGamers[0];
            }
        }
    }
}
