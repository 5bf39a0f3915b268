// Stand-in for XNA 4.0 Microsoft.Xna.Framework.GamerServices sign-in and profiles (the Xbox 360
// gamer services, which MonoGame does not have): local profiles only, never signed in to Xbox LIVE.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode
    {
        None,
        SinglePlayer,
        Multiplayer,
        LocalCoOp,
        LocalVersus,
        OnlineCoOp,
        OnlineVersus,
        VersusComputer,
        Stage,
        Level,
        CoOpStage,
        CoOpLevel,
        ArcadeMode,
        CampaignMode,
        ChallengeMode,
        ExplorationMode,
        PracticeMode,
        PuzzleMode,
        ScenarioMode,
        StoryMode,
        SurvivalMode,
        TutorialMode,
        DifficultyEasy,
        DifficultyMedium,
        DifficultyHard,
        DifficultyExtreme,
        Score,
        VersusScore,
        Winning,
        Losing,
        ScoreIsTied,
        Outnumbered,
        OnARoll,
        InCombat,
        BattlingBoss,
        TimeAttack,
        TryingForRecord,
        FreePlay,
        WastingTime,
        StuckOnAHardBit,
        NearlyFinished,
        LookingForGames,
        WaitingForPlayers,
        WaitingInLobby,
        SettingUpMatch,
        PlayingWithFriends,
        AtMenu,
        StartingGame,
        Paused,
        GameOver,
        WonTheGame,
        ConfiguringSettings,
        CustomizingPlayer,
        EditingLevel,
        InGameStore,
        WatchingCutscene,
        WatchingCredits,
        PlayingMinigame,
        FoundSecret,
        CornflowerBlue,

        // Names the game uses that XNA's list does not have.
        Racing,
        MainMenu,
        ToBeDetermined,
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list)
            : base(list)
        {
        }
    }

    public abstract class Gamer
    {
        internal static readonly object sync = new object();
        internal static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>();

        public static GamerCollection<SignedInGamer> SignedInGamers
        {
            get
            {
                lock (sync)
                {
                    return new GamerCollection<SignedInGamer>(signedIn.ToArray());
                }
            }
        }

        public string Gamertag { get; internal set; }
        public object Tag { get; set; }
        public bool IsDisposed { get; internal set; }

        /// <summary>
        /// Returns a new, empty profile without any lookup; XNA's GetProfile reads the gamer's
        /// actual profile.
        /// </summary>
        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsGuest { get; internal set; }
        public bool IsSignedInToLive { get; internal set; }
        public GamerPrivileges Privileges { get; private set; }
        public GamerPresence Presence { get; private set; }

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
            Presence = new GamerPresence();
        }

        internal static SignedInGamer SignIn(string gamertag, PlayerIndex playerIndex)
        {
            SignedInGamer gamer = new SignedInGamer(gamertag, playerIndex);
            lock (sync)
            {
                signedIn.Add(gamer);
            }
            return gamer;
        }

        internal void SignOut()
        {
            lock (sync)
            {
                if (!signedIn.Remove(this))
                {
                    return;
                }
            }
            IsDisposed = true;
            if (SignedOut != null)
            {
                SignedOut(null, new SignedOutEventArgs(this));
            }
        }
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// Both flags stay false unless code in this assembly sets them, whereas XNA takes them
        /// from the account's settings.
        /// </summary>
        public bool AllowOnlineSessions { get; internal set; }
        public bool AllowTradeContent { get; internal set; }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerProfile
    {
        static byte[] picture;

        /// <summary>
        /// A plain grey 64x64 PNG made at run time.
        /// </summary>
        public Stream GetGamerPicture()
        {
            if (picture == null)
            {
                picture = MakePicture(64, 64, 0x80);
            }
            // Each call returns a fresh read-only stream over the same cached bytes; XNA returns
            // the profile's actual picture.
            return new MemoryStream(picture, false);
        }

        static byte[] MakePicture(int width, int height, byte grey)
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 3];
                for (int i = 1; i < row.Length; i++)
                {
                    row[i] = grey;
                }
                for (int y = 0; y < height; y++)
                {
                    z.Write(row, 0, row.Length);
                }
            }

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            MemoryStream ihdr = new MemoryStream();
            WriteInt(ihdr, width);
            WriteInt(ihdr, height);
            ihdr.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", ihdr.ToArray());
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] chunk = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
            {
                chunk[i] = (byte)type[i];
            }
            Array.Copy(data, 0, chunk, 4, data.Length);
            WriteInt(png, data.Length);
            png.Write(chunk, 0, chunk.Length);
            WriteInt(png, (int)Crc32(chunk));
        }

        static void WriteInt(Stream s, int value)
        {
            s.WriteByte((byte)(value >> 24));
            s.WriteByte((byte)(value >> 16));
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        /// <summary>
        /// Adds nothing to GameComponent, so its updates do nothing; XNA's component pumps the
        /// gamer services on each update.
        /// </summary>
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
        {
        }

        public GamerPrivilegeException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// An IAsyncResult that is complete when it is made, for the Begin/End pairs of the stand-ins.
    /// </summary>
    internal class CompletedResult : IAsyncResult
    {
        public CompletedResult(object value, AsyncCallback callback, object state)
        {
            Value = value;
            AsyncState = state;
            if (callback != null)
            {
                callback(this);
            }
        }

        public object Value { get; private set; }
        public object AsyncState { get; private set; }
        public System.Threading.WaitHandle AsyncWaitHandle { get { return new System.Threading.ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
