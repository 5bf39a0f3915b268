/*
 * Sets up the shared state of the race screen and starts loading its static data on a worker
 * thread. The constants and fields hold the screen's start positions, its render targets and
 * effects, its particles, the network session, the handoff for the collision threads and the
 * course editor. The constructor only stores the session, game data and optional edit data, and
 * makes one packet writer and one packet reader. LoadStartStaticData starts the loader at most
 * once while it runs. JoinEndStaticData later waits for it and reports whether loading has
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using AsLib;

namespace Main.Game00
{
    public partial class GameMain : GameplayScreen
    {
        // プレイヤーのスタートラインの座標
        public const float StartPosX = 300.0f;

        // How to plyで移動する際の距離
        public const float StartPosX_HowToPlay = StartPosX + 328;

        // How to playのときに、減速させるフレーム幅（fpsによって調整）
        public const int HowToPlayReplaseFloor = 12;


        // How to playのウインドウのポジション
        public const float HowToPlayMessageBoxPosY = 280.0f;

        // ネットワーク送受信のフレーム間隔
        public const int FramesBetweenPackets = 3;

        public const int PointLightMax = 256;

        RenderTarget2D colorRT;
        RenderTarget2D dofRT;
        RenderTarget2D normalRT;
        RenderTarget2D depthRT;
        RenderTarget2D lightRT;
        RenderTarget2D specularRT;
        /// <summary>
        /// A RenderTargetBinding array lets several render targets be bound at once in a single
        /// SetRenderTargets call, which is how one pass writes to more than one target.
        /// </summary>
        RenderTargetBinding[] renderGBufferBindings;
        RenderTargetBinding[] renderLightBufferBindings;

        Effect clearBufferEffect;
        Effect directionalLightEffect;
        Effect pointLightEffect;

        Effect finalCombineEffect;

        public BloomComponent_DS_DepthOfField bloom;

        float blur = 2;
        float focal = 1330;
        float focaldistance = 0.008f;
        float reduceColor = 0.05f;


        AsModel plateShadow;

        public GameDataList gameDataList;

        public int playerNum;

        // カメラ
        public Camera camera;

        // マップ
        public Map map;

        // キャラ
        public Character[] character;

        // キャラの描画順序、奥から手前かつ、Characterの並びで、ソートされる。
        List<Character> characterSort;

        // シンク時間
        public TimeSpan screenTimeTotal;
        public TimeSpan screenTimeTotalBefore;

        // ゲーム時間
        public TimeSpan gameTimeTotal;
        public TimeSpan gameTimeTotalBefore;

        // ゴースト時間
        public TimeSpan gameTimeTotalGhost;

        // ステータス（後ろに写る黒いやつ）
        public AsSprite2D characterStatus;

        // ブーストゲージ
        public AsSprite2D[] characterBoostGage;

        // ライト
        public Vector3 directionalLightVector;
        public Color directionalLightColor;
        public Color minAmbientColor;
        public Color addAmbientColor;

        // モデル
        AsModel sphereModel;
        public List<PointLight> pointLightList;
        ObjectInstance_DS_PointLight instancePointLightCullClockwise;
        ObjectInstance_DS_PointLight instancePointLightCullCounterClockwise;

        // パーティクル
        public ParticleSystem_DeferredShading smokeParticle;
        public ParticleSystem_DeferredShading landingParticle;
        public ParticleSystem_DeferredShading sparkParticle;
        public ParticleSystem_DeferredShading starParticle;
        public ParticleSystem_DeferredShading hitParticle;
        public ParticleSystem_DeferredShading attackParticle;
        public ParticleSystem_DeferredShading ghostBlueParticle;
        public ParticleSystem_DeferredShading ghostRedParticle;
        public List<ParticleSystem_DeferredShading> listParticle;
        public GhostDisp ghostBlueParticleDisp;
        public GhostDisp ghostRedParticleDisp;

        // 2D描画性能向上のため
        public Effect primitive2DEffect;



        // マルチプレイ用
        public NetworkSession networkSession;
        /// <summary>
        /// One writer and one reader are kept for the whole screen, so packets reuse them instead
        /// of making new ones.
        /// </summary>
        public PacketWriter packetWriter;
        public PacketReader packetReader;

        public uint updateCount = 0;
        public bool networkResultFlag = false;

        /// <summary>
        /// Tracks the amount of game time since the last packet.
        /// </summary>
        public int framesSinceLastSend = 0;

        // スレッド格納変数
        public static List<Character> threadCharacter4;
        // スレッド格納Gameメイン当り判定GameTime
        public static GameTime threadGameTime4;
        // 当り判定スレッド
        public static Thread collisionMapThread4;
        /// <summary>
        /// An AutoResetEvent lets one waiting thread through for each Set and then resets itself,
        /// so each Set matches one WaitOne. These fields are static, so every GameMain instance
        /// shares them.
        /// </summary>
        public static AutoResetEvent collisionMapThreadStart4;
        public static AutoResetEvent collisionMapThreadEnd4;

        // スレッド格納変数
        public static List<Character> threadCharacter5;
        // スレッド格納Gameメイン当り判定GameTime
        public static GameTime threadGameTime5;
        // 当り判定スレッド
        public static Thread collisionMapThread5;
        /// <summary>
        /// This second start/end pair works the same way as the pair above but for the thread
        /// numbered 5, with its own character list and GameTime.
        /// </summary>
        public static AutoResetEvent collisionMapThreadStart5;
        public static AutoResetEvent collisionMapThreadEnd5;



        // ゲームの状態
        public STATE state;
        public TimeSpan stateTime;


        // 以下階層エディタ用

        // for Scroll Move
        private int editFloorListCursor = 0;
        private int editFloorCursorScrollMove = 0;
        private float editFloorCursorScrollPower;
        private TimeSpan editFloorCursorScrollTime;

        // スクロール方向転換
        private int editFloorScrollPressCount = 0;

        // 編集が最後に実行された時間
        public float editFloorCursorActiveTime = 0.0f;

        // for Run Mode
        public int editFloorInsertCursor = 0;

        // コピペ
        public int editFloorEditStartCursor = 0;
        public int editFloorEditEndCursor = 0;
        public List<EditCourseData.Floor> editFloorEditCopyList = null;

        // for File IO
        public EditCourseData? editCourseData;

        public EditMode editMode;
        public EditRun editRun;

        // for Edit Cursor Disp
        public int editFloorIndex = 0;
        public bool editEditInfoDisp = true;
        /// <summary>
        /// Each of these four floats starts at -1.0f and sits beside the string field of the same
        /// name, and those strings start out null.
        /// </summary>
        private float editCourseCursorStringWritten = -1.0f;
        private float editCourseLengthStringWritten = -1.0f;
        private float editScaleYStringWritten = -1.0f;
        private float editBulgeSpeedStringWritten = -1.0f;
        private float editScaleYBackup;
        private float editBulgeSpeedBackup;
        private string editCourseCursorString;
        private string editCourseLengthString;
        private string editScaleYString;
        private string editBulgeSpeedString;

        private Texture2D windowTexture;
        private Texture2D buttonATexture;
        private Texture2D buttonBTexture;
        private Texture2D buttonXTexture;
        private Texture2D buttonYTexture;
        private Texture2D buttonLBTexture;
        private Texture2D buttonRBTexture;
        private Texture2D buttonLTTexture;
        private Texture2D buttonRTTexture;
        private Texture2D buttonBackTexture;
        private Texture2D dPad_udTexture;
        private Texture2D dPad_lrTexture;
        private Texture2D leftThumbstick_udTexture;
        private Texture2D leftThumbstick_lrTexture;
        private Texture2D rightThumbstickTexture;
        private Texture2D rightThumbstick_lrTexture;
        private StringBuilder timeString;
        private string timeLocal1st;
        private string timeOnline1st;


        /// <summary>
        /// The default null for editCourseData lets callers that are not editing pass only the
        /// session and game data.
        /// </summary>
        public GameMain(NetworkSession network, GameDataList gameDataList, EditCourseData? editCourseData = null) : base()
        {
            networkSession = network;
            packetWriter = new PacketWriter();
            packetReader = new PacketReader();
            this.gameDataList = gameDataList;
            this.editCourseData = editCourseData;
        }



        // 上手に行ったゴーストのデータ
        List<Vector3> ghostReplayData;
        TimeSpan ghostReplaySaved;

        // 上手に行ったゴーストの表示
        AsSprite2D ghostLocalStatus;
        AsSprite2D ghostOnlineStatus;


        // How to play用
        public HowToPlayState howToPlayState;
        public uint howToPlayPress = 0;
        public Vector2 howToPlayLStick = Vector2.Zero;
        HowToPlayDefault howToPlayMessageBox;

        // サブスレッド静的データロード
        public static void LoadStartStaticData()
        {
            // Once the data is marked ready, later calls do nothing and start no new thread.
            if (readyStaticData)
            {
                return;
            }

            // まだロード開始して無い場合、開始する
            if (loadStaticDataThread == null)
            {
                // 作業スレッド生成
                ThreadStart threadDelegate = new ThreadStart(LoadStaticDataThread);
                // The thread is made here but only started after its ContentManager is ready,
                // because the thread body reads loadStaticContent.
                loadStaticDataThread = new Thread(threadDelegate);

                // ContentManager初期化
                loadStaticContent = new ContentManager(Program.game.Services);
                // A new ContentManager has its own root directory, so the game's root is copied to
                // let the loader find assets under the same paths as the main Content.
                loadStaticContent.RootDirectory = Program.game.Content.RootDirectory;

                // スレッド開始
                loadStaticDataThread.Start();
            }
        }

        // ロードスレッドの終了を待ち、ロード完了を返す
        public static bool JoinEndStaticData()
        {
            // loadStaticDataThreadが生成された状態で来たら、スレッドの終了を待つ
            if (loadStaticDataThread != null)
            {
                // Blocks the caller until loading ends; call it before a race uses CharacterBase
                // or Map static data. DesktopGL makes the loader's GPU resources on this thread,
                // so its queued work is run while waiting.
                System.Reflection.MethodInfo runUIThreadWork = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                // Join(1) waits at most one millisecond and returns false while the loader is
                // still running, so the queued work below runs about once per millisecond until
                // the thread ends.
                while (!loadStaticDataThread.Join(1))
                {
                    // Run is static and takes no arguments, so it is invoked with a null target
                    // and a null argument list.
                    runUIThreadWork.Invoke(null, null);
                }
                // Clearing the reference means later calls skip the wait and only return the flag.
                loadStaticDataThread = null;
            }

            // If LoadStartStaticData was never called, no thread exists and this returns the
            // current flag at once, without waiting.
            return readyStaticData;
        }

        // スレッド時データロード
        static void LoadStaticDataThread()
        {
            // This restricts the loader to the processor index given in the array.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });

            // exitLoadThread is checked before each stage, so a stop request made while character
            // data loads skips the map load. CharacterBase always loads before Map.
            if (!exitLoadThread)
            {
                CharacterBase.LoadStaticDataThread(loadStaticContent);
            }
            if (!exitLoadThread)
            {
                Map.LoadStaticDataThread(loadStaticContent);
            }
            // The flag is set whether or not the two loads ran, so after this thread ends
            // JoinEndStaticData reports completion.
            readyStaticData = true;
        }



    }
}
