/*
 * Shows the play menu with three routes, local, player match and system link, each leading through
 * profile sign-in to a fade-out and then a load of the next screen. On load the screen starts
 * music and the P2P sharing update; a chosen route stops that update once sign-in succeeds, calls
 * the wait step when the fade ends, and, if edited courses are pending on a connected storage
 * device, runs an autosave screen before the destination. The trial state is cached at
 * construction and rechecked on every input so that a change rebuilds the menu. Cancelling pushes
 * the mode-select screen.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using DorvaBex.Main.Localization;
using Microsoft.Xna.Framework.Net;

namespace Main
{
    /// <summary>
    /// プレイする画面
    /// </summary>
    class PlayGameScreen : MenuScreen
    {
        /// <summary>
        /// 体験版か否か
        /// </summary>
        bool IsTrialMode { get; set; }

        /// <summary>
        /// Entries are added in a fixed order, so menu position 0 is local, 1 player match and 2
        /// system link.
        /// </summary>
        public PlayGameScreen()
            : base(Strings.PlayGame_Title)
        {
            // Cached so HandleInput can notice a change of trial state after the menu was built.
            IsTrialMode = Guide.IsTrialMode;

            MenuEntry localEntry, xboxLiveEntry, systemLinkEntry;
            if (!Guide.IsTrialMode)
            {
                localEntry = new MenuEntry(Strings.PlayGame_LocalGame);
                xboxLiveEntry = new MenuEntry(Strings.PlayGame_XBOXLive);
                systemLinkEntry = new MenuEntry(Strings.PlayGame_SystemLink);
            }
            else
            {
                localEntry = new MenuEntry(Strings.PlayGame_LocalGame);
                // Only this label differs in trial mode; the entry stays selectable and its
                // handler decides what happens.
                xboxLiveEntry = new MenuEntry(Strings.PlayGame_XBOXLive + "(Lock)");
                systemLinkEntry = new MenuEntry(Strings.PlayGame_SystemLink);
            }
            MenuEntry[] allEntry = { localEntry, xboxLiveEntry, systemLinkEntry };

            localEntry.Selected += LocalGameMenuEntrySelected;
            xboxLiveEntry.Selected += XBOXLiveMenuEntrySelected;
            systemLinkEntry.Selected += SystemLinkMenuEntrySelected;

            foreach (MenuEntry entry in allEntry)
            {
                MenuEntries.Add(entry);
            }

            // Every signed-in profile, not only the one navigating, is shown as being at a menu.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                gamer.Presence.PresenceMode = GamerPresenceMode.AtMenu;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            Program.game.BGM_Play("bgm_system");
            // Each route handler below stops this again once its profile sign-in succeeds.
            Program.game.StartP2PSharingUpdate();
        }

        public override void HandleInput(BraveFen.AsPad[] input)
        {
            // A change since construction, such as buying the full game, replaces this screen with
            // a fresh PlayGameScreen so labels match the new state; returning skips the base input
            // handling for this frame.
            if (IsTrialMode != Guide.IsTrialMode)
            {
                LoadingScreen.Load(ScreenManager, false, null, null,
                    new Game01.BackgroundScreen(), new PlayGameScreen());
                return;
            }
            base.HandleInput(input);
        }

        #region Handle Input

        void LocalGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            ProfileSignInScreen profileScreen = new ProfileSignInScreen(NetworkSessionType.Local);
            // Everything after sign-in happens inside this handler: stop sharing, drop
            // transition-off times so the old screens vanish at once, then fade out.
            profileScreen.ProfileSignedIn += delegate {

                // P2P共有停止
                Program.game.StopP2PSharingUpdate();
                // 終了するのでこんな画面は必要なし
                foreach (var screen in ScreenManager.GetScreens())
                    screen.TransitionOffTime = TimeSpan.Zero;
                // フェードアウトで遷移する
                FadeoutFilterScreen exitScreen = new FadeoutFilterScreen();
                // Runs when the fade finishes. The autosave path needs all three conditions; a
                // positive count means at least one edited course index is pending.
                exitScreen.Exit += delegate(object s, EventArgs ea)
                {
                    // Paired with the StopP2PSharingUpdate call made at sign-in; it runs only
                    // after the fade has ended and before any loading starts.
                    Program.game.StopWaitP2PSharingUpdate();

                    // 未書き込みの保存あり通知を送る画面が必要か?
                    if (Program.game.storageDevice != null &&
                        Program.game.storageDevice.IsConnected &&
                        Program.game.editCourseDataAllUpdateIndex.Count > 0)
                    {
                        // あり
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                            new Game01.EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex,
                                delegate {
                                    // The autosave screen invokes this callback to continue; e is
                                    // captured from the menu selection, so the original player
                                    // index still drives the next screen.
                                    LoadingScreen.Load(ScreenManager, false, null, e.PlayerIndex,
                                        new Game01.BackgroundScreen(),
                                        new JoinPlayerScreen(null));
                                }));
                    }
                    else
                    {
                        // なし
                        LoadingScreen.Load(ScreenManager, false, null, e.PlayerIndex,
                            new Game01.BackgroundScreen(),
                            new JoinPlayerScreen(null));
                    }
                };
                // Added with no controlling player, unlike the sign-in screen, which is bound to
                // e.PlayerIndex.
                ScreenManager.AddScreen(exitScreen, null);
            };
            ScreenManager.AddScreen(profileScreen, e.PlayerIndex);
        }

        void XBOXLiveMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Reads the live Guide state rather than the cached IsTrialMode, so a purchase made
            // before HandleInput rebuilds the menu already unlocks this route.
            if (!Guide.IsTrialMode)
            {
                Program.game.SE_PlayOK();
                ProfileSignInScreen profileScreen = new ProfileSignInScreen(NetworkSessionType.PlayerMatch);
                profileScreen.ProfileSignedIn += delegate {

                    // P2P共有停止
                    Program.game.StopP2PSharingUpdate();
                    // 終了するのでこんな画面は必要なし
                    foreach (var screen in ScreenManager.GetScreens())
                        screen.TransitionOffTime = TimeSpan.Zero;
                    // フェードアウトで遷移する
                    FadeoutFilterScreen exitScreen = new FadeoutFilterScreen();
                    exitScreen.Exit += delegate(object s, EventArgs ea)
                    {
                        Program.game.StopWaitP2PSharingUpdate();

                        // 未書き込みの保存あり通知を送る画面が必要か?
                        if (Program.game.storageDevice != null &&
                            Program.game.storageDevice.IsConnected &&
                            Program.game.editCourseDataAllUpdateIndex.Count > 0)
                        {
                            // あり
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                new Game01.EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex,
                                    delegate {
                                        // Same flow as the local route, but the destination
                                        // creates or finds a player-match session.
                                        LoadingScreen.Load(ScreenManager, false, null, e.PlayerIndex,
                                            new Game01.BackgroundScreen(),
                                            new CreateOrFindSessionScreen(NetworkSessionType.PlayerMatch));
                                    }));
                        }
                        else
                        {
                            // なし
                            LoadingScreen.Load(ScreenManager, false, null, e.PlayerIndex,
                                new Game01.BackgroundScreen(),
                                new CreateOrFindSessionScreen(NetworkSessionType.PlayerMatch));
                        }
                    };
                    ScreenManager.AddScreen(exitScreen, null);
                };
                ScreenManager.AddScreen(profileScreen, e.PlayerIndex);
            }
            else
            {
                // Trial path: offer the marketplace instead of starting an online session.
                Program.game.SE_PlayNG();
                MessageBoxYesNoScreen confirmExitMessageBox = new MessageBoxYesNoScreen(Strings.ConfirmMarketplace,
                    delegate(object sender1, PlayerIndexEventArgs e1)
                    {
                        try
                        {
                            // Uses e.PlayerIndex from the menu selection, not e1 from the
                            // confirmation box.
                            Guide.ShowMarketplace(e.PlayerIndex);
                        }
                        catch
                        {
                            // The bare catch means any exception from ShowMarketplace is reported
                            // with the privilege error box instead of propagating.
                            Program.game.SE_PlayNG();
                            MessageBoxOKScreen messageBox = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                            ScreenManager.AddScreen(messageBox, e.PlayerIndex);
                        }
                    });
                ScreenManager.AddScreen(confirmExitMessageBox, e.PlayerIndex);
            }
        }
        void SystemLinkMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            // Identical to the player-match flow except for the SystemLink session type passed to
            // both the sign-in screen and the session screen.
            ProfileSignInScreen profileScreen = new ProfileSignInScreen(NetworkSessionType.SystemLink);
            profileScreen.ProfileSignedIn += delegate {

                // P2P共有停止
                Program.game.StopP2PSharingUpdate();
                // 終了するのでこんな画面は必要なし
                foreach (var screen in ScreenManager.GetScreens())
                    screen.TransitionOffTime = TimeSpan.Zero;
                // フェードアウトで遷移する
                FadeoutFilterScreen exitScreen = new FadeoutFilterScreen();
                exitScreen.Exit += delegate(object s, EventArgs ea)
                {
                    Program.game.StopWaitP2PSharingUpdate();

                    // 未書き込みの保存あり通知を送る画面が必要か?
                    if (Program.game.storageDevice != null &&
                        Program.game.storageDevice.IsConnected &&
                        Program.game.editCourseDataAllUpdateIndex.Count > 0)
                    {
                        // あり
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                            new Game01.EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex,
                                delegate {
                                    LoadingScreen.Load(ScreenManager, false, null, e.PlayerIndex,
                                        new Game01.BackgroundScreen(),
                                        new CreateOrFindSessionScreen(NetworkSessionType.SystemLink));
                                }));
                    }
                    else
                    {
                        // なし
                        LoadingScreen.Load(ScreenManager, false, null, e.PlayerIndex,
                            new Game01.BackgroundScreen(),
                            new CreateOrFindSessionScreen(NetworkSessionType.SystemLink));
                    }
                };
                ScreenManager.AddScreen(exitScreen, null);
            };
            ScreenManager.AddScreen(profileScreen, e.PlayerIndex);
        }
        #endregion

        #region Handle Input
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            // Clears the highlighted entry, then adds the mode-select screen above this one; this
            // screen is not removed here.
            selectedEntry = -1;
            ScreenManager.AddScreen(new ModeSelectScreen(), playerIndex);
        }
        #endregion
    }
}
