/*
 * Menu that puts the gamer into an online session of the given type, ending in the lobby. Create
 * goes straight to CreateSession, while find and quick match share FindSessions, which runs an
 * asynchronous search behind a NetworkBusyScreen. A plain search opens JoinSessionScreen, and a
 * quick match joins a session or creates one. Creating and joining both go through WaitForSession,
 * which starts the operation, waits on a busy screen, then calls GoLobby. Exceptions from starting
 * or finishing any of these operations become a NetworkErrorScreen instead of propagating. The
 * helpers are static and take the ScreenManager explicitly, so JoinSessionScreen can call them
 * too.
 */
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
    /// セッションの作成・検索画面
    /// Create a session, list the sessions found, or quick match (join the first open session,
    /// or create one when there is none). Every way ends in the lobby.
    /// </summary>
    internal class CreateOrFindSessionScreen : MenuScreen
    {
        /// <summary>
        /// Decides the title, whether creating asks about private seats, and the session type
        /// passed to every search and create.
        /// </summary>
        private NetworkSessionType sessionType;

        public CreateOrFindSessionScreen(NetworkSessionType sessionType)
            : base(GetTitle(sessionType))
        {
            this.sessionType = sessionType;

            MenuEntry createSessionMenuEntry = new MenuEntry(Strings.Network_CreateSession);
            MenuEntry findSessionsMenuEntry = new MenuEntry(Strings.Network_FindSessions);
            MenuEntry quickMatchMenuEntry = new MenuEntry(Strings.Network_QuickMatch);

            createSessionMenuEntry.Selected += CreateSessionMenuEntrySelected;
            findSessionsMenuEntry.Selected += FindSessionsMenuEntrySelected;
            quickMatchMenuEntry.Selected += QuickMatchMenuEntrySelected;

            MenuEntries.Add(createSessionMenuEntry);
            MenuEntries.Add(findSessionsMenuEntry);
            MenuEntries.Add(quickMatchMenuEntry);
        }

        /// <summary>
        /// Only PlayerMatch gets the Xbox LIVE title; any other session type gets the System Link
        /// title.
        /// </summary>
        public static string GetTitle(NetworkSessionType sessionType)
        {
            return sessionType == NetworkSessionType.PlayerMatch ? Strings.PlayGame_XBOXLive : Strings.PlayGame_SystemLink;
        }

        /// <summary>
        /// Game sessions carry 0 in property 0; the P2P sharing sessions carry 1, so neither finds
        /// the other.
        /// </summary>
        public static NetworkSessionProperties GetSessionProperties()
        {
            NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
            // The same properties object is passed to both BeginCreate and BeginFind, so a search
            // made here only matches sessions created here.
            sessionProperties[0] = 0;
            return sessionProperties;
        }

        /// <summary>
        /// Xbox LIVE sessions may keep 0 to 3 of the seats private (for invites only); a System
        /// Link session is created at once.
        /// </summary>
        private void CreateSessionMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            if (sessionType == NetworkSessionType.PlayerMatch)
            {
                // The choices are listed in order, so an entry's index equals the number of
                // private seats it asks for.
                MessageBoxSelectScreen selectScreen = new MessageBoxSelectScreen(new string[] {
                    Strings.Network_CreateSession_Private0,
                    Strings.Network_CreateSession_Private1,
                    Strings.Network_CreateSession_Private2,
                    Strings.Network_CreateSession_Private3,
                });
                for (int i = 0; i < selectScreen.MenuEntries.Count; i++)
                {
                    // A for loop shares one variable across iterations, so without this copy every
                    // handler would see its final value, 4.
                    int privateGamerSlots = i;
                    selectScreen.MenuEntries[i].Selected += delegate(object sender2, PlayerIndexEventArgs e2)
                    {
                        Program.game.SE_PlayOK();
                        // Uses e.PlayerIndex from the original menu selection rather than e2, so
                        // the gamer who chose Create is the one who creates the session.
                        CreateSession(sessionType, ScreenManager, privateGamerSlots, e.PlayerIndex);
                    };
                }
                selectScreen.Canceled += delegate(object sender2, PlayerIndexEventArgs e2)
                {
                    Program.game.SE_PlayCancel();
                };
                ScreenManager.AddScreen(selectScreen, e.PlayerIndex);
            }
            else
            {
                // A System Link session reserves no private seats.
                CreateSession(sessionType, ScreenManager, 0, e.PlayerIndex);
            }
        }

        /// <summary>
        /// BeginCreate is wrapped in a delegate so it runs inside WaitForSession's try. The maximum
        /// gamer count includes any private seats.
        /// </summary>
        public static void CreateSession(NetworkSessionType sessionType, ScreenManager screenManager, int privateGamerSlots, PlayerIndex playerIndex)
        {
            WaitForSession(screenManager, delegate
            {
                return NetworkSession.BeginCreate(sessionType,
                    NetworkSessionComponent.ChooseGamers(sessionType, playerIndex),
                    NetworkSessionComponent.MaxGamers, privateGamerSlots, GetSessionProperties(), null, null);
            }, NetworkSession.EndCreate, playerIndex);
        }

        private void FindSessionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            // Find and quick match differ only in the quickMatch flag.
            FindSessions(sessionType, ScreenManager, e.PlayerIndex, false);
        }

        private void QuickMatchMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            FindSessions(sessionType, ScreenManager, e.PlayerIndex, true);
        }

        /// <summary>
        /// Searches for sessions; a quick match joins the first session with a free seat, or
        /// creates a new one, and a plain search lists what was found.
        /// </summary>
        public static void FindSessions(NetworkSessionType sessionType, ScreenManager screenManager, PlayerIndex playerIndex, bool quickMatch)
        {
            // An exception thrown while starting the search is shown as an error screen instead of
            // leaving this method.
            try
            {
                IAsyncResult asyncResult = NetworkSession.BeginFind(sessionType,
                    NetworkSessionComponent.ChooseGamers(sessionType, playerIndex), GetSessionProperties(), null, null);

                NetworkBusyScreen busyScreen = new NetworkBusyScreen(asyncResult);
                // The handler is attached before the busy screen is added, so it is in place when
                // the busy screen reports the search as finished.
                busyScreen.OperationCompleted += delegate(object sender, OperationCompletedEventArgs e)
                {
                    try
                    {
                        // EndFind sits inside this inner try, so a search that failed
                        // asynchronously also ends on the error screen.
                        AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(e.AsyncResult);
                        if (!quickMatch)
                        {
                            screenManager.AddScreen(new JoinSessionScreen(sessionType, availableSessions), playerIndex);
                            return;
                        }

                        // Sessions are tried in collection order and only open public seats count.
                        // For example, with one session offering 0 public seats and a later one
                        // offering 2, the later one is joined.
                        foreach (AvailableNetworkSession availableSession in availableSessions)
                        {
                            if (availableSession.OpenPublicGamerSlots > 0)
                            {
                                JoinSession(screenManager, availableSession, playerIndex);
                                return;
                            }
                        }
                        // Reached when the list is empty or no session has a public seat; the new
                        // session reserves no private seats.
                        CreateSession(sessionType, screenManager, 0, playerIndex);
                    }
                    catch (Exception exception)
                    {
                        screenManager.AddScreen(new NetworkErrorScreen(exception), playerIndex);
                    }
                };
                screenManager.AddScreen(busyScreen, playerIndex);
            }
            catch (Exception exception)
            {
                screenManager.AddScreen(new NetworkErrorScreen(exception), playerIndex);
            }
        }

        /// <summary>
        /// Joining reuses the same wait-then-lobby path as creating, with EndJoin as the finishing
        /// step.
        /// </summary>
        public static void JoinSession(ScreenManager screenManager, AvailableNetworkSession availableSession, PlayerIndex playerIndex)
        {
            WaitForSession(screenManager, delegate
            {
                return NetworkSession.BeginJoin(availableSession, null, null);
            }, NetworkSession.EndJoin, playerIndex);
        }

        /// <summary>
        /// Shows the busy screen while a session is created or joined, then opens its lobby;
        /// any failure shows the network error screen.
        /// </summary>
        private static void WaitForSession(ScreenManager screenManager, Func<IAsyncResult> begin, Func<IAsyncResult, NetworkSession> end, PlayerIndex playerIndex)
        {
            // begin is called inside the try, so an exception while starting the operation is
            // caught below.
            try
            {
                IAsyncResult asyncResult = begin();

                NetworkBusyScreen busyScreen = new NetworkBusyScreen(asyncResult);
                busyScreen.OperationCompleted += delegate(object sender, OperationCompletedEventArgs e)
                {
                    try
                    {
                        // GoLobby is inside the same try as end, so a failure while setting up the
                        // lobby also shows the error screen.
                        NetworkSession networkSession = end(e.AsyncResult);
                        GoLobby(screenManager, networkSession, playerIndex);
                    }
                    catch (Exception exception)
                    {
                        screenManager.AddScreen(new NetworkErrorScreen(exception), playerIndex);
                    }
                };
                screenManager.AddScreen(busyScreen, playerIndex);
            }
            catch (Exception exception)
            {
                screenManager.AddScreen(new NetworkErrorScreen(exception), playerIndex);
            }
        }

        private static void GoLobby(ScreenManager screenManager, NetworkSession networkSession, PlayerIndex playerIndex)
        {
            // The session is handed to NetworkSessionComponent before the loading screen queues
            // the background and lobby screens.
            NetworkSessionComponent.Create(screenManager, networkSession);
            LoadingScreen.Load(screenManager, false, null, playerIndex, new Game00.BackgroundScreen(), new JoinPlayerScreen(networkSession));
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            selectedEntry = -1;
            ExitScreen();
        }
    }

    /// <summary>
    /// 見つかったセッションの一覧画面
    /// One entry per session found (host gamertag and gamer count); with none, a message and a
    /// search again entry.
    /// </summary>
    internal class JoinSessionScreen : MenuScreen
    {
        /// <summary>
        /// Kept so that Search Again repeats a search of the same type.
        /// </summary>
        private NetworkSessionType sessionType;

        public JoinSessionScreen(NetworkSessionType sessionType, AvailableNetworkSessionCollection availableSessions)
            : base(Strings.Network_JoinSession)
        {
            this.sessionType = sessionType;

            foreach (AvailableNetworkSession availableSession in availableSessions)
            {
                // Each handler captures its own session through this local.
                AvailableNetworkSession session = availableSession;
                // The count leaves out private seats. For example, 3 gamers with 2 open public
                // seats shows "3/5".
                MenuEntry menuEntry = new MenuEntry(session.HostGamertag,
                    string.Format("{0}/{1}", session.CurrentGamerCount, session.CurrentGamerCount + session.OpenPublicGamerSlots));
                menuEntry.Selected += delegate(object sender, PlayerIndexEventArgs e)
                {
                    Program.game.SE_PlayOK();
                    CreateOrFindSessionScreen.JoinSession(ScreenManager, session, e.PlayerIndex);
                };
                MenuEntries.Add(menuEntry);
            }

            // The count can only be zero when the collection was empty, because every session
            // found added one entry.
            if (MenuEntries.Count == 0)
            {
                MenuEntry noSessionsMenuEntry = new MenuEntry(Strings.Network_NoSessionsFound);
                noSessionsMenuEntry.Selected += delegate(object sender, PlayerIndexEventArgs e)
                {
                    // Confirming the no-sessions entry acts like pressing B.
                    OnCancel(e.PlayerIndex);
                };
                MenuEntries.Add(noSessionsMenuEntry);
            }

            MenuEntry searchAgainMenuEntry = new MenuEntry(Strings.Network_SearchAgain);
            searchAgainMenuEntry.Selected += delegate(object sender, PlayerIndexEventArgs e)
            {
                Program.game.SE_PlayOK();
                // The manager is read into a local before ExitScreen, so the new search is added
                // to the manager this screen belonged to.
                ScreenManager screenManager = ScreenManager;
                ExitScreen();
                // A plain search, so its results open a fresh list screen.
                CreateOrFindSessionScreen.FindSessions(this.sessionType, screenManager, e.PlayerIndex, false);
            };
            MenuEntries.Add(searchAgainMenuEntry);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            selectedEntry = -1;
            ExitScreen();
        }
    }
}
