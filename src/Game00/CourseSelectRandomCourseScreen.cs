/*
 * Shows a menu for setting up a randomly generated course. The course settings live in
 * Program.game.systemData, and each menu row shows one of them as text. Rows 1 to 7 edit course
 * length, checkpoint interval, a min/max scale pair, a bulge percentage and a min/max bulge speed.
 * Rows 8 to 15 edit the per-type percentages in randomParam, each drawn with an icon loaded in
 * LoadContent. Row 16 rerolls every setting at once. Left/right input either switches course on
 * row 0 or goes through EntryAnyAdd, and GetCouse packs the current systemData values into a
 * course record.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using AsLib;
using DorvaBex.Main.Localization;

namespace Main.Game00
{
    /// <summary>
    /// Menu screen whose rows are tied by index to fields of Program.game.systemData, so the row
    /// order set in the constructor must match the index checks in EntryAnyAdd, Draw and
    /// EntryRandomPressed.
    /// </summary>
    class CourseSelectRandomCourseScreen : CourseSelectManuBaseScreen
    {
        /// <summary>
        /// First row that shows a randomParam value; row i shows randomParam[i - RandomBeginIndex],
        /// so row 8 shows randomParam[0].
        /// </summary>
        const int RandomBeginIndex = 8;
        /// <summary>
        /// Exclusive end of the randomParam rows, so rows 8 to 15 are covered. It is also the index
        /// of the Random row that the constructor hooks to EntryRandomPressed.
        /// </summary>
        const int RandomEndIndex = 16;

        /// <summary>
        /// Icons drawn beside the randomParam rows, one per Map.RadomCreateParamType value below
        /// Max, indexed the same way as randomParam.
        /// </summary>
        Texture2D[] randomtexture;

        public CourseSelectRandomCourseScreen()
        {
            // Row layout is fixed by position: 0 is the course entry, 1 to 7 are the settings that
            // EntryAnyAdd handles case by case, 8 to 15 show randomParam[0] to randomParam[7], and
            // 16 is the reroll button. Each row starts from the systemData value at construction
            // time, and later changes only show after TextSub is rewritten.
            MenuEntry[] entries = new MenuEntry[]
            {
                new MenuEntry("", Strings.CourseSelect_RandomCourse),
                new MenuEntry(Strings.CourseSelect_CourseLength, Program.game.systemData.floorCapacityLength.ToString()),
                new MenuEntry(Strings.CourseSelect_CheckPointInterval, Program.game.systemData.floorCheckPointLength.ToString()),
                new MenuEntry(Strings.CourseSelect_CourseScaleYMin, Program.game.systemData.floorEditBaseScaleYMin.ToString("F2")),
                new MenuEntry(Strings.CourseSelect_CourseScaleYMax, Program.game.systemData.floorEditBaseScaleYMax.ToString("F2")),
                new MenuEntry(Strings.CourseSelect_CourseBulgePercentage, Program.game.systemData.floorEditBulgePercentage.ToString() + "%"),
                new MenuEntry(Strings.CourseSelect_CourseBulgeSpeedMin, Program.game.systemData.floorEditBulgeSpeedMin.ToString("F2")),
                new MenuEntry(Strings.CourseSelect_CourseBulgeSpeedMax, Program.game.systemData.floorEditBulgeSpeedMax.ToString("F2")),
                new MenuEntry(" ", Program.game.systemData.randomParam[0].ToString() + "%"),
                new MenuEntry(" ", Program.game.systemData.randomParam[1].ToString() + "%"),
                new MenuEntry(" ", Program.game.systemData.randomParam[2].ToString() + "%"),
                new MenuEntry(" ", Program.game.systemData.randomParam[3].ToString() + "%"),
                new MenuEntry(" ", Program.game.systemData.randomParam[4].ToString() + "%"),
                new MenuEntry(" ", Program.game.systemData.randomParam[5].ToString() + "%"),
                new MenuEntry(" ", Program.game.systemData.randomParam[6].ToString() + "%"),
                new MenuEntry(" ", Program.game.systemData.randomParam[7].ToString() + "%"),
                new MenuEntry(Strings.CourseSelect_Random),
             };

            // Pressing the course row confirms through OnOK, and pressing the last row rerolls
            // every setting.
            entries[0].Selected += OnOK;
            entries[RandomEndIndex].Selected += EntryRandomPressed;
            entries[0].SubNumMin = "Dummy";
            entries[0].SubNumMax = "Dummy";
            // The adjustable rows use the Subtraction arrangement with a label offset of -240 and
            // a value offset of 200. SubNumMin and SubNumMax are given as strings that match the
            // clamp bounds in EntryAnyAdd, here 100 and 3000 for course length.
            entries[1].Arrangement = MenuEntry.ArrangementType.Subtraction;
            entries[1].PositionX = -240;
            entries[1].PositionXSub = 200;
            entries[1].SubNumMin = (100).ToString();
            entries[1].SubNumMax = (3000).ToString();
            // The key hints for an adjustable row are replaced so that only the B/Back hint is
            // shown.
            entries[1].keyInfoData.Clear();
            entries[1].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            entries[2].Arrangement = MenuEntry.ArrangementType.Subtraction;
            entries[2].PositionX = -240;
            entries[2].PositionXSub = 200;
            // Checkpoint interval range, matching the 10 to 1000 clamp in EntryAnyAdd.
            entries[2].SubNumMin = (10).ToString();
            entries[2].SubNumMax = (1000).ToString();
            entries[2].keyInfoData.Clear();
            entries[2].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            entries[3].Arrangement = MenuEntry.ArrangementType.Subtraction;
            entries[3].PositionX = -240;
            entries[3].PositionXSub = 200;
            // Both scale rows share the 0.50 to 2.00 range, formatted with two decimals like their
            // values.
            entries[3].SubNumMin = (0.5f).ToString("F2");
            entries[3].SubNumMax = (2.00f).ToString("F2");
            entries[3].keyInfoData.Clear();
            entries[3].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            entries[4].Arrangement = MenuEntry.ArrangementType.Subtraction;
            entries[4].PositionX = -240;
            entries[4].PositionXSub = 200;
            entries[4].SubNumMin = (0.5f).ToString("F2");
            entries[4].SubNumMax = (2.00f).ToString("F2");
            entries[4].keyInfoData.Clear();
            entries[4].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            entries[5].Arrangement = MenuEntry.ArrangementType.Subtraction;
            entries[5].PositionX = -240;
            entries[5].PositionXSub = 200;
            entries[5].SubNumMin = "0%";
            entries[5].SubNumMax = "100%";
            entries[5].keyInfoData.Clear();
            entries[5].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            entries[6].Arrangement = MenuEntry.ArrangementType.Subtraction;
            entries[6].PositionX = -240;
            entries[6].PositionXSub = 200;
            // Both bulge speed rows share the 0.30 to 10.00 range used by the clamp and by the
            // reroll formula.
            entries[6].SubNumMin = (0.3f).ToString("F2");
            entries[6].SubNumMax = (10f).ToString("F2");
            entries[6].keyInfoData.Clear();
            entries[6].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            entries[7].Arrangement = MenuEntry.ArrangementType.Subtraction;
            entries[7].PositionX = -240;
            entries[7].PositionXSub = 200;
            entries[7].SubNumMin = (0.3f).ToString("F2");
            entries[7].SubNumMax = (10f).ToString("F2");
            entries[7].keyInfoData.Clear();
            entries[7].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));

            // Every randomParam row gets the same layout and a 0% to 100% range, matching the 0 to
            // 100 clamp in EntryAnyAdd.
            for (int i = RandomBeginIndex; i < RandomEndIndex; i++)
            {
                entries[i].Arrangement = MenuEntry.ArrangementType.Subtraction;
                entries[i].PositionX = -240;
                entries[i].PositionXSub = 200;
                entries[i].SubNumMin = "0%";
                entries[i].SubNumMax = "100%";
                entries[i].keyInfoData.Clear();
                entries[i].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));
            }

            foreach (MenuEntry menuEntry in entries)
                MenuEntries.Add(menuEntry);

            // Both the repeating shoulder/D-pad events and the left stick route to the same two
            // handlers, so holding either one steps a value repeatedly.
            LRepeated += new EventHandler<PlayerIndexEventArgs>(EntryLRepeatedPressed);
            RRepeated += new EventHandler<PlayerIndexEventArgs>(EntryRRepeatedPressed);
            LLStick += new EventHandler<PlayerIndexEventArgs>(EntryLRepeatedPressed);
            RLStick += new EventHandler<PlayerIndexEventArgs>(EntryRRepeatedPressed);

            // Horizontal scroll position at 80 percent of the viewport width; a 1280-wide viewport
            // gives 1024.
            MenuScrollPosX = (int)(Program.game.viewport.Width * 0.8f);
        }

        public override void LoadContent()
        {
            // The base content loads first, then one texture per parameter type, named
            // CourseSelectRandom0, CourseSelectRandom1 and so on.
            base.LoadContent();
            randomtexture = new Texture2D[(int)Map.RadomCreateParamType.Max];
            for (int i = 0; i < (int)Map.RadomCreateParamType.Max; i++)
                randomtexture[i] = Program.game.Content.Load<Texture2D>(string.Format("Game00/CourseSelectRandom{0}", i));
        }

        public override void Draw(GameTime gameTime)
        {
            // The base screen draws the rows first, so the icons drawn in this separate sprite
            // batch land on top of them.
            base.Draw(gameTime);

            Program.game.spriteBatch.Begin();
            for (int i = RandomBeginIndex; i < RandomEndIndex; i++)
            {
                MenuEntry entry = menuEntries[i];

                // The icon uses the same scroll fade as its row and is also scaled by
                // TransitionAlpha, so it fades in and out with the screen.
                float alpha = GetMenuScrollAlpha(i);

                // The 252 by 46 box starts at the row's label offset and sits 10 pixels above the
                // row's Y position.
                Rectangle rect = new Rectangle(
                    (int)(entry.Position.X + entry.PositionX),
                    (int)(entry.Position.Y) - 10,
                    252, 46);
                // Row i uses icon i - RandomBeginIndex, the same mapping that EntryAnyAdd uses for
                // randomParam.
                Program.game.spriteBatch.Draw(randomtexture[i - RandomBeginIndex], rect, Color.White * TransitionAlpha * alpha);
            }
            Program.game.spriteBatch.End();
        }

        //ランダム
        void EntryRandomPressed(object sender, PlayerIndexEventArgs e)
        {
            // In trial mode nothing is rerolled; the else branch offers the marketplace instead.
            if (Guide.IsTrialMode == false)
            {
                //beep
                Program.game.SE_PlayOK();
                System.Random rnd = new System.Random();
                // A fresh array replaces the old one, so every slot is written by the two loops
                // below. Together these loops must cover TrapezoidNormal through Max-1 with no gap.
                Program.game.systemData.randomParam = new int[(int)Map.RadomCreateParamType.Max];
                for (int i = (int)Map.RadomCreateParamType.TrapezoidNormal; i <= (int)Map.RadomCreateParamType.TrapezoidInclined; i++)
                {
                    // Types from TrapezoidNormal to TrapezoidInclined roll a value from 0 to 49 percent. The cast
                    // truncates, so 50 is never reached.
                    Program.game.systemData.randomParam[i] = (int)(rnd.NextDouble() * 0.5 * 100);
                }
                for (int i = (int)Map.RadomCreateParamType.SpeedDown; i < (int)Map.RadomCreateParamType.Max; i++)
                {
                    // Types from SpeedDown up to Max roll a smaller share, from 0 to 19 percent.
                    Program.game.systemData.randomParam[i] = (int)(rnd.NextDouble() * 0.2f * 100);
                }
                // Each length draws r in [0, 1) and maps it through 1 - cos(r·π/2), which stays
                // near zero for small r, so short courses come up more often. For r = 0.5 this
                // gives 0.2929, so the length is 100 + 2900 × 0.2929 = 949, rounded down to 940.
                float rndValue = (float)rnd.NextDouble();
                rndValue = (float)(1.0f - Math.Cos(MathHelper.PiOver2 * rndValue));
                Program.game.systemData.floorCapacityLength = (int)(100 + 2900 * rndValue);
                // Rounding down to a multiple of 10 keeps the value on the grid that the ±10 steps
                // in EntryAnyAdd use. The result stays in 100 to 2990.
                Program.game.systemData.floorCapacityLength = (Program.game.systemData.floorCapacityLength / 10) * 10;
                float rndValue2 = (float)rnd.NextDouble();
                rndValue2 = (float)(1.0f - Math.Cos(MathHelper.PiOver2 * rndValue2));
                // Same curve for the checkpoint interval: for r = 0.5, 10 + 990 × 0.2929 gives
                // 299, which rounds down to 290.
                Program.game.systemData.floorCheckPointLength = (int)(10 + 990 * rndValue2);
                Program.game.systemData.floorCheckPointLength = (Program.game.systemData.floorCheckPointLength / 10) * 10;
                float rndValue3 = (float)rnd.NextDouble();
                float rndValue4 = (float)rnd.NextDouble();
                // The two draws are sorted before both go through the same rising curve, so
                // floorEditBaseScaleYMin never exceeds floorEditBaseScaleYMax, as EntryAnyAdd also
                // requires.
                if (rndValue3 > rndValue4)
                {
                    float tmp = rndValue3;
                    rndValue3 = rndValue4;
                    rndValue4 = tmp;
                }
                rndValue3 = (float)(1.0f - Math.Cos(MathHelper.PiOver2 * rndValue3));
                // Maps the curved value into the 0.5 to 2.0 range, so a curved value of 0.2929
                // gives a scale of 0.94.
                Program.game.systemData.floorEditBaseScaleYMin = 0.5f + 1.5f * rndValue3;
                rndValue4 = (float)(1.0f - Math.Cos(MathHelper.PiOver2 * rndValue4));
                Program.game.systemData.floorEditBaseScaleYMax = 0.5f + 1.5f * rndValue4;
                // Each pass overwrites floorEditBulgePercentage, so only the last roll remains, a
                // value from 0 to 49. Manual editing on row 5 still allows up to 100.
                for (int i = (int)Map.RadomCreateParamType.SpeedDown; i < (int)Map.RadomCreateParamType.Max; i++)
                {
                    Program.game.systemData.floorEditBulgePercentage = (int)(rnd.NextDouble() * 0.5 * 100);
                }
                float rndValue5 = (float)rnd.NextDouble();
                float rndValue6 = (float)rnd.NextDouble();
                // Same sorting as for the scale pair, so the bulge speed minimum never exceeds the
                // maximum.
                if (rndValue5 > rndValue6)
                {
                    float tmp = rndValue5;
                    rndValue5 = rndValue6;
                    rndValue6 = tmp;
                }
                rndValue5 = (float)(1.0f - Math.Cos(MathHelper.PiOver2 * rndValue5));
                // Maps the curved value into the 0.3 to 10.0 range; 0.2929 gives 0.3 + 9.7 ×
                // 0.2929 = 3.14.
                Program.game.systemData.floorEditBulgeSpeedMin = 0.3f + 9.7f * rndValue5;
                rndValue6 = (float)(1.0f - Math.Cos(MathHelper.PiOver2 * rndValue6));
                Program.game.systemData.floorEditBulgeSpeedMax = 0.3f + 9.7f * rndValue6;

                // Row text is a stored string, so every rerolled value must be written back, or
                // the menu would keep showing the old numbers.
                MenuEntries[1].TextSub = Program.game.systemData.floorCapacityLength.ToString();
                MenuEntries[2].TextSub = Program.game.systemData.floorCheckPointLength.ToString();
                MenuEntries[3].TextSub = Program.game.systemData.floorEditBaseScaleYMin.ToString("F2");
                MenuEntries[4].TextSub = Program.game.systemData.floorEditBaseScaleYMax.ToString("F2");
                MenuEntries[5].TextSub = Program.game.systemData.floorEditBulgePercentage.ToString() + "%";
                MenuEntries[6].TextSub = Program.game.systemData.floorEditBulgeSpeedMin.ToString("F2");
                MenuEntries[7].TextSub = Program.game.systemData.floorEditBulgeSpeedMax.ToString("F2");

                // Refreshes rows 8 to 15 from the new randomParam array through the same offset
                // mapping.
                for (int i = RandomBeginIndex; i < RandomEndIndex; i++)
                {
                    MenuEntries[i].TextSub = Program.game.systemData.randomParam[i - RandomBeginIndex].ToString() + "%";
                }
            }
            else
            {
                Program.game.SE_PlayNG();
                //the player is in trial mode, so tell them that this feature is locked
                string message = Strings.ConfirmMarketplace;
                // The closure uses the outer e, so the marketplace opens for the player who
                // pressed the row, not the one who answers the box. If ShowMarketplace throws, an
                // error box about gamer privileges is shown instead.
                EventHandler<PlayerIndexEventArgs> okEH = delegate(object o, PlayerIndexEventArgs mpe)
                {
                    try
                    {
                        Guide.ShowMarketplace(e.PlayerIndex);
                    }
                    catch
                    {
                        Program.game.SE_PlayNG();
                        MessageBoxOKScreen msgOKScreen = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege);
                        ScreenManager.AddScreen(msgOKScreen, e.PlayerIndex);
                    }
                };
                //show the marketplace
                MessageBoxYesNoScreen confirmBuyMessageBox = new MessageBoxYesNoScreen(message, okEH);
                ScreenManager.AddScreen(confirmBuyMessageBox, e.PlayerIndex);
            }
        }

        void EntryLRepeatedPressed(object sender, PlayerIndexEventArgs e)
        {
            // On the course row, left switches to the previous course through the base class. On
            // any other row, left lowers the row's value by one step.
            if (selectedEntry == 0)
            {
                Program.game.SE_PlayCursor();
                CoursePrev();
            }
            else
            {
                EntryAnyAdd(-1, e);
            }
        }

        void EntryRRepeatedPressed(object sender, PlayerIndexEventArgs e)
        {
            // Mirror of the left handler: the course row moves to the next course, and other rows
            // raise the value by one step.
            if (selectedEntry == 0)
            {
                Program.game.SE_PlayCursor();
                CourseNext();
            }
            else
            {
                EntryAnyAdd(1, e);
            }
        }

        /// <summary>
        /// Changes the systemData field behind the selected row by move steps and clamps it to the
        /// row's range. It plays the cursor sound if the value changed, or the NG sound if the
        /// clamp held it in place. Steps are 10 for lengths, 0.01 for scales and speeds, and 1 for
        /// percentages.
        /// </summary>
        void EntryAnyAdd(int move, PlayerIndexEventArgs e)
        {
            if (Guide.IsTrialMode == false)
            {
                if (selectedEntry == 1)
                {
                    int oldValue = Program.game.systemData.floorCapacityLength;
                    float add = 10 * move;
                    // At 3000, pressing right gives Clamp(3010, 100, 3000) = 3000, which is
                    // unchanged, so the NG sound plays instead of the cursor sound.
                    Program.game.systemData.floorCapacityLength = (int)MathHelper.Clamp(Program.game.systemData.floorCapacityLength + add, 100, 3000);
                    if (oldValue != Program.game.systemData.floorCapacityLength)
                        Program.game.SE_PlayCursor();
                    else
                        Program.game.SE_PlayNG();

                    MenuEntries[selectedEntry].TextSub = Program.game.systemData.floorCapacityLength.ToString();
                }
                else if (selectedEntry == 2)
                {
                    int oldValue = Program.game.systemData.floorCheckPointLength;
                    float add = 10 * move;
                    Program.game.systemData.floorCheckPointLength = (int)MathHelper.Clamp(Program.game.systemData.floorCheckPointLength + add, 10, 1000);
                    if (oldValue != Program.game.systemData.floorCheckPointLength)
                        Program.game.SE_PlayCursor();
                    else
                        Program.game.SE_PlayNG();

                    MenuEntries[selectedEntry].TextSub = Program.game.systemData.floorCheckPointLength.ToString();
                }
                else if (selectedEntry == 3)
                {
                    float oldValue = Program.game.systemData.floorEditBaseScaleYMin;
                    float add = move * 0.01f;
                    Program.game.systemData.floorEditBaseScaleYMin = MathHelper.Clamp(Program.game.systemData.floorEditBaseScaleYMin + add, 0.5f, 2f);
                    if (oldValue != Program.game.systemData.floorEditBaseScaleYMin)
                        Program.game.SE_PlayCursor();
                    else
                        Program.game.SE_PlayNG();

                    MenuEntries[selectedEntry].TextSub = Program.game.systemData.floorEditBaseScaleYMin.ToString("F2");
                    // Keeps the pair ordered by pulling the maximum up with the minimum. With both
                    // at 1.20, raising the minimum to 1.21 also sets the maximum to 1.21 and
                    // refreshes row 4.
                    if (Program.game.systemData.floorEditBaseScaleYMin > Program.game.systemData.floorEditBaseScaleYMax)
                    {
                        Program.game.systemData.floorEditBaseScaleYMax = Program.game.systemData.floorEditBaseScaleYMin;
                        MenuEntries[4].TextSub = Program.game.systemData.floorEditBaseScaleYMax.ToString("F2");
                    }
                }
                else if (selectedEntry == 4)
                {
                    float oldValue = Program.game.systemData.floorEditBaseScaleYMax;
                    float add = move * 0.01f;
                    Program.game.systemData.floorEditBaseScaleYMax = MathHelper.Clamp(Program.game.systemData.floorEditBaseScaleYMax + add, 0.5f, 2f);
                    if (oldValue != Program.game.systemData.floorEditBaseScaleYMax)
                        Program.game.SE_PlayCursor();
                    else
                        Program.game.SE_PlayNG();

                    MenuEntries[selectedEntry].TextSub = Program.game.systemData.floorEditBaseScaleYMax.ToString("F2");
                    // Lowering the maximum below the minimum drags the minimum down with it and
                    // refreshes row 3.
                    if (Program.game.systemData.floorEditBaseScaleYMax < Program.game.systemData.floorEditBaseScaleYMin)
                    {
                        Program.game.systemData.floorEditBaseScaleYMin = Program.game.systemData.floorEditBaseScaleYMax;
                        MenuEntries[3].TextSub = Program.game.systemData.floorEditBaseScaleYMin.ToString("F2");
                    }
                }
                else if (selectedEntry == 5)
                {
                    float add = 1 * move;
                    int oldValue = Program.game.systemData.floorEditBulgePercentage;
                    Program.game.systemData.floorEditBulgePercentage = (int)MathHelper.Clamp(Program.game.systemData.floorEditBulgePercentage + add, 0, 100);
                    if (oldValue != Program.game.systemData.floorEditBulgePercentage)
                        Program.game.SE_PlayCursor();
                    else
                        Program.game.SE_PlayNG();

                    MenuEntries[selectedEntry].TextSub = Program.game.systemData.floorEditBulgePercentage.ToString() + "%";
                }
                else if (selectedEntry == 6)
                {
                    float oldValue = Program.game.systemData.floorEditBulgeSpeedMin;
                    float add = move * 0.01f;
                    Program.game.systemData.floorEditBulgeSpeedMin = MathHelper.Clamp(Program.game.systemData.floorEditBulgeSpeedMin + add, 0.3f, 10f);
                    if (oldValue != Program.game.systemData.floorEditBulgeSpeedMin)
                        Program.game.SE_PlayCursor();
                    else
                        Program.game.SE_PlayNG();

                    MenuEntries[selectedEntry].TextSub = Program.game.systemData.floorEditBulgeSpeedMin.ToString("F2");
                    // Same coupling for bulge speed: a minimum above the maximum raises the
                    // maximum and refreshes row 7.
                    if (Program.game.systemData.floorEditBulgeSpeedMin > Program.game.systemData.floorEditBulgeSpeedMax)
                    {
                        Program.game.systemData.floorEditBulgeSpeedMax = Program.game.systemData.floorEditBulgeSpeedMin;
                        MenuEntries[7].TextSub = Program.game.systemData.floorEditBulgeSpeedMax.ToString("F2");
                    }
                }
                else if (selectedEntry == 7)
                {
                    float oldValue = Program.game.systemData.floorEditBulgeSpeedMax;
                    float add = move * 0.01f;
                    Program.game.systemData.floorEditBulgeSpeedMax = MathHelper.Clamp(Program.game.systemData.floorEditBulgeSpeedMax + add, 0.3f, 10f);
                    if (oldValue != Program.game.systemData.floorEditBulgeSpeedMax)
                        Program.game.SE_PlayCursor();
                    else
                        Program.game.SE_PlayNG();

                    MenuEntries[selectedEntry].TextSub = Program.game.systemData.floorEditBulgeSpeedMax.ToString("F2");
                    // A maximum below the minimum lowers the minimum and refreshes row 6.
                    if (Program.game.systemData.floorEditBulgeSpeedMax < Program.game.systemData.floorEditBulgeSpeedMin)
                    {
                        Program.game.systemData.floorEditBulgeSpeedMin = Program.game.systemData.floorEditBulgeSpeedMax;
                        MenuEntries[6].TextSub = Program.game.systemData.floorEditBulgeSpeedMin.ToString("F2");
                    }
                }
                else if (selectedEntry >= RandomBeginIndex && selectedEntry < RandomEndIndex)
                {
                    float add = 1 * move;

                    // Row 8 maps to parameter type 0. The range check keeps the array index below
                    // Map.RadomCreateParamType.Max before randomParam is read.
                    Map.RadomCreateParamType type = (Map.RadomCreateParamType)(selectedEntry - RandomBeginIndex);
                    if (type >= 0 && type < Map.RadomCreateParamType.Max)
                    {
                        int randomParamIndex = selectedEntry - RandomBeginIndex;
                        int oldValue = Program.game.systemData.randomParam[randomParamIndex];
                        // Each parameter moves in 1 percent steps within 0 to 100, independently
                        // of the others.
                        Program.game.systemData.randomParam[randomParamIndex] = (int)MathHelper.Clamp(Program.game.systemData.randomParam[randomParamIndex] + add, 0, 100);
                        if (oldValue != Program.game.systemData.randomParam[randomParamIndex])
                            Program.game.SE_PlayCursor();
                        else
                            Program.game.SE_PlayNG();

                        MenuEntries[selectedEntry].TextSub = Program.game.systemData.randomParam[randomParamIndex].ToString() + "%";
                    }
                }
            }
            else
            {
                Program.game.SE_PlayNG();
                //the player is in trial mode, so tell them that this feature is locked
                string message = Strings.ConfirmMarketplace;
                // Same trial-mode prompt as in EntryRandomPressed: the outer player index opens
                // the marketplace, and an error box is shown if that call throws.
                EventHandler<PlayerIndexEventArgs> okEH = delegate(object o, PlayerIndexEventArgs mpe)
                {
                    try
                    {
                        Guide.ShowMarketplace(e.PlayerIndex);
                    }
                    catch
                    {
                        Program.game.SE_PlayNG();
                        MessageBoxOKScreen msgOKScreen = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege);
                        ScreenManager.AddScreen(msgOKScreen, e.PlayerIndex);
                    }
                };
                //show the marketplace
                MessageBoxYesNoScreen confirmBuyMessageBox = new MessageBoxYesNoScreen(message, okEH);
                ScreenManager.AddScreen(confirmBuyMessageBox, e.PlayerIndex);
            }
        }

        /// <summary>
        /// Builds a RandomCreate course from the current settings, with dataIndex -1, uniqueKey 0
        /// and an empty creator name. randomParam is an array, so the record shares the array
        /// object held in systemData. EntryAnyAdd writes into that array in place, while a reroll
        /// puts a new array in systemData and leaves the old one with the record.
        /// </summary>
        public override GameMain.GameDataList.CourseData GetCouse()
        {
            return new GameMain.GameDataList.CourseData()
            {
                name = Strings.CourseSelect_RandomCourse,
                dataIndex = -1,
                creatorName = "",
                uniqueKey = 0,
                type = Map.CourseType.RandomCreate,
                randomParam = Program.game.systemData.randomParam,
                floorCapacityLength = Program.game.systemData.floorCapacityLength,
                floorCheckPointLength = Program.game.systemData.floorCheckPointLength,
                floorEditBaseScaleYMin = Program.game.systemData.floorEditBaseScaleYMin,
                floorEditBaseScaleYMax = Program.game.systemData.floorEditBaseScaleYMax,
                floorEditBulgePercentage = Program.game.systemData.floorEditBulgePercentage,
                floorEditBulgeSpeedMin = Program.game.systemData.floorEditBulgeSpeedMin,
                floorEditBulgeSpeedMax = Program.game.systemData.floorEditBulgeSpeedMax,
            };
        }
    }
}
