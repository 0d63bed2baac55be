/*
 * Builds and runs the game's main menu, whose entries send the player to play, course editing,
 * course sharing, a tutorial, options, credits, more games and exit, plus a full-game purchase
 * entry in trial mode. The constructor turns off peer-to-peer course sharing when the gamer can't
 * use it, builds the entry list and wires each handler to its entry by position, then restores the
 * highlight from a static field that outlives each menu instance. Most handlers stop background
 * sharing, clear the screens through a fade, save any pending course edits and only then load the
 * target screen. HandleInput rebuilds the whole menu when the trial state changes while it is
 * shown.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using BraveFen;
using DorvaBex.Main.Localization;

namespace Main.Game01
{
    /// <summary>
    /// MainMenuScreen
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Text of the last highlighted entry, shared by every instance so a new main menu can
        /// highlight the same entry again. It is matched by text rather than index because the two
        /// entry layouts differ in length after Credits.
        /// </summary>
        static string selectedEntrySave = null;
        /// <summary>
        /// Trial state as it was when this menu was built; HandleInput compares it with the live
        /// Guide value to detect a purchase or other change.
        /// </summary>
        bool IsTrialMode { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public MainMenuScreen() : base(Strings.MainMenu_Title)
        {
            // p2p-communication
            if (Guide.IsTrialMode || Program.game.currentGamer == null || !Program.game.currentGamer.IsSignedInToLive || !Program.game.currentGamer.Privileges.AllowOnlineSessions || !Program.game.currentGamer.Privileges.AllowTradeContent)
            {
                // Sharing is only ever switched off here, never on: a trial copy, no current
                // gamer, no Live sign-in, or a missing online-session or trade-content privilege
                // each disables it.
                Program.game.systemData.p2pShare = false;
            }

            // Snapshot taken before the entries are built, so it matches the layout chosen below.
            IsTrialMode = Guide.IsTrialMode;

            // Create our menu entries.
            MenuEntry[] entryList;

            // The trial layout has nine entries, with Unlock Full Game inserted just before Exit;
            // the full layout has eight.
            if (!Guide.IsTrialMode)
            {
                entryList = new MenuEntry[]
                {
                    new MenuEntry(Strings.MainMenu_PlayGame),
                    new MenuEntry(Strings.MainMenu_CourseEdit),
                    new MenuEntry(Strings.MainMenu_CourseSharing),
                    new MenuEntry(Strings.MainMenu_HowToPlay),
                    new MenuEntry(Strings.MainMenu_Options),
                    new MenuEntry(Strings.MainMenu_Credits),
                    new MenuEntry(Strings.MainMenu_MoreGames),
                    new MenuEntry(Strings.MainMenu_Exit)
                };
            }
            else
            {
                entryList = new MenuEntry[]
                {
                    new MenuEntry(Strings.MainMenu_PlayGame),
                    new MenuEntry(Strings.MainMenu_CourseEdit),
                    new MenuEntry(Strings.MainMenu_CourseSharing),
                    new MenuEntry(Strings.MainMenu_HowToPlay),
                    new MenuEntry(Strings.MainMenu_Options),
                    new MenuEntry(Strings.MainMenu_Credits),
                    new MenuEntry(Strings.MainMenu_MoreGames),
                    new MenuEntry(Strings.MainMenu_UnlockFullGame),
                    new MenuEntry(Strings.MainMenu_Exit)
                };
            }

            // Handlers are attached by running index, so the order here must match the order of
            // the entry arrays above; adding an entry to one array without the same slot here
            // shifts every later handler onto the wrong entry.
            if (!Guide.IsTrialMode)
            {
                int i = 0;
                entryList[i++].Selected += PlayGameMenuEntrySelected;
                entryList[i++].Selected += CourseEditMenuEntrySelected;
                entryList[i++].Selected += CourseSharingMenuEntrySelected;
                entryList[i++].Selected += HowToPlayMenuEntrySelected;
                entryList[i++].Selected += OptionsMenuEntrySelected;
                entryList[i++].Selected += CreditsMenuEntrySelected;
                entryList[i++].Selected += MoreGamesMenuEntrySelected;
                entryList[i++].Selected += ExitMenuEntrySelected;
            }
            else
            {
                int i = 0;
                entryList[i++].Selected += PlayGameMenuEntrySelected;
                entryList[i++].Selected += CourseEditMenuEntrySelected;
                entryList[i++].Selected += CourseSharingMenuEntrySelected;
                entryList[i++].Selected += HowToPlayMenuEntrySelected;
                entryList[i++].Selected += OptionsMenuEntrySelected;
                entryList[i++].Selected += CreditsMenuEntrySelected;
                entryList[i++].Selected += MoreGamesMenuEntrySelected;
                entryList[i++].Selected += UnlockFullGameMenuEntrySelected;
                entryList[i++].Selected += ExitMenuEntrySelected;
            }

            // MenuEntries is filled in array order, so its indices match the handler order set up
            // above.
            foreach (MenuEntry entry in entryList)
                MenuEntries.Add(entry);
            
            // Every signed-in gamer's presence is set to the menu state, not only the current
            // gamer.
            foreach (SignedInGamer sig in Gamer.SignedInGamers)
            {
                sig.Presence.PresenceMode = GamerPresenceMode.AtMenu;
            }

            // The first entry whose text equals the saved text becomes selected. Example: Exit is
            // at index 7 in the full layout and 8 in the trial one; after a purchase the rebuilt
            // menu still finds Exit by its text. If the saved text is null or matches nothing,
            // selectedEntry keeps the value the base class gave it.
            for (int n = 0; n < MenuEntries.Count; n++)
            {
                if (MenuEntries[n].Text == selectedEntrySave)
                {
                    selectedEntry = n;
                    break;
                }
            }
        }

        /// <summary>
        /// リソース読み込み
        /// </summary>
        public override void LoadContent()
        {
            // Base content is loaded first; the menu music then starts and background sharing
            // resumes each time this screen loads, balancing the stop calls made by handlers that
            // leave it.
            base.LoadContent();

            // BGMの再生開始
            Program.game.BGM_Play("bgm_system");
            
            // バックグラウンドP2P通信開始
            Program.game.StartP2PSharingUpdate();
        }

        /// <summary>
        /// 操作受付
        /// </summary>
        public override void HandleInput(AsPad[] input)
        {
            // Saved before base input runs, so it holds the entry that was highlighted at the
            // start of this frame; a move made this frame is stored on the next call.
            selectedEntrySave = MenuEntries[selectedEntry].Text;
            // When the trial state no longer matches the snapshot, the menu is reloaded with a
            // fresh background so the entry layout and handlers match the new state.
            if (IsTrialMode != Guide.IsTrialMode)
            {
                // Base input is skipped on this frame, so no selection is acted on against the
                // outdated layout.
                LoadingScreen.Load(ScreenManager, false, null, null, new GameScreen[] { new BackgroundScreen(), new MainMenuScreen() });
            }
            else
            {
                base.HandleInput(input);
            }
        }
        
        /// <summary>
        /// PlayGame
        /// </summary>
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {

            // The first selection only shows a warning and sets the flag, so the player must
            // choose Play Game again to move on; HowToPlay also sets the flag and skips this
            // warning.
            if (Program.game.systemData.playGameDone)
            {
                Program.game.SE_PlayOK();
                // Pending course edits are saved before leaving, but only when a connected storage
                // device exists and the update index holds at least one entry; otherwise the next
                // screen loads at once.
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
                {
                    // The save screen gets a callback that loads the mode select screen only after
                    // saving ends, so the two loads run one after the other.
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                        new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, (s, o) =>
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null,
                                    new BackgroundScreen(), new ModeSelectScreen());
                            }
                        ));
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                        new BackgroundScreen(), new ModeSelectScreen());
                }
            }
            else
            {
                // 初回
                Program.game.SE_PlayNG();
                MessageBoxOKScreen messageBox = new MessageBoxOKScreen(Strings.MainMenu_FirstPlayWarrning, null);
                ScreenManager.AddScreen(messageBox, e.PlayerIndex);
                Program.game.systemData.playGameDone = true;
            }

        }
        
        /// <summary>
        /// CourseEdit
        /// </summary>
        void CourseEditMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Course editing needs a connected storage device; without one the player hears the NG
            // sound and sees an error message, and nothing else changes.
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
            {
                Program.game.SE_PlayOK();
                // Sharing is stopped before leaving, and every screen's transition-off time is set
                // to zero so the current screens vanish at once and the fade screen provides the
                // only visible change.
                Program.game.StopP2PSharingUpdate();
                foreach (GameScreen screen in ScreenManager.GetScreens())
                    screen.TransitionOffTime = TimeSpan.Zero;

                FadeoutFilterScreen fadeoutFilterScreen = new FadeoutFilterScreen();
                // Runs when the fade screen ends; the load of the next screen waits until then.
                fadeoutFilterScreen.Exit += delegate
                {
                    // Called before any save or load, after the stop request made when the fade
                    // began.
                    Program.game.StopWaitP2PSharingUpdate();
                    // Storage is tested again here, since its state at the end of the fade may
                    // differ from the check made when the entry was chosen.
                    if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
                    {
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                            new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, (s,o) =>
                                {
                                    LoadingScreen.Load(ScreenManager, false, null, null,
                                        new BackgroundScreen(), new CourseEditScreen());
                                }
                            ));
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null,
                            new BackgroundScreen(), new CourseEditScreen());
                    }
                };
                ScreenManager.AddScreen(fadeoutFilterScreen, null);
            }
            else
            {
                // 失敗
                Program.game.SE_PlayNG();
                MessageBoxOKScreen messageBox = new MessageBoxOKScreen(Strings.MainMenu_CourseEditError, null);
                ScreenManager.AddScreen(messageBox, e.PlayerIndex);
            }
        }
        
        /// <summary>
        /// CourseSharing
        /// </summary>
        void CourseSharingMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Same flow as course editing, with the same storage requirement and error text, but
            // it ends on the shared course screen.
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
            {
                Program.game.SE_PlayOK();
                Program.game.StopP2PSharingUpdate();
                foreach (GameScreen screen in ScreenManager.GetScreens())
                    screen.TransitionOffTime = TimeSpan.Zero;

                // The fade's Exit handler below performs the save and the load.
                FadeoutFilterScreen fadeoutFilterScreen = new FadeoutFilterScreen();
                fadeoutFilterScreen.Exit += delegate
                {
                    Program.game.StopWaitP2PSharingUpdate();
                    if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
                    {
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                            new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, (s, o) =>
                            {
                                LoadingScreen.Load(ScreenManager, false, null, null,
                                    new BackgroundScreen(), new SharedCourseScreen());
                            }
                            ));
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, false, null, null,
                            new BackgroundScreen(), new SharedCourseScreen());
                    }
                };
                ScreenManager.AddScreen(fadeoutFilterScreen, null);
            }
            else
            {
                // 失敗
                Program.game.SE_PlayNG();
                MessageBoxOKScreen messageBox = new MessageBoxOKScreen(Strings.MainMenu_CourseEditError, null);
                ScreenManager.AddScreen(messageBox, e.PlayerIndex);
            }
        }
        
        /// <summary>
        /// Options
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Unlike course editing, Options does not require a storage device; saving is only
            // attempted if one is present.
            Program.game.SE_PlayOK();
            Program.game.StopP2PSharingUpdate();
            foreach (GameScreen screen in ScreenManager.GetScreens())
                screen.TransitionOffTime = TimeSpan.Zero;

            // On fade exit, pending edits are saved when possible and then the options menu loads.
            FadeoutFilterScreen fadeoutFilterScreen = new FadeoutFilterScreen();
            fadeoutFilterScreen.Exit += delegate
            {
                Program.game.StopWaitP2PSharingUpdate();
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
                {
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                        new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, (s, o) =>
                        {
                            LoadingScreen.Load(ScreenManager, false, null, null,
                                new BackgroundScreen(), new OptionsMenuScreen());
                        }
                        ));
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, null,
                        new BackgroundScreen(), new OptionsMenuScreen());
                }
            };
            ScreenManager.AddScreen(fadeoutFilterScreen, null);
        }

        /// <summary>
        /// HowToPlay
        /// </summary>
        void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Seeing the tutorial counts as having played, so Play Game later skips its first-play
            // warning.
            Program.game.SE_PlayOK();
            Program.game.systemData.playGameDone = true;
            Program.game.StopP2PSharingUpdate();
            foreach (GameScreen screen in ScreenManager.GetScreens())
                screen.TransitionOffTime = TimeSpan.Zero;

            FadeoutFilterScreen fadeoutFilterScreen = new FadeoutFilterScreen();
            fadeoutFilterScreen.Exit += delegate
            {

                // データ作成
                GameMain.GameDataList gameDataList = new GameMain.GameDataList();

                // Four computer players, each with a random avatar and a tag from its one-based
                // position: index 0 gives COM1, index 3 gives COM4.
                gameDataList.chara = new GameMain.GameDataList.CharacterData[4];
                for (int i = 0; i < gameDataList.chara.Length; i++)
                {
                    gameDataList.chara[i] = new GameMain.GameDataList.CharacterData();
                    gameDataList.chara[i].AvatarDescription = Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom().Description;
                    gameDataList.chara[i].GamerTag = string.Format("COM{0}", i + 1);
                    gameDataList.chara[i].Com = true;
                }

                gameDataList.course = new GameMain.GameDataList.CourseData();
                gameDataList.course.type = Map.CourseType.CourseListCreate;
                // Eight floors, each set to floor type 0; elements are written in place without
                // being constructed, which works because Floor is used as a value type here.
                gameDataList.course.floorList = new EditCourseData.Floor[8];
                
                for (int i = 0; i < gameDataList.course.floorList.Length; i++)
                {
                    gameDataList.course.floorList[i].floorType = 0;
                }

                // ロード開始
                Program.game.StopWaitP2PSharingUpdate();
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
                {
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                        new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, (s, o) =>
                        {
                            // The run modes are set inside the callback, so they take effect only
                            // after saving ends and just before the game screen loads.
                            Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                            Program.game.runData.runMode = RunData.RunMode.HowToPlay;
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null,
                                new GameMain(null, gameDataList, null));
                        }
                        ));
                }
                else
                {
                    // Same setup as the save path, used when there is nothing to save or no
                    // connected device.
                    Program.game.runData.gameMode = RunData.GameMode.ScoreAttack;
                    Program.game.runData.runMode = RunData.RunMode.HowToPlay;
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null,
                        new GameMain(null, gameDataList, null));
                }


            };
            ScreenManager.AddScreen(fadeoutFilterScreen, null);
        }

        /// <summary>
        /// Credits
        /// </summary>
        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Credits does not stop sharing or fade out; it only saves pending edits when possible
            // before loading the credits menu.
            Program.game.SE_PlayOK();
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
            {
                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                    new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, (s, o) =>
                        {
                            LoadingScreen.Load(ScreenManager, false, null, null,
                                new BackgroundScreen(), new CreditsMenuScreen());
                        }
                    ));
            }
            else
            {
                LoadingScreen.Load(ScreenManager, false, null, null,
                    new BackgroundScreen(), new CreditsMenuScreen());
            }
        }
        
        /// <summary>
        /// MoreGames
        /// </summary>
        void MoreGamesMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Same flow as Credits, ending on the more games menu.
            Program.game.SE_PlayOK();
            if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
            {
                LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                    new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, (s, o) =>
                        {
                            LoadingScreen.Load(ScreenManager, false, null, null,
                                new BackgroundScreen(), new MoreGamesMenuScreen());
                        }
                    ));
            }
            else
            {
                LoadingScreen.Load(ScreenManager, false, null, null,
                    new BackgroundScreen(), new MoreGamesMenuScreen());
            }
        }

        /// <summary>
        /// UnlockFullGame
        /// </summary>
        void UnlockFullGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Opens the marketplace for the player who chose the entry; after a purchase
            // HandleInput sees the trial state change and rebuilds the menu.
            try
            {
                Guide.ShowMarketplace(e.PlayerIndex);
            }
            catch
            {
                // 失敗
                Program.game.SE_PlayNG();
                MessageBoxOKScreen messageBox = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                ScreenManager.AddScreen(messageBox, e.PlayerIndex);
            }
        }
        
        /// <summary>
        /// Exit
        /// </summary>
        void ExitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Exit asks for confirmation first; the delegate runs only when the player answers
            // yes.
            Program.game.SE_PlayOK();
            ScreenManager.AddScreen(new MessageBoxYesNoScreen(Strings.MainMenu_ExitQ, delegate
            {
                Program.game.SE_PlayOK();
                // With a connected device, system data is saved first, then pending course edits,
                // then the game exits; without one it exits with no saving.
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                        new SystemDataAutoSaveScreen(e.PlayerIndex, delegate
                            {
                                // Checked again after system data is saved, so course edits are
                                // saved only if the device is still connected and edits are
                                // pending.
                                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
                                {
                                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                        new EditCourseDataAnyAutoSaveScreen(e.PlayerIndex, Program.game.editCourseDataAllUpdateIndex, (s, o) =>
                                            {
                                                ScreenManager.Game.Exit();
                                            }
                                        ));
                                }
                                else
                                {
                                    ScreenManager.Game.Exit();
                                }
                            }
                        ));
                }
                else
                {
                    ScreenManager.Game.Exit();
                }
            }),
            e.PlayerIndex);
        }
        
        /// <summary>
        /// Cancel
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Cancel leaves the main menu for the press-start screen through the same fade, saving
            // system data and then pending course edits on the way.
            Program.game.SE_PlayCancel();

            // Setting the index to -1 leaves no entry highlighted for the rest of this screen's
            // life.
            selectedEntry = -1;
            // Sharing is stopped here and the screens cleared at once, as in the other handlers
            // that fade out.
            Program.game.StopP2PSharingUpdate();
            foreach (GameScreen screen in ScreenManager.GetScreens())
                screen.TransitionOffTime = TimeSpan.Zero;

            FadeoutFilterScreen fadeoutFilterScreen = new FadeoutFilterScreen();
            fadeoutFilterScreen.Exit += delegate
            {
                Program.game.StopWaitP2PSharingUpdate();
                // Storage is checked when the fade ends; with no connected device the press-start
                // screen loads without saving anything.
                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected)
                {
                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                        new SystemDataAutoSaveScreen(playerIndex, delegate
                            {
                                // Course edits are saved after system data, only when the device
                                // is still connected and edits are pending.
                                if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
                                {
                                    LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                                        new EditCourseDataAnyAutoSaveScreen(playerIndex, Program.game.editCourseDataAllUpdateIndex, (s, o) =>
                                            {
                                                // Unlike the other loads in this class, these pass
                                                // the cancelling player's index instead of null.
                                                LoadingScreen.Load(ScreenManager, false, null, playerIndex, new BackgroundScreen(), new PressStartScreen());
                                            }
                                        ));
                                }
                                else
                                {
                                    LoadingScreen.Load(ScreenManager, false, null, playerIndex, new BackgroundScreen(), new PressStartScreen());
                                }
                            }
                        ));
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, null, playerIndex, new BackgroundScreen(), new PressStartScreen());
                }
            };
            // The fade screen is added with no controlling player, and its Exit handler starts the
            // save and load chain.
            ScreenManager.AddScreen(fadeoutFilterScreen, null);
        }
    }
}
