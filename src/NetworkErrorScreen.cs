/*
 * Turns a network-related exception into a localized message and shows it in an OK message box;
 * both constructors pass that text to MessageBoxOKScreen, and the second also passes a handler for
 * the OK press. GetErrorMessage tests the exception from the most specific type to the most
 * general and falls back to the unknown-error text, so any exception, null included, yields some
 * message.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using AsLib;
using Localization = DorvaBex.Main.Localization;
#endregion

namespace Main
{
    /// <summary>
    /// ネットワーク関連のエラー画面
    /// </summary>
    internal class NetworkErrorScreen : MessageBoxOKScreen
    {
        public NetworkErrorScreen(Exception exception)
            : base(GetErrorMessage(exception), null)
        {
        }

        public NetworkErrorScreen(Exception exception, EventHandler<PlayerIndexEventArgs> okEvent)
            : base(GetErrorMessage(exception), okEvent)
        {
        }

        private static string GetErrorMessage(Exception exception)
        {
            // ChooseGamers throws this when no signed-in profile matches, so a missing profile
            // ends up here; trial mode gets its own text.
            if (exception is GamerPrivilegeException)
            {
                if (Guide.IsTrialMode)
                {
                    return Localization.Strings.ErrorTrialMode;
                }
                else
                {
                    return Localization.Strings.ErrorGamerPrivilege;
                }
            }

            // Check for various network exceptions.
            NetworkSessionJoinException joinException = exception as NetworkSessionJoinException;
            if (joinException != null)
            {
                // Join errors other than these three leave the switch and go on to the type checks
                // below.
                switch (joinException.JoinError)
                {
                    case NetworkSessionJoinError.SessionFull:
                        return Localization.Strings.ErrorSessionFull;
                    case NetworkSessionJoinError.SessionNotFound:
                        return Localization.Strings.ErrorSessionNotFound;
                    case NetworkSessionJoinError.SessionNotJoinable:
                        return Localization.Strings.ErrorSessionNotJoinable;
                }
            }

            // In XNA this type derives from NetworkException, so it must be tested first or the
            // later check would give the less precise text.
            if (exception is NetworkNotAvailableException)
            {
                return Localization.Strings.ErrorNetworkNotAvailable;
            }

            if (exception is NetworkException)
            {
                return Localization.Strings.ErrorNetwork;
            }

            // Fall back on a generic error message.
            return Localization.Strings.ErrorUnknown;
        }
    }
}
