// Stand-in for XNA 4.0 Microsoft.Xna.Framework.Net (Xbox LIVE and System Link sessions, which
// MonoGame does not have). Sessions live in this process only: Find sees only the sessions opened
// here, and data sent by a gamer reaches the gamers of the same session.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.ExceptionServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked,
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended,
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
        Chat = 4,
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected,
    }

    public enum NetworkSessionJoinError
    {
        SessionNotFound,
        SessionNotJoinable,
        SessionFull,
    }

    public class NetworkException : Exception
    {
        public NetworkException()
        {
        }

        public NetworkException(string message)
            : base(message)
        {
        }
    }

    public class NetworkNotAvailableException : NetworkException
    {
        public NetworkNotAvailableException()
        {
        }

        public NetworkNotAvailableException(string message)
            : base(message)
        {
        }
    }

    public class NetworkSessionJoinException : NetworkException
    {
        public NetworkSessionJoinException(string message, NetworkSessionJoinError joinError)
            : base(message)
        {
            JoinError = joinError;
        }

        public NetworkSessionJoinError JoinError { get; private set; }
    }

    public class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal bool Matches(NetworkSessionProperties search)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (search.values[i].HasValue && search.values[i] != values[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public InviteAcceptedEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        /// <summary>
        /// Takes the written bytes and empties the writer, as a send does.
        /// </summary>
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            return new Vector2(x, y);
        }

        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            return new Vector3(x, y, z);
        }

        internal void SetData(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    /// <summary>
    /// One machine of a session; here each NetworkSession object is one machine.
    /// </summary>
    public sealed class NetworkMachine
    {
        internal NetworkMachine(NetworkSession session)
        {
            Session = session;
        }

        internal NetworkSession Session { get; private set; }

        public void RemoveFromSession()
        {
            Session.Leave(NetworkSessionEndReason.RemovedByHost);
        }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, Member member)
        {
            Session = session;
            Id = member;
            Gamertag = member.Gamertag;
        }

        internal Member Id { get; private set; }

        public NetworkSession Session { get; private set; }

        public bool IsHost
        {
            get { return Id.IsHost; }
        }

        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        public bool IsReady
        {
            get { return Id.IsReady; }
        }

        public NetworkMachine Machine
        {
            get { return Id.Owner.Machine; }
        }

        /// <summary>
        /// Always zero in this stub, unlike XNA, which reports the measured round trip to the
        /// gamer's machine.
        /// </summary>
        public TimeSpan RoundtripTime
        {
            get { return TimeSpan.Zero; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly Queue<Packet> inbox = new Queue<Packet>();

        internal LocalNetworkGamer(NetworkSession session, Member member)
            : base(session, member)
        {
            SignedInGamer = member.SignedInGamer;
        }

        public SignedInGamer SignedInGamer { get; private set; }

        public new bool IsReady
        {
            get { return Id.IsReady; }
            set { Id.IsReady = value; }
        }

        public bool IsDataAvailable
        {
            get
            {
                lock (NetworkSession.sync)
                {
                    return inbox.Count > 0;
                }
            }
        }

        /// <summary>
        /// Sends to every gamer of the session, this one included.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            // The options are ignored in this stub: each packet is delivered at once, never lost
            // or reordered, and can be read before the receiving session calls Update. In XNA,
            // unreliable packets can be dropped or arrive out of order, and data only moves during
            // NetworkSession.Update.
            byte[] bytes = data.TakeData();
            lock (NetworkSession.sync)
            {
                foreach (Member member in Session.Hub.Members)
                {
                    Deliver(member, bytes);
                }
            }
        }

        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.TakeData();
            lock (NetworkSession.sync)
            {
                if (Session.Hub.Members.Contains(recipient.Id))
                {
                    Deliver(recipient.Id, bytes);
                }
            }
        }

        void Deliver(Member member, byte[] bytes)
        {
            LocalNetworkGamer target = member.Owner.Find(member) as LocalNetworkGamer;
            if (target != null)
            {
                target.inbox.Enqueue(new Packet(Id, bytes));
            }
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet packet;
            lock (NetworkSession.sync)
            {
                packet = inbox.Dequeue();
                sender = Session.Find(packet.Sender);
            }
            data.SetData(packet.Data);
            return packet.Data.Length;
        }

        struct Packet
        {
            public Packet(Member sender, byte[] data)
            {
                Sender = sender;
                Data = data;
            }

            public readonly Member Sender;
            public readonly byte[] Data;
        }
    }

    /// <summary>
    /// A gamer of a session as every machine sees it.
    /// </summary>
    internal class Member
    {
        public string Gamertag;
        public SignedInGamer SignedInGamer;
        public NetworkSession Owner;
        public bool IsHost;
        public bool IsReady;
    }

    /// <summary>
    /// The session shared by the machines (NetworkSession objects) that joined it.
    /// </summary>
    internal class Hub
    {
        public NetworkSessionType Type;
        public int MaxGamers;
        public int PrivateGamerSlots;
        public NetworkSessionProperties Properties;
        public NetworkSessionState State;
        public readonly List<Member> Members = new List<Member>();
        public readonly List<NetworkSession> Machines = new List<NetworkSession>();
    }

    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(Hub hub, IEnumerable<SignedInGamer> localGamers)
        {
            Hub = hub;
            LocalGamers = new List<SignedInGamer>(localGamers);
            HostGamertag = hub.Members.Count > 0 ? hub.Members[0].Gamertag : "";
            CurrentGamerCount = hub.Members.Count;
            OpenPublicGamerSlots = Math.Max(0, hub.MaxGamers - hub.PrivateGamerSlots - hub.Members.Count);
        }

        internal Hub Hub { get; private set; }
        internal List<SignedInGamer> LocalGamers { get; private set; }

        public string HostGamertag { get; private set; }
        public int CurrentGamerCount { get; private set; }
        public int OpenPublicGamerSlots { get; private set; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
            : base(list)
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class NetworkSession : IDisposable
    {
        internal static readonly object sync = new object();
        static readonly List<Hub> openHubs = new List<Hub>();

        readonly List<NetworkGamer> gamers = new List<NetworkGamer>();
        readonly Queue<EventArgs> events = new Queue<EventArgs>();
        readonly bool isHost;

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        NetworkSession(Hub hub, bool isHost)
        {
            Hub = hub;
            this.isHost = isHost;
            Machine = new NetworkMachine(this);
        }

        internal Hub Hub { get; private set; }
        internal NetworkMachine Machine { get; private set; }

        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Stored but never read in this stub, so it adds no delay, unlike XNA, where a nonzero
        /// value holds sent packets back by that time.
        /// </summary>
        public TimeSpan SimulatedLatency { get; set; }

        public bool IsHost
        {
            get { return isHost; }
        }

        public NetworkSessionType SessionType
        {
            get { return Hub.Type; }
        }

        public int MaxGamers
        {
            get { return Hub.MaxGamers; }
        }

        public NetworkSessionState SessionState
        {
            get { return Hub.State; }
        }

        public bool IsEveryoneReady
        {
            get
            {
                lock (sync)
                {
                    return Hub.Members.TrueForAll(m => m.IsReady);
                }
            }
        }

        public NetworkGamer Host
        {
            get
            {
                lock (sync)
                {
                    return gamers.Find(g => g.IsHost);
                }
            }
        }

        public GamerCollection<NetworkGamer> AllGamers
        {
            get
            {
                lock (sync)
                {
                    return new GamerCollection<NetworkGamer>(gamers.ToArray());
                }
            }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get
            {
                lock (sync)
                {
                    List<LocalNetworkGamer> list = new List<LocalNetworkGamer>();
                    foreach (NetworkGamer gamer in gamers)
                    {
                        if (gamer is LocalNetworkGamer)
                        {
                            list.Add((LocalNetworkGamer)gamer);
                        }
                    }
                    return new GamerCollection<LocalNetworkGamer>(list);
                }
            }
        }

        public GamerCollection<NetworkGamer> RemoteGamers
        {
            get
            {
                lock (sync)
                {
                    return new GamerCollection<NetworkGamer>(gamers.FindAll(g => !g.IsLocal));
                }
            }
        }

        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            CheckPrivileges(sessionType, localGamers);
            Hub hub = new Hub();
            hub.Type = sessionType;
            // Any value is kept in this stub, unlike XNA, which throws ArgumentOutOfRangeException
            // when maxGamers is outside 2 to 31.
            hub.MaxGamers = maxGamers;
            hub.PrivateGamerSlots = privateGamerSlots;
            hub.Properties = sessionProperties ?? new NetworkSessionProperties();
            NetworkSession session = new NetworkSession(hub, true);
            lock (sync)
            {
                session.Enter(localGamers);
                if (sessionType != NetworkSessionType.Local)
                {
                    openHubs.Add(hub);
                }
            }
            return session;
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return Begin(() => Create(sessionType, localGamers, maxGamers, privateGamerSlots, sessionProperties), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)End(result);
        }

        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            CheckPrivileges(sessionType, localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            lock (sync)
            {
                foreach (Hub hub in openHubs)
                {
                    if (hub.Type == sessionType && (searchProperties == null || hub.Properties.Matches(searchProperties)))
                    {
                        found.Add(new AvailableNetworkSession(hub, localGamers));
                    }
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return Begin(() => Find(sessionType, localGamers, searchProperties), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)End(result);
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            lock (sync)
            {
                Hub hub = availableSession.Hub;
                if (!openHubs.Contains(hub))
                {
                    throw new NetworkSessionJoinException("The session was not found.", NetworkSessionJoinError.SessionNotFound);
                }
                if (hub.Members.Count + availableSession.LocalGamers.Count > hub.MaxGamers - hub.PrivateGamerSlots)
                {
                    throw new NetworkSessionJoinException("The session is full.", NetworkSessionJoinError.SessionFull);
                }
                if (hub.State == NetworkSessionState.Playing)
                {
                    throw new NetworkSessionJoinException("The game has started.", NetworkSessionJoinError.SessionNotJoinable);
                }
                NetworkSession session = new NetworkSession(hub, false);
                session.Enter(availableSession.LocalGamers);
                return session;
            }
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Begin(() => Join(availableSession), callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)End(result);
        }

        /// <summary>
        /// No invitation ever arrives here, so there is nothing to join.
        /// </summary>
        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            return Begin(() => { throw new NetworkSessionJoinException("There is no invitation.", NetworkSessionJoinError.SessionNotFound); }, callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return (NetworkSession)End(result);
        }

        public void StartGame()
        {
            // Any machine can call this in any state in this stub, and no game-started event is
            // raised. XNA throws InvalidOperationException unless the host calls it from the
            // lobby.
            Hub.State = NetworkSessionState.Playing;
        }

        /// <summary>
        /// Back to the lobby, where every gamer is not ready again.
        /// </summary>
        public void EndGame()
        {
            lock (sync)
            {
                // This stub has no host or Playing-state check, and no game-ended event is raised.
                // XNA throws InvalidOperationException when the caller is not the host.
                Hub.State = NetworkSessionState.Lobby;
                foreach (Member member in Hub.Members)
                {
                    member.IsReady = false;
                }
            }
        }

        /// <summary>
        /// Raises the joined, left and ended events that came in since the last call.
        /// </summary>
        public void Update()
        {
            while (true)
            {
                EventArgs e;
                lock (sync)
                {
                    if (events.Count == 0)
                    {
                        return;
                    }
                    e = events.Dequeue();
                }
                if (e is GamerJoinedEventArgs)
                {
                    if (GamerJoined != null)
                    {
                        GamerJoined(this, (GamerJoinedEventArgs)e);
                    }
                }
                else if (e is GamerLeftEventArgs)
                {
                    if (GamerLeft != null)
                    {
                        GamerLeft(this, (GamerLeftEventArgs)e);
                    }
                }
                else if (SessionEnded != null)
                {
                    SessionEnded(this, (NetworkSessionEndedEventArgs)e);
                }
            }
        }

        /// <summary>
        /// Leaves the session; when the host leaves, the session ends for everyone.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                if (IsDisposed)
                {
                    return;
                }
                Leave(null);
                if (isHost)
                {
                    openHubs.Remove(Hub);
                    foreach (NetworkSession machine in Hub.Machines.ToArray())
                    {
                        machine.Leave(NetworkSessionEndReason.HostEndedSession);
                    }
                }
            }
        }

        internal NetworkGamer Find(Member member)
        {
            return gamers.Find(g => g.Id == member);
        }

        /// <summary>
        /// Adds this machine's gamers; every machine sees them join.
        /// </summary>
        void Enter(IEnumerable<SignedInGamer> localGamers)
        {
            foreach (Member member in Hub.Members)
            {
                Add(new NetworkGamer(this, member));
            }
            Hub.Machines.Add(this);
            foreach (SignedInGamer signedInGamer in localGamers)
            {
                Member member = new Member();
                member.Gamertag = signedInGamer.Gamertag;
                member.SignedInGamer = signedInGamer;
                member.Owner = this;
                member.IsHost = isHost && Hub.Members.Count == 0;
                Hub.Members.Add(member);
                foreach (NetworkSession machine in Hub.Machines)
                {
                    machine.Add(machine == this ? new LocalNetworkGamer(machine, member) : new NetworkGamer(machine, member));
                }
            }
        }

        void Add(NetworkGamer gamer)
        {
            gamers.Add(gamer);
            events.Enqueue(new GamerJoinedEventArgs(gamer));
        }

        /// <summary>
        /// Removes this machine and its gamers from the session; the other machines see them leave.
        /// A reason means the session ended for this machine without its own Dispose.
        /// </summary>
        internal void Leave(NetworkSessionEndReason? reason)
        {
            lock (sync)
            {
                if (IsDisposed)
                {
                    return;
                }
                IsDisposed = true;
                if (reason.HasValue)
                {
                    events.Enqueue(new NetworkSessionEndedEventArgs(reason.Value));
                }
                Hub.Machines.Remove(this);
                foreach (Member member in Hub.Members.FindAll(m => m.Owner == this))
                {
                    Hub.Members.Remove(member);
                    foreach (NetworkSession machine in Hub.Machines)
                    {
                        NetworkGamer gamer = machine.Find(member);
                        gamer.IsDisposed = true;
                        machine.gamers.Remove(gamer);
                        machine.events.Enqueue(new GamerLeftEventArgs(gamer));
                    }
                }
                foreach (NetworkGamer gamer in gamers)
                {
                    gamer.IsDisposed = true;
                }
            }
        }

        static void CheckPrivileges(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers)
        {
            if (sessionType != NetworkSessionType.PlayerMatch && sessionType != NetworkSessionType.Ranked)
            {
                return;
            }
            foreach (SignedInGamer gamer in localGamers)
            {
                if (!gamer.IsSignedInToLive || !gamer.Privileges.AllowOnlineSessions)
                {
                    throw new GamerPrivilegeException("An Xbox LIVE session needs gamers signed in to Xbox LIVE.");
                }
            }
        }

        static IAsyncResult Begin(Func<object> work, AsyncCallback callback, object asyncState)
        {
            object value;
            try
            {
                // The work runs to the end inside the Begin call, so the operation has already
                // finished when the IAsyncResult is returned. XNA runs it in the background.
                value = work();
            }
            catch (Exception e)
            {
                value = ExceptionDispatchInfo.Capture(e);
            }
            return new CompletedResult(value, callback, asyncState);
        }

        static object End(IAsyncResult result)
        {
            object value = ((CompletedResult)result).Value;
            if (value is ExceptionDispatchInfo)
            {
                ((ExceptionDispatchInfo)value).Throw();
            }
            return value;
        }
    }
}
