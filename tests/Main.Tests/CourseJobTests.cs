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
        static readonly MethodInfo onTextInput = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.NonPublic | BindingFlags.Instance);

        static string Container(GameHarness h)
        {
            return Path.Combine(h.SaveRoot, EditCourseData.DISPLAY_NAME);
        }

        static string CourseFile(GameHarness h, int index)
        {
            return Path.Combine(Container(h), string.Format(EditCourseData.FILE_NAME, index));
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

        static string[] Names(MenuScreen screen)
        {
            return screen.MenuEntries.Skip(1).Select(e => e.Text).ToArray();
        }

        [Fact]
        public void J14_NewRenameCopyDeleteFollowTheSaveFolderAndRejectedNamesChangeNothing()
        {
            using (GameHarness h = new GameHarness())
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
                h.Press(Keys.Up);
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

                // Rename: the same file, a new key.
                h.Select(screen, "Test");
                h.Press(Keys.C);
                Choose(h, Strings.CourseEdit_Rename);
                Type(h, "\b\b\b\bRally\r");
                screen = h.WaitFor<CourseEditScreen>(screen);
                Assert.Equal(new[] { "Rally" }, Names(screen));
                EditCourseData renamed = ReadCourse(h, 0);
                Assert.Equal("Rally", renamed.name);
                Assert.NotEqual(created.uniqueKey, renamed.uniqueKey);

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

                // Delete asks, then removes the file.
                h.Select(screen, "Rally");
                h.Press(Keys.C);
                Choose(h, Strings.CourseEdit_Delete);
                h.Answer(string.Format(Strings.CourseEdit_DeleteCourse, "Rally"), Keys.Enter);
                screen = h.WaitFor<CourseEditScreen>(screen);
                Assert.Equal(new[] { "Rally2" }, Names(screen));
                Assert.Equal(new[] { "editcourse1.bin" }, CourseFiles(h));
            }
        }
    }
}
