/*
 * Hosts the game and everything it shares. Construction registers the gamer services, screen
 * manager and message display components. Initialize loads fonts, pads, two half-size render
 * targets and the XACT banks, copies them into the AsLib statics, and opens on a background and a
 * press-start screen. A separate sound thread pumps the audio engine about once per frame.
 * Ranking, evaluation and key helpers keep course and ranking lists sorted, deduplicated by name
 * and capped in length. Background sharing runs on a worker that first joins a found PlayerMatch
 * session to swap ranking and course packets, then hosts its own session; the worker polls the
 * p2pSharingThreadExit flag, and StopWaitP2PSharingUpdate joins it and finishes any pending
 * asynchronous calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using AsLib;


namespace Main
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class GameStateManagementGame : Microsoft.Xna.Framework.Game
    {
        // フレームレート
        public const int FPS = 60;

        /// <summary>
        /// Fixed version numbers 1 and 0, exposed as static read-only properties.
        /// </summary>
        public static short majorVersion { get { return 1; } }
        public static short minorVersion { get { return 0; } }

        /// <summary>
        /// Created in the constructor, so the preferred back buffer settings below apply when the
        /// device is first created.
        /// </summary>
        public GraphicsDeviceManager graphics;

        /// <summary>
        /// Viewport is a struct, so this is the viewport as it was during Initialize. It is not
        /// refreshed if the device changes later.
        /// </summary>
        public Viewport viewport;
        public PresentationParameters presentationParameters;

        /// <summary>
        /// The three component fields are created in the constructor and added to Components, so
        /// they exist before Initialize runs and before AsLib receives them.
        /// </summary>
        public ScreenManager screenManager;
        public MessageDisplayComponent messageDisplay;
        public SpriteBatch spriteBatch;
        public BasicEffect basicEffect;

        public SpriteFont menuFont;
        public SpriteFont overlayFont;
        public SpriteFont pointFont;
        public SpriteFont timeFont;
        public SpriteFont wideFont;
        public SpriteFont wideFontSmall;

        /// <summary>
        /// Four pad wrappers in PlayerIndex order, so pad[0] is player one. Update refreshes all of
        /// them every frame.
        /// </summary>
        public AsPad[] pad;

        /// <summary>
        /// Shared generator used by GetUniqueKey and by PacketSendP2PSharing to choose a send
        /// order. It is also handed to AsLib. The sharing worker creates its own local Random to
        /// pick a session.
        /// </summary>
        public Random random;

        // レンダーターゲット
        public RenderTarget2D renderTarget1;
        /// <summary>
        /// Both targets are half the back buffer size and are disposed and nulled in UnloadContent.
        /// </summary>
        public RenderTarget2D renderTarget2;

        // オーディオエンジン
        public AudioEngine audioEngine;
        // サウンドバンク      
        public SoundBank soundBank;
        // Waveバンク
        public WaveBank waveBank;
        /// <summary>
        /// Streaming bank opened with offset 0 and packet size 16. Unlike the other banks, it is
        /// not copied into AsLib.
        /// </summary>
        public WaveBank streamBank;

        /// <summary>
        /// The background music cue that is currently playing or paused, or null when none is.
        /// BGM_Play compares its name to avoid restarting the same track.
        /// </summary>
        public Cue bgmCue;

        /// <summary>
        /// Created in Initialize and started in LoadContent. UnloadContent stops it by setting
        /// soundThreadExit and joining, and the worker loop reads that flag once per pass.
        /// </summary>
        Thread soundThread = null;
        bool soundThreadExit = false;

        /// <summary>
        /// Every sharing packet begins with one of these two values. PacketGetP2PSharing picks the
        /// handler from it and ignores packets that start with anything else.
        /// </summary>
        const uint PacketP2PSharingRankingKey = 4172800165u;
        const uint PacketP2PSharingCourseKey = 1598704524u;
        /// <summary>
        /// The starter thread only waits for the previous worker to end and then launches a new
        /// one, so StartP2PSharingUpdate never blocks its caller on a Join. The worker and all send
        /// loops poll p2pSharingThreadExit to stop early.
        /// </summary>
        Thread p2pSharingStartThread = null;
        Thread p2pSharingThread = null;
        bool p2pSharingThreadExit = false;
        /// <summary>
        /// True while the hosted session holds only the local gamer. The host loop sets it every
        /// tick, and the starter clears it before launching a worker.
        /// </summary>
        bool p2PSharingWaiting = false;

        /// <summary>
        /// Pending asynchronous find, join and create calls are kept in fields. After the worker
        /// quits, StopWaitP2PSharingUpdate can wait for each one, call the matching End method and
        /// dispose any session it returns.
        /// </summary>
        IAsyncResult p2pSharingFindResult = null;
        IAsyncResult p2pSharingJoinResult = null;
        IAsyncResult p2pSharingCreateResult = null;

        /// <summary>
        /// currentGamer supplies the PlayerIndex and the Live privileges that gate sharing, and its
        /// sign-out sends the game back to the title. Any gamer in subGamer is removed from the
        /// list when that gamer signs out.
        /// </summary>
        public SignedInGamer currentGamer;
        public List<SignedInGamer> subGamer;

        public StorageDevice storageDevice;

        /// <summary>
        /// Both are created in Initialize. systemData holds the p2pShare switch and the
        /// onlineRanking lists that sharing reads and merges into.
        /// </summary>
        public RunData runData;
        public SystemData systemData;
        /// <summary>
        /// May be null. Course sharing, course receipt and GetUniqueKey all skip their work in that
        /// case.
        /// </summary>
        public List<EditCourseData> editCourseDataAll;
        /// <summary>
        /// Indices of courses that received packets added or changed. A course changed twice is
        /// listed twice.
        /// </summary>
        public List<int> editCourseDataAllUpdateIndex;
        /// <summary>
        /// Ghosts received from peers. Each received ghost first removes an entry with the same
        /// course name, data index, mode and type, so each combination is held at most once.
        /// </summary>
        public List<GhostData> shareGhostData;
        public GhostData? ghostLocalData;
        public GhostData? ghostOnlineData;

        /// <summary>
        /// Components are registered here rather than in Initialize so that base.Initialize
        /// initializes them. The invite handler captures screenManager, and InviteAccepted stops
        /// sharing before handing the invite on.
        /// </summary>
        public GameStateManagementGame()
        {
            graphics = new GraphicsDeviceManager(this);

            // The render targets in Initialize are half of this size, which gives 640 by 360.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferMultiSampling = true;

            Content.RootDirectory = "Content";

            // Create the gamer services component.
            Components.Add(new GamerServicesComponent(this));

            // Create the screen manager component.
            screenManager = new ScreenManager(this);
            Components.Add(screenManager);

            // messageDisplay
            messageDisplay = new AsLib.MessageDisplayComponent(this);
            Components.Add(messageDisplay);

            // Invites are a static event. The handler stops sharing before NetworkSessionComponent
            // deals with the invite.
            NetworkSession.InviteAccepted += (sender, e) => InviteAccepted(screenManager, e);
        }

        /// <summary>
        /// Order matters: the viewport and presentation parameters must be read before the render
        /// targets are sized from them, and every AsLib static must be set before the first screens
        /// are added.
        /// </summary>
        protected override void Initialize()
        {
            //---------------------------------
            // 多言語化
            //---------------------------------
            DorvaBex.Main.Localization.Strings.Culture = CultureInfo.CurrentCulture;

            //---------------------------------
            // ゲーム初期化
            //---------------------------------
            viewport = graphics.GraphicsDevice.Viewport;
            // The render targets below copy the back buffer format and multisample count from
            // these parameters.
            presentationParameters = graphics.GraphicsDevice.PresentationParameters;

            runData = new RunData();

            systemData = new SystemData();
            // Defaults are applied before anything reads the settings, including the p2pShare
            // switch checked by StartP2PSharingUpdate.
            systemData.SetDefault();

            editCourseDataAllUpdateIndex = new List<int>();
            shareGhostData = new List<GhostData>();

            spriteBatch = new SpriteBatch(GraphicsDevice);
            basicEffect = new BasicEffect(GraphicsDevice);

            // Fonts load through Program.game's content manager, and the render targets read
            // Program.game.presentationParameters, so Program.game must already refer to this game
            // here.
            menuFont = Program.game.Content.Load<SpriteFont>("Font/MenuFont");
            overlayFont = Program.game.Content.Load<SpriteFont>("Font/OverlayFont");
            pointFont = Program.game.Content.Load<SpriteFont>("Font/PointFont");
            timeFont = Program.game.Content.Load<SpriteFont>("Font/TimeFont");
            wideFont = Program.game.Content.Load<SpriteFont>("Font/WideFont");
            wideFontSmall = Program.game.Content.Load<SpriteFont>("Font/WideFontSmall");

            pad = new AsPad[4];
            pad[0] = new AsPad(PlayerIndex.One);
            pad[1] = new AsPad(PlayerIndex.Two);
            pad[2] = new AsPad(PlayerIndex.Three);
            pad[3] = new AsPad(PlayerIndex.Four);

            random = new Random();

            // レンダーターゲット
            renderTarget1 = new RenderTarget2D(GraphicsDevice, Program.game.presentationParameters.BackBufferWidth / 2, Program.game.presentationParameters.BackBufferHeight / 2, false, presentationParameters.BackBufferFormat, DepthFormat.None, presentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, Program.game.presentationParameters.BackBufferWidth / 2, Program.game.presentationParameters.BackBufferHeight / 2, false, presentationParameters.BackBufferFormat, DepthFormat.None, presentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // サウンド
            audioEngine = new AudioEngine("Content/Sound/Sound.xgs");
            soundBank = new SoundBank(audioEngine, "Content/Sound/Sound Bank.xsb");
            waveBank = new WaveBank(audioEngine, "Content/Sound/Wave Bank.xwb");
            streamBank = new WaveBank(audioEngine, "Content/Sound/Stream Bank.xwb", 0, 16);
            // One Update pumps the engine before the sound thread exists, so it has run at least
            // once before any cue is requested.
            audioEngine.Update();

            // The thread is only created here. LoadContent starts it.
            soundThread = new Thread(new ThreadStart(SoundWorkerThread));
            soundThreadExit = false;


            // AsLib receives the same instances this class holds, so both sides see the same
            // objects.
            AsLib.AsLib.game = this;
            AsLib.AsLib.graphics = graphics;
            AsLib.AsLib.viewport = viewport;
            AsLib.AsLib.presentationParameters = presentationParameters;
            AsLib.AsLib.screenManager = screenManager;
            AsLib.AsLib.messageDisplay = messageDisplay;
            AsLib.AsLib.spriteBatch = spriteBatch;
            AsLib.AsLib.basicEffect = basicEffect;
            AsLib.AsLib.pad = pad;
            AsLib.AsLib.random = random;
            AsLib.AsLib.renderTarget1 = renderTarget1;
            AsLib.AsLib.renderTarget2 = renderTarget2;
            AsLib.AsLib.audioEngine = audioEngine;
            AsLib.AsLib.soundBank = soundBank;
            AsLib.AsLib.waveBank = waveBank;
            // Opaque black. Draw clears the screen with this color every frame.
            AsLib.AsLib.bgColor = new Color(0f, 0f, 0f, 1f);


            // SignedOut is a static event, so the handler runs for any gamer who signs out, not
            // just currentGamer.
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;


            // Bloom is switched on before any screen is added, and the two title screens are
            // pushed without a controlling player.
            screenManager.SetBloomEnable(true);

            screenManager.AddScreen(new Main.Game00.BackgroundScreen(), null);
            screenManager.AddScreen(new Main.Game00.PressStartScreen(), null);


            // In XNA, base.Initialize initializes the registered components and then calls
            // LoadContent, which starts the sound thread.
            base.Initialize();
        }

        /// <summary>
        /// The sound thread starts here, after Initialize has built the engine and banks it
        /// updates. Static game data loads after base.LoadContent.
        /// </summary>
        protected override void LoadContent()
        {
            // サウンドスレッド開始
            soundThread.Start();

            base.LoadContent();

            Main.Game00.GameMain.LoadStartStaticData();
        }

        /// <summary>
        /// Each worker is told to stop and then joined, so no thread touches the audio engine or a
        /// network session after unload.
        /// </summary>
        protected override void UnloadContent()
        {
            // サウンドスレッド終了
            if (soundThread != null && soundThread.IsAlive)
            {
                // The flag is set before the join. Otherwise SoundWorkerThread would never leave
                // its loop and Join would not return. At most one sleep of about 16.7 ms passes
                // before it exits.
                soundThreadExit = true;

                soundThread.Join();

                soundThread = null;
            }

            // The starter thread has no exit flag because it ends once it launches a worker. It is
            // joined first because it writes p2pSharingThread, so the check below then sees the
            // newest worker.
            if (p2pSharingStartThread != null && p2pSharingStartThread.IsAlive)
            {
                p2pSharingStartThread.Join();

                p2pSharingStartThread = null;
            }
            if (p2pSharingThread != null && p2pSharingThread.IsAlive)
            {
                p2pSharingThreadExit = true;

                p2pSharingThread.Join();

                p2pSharingThread = null;
            }

            // The targets are disposed and nulled, so a repeated unload skips them.
            if (renderTarget1 != null)
            {
                renderTarget1.Dispose();
                renderTarget1 = null;
            }
            if (renderTarget2 != null)
            {
                renderTarget2.Dispose();
                renderTarget2 = null;
            }


            base.UnloadContent();
        }


        /// <summary>
        /// Blocks the caller until GameMain.JoinEndStaticData returns.
        /// </summary>
        public void ExitBefore()
        {
            // Gameスレッドをすぐに終了する
            Main.Game00.GameMain.busyLoadThread = true;

            // Gameスレッドの終了を待つ
            Main.Game00.GameMain.JoinEndStaticData();
        }

        /// <summary>
        /// Pads refresh before base.Update, so every component and screen reads this frame's input.
        /// The engine is also pumped here, in addition to the sound thread.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // パッド更新
            for (int i = 0; i < 4; i++)
            {
                pad[i].Update();
            }

            base.Update(gameTime);

            audioEngine.Update();
        }

        protected override void Draw(GameTime gameTime)
        {
            // Device state is set again every frame because components may have changed it.
            // Non-premultiplied blending treats texture color and alpha as separate.
            GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            // All sixteen sampler slots get linear filtering with clamped addressing.
            for (int i = 0; i < 16; i++)
            {
                GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
            }

            // Clears to AsLib.AsLib.bgColor before any component draws.
            GraphicsDevice.Clear(AsLib.AsLib.bgColor);
            base.Draw(gameTime);
        }



        //=========================================================
        // サウンド関係
        //=========================================================
        public void SE_PlayOK() { SE_Play("se_ok"); }
        public void SE_PlayCancel() { SE_Play("se_cancel"); }
        public void SE_PlayNG() { SE_Play("se_ng"); }
        public void SE_PlayCursor() { SE_Play("se_cursor"); }

        /// <summary>
        /// PlayCue starts a one-shot cue and keeps no handle to it, so an effect can only be
        /// stopped through SE_StopAll.
        /// </summary>
        public void SE_Play(string name)
        {
            soundBank.PlayCue(name); 
        }

        /// <summary>
        /// Stops every cue in the "Default" category. The option picks an immediate stop or the
        /// authored release.
        /// </summary>
        public void SE_StopAll(AudioStopOptions option)
        {
            Program.game.audioEngine.GetCategory("Default").Stop(option);
        }

        /// <summary>
        /// Asking for the cue that is already loaded does nothing. For example, calling
        /// BGM_Play("a") twice leaves one "a" cue playing. Because of this early return, a paused
        /// "a" stays paused; BGM_Resume continues it.
        /// </summary>
        public void BGM_Play(string name)
        {
            if (bgmCue != null)
            {
                if (bgmCue.Name == name)
                    return;

                // The old track ends with its authored release before a new cue instance is
                // fetched and started.
                bgmCue.Stop(AudioStopOptions.AsAuthored);
            }

            bgmCue = soundBank.GetCue(name);
            bgmCue.Play();
        }

        /// <summary>
        /// Clearing the field means the next BGM_Play starts again, even with the same name.
        /// </summary>
        public void BGM_Stop()
        {
            if (bgmCue == null)
                return;

            bgmCue.Stop(AudioStopOptions.AsAuthored);
            bgmCue = null;
        }

        /// <summary>
        /// Pause and Resume keep bgmCue, so Resume continues from where the track paused.
        /// </summary>
        public void BGM_Pause()
        {
            if (bgmCue == null)
                return;

            bgmCue.Pause();
        }

        public void BGM_Resume()
        {
            if (bgmCue == null)
                return;

            bgmCue.Resume();
        }

        /// <summary>
        /// Stops everything in the "Music" category and forgets bgmCue, so the next BGM_Play always
        /// starts a new cue.
        /// </summary>
        public void BGM_StopAll(AudioStopOptions option)
        {
            Program.game.audioEngine.GetCategory("Music").Stop(option);
            bgmCue = null;
        }

        /// <summary>
        /// Only the sign-out of currentGamer stops sharing and shows the notice. Removal from
        /// subGamer applies to any gamer who signs out.
        /// </summary>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // Sharing is stopped and waited for before the notice appears, so no worker still uses
            // the departing gamer's sessions when the title screens reload.
            if (Program.game.currentGamer != null && Program.game.currentGamer == e.Gamer)
            {
                // 通信スレッド停止
                Program.game.StopWaitP2PSharingUpdate();

                // ゲーマータグ選択
                string message = DorvaBex.Main.Localization.Strings.ChangeGamer_Message;

                // Confirming plays the OK sound and reloads the background and press-start screens
                // through LoadingScreen.
                EventHandler<PlayerIndexEventArgs> confirmButton = delegate(object a, PlayerIndexEventArgs b)
                {
                    Program.game.SE_PlayOK();


                    // ゲーム設定クリア
                    LoadingScreen.Load(screenManager, false, null, null, new Main.Game00.BackgroundScreen(), new Main.Game00.PressStartScreen());
                };


                // The notice belongs to the PlayerIndex of the gamer who signed out.
                MessageBoxOKScreen screen = new MessageBoxOKScreen(message, confirmButton);
                screenManager.AddScreen(screen, e.Gamer.PlayerIndex);
            }

            if (Program.game.subGamer.Contains(e.Gamer))
            {
                Program.game.subGamer.Remove(e.Gamer);
            }
        }

        /// <summary>
        /// Called for the static InviteAccepted event. It waits for the sharing worker and its
        /// pending calls to end before the component joins the invited session.
        /// </summary>
        void InviteAccepted(ScreenManager screenManager, InviteAcceptedEventArgs e)
        {
            // 通信スレッド停止
            Program.game.StopWaitP2PSharingUpdate();


            NetworkSessionComponent.InviteAccepted(screenManager, e);
        }

        /// <summary>
        /// Finds the per-course list by name, or creates one, then merges one entry into it. A new
        /// course list starts with ghostTimeTick at long.MaxValue, so any received ghost beats it.
        /// The last update time changes only when the merge returns true.
        /// </summary>
        public bool AddRanking(List<SystemData.RankingList> ranking, string courseName, string name, long timeTick, bool sameNameEnable, int max)
        {
            int index = -1;

            for (int i = 0; i < ranking.Count; i++)
            {
                if (ranking[i].courseName == courseName)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
            {
                SystemData.RankingList rankingList = new SystemData.RankingList();
                rankingList.courseName = courseName;
                rankingList.ranking = new List<SystemData.RankingList.Ranking>(max);
                rankingList.ghostTimeTick = long.MaxValue;
                rankingList.lastUpdateTimeTick = DateTime.Now.Ticks;

                ranking.Add(rankingList);
                index = ranking.Count - 1;
            }

            // The entry is copied out, its timestamp is changed, and it is written back to the
            // list.
            if (AddRanking(ranking[index].ranking, name, timeTick, sameNameEnable, max))
            {
                SystemData.RankingList rankingList = ranking[index];
                rankingList.lastUpdateTimeTick = DateTime.Now.Ticks;
                ranking[index] = rankingList;
                return true;
            }

            return false;
        }

        /// <summary>
        /// When sameNameEnable is false, each name appears at most once and is replaced only by a
        /// strictly smaller timeTick. For example, name A at 500 becomes 450 when A sends 450, and
        /// sending 500 again returns false. When it is true, every call appends.
        /// </summary>
        public bool AddRanking(List<SystemData.RankingList.Ranking> ranking, string name, long timeTick, bool sameNameEnable, int max)
        {
            bool reslut = false;
            int nameIndex = -1;

            if (sameNameEnable == false)
            {
                for (int i = 0; i < ranking.Count; i++)
                {
                    if (ranking[i].name == name)
                    {
                        nameIndex = i;
                        break;
                    }
                }
            }

            // A new name is always appended and counted as a change, even when max is already
            // reached.
            if (nameIndex < 0)
            {
                // リストに追加
                SystemData.RankingList.Ranking r = new SystemData.RankingList.Ranking();
                r.name = name;
                r.timeTick = timeTick;

                ranking.Add(r);

                reslut = true;
            }
            else
            {
                // リストにある
                if (timeTick < ranking[nameIndex].timeTick)
                {
                    // リストよりスコアが高い
                    SystemData.RankingList.Ranking r = new SystemData.RankingList.Ranking();
                    r.name = name;
                    r.timeTick = timeTick;

                    ranking[nameIndex] = r;

                    reslut = true;
                }
            }

            // After a change the list is re-sorted with RankingComparer and cut to max entries. It
            // can return true even when the trim removed the entry just added.
            if (reslut)
            {
                // ソート
                ranking.Sort(new SystemData.RankingList.RankingComparer());

                // 最大数までリストを減らす
                if (ranking.Count > max)
                {
                    // Entries from index max onward are dropped. With max 10 and 11 entries, one
                    // is removed.
                    ranking.RemoveRange(max, ranking.Count - max);
                }
            }

            return reslut;
        }


        /// <summary>
        /// At most one entry per name. A new name goes to the front, and an existing name is
        /// overwritten in place whenever its value differs in either direction. When the list grows
        /// past max, the tail is dropped. With max 2, adding C to [B, A] gives [C, B, A] and then
        /// [C, B].
        /// </summary>
        public bool AddEvaluation(List<EditCourseData.Evaluation> evaluation, string name, int evaluationNum, int max)
        {
            bool reslut = false;
            int nameIndex = -1;

            for (int i = 0; i < evaluation.Count; i++)
            {
                if (evaluation[i].name == name)
                {
                    nameIndex = i;
                    break;
                }
            }

            if (nameIndex < 0)
            {
                // リストに追加
                EditCourseData.Evaluation r = new EditCourseData.Evaluation();
                r.name = name;
                r.evaluation = evaluationNum;

                // 先頭に追加
                evaluation.Insert(0, r);

                // Being inserted at the front, newer names survive trimming and the earliest
                // additions are the first removed.
                reslut = true;
            }
            else
            {
                // リストにある
                if (evaluationNum != evaluation[nameIndex].evaluation)
                {
                    EditCourseData.Evaluation r = new EditCourseData.Evaluation();
                    r.name = name;
                    r.evaluation = evaluationNum;

                    evaluation[nameIndex] = r;

                    reslut = true;
                }
            }

            // 最大数までリストを減らす
            if (reslut && evaluation.Count > max)
            {
                // Trimming happens only after a change, so a list already longer than max stays as
                // it is when nothing changes.
                evaluation.RemoveRange(max, evaluation.Count - max);
            }

            return reslut;
        }

        /// <summary>
        /// Returns 0 while editCourseDataAll is null. Otherwise it draws keys until none of the
        /// loaded courses already uses one.
        /// </summary>
        public long GetUniqueKey()
        {
            long key = 0;

            if (Program.game.editCourseDataAll != null)
            {
                bool find;

                do
                {
                    // NextDouble is in [0, 1), so the key falls in [0, Int64.MaxValue). For
                    // example, 0.5 gives about 4.61e18.
                    key = (long)((double)Int64.MaxValue * Program.game.random.NextDouble());

                    find = false;

                    // This is a linear scan of every course on each try. A collision simply
                    // triggers another draw.
                    foreach (EditCourseData data in Program.game.editCourseDataAll)
                    {
                        if (key == data.uniqueKey)
                        {
                            find = true;
                            break;
                        }
                    }
                }
                while (find);
            }

            return key;
        }





        //=========================================================
        // サウンド関係
        //=========================================================
        private void SoundWorkerThread()
        {
            // Pins this thread to hardware thread 3, then calls audioEngine.Update about every
            // 16.7 ms (1000/60) until soundThreadExit is set.
            Thread.CurrentThread.SetProcessorAffinity(3);

            while (soundThreadExit == false)
            {
                audioEngine.Update();

                // フレームレート同期
                Thread.Sleep(TimeSpan.FromMilliseconds(1000f / FPS));
            }
        }








        //=========================================================
        // 通信関係
        //=========================================================

        public void StartP2PSharingUpdate()
        {
            // If p2pShare is off, nothing happens. Trial mode, no current gamer, or a gamer not on
            // Live or without online-session and trade-content privileges switches p2pShare off in
            // systemData, so later calls return at once until it is turned on again.
            if (Program.game.systemData.p2pShare == false)
            {
                return;
            }
            if (Guide.IsTrialMode)
            {
                Program.game.systemData.p2pShare = false;
                return;
            }
            if (Program.game.currentGamer == null || !Program.game.currentGamer.IsSignedInToLive || !Program.game.currentGamer.Privileges.AllowOnlineSessions || !Program.game.currentGamer.Privileges.AllowTradeContent)
            {
                Program.game.systemData.p2pShare = false;
                return;
            }

            // A new run is considered only when no worker is alive or the current one has been
            // told to exit.
            if (p2pSharingThread == null || p2pSharingThreadExit || !p2pSharingThread.IsAlive)
            {

                // Only one starter thread runs at a time. A second call while one is alive does
                // nothing, because that starter already replaces the worker.
                if (p2pSharingStartThread == null || !p2pSharingStartThread.IsAlive)
                {
                    p2pSharingStartThread = new Thread(new ThreadStart(P2PSharingStarterThread));
                    p2pSharingStartThread.Start();
                }
            }
        }

        /// <summary>
        /// Only raises the flag and returns. The worker ends at its next check, and the field stays
        /// set.
        /// </summary>
        public void StopP2PSharingUpdate()
        {
            if (p2pSharingThread == null)
            {
                return;
            }
            p2pSharingThreadExit = true;
        }

        /// <summary>
        /// Blocking stop: raises the flag, joins the worker, then waits in 100 ms steps for each
        /// pending find, join or create to complete. It calls the matching End method, ignores its
        /// exceptions and disposes any returned session, so no session stays open.
        /// </summary>
        public void StopWaitP2PSharingUpdate()
        {
            if (p2pSharingThread == null)
            {
                return;
            }
            // Clearing the field after the join lets StartP2PSharingUpdate and the starter thread
            // see that no worker exists.
            p2pSharingThreadExit = true;
            p2pSharingThread.Join();
            p2pSharingThread = null;
            if (p2pSharingFindResult != null)
            {
                while (p2pSharingFindResult != null && !p2pSharingFindResult.IsCompleted)
                {
                    Thread.Sleep(100);
                }
                if (p2pSharingFindResult != null)
                {
                    try
                    {
                        NetworkSession.EndFind(p2pSharingFindResult);
                    }
                    catch
                    {
                    }
                    p2pSharingFindResult = null;
                }
            }
            if (p2pSharingJoinResult != null)
            {
                while (p2pSharingJoinResult != null && !p2pSharingJoinResult.IsCompleted)
                {
                    Thread.Sleep(100);
                }
                if (p2pSharingJoinResult != null)
                {
                    try
                    {
                        NetworkSession networkSession = NetworkSession.EndJoin(p2pSharingJoinResult);
                        networkSession.Dispose();
                    }
                    catch
                    {
                    }
                    p2pSharingJoinResult = null;
                }
            }
            if (p2pSharingCreateResult != null)
            {
                while (p2pSharingCreateResult != null && !p2pSharingCreateResult.IsCompleted)
                {
                    Thread.Sleep(100);
                }
                if (p2pSharingCreateResult != null)
                {
                    try
                    {
                        NetworkSession networkSession = NetworkSession.EndCreate(p2pSharingCreateResult);
                        networkSession.Dispose();
                    }
                    catch
                    {
                    }
                    p2pSharingCreateResult = null;
                }
            }
        }

        /// <summary>
        /// Reports whether either thread field is set, not whether a thread is alive.
        /// </summary>
        public bool P2PSharingRunning()
        {
            return p2pSharingThread != null || p2pSharingStartThread != null;
        }

        /// <summary>
        /// True while a hosted session is waiting with only the local gamer in it.
        /// </summary>
        public bool P2PSharingWaiting()
        {
            return p2PSharingWaiting;
        }

        /// <summary>
        /// The worker thread calls this. The text goes to the first SharingServerScreen in the
        /// screen list and is dropped when none is open.
        /// </summary>
        public void P2PSharingLog(string text)
        {
            SharingServerScreen sharingServerScreen = null;
            GameScreen[] screens = Program.game.screenManager.GetScreens();
            for (int i = 0; i < screens.Length; i++)
            {
                if (screens[i] is SharingServerScreen)
                {
                    sharingServerScreen = (screens[i] as SharingServerScreen);
                    break;
                }
            }

            if (sharingServerScreen != null)
            {
                sharingServerScreen.Log(text);
            }
        }

        /// <summary>
        /// Pinned to hardware thread 1. It finishes any previous worker and its pending calls
        /// before creating a new one.
        /// </summary>
        private void P2PSharingStarterThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(1);

            StopWaitP2PSharingUpdate();

            p2pSharingThread = new Thread(new ThreadStart(P2PSharingWorkerThread));
            // Both flags are reset before Start, so the new worker does not see the exit request
            // left by the previous stop.
            p2pSharingThreadExit = false;
            p2PSharingWaiting = false;
            p2pSharingThread.Start();
        }

        /// <summary>
        /// Client phase: find sessions, join one at random, send everything and read replies until
        /// the peer goes quiet. Host phase: create a session and serve each gamer who joins until
        /// told to exit. A failure in the client phase still leads to hosting. A failure elsewhere
        /// ends the worker through the outer catch.
        /// </summary>
        private void P2PSharingWorkerThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(1);

            NetworkSession session = null;
            Random random = new Random();
            try
            {
                // Gamers are chosen for the current gamer's PlayerIndex. Both finding and creating
                // use the same set.
                IEnumerable<SignedInGamer> signedInGamers = NetworkSessionComponent.ChooseGamers(NetworkSessionType.PlayerMatch, Program.game.currentGamer.PlayerIndex);

                NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
                // Property 0 is set to 1 both for the search and for the created session, so the
                // search only matches sessions that carry that same value.
                sessionProperties[0] = 1;

                try
                {
                    // If BeginFind throws, the result stays null and the worker skips straight to
                    // hosting.
                    p2pSharingFindResult = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, signedInGamers, sessionProperties, null, null);
                }
                catch
                {
                    p2pSharingFindResult = null;
                }
                if (p2pSharingFindResult != null)
                {
                    // Polls every 100 ms and leaves early on an exit request. The unfinished
                    // result is then left for StopWaitP2PSharingUpdate to end.
                    while (!p2pSharingFindResult.IsCompleted && !p2pSharingThreadExit)
                    {
                        Thread.Sleep(100);
                    }
                }

                if (!p2pSharingThreadExit && p2pSharingFindResult != null)
                {
                    AvailableNetworkSessionCollection availableNetworkSessionCollection;
                    try
                    {
                        // The finally clears the field even when EndFind throws. That exception
                        // reaches the outer catch, which ends the worker without hosting.
                        availableNetworkSessionCollection = NetworkSession.EndFind(p2pSharingFindResult);
                    }
                    finally
                    {
                        p2pSharingFindResult = null;
                    }
                    List<AvailableNetworkSession> list = availableNetworkSessionCollection.ToList<AvailableNetworkSession>();
                    // Keeps only sessions with exactly one open public slot. Stepping i back after
                    // RemoveAt keeps the shifted element from being skipped. For slots [1, 0, 1],
                    // index 1 is removed and the last session is checked next.
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].OpenPublicGamerSlots != 1)
                        {
                            list.RemoveAt(i);
                            i--;
                        }
                    }
                    if (list.Count > 0)
                    {
                        try
                        {
                            // Picks one remaining candidate at random.
                            AvailableNetworkSession availableNetworkSession = list[random.Next(list.Count)];
                            try
                            {
                                p2pSharingJoinResult = NetworkSession.BeginJoin(availableNetworkSession, null, null);
                            }
                            catch
                            {
                                p2pSharingJoinResult = null;
                            }
                            if (p2pSharingJoinResult != null)
                            {
                                while (!p2pSharingJoinResult.IsCompleted && !p2pSharingThreadExit)
                                {
                                    Thread.Sleep(100);
                                }
                            }

                            // If an exit was requested while joining, EndJoin is skipped, and
                            // StopWaitP2PSharingUpdate finishes the join instead.
                            if (!p2pSharingThreadExit)
                            {
                                try
                                {
                                    session = NetworkSession.EndJoin(p2pSharingJoinResult);
                                }
                                finally
                                {
                                    p2pSharingJoinResult = null;
                                }
                                if (!p2pSharingThreadExit)
                                {
                                    // As the joining side, it sends its rankings and courses to
                                    // the host first.
                                    PacketSendP2PSharing(session, session.Host);
                                }

                                if (!p2pSharingThreadExit)
                                {
                                    // Receives until the peer is idle. Any packet resets the
                                    // counter, and each tick adds about 16.7 ms. Once more than
                                    // half a second, roughly thirty ticks, passes without data,
                                    // the loop ends.
                                    TimeSpan overtime = TimeSpan.Zero;
                                    do
                                    {
                                        session.Update();
                                        if (PacketGetP2PSharing(session))
                                        {
                                            overtime = TimeSpan.Zero;
                                        }

                                        overtime += TimeSpan.FromMilliseconds(1000f / FPS);
                                        Thread.Sleep(TimeSpan.FromMilliseconds(1000f / FPS));
                                    }
                                    while (overtime <= TimeSpan.FromSeconds(0.5));
                                }

                                // The joined session is disposed before hosting starts.
                                session.Dispose();
                                session = null;
                            }
                        }
                        catch
                        {
                            // Any failure while joining or exchanging disposes the session, and
                            // the worker goes on to hosting.
                            if (session != null)
                            {
                                session.Dispose();
                                session = null;
                            }
                        }
                    }
                }

                if (!p2pSharingThreadExit)
                {
                    try
                    {
                        // At most two gamers and no private slots, so after one peer joins no
                        // public slot is left. The client phase therefore only picks hosts that
                        // are still waiting.
                        p2pSharingCreateResult = NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, signedInGamers, 2, 0, sessionProperties, null, null);
                    }
                    catch
                    {
                        p2pSharingCreateResult = null;
                    }
                    if (p2pSharingCreateResult != null)
                    {
                        while (!p2pSharingCreateResult.IsCompleted && !p2pSharingThreadExit)
                        {
                            Thread.Sleep(100);
                        }
                    }

                    // As in the join, an exit during creation leaves the result for
                    // StopWaitP2PSharingUpdate.
                    if (!p2pSharingThreadExit)
                    {
                        try
                        {
                            session = NetworkSession.EndCreate(p2pSharingCreateResult);
                        }
                        finally
                        {
                            p2pSharingCreateResult = null;
                        }

                        // Each gamer who joins is sent the full ranking and course data through
                        // P2PSharing_GamerJoined.
                        session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(P2PSharing_GamerJoined);

                        // Serves until an exit request or until the session is disposed. An
                        // exception in one tick is ignored and the loop continues.
                        while (!p2pSharingThreadExit && !session.IsDisposed)
                        {
                            try
                            {
                                session.Update();

                                // Waiting means the only gamer in the session is the local one.
                                p2PSharingWaiting = session.AllGamers.Count == 1;

                                PacketGetP2PSharing(session);
                            }
                            catch
                            {
                            }
                            Thread.Sleep(TimeSpan.FromMilliseconds(1000f / FPS));
                        }

                        session.Dispose();
                        session = null;
                    }
                }
            }
            catch
            {
                if (session != null)
                {
                    session.Dispose();
                    session = null;
                }
            }
        }

        /// <summary>
        /// Flips a coin for whether rankings or courses go first, so neither kind always leads.
        /// </summary>
        private void PacketSendP2PSharing(NetworkSession networkSession, NetworkGamer netgamer)
        {
            if (random.Next(2) % 2 == 0)
            {
                PacketSendP2PSharingRanking(networkSession);
                PacketSendP2PSharingCourse(networkSession);
            }
            else
            {
                PacketSendP2PSharingCourse(networkSession);
                PacketSendP2PSharingRanking(networkSession);
            }
        }


        /// <summary>
        /// Sends one packet per course to every remote gamer: the key, the course name, the entry
        /// count, each name and timeTick, and then the saved online ghost file when it can be read.
        /// The receiver treats any bytes left over as the ghost.
        /// </summary>
        private void PacketSendP2PSharingRanking(NetworkSession networkSession)
        {
            PacketWriter packetWriter = new PacketWriter();

            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
            {
                if (p2pSharingThreadExit)
                {
                    break;
                }

                foreach (NetworkGamer networkGamer in networkSession.RemoteGamers)
                {
                    if (p2pSharingThreadExit)
                    {
                        break;
                    }

                    // The copy is sorted so that systemData.onlineRanking keeps its own order. The
                    // copy is sorted with RankingListLastUpdateComparer.
                    List<SystemData.RankingList> onlineRanking = new List<SystemData.RankingList>(Program.game.systemData.onlineRanking);
                    onlineRanking.Sort(new SystemData.RankingList.RankingListLastUpdateComparer());
                    for (int i = 0; i < onlineRanking.Count; i++)
                    {
                        if (p2pSharingThreadExit)
                        {
                            break;
                        }

                        packetWriter.Write(PacketP2PSharingRankingKey);
                        packetWriter.Write(onlineRanking[i].courseName);
                        packetWriter.Write(onlineRanking[i].ranking.Count);
                        for (int j = 0; j < onlineRanking[i].ranking.Count; j++)
                        {
                            packetWriter.Write(onlineRanking[i].ranking[j].name);
                            packetWriter.Write(onlineRanking[i].ranking[j].timeTick);
                        }

                        if (!p2pSharingThreadExit && Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                        {
                            StorageContainer container = null;

                            try
                            {
                                // While the storage container opens, the session keeps being
                                // updated once per frame so it stays serviced.
                                IAsyncResult asyncResult = Program.game.storageDevice.BeginOpenContainer(GhostData.DISPLAY_NAME, null, null);
                                while (!asyncResult.IsCompleted)
                                {
                                    networkSession.Update();
                                    Thread.Sleep(TimeSpan.FromMilliseconds(1000f / FPS));
                                }
                                container = Program.game.storageDevice.EndOpenContainer(asyncResult);


                                // The ghost file name comes from GhostData.FILE_NAME with the
                                // System mode, the Online type and the course name.
                                string fileName = string.Format(GhostData.FILE_NAME, GhostData.Mode.System, GhostData.Type.Online, onlineRanking[i].courseName);
                                if (container.FileExists(fileName))
                                {
                                    Stream stream = container.OpenFile(fileName, FileMode.Open, FileAccess.Read);

                                    byte[] buffer = new byte[stream.Length];
                                    stream.Read(buffer, 0, (int)stream.Length);
                                    stream.Close();

                                    // This writes the raw bytes with no length prefix, so the
                                    // ghost must be the last field in the packet.
                                    packetWriter.Write(buffer);
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                if (container != null)
                                {
                                    container.Dispose();
                                }
                            }
                        }

                        // Sent reliably to this remote gamer only. A storage failure above just
                        // sends the packet without a ghost.
                        gamer.SendData(packetWriter, SendDataOptions.Reliable, networkGamer);

                        P2PSharingLog("> " + networkGamer.Gamertag + " -> Ranking(" + onlineRanking[i].courseName + ")");

                        // Updating after every packet keeps the session serviced through long send
                        // loops.
                        networkSession.Update();
                    }
                }
            }
        }

        private void PacketSendP2PSharingCourse(NetworkSession networkSession)
        {
            // With no course list loaded, no courses are sent.
            if (Program.game.editCourseDataAll == null)
            {
                return;
            }

            // 送る順番
            if (random.Next(2) % 2 == 0)
            {
                PacketSendP2PSharingCourseMyData(networkSession);
                PacketSendP2PSharingCourseNotMyData(networkSession);
            }
            else
            {
                PacketSendP2PSharingCourseNotMyData(networkSession);
                PacketSendP2PSharingCourseMyData(networkSession);
            }
        }


        /// <summary>
        /// Sends only this player's own courses that have sharing enabled, one packet per course.
        /// </summary>
        private void PacketSendP2PSharingCourseMyData(NetworkSession networkSession)
        {
            if (p2pSharingThreadExit)
            {
                return;
            }

            PacketWriter packetWriter = new PacketWriter();

            List<EditCourseData> editCourseData = new List<EditCourseData>(Program.game.editCourseDataAll.Count);
            for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
            {
                if (Program.game.editCourseDataAll[i].IsMyData() && Program.game.editCourseDataAll[i].courseSharingEnable)
                {
                    editCourseData.Add(Program.game.editCourseDataAll[i]);
                }
            }

            // lastUpdateが新しいデータ順に送る
            editCourseData.Sort(new EditCourseData.EditCourseDataLastUpdateComparer());

            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
            {
                if (p2pSharingThreadExit)
                {
                    break;
                }

                foreach (NetworkGamer networkGamer in networkSession.RemoteGamers)
                {
                    if (p2pSharingThreadExit)
                    {
                        break;
                    }

                    foreach (EditCourseData courseData in editCourseData)
                    {
                        if (p2pSharingThreadExit)
                        {
                            break;
                        }

                        PacketSendP2PSharingCoursePacketWrite(networkSession, packetWriter, courseData);

                        gamer.SendData(packetWriter, SendDataOptions.Reliable, networkGamer);

                        P2PSharingLog("> " + networkGamer.Gamertag + " -> Course(" + courseData.name + ")");

                        networkSession.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Sends every course made by someone else, whatever its sharing switch says.
        /// </summary>
        private void PacketSendP2PSharingCourseNotMyData(NetworkSession networkSession)
        {
            if (p2pSharingThreadExit)
            {
                return;
            }

            PacketWriter packetWriter = new PacketWriter();

            // 自分のデータ以外
            List<EditCourseData> editCourseData = new List<EditCourseData>(Program.game.editCourseDataAll.Count);
            for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
            {
                if (!Program.game.editCourseDataAll[i].IsMyData())
                {
                    editCourseData.Add(Program.game.editCourseDataAll[i]);
                }
            }

            // lastUpdateが新しいデータ順に送る
            editCourseData.Sort(new EditCourseData.EditCourseDataLastUpdateComparer());
            // The two most recently updated courses stay first, and the rest are re-sorted by
            // evaluation. With five courses, positions 0 and 1 keep their recency order and
            // positions 2 to 4 are reordered.
            if (editCourseData.Count > 2)
            {
                // 先頭の２つ以外は良い評価順に送る
                editCourseData.Sort(2, editCourseData.Count - 2, new EditCourseData.EditCourseDataEvaluationComparer());
            }


            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
            {
                if (p2pSharingThreadExit)
                {
                    break;
                }

                foreach (NetworkGamer networkGamer in networkSession.RemoteGamers)
                {
                    if (p2pSharingThreadExit)
                    {
                        break;
                    }

                    foreach (EditCourseData courseData in editCourseData)
                    {
                        if (p2pSharingThreadExit)
                        {
                            break;
                        }

                        PacketSendP2PSharingCoursePacketWrite(networkSession, packetWriter, courseData);

                        gamer.SendData(packetWriter, SendDataOptions.Reliable, networkGamer);

                        P2PSharingLog("> " + networkGamer.Gamertag + " -> Course(" + courseData.name + ")");
                    }
                }
            }
        }

        /// <summary>
        /// Writes one course packet: the key, the course byte length, the course bytes, and
        /// optionally the saved online ghost. The ghost is added only when the course has a data
        /// index of zero or more and a storage device is connected.
        /// </summary>
        private void PacketSendP2PSharingCoursePacketWrite(NetworkSession networkSession, PacketWriter packetWriter, EditCourseData courseData)
        {
            packetWriter.Write(PacketP2PSharingCourseKey);

            // エディットデータ
            byte[] buffer = courseData.GetBuffer(false);
            // The length prefix lets the receiver separate the course bytes from the ghost bytes
            // that may follow.
            packetWriter.Write(buffer.Length);
            packetWriter.Write(buffer);

            // ゴーストデータ
            if (!p2pSharingThreadExit && courseData.dataIndex >= 0 && Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
            {
                StorageContainer container = null;

                try
                {
                    IAsyncResult asyncResult = Program.game.storageDevice.BeginOpenContainer(GhostData.DISPLAY_NAME, null, null);
                    while (!asyncResult.IsCompleted)
                    {
                        networkSession.Update();
                        Thread.Sleep(TimeSpan.FromMilliseconds(1000f / FPS));
                    }
                    container = Program.game.storageDevice.EndOpenContainer(asyncResult);


                    // The file name comes from GhostData.FILE_NAME with the Edit mode, the Online
                    // type and the course's local data index.
                    string fileName = string.Format(GhostData.FILE_NAME, GhostData.Mode.Edit, GhostData.Type.Online, courseData.dataIndex.ToString());
                    if (container.FileExists(fileName))
                    {
                        Stream stream = container.OpenFile(fileName, FileMode.Open, FileAccess.Read);

                        byte[] ghostBuffer = new byte[stream.Length];
                        stream.Read(ghostBuffer, 0, (int)stream.Length);
                        stream.Close();

                        GhostData ghostData = new GhostData(ghostBuffer);
                        // Before sending, the local index is cleared and the ghost is stamped with
                        // the course's uniqueKey, so it refers to the shared course and not to the
                        // sender's save slot.
                        ghostData.dataIndex = -1;
                        ghostData.uniqueKey = courseData.uniqueKey;
                        // Raw bytes with no length prefix, so the receiver reads the ghost to the
                        // end of the packet.
                        packetWriter.Write(ghostData.GetBuffer());
                    }
                }
                catch
                {
                }
                finally
                {
                    if (container != null)
                    {
                        container.Dispose();
                    }
                }
            }
        }

        // パケットを受信する
        private bool PacketGetP2PSharing(NetworkSession networkSession)
        {
            // Reads at most one packet per local gamer on each call. It returns true if any gamer
            // had data, even data with an unknown key, and the join loop uses that to reset its
            // idle timer.
            bool result = false;

            PacketReader packetReader = new PacketReader();

            foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
            {
                if (gamer.IsDataAvailable)
                {
                    result = true;

                    NetworkGamer networkGamer;
                    gamer.ReceiveData(packetReader, out networkGamer);

                    // The packet key is read as an unsigned 32-bit value, the same way
                    // PacketSendP2PSharingRanking and PacketSendP2PSharingCoursePacketWrite write
                    // it.
                    uint packetKey = packetReader.ReadUInt32();

                    if (packetKey == PacketP2PSharingRankingKey ||
                        packetKey == PacketP2PSharingCourseKey)
                    {
                        // After an exit request, a packet is still read and counted but not
                        // applied.
                        if (!p2pSharingThreadExit)
                        {
                            if (packetKey == PacketP2PSharingRankingKey)
                            {
                                PacketGetP2PSharingRanking(networkSession, networkGamer, packetReader);
                            }
                            else if (packetKey == PacketP2PSharingCourseKey)
                            {
                                PacketGetP2PSharingCourse(networkSession, networkGamer, packetReader);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Merges each received entry into the saved online ranking for the course. Names stay
        /// unique, and only faster times replace existing entries. Any bytes left over are read as
        /// a ghost.
        /// </summary>
        private void PacketGetP2PSharingRanking(NetworkSession networkSession, NetworkGamer sender, PacketReader packetReader)
        {
            string courseName = packetReader.ReadString();
            P2PSharingLog("< " + sender.Gamertag + " -> Ranking(" + courseName + ")");

            int count = packetReader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = packetReader.ReadString();
                long timeTick = packetReader.ReadInt64();
                AddRanking(systemData.onlineRanking, courseName, name, timeTick, false, SystemData.FixedOnlineRankingMax);
            }
            // When bytes remain after the entries, the sender included a ghost file.
            if (packetReader.Position < packetReader.Length)
            {
                byte[] buffer = packetReader.ReadBytes(packetReader.Length - packetReader.Position);
                GhostData ghostData = new GhostData(buffer);

                // 内部データを書き換える
                int index = -1;
                for (int i = 0; i < systemData.onlineRanking.Count; i++)
                {
                    if (systemData.onlineRanking[i].courseName == courseName)
                    {
                        index = i;
                        break;
                    }
                }
                // The ghost is kept only when the course has a ranking entry and the ghost is
                // strictly faster than ghostTimeTick. If the packet had zero entries and the
                // course was unknown, index stays -1 and the ghost is dropped.
                if (index >= 0 && ghostData.timeTick < systemData.onlineRanking[index].ghostTimeTick)
                {
                    SystemData.RankingList rankingList = systemData.onlineRanking[index];
                    rankingList.ghostTimeTick = ghostData.timeTick;
                    systemData.onlineRanking[index] = rankingList;


                    // お客さんリストを書き換える
                    for (int i = 0; i < shareGhostData.Count; i++)
                    {
                        // An earlier ghost with the same course name, data index, mode and type is
                        // removed before the new one is appended.
                        if (shareGhostData[i].courseName == ghostData.courseName &&
                            shareGhostData[i].dataIndex == ghostData.dataIndex &&
                            shareGhostData[i].mode == ghostData.mode &&
                            shareGhostData[i].type == ghostData.type)
                        {
                            shareGhostData.RemoveAt(i);
                            break;
                        }
                    }
                    shareGhostData.Add(ghostData);
                }
            }
        }

        /// <summary>
        /// Adds an unseen course or merges into a matching one. The packet must hold a course
        /// length, the course bytes and optionally a ghost.
        /// </summary>
        private void PacketGetP2PSharingCourse(NetworkSession networkSession, NetworkGamer sender, PacketReader packetReader)
        {
            if (Program.game.editCourseDataAll == null)
            {
                return;
            }

            // エディットデータ
            int length = packetReader.ReadInt32();
            // A negative length, or one longer than the bytes left, drops the whole packet before
            // anything is parsed.
            if (length < 0 || length > packetReader.Length - packetReader.Position)
            {
                return;
            }
            byte[] buffer = packetReader.ReadBytes(length);
            EditCourseData courseData = new EditCourseData(buffer, false);
            P2PSharingLog("< " + sender.Gamertag + " -> Course(" + courseData.name + ")");


            // ゴーストデータ
            GhostData? ghostData = null;
            if (packetReader.Position < packetReader.Length)
            {
                byte[] ghostBuffer = packetReader.ReadBytes(packetReader.Length - packetReader.Position);
                ghostData = new GhostData(ghostBuffer);
            }


            // courseData.uniqueKeyとcourseData.floorListが同じものが無いかチェック
            bool isNewData = true;
            // A match needs the same name, creator, uniqueKey and an identical floorList, element
            // by element. A course with even one changed floor is stored as a separate new entry.
            int index = -1;
            for (int i = 0; i < Program.game.editCourseDataAll.Count; i++)
            {
                if (Program.game.editCourseDataAll[i].name == courseData.name &&
                    Program.game.editCourseDataAll[i].creatorName == courseData.creatorName &&
                    Program.game.editCourseDataAll[i].uniqueKey == courseData.uniqueKey &&
                    Program.game.editCourseDataAll[i].floorList.Length == courseData.floorList.Length)
                {
                    bool equal = true;
                    for (int j = 0; j < Program.game.editCourseDataAll[i].floorList.Length; j++)
                    {
                        if (Program.game.editCourseDataAll[i].floorList[j] != courseData.floorList[j])
                        {
                            equal = false;
                            break;
                        }
                    }

                    if (equal)
                    {
                        isNewData = false;
                        index = i;
                        break;
                    }
                }
            }


            // An unseen course is marked new, credited to the sender's gamertag, given the ghost's
            // time if a ghost came with it, appended, and its index recorded.
            if (isNewData)
            {
                // 見つからなかったら追加する
                courseData.newFlag = true;
                courseData.courseSharingName = sender.Gamertag;

                if (ghostData.HasValue)
                {
                    courseData.ghostOnlineTimeTick = ghostData.Value.timeTick;

                    // お客さんリストを書き換える
                    for (int i = 0; i < shareGhostData.Count; i++)
                    {
                        if (shareGhostData[i].courseName == ghostData.Value.courseName &&
                            shareGhostData[i].dataIndex == ghostData.Value.dataIndex &&
                            shareGhostData[i].mode == ghostData.Value.mode &&
                            shareGhostData[i].type == ghostData.Value.type)
                        {
                            shareGhostData.RemoveAt(i);
                            break;
                        }
                    }
                    shareGhostData.Add(ghostData.Value);
                }


                Program.game.editCourseDataAll.Add(courseData);

                Program.game.editCourseDataAllUpdateIndex.Add(Program.game.editCourseDataAll.Count - 1);
            }
            else
            {
                // 新しいデータ
                courseData.newFlag = Program.game.editCourseDataAll[index].newFlag;

                // お客さんのユーザ設定
                if (Program.game.editCourseDataAll[index].IsMyData() == false)
                {
                    // The sharing name is updated only on courses made by someone else, so this
                    // player's own courses keep theirs.
                    courseData.courseSharingName = sender.Gamertag;
                }

                // 違いがあるのはロジカルレコード
                courseData.courseSharingEnable = Program.game.editCourseDataAll[index].courseSharingEnable;
                // The received copy takes the receiver's local fields: the new flag, the sharing
                // switch, the data index and the local ranking.
                courseData.dataIndex = Program.game.editCourseDataAll[index].dataIndex;
                courseData.localRanking = Program.game.editCourseDataAll[index].localRanking;

                // The stored course is replaced only if a ranking, an evaluation or a faster ghost
                // changed something. Otherwise the received copy, including any new sharing name,
                // is thrown away.
                bool update = false;

                // ランキング
                for (int i = 0; i < courseData.onlineRanking.Count; i++)
                {
                    // Entries merge into the stored ranking list, keeping one entry per name and
                    // at most EditOnlineRankingMax entries. The received copy then takes that
                    // merged list.
                    if (AddRanking(Program.game.editCourseDataAll[index].onlineRanking, courseData.onlineRanking[i].name, courseData.onlineRanking[i].timeTick, false, EditCourseData.EditOnlineRankingMax))
                    {
                        update = true;
                    }
                }
                // ランキングを引き継ぎ
                courseData.onlineRanking = Program.game.editCourseDataAll[index].onlineRanking;

                // 評価
                for (int i = 0; i < courseData.evaluation.Count; i++)
                {
                    // Evaluations merge the same way into the stored list, capped at
                    // EditEvaluationMax, and the received copy then takes that list.
                    if (AddEvaluation(Program.game.editCourseDataAll[index].evaluation, courseData.evaluation[i].name, courseData.evaluation[i].evaluation, EditCourseData.EditEvaluationMax))
                    {
                        update = true;
                    }
                }
                // 評価を引き継ぎ
                courseData.evaluation = Program.game.editCourseDataAll[index].evaluation;

                // ゴースト（タイムが速いものが対象）
                if (ghostData.HasValue && ghostData.Value.timeTick < Program.game.editCourseDataAll[index].ghostOnlineTimeTick)
                {
                    // A ghost is accepted only if it is strictly faster than the stored online
                    // ghost time. It then replaces any shared ghost with the same course name,
                    // data index, mode and type.
                    courseData.ghostOnlineTimeTick = ghostData.Value.timeTick;
                    update = true;

                    // お客さんリストを書き換える
                    for (int i = 0; i < shareGhostData.Count; i++)
                    {
                        if (shareGhostData[i].courseName == ghostData.Value.courseName &&
                            shareGhostData[i].dataIndex == ghostData.Value.dataIndex &&
                            shareGhostData[i].mode == ghostData.Value.mode &&
                            shareGhostData[i].type == ghostData.Value.type)
                        {
                            shareGhostData.RemoveAt(i);
                            break;
                        }
                    }
                    shareGhostData.Add(ghostData.Value);
                }


                if (update)
                {
                    // The received copy, now carrying the merged lists and local fields, replaces
                    // the stored course, and the index is recorded for whoever saves the updates.
                    Program.game.editCourseDataAll[index] = courseData;

                    Program.game.editCourseDataAllUpdateIndex.Add(index);
                }
            }
        }

        /// <summary>
        /// Runs for each gamer who joins the hosted session. Since the session holds at most two
        /// gamers, the only remote gamer it sends to is the newcomer.
        /// </summary>
        private void P2PSharing_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (!p2pSharingThreadExit)
            {
                PacketSendP2PSharing(e.Gamer.Session, e.Gamer);
            }
        }
    }
}
