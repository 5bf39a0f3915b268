/*
 * Runs the lobby that gathers up to four runners before a race, both for a local game on one
 * machine and for a network session. Each frame Update pumps the session, reads lobby packets and
 * lets the host assign seats and resend the lobby state, then rebuilds the seat rows. Local seats
 * live in the join and ready arrays; session seats live in each NetworkGamer's Tag, set by the
 * host and copied to clients from State packets. Once StartGame sets starting, every input handler
 * and the network step stop, and when the fade-out ends the race loads with one character per
 * seat.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

using AsLib;
using DorvaBex.Main.Localization;

namespace Main
{
    /// <summary>
    /// ロビー画面
    /// Four seats; seats nobody takes run as computer players. Without a session each pad takes
    /// the seat of its own index. In a session the host gives every gamer a seat (its Tag) and
    /// sends the seats and the course to the others.
    /// Keys: A joins (local) or readies; B un-readies, signs out (local) or leaves the lobby;
    /// the owner (local: the controlling pad; session: the host) chooses the course with X and
    /// starts with Start, asking first when someone is not ready. In a session, Back sends this
    /// gamer's own courses to the others, LB shows the selected gamer's card, Y invites (Xbox
    /// LIVE), and the host removes the selected gamer with RB.
    /// </summary>
    internal class JoinPlayerBaseScreen : MenuScreen
    {
        /// <summary>
        /// Also the length of the join, ready and character arrays. In a local game a seat's index
        /// is the pad's PlayerIndex, so pad Two always sits in seat 1.
        /// </summary>
        private const int SeatMax = 4;

        /// <summary>
        /// First byte of every lobby packet. GameMain reads the high 4 bits as a runner index,
        /// so it drops a lobby packet that arrives late in a race.
        /// </summary>
        private const byte LobbyPacketHeader = 0xF0;

        /// <summary>
        /// Sent as the second byte of each lobby packet. State and Start share one layout; Start
        /// also tells clients to begin.
        /// </summary>
        private enum LobbyPacketType : byte
        {
            State,
            Start,
            Course,
        }

        /// <summary>
        /// The course chosen last, kept for the next lobby.
        /// </summary>
        private static Game00.GameMain.GameDataList.CourseData lastCourse;

        /// <summary>
        /// Null for a local game, and every method branches on that.
        /// </summary>
        private NetworkSession networkSession;
        /// <summary>
        /// Local game only; indexed by seat, which is the pad index.
        /// </summary>
        private bool[] join = new bool[SeatMax];
        /// <summary>
        /// Local game only, and counted only for a seat whose join flag is set.
        /// </summary>
        private bool[] ready = new bool[SeatMax];
        /// <summary>
        /// On a client both courseName and course are replaced by each State packet from the host.
        /// </summary>
        private string courseName;
        private Game00.GameMain.GameDataList.CourseData course;
        /// <summary>
        /// Non-null only while the course select this lobby opened is up; Activating reads it and
        /// clears it.
        /// </summary>
        private Game00.CourseSelectScreen courseSelectScreen;
        /// <summary>
        /// Set by a Start packet; the client starts only once the session is also in the Playing
        /// state.
        /// </summary>
        private bool startReceived = false;
        /// <summary>
        /// Once set it is never cleared here, so the lobby stays frozen until the race screen
        /// replaces it.
        /// </summary>
        private bool starting = false;
        /// <summary>
        /// Frames left until the next State packet; zero sends on the next host Update.
        /// </summary>
        private int stateSendFrame = 0;
        /// <summary>
        /// One writer and one reader are reused for every packet this screen sends or reads.
        /// </summary>
        private PacketWriter packetWriter = new PacketWriter();
        private PacketReader packetReader = new PacketReader();

        /// <summary>
        /// The title is the local game text when there is no session, otherwise a title chosen by
        /// the session type.
        /// </summary>
        public JoinPlayerBaseScreen(NetworkSession networkSession)
            : base(networkSession == null ? Strings.PlayGame_LocalGame : CreateOrFindSessionScreen.GetTitle(networkSession.SessionType))
        {
            this.networkSession = networkSession;

            // The course is static, so the first lobby of a run falls back to fixed course 0 and
            // later lobbies keep the last choice.
            if (lastCourse == null)
            {
                lastCourse = new Game00.CourseSelectFixedCourseScreen(0).GetCouse();
            }
            course = lastCourse;
            courseName = course.name;

            // Every key event is wired to every row, so most handlers act on the pressing pad
            // whatever row is selected; only LB and RB use the selected row.
            for (int i = 0; i < SeatMax; i++)
            {
                MenuEntry menuEntry = new MenuEntry("", "");
                menuEntry.PositionXSub = 440;
                menuEntry.Selected += SeatMenuEntrySelected;
                menuEntry.SelectedX += CourseSelectMenuEntrySelected;
                menuEntry.SelectedY += InviteMenuEntrySelected;
                menuEntry.SelectedStart += StartMenuEntrySelected;
                menuEntry.SelectedLB += GamerCardMenuEntrySelected;
                menuEntry.SelectedRB += KickMenuEntrySelected;
                MenuEntries.Add(menuEntry);
            }

            // Insets the frame 128 pixels at each side, 80 at the top and 128 at the bottom; a
            // 1280x720 viewport gives a 1024x512 frame at (128, 80).
            FrameRectangle = new Rectangle(
                Program.game.viewport.X + 128,
                Program.game.viewport.Y + 80,
                Program.game.viewport.Width - 256,
                Program.game.viewport.Height - 208);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            Program.game.BGM_Play("bgm_system");

            if (networkSession == null)
            {
                // The pad that opened the lobby joins at once when it has a profile.
                int owner = (int)GetOwner();
                // A pad without a signed-in profile stays out and shows the sign-in prompt on its
                // row.
                join[owner] = GetSignedInGamer(owner) != null;
            }
            else
            {
                // Everyone on this machine enters the lobby not ready, even when coming back from
                // a race in the same session.
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    gamer.IsReady = false;
                }
            }
            // Fills the rows before the first Draw, so names and key help show at once.
            UpdateEntries();
        }

        /// <summary>
        /// When the course select closes over the lobby, the course it showed is taken.
        /// </summary>
        protected override void Activating()
        {
            base.Activating();

            if (courseSelectScreen != null)
            {
                // The course is kept in the static field too, so the next lobby opens on it.
                course = courseSelectScreen.GetCourseData();
                lastCourse = course;
                courseName = course.name;
                courseSelectScreen = null;
                // Zero makes the host send the new course on its next Update instead of waiting
                // out the countdown.
                stateSendFrame = 0;
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // The session is not pumped once starting is set or the screen is leaving; from then
            // on the race screen that receives the session owns it.
            if (networkSession != null && !starting && !IsExiting)
            {
                networkSession.Update();
                if (networkSession.IsDisposed)
                {
                    // Skips UpdateEntries too, because it would read gamers of a disposed session.
                    return;
                }

                ReadPackets();

                if (networkSession.IsHost)
                {
                    // The seats and the course go out twice a second, so gamers joining later
                    // get them too.
                    AssignSeats();
                    // The counter is checked before it drops, so after it is set to 30 the next
                    // send comes on the 31st Update: 30, 29, … 1, then 0 sends.
                    if (stateSendFrame-- <= 0)
                    {
                        SendLobbyPacket(LobbyPacketType.State, null);
                        stateSendFrame = 30;
                    }
                }
                else if (startReceived && networkSession.SessionState == NetworkSessionState.Playing)
                {
                    StartGame();
                }
            }

            // Runs for local games too, so join and ready changes show on the next frame.
            UpdateEntries();
        }

        #region Seats

        /// <summary>
        /// Local: the pad that opened the lobby. Session: the pad of this machine's gamer.
        /// </summary>
        private PlayerIndex GetOwner()
        {
            // In a session the first local gamer's pad is the owner, even over the controlling
            // player.
            if (networkSession != null && networkSession.LocalGamers.Count > 0)
            {
                return networkSession.LocalGamers[0].SignedInGamer.PlayerIndex;
            }
            if (ControllingPlayer.HasValue)
            {
                return ControllingPlayer.Value;
            }
            return Program.game.currentGamer.PlayerIndex;
        }

        private bool IsOwner(PlayerIndex playerIndex)
        {
            // A client never owns the lobby, so X, Start and RB do nothing there.
            if (networkSession != null && !networkSession.IsHost)
            {
                return false;
            }
            return playerIndex == GetOwner();
        }

        /// <summary>
        /// A seat is free for a pad with no signed-in profile; the result is null then.
        /// </summary>
        private static SignedInGamer GetSignedInGamer(int seat)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if ((int)gamer.PlayerIndex == seat)
                {
                    return gamer;
                }
            }
            return null;
        }

        /// <summary>
        /// Null when that pad has no gamer in the session, which the input handlers use to ignore
        /// such pads.
        /// </summary>
        private LocalNetworkGamer GetLocalGamer(PlayerIndex playerIndex)
        {
            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
            {
                if (gamer.SignedInGamer.PlayerIndex == playerIndex)
                {
                    return gamer;
                }
            }
            return null;
        }

        /// <summary>
        /// The gamer in a seat, or null when the seat runs as a computer player.
        /// </summary>
        private Gamer GetSeatGamer(int seat)
        {
            // A joined seat whose profile has signed out since reads as empty here.
            if (networkSession == null)
            {
                return join[seat] ? GetSignedInGamer(seat) : null;
            }
            // Returns the first gamer whose Tag is this seat; gamers with a non-int Tag are
            // seatless.
            foreach (NetworkGamer gamer in networkSession.AllGamers)
            {
                if (gamer.Tag is int && (int)gamer.Tag == seat)
                {
                    return gamer;
                }
            }
            return null;
        }

        private bool IsSeatReady(int seat)
        {
            if (networkSession == null)
            {
                return join[seat] && ready[seat];
            }
            NetworkGamer gamer = GetSeatGamer(seat) as NetworkGamer;
            return gamer != null && gamer.IsReady;
        }

        /// <summary>
        /// True when at least one seat is taken and every taken seat is ready.
        /// </summary>
        public bool IsEveryoneReady()
        {
            // Two seats taken, one ready, gives false; no seat taken also gives false, so an empty
            // lobby never counts as ready.
            int count = 0;
            for (int i = 0; i < SeatMax; i++)
            {
                if (GetSeatGamer(i) != null)
                {
                    count++;
                    if (!IsSeatReady(i))
                    {
                        return false;
                    }
                }
            }
            return count > 0;
        }

        /// <summary>
        /// Host: every gamer keeps its seat; a gamer without one takes the first free seat.
        /// </summary>
        private void AssignSeats()
        {
            // First pass keeps each valid, unused Tag; a second gamer with the same seat, an
            // out-of-range seat or no seat goes to the list. Tags 1, 1 and none give seats 1, 0
            // and 2.
            bool[] used = new bool[SeatMax];
            List<NetworkGamer> unseated = new List<NetworkGamer>();
            foreach (NetworkGamer gamer in networkSession.AllGamers)
            {
                if (gamer.Tag is int && (int)gamer.Tag >= 0 && (int)gamer.Tag < SeatMax && !used[(int)gamer.Tag])
                {
                    used[(int)gamer.Tag] = true;
                }
                else
                {
                    unseated.Add(gamer);
                }
            }
            foreach (NetworkGamer gamer in unseated)
            {
                // Cleared first, so a gamer left over when all four seats are used keeps a null
                // Tag and gets no seat.
                gamer.Tag = null;
                for (int i = 0; i < SeatMax; i++)
                {
                    if (!used[i])
                    {
                        used[i] = true;
                        gamer.Tag = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Seat names and ready marks, and the key help of each seat. Locally a seat's key help
        /// is what its own pad can do; in a session it is what this machine's gamer can do.
        /// </summary>
        private void UpdateEntries()
        {
            // Locally the owner is the pad that opened the lobby; in a session it is this
            // machine's first gamer.
            PlayerIndex owner = GetOwner();
            bool isHost = networkSession == null || networkSession.IsHost;

            for (int i = 0; i < SeatMax; i++)
            {
                Gamer gamer = GetSeatGamer(i);
                if (gamer != null)
                {
                    MenuEntries[i].Text = gamer.Gamertag;
                }
                else
                {
                    // An empty local seat invites that pad to sign in; an empty session seat stays
                    // blank.
                    MenuEntries[i].Text = networkSession == null ? Strings.JoinPlayer_Signin : "";
                }
                MenuEntries[i].TextSub = IsSeatReady(i) ? Strings.JoinPlayer_Ready : "";

                // The pad the key help is for.
                int actor = networkSession == null ? i : (int)owner;
                // In a session this machine's gamer is treated as seated.
                bool actorSeated = networkSession != null || join[actor];
                // Calls GetLocalGamer twice; null means no local gamer, which counts as not ready.
                bool actorReady = networkSession == null ? IsSeatReady(actor) : GetLocalGamer(owner) != null && GetLocalGamer(owner).IsReady;

                List<MenuEntry.KeyInfoData> keyInfoData = MenuEntries[i].keyInfoData;
                keyInfoData.Clear();
                // A ready actor's only seat action is to un-ready, matching the order OnCancel
                // tests in.
                if (actorReady)
                {
                    keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.JoinPlayer_KeyStateNotReady));
                }
                else
                {
                    if (actorSeated)
                    {
                        keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, Strings.JoinPlayer_KeyStateReady));
                    }
                    // The owner's B leaves the lobby instead of signing out; in a session actor is
                    // always the owner, so B always reads as leaving.
                    if (actor == (int)owner)
                    {
                        keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.JoinPlayer_KeyStateLeaveLobby));
                    }
                    else if (actorSeated)
                    {
                        keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.JoinPlayer_Signout));
                    }
                }
                // Locally this is always true, so X and Start help shows on every row.
                if (isHost)
                {
                    keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, Strings.JoinPlayer_KeyStateCourseSelect));
                    keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Start,
                        IsEveryoneReady() ? Strings.JoinPlayer_KeyStateForceStartGame : Strings.JoinPlayer_KeyStateForceStart));
                }
                if (networkSession == null)
                {
                    // Invite, course sharing, gamer card and kick exist only in a session.
                    continue;
                }
                if (networkSession.SessionType == NetworkSessionType.PlayerMatch)
                {
                    keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, Strings.JoinPlayer_KeyStateInvite));
                }
                keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Back, Strings.JoinPlayer_KeyStateCourseSharing));
                if (gamer != null)
                {
                    keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.LB, Strings.Network_GamerCard));
                    // The host's own machine cannot be kicked, matching the IsLocal test in
                    // KickMenuEntrySelected.
                    if (networkSession.IsHost && !((NetworkGamer)gamer).IsLocal)
                    {
                        keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.RB, Strings.Network_Kick_Player));
                    }
                }
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// A: a free local pad joins (signing in first when it has no profile); a seated gamer
        /// becomes ready.
        /// </summary>
        private void SeatMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (starting)
            {
                return;
            }

            // The seat is the pressing pad's index, not the selected row.
            int seat = (int)e.PlayerIndex;
            if (networkSession == null)
            {
                if (!join[seat])
                {
                    if (GetSignedInGamer(seat) == null && !Guide.IsVisible)
                    {
                        // The sign-in guide opens over the game and this call returns at once, so
                        // the check below normally still finds no profile and plays NG; the pad
                        // joins on a later A after signing in.
                        Guide.ShowSignIn(1, false);
                    }
                    if (GetSignedInGamer(seat) != null)
                    {
                        Program.game.SE_PlayOK();
                        join[seat] = true;
                        // Joining always starts not ready, so a second A is needed to ready up.
                        ready[seat] = false;
                    }
                    else
                    {
                        Program.game.SE_PlayNG();
                    }
                }
                else if (!ready[seat])
                {
                    Program.game.SE_PlayOK();
                    ready[seat] = true;
                }
            }
            else
            {
                LocalNetworkGamer gamer = GetLocalGamer(e.PlayerIndex);
                // A pad with no gamer in the session gets no sound at all.
                if (gamer != null && !gamer.IsReady)
                {
                    Program.game.SE_PlayOK();
                    gamer.IsReady = true;
                }
            }
        }

        /// <summary>
        /// B: a ready gamer is no longer ready; otherwise a local pad signs out of its seat, and
        /// the owner (or a session's gamer) leaves the lobby.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            if (starting)
            {
                return;
            }

            int seat = (int)playerIndex;
            if (networkSession == null)
            {
                // The tests run in order, so an owner who is ready only un-readies on the first B
                // and leaves on the second.
                if (join[seat] && ready[seat])
                {
                    Program.game.SE_PlayCancel();
                    ready[seat] = false;
                }
                else if (IsOwner(playerIndex))
                {
                    Program.game.SE_PlayCancel();
                    // Clears the selection so no further input acts while the screen closes.
                    selectedEntry = -1;
                    // A local lobby goes back to the play menu with a fresh background.
                    LoadingScreen.Load(ScreenManager, false, null, playerIndex, new Game00.BackgroundScreen(), new PlayGameScreen());
                }
                else if (join[seat])
                {
                    Program.game.SE_PlayCancel();
                    join[seat] = false;
                }
            }
            else
            {
                LocalNetworkGamer gamer = GetLocalGamer(playerIndex);
                if (gamer == null)
                {
                    // Pads with no gamer in the session are ignored without a sound.
                    return;
                }
                Program.game.SE_PlayCancel();
                if (gamer.IsReady)
                {
                    gamer.IsReady = false;
                }
                else
                {
                    // Leaving is handed to NetworkSessionComponent for this pad.
                    NetworkSessionComponent.LeaveSession(ScreenManager, playerIndex);
                }
            }
        }

        /// <summary>
        /// X (owner): the course select opens over the lobby; its A or B closes it again.
        /// </summary>
        private void CourseSelectMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (starting || !IsOwner(e.PlayerIndex))
            {
                return;
            }

            Program.game.SE_PlayOK();
            // The course select gets this lobby; Activating takes its course when it closes.
            courseSelectScreen = new Game00.CourseSelectScreen(this);
            ScreenManager.AddScreen(courseSelectScreen, e.PlayerIndex);
        }

        /// <summary>
        /// Start (owner): starts when everyone seated is ready, otherwise asks first.
        /// </summary>
        private void StartMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (starting || !IsOwner(e.PlayerIndex))
            {
                return;
            }

            // Checked on its own because IsEveryoneReady also returns false for an empty lobby,
            // which would otherwise show the force-start question.
            bool seated = false;
            for (int i = 0; i < SeatMax; i++)
            {
                seated |= GetSeatGamer(i) != null;
            }
            if (!seated)
            {
                Program.game.SE_PlayNG();
                return;
            }

            Program.game.SE_PlayOK();
            if (IsEveryoneReady())
            {
                StartGame();
            }
            else
            {
                // The confirm box is the only way to start with unready seats; answering no leaves
                // the lobby as it was.
                MessageBoxYesNoScreen confirmMessageBox = new MessageBoxYesNoScreen(Strings.ConfirmForceStartGame,
                    delegate(object sender2, PlayerIndexEventArgs e2)
                    {
                        Program.game.SE_PlayOK();
                        StartGame();
                    });
                ScreenManager.AddScreen(confirmMessageBox, e.PlayerIndex);
            }
        }

        /// <summary>
        /// Y (Xbox LIVE): invites friends to the session.
        /// </summary>
        private void InviteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Invites need a PlayerMatch session and a pad that has a gamer in it.
            if (starting || networkSession == null || networkSession.SessionType != NetworkSessionType.PlayerMatch || GetLocalGamer(e.PlayerIndex) == null)
            {
                return;
            }

            Program.game.SE_PlayOK();
            Guide.ShowGameInvite(e.PlayerIndex, null);
        }

        /// <summary>
        /// LB: shows the gamer card of the selected gamer.
        /// </summary>
        private void GamerCardMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // selectedEntry is -1 after a local OnCancel clears it, so the row index must be
            // checked before use.
            if (starting || networkSession == null || selectedEntry < 0 || GetLocalGamer(e.PlayerIndex) == null)
            {
                return;
            }

            Gamer gamer = GetSeatGamer(selectedEntry);
            if (gamer == null)
            {
                Program.game.SE_PlayNG();
                return;
            }

            Program.game.SE_PlayOK();
            Guide.ShowGamerCard(e.PlayerIndex, gamer);
        }

        /// <summary>
        /// RB (host): asks, then removes the machine of the selected gamer from the session.
        /// </summary>
        private void KickMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (starting || networkSession == null || !IsOwner(e.PlayerIndex) || selectedEntry < 0)
            {
                return;
            }

            // A row with no gamer, or a gamer on this machine, cannot be kicked and plays NG.
            NetworkGamer gamer = GetSeatGamer(selectedEntry) as NetworkGamer;
            if (gamer == null || gamer.IsLocal)
            {
                Program.game.SE_PlayNG();
                return;
            }

            Program.game.SE_PlayOK();
            MessageBoxYesNoScreen confirmMessageBox = new MessageBoxYesNoScreen(string.Format(Strings.Network_Kick_PlayerQ, gamer.Gamertag),
                delegate(object sender2, PlayerIndexEventArgs e2)
                {
                    Program.game.SE_PlayOK();
                    // The gamer may have left while the question was up, so the disposed test
                    // comes first.
                    if (!gamer.IsDisposed)
                    {
                        // The whole machine is removed, including every other local gamer on it.
                        gamer.Machine.RemoveFromSession();
                    }
                });
            ScreenManager.AddScreen(confirmMessageBox, e.PlayerIndex);
        }

        /// <summary>
        /// Back: sends this gamer's own courses to the other gamers, after asking.
        /// </summary>
        protected override void OnSelectEntrySelect(int entryIndex, PlayerIndex playerIndex)
        {
            if (starting || networkSession == null || GetLocalGamer(playerIndex) == null)
            {
                return;
            }

            // Only courses for which IsMyData is true are offered; the list is taken now and sent
            // as it is when the question is answered.
            List<EditCourseData> courses = Program.game.editCourseDataAll.FindAll(c => c.IsMyData());
            if (courses.Count == 0)
            {
                Program.game.SE_PlayNG();
                return;
            }

            Program.game.SE_PlayOK();
            MessageBoxYesNoScreen confirmMessageBox = new MessageBoxYesNoScreen(Strings.JoinPlayer_CourseSharingQ,
                delegate(object sender, PlayerIndexEventArgs e)
                {
                    Program.game.SE_PlayOK();
                    // The session may have ended while the question was up.
                    if (!networkSession.IsDisposed)
                    {
                        SendLobbyPacket(LobbyPacketType.Course, courses);
                    }
                });
            ScreenManager.AddScreen(confirmMessageBox, playerIndex);
        }

        /// <summary>
        /// Courses are the same when name, creator and unique key all match; -1 means this machine
        /// does not have it.
        /// </summary>
        private static int FindEditCourse(string name, string creatorName, long uniqueKey)
        {
            for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
            {
                if (Program.game.editCourseDataAll[i].name == name
                    && Program.game.editCourseDataAll[i].creatorName == creatorName
                    && Program.game.editCourseDataAll[i].uniqueKey == uniqueKey)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region Network

        /// <summary>
        /// State and Start (host): course name, course type and n x {gamertag, seat}. Course:
        /// n x {length, course in its shared form}. Sent to every other gamer.
        /// </summary>
        private void SendLobbyPacket(LobbyPacketType type, List<EditCourseData> courses)
        {
            // A machine with no local gamer has nothing to send from.
            if (networkSession.LocalGamers.Count == 0)
            {
                return;
            }

            packetWriter.Write(LobbyPacketHeader);
            packetWriter.Write((byte)type);
            if (type == LobbyPacketType.Course)
            {
                // Each course is prefixed with its byte length so ReadCourses can check it against
                // what is left in the packet.
                packetWriter.Write(courses.Count);
                foreach (EditCourseData courseData in courses)
                {
                    byte[] buffer = courseData.GetBuffer(false);
                    packetWriter.Write(buffer.Length);
                    packetWriter.Write(buffer);
                }
            }
            else
            {
                packetWriter.Write(courseName);
                // The course type goes as an int and the receiver casts it back.
                packetWriter.Write((int)course.type);
                GamerCollection<NetworkGamer> gamers = networkSession.AllGamers;
                packetWriter.Write(gamers.Count);
                foreach (NetworkGamer gamer in gamers)
                {
                    packetWriter.Write(gamer.Gamertag);
                    // A gamer without a seat is sent as -1, which ReadState turns back into a null
                    // Tag.
                    packetWriter.Write(gamer.Tag is int ? (int)gamer.Tag : -1);
                }
            }
            // ReliableInOrder keeps a State packet ahead of the Start packet that follows it.
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
        }

        private void ReadPackets()
        {
            // Every local gamer's queue is drained on each Update, one packet at a time.
            foreach (LocalNetworkGamer local in networkSession.LocalGamers)
            {
                while (local.IsDataAvailable)
                {
                    NetworkGamer sender;
                    local.ReceiveData(packetReader, out sender);
                    // Packets of this machine and leftovers of a race are skipped.
                    if (sender == null || sender.IsLocal || packetReader.Length < 2 || packetReader.ReadByte() != LobbyPacketHeader)
                    {
                        continue;
                    }

                    try
                    {
                        LobbyPacketType type = (LobbyPacketType)packetReader.ReadByte();
                        // Only the host's State and Start packets are taken; a Course packet is
                        // taken from any other gamer.
                        if (sender.IsHost && (type == LobbyPacketType.State || type == LobbyPacketType.Start))
                        {
                            ReadState(type);
                        }
                        else if (type == LobbyPacketType.Course)
                        {
                            ReadCourses(sender);
                        }
                    }
                    catch (System.IO.EndOfStreamException)
                    {
                    }
                }
            }
        }

        private void ReadState(LobbyPacketType type)
        {
            courseName = packetReader.ReadString();
            // A client builds the course from its name and type alone, with no data index and no
            // floors.
            course = new Game00.GameMain.GameDataList.CourseData();
            course.name = courseName;
            course.type = (Game00.Map.CourseType)packetReader.ReadInt32();
            course.dataIndex = -1;
            course.floorList = new EditCourseData.Floor[0];

            int count = packetReader.ReadInt32();
            GamerCollection<NetworkGamer> gamers = networkSession.AllGamers;
            // Gamers are matched by gamertag, and the seat goes to every gamer with that tag.
            for (int n = 0; n < count; n++)
            {
                string gamertag = packetReader.ReadString();
                int seat = packetReader.ReadInt32();
                foreach (NetworkGamer gamer in gamers)
                {
                    if (gamer.Gamertag == gamertag)
                    {
                        gamer.Tag = seat >= 0 ? (object)seat : null;
                    }
                }
            }

            if (type == LobbyPacketType.Start)
            {
                // Only flags the start; Update calls StartGame once the session is also Playing.
                startReceived = true;
            }
        }

        /// <summary>
        /// Courses from another gamer: the ones this machine does not have yet are offered, and
        /// kept as received courses (saved at the next save) when accepted.
        /// </summary>
        private void ReadCourses(NetworkGamer sender)
        {
            List<EditCourseData> received = new List<EditCourseData>();
            int count = packetReader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int length = packetReader.ReadInt32();
                // A bad length stops reading the packet, so none of its courses is offered, not
                // even those read before it.
                if (length < 0 || length > packetReader.Length - packetReader.Position)
                {
                    return;
                }
                EditCourseData courseData = new EditCourseData(packetReader.ReadBytes(length), false);
                // Courses this machine already has are left out, so a repeated send offers only
                // the new ones.
                if (FindEditCourse(courseData.name, courseData.creatorName, courseData.uniqueKey) < 0)
                {
                    courseData.newFlag = true;
                    courseData.courseSharingName = sender.Gamertag;
                    received.Add(courseData);
                }
            }
            // Nothing new means no question is shown.
            if (received.Count == 0)
            {
                return;
            }

            MessageBoxYesNoScreen confirmMessageBox = new MessageBoxYesNoScreen(Strings.JoinPlayer_CourseSharingReceiveQ,
                delegate(object a, PlayerIndexEventArgs b)
                {
                    Program.game.SE_PlayOK();
                    foreach (EditCourseData courseData in received)
                    {
                        // Checked again on acceptance, since the same course may have been
                        // accepted from another packet while this question was up.
                        if (FindEditCourse(courseData.name, courseData.creatorName, courseData.uniqueKey) < 0)
                        {
                            Program.game.editCourseDataAll.Add(courseData);
                            // Records the index of the course just added.
                            Program.game.editCourseDataAllUpdateIndex.Add(Program.game.editCourseDataAll.Count - 1);
                        }
                    }
                    ScreenManager.AddScreen(new MessageBoxOKScreen(Strings.JoinPlayer_CourseSharingDone, null), GetOwner());
                });
            // The question goes to this machine's owner pad.
            ScreenManager.AddScreen(confirmMessageBox, GetOwner());
        }

        #endregion

        #region Start

        /// <summary>
        /// The host starts the session's game and tells the others; then every machine fades out
        /// and loads the race with its own list of seats.
        /// </summary>
        private void StartGame()
        {
            // Set first, so a second Start press or the force-start confirm cannot start twice.
            starting = true;

            if (networkSession != null && networkSession.IsHost)
            {
                // The host reseats once more before starting, so a gamer who joined since the last
                // Update gets a seat in the Start packet.
                AssignSeats();
                networkSession.StartGame();
                SendLobbyPacket(LobbyPacketType.Start, null);
            }

            // Every lobby race runs as a score attack game.
            Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
            Program.game.runData.runMode = RunData.RunMode.Game;

            foreach (GameScreen screen in ScreenManager.GetScreens())
            {
                // Zero off-time lets the loading screen replace the old screens at once after the
                // fade.
                screen.TransitionOffTime = TimeSpan.Zero;
            }
            FadeoutFilterScreen fadeoutFilterScreen = new FadeoutFilterScreen();
            fadeoutFilterScreen.Exit += delegate(object sender, EventArgs e)
            {
                // Built when the fade-out ends, so seat changes up to then are used.
                Game00.GameMain.GameDataList dataList = new Game00.GameMain.GameDataList();
                dataList.course = course;
                dataList.chara = new Game00.GameMain.GameDataList.CharacterData[SeatMax];
                for (int i = 0; i < SeatMax; i++)
                {
                    dataList.chara[i] = CreateCharacterData(i);
                }

                // The session goes to the race screen; it is null for a local game.
                LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null, new Game00.GameMain(networkSession, dataList));
            };
            ScreenManager.AddScreen(fadeoutFilterScreen, null);
        }

        /// <summary>
        /// A seated gamer runs with its avatar and picture; a free seat is a computer player with
        /// a random avatar.
        /// </summary>
        private Game00.GameMain.GameDataList.CharacterData CreateCharacterData(int seat)
        {
            Game00.GameMain.GameDataList.CharacterData chara = new Game00.GameMain.GameDataList.CharacterData();
            // Every character gets a random description here, the seated ones too.
            chara.AvatarRandomDescription = AvatarDescription.CreateRandom().Description;

            Gamer gamer = GetSeatGamer(seat);
            if (gamer == null)
            {
                chara.AvatarDescription = AvatarDescription.CreateRandom().Description;
                // Names follow the seat, so a free seat 2 runs as COM3.
                chara.GamerTag = String.Format("COM{0}", seat + 1);
                chara.Com = true;
                return chara;
            }

            // Blocks, polling every 100 ms, until the avatar request completes.
            IAsyncResult result = AvatarDescription.BeginGetFromGamer(gamer, null, null);
            while (!result.IsCompleted) System.Threading.Thread.Sleep(100);
            // Completed results only reach EndGetFromGamer because of the wait above.
            chara.AvatarDescription = AvatarDescription.EndGetFromGamer(result).Description;

            chara.Gamer = gamer;
            chara.GamerProfile = gamer.GetProfile();
            // The profile picture stream becomes a texture on the game's graphics device.
            chara.GamerIcon = Texture2D.FromStream(Program.game.GraphicsDevice, chara.GamerProfile.GetGamerPicture());
            chara.GamerTag = gamer.Gamertag;
            chara.Com = false;
            return chara;
        }

        #endregion

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // The course to run, under the seats: an outlined label and the course name.
            SpriteFont font = ScreenManager.FontMenu;
            string text = Strings.CourseSelect_Title;
            // Text is centered on position by using half its measured size as origin, then drawn
            // at 1.5 scale.
            Vector2 origin = font.MeasureString(text) / 2.0f;
            Vector2 position = new Vector2(Program.game.viewport.Width / 2, 430);
            Color color = Color.White * TransitionAlpha;

            Program.game.spriteBatch.Begin();
            // Four copies one pixel left, right, up and down, drawn before the orange-red copy on
            // top, form the outline.
            Program.game.spriteBatch.DrawString(font, text, new Vector2(position.X - 1, position.Y), color, 0, origin, 1.5f, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, text, new Vector2(position.X + 1, position.Y), color, 0, origin, 1.5f, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, text, new Vector2(position.X, position.Y - 1), color, 0, origin, 1.5f, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, text, new Vector2(position.X, position.Y + 1), color, 0, origin, 1.5f, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font, text, position, Color.OrangeRed * TransitionAlpha, 0, origin, 1.5f, SpriteEffects.None, 0);

            if (!string.IsNullOrEmpty(courseName))
            {
                Vector2 nameOrigin = font.MeasureString(courseName) / 2.0f;
                // The course name sits 38 pixels below the label, centered and at normal scale.
                Program.game.spriteBatch.DrawString(font, courseName, new Vector2(position.X, position.Y + 38), Color.WhiteSmoke * TransitionAlpha, 0, nameOrigin, 1.0f, SpriteEffects.None, 0);
            }
            Program.game.spriteBatch.End();
        }
    }
}
