using System;
using Microsoft.Xna.Framework;

using AsLib;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// コース選択画面
    /// Parent of the course popups: fixed courses first, then the random course, then the edit
    /// courses. It opens the popup of the current course and pages through them.
    /// </summary>
    internal class CourseSelectScreen : MenuScreen
    {
        /// <summary>
        /// The lobby that opened this screen, or null outside a lobby.
        /// </summary>
        public JoinPlayerBaseScreen joinScreen;

        /// <summary>
        /// Kept across screens, so the course select comes back on the course last shown.
        /// </summary>
        private static int courseIndex = 0;

        public CourseSelectScreen(JoinPlayerBaseScreen joinScreen)
            : base(Strings.CourseSelect_Title)
        {
            this.joinScreen = joinScreen;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            Program.game.BGM_Play("bgm_system");
        }

        public override void HandleInput(AsPad[] input)
        {
            // Input reaches this screen only while no popup is open over it, so the popup of the
            // current course is opened here.
            ScreenManager.AddScreen(CreateCourseScreen(), ControllingPlayer);
        }

        public void CourseNext()
        {
            courseIndex++;
            if (courseIndex >= GetCourseCount())
            {
                courseIndex = 0;
            }
            ScreenManager.AddScreen(CreateCourseScreen(), ControllingPlayer);
        }

        public void CoursePrev()
        {
            courseIndex--;
            if (courseIndex < 0)
            {
                courseIndex = GetCourseCount() - 1;
            }
            ScreenManager.AddScreen(CreateCourseScreen(), ControllingPlayer);
        }

        /// <summary>
        /// 現在のコース情報を返す
        /// </summary>
        public GameMain.GameDataList.CourseData GetCourseData()
        {
            return CreateCourseScreen().GetCouse();
        }

        private int GetCourseCount()
        {
            int count = Map.FixedCourseList.Length + 1;
            if (Program.game.editCourseDataAll != null)
            {
                count += Program.game.editCourseDataAll.Count;
            }
            return count;
        }

        private CourseSelectManuBaseScreen CreateCourseScreen()
        {
            // The course list may have shrunk since the index was kept.
            if (courseIndex >= GetCourseCount())
            {
                courseIndex = 0;
            }

            if (courseIndex < Map.FixedCourseList.Length)
            {
                return new CourseSelectFixedCourseScreen(courseIndex);
            }
            else if (courseIndex == Map.FixedCourseList.Length)
            {
                return new CourseSelectRandomCourseScreen();
            }
            else
            {
                return new CourseSelectEditCourseScreen(courseIndex - Map.FixedCourseList.Length - 1);
            }
        }
    }
}
