using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AsLib;
using Main;
using Main.Game00;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Main.Tests
{
    // The game lives in statics (Program.game, AsLib.AsLib, SDL), so only one runs at a time.
    [CollectionDefinition("Game")]
    public class GameCollection
    {
    }

    /// <summary>
    /// Starts the game as Program.Main does and steps it one frame at a time as the SDL run loop
    /// does (events, one Game frame, work queued for the main thread). Buttons are pressed through
    /// the controller stand-in. The save root is a fresh temporary folder.
    /// Needs a display: DISPLAY, SDL_VIDEO_X11_VISUALID=0x21 on Xvfb and ALSOFT_DRIVERS=null.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public const int FrameLimit = 1500;

        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
        static readonly Type threading = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading");
        static readonly MethodInfo runUIThreadWork = threading.GetMethod("Run", Static);
        static readonly FieldInfo uiThreadId = threading.GetField("_mainThreadId", Static);
        static readonly FieldInfo selectedEntry = typeof(MenuScreen).GetField("selectedEntry", Private);
        static readonly FieldInfo soundSystemState = typeof(SoundEffect).GetField("_systemState", Static);

        readonly object platform;
        readonly MethodInfo pumpEvents;
        readonly VirtualController controller;
        bool started;

        public readonly string SaveRoot;
        public readonly GameStateManagementGame Game;

        /// <summary>
        /// The game asked to exit (Game.Exit ran its Exiting event); no frame runs after it.
        /// </summary>
        public bool Exited { get; private set; }

        public GameHarness()
        {
            // MonoGame takes the first thread that used it as its UI thread; this test's thread
            // drives the game from here on.
            RuntimeHelpers.RunClassConstructor(threading.TypeHandle);
            uiThreadId.SetValue(null, Environment.CurrentManagedThreadId);

            SaveRoot = Path.Combine(Path.GetTempPath(), "jobtests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SAVE_DATA_ROOT", SaveRoot);

            Program.game = Game = new GameStateManagementGame();
            controller = new VirtualController(Game);
            controller.heldKeys = new Keys[0];
            Game.Components.Add(controller);
            Game.InactiveSleepTime = TimeSpan.Zero;
            Game.Exiting += (sender, e) => Exited = true;

            platform = typeof(Game).GetField("Platform", Private).GetValue(Game);
            pumpEvents = platform.GetType().GetMethod("SdlRunLoop", Private);

            Step();
        }

        public string SystemFile
        {
            get { return Path.Combine(SaveRoot, SystemData.DISPLAY_NAME, SystemData.FILE_NAME); }
        }

        public GameScreen Top
        {
            get { return Game.screenManager.GetScreens().LastOrDefault(); }
        }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !Exited; i++)
            {
                // One update and one draw a step, each of one 60th of a second of game time, as
                // on a machine that keeps up.
                if (started)
                {
                    Game.ResetElapsedTime();
                }
                started = true;
                pumpEvents.Invoke(platform, null);
                Game.RunOneFrame();
                runUIThreadWork.Invoke(null, null);
            }
        }

        public void StepUntil(Func<bool> condition, string what, int limit = FrameLimit)
        {
            for (int i = 0; i < limit && !condition(); i++)
            {
                Step();
            }
            Assert.True(condition(), what + " not reached; screens: " + string.Join(", ", Game.screenManager.GetScreens().Select(s => s.GetType().Name + "(" + s.ScreenState + ")")));
        }

        /// <summary>
        /// Steps until a screen of type T, other than the one given, is on top and active.
        /// </summary>
        public T WaitFor<T>(GameScreen other = null) where T : GameScreen
        {
            StepUntil(() => Top is T && Top != other && Top.ScreenState == ScreenState.Active, typeof(T).Name + " on top");
            return (T)Top;
        }

        /// <summary>
        /// Waits for the message box with this text, then answers it with the key.
        /// </summary>
        public void Answer(string message, Keys key)
        {
            StepUntil(() => Top is MessageBoxYesNoScreen || Top is MessageBoxOKScreen ? Message(Top) == message && Top.ScreenState == ScreenState.Active : false, "box \"" + message + "\"");
            Press(key);
        }

        /// <summary>
        /// Holds a controller key for a few frames, then lets go until the pads have seen it.
        /// </summary>
        public void Press(Keys key, int frames = 3)
        {
            controller.heldKeys = new[] { key };
            Step(frames);
            controller.heldKeys = new Keys[0];
            Step(3);
        }

        public static string Message(GameScreen box)
        {
            return (string)box.GetType().GetField("message", Private).GetValue(box);
        }

        public static int Selected(MenuScreen menu)
        {
            return (int)selectedEntry.GetValue(menu);
        }

        /// <summary>
        /// Moves the cursor down until the entry with this text is selected.
        /// </summary>
        public void Select(MenuScreen menu, string text)
        {
            for (int i = 0; i < menu.MenuEntries.Count && menu.MenuEntries[Selected(menu)].Text != text; i++)
            {
                Press(Keys.Down);
            }
            Assert.Equal(text, menu.MenuEntries[Selected(menu)].Text);
        }

        /// <summary>
        /// Waits for the loader thread started at LoadContent, closes the game as its window would
        /// (Exit, then one frame), disposes it and removes the save folder.
        /// </summary>
        public void Dispose()
        {
            GameMain.JoinEndStaticData();
            if (!Exited)
            {
                Game.Exit();
                Game.RunOneFrame();
            }
            Game.Dispose();
            Forget();
            Environment.SetEnvironmentVariable("SAVE_DATA_ROOT", null);
            if (Directory.Exists(SaveRoot))
            {
                Directory.Delete(SaveRoot, true);
            }
        }

        /// <summary>
        /// Leaves the process-wide state as a new process has it, so the next game starts afresh.
        /// </summary>
        void Forget()
        {
            // MonoGame closes OpenAL on Dispose but keeps its state "initialised", so the next game
            // would find no sound device.
            soundSystemState.SetValue(null, Enum.ToObject(soundSystemState.FieldType, 0));

            // The library globals and the static models this game loaded (on its own device).
            foreach (FieldInfo field in typeof(AsLib.AsLib).GetFields())
            {
                if (!field.FieldType.IsValueType)
                {
                    field.SetValue(null, null);
                }
            }
            typeof(GameMain).GetField("readyStaticData", Static).SetValue(null, false);
            typeof(GameMain).GetField("loadStaticDataThread", Static).SetValue(null, null);
            typeof(GameMain).GetField("loadStaticContent", Static).SetValue(null, null);
            GameMain.busyLoadThread = false;
            Program.game = null;

            // The profiles signed in, and the handlers the game hooked to the console's events.
            lock (Gamer.sync)
            {
                Gamer.signedIn.Clear();
            }
            Unhook(typeof(SignedInGamer), "SignedOut");
            Unhook(typeof(NetworkSession), "InviteAccepted");
        }

        void Unhook(Type type, string name)
        {
            FieldInfo field = type.GetField(name, Static);
            Delegate handlers = (Delegate)field.GetValue(null);
            if (handlers != null)
            {
                foreach (Delegate handler in handlers.GetInvocationList())
                {
                    if (handler.Target == Game)
                    {
                        handlers = Delegate.Remove(handlers, handler);
                    }
                }
            }
            field.SetValue(null, handlers);
        }
    }
}
