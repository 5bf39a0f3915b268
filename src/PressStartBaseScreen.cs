/*
 * Runs a polled state machine for the press-start screen. It waits for A or Start on any pad,
 * finds a signed-in non-guest gamer for that pad, has the player pick a storage device, then loads
 * the settings file or offers to create one. After that it saves the settings and moves to the
 * next screen. Each HandleInput call advances one step, chosen by `state`. strageResult and
 * storageSaveLoadContainer are shared by the selector, load and save steps. Message-box callbacks
 * also change `state`, so answers take effect on a later poll.
 */
using System;

using DorvaBex.Main.Localization;

using System.Collections.Generic;

using AsLib;
using System.IO;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Main
{
    abstract class PressStartBaseScreen : MenuScreen
    {
        protected float time;
        /// <summary>
        /// Last seen state of each of the four pads, indexed by PlayerIndex. A press counts only
        /// when the button is down now and was up in the previous poll.
        /// </summary>
        GamePadState[] gamePadStatePrev = new GamePadState[] { new GamePadState(), new GamePadState(), new GamePadState(), new GamePadState() };
        /// <summary>
        /// One async handle is reused by the selector, the container open in AutoLoad and the
        /// container open in AutoSave. Only the branch that `state` selects touches it.
        /// </summary>
        IAsyncResult strageResult;
        /// <summary>
        /// True between BeginShowSelector and the poll on which EndShowSelector is called.
        /// </summary>
        bool strageSelectRun;
        /// <summary>
        /// Sub-step of the load sequence; each AutoLoad call runs one case.
        /// </summary>
        AutoLoadEvent strageLoadRun;
        /// <summary>
        /// Sub-step of the save sequence; it is reset to None before each save run starts.
        /// </summary>
        AutoSaveEvent strageSaveRun;

        enum AutoLoadEvent { None, BeginOpenContainer, EndOpenContainer, LoadFile }
        enum AutoSaveEvent { None , BeginOpenContainer , EndOpenContainer , SaveFile }
        protected enum STATE
        {
            Ready,
            SelectGamer,
            SelectGamerWait,
            SelectStrage,
            AutoLoad,
            SelectCreateSaveData,
            AutoSave,
            CreateFirst,
            GoNext,
        }
        protected STATE state;
        protected StorageContainer storageSaveLoadContainer;
        protected PlayerIndex currentPlayer;

        public PressStartBaseScreen()
            : base("")
        {
            // Clears any storage device chosen earlier, so a fresh pass through this screen always
            // asks again.
            Program.game.storageDevice = null;
            KeyInfoText = false;
            EnableFrame = false;

            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.Racing;
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            Program.game.BGM_Stop();
        }

        public override void HandleInput(AsLib.AsPad[] input)
        {
            // Nothing advances while the screen is not active or the system Guide is visible, so
            // the steps pause while sign-in or other Guide UI is open.
            if ((ScreenState == AsLib.ScreenState.Active) && (!Guide.IsVisible))
            {
                if (state == STATE.Ready)
                {
                    // The loop keeps going after a hit, so if several pads press in the same poll
                    // the highest index wins. For example, if pads 0 and 2 both press,
                    // currentPlayer becomes Three. Previous state is stored only for connected
                    // pads.
                    for (int i = 0; i < 4; i++)
                    {
                        GamePadState gamePadState = GamePad.GetState((PlayerIndex)i);
                        if (gamePadState.IsConnected)
                        {
                            if ((gamePadState.IsButtonDown(Buttons.A) && gamePadStatePrev[i].IsButtonUp(Buttons.A))
                            || (gamePadState.IsButtonDown(Buttons.Start) && gamePadStatePrev[i].IsButtonUp(Buttons.Start)))
                            {
                                state = STATE.SelectGamer;
                                currentPlayer = (PlayerIndex)i;
                            }
                            gamePadStatePrev[i] = gamePadState;
                        }
                    }
                }
                else if (state == STATE.SelectGamer)
                {
                    // The gamer must be on the pad that pressed and must not be a guest. Finding
                    // one also resets subGamer to an empty list with capacity 4.
                    bool gamerFound = false;
                    foreach (SignedInGamer g in Gamer.SignedInGamers)
                    {
                        if (g.PlayerIndex == currentPlayer && !g.IsGuest)
                        {
                            gamerFound = true;
                            Program.game.currentGamer = g;
                            Program.game.subGamer = new List<SignedInGamer>(4);
                            break;
                        }
                    }
                    if (gamerFound)
                    {
                        state = STATE.SelectStrage;
                    }
                    else
                    {
                        // Opens a one-pane sign-in that is not limited to online profiles. The
                        // wait branch then runs on the first poll after the Guide closes.
                        Guide.ShowSignIn(1, false);
                        state = STATE.SelectGamerWait;
                    }
                }
                else if (state == STATE.SelectGamerWait)
                {
                    bool gamerFound = false;
                    foreach (SignedInGamer g in Gamer.SignedInGamers)
                    {
                        if (g.PlayerIndex == currentPlayer && !g.IsGuest)
                        {
                            gamerFound = true;
                            Program.game.currentGamer = g;
                            Program.game.subGamer = new List<SignedInGamer>(4);
                            break;
                        }
                    }
                    if (gamerFound)
                    {
                        state = STATE.SelectStrage;
                    }
                    else
                    {
                        // If the player is still not signed in after the Guide closes, the
                        // sequence returns to waiting for a button press.
                        state = STATE.Ready;
                    }
                }
                else if (state == STATE.SelectStrage)
                {
                    // The first pass opens the selector; later passes only poll it until it
                    // completes.
                    if (!strageSelectRun)
                    {
                        strageSelectRun = true;
                        strageResult = StorageDevice.BeginShowSelector(currentPlayer, null, null);
                    }
                    else
                    {
                        if (strageResult.IsCompleted)
                        {
                            strageSelectRun = false;
                            StorageDevice storageDevice = StorageDevice.EndShowSelector(strageResult);
                            // A null or disconnected device means no usable storage was chosen.
                            if ((storageDevice != null) && (storageDevice.IsConnected))
                            {
                                Program.game.storageDevice = storageDevice;
                                state = STATE.AutoLoad;
                                strageLoadRun = AutoLoadEvent.None;
                            }
                            else
                            {
                                string message = Strings.PressStart_SelectStrageQ;
                                // Accepting runs without storage on default settings. Volumes
                                // stored on a 0–100 scale are turned into 0–1 (for example, 80
                                // becomes 0.8). If the player declines, state stays SelectStrage
                                // with strageSelectRun false, so the next poll opens the selector
                                // again.
                                EventHandler<PlayerIndexEventArgs> onAccepted = delegate(Object a, PlayerIndexEventArgs b)
                                {
                                    Program.game.SE_PlayOK();
                                    Program.game.storageDevice = null;
                                    Program.game.systemData.SetDefault();
                                    AudioCategory category = Program.game.audioEngine.GetCategory("Music");
                                    category.SetVolume(Program.game.systemData.bgmVolume/100f);
                                    Program.game.audioEngine.GetCategory("Default").SetVolume(Program.game.systemData.seVolume/100f);
                                    state = STATE.GoNext;

                                };
                                MessageBoxYesNoScreen confirmMessageBox = new MessageBoxYesNoScreen(message, onAccepted);
                                ScreenManager.AddScreen(confirmMessageBox, currentPlayer);
                            }
                        }
                    }
                }
                else if (state == STATE.AutoLoad)
                {
                    AutoLoad();
                }
                else if (state == STATE.SelectCreateSaveData)
                {
                    SelectCreateSaveData(currentPlayer);
                }
                else if (state == STATE.AutoSave)
                {
                    AutoSave();
                }
                else if (state == STATE.GoNext)
                {
                    GoNextScreen();
                } 
                else if (state == STATE.CreateFirst)
                {
                    CreateFirst(currentPlayer);
                }
            }
        }

        /// <summary>
        /// Subclasses can override this to choose another destination. The default shows a loading
        /// screen for the background and main-menu screens.
        /// </summary>
        protected virtual void GoNextScreen()
        {
            LoadingScreen.Load(ScreenManager, false, null, currentPlayer, 
                new Main.Game00.BackgroundScreen(),
                new Main.Game00.MainMenuScreen());
        }

        /// <summary>
        /// Advances the load one step per call. It opens the container, then checks for the
        /// settings file and either reads it or dismisses the container and asks about creating a
        /// save. Any exception disposes the container and shows a load error, and OK on that box
        /// continues into AutoSave.
        /// </summary>
        void AutoLoad()
        {
            try
            {
                switch (strageLoadRun)
                {
                    case AutoLoadEvent.None:
                        strageResult = Program.game.storageDevice.BeginOpenContainer(SystemData.DISPLAY_NAME, null, null);
                        strageLoadRun = AutoLoadEvent.BeginOpenContainer;
                        break;
                    case AutoLoadEvent.BeginOpenContainer:
                        if (strageResult.IsCompleted)
                        {
                            storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
                            strageLoadRun = AutoLoadEvent.EndOpenContainer;
                        }
                        break;
                    case AutoLoadEvent.EndOpenContainer:
                        // strageResult still holds the same completed open operation, so this
                        // check passes at once.
                        if (strageResult.IsCompleted)
                        {
                            if (storageSaveLoadContainer.FileExists(SystemData.FILE_NAME))
                            {
                                strageLoadRun = AutoLoadEvent.LoadFile;
                            }
                            else
                            {
                                storageSaveLoadContainer.Dispose();
                                state = STATE.SelectCreateSaveData;
                            }
                        }
                        break;
                    case AutoLoadEvent.LoadFile:
                        LoadFile();
                        // Reached only after LoadFile returns; an exception from LoadFile jumps to
                        // the catch below instead.
                        state = STATE.GoNext;
                        break;
                }
            }
            catch
            {
                if (storageSaveLoadContainer != null) storageSaveLoadContainer.Dispose();
                string message = Strings.Common_LoadError;
                EventHandler<PlayerIndexEventArgs> onOk = delegate(Object a, PlayerIndexEventArgs b)
                {
                    Program.game.SE_PlayOK();
                    state = STATE.AutoSave;
                };
                MessageBoxOKScreen errorMessageBox = new MessageBoxOKScreen(message, onOk);
                ScreenManager.AddScreen(errorMessageBox, currentPlayer);
            }
        }

        /// <summary>
        /// Setting state away from SelectCreateSaveData first stops later polls from stacking
        /// another question box. Yes leads to CreateFirst. No asks a second question: yes there
        /// plays on defaults without storage, and no leaves state at SelectStrage so the selector
        /// opens again.
        /// </summary>
        void SelectCreateSaveData(PlayerIndex playerIndex)
        {
            state = STATE.SelectStrage;

            string message = Strings.PressStart_CreateNewSaveDataQ;
            EventHandler<PlayerIndexEventArgs> onCreateFile = delegate(Object a, PlayerIndexEventArgs b)
            {
                Program.game.SE_PlayOK();
                state = STATE.CreateFirst;
            };
            EventHandler<PlayerIndexEventArgs> onCancel = delegate(Object a, PlayerIndexEventArgs b)
             {
                 Program.game.SE_PlayOK();

                 string message2 = Strings.PressStart_NotSaveRun;
                 EventHandler<PlayerIndexEventArgs> onCreateRun = delegate(Object m, PlayerIndexEventArgs p)
                 {
                     Program.game.SE_PlayOK();
                     Program.game.storageDevice = null;
                     Program.game.systemData.SetDefault();
                     AudioCategory category = Program.game.audioEngine.GetCategory("Music");
                     category.SetVolume(Program.game.systemData.bgmVolume / 100f);
                     Program.game.audioEngine.GetCategory("Default").SetVolume(Program.game.systemData.seVolume / 100f);
                     state = STATE.GoNext;
                 };
                 MessageBoxYesNoScreen yesNoScreen = new MessageBoxYesNoScreen(message2, onCreateRun);
                 ScreenManager.AddScreen(yesNoScreen, playerIndex);
             };
            MessageBoxYesNoScreen confirmMessageBox = new MessageBoxYesNoScreen(message, onCreateFile, onCancel);
            ScreenManager.AddScreen(confirmMessageBox, playerIndex);
        }

        /// <summary>
        /// State is set to AutoSave before the question, so declining still leads to a save.
        /// Accepting first runs CheckP2PEnable and then restarts the save sequence from None.
        /// </summary>
        void CreateFirst(PlayerIndex playerIndex)
        {
            state = STATE.AutoSave;
            strageSaveRun = AutoSaveEvent.None;

            string message = Strings.PressStart_P2PEnableQ;
            EventHandler<PlayerIndexEventArgs> onAccepted = delegate(Object a, PlayerIndexEventArgs b)
            {
                CheckP2PEnable(playerIndex);

                state = STATE.AutoSave;
                strageSaveRun = AutoSaveEvent.None;
            };
            MessageBoxYesNoScreen confirmMessageBox = new MessageBoxYesNoScreen(message, onAccepted);
            ScreenManager.AddScreen(confirmMessageBox, playerIndex);
        }

        /// <summary>
        /// In trial mode it plays the NG sound, sets p2pShare to true and offers the marketplace; a
        /// failure to open the marketplace shows the privilege error. Otherwise p2pShare is set
        /// only if the gamer is signed in to Live and may both join online sessions and trade
        /// content.
        /// </summary>
        void CheckP2PEnable(PlayerIndex playerIndex)
        {
            if (Guide.IsTrialMode)
            {
                Program.game.SE_PlayNG();
                Program.game.systemData.p2pShare = true;
                string message = Strings.ConfirmMarketplace;
                EventHandler<PlayerIndexEventArgs> showMarketplace = delegate(Object a, PlayerIndexEventArgs b)
                {
                    try
                    {
                        Guide.ShowMarketplace(playerIndex);
                    }
                    catch
                    {
                        Program.game.SE_PlayNG();
                        MessageBoxOKScreen message2 = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                        ScreenManager.AddScreen(message2, playerIndex);
                    }
                };
                MessageBoxYesNoScreen message3 = new MessageBoxYesNoScreen(message, showMarketplace);
                ScreenManager.AddScreen(message3, playerIndex);
                return;
            }

            if (!Program.game.currentGamer.IsSignedInToLive
            || !Program.game.currentGamer.Privileges.AllowOnlineSessions
            || !Program.game.currentGamer.Privileges.AllowTradeContent)
            {
                Program.game.SE_PlayNG();
                MessageBoxOKScreen message2 = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                ScreenManager.AddScreen(message2, playerIndex);
            }
            else
            {
                Program.game.SE_PlayOK();
                Program.game.systemData.p2pShare = true;
            }
        }

        /// <summary>
        /// Mirrors AutoLoad one step per call: open the container, delete any existing settings
        /// file, then write a new one. Any exception disposes the container, shows a save error,
        /// and still goes on to the next screen with the in-memory settings.
        /// </summary>
        void AutoSave()
        {
            try
            {
                switch (strageSaveRun)
                {
                    case AutoSaveEvent.None:
                        strageResult = Program.game.storageDevice.BeginOpenContainer(SystemData.DISPLAY_NAME, null, null);
                        strageSaveRun = AutoSaveEvent.BeginOpenContainer;
                        break;
                    case AutoSaveEvent.BeginOpenContainer:
                        if (strageResult.IsCompleted)
                        {
                            storageSaveLoadContainer = Program.game.storageDevice.EndOpenContainer(strageResult);
                            strageSaveRun = AutoSaveEvent.EndOpenContainer;
                        }
                        break;
                    case AutoSaveEvent.EndOpenContainer:
                        if (strageResult.IsCompleted)
                        {
                            // Both branches reach SaveFile; an existing file is removed first so
                            // CreateFile writes into a clean slot.
                            if (storageSaveLoadContainer.FileExists(SystemData.FILE_NAME))
                            {
                                storageSaveLoadContainer.DeleteFile(SystemData.FILE_NAME);
                                strageSaveRun = AutoSaveEvent.SaveFile;
                            }
                            else
                            {
                                strageSaveRun = AutoSaveEvent.SaveFile;
                            }
                        }
                        break;
                    case AutoSaveEvent.SaveFile:
                        CreateFile();
                        state = STATE.GoNext;
                        break;
                }
            }
            catch
            {
                if (storageSaveLoadContainer != null) storageSaveLoadContainer.Dispose();
                string message =Strings.Common_SaveError;
                EventHandler<PlayerIndexEventArgs> onOk = delegate(Object a, PlayerIndexEventArgs b)
                {
                    Program.game.SE_PlayOK();
                    state = STATE.GoNext;
                };
                MessageBoxOKScreen errorMessageBox = new MessageBoxOKScreen(message, onOk);
                ScreenManager.AddScreen(errorMessageBox, currentPlayer);
            }
        }

        protected virtual void LoadFile()
        {
            // An exception here or in Deserialize reaches AutoLoad's catch, which disposes the
            // container.
            Stream stream = storageSaveLoadContainer.OpenFile(SystemData.FILE_NAME, FileMode.Open);
            XmlSerializer xmlS = new XmlSerializer(typeof(SystemData));
            // If Deserialize throws, the current object keeps these defaults; on success the field
            // is replaced by the deserialized object.
            Program.game.systemData.SetDefault();
            try
            {
                Program.game.systemData = (SystemData)xmlS.Deserialize(stream);
            }
            finally
            {
                // Closes the stream whether or not deserialization succeeded.
                stream.Close();
            }
            storageSaveLoadContainer.Dispose();
            AudioCategory category = Program.game.audioEngine.GetCategory("Music");
            category.SetVolume(Program.game.systemData.bgmVolume / 100f);
            Program.game.audioEngine.GetCategory("Default").SetVolume(Program.game.systemData.seVolume / 100f);

            // Older files may hold fewer than 8 values, so they are copied into a new array of 8
            // with the rest left at zero. For example, 5 stored values become indices 0–4, and
            // indices 5–7 are 0.
            if (Program.game.systemData.randomParam.Length < 8)
            {
                int[] data = new int[8];
                for (int i = 0; i < Program.game.systemData.randomParam.Length; i++)
                {
                    data[i] = Program.game.systemData.randomParam[i];
                }
                Program.game.systemData.randomParam = data;
            }
        }

        /// <summary>
        /// Writes the whole current systemData as XML and closes the stream even if serialization
        /// fails. The container is disposed only on success; on failure AutoSave's catch disposes
        /// it.
        /// </summary>
        protected virtual void CreateFile()
        {
            Stream stream = storageSaveLoadContainer.CreateFile(SystemData.FILE_NAME);
            XmlSerializer xmlS = new XmlSerializer(typeof(SystemData));
            try
            {
                xmlS.Serialize(stream, Program.game.systemData);
            }
            finally
            {
                stream.Close();
            }
            storageSaveLoadContainer.Dispose();
        }
    }
}
