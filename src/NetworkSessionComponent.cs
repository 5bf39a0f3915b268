using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using AsLib;
using DorvaBex.Main.Localization;

namespace Main
{
    /// <summary>
    /// ネットワークセッションの共通処理
    /// Lives in Game.Components while a game session is open: it tells of gamers joining and
    /// leaving, and goes back to the main menu with a message when the session ends. The screens
    /// that use the session (the lobby, GameMain) call the session's Update, which raises them.
    /// </summary>
    public class NetworkSessionComponent : GameComponent
    {
        /// <summary>
        /// A session holds the four runners.
        /// </summary>
        public const int MaxGamers = 4;

        private ScreenManager screenManager;
        private NetworkSession networkSession;

        private NetworkSessionComponent(ScreenManager screenManager, NetworkSession networkSession)
            : base(screenManager.Game)
        {
            this.screenManager = screenManager;
            this.networkSession = networkSession;

            networkSession.GamerJoined += GamerJoined;
            networkSession.GamerLeft += GamerLeft;
            networkSession.SessionEnded += SessionEnded;
        }

        /// <summary>
        /// Registers a newly created or joined session; a session still registered is left.
        /// </summary>
        public static void Create(ScreenManager screenManager, NetworkSession networkSession)
        {
            NetworkSessionComponent self = FindSessionComponent(screenManager.Game);
            if (self != null)
            {
                self.Dispose();
            }
            screenManager.Game.Components.Add(new NetworkSessionComponent(screenManager, networkSession));
        }

        /// <summary>
        /// Local sessions take every signed-in profile; network sessions only the profile of the
        /// given pad. Called from the P2P sharing thread as well, so it only reads.
        /// </summary>
        public static IEnumerable<SignedInGamer> ChooseGamers(NetworkSessionType sessionType, PlayerIndex playerIndex)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>();

            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (sessionType == NetworkSessionType.Local || gamer.PlayerIndex == playerIndex)
                {
                    gamers.Add(gamer);
                }
            }

            // Without a profile no session can be made.
            if (gamers.Count == 0)
            {
                throw new GamerPrivilegeException();
            }

            return gamers;
        }

        /// <summary>
        /// Joins the session of an accepted invite, leaving the current one first, then opens
        /// the lobby.
        /// </summary>
        public static void InviteAccepted(ScreenManager screenManager, InviteAcceptedEventArgs e)
        {
            NetworkSessionComponent self = FindSessionComponent(screenManager.Game);
            if (self != null)
            {
                self.Dispose();
            }

            try
            {
                IAsyncResult asyncResult = NetworkSession.BeginJoinInvited(ChooseGamers(NetworkSessionType.PlayerMatch, e.Gamer.PlayerIndex), null, null);

                NetworkBusyScreen busyScreen = new NetworkBusyScreen(asyncResult);
                busyScreen.OperationCompleted += delegate(object sender, OperationCompletedEventArgs e2)
                {
                    try
                    {
                        NetworkSession networkSession = NetworkSession.EndJoinInvited(e2.AsyncResult);
                        Create(screenManager, networkSession);

                        Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                        LoadingScreen.Load(screenManager, false, null, e.Gamer.PlayerIndex, new Game00.BackgroundScreen(), new JoinPlayerScreen(networkSession));
                    }
                    catch (Exception exception)
                    {
                        screenManager.AddScreen(new NetworkErrorScreen(exception), e.Gamer.PlayerIndex);
                    }
                };
                screenManager.AddScreen(busyScreen, e.Gamer.PlayerIndex);
            }
            catch (Exception exception)
            {
                screenManager.AddScreen(new NetworkErrorScreen(exception), e.Gamer.PlayerIndex);
            }
        }

        /// <summary>
        /// Asks to end (host) or leave (guest) the session; Yes leaves it and returns to the main
        /// menu.
        /// </summary>
        public static void LeaveSession(ScreenManager screenManager, PlayerIndex playerIndex)
        {
            NetworkSessionComponent self = FindSessionComponent(screenManager.Game);
            if (self == null)
            {
                return;
            }

            string message = self.networkSession.IsHost ? Strings.ConfirmEndSession : Strings.ConfirmLeaveSession;
            MessageBoxYesNoScreen confirmMessageBox = new MessageBoxYesNoScreen(message,
                delegate(object sender, PlayerIndexEventArgs e)
                {
                    Program.game.SE_PlayOK();
                    self.Dispose();
                    LoadingScreen.Load(screenManager, false, null, null, new Game00.BackgroundScreen(), new Game00.MainMenuScreen());
                });
            screenManager.AddScreen(confirmMessageBox, playerIndex);
        }

        private static NetworkSessionComponent FindSessionComponent(Game game)
        {
            foreach (IGameComponent component in game.Components)
            {
                if (component is NetworkSessionComponent)
                {
                    return component as NetworkSessionComponent;
                }
            }
            return null;
        }

        private void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (!e.Gamer.IsLocal)
            {
                Program.game.messageDisplay.ShowMessage(Strings.Network_GamerJoined, e.Gamer.Gamertag);
            }
        }

        private void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (!e.Gamer.IsLocal)
            {
                Program.game.messageDisplay.ShowMessage(Strings.Network_GamerLeft, e.Gamer.Gamertag);
            }
        }

        /// <summary>
        /// The session ended without this machine leaving it: back to the main menu with the
        /// reason.
        /// </summary>
        private void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            string message;
            switch (e.EndReason)
            {
                case NetworkSessionEndReason.HostEndedSession:
                    message = Strings.ErrorHostEndedSession;
                    break;
                case NetworkSessionEndReason.RemovedByHost:
                    message = Strings.ErrorRemovedByHost;
                    break;
                default:
                    message = Strings.ErrorDisconnected;
                    break;
            }

            Dispose();

            LoadingScreen.Load(screenManager, false, null, null, new Game00.BackgroundScreen(), new Game00.MainMenuScreen(), new MessageBoxOKScreen(message, null));
        }

        /// <summary>
        /// Leaves the session and drops this component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Game.Components.Remove(this);

                if (networkSession != null)
                {
                    networkSession.GamerJoined -= GamerJoined;
                    networkSession.GamerLeft -= GamerLeft;
                    networkSession.SessionEnded -= SessionEnded;
                    if (!networkSession.IsDisposed)
                    {
                        networkSession.Dispose();
                    }
                    networkSession = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
