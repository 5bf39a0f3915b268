/*
 * A per-player controller settings menu: three rows choose which pad button performs run, boost
 * and attack, a fourth toggles vibration, and a fifth restores defaults. Left/right input (repeat
 * events or the left stick) steps the selected row's value and writes it straight into
 * Program.game.systemData.keyConfig for the controlling player. Button choices are kept as numeric
 * codes and turned into ButtonIndex positions and back on each change, and again every frame in
 * Draw, which paints the matching icon in each button row's blank sub-text slot. LoadContent must
 * run before Draw, since it fills the icon array and the vibration label. The pause variant
 * changes only where cancel returns and how the background is dimmed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using AsLib;

namespace Main.Game00 {

    //-------------------------------------------------------------------------
    // ボタン設定画面サブメニュー
    //-------------------------------------------------------------------------
    internal class OptionsButtonConfigScreen : MenuScreen {

        #region ボタン
        /// <summary>
        /// The order here sets both the layout of buttonTexture and the order that left/right steps
        /// through; Max is the count and the wrap point.
        /// </summary>
        private enum  ButtonIndex {
            A = 0, B, X, Y, LB, RB, LT, RT, 
            Max
        }
        /// <summary>
        /// Indexed by ButtonIndex; filled in LoadContent and read every frame in Draw.
        /// </summary>
        private Texture2D[] buttonTexture;
        #endregion

        #region 初期化

        /// <summary>
        /// The localized title is formatted with the player index, so the screen names whose
        /// settings it edits.
        /// </summary>
        public OptionsButtonConfigScreen(PlayerIndex playerIndex) : base(string.Format(DorvaBex.Main.Localization.Strings.Option_ButtonConfigTitle , playerIndex) ) {

            // Entry positions matter: 0–2 are the button rows, 3 is vibration and 4 is reset, and
            // the handlers and Draw address them by these indices. Rows 0–2 get sub text made only
            // of spaces, which leaves room for the icon that Draw paints there.
            MenuEntry[] entries = new MenuEntry[] {
				new MenuEntry( DorvaBex.Main.Localization.Strings.Option_ButtonConfig_Run, "        " ),
				new MenuEntry( DorvaBex.Main.Localization.Strings.Option_ButtonConfig_Boost, "        " ),
				new MenuEntry( DorvaBex.Main.Localization.Strings.Option_ButtonConfig_Attack, "        " ),
				new MenuEntry( DorvaBex.Main.Localization.Strings.Option_ButtonConfig_Vibration, "" ),
                new MenuEntry( DorvaBex.Main.Localization.Strings.Option_ButtonConfig_Default )
			};

            //値を変えるメニュー項目
            for( int i=0; i<3; i++ ) {
                // Rows 0–2 share one layout: label shifted left, value slot 120 to the right of
                // it, with side arrows.
                entries[i].Arrangement = MenuEntry.ArrangementType.SUB_ARROW_B;
                entries[i].PositionX = -100;
                entries[i].PositionXSub = 120;
                entries[i].SubNumMin = "Dummy";
                entries[i].SubNumMax = "Dummy";
            }
            // The vibration row uses the same layout; its empty sub text is filled with ON/OFF in
            // LoadContent.
            entries[3].Arrangement = MenuEntry.ArrangementType.SUB_ARROW_B;
            entries[3].PositionX = -100;
            entries[3].PositionXSub = 120;
            entries[3].SubNumMin = "Dummy";
            entries[3].SubNumMax = "Dummy";
    
            //イベント通知
			entries[4].Selected += DefaultEntrySelected;

            //メニュー項目の追加
            foreach (MenuEntry menuEntry in entries)
			    MenuEntries.Add(menuEntry);

            // Repeat-left/right and left-stick events go to the same two handlers, so either input
            // steps the value.
            LRepeated += EntryLRepeatedPressed;
            RRepeated += EntryRRepeatedPressed;
            LLStick += EntryLRepeatedPressed;
            RLStick += EntryRRepeatedPressed;
            // The handlers and Draw all index keyConfig by ControllingPlayer.Value, so this screen
            // relies on having a controlling player.
            ControllingPlayerOnly = true; //少なくとも誰か1名の所有権が必要
        }

        public override void LoadContent() {
            base.LoadContent();
            
            buttonTexture = new Texture2D[(int)ButtonIndex.Max];
            // Loads one icon per ButtonIndex slot; the enum value is the array index.
            buttonTexture[(int)ButtonIndex.A] = Program.game.Content.Load<Texture2D>( "Common/xboxControllerButtonA" );
            buttonTexture[(int)ButtonIndex.B] = Program.game.Content.Load<Texture2D>( "Common/xboxControllerButtonB" );
            buttonTexture[(int)ButtonIndex.X] = Program.game.Content.Load<Texture2D>( "Common/xboxControllerButtonX" );
            buttonTexture[(int)ButtonIndex.Y] = Program.game.Content.Load<Texture2D>( "Common/xboxControllerButtonY" );
            buttonTexture[(int)ButtonIndex.LB] = Program.game.Content.Load<Texture2D>( "Common/xboxControllerLeftShoulder" );
            buttonTexture[(int)ButtonIndex.RB] = Program.game.Content.Load<Texture2D>( "Common/xboxControllerRightShoulder" );
            buttonTexture[(int)ButtonIndex.LT] = Program.game.Content.Load<Texture2D>( "Common/xboxControllerLeftTrigger" );
            buttonTexture[(int)ButtonIndex.RT] = Program.game.Content.Load<Texture2D>( "Common/xboxControllerRightTrigger" );

            // Sets the vibration label from stored config, since the constructor left it empty.
            MenuEntries[ 3 ].TextSub = Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].vibration ? DorvaBex.Main.Localization.Strings.Common_ON : DorvaBex.Main.Localization.Strings.Common_OFF;
        }

        #endregion

        #region メニュー項目選択時のイベント
        private void EntryLRepeatedPressed(object sender, PlayerIndexEventArgs e) {
            // Any other index, such as the reset row 4 or the -1 set on cancel, matches neither
            // branch, so left/right does nothing there.
            if( selectedEntry>=0 && selectedEntry<=2 ) {
                EntryAnyAdd( -1 );
            } else if( selectedEntry==3 ) {
                // Vibration is a boolean, so both directions simply toggle it.
                ChangeVibration();
            }
        }

        private void EntryRRepeatedPressed(object sender, PlayerIndexEventArgs e) {
            if( selectedEntry>=0 && selectedEntry<=2 ) {
                EntryAnyAdd( +1 );
            } else if( selectedEntry==3 ) {
                ChangeVibration();
            }
        }

        /// <summary>
        /// ラン、ブースト、アタックの値を加算/減算
        /// </summary>
        private void EntryAnyAdd( int add ) {
            // Reads the stored code for the selected row, turns it into a ButtonIndex, steps it by
            // add with wraparound, and writes the new code back. Example: Run holds 16 (Y, index
            // 3); add -1 gives X (index 2), so 64 is stored.
            Program.game.SE_PlayCursor();
            ButtonIndex buttonIndex = ButtonIndex.A;
            uint value = 0;
            switch( selectedEntry ) {
            case 0: value = Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomRun; break;
            case 1: value = Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomBoost; break;
            case 2: value = Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomAttack; break;
            }
            // A code not listed here leaves buttonIndex at A, so +1 then picks B and -1 wraps to
            // RT.
            switch( value ) {
            case 16:   buttonIndex = ButtonIndex.Y; break;   //Y
            case 32:   buttonIndex = ButtonIndex.A; break;   //A
            case 64:   buttonIndex = ButtonIndex.X; break;   //X
            case 128:  buttonIndex = ButtonIndex.B; break;   //B
            case 256:  buttonIndex = ButtonIndex.LB; break;  //LeftShoulder
            case 1024: buttonIndex = ButtonIndex.RB; break;  //RightShoulder
            case 512:  buttonIndex = ButtonIndex.LT; break;  //LeftTrigger
            case 2048: buttonIndex = ButtonIndex.RT; break;  //RightTrigger
            }
            // Wraps at both ends: A (0) minus 1 becomes RT, stored as 2048; RT (7) plus 1 reaches
            // Max and becomes A, stored as 32.
            buttonIndex += add;
            if( buttonIndex < ButtonIndex.A ) {
                buttonIndex = ButtonIndex.RT;
            }
            if( buttonIndex >= ButtonIndex.Max ) {
                buttonIndex = ButtonIndex.A;
            }
            //値の格納
            uint v = 0;
            // Reverse of the lookup above; stepping follows enum order, not code order, so LB
            // (256) steps to RB (1024) and then LT (512).
            switch( buttonIndex ) {
            case ButtonIndex.Y:  v = 16; break;    //Y
            case ButtonIndex.A:  v = 32; break;    //A
            case ButtonIndex.X:  v = 64; break;    //X
            case ButtonIndex.B:  v = 128; break;   //B
            case ButtonIndex.LB: v = 256; break;   //LeftShoulder
            case ButtonIndex.RB: v = 1024; break;  //RightShoulder
            case ButtonIndex.LT: v = 512; break;   //LeftTrigger
            case ButtonIndex.RT: v = 2048; break;  //RightTrigger
            }
            // Only the selected row's field is written; the icon refreshes on the next Draw
            // because Draw rereads keyConfig.
            switch( selectedEntry ) {
            case 0: Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomRun = v; break;
            case 1: Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomBoost = v; break;
            case 2: Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomAttack = v; break;
            }
        }

        private void ChangeVibration() {
            Program.game.SE_PlayCursor();
            Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].vibration = !Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].vibration;
            // selectedEntry is 3 whenever this runs, so this refreshes the vibration row's label.
            MenuEntries[ selectedEntry ].TextSub = Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].vibration ? DorvaBex.Main.Localization.Strings.Common_ON : DorvaBex.Main.Localization.Strings.Common_OFF;
        }

        private void DefaultEntrySelected(object sender, PlayerIndexEventArgs e) {
            // Restores Run to Y, Boost to B, Attack to RT and vibration to on for the controlling
            // player only.
            Program.game.SE_PlayOK();
            //初期値
            Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomRun   = 16;    //Y
            Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomBoost = 128;   //B
            Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomAttack = 2048; //RightTrigger
            // Only the vibration label needs setting here; the three button icons follow keyConfig
            // on the next Draw.
            Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].vibration   = true;
            //ON/OFF
            MenuEntries[ 3 ].TextSub = Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].vibration ? DorvaBex.Main.Localization.Strings.Common_ON : DorvaBex.Main.Localization.Strings.Common_OFF;
        }
        #endregion

        #region 前の画面へ戻る

        protected override void OnCancel(PlayerIndex playerIndex) {
            Program.game.SE_PlayCancel();
            // Setting -1 makes the left/right handlers ignore input while the screen is closing.
            selectedEntry = -1;
            // The options menu is added for the player who cancelled before this screen exits.
            ScreenManager.AddScreen( new OptionsMenuScreen(), playerIndex); //所有権を持った人に譲る
            ExitScreen();
        }

        #endregion

        #region 描画
        public override void Draw( GameTime gameTime ) {
            base.Draw( gameTime );
            Program.game.spriteBatch.Begin();
            {
                // Repeats EntryAnyAdd's code-to-index lookup for each button row, so unknown codes
                // show the A icon.
                for( int i=0; i<3; ++i ) {
                    ButtonIndex buttonIndex = ButtonIndex.A;
                    uint value = 0;
                    switch( i ) {
                    case 0: value = Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomRun; break;
                    case 1: value = Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomBoost; break;
                    case 2: value = Program.game.systemData.keyConfig[ (int)ControllingPlayer.Value ].buttomAttack; break;
                    }
                    switch( value ) {
                    case 16:   buttonIndex = ButtonIndex.Y; break;   //Y
                    case 32:   buttonIndex = ButtonIndex.A; break;   //A
                    case 64:   buttonIndex = ButtonIndex.X; break;   //X
                    case 128:  buttonIndex = ButtonIndex.B; break;   //B
                    case 256:  buttonIndex = ButtonIndex.LB; break;  //LeftShoulder
                    case 1024: buttonIndex = ButtonIndex.RB; break;  //RightShoulder
                    case 512:  buttonIndex = ButtonIndex.LT; break;  //LeftTrigger
                    case 2048: buttonIndex = ButtonIndex.RT; break;  //RightTrigger
                    }
                    //ボタン
                    MenuEntry entry = menuEntries[i];
                    // Icons are drawn 46 pixels high with width kept to the texture's aspect
                    // ratio; a 64×32 texture gives (int)(46 × 2) = 92.
                    int buttonWidth = (int)(46f * ((float)buttonTexture[(int)buttonIndex].Width / buttonTexture[(int)buttonIndex].Height));
                    // The icon is centred on the row's sub-text slot (entry X plus PositionXSub)
                    // and raised 4 pixels above the entry's Y.
                    Rectangle rectangle = new Rectangle(
                        (int)(entry.Position.X + entry.PositionXSub - buttonWidth / 2),
                        (int)(entry.Position.Y - 4f),
                        buttonWidth,
                        46
                    );
                    // Multiplying by TransitionAlpha fades the icons in and out with the screen
                    // transition.
                    Program.game.spriteBatch.Draw( buttonTexture[(int)buttonIndex], rectangle, Color.White * TransitionAlpha );
                }
            }
            Program.game.spriteBatch.End();
        }
        #endregion
    }


    //-------------------------------------------------------------------------
    // ボタン設定画面サブメニュー：PauseMenuからの呼び出し版
    //-------------------------------------------------------------------------
    class PauseButtonConfigScreen : OptionsButtonConfigScreen {

        /// <summary>
        /// マルチプレイゲームのセッション
        /// </summary>
        NetworkSession networkSession;

        /// <summary>
        /// The session is kept only to hand back to PauseMenuScreen on cancel.
        /// </summary>
        public PauseButtonConfigScreen(NetworkSession networkSession, PlayerIndex playerIndex) : base( playerIndex ) {
            this.networkSession = networkSession;
        }

        #region 戻る

        protected override void OnCancel(PlayerIndex playerIndex) {
            Program.game.SE_PlayCancel();
            selectedEntry = -1;
            // Returns to the pause menu with the same session instead of the options menu.
            ScreenManager.AddScreen( new PauseMenuScreen(networkSession), playerIndex); //所有権を持った人に譲る
            ExitScreen();
        }

        #endregion

        #region 描画
        /// <summary>
        /// Darkens the back buffer by two thirds of the transition alpha before the base screen
        /// draws the menu and icons over it.
        /// </summary>
        public override void Draw( GameTime gameTime ) {
			// 動画を裏で流したい場合、背景は透明にしておく
            ScreenManager.FadeBackBufferToBlack( TransitionAlpha * 2 / 3 );
            // 基底クラスに表示を任せる
            base.Draw( gameTime );
        }
        #endregion
    }

}
