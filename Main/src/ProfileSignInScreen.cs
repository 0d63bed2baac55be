#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using BraveFen;
#endregion

namespace Main
{
    /// <summary>
    /// A specialized menu, informing the user that to join an online
    /// session, they must first sign into a Live profile.
    /// </summary>
    class ProfileSignInScreen : GameScreen
    {
        #region Fields

        NetworkSessionType sessionType;
        bool haveShownGuide;
        bool haveShownMarketplace;

        #endregion

        #region Events


        /// <summary>
        /// Event raised when the user has selected an appropriate profile
        /// to sign into.
        /// </summary>
        public event EventHandler<EventArgs> ProfileSignedIn;


        #endregion

        #region Initialization


        /// <summary>
        /// Constructs the profile sign in screen.
        /// </summary>
        public ProfileSignInScreen(NetworkSessionType sessionType)
        {
            this.sessionType = sessionType;

            IsPopup = true;
        }


        #endregion

        #region Handle Input

        /// <summary>
        /// Updates the state of the profile sign in screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // If there is a valid profile present, we can continue.
            if (ValidProfileSignedIn())
            {
                // Listeners are told before the screen starts exiting.
                if (ProfileSignedIn != null)
                    ProfileSignedIn(this, EventArgs.Empty);

                ExitScreen();
            }
            else
            {
                // Waits until this screen has focus and no guide is open, since the steps below
                // add screens or open the guide.
                if (IsActive && !Guide.IsVisible)
                {
                    // In trial mode for an online session, a signed-in gamer is offered the
                    // marketplace once. Returning skips the sign-in prompt this frame. Because
                    // haveShownMarketplace stays set, the next active update exits instead of
                    // prompting.
                    if (Guide.IsTrialMode && NetworkSessionComponent.IsOnlineSessionType(sessionType))
                    {
                        // Start from XBL dash to get a gamer tag on trial mode
                        if ((Gamer.SignedInGamers[ControllingPlayer.Value] != null) && (!haveShownMarketplace))
                        {
                            ShowMarketplace();
                            haveShownMarketplace = true;
                            return;
                        }
                    }
                    // Ask the user to sign in.
                    if (!haveShownGuide && !haveShownMarketplace)
                    {
                        // The flag is set before the box is added so the prompt appears only once.
                        // After the box closes, the next active update takes the exit branch.
                        haveShownGuide = true;

                        string message = DorvaBex.Main.Localization.Strings.ErrorGamerPrivilege;

                        MessageBoxOKScreen inner = new MessageBoxOKScreen(message, delegate(object sender, PlayerIndexEventArgs e)
                        {
                            Program.game.SE_PlayOK();
                            ExitScreen();
                        });

                        ScreenManager.AddScreen(inner, ControllingPlayer.Value);
                    }
                    else
                    {
                        // Exit the screen.
                        ExitScreen();
                    }
                }
            }
        }

        /// <summary>
        /// A profile can only be valid if the person is signed in, has access
        /// to Live if they're trying to play an online game, etc.
        /// </summary>
        bool ValidProfileSignedIn()
        {
            // ControllingPlayer must be set; reading Value on a null player throws
            // InvalidOperationException.
            SignedInGamer gamer = Gamer.SignedInGamers[ControllingPlayer.Value];

            if (gamer == null)
                return false;

            // Offline session types need only a signed-in profile.
            if (NetworkSessionComponent.IsOnlineSessionType(sessionType))
            {
                if (!gamer.IsSignedInToLive)
                    return false;

                if (!gamer.Privileges.AllowOnlineSessions)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Asks whether to open the marketplace and opens it when confirmed.
        /// </summary>
        void ShowMarketplace()
        {
            MessageBoxYesNoScreen inner = new MessageBoxYesNoScreen(DorvaBex.Main.Localization.Strings.ConfirmMarketplace, delegate(object sender, PlayerIndexEventArgs e)
            {
                // Any exception from Guide.ShowMarketplace is caught. The player hears the error
                // sound and sees the privilege message instead.
                try
                {
                    Guide.ShowMarketplace(ControllingPlayer.Value);
                }
                catch
                {
                    Program.game.SE_PlayNG();
                    MessageBoxOKScreen screen = new MessageBoxOKScreen(DorvaBex.Main.Localization.Strings.ErrorGamerPrivilege, null);
                    ScreenManager.AddScreen(screen, ControllingPlayer.Value);
                }
            });

            ScreenManager.AddScreen(inner, ControllingPlayer);

          
        }

        #endregion
    }
}
