// Stand-in for XNA 4.0 Microsoft.Xna.Framework.GamerServices.Guide (the Xbox 360 Guide: sign-in,
// on-screen keyboard, marketplace and trial licence). The title is never bought here: IsTrialMode
// stays true unless a test sets it.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static KeyboardInput keyboard;

        public static bool IsTrialMode { get; internal set; } = true;

        public static bool IsVisible
        {
            get { return keyboard != null; }
        }

        /// <summary>
        /// Signs in a local profile on every connected pad that has none, named after the user.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (onlineOnly)
            {
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex playerIndex = (PlayerIndex)i;
                if (!GamePad.GetState(playerIndex).IsConnected)
                {
                    continue;
                }
                bool found = false;
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == playerIndex)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    string name = Environment.UserName;
                    SignedInGamer.SignIn(i == 0 ? name : name + (i + 1), playerIndex);
                }
            }
        }

        /// <summary>
        /// Nothing can be bought here.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// There are no friends to invite here.
        /// </summary>
        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }

        /// <summary>
        /// There is no gamer card to show here.
        /// </summary>
        public static void ShowGamerCard(PlayerIndex player, Gamer gamer)
        {
        }

        /// <summary>
        /// Takes the text typed into the game window, starting from defaultText; Enter completes
        /// with the text, Escape cancels.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            if (keyboard != null)
            {
                throw new InvalidOperationException("The Guide is already visible.");
            }
            keyboard = new KeyboardInput(defaultText, callback, state);
            Program.game.Window.TextInput += keyboard.OnTextInput;
            return keyboard;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((KeyboardInput)result).Text;
        }

        class KeyboardInput : IAsyncResult
        {
            readonly StringBuilder text;
            readonly AsyncCallback callback;
            string result;
            bool completed;

            public KeyboardInput(string defaultText, AsyncCallback callback, object state)
            {
                text = new StringBuilder(defaultText ?? "");
                this.callback = callback;
                AsyncState = state;
            }

            public string Text { get { return result; } }
            public object AsyncState { get; private set; }
            public System.Threading.WaitHandle AsyncWaitHandle { get { return new System.Threading.ManualResetEvent(completed); } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return completed; } }

            public void OnTextInput(object sender, TextInputEventArgs e)
            {
                if (e.Key == Keys.Enter || e.Character == '\r')
                {
                    Complete(text.ToString());
                }
                else if (e.Key == Keys.Escape || e.Character == '\u001b')
                {
                    Complete(null);
                }
                else if (e.Key == Keys.Back || e.Character == '\b')
                {
                    if (text.Length > 0)
                    {
                        text.Length--;
                    }
                }
                else if (!char.IsControl(e.Character))
                {
                    text.Append(e.Character);
                }
            }

            void Complete(string value)
            {
                Program.game.Window.TextInput -= OnTextInput;
                result = value;
                completed = true;
                keyboard = null;
                if (callback != null)
                {
                    callback(this);
                }
            }
        }
    }
}
