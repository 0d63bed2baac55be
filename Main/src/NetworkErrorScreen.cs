using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using DorvaBex.Main.Localization;

namespace Main
{
	/// <summary>
	/// The network error screen prompts the user with an error message in response
	/// to some kind of exception raised while trying to set up a multiplayer session.
	/// </summary>
	class NetworkErrorScreen : MessageBoxOKScreen
	{
        #region Initialization

        /// <summary>
        /// Constructs a network error screen with no event handlers.
        /// </summary>
        public NetworkErrorScreen(Exception exception)
            : base(GetErrorMessage(exception), null)
        {
        }


        /// <summary>
        /// Constructs a network error screen with an ok event handler.
        /// </summary>
        public NetworkErrorScreen(Exception exception, EventHandler<PlayerIndexEventArgs> okEvent)
            : base(GetErrorMessage(exception), okEvent)
        {
        }


        /// <summary>
        /// Convert exception messages to more descriptive message for the user.
        /// </summary>
        static string GetErrorMessage(Exception exception)
        {
            // In trial mode a privilege failure is shown as a trial restriction instead of a
            // missing-privilege message.
            if (exception is GamerPrivilegeException)
            {
                if (Guide.IsTrialMode)
                    return Strings.ErrorTrialMode;
                else
                    return Strings.ErrorGamerPrivilege;
            }

            NetworkSessionJoinException networkJoinException = exception as NetworkSessionJoinException;

            if (networkJoinException != null)
            {
                // Join errors not listed here fall through to the general network checks below.
                switch (networkJoinException.JoinError)
                {
                    case NetworkSessionJoinError.SessionFull:
                        return Strings.ErrorSessionFull;

                    case NetworkSessionJoinError.SessionNotFound:
                        return Strings.ErrorSessionNotFound;

                    case NetworkSessionJoinError.SessionNotJoinable:
                        return Strings.ErrorSessionNotJoinable;
                }
            }

            // Tested before the broader NetworkException check so that the more specific message
            // is the one shown.
            if (exception is NetworkNotAvailableException)
                return Strings.ErrorNetworkNotAvailable;

            if (exception is NetworkException)
                return Strings.ErrorNetwork;

            // A null exception or any non-network exception ends here.
            return Strings.ErrorUnknown;
        }

        #endregion
    }
}
