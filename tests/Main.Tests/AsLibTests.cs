/*
 * Tests the AsLib menu screens by stepping a ScreenManager one frame at a time while setting the
 * bits of fake pads by hand. Pads() builds one AsPad per player and puts the array into the static
 * AsLib.AsLib.pad, replacing whatever an earlier test left there. Step then gives only the chosen
 * pad the held bits and runs one update, so a test controls what every pad holds on every frame.
 * TestMenu exposes the cursor and counts cancels, and the tests check the cursor's wrap and key
 * repeat, selection and cancel events, an empty menu, and a yes/no box that belongs to one player.
 */
using System;
using AsLib;
using Microsoft.Xna.Framework;
using Xunit;

namespace Main.Tests
{
    // The menu rules run on a ScreenManager that was never initialised, so no window or
    // GraphicsDevice is made; the pads get their bits through SetBits instead of GamePad.
    public class AsLibTests
    {
        class TestMenu : MenuScreen
        {
            /// <summary>
            /// selectedEntry is protected in MenuScreen, so this property is how the tests read the
            /// cursor.
            /// </summary>
            public int Selected { get { return selectedEntry; } }
            public int Cancels;

            public TestMenu(int count)
                : base("")
            {
                for (int i = 0; i < count; i++)
                    MenuEntries.Add(new MenuEntry(i.ToString()));
            }

            protected override void OnCancel(PlayerIndex playerIndex)
            {
                Cancels++;
                // Calling the base keeps the menu's own cancel handling, which is what sets
                // IsExiting and later removes the screen in the cancel test.
                base.OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Every update gets the same GameTime: zero total time and one sixtieth of a second
        /// elapsed.
        /// </summary>
        static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        static AsPad[] Pads()
        {
            AsPad[] pads = new AsPad[4];
            for (int i = 0; i < 4; i++)
                pads[i] = new AsPad((PlayerIndex)i);
            // The screens read the pads that are stored here, so the SetBits calls in Step on
            // these instances are what the menus see.
            AsLib.AsLib.pad = pads;
            return pads;
        }

        // One frame: pad bits as held this frame, then the screens update.
        static void Step(ScreenManager manager, AsPad[] pads, uint held, int pad = 0)
        {
            // Every pad other than the chosen one is cleared, so a press on one pad can be checked
            // against the others staying silent.
            for (int i = 0; i < pads.Length; i++)
                pads[i].SetBits(i == pad ? held : 0);
            manager.Update(Frame);
        }

        [Fact]
        public void CursorWrapsAndRepeatsWhileHeld()
        {
            AsPad[] pads = Pads();
            ScreenManager manager = new ScreenManager(null);
            TestMenu menu = new TestMenu(3);
            manager.AddScreen(menu);

            Step(manager, pads, AsPad.Key.Up);
            // Up on entry 0 of a three-entry menu wraps to the last entry, 2.
            Assert.Equal(2, menu.Selected);
            Step(manager, pads, 0);
            // The release frame before this makes Down a fresh press; it comes from pad index 3
            // and still wraps 2 to 0, since this menu has no controlling player.
            Step(manager, pads, AsPad.Key.Down, 3);
            Assert.Equal(0, menu.Selected);

            // Held: one step at the press, none until the repeat delay, then one per interval.
            Step(manager, pads, 0);
            // Held frame 1, the press itself, moves 0 to 1.
            Step(manager, pads, AsPad.Key.Down);
            Assert.Equal(1, menu.Selected);
            // This covers held frames 2 to RepeatDelay, which must not move the cursor.
            for (int i = 1; i < AsPad.RepeatDelay; i++)
                Step(manager, pads, AsPad.Key.Down);
            Assert.Equal(1, menu.Selected);
            // Held frame RepeatDelay + 1 is the first repeat, moving 1 to 2.
            Step(manager, pads, AsPad.Key.Down);
            Assert.Equal(2, menu.Selected);
            // After RepeatInterval more held frames comes exactly one more repeat, wrapping 2 to
            // 0.
            for (int i = 0; i < AsPad.RepeatInterval; i++)
                Step(manager, pads, AsPad.Key.Down);
            Assert.Equal(0, menu.Selected);
        }

        [Fact]
        public void AOnAnEntryRaisesSelectedAndBCancelsTheMenu()
        {
            AsPad[] pads = Pads();
            ScreenManager manager = new ScreenManager(null);
            TestMenu menu = new TestMenu(2);
            PlayerIndex? chosen = null;
            menu.MenuEntries[0].Selected += (s, e) => chosen = e.PlayerIndex;
            manager.AddScreen(menu);

            // Pad index 2 is PlayerIndex.Three, and the handler records the player from the event
            // args.
            Step(manager, pads, AsPad.Key.A, 2);
            Assert.Equal(PlayerIndex.Three, chosen);

            Step(manager, pads, AsPad.Key.B, 1);
            Assert.Equal(1, menu.Cancels);
            Assert.True(menu.IsExiting);
            // Sixty idle frames give the exiting menu time to finish and leave the manager.
            for (int i = 0; i < 60; i++)
                Step(manager, pads, 0);
            Assert.Empty(manager.GetScreens());
        }

        [Fact]
        public void EmptyMenuWithNoSelectionIgnoresInput()
        {
            AsPad[] pads = Pads();
            ScreenManager manager = new ScreenManager(null);
            TestMenu menu = new TestMenu(0);
            manager.AddScreen(menu);

            // Each key is followed by a release frame, so every key counts as a fresh press; on a
            // menu with no entries none of them may select, cancel or remove the screen.
            foreach (uint key in new uint[] { AsPad.Key.Down, AsPad.Key.Up, AsPad.Key.A, AsPad.Key.X, AsPad.Key.L1 })
            {
                Step(manager, pads, key);
                Step(manager, pads, 0);
            }
            Assert.Equal(0, menu.Cancels);
            Assert.Single(manager.GetScreens());
        }

        [Fact]
        public void YesNoBoxAnswersOnlyToItsPlayerAndReachesTheHandler()
        {
            AsPad[] pads = Pads();
            ScreenManager manager = new ScreenManager(null);
            TestMenu menu = new TestMenu(1);
            manager.AddScreen(menu);
            string answer = null;
            MessageBoxYesNoScreen box = new MessageBoxYesNoScreen("?",
                (s, e) => answer = "yes " + e.PlayerIndex,
                (s, e) => answer = "no " + e.PlayerIndex);
            // The box is added for PlayerIndex.Two, which is pad index 1 in Step.
            manager.AddScreen(box, PlayerIndex.Two);

            // Another pad's press reaches neither the box nor the menu beneath it.
            Step(manager, pads, AsPad.Key.B, 0);
            Assert.Null(answer);
            Assert.Equal(0, menu.Cancels);

            // A from pad index 1 answers Yes, and the handler gets PlayerIndex.Two.
            Step(manager, pads, AsPad.Key.A, 1);
            Assert.Equal("yes Two", answer);
            Assert.True(box.IsExiting);

            // Once gone, the same box can be added again and starts afresh.
            for (int i = 0; i < 30; i++)
                Step(manager, pads, 0);
            // Only the menu is left after the box has exited.
            Assert.Single(manager.GetScreens());
            manager.AddScreen(box, PlayerIndex.Two);
            Step(manager, pads, 0);
            // B now answers No for the same player, so the handlers and the controlling player
            // still apply to the box after it is added again.
            Step(manager, pads, AsPad.Key.B, 1);
            Assert.Equal("no Two", answer);
        }
    }
}
