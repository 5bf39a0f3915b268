using System.IO;
using System.Linq;
using System.Reflection;
using AsLib;
using DorvaBex.Main.Localization;
using Main.Game00;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Main.Tests
{
    // The course jobs (J7, J10, J14, J15, J16) driven through the running game: Enter is A, Escape
    // is B, C is X, V is Y, Space is Start, the arrow keys are the D-pad. Course names are typed
    // into the game window, where the keyboard stand-in reads them.
    [Collection("Game")]
    public class CourseJobTests
    {
        /// <summary>
        /// Draws one frame in four, as MonoGame's fixed step does on a machine that falls behind;
        /// the blank software-rendered picture costs most of a step here.
        /// </summary>
        sealed class DrawLess : GameComponent
        {
            int frame;

            public DrawLess(Game game)
                : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                if (++frame % 4 != 0)
                {
                    Game.SuppressDraw();
                }
            }
        }

        static GameHarness NewGame()
        {
            GameHarness h = new GameHarness();
            h.Game.Components.Add(new DrawLess(h.Game));
            return h;
        }

        static readonly MethodInfo onTextInput = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.NonPublic | BindingFlags.Instance);

        static string Container(GameHarness h)
        {
            return Path.Combine(h.SaveRoot, EditCourseData.DISPLAY_NAME);
        }

        static string CourseFile(GameHarness h, int index)
        {
            return Path.Combine(Container(h), string.Format(EditCourseData.FILE_NAME, index));
        }

        static string[] Ghosts(GameHarness h, int index)
        {
            return new[] { GhostData.Type.Local, GhostData.Type.Online }
                .Select(t => Path.Combine(Container(h), string.Format(GhostData.FILE_NAME, GhostData.Mode.Edit, t, index))).ToArray();
        }

        static void PlaceGhosts(GameHarness h, int index)
        {
            foreach (string ghost in Ghosts(h, index))
            {
                File.WriteAllBytes(ghost, new byte[1]);
            }
        }

        static EditCourseData ReadCourse(GameHarness h, int index)
        {
            return new EditCourseData(File.ReadAllBytes(CourseFile(h, index)), true);
        }

        static string[] CourseFiles(GameHarness h)
        {
            return Directory.GetFiles(Container(h), "editcourse*.bin").Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        /// <summary>
        /// Types into the open on-screen keyboard as the game window passes typed text on;
        /// '\r' is Enter, '\b' Backspace, '\u001b' Escape.
        /// </summary>
        static void Type(GameHarness h, string text)
        {
            h.StepUntil(() => Guide.IsVisible, "keyboard");
            foreach (char c in text)
            {
                onTextInput.Invoke(h.Game.Window, new object[] { new TextInputEventArgs(c) });
            }
            h.Step(3);
        }

        static void Choose(GameHarness h, string item)
        {
            MessageBoxSelectScreen box = h.WaitFor<MessageBoxSelectScreen>();
            h.Select(box, item);
            h.Press(Keys.Enter);
        }

        /// <summary>
        /// From a fresh save folder (or one the test filled): title, save data without sharing.
        /// </summary>
        static MainMenuScreen Start(GameHarness h)
        {
            h.WaitFor<PressStartScreen>();
            h.Press(Keys.Enter);
            if (!File.Exists(h.SystemFile))
            {
                h.Answer(Strings.PressStart_CreateNewSaveDataQ, Keys.Enter);
                h.Answer(Strings.PressStart_P2PEnableQ, Keys.Escape);
            }
            return h.WaitFor<MainMenuScreen>();
        }

        /// <summary>
        /// Main menu, Course Edit.
        /// </summary>
        static CourseEditScreen CourseEdit(GameHarness h, MainMenuScreen menu)
        {
            h.Select(menu, Strings.MainMenu_CourseEdit);
            h.Press(Keys.Enter);
            return h.WaitFor<CourseEditScreen>();
        }

        /// <summary>
        /// New Course with the typed name; the list is rebuilt with it.
        /// </summary>
        static CourseEditScreen NewCourse(GameHarness h, CourseEditScreen screen, string name)
        {
            h.Select(screen, Strings.CourseEdit_NewCourse);
            h.Press(Keys.Enter);
            Type(h, name + "\r");
            return h.WaitFor<CourseEditScreen>(screen);
        }

        /// <summary>
        /// Writes a course file into the save folder as the game writes it: by the player
        /// (creator = the profile the title signs in) or received from another player.
        /// </summary>
        static void PlaceCourse(GameHarness h, int index, string name, bool mine, int[] floors)
        {
            EditCourseData course = new EditCourseData();
            course.majorVersion = GameStateManagementGame.majorVersion;
            course.minorVersion = GameStateManagementGame.minorVersion;
            course.uniqueKey = 1000 + index;
            course.newFlag = !mine;
            course.dataIndex = index;
            course.creatorName = mine ? System.Environment.UserName : "Peer";
            course.courseSharingName = mine ? "" : "Peer";
            course.name = name;
            course.floorList = floors.Select(f => new EditCourseData.Floor { floorType = f, editScaleY = 1.0f }).ToArray();
            course.localRanking = new System.Collections.Generic.List<SystemData.RankingList.Ranking>();
            course.onlineRanking = new System.Collections.Generic.List<SystemData.RankingList.Ranking>();
            course.ghostLocalTimeTick = course.ghostOnlineTimeTick = long.MaxValue;
            course.evaluation = new System.Collections.Generic.List<EditCourseData.Evaluation>();
            Directory.CreateDirectory(Container(h));
            File.WriteAllBytes(CourseFile(h, index), course.GetBuffer(true));
        }

        /// <summary>
        /// Play Game (the first time a warning, so twice), Time Attack, then right through the
        /// course pages to the first custom course.
        /// </summary>
        static CourseSelectEditCourseScreen TimeAttackCustomCourse(GameHarness h, MainMenuScreen menu)
        {
            h.Select(menu, Strings.MainMenu_PlayGame);
            h.Press(Keys.Enter);
            h.Answer(Strings.MainMenu_FirstPlayWarrning, Keys.Enter);
            h.WaitFor<MainMenuScreen>();
            h.Press(Keys.Enter);
            ModeSelectScreen modeSelect = h.WaitFor<ModeSelectScreen>();
            h.Select(modeSelect, Strings.ModeSelect_TimeAttack);
            h.Press(Keys.Enter);
            for (int i = 0; i <= Map.FixedCourseList.Length; i++)
            {
                CourseSelectManuBaseScreen page = h.WaitFor<CourseSelectManuBaseScreen>();
                if (page is CourseSelectEditCourseScreen)
                {
                    break;
                }
                h.Press(Keys.Right);
                h.StepUntil(() => h.Top != page, "next page");
            }
            return h.WaitFor<CourseSelectEditCourseScreen>();
        }

        static string[] Names(MenuScreen screen)
        {
            return screen.MenuEntries.Skip(1).Select(e => e.Text).ToArray();
        }

        /// <summary>
        /// A on the named course of the Course Edit list: the editor with its test run.
        /// </summary>
        static GameMain Edit(GameHarness h, CourseEditScreen screen, string name)
        {
            h.Select(screen, name);
            h.Press(Keys.Enter);
            GameMain editor = h.WaitFor<GameMain>();
            Assert.Equal(RunData.RunMode.Edit, h.Game.runData.runMode);
            return editor;
        }

        /// <summary>
        /// The floors between the start and goal markers, as the editor saves them.
        /// </summary>
        static int[] Floors(GameMain editor)
        {
            Map map = editor.map;
            Assert.Equal(Map.FloorType.Floor99_00, map.floorList[map.floorListBegin].type);
            Assert.Equal(Map.FloorType.Floor92_00, map.floorList[map.floorListEnd].type);
            return map.floorList.Skip(map.floorListBegin + 1).Take(map.floorListEnd - map.floorListBegin - 1).Select(f => (int)f.type).ToArray();
        }

        /// <summary>
        /// A inserts the palette floor at the cursor, A again keeps it.
        /// </summary>
        static void Insert(GameHarness h)
        {
            h.Press(Keys.Enter);
            h.Press(Keys.Enter);
        }

        /// <summary>
        /// Holds RT (key 3) or LT (key 1) a frame at a time until the cursor is on the floor. The
        /// cursor is taken from the floors the last frame drew, so each pull waits for a drawn frame.
        /// </summary>
        static void ScrollTo(GameHarness h, GameMain editor, int floor)
        {
            for (int i = 0; i < 200 && editor.editFloorInsertCursor != floor; i++)
            {
                h.Press(editor.editFloorInsertCursor < floor ? Keys.D3 : Keys.D1, 1);
                h.Step(2);
            }
            Assert.Equal(floor, editor.editFloorInsertCursor);
        }

        /// <summary>
        /// Start, then one of the edit pause menu's quit entries, answered Yes.
        /// </summary>
        static MainMenuScreen Quit(GameHarness h, string entry)
        {
            h.Press(Keys.Space);
            EditPauseMenu pause = h.WaitFor<EditPauseMenu>();
            h.Select(pause, entry);
            h.Press(Keys.Enter);
            h.Answer(Strings.PauseMenu_QuitEditQ, Keys.Enter);
            return h.WaitFor<MainMenuScreen>();
        }

        [Fact]
        public void J14_NewRenameCopyDeleteFollowTheSaveFolderAndRejectedNamesChangeNothing()
        {
            using (GameHarness h = NewGame())
            {
                MainMenuScreen menu = Start(h);
                CourseEditScreen screen = CourseEdit(h, menu);
                Assert.Empty(Names(screen));

                screen = NewCourse(h, screen, "Test");
                Assert.Equal(new[] { "Test" }, Names(screen));
                EditCourseData created = ReadCourse(h, 0);
                Assert.Equal("Test", created.name);
                Assert.Equal(h.Game.currentGamer.Gamertag, created.creatorName);
                Assert.Empty(created.floorList);

                // Rejected names: a character the font lacks and a 33-character name show their
                // message and reopen the keyboard with the text; empty or cancelled does nothing.
                h.Press(Keys.Enter);
                Type(h, "Te\u0416t\r");
                h.Answer(Strings.CourseEdit_NewCourseNameCharError, Keys.Enter);
                Type(h, "\b\b\b\b" + new string('a', 33) + "\r");
                h.Answer(string.Format(Strings.CourseEdit_NewCourseNameLengthError, 32), Keys.Enter);
                Type(h, "\u001b");
                h.Press(Keys.Enter);
                Type(h, "\r");
                h.Step(10);
                Assert.Same(screen, h.Top);
                Assert.False(Guide.IsVisible);
                Assert.Equal(new[] { "editcourse0.bin" }, CourseFiles(h));

                // Rename: the same file, a new key, the old ghosts gone.
                PlaceGhosts(h, 0);
                h.Select(screen, "Test");
                h.Press(Keys.C);
                Choose(h, Strings.CourseEdit_Rename);
                Type(h, "\b\b\b\bRally\r");
                screen = h.WaitFor<CourseEditScreen>(screen);
                Assert.Equal(new[] { "Rally" }, Names(screen));
                EditCourseData renamed = ReadCourse(h, 0);
                Assert.Equal("Rally", renamed.name);
                Assert.NotEqual(created.uniqueKey, renamed.uniqueKey);
                Assert.DoesNotContain(Ghosts(h, 0), File.Exists);

                // Copy: the next file number.
                h.Select(screen, "Rally");
                h.Press(Keys.C);
                Choose(h, Strings.CourseEdit_Copy);
                Type(h, "2\r");
                screen = h.WaitFor<CourseEditScreen>(screen);
                Assert.Equal(new[] { "Rally", "Rally2" }, Names(screen));
                Assert.Equal("Rally", ReadCourse(h, 0).name);
                EditCourseData copy = ReadCourse(h, 1);
                Assert.Equal("Rally2", copy.name);
                Assert.Equal(1, copy.dataIndex);
                Assert.NotEqual(renamed.uniqueKey, copy.uniqueKey);

                // Property shows the course; Y (sharing) is refused in trial.
                h.Select(screen, "Rally2");
                h.Press(Keys.C);
                Choose(h, Strings.CourseEdit_Property);
                h.WaitFor<CourseEditPropertyScreen>();
                h.Press(Keys.Escape);
                h.WaitFor<CourseEditScreen>();
                h.Press(Keys.V);
                h.Answer(Strings.Common_P2PSharingDisableError, Keys.Enter);

                // Delete asks, then removes the file and its ghosts.
                PlaceGhosts(h, 0);
                h.Select(screen, "Rally");
                h.Press(Keys.C);
                Choose(h, Strings.CourseEdit_Delete);
                h.Answer(string.Format(Strings.CourseEdit_DeleteCourse, "Rally"), Keys.Enter);
                screen = h.WaitFor<CourseEditScreen>(screen);
                Assert.Equal(new[] { "Rally2" }, Names(screen));
                Assert.Equal(new[] { "editcourse1.bin" }, CourseFiles(h));
                Assert.DoesNotContain(Ghosts(h, 0), File.Exists);
            }
        }

        [Fact]
        public void J15_FloorsPlacedAndTestRunAreSavedAndReloadedAndDiscardLeavesTheFile()
        {
            using (GameHarness h = NewGame())
            {
                MainMenuScreen menu = Start(h);
                CourseEditScreen screen = NewCourse(h, CourseEdit(h, menu), "Test");
                GameMain editor = Edit(h, screen, "Test");
                Assert.Empty(Floors(editor));

                // Palette 1, 2 and 3 in turn, each kept at the cursor, which moves on after it;
                // the first one a step higher. Y while placing takes the floor back out.
                h.Press(Keys.Right);
                h.Press(Keys.Enter);
                Assert.Equal(GameMain.EditMode.AddEdit, editor.editMode);
                h.Press(Keys.Up);
                h.Press(Keys.Enter);
                for (int i = 0; i < 2; i++)
                {
                    h.Press(Keys.Right);
                    Insert(h);
                }
                h.Press(Keys.Enter);
                Assert.Equal(4, Floors(editor).Length);
                h.Press(Keys.V);
                Assert.Equal(new[] { 1, 2, 3 }, Floors(editor));
                Assert.Equal(GameMain.EditMode.Floor, editor.editMode);

                // The computer runners test-run the course meanwhile, timed afresh after a change.
                Assert.Equal(4, editor.character.Length);
                Assert.All(editor.character, c => Assert.True(c.com));
                h.StepUntil(() => editor.state == GameMain.STATE.Run, "countdown");
                float x = editor.character[0].pos.X;
                h.Step(60);
                Assert.True(editor.character[0].pos.X > x);
                Assert.True(editor.gameTimeTotal.TotalSeconds > 0.5);
                h.Press(Keys.Enter);
                h.Press(Keys.V);
                Assert.True(editor.gameTimeTotal.TotalSeconds < 0.5);
                Assert.Equal(new[] { 1, 2, 3 }, Floors(editor));

                // Back hides the info overlay. LB and RB mark floors 1 and 2; B copies them, and
                // with no range marked B offers Paste alone, which puts them before the goal.
                h.Press(Keys.Back);
                Assert.False(editor.editEditInfoDisp);
                int first = editor.map.floorListBegin + 1;
                ScrollTo(h, editor, first);
                h.Press(Keys.Q);
                ScrollTo(h, editor, first + 2);
                h.Press(Keys.E);
                h.Press(Keys.Escape);
                Choose(h, Strings.CourseEdit_Copy);
                ScrollTo(h, editor, editor.map.floorListEnd);
                h.Press(Keys.Escape);
                Assert.Equal(new[] { Strings.CourseEdit_Paste }, h.WaitFor<MessageBoxSelectScreen>().MenuEntries.Select(e => e.Text));
                Choose(h, Strings.CourseEdit_Paste);
                h.WaitFor<GameMain>();

                Quit(h, Strings.PauseMenu_SaveAndQuitEdit);
                EditCourseData saved = ReadCourse(h, 0);
                Assert.Equal(new[] { 1, 2, 3, 1, 2 }, saved.floorList.Select(f => f.floorType).ToArray());
                Assert.Equal(new[] { 1.1f, 1.0f, 1.0f, 1.1f, 1.0f }, saved.floorList.Select(f => f.editScaleY).ToArray());

                // Loaded again from the title, the editor holds the saved floors; a change quit
                // without saving leaves the file as it was.
                h.Press(Keys.Escape);
                menu = Start(h);
                editor = Edit(h, CourseEdit(h, menu), "Test");
                Assert.Equal(new[] { 1, 2, 3, 1, 2 }, Floors(editor));
                Assert.Equal(1.1f, editor.map.floorList[editor.map.floorListBegin + 1].editScaleY);
                byte[] file = File.ReadAllBytes(CourseFile(h, 0));
                Insert(h);
                Assert.Equal(6, Floors(editor).Length);
                Quit(h, Strings.PauseMenu_QuitEditWithoutSaving);
                Assert.Equal(file, File.ReadAllBytes(CourseFile(h, 0)));
            }
        }

        [Fact]
        public void J16_AReceivedCourseIsListedAfterTheWarningShowsItsPropertiesAndIsDeleted()
        {
            using (GameHarness h = NewGame())
            {
                PlaceCourse(h, 5, "Peer course", false, new[] { 1, 2 });
                MainMenuScreen menu = Start(h);
                Assert.Empty(Names(CourseEdit(h, menu)));
                h.Press(Keys.Escape);
                menu = h.WaitFor<MainMenuScreen>();

                h.Select(menu, Strings.MainMenu_CourseSharing);
                h.Press(Keys.Enter);
                h.Answer(Strings.SharedCourse_FirstWarrning, Keys.Enter);
                SharedCourseScreen screen = h.WaitFor<SharedCourseScreen>();
                Assert.True(h.Game.systemData.sharedCourseDone);
                MenuEntry entry = Assert.Single(screen.MenuEntries);
                Assert.Equal("Peer course", entry.Text);
                Assert.Equal("0", entry.TextSub);

                h.Press(Keys.C);
                Choose(h, Strings.SharedCourse_Property);
                h.WaitFor<CourseEditPropertyScreen>();
                h.Press(Keys.Escape);

                h.Press(Keys.C);
                Choose(h, Strings.SharedCourse_Delete);
                h.Answer(string.Format(Strings.CourseEdit_DeleteCourse, "Peer course"), Keys.Enter);
                Assert.Empty(h.WaitFor<SharedCourseScreen>(screen).MenuEntries);
                Assert.Empty(CourseFiles(h));
                Assert.Empty(h.Game.editCourseDataAll);
            }
        }

        [Fact]
        public void J7_J10_TrialLocksTimeAttackAndRatingOnCustomCourses()
        {
            using (GameHarness h = NewGame())
            {
                PlaceCourse(h, 0, "Peer course", false, new[] { 1, 2 });
                MainMenuScreen menu = Start(h);

                // Rating from the shared course list needs sharing, off in trial.
                h.Select(menu, Strings.MainMenu_CourseSharing);
                h.Press(Keys.Enter);
                h.Answer(Strings.SharedCourse_FirstWarrning, Keys.Enter);
                h.WaitFor<SharedCourseScreen>();
                h.Press(Keys.Space);
                h.Answer(Strings.Common_P2PSharingDisableError, Keys.Enter);
                h.Press(Keys.Escape);

                // Time Attack: the custom course page is locked, A offers the marketplace,
                // which sells nothing; Start (rating) is refused as above.
                CourseSelectEditCourseScreen page = TimeAttackCustomCourse(h, h.WaitFor<MainMenuScreen>());
                Assert.Equal(string.Format(Strings.CourseSelect_EditCourse, "Peer course") + "(Lock)", page.MenuEntries[0].TextSub);
                h.Press(Keys.Space);
                h.Answer(Strings.Common_P2PSharingDisableError, Keys.Enter);
                h.Press(Keys.Enter);
                h.Answer(Strings.ConfirmMarketplace, Keys.Enter);
                h.Step(30);

                Assert.True(Guide.IsTrialMode);
                Assert.Same(page, h.Top);
                Assert.DoesNotContain(h.Game.screenManager.GetScreens(), s => s is GameMain);
                Assert.Equal(new[] { "editcourse0.bin" }, CourseFiles(h));
            }
        }

        [Fact]
        public void Editor_InsertStopsAtTheLengthLimitTheMarkersStayAndSavingClearsTheRanking()
        {
            using (GameHarness h = NewGame())
            {
                // 2994 long: a floor of 3 plus the 2 the check adds still fits under 3000.
                int size2 = (int)Map.FloorType.Floor01_00;
                Assert.Equal(2, Map.FloorSize[size2]);
                Assert.Equal(3, Map.FloorSize[(int)Map.FloorType.Floor00_00]);
                PlaceCourse(h, 0, "Long", true, Enumerable.Repeat(size2, 1497).ToArray());
                EditCourseData ranked = ReadCourse(h, 0);
                ranked.localRanking.Add(new SystemData.RankingList.Ranking { name = "Peer", timeTick = 1 });
                File.WriteAllBytes(CourseFile(h, 0), ranked.GetBuffer(true));
                PlaceGhosts(h, 0);

                // A course with a ranking warns that editing clears it.
                h.Select(CourseEdit(h, Start(h)), "Long");
                h.Press(Keys.Enter);
                h.Answer(Strings.CourseEdit_TimeAttackInitQ, Keys.Enter);
                GameMain editor = h.WaitFor<GameMain>();
                Assert.Equal(2994, editor.map.floorListTotalSize);

                Insert(h);
                Assert.Equal(1498, Floors(editor).Length);
                Assert.Equal(2997, editor.map.floorListTotalSize);
                h.Press(Keys.Enter);
                Assert.Equal(1498, Floors(editor).Length);
                Assert.Equal(GameMain.EditMode.Floor, editor.editMode);

                // Y removes the floor at the cursor; the markers can be neither removed nor
                // replaced, and nothing goes before the start.
                h.Press(Keys.V);
                Assert.Equal(1497, Floors(editor).Length);
                Map map = editor.map;
                Assert.False(map.RemoveFloorList(map.floorListBegin));
                Assert.False(map.RemoveFloorList(map.floorListEnd));
                Assert.False(map.ReplaseFloorList(map.floorListEnd, Map.FloorType.Floor01_00));
                Assert.False(map.InsertFloorList(map.floorListBegin, Map.FloorType.Floor01_00, false));
                int[] floors = Floors(editor);

                Quit(h, Strings.PauseMenu_SaveAndQuitEdit);
                EditCourseData saved = ReadCourse(h, 0);
                Assert.Equal(floors, saved.floorList.Select(f => f.floorType).ToArray());
                Assert.Empty(saved.localRanking);
                Assert.DoesNotContain(Ghosts(h, 0), File.Exists);
            }
        }

        [Fact]
        public void CourseFileNumbers_AreOneAboveTheHighestLeftAfterADelete()
        {
            using (GameHarness h = NewGame())
            {
                PlaceCourse(h, 0, "Zero", true, new int[0]);
                PlaceCourse(h, 2, "Two", true, new int[0]);
                CourseEditScreen screen = CourseEdit(h, Start(h));
                Assert.Equal(new[] { "Zero", "Two" }, Names(screen));

                h.Select(screen, "Two");
                h.Press(Keys.C);
                Choose(h, Strings.CourseEdit_Delete);
                h.Answer(string.Format(Strings.CourseEdit_DeleteCourse, "Two"), Keys.Enter);
                screen = h.WaitFor<CourseEditScreen>(screen);

                screen = NewCourse(h, screen, "New");
                Assert.Equal(new[] { "Zero", "New" }, Names(screen));
                Assert.Equal(new[] { "editcourse0.bin", "editcourse1.bin" }, CourseFiles(h));
                Assert.Equal("New", ReadCourse(h, 1).name);
            }
        }
    }
}
