using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using DorvaBex.Main.Localization;

namespace AsLib
{
    /// <summary>
    /// プロフィールのサインインを確かめてから ProfileSignedIn を通知する画面
    /// Local play goes on even without a profile. Network play needs a profile on the controlling
    /// pad, and Xbox LIVE play a Live sign-in with the online-session privilege; otherwise the
    /// sign-in guide is shown once, and closing it without one closes this screen with no event.
    /// </summary>
    public class ProfileSignInScreen : GameScreen
    {
        private NetworkSessionType sessionType;
        private bool haveShownGuide = false;

        public event EventHandler<EventArgs> ProfileSignedIn;

        public ProfileSignInScreen(NetworkSessionType sessionType)
        {
            this.sessionType = sessionType;
            IsPopup = true;
        }

        public override void HandleInput(AsPad[] input)
        {
            if (ValidProfileSignedIn())
            {
                // The handler may replace every screen, so this one is closed afterwards.
                if (ProfileSignedIn != null)
                {
                    ProfileSignedIn(this, EventArgs.Empty);
                }
                ExitScreen();
            }
            else if (Guide.IsVisible)
            {
                // Wait for the guide to close.
            }
            else if (!haveShownGuide)
            {
                Guide.ShowSignIn(1, sessionType == NetworkSessionType.PlayerMatch);
                haveShownGuide = true;
            }
            else
            {
                // The guide closed without a usable profile.
                if (GetGamer() != null)
                {
                    Program.game.SE_PlayNG();
                    ScreenManager.AddScreen(new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null), ControllingPlayer);
                }
                ExitScreen();
            }
        }

        private bool ValidProfileSignedIn()
        {
            if (sessionType == NetworkSessionType.Local)
            {
                return true;
            }

            SignedInGamer gamer = GetGamer();
            if (gamer == null)
            {
                return false;
            }

            if (sessionType == NetworkSessionType.PlayerMatch)
            {
                return gamer.IsSignedInToLive && gamer.Privileges.AllowOnlineSessions;
            }
            return true;
        }

        /// <summary>
        /// The profile signed in on the controlling pad, or null.
        /// </summary>
        private SignedInGamer GetGamer()
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (ControllingPlayer == null || gamer.PlayerIndex == ControllingPlayer.Value)
                {
                    return gamer;
                }
            }
            return null;
        }
    }
}
