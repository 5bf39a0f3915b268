using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DorvaBex.Main.Localization;
using Main.Game00;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

namespace Main.Tests
{
    [Collection("Game")]
    public class RaceJobTests
    {
        readonly ITestOutputHelper output;

        public RaceJobTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        static MainMenuScreen StartNew(GameHarness h)
        {
            h.WaitFor<PressStartScreen>();
            h.Press(Keys.Enter);
            h.Answer(Strings.PressStart_CreateNewSaveDataQ, Keys.Enter);
            h.Answer(Strings.PressStart_P2PEnableQ, Keys.Escape);
            return h.WaitFor<MainMenuScreen>();
        }

        static VirtualController Controller(GameHarness h)
        {
            return h.Game.Components.OfType<VirtualController>().Single();
        }

        class NoDraw : Microsoft.Xna.Framework.GameComponent
        {
            public NoDraw(Microsoft.Xna.Framework.Game g) : base(g) { }
            public override void Update(Microsoft.Xna.Framework.GameTime t) { Game.SuppressDraw(); }
        }

        [Fact]
        public void Probe()
        {
            Stopwatch sw = Stopwatch.StartNew();
            using (GameHarness h = new GameHarness())
            {
                MainMenuScreen menu = StartNew(h);
                output.WriteLine("menu " + sw.Elapsed);
                h.Select(menu, Strings.MainMenu_PlayGame);
                h.Press(Keys.Enter);
                h.Answer(Strings.MainMenu_FirstPlayWarrning, Keys.Enter);
                h.Press(Keys.Enter);
                ModeSelectScreen mode = h.WaitFor<ModeSelectScreen>();
                h.Select(mode, Strings.ModeSelect_TimeAttack);
                h.Press(Keys.Enter);
                CourseSelectFixedCourseScreen page = h.WaitFor<CourseSelectFixedCourseScreen>();
                output.WriteLine("page " + page.MenuEntries[0].TextSub + " " + sw.Elapsed);
                h.Press(Keys.Enter);
                GameMain game = null;
                h.StepUntil(() => (game = h.Game.screenManager.GetScreens().OfType<GameMain>().FirstOrDefault()) != null && game.state == GameMain.STATE.Run, "run", 3000);
                output.WriteLine("run " + sw.Elapsed);
                Controller(h).heldKeys = new[] { Keys.C };
                Stopwatch t = Stopwatch.StartNew();
                h.Step(100);
                output.WriteLine("100 drawn " + t.Elapsed);
                NoDraw nd = new NoDraw(h.Game);
                h.Game.Components.Add(nd);
                t.Restart();
                h.Step(100);
                output.WriteLine("100 not drawn " + t.Elapsed);
                h.Game.Components.Remove(nd);
                int frames = 0;
                h.StepUntil(() => { frames++; if (frames % 200 == 0) output.WriteLine(frames + " " + game.character[0].pos + " " + game.character[0].state + " " + sw.Elapsed); return game.state != GameMain.STATE.Run; }, "goal", 20000);
                output.WriteLine("goal " + frames + " " + game.gameTimeTotal + " " + sw.Elapsed);
                Controller(h).heldKeys = null;
                h.WaitFor<CourseSelectFixedCourseScreen>();
                output.WriteLine("back " + sw.Elapsed);
                foreach (string f in Directory.GetFiles(h.SaveRoot, "*", SearchOption.AllDirectories)) output.WriteLine(f);
            }
        }
    }
}
