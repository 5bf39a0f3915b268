/*
 * Drives the running game through GameHarness to check the options screens, lobby starts, a System
 * Link race and course and ranking sharing, with NetworkSession objects opened in the test acting
 * as the other machines. Small helpers build the fixtures. OtherGamer and Properties describe a
 * remote gamer and the session kind in property 0: 0 for race lobbies, 1 for the sharing session.
 * RankingList, Entry and Course build save data, and StartWithSharing writes it to the harness
 * save folder before the title screen loads it. Network tests read the game's PacketType-headed
 * race packets, or send sharing packets headed by RankingKey or CourseKey through SendRanking and
 * SendCourse. Every test that changes Guide.IsTrialMode sets it back to true in finally, because
 * that static value outlives the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AsLib;
using DorvaBex.Main.Localization;
using Main.Game00;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Main.Tests
{
    // The options and network jobs (J13, J17-J22) driven through the running game. A second
    // session opened here through the network stand-in acts as the other machine.
    [Collection("Game")]
    public class OptionsNetworkJobTests
    {
        /// <summary>
        /// A gamer of another machine: known to the sessions it joins, not signed in here.
        /// </summary>
        static SignedInGamer OtherGamer(string gamertag)
        {
            // The gamer is created directly on pad One without going through SignIn, so it is
            // never seated on this machine's pads.
            SignedInGamer gamer = new SignedInGamer(gamertag, PlayerIndex.One);
            // Live status and the online-session and trade privileges are switched on, so this
            // gamer passes as an online profile when it searches for and joins sessions.
            gamer.IsSignedInToLive = true;
            gamer.Privileges.AllowOnlineSessions = true;
            gamer.Privileges.AllowTradeContent = true;
            return gamer;
        }

        /// <summary>
        /// Builds session properties with slot 0 set to kind. The tests search with 0 to find race
        /// lobbies and with 1 to find the sharing session.
        /// </summary>
        static NetworkSessionProperties Properties(int kind)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = kind;
            return properties;
        }

        [Fact]
        public void J13_SystemLinkLobbyRacesWithARemoteRunnerComesBackThenKicksAndEnds()
        {
            // The harness is disposed at the end of the test, and the nested session is disposed
            // before it.
            using (GameHarness h = new GameHarness())
            {
                // In trial mode Xbox LIVE offers the marketplace; System Link creates a session.
                MainMenuScreen menu = RaceSteps.StartNew(h);
                RaceSteps.PlayGame(h, menu, Strings.ModeSelect_ScoreAttack);
                PlayGameScreen play = h.WaitFor<PlayGameScreen>();
                // In trial mode the Xbox LIVE entry carries the "(Lock)" suffix, so the test
                // selects it by that full text.
                h.Select(play, Strings.PlayGame_XBOXLive + "(Lock)");
                h.Press(Keys.Enter);
                // Escape declines the marketplace offer, which leaves the play screen open for the
                // System Link choice.
                h.Answer(Strings.ConfirmMarketplace, Keys.Escape);
                h.Select(play, Strings.PlayGame_SystemLink);
                h.Press(Keys.Enter);
                h.WaitFor<CreateOrFindSessionScreen>();
                h.Press(Keys.Enter);
                JoinPlayerScreen lobby = h.WaitFor<JoinPlayerScreen>();

                // The other machine finds the game sessions (property 0 is 0) and joins.
                AvailableNetworkSession found = Assert.Single(NetworkSession.Find(NetworkSessionType.SystemLink, new[] { OtherGamer("Other") }, Properties(0)));
                Assert.Equal(h.Game.currentGamer.Gamertag, found.HostGamertag);
                using (NetworkSession other = NetworkSession.Join(found))
                {
                    LocalNetworkGamer otherGamer = other.LocalGamers[0];
                    PacketReader reader = new PacketReader();
                    PacketWriter writer = new PacketWriter();
                    NetworkGamer sender = null;
                    // The lobby shows the joiner in seat 2 (entry index 1) only once the host has
                    // handled the join, so the test steps frames until then.
                    h.StepUntil(() => lobby.MenuEntries[1].Text == "Other", "the other gamer in seat 2");

                    // The host chooses course 1 (X); the seats and the course go to the other
                    // machine.
                    h.Press(Keys.C);
                    // The course selection is paged until the first entry shows Course 01. Enter
                    // then picks it and returns to the lobby.
                    RaceSteps.Page<CourseSelectFixedCourseScreen>(h, p => p.MenuEntries[0].TextSub == "Course 01");
                    h.Press(Keys.Enter);
                    h.WaitFor<JoinPlayerScreen>();
                    // Two frames give the host time to send the seat and course packet.
                    h.Step(2);
                    // The loop drains every packet waiting for the joiner. The reader is left
                    // holding the last one, which the asserts below parse.
                    while (otherGamer.IsDataAvailable)
                    {
                        otherGamer.ReceiveData(reader, out sender);
                    }
                    Assert.True(sender.IsHost);
                    // The packet opens with these two bytes. Then come the course name, an int
                    // this test skips, the seat count, and a gamertag and seat number for each
                    // seat: host in 0, Other in 1.
                    Assert.Equal(new byte[] { 0xF0, 0 }, reader.ReadBytes(2));
                    Assert.Equal("Course 01", reader.ReadString());
                    reader.ReadInt32();
                    Assert.Equal(2, reader.ReadInt32());
                    Assert.Equal(h.Game.currentGamer.Gamertag, reader.ReadString());
                    Assert.Equal(0, reader.ReadInt32());
                    Assert.Equal("Other", reader.ReadString());
                    Assert.Equal(1, reader.ReadInt32());

                    // Start with someone not ready asks first; No stays in the lobby.
                    Assert.False(lobby.IsEveryoneReady());
                    h.Press(Keys.Space);
                    h.Answer(Strings.ConfirmForceStartGame, Keys.Escape);
                    // Enter readies the host, but the lobby still isn't all ready, because the
                    // other gamer has not readied yet.
                    h.Press(Keys.Enter);
                    Assert.False(lobby.IsEveryoneReady());
                    // Readiness set on the joiner's side shows up in the host's lobby without any
                    // further frames being stepped.
                    otherGamer.IsReady = true;
                    Assert.True(lobby.IsEveryoneReady());

                    // Everyone ready: Start begins at once. The other machine answers as its
                    // GameMain does, and a machine searching now cannot join the race.
                    h.Press(Keys.Space);
                    h.StepUntil(() => other.SessionState == NetworkSessionState.Playing, "session playing");
                    // GameReadyData tells the host that this client has loaded. The race does not
                    // start until the host receives it (see
                    // HostStartsTheRaceOnlyWhenEveryClientStillThereHasLoaded).
                    writer.Write((byte)GameMain.PacketType.GameReadyData);
                    otherGamer.SendData(writer, SendDataOptions.Reliable, other.Host);
                    // Once the race has begun, a late searcher still finds the session, but Join
                    // throws with SessionNotJoinable.
                    AvailableNetworkSession late = NetworkSession.Find(NetworkSessionType.SystemLink, new[] { OtherGamer("Late") }, Properties(0)).Single();
                    Assert.Equal(NetworkSessionJoinError.SessionNotJoinable, Assert.Throws<NetworkSessionJoinException>(() => NetworkSession.Join(late)).JoinError);

                    GameMain race = null;
                    RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "race start", 600);
                    // The first two runners are the host and the joined gamer. The last two are
                    // computer runners, so four runners race with two human players.
                    Assert.Equal(new[] { false, false, true, true }, race.character.Select(c => c.com));

                    // The race: the host's runner runs (Run is X); the other machine follows it
                    // in its own lane with the packets GameMain sends.
                    int floors = -1;
                    bool started = false;
                    short[] points = null;
                    int? goalRecordScore = null;
                    int goalScore = 0;
                    float remoteRunner = 0;
                    Vector3 hostRunner = Vector3.Zero;
                    RaceSteps.Hold(h, Keys.C);
                    // The loop is capped at 2400 frames (40 s at 60 frames a second) and stops
                    // early once the race reaches Result. Each frame drains the host's packets and
                    // then sends one runner update back.
                    for (int frame = 0; frame < 2400 && race.state < GameMain.STATE.Result; frame++)
                    {
                        RaceSteps.Step(h, 1);
                        while (otherGamer.IsDataAvailable)
                        {
                            otherGamer.ReceiveData(reader, out sender);
                            byte header = reader.ReadByte();
                            if (header == (byte)GameMain.PacketType.MapData)
                            {
                                // The first eight bytes of the map packet are skipped. Only the
                                // floor count after them is compared with the host's map.
                                reader.ReadBytes(8);
                                floors = reader.ReadInt32();
                            }
                            started |= header == (byte)GameMain.PacketType.GameStartData;
                            if (header == (byte)GameMain.PacketType.GameResultData)
                            {
                                // The result record is four Int16 points, one for each runner in
                                // order.
                                points = Enumerable.Range(0, 4).Select(i => reader.ReadInt16()).ToArray();
                            }
                            if (header == (byte)GameMain.PacketType.CharacterData)
                            {
                                // The leading float of the host's runner packet is skipped. The
                                // Vector3 after it is the host runner's position, which the fake
                                // runner copies.
                                reader.ReadSingle();
                                hostRunner = reader.ReadVector3();
                            }
                            if (header == (byte)GameMain.PacketType.GoalData)
                            {
                                // The goal record read as the other machine reads it, into the
                                // host's runner: the score it gives is the host's own.
                                goalScore = race.character[0].point;
                                race.character[0].ReadGoalPacket(GameMain.PacketType.GoalData, reader, null, sender);
                                goalRecordScore = race.character[0].point;
                            }
                        }
                        // The header combines the CharacterData type with 1 shifted into bit 4.
                        // The host applies this packet to runner 1, whose X is tracked below.
                        writer.Write((byte)((int)GameMain.PacketType.CharacterData | 1 << 4));
                        // The remaining fields are a running time of frame/60 seconds, the host
                        // runner's X and Y with Z fixed at 50, a zero vector, a zero float, a byte
                        // 1 and a zero Vector2. This is the layout the host reads for a runner.
                        writer.Write(frame / 60f);
                        writer.Write(new Vector3(hostRunner.X, hostRunner.Y, 50f));
                        writer.Write(Vector3.Zero);
                        writer.Write(0f);
                        writer.Write((byte)1);
                        writer.Write(Vector2.Zero);
                        otherGamer.SendData(writer, SendDataOptions.InOrder, other.Host);
                        // Runner 1's X is only sampled before End, so remoteRunner keeps its
                        // position from during the race.
                        if (race.state < GameMain.STATE.End)
                        {
                            remoteRunner = race.character[1].pos.X;
                        }
                    }
                    RaceSteps.Hold(h, null);

                    // A runner record that comes after the results begin is dropped with the rest
                    // of its packet; its bytes are not read as a result record.
                    writer.Write((byte)((int)GameMain.PacketType.CharacterData | 1 << 4));
                    // The 41 bytes each hold the GameResultData value. If the host parsed them as
                    // a result record, the points would change and the assert on points below
                    // would fail.
                    writer.Write(Enumerable.Repeat((byte)GameMain.PacketType.GameResultData, 41).ToArray());
                    otherGamer.SendData(writer, SendDataOptions.InOrder, other.Host);
                    RaceSteps.Step(h, 2);

                    // Both machines have the same floors and the same points; the other
                    // machine's runner ran to the goal with the host's.
                    Assert.Equal(race.map.floorList.Count, floors);
                    Assert.True(started);
                    Assert.Equal(GameMain.STATE.Result, race.state);
                    Assert.True(race.character.All(c => c.goalDone));
                    // Points are compared as short, because the result packet carries them as
                    // Int16.
                    Assert.Equal(race.character.Select(c => (short)c.point), points);
                    Assert.Equal(goalScore, goalRecordScore);
                    // 3000 is a distance both runners must pass to count as having run the course.
                    // It is a plain threshold on X.
                    Assert.True(hostRunner.X > 3000);
                    Assert.True(remoteRunner > 3000);

                    // After the podium, both machines are back in the session's lobby.
                    lobby = RaceSteps.WaitFor<JoinPlayerScreen>(h, 3000);
                    Assert.Equal(NetworkSessionState.Lobby, other.SessionState);
                    // Going back to the lobby clears the joiner's ready flag, so the next race has
                    // to be readied again.
                    Assert.False(otherGamer.IsReady);

                    // The host removes the other gamer (RB on its seat), then ends the session.
                    NetworkSessionEndReason? ended = null;
                    // The handler records why the joiner's session ended. It only fires when
                    // other.Update() runs below.
                    other.SessionEnded += (s, e) => ended = e.EndReason;
                    h.Select(lobby, "Other");
                    // E is the key for RB. With Other's seat selected, it asks whether to kick
                    // that player.
                    h.Press(Keys.E);
                    h.Answer(string.Format(Strings.Network_Kick_PlayerQ, "Other"), Keys.Enter);
                    h.StepUntil(() => lobby.MenuEntries[1].Text == "", "seat 2 free");
                    // The joiner's session is updated once by hand, so its SessionEnded event is
                    // raised and ended is set.
                    other.Update();
                    Assert.Equal(NetworkSessionEndReason.RemovedByHost, ended);
                    h.Press(Keys.Escape);
                    h.Answer(Strings.ConfirmEndSession, Keys.Enter);
                    h.WaitFor<MainMenuScreen>();
                    // After the host ends the session, a search with the race kind finds nothing.
                    Assert.Empty(NetworkSession.Find(NetworkSessionType.SystemLink, new[] { OtherGamer("Other") }, Properties(0)));
                }
            }
        }

        /// <summary>
        /// Reads what came in to this machine; true if the host's start signal was among it.
        /// </summary>
        static bool GameStartReceived(NetworkSession session)
        {
            // A start signal is a packet exactly one byte long holding GameStartData. Longer
            // packets are read past without being parsed.
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            bool started = false;
            while (session.LocalGamers[0].IsDataAvailable)
            {
                session.LocalGamers[0].ReceiveData(reader, out sender);
                // The length check comes first, so ReadByte is only called on one-byte packets.
                // started stays true once any such packet has been seen.
                started |= reader.Length == 1 && reader.ReadByte() == (byte)GameMain.PacketType.GameStartData;
            }
            return started;
        }

        [Fact]
        public void HostStartsTheRaceOnlyWhenEveryClientStillThereHasLoaded()
        {
            using (GameHarness h = new GameHarness())
            {
                MainMenuScreen menu = RaceSteps.StartNew(h);
                RaceSteps.PlayGame(h, menu, Strings.ModeSelect_ScoreAttack);
                h.Select(h.WaitFor<PlayGameScreen>(), Strings.PlayGame_SystemLink);
                h.Press(Keys.Enter);
                h.WaitFor<CreateOrFindSessionScreen>();
                h.Press(Keys.Enter);
                JoinPlayerScreen lobby = h.WaitFor<JoinPlayerScreen>();
                // The host's session is private to the lobby screen, so it is read by reflection
                // from JoinPlayerBaseScreen's networkSession field. The thread below polls its
                // incoming data.
                NetworkSession host = (NetworkSession)typeof(JoinPlayerBaseScreen).GetField("networkSession", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lobby);

                // Three joiners are created in this order, so they take seats 2 to 4, and Loading
                // ends up in the last seat (entry index 3).
                NetworkSession[] others = new[] { "Gone", "Leaving", "Loading" }
                    .Select(name => NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, new[] { OtherGamer(name) }, Properties(0)).Single())).ToArray();
                NetworkSession gone = others[0], leaving = others[1], loading = others[2];
                try
                {
                    h.StepUntil(() => lobby.MenuEntries[3].Text == "Loading", "the other gamers seated");
                    h.Press(Keys.C);
                    RaceSteps.Page<CourseSelectFixedCourseScreen>(h, p => p.MenuEntries[0].TextSub == "Course 01");
                    h.Press(Keys.Enter);
                    h.WaitFor<JoinPlayerScreen>();
                    // Enter readies the host, and every joiner is then marked ready, so Space
                    // starts the race without the not-ready question.
                    h.Press(Keys.Enter);
                    foreach (NetworkSession other in others)
                    {
                        other.LocalGamers[0].IsReady = true;
                    }
                    h.Press(Keys.Space);
                    h.StepUntil(() => loading.SessionState == NetworkSessionState.Playing, "session playing");

                    // Two machines report that they have loaded. One leaves before the host reads
                    // its report, one after; the third is still loading then, and reports a second
                    // later.
                    foreach (NetworkSession other in new[] { gone, leaving })
                    {
                        PacketWriter writer = new PacketWriter();
                        writer.Write((byte)GameMain.PacketType.GameReadyData);
                        other.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, other.Host);
                    }
                    // Gone leaves right after sending its ready packet. The host may still find
                    // that report waiting when it reads.
                    gone.Dispose();
                    bool startedBeforeReady = true;
                    // The thread waits until the host's local gamer has no unread data, meaning
                    // the host has taken in both ready reports. Only then does Leaving disconnect.
                    Thread stillLoading = new Thread(() =>
                    {
                        while (host.LocalGamers[0].IsDataAvailable)
                        {
                            Thread.Sleep(10);
                        }
                        leaving.Dispose();
                        // During this second only Loading has not reported, so any start packet
                        // Loading holds by now would mean the host started too early.
                        Thread.Sleep(1000);
                        startedBeforeReady = GameStartReceived(loading);
                        PacketWriter ready = new PacketWriter();
                        ready.Write((byte)GameMain.PacketType.GameReadyData);
                        // Loading's report comes last. The host should send the start signal only
                        // after receiving it.
                        loading.LocalGamers[0].SendData(ready, SendDataOptions.Reliable, loading.Host);
                    });
                    stillLoading.Start();

                    GameMain race = null;
                    // The main thread keeps stepping frames while the thread runs, because the
                    // host only reads packets and starts the race inside game frames.
                    RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "race start", 600);
                    // Join makes sure startedBeforeReady has been written before it is checked.
                    stillLoading.Join();
                    Assert.False(startedBeforeReady);
                    Assert.True(GameStartReceived(loading));
                }
                finally
                {
                    // Every joiner is disposed, including those already disposed during the test,
                    // so that none outlive a failed assert.
                    foreach (NetworkSession other in others)
                    {
                        other.Dispose();
                    }
                }
            }
        }

        [Fact]
        public void J14_SharingSwitchedOnIsSavedWhenAnotherCourseIsThenDeleted()
        {
            using (GameHarness h = new GameHarness())
            {
                try
                {
                    // Two courses are saved in the full game with an online profile: Kept in file
                    // 0 and Gone in file 1.
                    MainMenuScreen menu = StartWithSharing(h, false, true, SharedData(), Course("Kept", "Sharer", 11), Course("Gone", "Sharer", 12));
                    h.Select(menu, Strings.MainMenu_CourseEdit);
                    h.Press(Keys.Enter);
                    CourseEditScreen screen = h.WaitFor<CourseEditScreen>();

                    // Y shares the first course; the second is then deleted, and the list is
                    // rebuilt.
                    h.Select(screen, "Kept");
                    // V is the Y key and shares the selected course after the confirmation. Entry
                    // 1 is the first course, and it then shows [S].
                    h.Press(Keys.V);
                    h.Answer(Strings.CourseEdit_CourseSharingEnableQ, Keys.Enter);
                    Assert.Equal("[S]", screen.MenuEntries[1].TextSub);
                    h.Select(screen, "Gone");
                    // C opens the course's action box, where Delete is chosen and then confirmed
                    // by name.
                    h.Press(Keys.C);
                    h.Select(h.WaitFor<MessageBoxSelectScreen>(), Strings.CourseEdit_Delete);
                    h.Press(Keys.Enter);
                    h.Answer(string.Format(Strings.CourseEdit_DeleteCourse, "Gone"), Keys.Enter);
                    // Deleting rebuilds the screen, so the test waits for a CourseEditScreen other
                    // than the one it held.
                    screen = h.WaitFor<CourseEditScreen>(screen);

                    Assert.Equal("[S]", screen.MenuEntries[1].TextSub);
                    // Gone's file at index 1 is removed, and Kept's file at index 0, read back
                    // with the full-buffer flag, has its sharing flag saved.
                    Assert.False(File.Exists(CourseFile(h, 1)));
                    Assert.True(new EditCourseData(File.ReadAllBytes(CourseFile(h, 0)), true).courseSharingEnable);
                }
                finally
                {
                    // Trial mode is set back to true whether or not the test passes.
                    Guide.IsTrialMode = true;
                }
            }
        }

        [Fact]
        public void LobbyStartsAtOnceOnlyWhenEverySeatedPlayerIsReady()
        {
            using (GameHarness h = new GameHarness())
            {
                MainMenuScreen menu = RaceSteps.StartNew(h);
                RaceSteps.PlayGame(h, menu, Strings.ModeSelect_ScoreAttack);
                // A local game opens the lobby without any network session.
                h.Select(h.WaitFor<PlayGameScreen>(), Strings.PlayGame_LocalGame);
                h.Press(Keys.Enter);
                JoinPlayerScreen lobby = h.WaitFor<JoinPlayerScreen>();

                // The pad that opened the lobby is seated, not ready; the other seats are free.
                Assert.Equal(h.Game.currentGamer.Gamertag, lobby.MenuEntries[0].Text);
                Assert.Equal(Strings.JoinPlayer_Signin, lobby.MenuEntries[1].Text);
                Assert.False(lobby.IsEveryoneReady());

                // A readies, B takes it back; Start with someone not ready asks first.
                h.Press(Keys.Enter);
                // With only one seat taken, readying that seat is enough for IsEveryoneReady to be
                // true.
                Assert.True(lobby.IsEveryoneReady());
                Assert.Equal(Strings.JoinPlayer_Ready, lobby.MenuEntries[0].TextSub);
                h.Press(Keys.Escape);
                Assert.False(lobby.IsEveryoneReady());
                h.Press(Keys.Space);
                h.Answer(Strings.ConfirmForceStartGame, Keys.Escape);
                // Declining the forced start leaves the very same lobby screen on top.
                Assert.Same(lobby, h.WaitFor<JoinPlayerScreen>());

                // B from the owner who is not ready leaves the lobby.
                h.Press(Keys.Escape);
                h.WaitFor<PlayGameScreen>();
            }
        }

        static float Volume(GameHarness h, string category)
        {
            AudioCategory audioCategory = h.Game.audioEngine.GetCategory(category);
            // The volume is read by reflection from the category's private _volume array, first
            // element. In this test a menu value of 78 shows up there as 0.78.
            return ((float[])typeof(AudioCategory).GetField("_volume", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(audioCategory))[0];
        }

        static OptionsMenuScreen Options(GameHarness h, MainMenuScreen menu)
        {
            // Opening the options is shared by the option tests. It returns the options screen
            // once it is on top.
            h.Select(menu, Strings.MainMenu_Options);
            h.Press(Keys.Enter);
            return h.WaitFor<OptionsMenuScreen>();
        }

        [Fact]
        public void J17_OptionsChangeVolumesAndDifficultyAndAreSavedOnLeaving()
        {
            using (GameHarness h = new GameHarness())
            {
                OptionsMenuScreen options = Options(h, RaceSteps.StartNew(h));

                // BGM 80 -> 78, SE 80 -> 81: the XACT categories follow at once.
                h.Select(options, Strings.Option_BGM_Volume);
                // Each Left step lowers the BGM value by one, so two presses take it from 80 to
                // 78.
                h.Press(Keys.Left);
                h.Press(Keys.Left);
                Assert.Equal("78", options.MenuEntries[GameHarness.Selected(options)].TextSub);
                Assert.Equal(0.78f, Volume(h, "Music"));
                h.Select(options, Strings.Option_SE_Volume);
                // One Right press raises SE from 80 to 81, and the Default category reads 0.81.
                h.Press(Keys.Right);
                Assert.Equal(0.81f, Volume(h, "Default"));

                // Difficulty: Auto stops at the left end; Easy, then Medium.
                h.Select(options, Strings.Option_Difficulty);
                // From the starting difficulty, one Left press reaches Auto. Two Right presses
                // then step Auto, Easy, Medium.
                h.Press(Keys.Left);
                Assert.Equal(Strings.Option_Difficulty_Auto, options.MenuEntries[GameHarness.Selected(options)].TextSub);
                h.Press(Keys.Right);
                h.Press(Keys.Right);
                Assert.Equal(Strings.Option_Difficulty_Medium, options.MenuEntries[GameHarness.Selected(options)].TextSub);

                // Sharing can't be switched on in trial mode: the marketplace is offered instead.
                h.Select(options, Strings.Option_P2PSharing);
                h.Press(Keys.Right);
                h.Answer(Strings.ConfirmMarketplace, Keys.Escape);
                Assert.Equal(Strings.Common_OFF, options.MenuEntries[GameHarness.Selected(options)].TextSub);

                // Leaving the options with Escape writes the system file that the asserts read
                // back.
                h.Press(Keys.Escape);
                h.WaitFor<MainMenuScreen>();
                SystemData saved = new SystemData(File.ReadAllBytes(h.SystemFile));
                Assert.Equal(78, saved.bgmVolume);
                Assert.Equal(81, saved.seVolume);
                // Medium is stored as a fixed choice: comAlgorithmAuto is false and comAlgorithm
                // is 1.
                Assert.False(saved.comAlgorithmAuto);
                Assert.Equal(1, saved.comAlgorithm);
                Assert.False(saved.p2pShare);
            }
        }

        [Fact]
        public void J18_RunRemappedInOptionsAndInPauseIsTheButtonTheRaceReads()
        {
            using (GameHarness h = new GameHarness())
            {
                // Options > Button Config: Run X -> Y. B goes back to the options, B again saves.
                OptionsMenuScreen options = Options(h, RaceSteps.StartNew(h));
                h.Select(options, Strings.Option_ButtonConfig);
                h.Press(Keys.Enter);
                h.WaitFor<OptionsButtonConfigScreen>();
                // One Right press on the Run row changes the first key set's Run binding to 16.
                h.Press(Keys.Right);
                Assert.Equal(16u, h.Game.systemData.keyConfig[0].buttomRun);
                h.Press(Keys.Escape);
                // Escape from the button config returns to the same options screen, still focused
                // on Button Config.
                options = h.WaitFor<OptionsMenuScreen>(options);
                // Exactly one MenuScreen is on the manager's stack after going back, so the config
                // screen is gone.
                Assert.Single(h.Game.screenManager.GetScreens().OfType<MenuScreen>());
                Assert.Equal(Strings.Option_ButtonConfig, options.MenuEntries[GameHarness.Selected(options)].Text);
                h.Press(Keys.Escape);
                MainMenuScreen menu = h.WaitFor<MainMenuScreen>();
                // The new binding is in the saved system file, not only in memory.
                Assert.Equal(16u, new SystemData(File.ReadAllBytes(h.SystemFile)).keyConfig[0].buttomRun);

                RaceSteps.PlayGame(h, menu, Strings.ModeSelect_TimeAttack);
                RaceSteps.Page<CourseSelectFixedCourseScreen>(h, p => p.MenuEntries[0].TextSub == "Course 01");
                h.Press(Keys.Enter);
                GameMain race = null;
                RaceSteps.StepUntil(h, () => (race = RaceSteps.Race(h)) != null && race.state == GameMain.STATE.Run, "race start", 600);

                // X no longer runs; Y does.
                Assert.Equal(0f, Run(h, race, Keys.C));
                Assert.True(Run(h, race, Keys.V) > 100);

                // Pause > Button Config: Run Y -> X; B goes back to the pause menu.
                h.Press(Keys.Space);
                PauseMenuScreen pause = h.WaitFor<PauseMenuScreen>();
                h.Select(pause, Strings.PauseMenu_ButtonConfig);
                h.Press(Keys.Enter);
                h.WaitFor<PauseButtonConfigScreen>();
                // In the pause config, one Left press takes Run back to 64. That value is checked
                // once the race resumes.
                h.Press(Keys.Left);
                h.Press(Keys.Escape);
                pause = h.WaitFor<PauseMenuScreen>(pause);
                h.Select(pause, Strings.PauseMenu_ResumeGame);
                h.Press(Keys.Enter);
                // Resume returns to the race, which can take up to 120 frames to show GameMain on
                // top.
                RaceSteps.WaitFor<GameMain>(h, 120);

                Assert.Equal(64u, h.Game.systemData.keyConfig[0].buttomRun);
                Assert.True(Run(h, race, Keys.C) > 100);
            }
        }

        /// <summary>
        /// How far the first runner gets while the key is held for a second (from a stop).
        /// </summary>
        static float Run(GameHarness h, GameMain race, Keys key)
        {
            // The 30 frames first let the runner settle before the starting X is taken.
            RaceSteps.Step(h, 30);
            float x = race.character[0].pos.X;
            RaceSteps.Hold(h, key);
            // The key is held for 60 frames, one second at 60 frames a second. It is then released
            // so later steps start with no keys down.
            RaceSteps.Step(h, 60);
            RaceSteps.Hold(h, null);
            return race.character[0].pos.X - x;
        }

        [Fact]
        public void J21_J22_CreditsAndMoreGamesOpenAndReturnToTheMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                MainMenuScreen menu = RaceSteps.StartNew(h);
                h.Select(menu, Strings.MainMenu_Credits);
                h.Press(Keys.Enter);
                h.WaitFor<CreditsMenuScreen>();
                h.Press(Keys.Escape);
                // Escape from the credits returns to the same main menu instance.
                menu = h.WaitFor<MainMenuScreen>(menu);

                // More Games: the first page is pushed at once; the left stick (D) turns to the
                // next page, B goes back.
                h.Select(menu, Strings.MainMenu_MoreGames);
                h.Press(Keys.Enter);
                h.WaitFor<MoreGamesAvatarClimbingScreen>();
                // Each D press turns to the other page. Two presses bring back the climbing page,
                // so the two pages alternate.
                h.Press(Keys.D);
                h.WaitFor<MoreGamesAvatarRunningScreen>();
                h.Press(Keys.D);
                h.WaitFor<MoreGamesAvatarClimbingScreen>();
                h.Press(Keys.Escape);
                h.WaitFor<MainMenuScreen>(menu);
            }
        }

        /// <summary>
        /// These are the first UInt32 of a sharing packet. It tells a ranking packet from a course
        /// packet, both in what the game sends and in what SendRanking and SendCourse send.
        /// </summary>
        const uint RankingKey = 4172800165u;
        const uint CourseKey = 1598704524u;

        /// <summary>
        /// Builds an online ranking list for one course. ghostTimeTick starts at long.MaxValue, so
        /// any ghost time sent later is faster: in the merge test a 5 s ghost replaces it.
        /// </summary>
        static SystemData.RankingList RankingList(string course, params SystemData.RankingList.Ranking[] entries)
        {
            SystemData.RankingList list = new SystemData.RankingList();
            list.courseName = course;
            list.ranking = entries.ToList();
            list.ghostTimeTick = long.MaxValue;
            // lastUpdateTimeTick is set to the current local time.
            list.lastUpdateTimeTick = DateTime.Now.Ticks;
            return list;
        }

        static SystemData.RankingList.Ranking Entry(string name, int seconds)
        {
            SystemData.RankingList.Ranking entry = new SystemData.RankingList.Ranking();
            entry.name = name;
            // Time is stored in ticks: 20 s becomes 200,000,000 ticks.
            entry.timeTick = TimeSpan.FromSeconds(seconds).Ticks;
            return entry;
        }

        /// <summary>
        /// Builds an edit course from the given floor types. Each floor has a Y scale of 1, and the
        /// ranking and evaluation lists start empty rather than null.
        /// </summary>
        static EditCourseData Course(string name, string creator, long uniqueKey, params Map.FloorType[] floors)
        {
            EditCourseData course = new EditCourseData();
            course.uniqueKey = uniqueKey;
            course.creatorName = creator;
            course.courseSharingName = "";
            course.name = name;
            // Floors are stored as the int of the floor type.
            course.floorList = floors.Select(f => new EditCourseData.Floor { floorType = (int)f, editScaleY = 1f }).ToArray();
            course.localRanking = new List<SystemData.RankingList.Ranking>();
            course.onlineRanking = new List<SystemData.RankingList.Ranking>();
            course.evaluation = new List<EditCourseData.Evaluation>();
            return course;
        }

        static string CourseFile(GameHarness h, int index)
        {
            // The file name pattern is filled with the course's data index, which StartWithSharing
            // sets to the course's position in the argument list.
            return Path.Combine(h.SaveRoot, EditCourseData.DISPLAY_NAME, string.Format(EditCourseData.FILE_NAME, index));
        }

        /// <summary>
        /// Saves this system data (sharing on) and these courses, signs in a profile "Sharer" on
        /// the first pad (online, or not) and loads the save data at the title, in trial mode or
        /// in the full game.
        /// </summary>
        static MainMenuScreen StartWithSharing(GameHarness h, bool trial, bool online, SystemData system, params EditCourseData[] courses)
        {
            // Trial mode is static, so callers reset it in finally. online also sets the profile's
            // Live status and its session and trade privileges.
            Guide.IsTrialMode = trial;
            SignedInGamer sharer = SignedInGamer.SignIn("Sharer", PlayerIndex.One);
            sharer.IsSignedInToLive = online;
            sharer.Privileges.AllowOnlineSessions = online;
            sharer.Privileges.AllowTradeContent = online;

            // Sharing is forced on in the saved system data, so the tests can see whether the game
            // switches it off for trial mode or an offline profile.
            system.p2pShare = true;
            // The save folder may not exist yet, so it is created before the system file is
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(h.SystemFile));
            File.WriteAllBytes(h.SystemFile, system.GetBuffer());
            for (int i = 0; i < courses.Length; i++)
            {
                // dataIndex must match the file index, because CourseFile(h, i) names the file
                // that this course is written to.
                courses[i].dataIndex = i;
                File.WriteAllBytes(CourseFile(h, i), courses[i].GetBuffer(true));
            }

            // The files are written before the title screen is passed, so the game loads this save
            // data when Enter is pressed.
            h.WaitFor<PressStartScreen>();
            h.Press(Keys.Enter);
            return h.WaitFor<MainMenuScreen>();
        }

        static SystemData SharedData()
        {
            SystemData system = new SystemData();
            system.SetDefault();
            system.onlineRanking.Add(RankingList("Course 01", Entry("Sharer", 20)));
            return system;
        }

        /// <summary>
        /// Exit chosen while A, LB, LT, RB, RT and Back are held opens the sharing server log.
        /// </summary>
        static SharingServerScreen SharingServer(GameHarness h, MainMenuScreen menu)
        {
            h.Select(menu, Strings.MainMenu_Exit);
            // Five keys stand for the held buttons listed in the summary.
            Keys[] combo = new[] { Keys.Q, Keys.D1, Keys.E, Keys.D3, Keys.Back };
            // The held keys are down for three frames before Enter is added. That way the game
            // sees the whole combination already held when the Exit choice is confirmed.
            RaceSteps.Hold(h, combo);
            h.Step(3);
            RaceSteps.Hold(h, combo.Concat(new[] { Keys.Enter }).ToArray());
            h.Step(3);
            // All keys are released before the wait, so no held key reaches the server log screen.
            RaceSteps.Hold(h, null);
            return h.WaitFor<SharingServerScreen>();
        }

        /// <summary>
        /// The other machine joins the sharing session the game waits in (property 0 is 1).
        /// </summary>
        static NetworkSession JoinSharing(GameHarness h)
        {
            // The test steps frames until the game reports that it waits in a sharing session.
            // Searching before then would find nothing and fail the single-result assert.
            h.StepUntil(() => h.Game.P2PSharingWaiting(), "sharing session waiting");
            // Sharing sessions are PlayerMatch sessions tagged with 1 in property 0. Exactly one
            // must be found.
            AvailableNetworkSession found = Assert.Single(NetworkSession.Find(NetworkSessionType.PlayerMatch, new[] { OtherGamer("Other") }, Properties(1)));
            return NetworkSession.Join(found);
        }

        static void SendRanking(NetworkSession session, string course, params SystemData.RankingList.Ranking[] entries)
        {
            // Sends a ranking with no ghost attached.
            SendRanking(session, course, null, entries);
        }

        /// <summary>
        /// Packet layout: RankingKey, course name, entry count, then a name and a time in ticks for
        /// each entry. When a ghost is given, its buffer is appended after the entries.
        /// </summary>
        static void SendRanking(NetworkSession session, string course, GhostData? ghost, params SystemData.RankingList.Ranking[] entries)
        {
            PacketWriter writer = new PacketWriter();
            writer.Write(RankingKey);
            writer.Write(course);
            writer.Write(entries.Length);
            foreach (SystemData.RankingList.Ranking entry in entries)
            {
                writer.Write(entry.name);
                writer.Write(entry.timeTick);
            }
            if (ghost.HasValue)
            {
                writer.Write(ghost.Value.GetBuffer());
            }
            // Sharing packets go reliably to the host only.
            session.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, session.Host);
        }

        static void SendCourse(NetworkSession session, EditCourseData course)
        {
            PacketWriter writer = new PacketWriter();
            // The course is sent as RankingKey's counterpart CourseKey, a length, and the bytes of
            // GetBuffer(false). The merge test checks that the game drops a course whose length
            // runs past the end of its packet.
            byte[] buffer = course.GetBuffer(false);
            writer.Write(CourseKey);
            writer.Write(buffer.Length);
            writer.Write(buffer);
            session.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, session.Host);
        }

        [Fact]
        public void J19_J20_TrialModeAndAnOfflineProfileNeverShare()
        {
            using (GameHarness h = new GameHarness())
            {
                try
                {
                    // Saved with sharing on: in trial mode with an online profile, then in the
                    // full game with an offline one, sharing is switched off at the main menu
                    // and the sharing server log stays empty, with no sharing session opened.
                    foreach (bool trial in new[] { true, false })
                    {
                        // The second pass signs out the profile that the first pass used.
                        // Accepting the change-gamer message brings back the title screen that
                        // StartWithSharing waits for.
                        if (!trial)
                        {
                            h.Game.currentGamer.SignOut();
                            h.Answer(Strings.ChangeGamer_Message, Keys.Enter);
                        }
                        // trial is passed both as trial mode and as online. The first pass is a
                        // trial game with an online profile, the second a full game with an
                        // offline profile.
                        MainMenuScreen menu = StartWithSharing(h, trial, trial, SharedData());
                        Assert.False(h.Game.systemData.p2pShare);
                        SharingServerScreen server = SharingServer(h, menu);
                        // After 30 frames of running, the server log would show lines if any
                        // sharing had started.
                        h.Step(30);
                        Assert.Empty(server.MenuEntries);
                        Assert.False(h.Game.P2PSharingRunning());
                        // No PlayerMatch session with property 1 exists, so no other machine could
                        // join one.
                        Assert.Empty(NetworkSession.Find(NetworkSessionType.PlayerMatch, new[] { OtherGamer("Other") }, Properties(1)));
                        h.Press(Keys.Escape);
                        h.WaitFor<MainMenuScreen>();
                    }
                }
                finally
                {
                    Guide.IsTrialMode = true;
                }
            }
        }

        [Fact]
        public void J19_J20_FullGameOnlineProfileExchangesARankingAndACourseAndSavesThem()
        {
            using (GameHarness h = new GameHarness())
            {
                try
                {
                    EditCourseData mine = Course("Mine", "Sharer", 11, Map.FloorType.Floor01_00, Map.FloorType.Floor04_01);
                    mine.courseSharingEnable = true;
                    MainMenuScreen menu = StartWithSharing(h, false, true, SharedData(), mine);
                    SharingServerScreen server = SharingServer(h, menu);

                    using (NetworkSession other = JoinSharing(h))
                    {
                        // The game sends its online ranking and its shared course to the newcomer.
                        LocalNetworkGamer otherGamer = other.LocalGamers[0];
                        PacketReader reader = new PacketReader();
                        NetworkGamer sender;
                        // The game's ranking and course packets may come in either order. Each one
                        // is told apart by its leading key.
                        for (int i = 0; i < 2; i++)
                        {
                            h.StepUntil(() => otherGamer.IsDataAvailable, "packets from the game");
                            otherGamer.ReceiveData(reader, out sender);
                            if (reader.ReadUInt32() == RankingKey)
                            {
                                Assert.Equal("Course 01", reader.ReadString());
                                Assert.Equal(1, reader.ReadInt32());
                                Assert.Equal("Sharer", reader.ReadString());
                                // The ranking holds the single 20 s entry from SharedData.
                                Assert.Equal(Entry("Sharer", 20).timeTick, reader.ReadInt64());
                            }
                            else
                            {
                                // A course packet carries its buffer length before the buffer, and
                                // the buffer is parsed with the same false flag that SendCourse
                                // uses.
                                EditCourseData received = new EditCourseData(reader.ReadBytes(reader.ReadInt32()), false);
                                Assert.Equal("Mine", received.name);
                                Assert.Equal(mine.floorList, received.floorList);
                            }
                        }

                        // The other machine's ranking and course are merged in.
                        SendRanking(other, "Course 01", Entry("Other", 10));
                        SendCourse(other, Course("Theirs", "Other", 22, Map.FloorType.Floor05_00));
                        // Four log lines: the two packets sent to the newcomer and the two
                        // received. Entry 0 holds the course that came in last, so the newest line
                        // is first.
                        h.StepUntil(() => server.MenuEntries.Count == 4, "four log lines");
                        Assert.EndsWith("< Other -> Course(Theirs)", server.MenuEntries[0].Text);
                        Assert.EndsWith("< Other -> Ranking(Course 01)", server.MenuEntries[1].Text);
                    }

                    // Alone again, the sharing server saves what came in.
                    h.StepUntil(() => File.Exists(CourseFile(h, 1)), "received course saved");
                    EditCourseData theirs = new EditCourseData(File.ReadAllBytes(CourseFile(h, 1)), true);
                    Assert.Equal("Theirs", theirs.name);
                    // A course that came from sharing is saved as new, and its sharing name is the
                    // sender's gamertag.
                    Assert.True(theirs.newFlag);
                    Assert.Equal("Other", theirs.courseSharingName);
                    SystemData.RankingList ranking = Assert.Single(new SystemData(File.ReadAllBytes(h.SystemFile)).onlineRanking);
                    // Other's 10 s entry goes before Sharer's 20 s entry, so the merged list is
                    // ordered by time.
                    Assert.Equal(new[] { "Other", "Sharer" }, ranking.ranking.Select(r => r.name));

                    h.Press(Keys.Escape);
                    h.WaitFor<MainMenuScreen>();
                }
                finally
                {
                    Guide.IsTrialMode = true;
                }
            }
        }

        [Fact]
        public void SharedRankingsAndCoursesMergeByNameTimeAndCourseIdentity()
        {
            using (GameHarness h = new GameHarness())
            {
                try
                {
                    EditCourseData mine = Course("Mine", "Sharer", 11, Map.FloorType.Floor01_00, Map.FloorType.Floor04_01);
                    mine.onlineRanking.Add(Entry("Sharer", 30));
                    mine.evaluation.Add(new EditCourseData.Evaluation { name = "Sharer", evaluation = 1 });
                    EditCourseData theirs = Course("Theirs", "Other", 22, Map.FloorType.Floor05_00);
                    theirs.courseSharingName = "Other";
                    // Theirs carries Other as its sharing name, so it matches how a received copy
                    // is stored.
                    StartWithSharing(h, false, true, SharedData(), mine, theirs);
                    // The update index is cleared after loading, so the final assert sees only the
                    // courses changed by the packets below.
                    h.Game.editCourseDataAllUpdateIndex.Clear();

                    using (NetworkSession other = JoinSharing(h))
                    {
                        // Rankings: a slower time of a known name is ignored, a new name goes in
                        // by time, a faster time replaces; a faster ghost is kept to be saved.
                        SendRanking(other, "Course 01", Entry("Sharer", 25), Entry("Other", 10));
                        GhostData ghost = new GhostData { courseName = "Course 01", mode = GhostData.Mode.System, type = GhostData.Type.Online, name = "Sharer", timeTick = Entry("", 5).timeTick, data = new Vector3[0] };
                        SendRanking(other, "Course 01", ghost, Entry("Sharer", 5));
                        // A new course gets its own list; a fixed course keeps the best 1000.
                        SendRanking(other, "Course 02", Enumerable.Range(1, 1001).Select(i => Entry("Gamer" + i, 1001 - i)).ToArray());

                        // Courses: the same name, creator, key and floors is the same course, whose
                        // ranking and evaluations merge (a changed evaluation replaces, a new one
                        // goes first); other floors make a new course; a copy with nothing new
                        // changes nothing; a length past the packet is dropped.
                        EditCourseData mineThere = Course("Mine", "Sharer", 11, Map.FloorType.Floor01_00, Map.FloorType.Floor04_01);
                        mineThere.onlineRanking.Add(Entry("Other", 25));
                        mineThere.evaluation.Add(new EditCourseData.Evaluation { name = "Other", evaluation = 3 });
                        mineThere.evaluation.Add(new EditCourseData.Evaluation { name = "Sharer", evaluation = -1 });
                        SendCourse(other, mineThere);
                        // Same name, creator and key but a different floor list, so this becomes a
                        // third course and is not merged.
                        SendCourse(other, Course("Mine", "Sharer", 11, Map.FloorType.Floor01_00));
                        // An exact copy of the saved Theirs, so course 1 stays out of the update
                        // index.
                        SendCourse(other, theirs);
                        PacketWriter writer = new PacketWriter();
                        writer.Write(CourseKey);
                        // The length field says 100 bytes but only 10 follow. The game drops this
                        // packet without adding a course.
                        writer.Write(100);
                        writer.Write(new byte[10]);
                        other.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, other.Host);
                        // This ranking is sent last, and its list appearing is the point at which
                        // the test treats the earlier packets as read.
                        SendRanking(other, "Done", Entry("Other", 1));
                        h.StepUntil(() => h.Game.systemData.onlineRanking.Any(r => r.courseName == "Done"), "all packets read");
                    }

                    SystemData.RankingList course01 = h.Game.systemData.onlineRanking.Single(r => r.courseName == "Course 01");
                    Assert.Equal(new[] { "Sharer", "Other" }, course01.ranking.Select(r => r.name));
                    Assert.Equal(Entry("", 5).timeTick, course01.ranking[0].timeTick);
                    Assert.Equal(Entry("", 5).timeTick, course01.ghostTimeTick);
                    // The faster ghost is held in shareGhostData to be saved, and the list's ghost
                    // time is now 5 s.
                    Assert.Equal("Sharer", Assert.Single(h.Game.shareGhostData).name);
                    SystemData.RankingList course02 = h.Game.systemData.onlineRanking.Single(r => r.courseName == "Course 02");
                    Assert.Equal(1000, course02.ranking.Count);
                    Assert.Equal("Gamer1001", course02.ranking[0].name);

                    Assert.Equal(new[] { "Mine", "Theirs", "Mine" }, h.Game.editCourseDataAll.Select(c => c.name));
                    EditCourseData merged = h.Game.editCourseDataAll[0];
                    // Mine's saved Sharer 30 s entry and the incoming Other 25 s entry merge,
                    // ordered by time.
                    Assert.Equal(new[] { "Other", "Sharer" }, merged.onlineRanking.Select(r => r.name));
                    // Other's new evaluation goes first. Sharer's -1 replaces the saved 1.
                    Assert.Equal(new[] { "Other:3", "Sharer:-1" }, merged.evaluation.Select(e => e.name + ":" + e.evaluation));
                    // The merged course keeps its empty sharing name and its data index 0. Only
                    // the new copy, index 2, is flagged new and named after the sender.
                    Assert.Equal("", merged.courseSharingName);
                    Assert.Equal(0, merged.dataIndex);
                    EditCourseData copy = h.Game.editCourseDataAll[2];
                    Assert.True(copy.newFlag);
                    Assert.Equal("Other", copy.courseSharingName);
                    // Only the merged course 0 and the new course 2 are marked for saving.
                    Assert.Equal(new[] { 0, 2 }, h.Game.editCourseDataAllUpdateIndex);
                }
                finally
                {
                    // Trial mode is set back to true even if the test fails.
                    Guide.IsTrialMode = true;
                }
            }
        }
    }
}
