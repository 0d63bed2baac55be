/*
 * Shows course-selection menus that sit on top of a CourseSelectScreen: an abstract base that
 * handles confirm and cancel, and a screen for one fixed course taken from Map.FixedCourseList.
 * The fixed-course screen shows one entry with the course name and a course length summed from its
 * floor sizes. In time attack mode it binds the X and Y buttons to local and online ranking
 * screens. HandleInput turns pad bits into confirm, ranking, cancel, cursor moves or course
 * switching, and course switching goes through the parent screen. Confirm either closes both
 * screens when the parent has a joinScreen, or fades out, builds a one-player GameDataList for the
 * current gamer, optionally autosaves edited courses, and then loads GameMain.
 */
#region Using Directives
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using BraveFen;
#endregion

using DorvaBex.Main.Localization;

namespace Main.Game01
{
    /// <summary>
    /// Base for course menus shown as popups above a CourseSelectScreen; it finds that parent on
    /// the screen stack each time rather than holding a reference to it.
    /// </summary>
    internal abstract class CourseSelectManuBaseScreen : MenuScreen
    {
        #region Abstract
        /// <summary>
        /// Overrides return a CourseData describing the course this menu represents.
        /// </summary>
        public abstract GameMain.GameDataList.CourseData GetCouse();
        #endregion
        #region Initialization

        public CourseSelectManuBaseScreen()
            : base("")
        {
            // Flag that there is no need for the game to transition
            // off when the pause menu is on top of it.
            IsPopup = true;

            // Zero transition times make the screen appear and vanish at once, so swapping screens
            // when moving between courses shows no fade.
            TransitionOnTime = TimeSpan.FromSeconds(0);
            TransitionOffTime = TimeSpan.FromSeconds(0);

            // Pause menus don't usually include window frame graphics.
            EnableFrame = false;
        }
        #endregion
        protected override void OnOK(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayOK();

            {
                // When joinScreen is set, confirming just closes this menu and its parent, leaving
                // whichever screen is underneath to handle the chosen course.
                CourseSelectScreen parent = GetParentScreen();
                if (parent.joinScreen != null)
                {
                    //invite
                    ExitScreen();
                    parent.ExitScreen();
                }
                else
                {
                    // P2P sharing updates are stopped before the fade begins, so they do not run
                    // while the game is being set up.
                    Program.game.StopP2PSharingUpdate();

                    FadeoutFilterScreen fadeoutFilterScreen = new FadeoutFilterScreen();
                    // The game data is built in the fade screen's Exit handler, so all of this
                    // runs only after the fade-out finishes.
                    fadeoutFilterScreen.Exit += delegate(object sender, EventArgs e)
                    {
                        //ゲームデータ初期化
                        GameMain.GameDataList dataList = new GameMain.GameDataList();
                        dataList.chara = new GameMain.GameDataList.CharacterData[1];
                        dataList.chara[0] = new GameMain.GameDataList.CharacterData();
                        // AvatarDescription作成（if判定内が数分に1回フリーズする）
                        IAsyncResult async = AvatarDescription.BeginGetFromGamer(Program.game.currentGamer, null, null);
                        // Polls every 100 ms with no timeout, blocking this thread until the
                        // avatar description request completes; EndGetFromGamer is only called
                        // after that.
                        while (async.IsCompleted == false)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        dataList.chara[0].AvatarDescription = AvatarDescription.EndGetFromGamer(async).Description;
                        // A random avatar description is stored next to the gamer's own avatar in
                        // the same character entry.
                        dataList.chara[0].AvatarRandomDescription = AvatarDescription.CreateRandom().Description;
                        dataList.chara[0].Gamer = Program.game.currentGamer;
                        dataList.chara[0].GamerProfile = Program.game.currentGamer.GetProfile();
                        // The profile's gamer picture stream is decoded into a texture on the
                        // game's graphics device.
                        dataList.chara[0].GamerIcon = Texture2D.FromStream(Program.game.GraphicsDevice, dataList.chara[0].GamerProfile.GetGamerPicture());
                        dataList.chara[0].GamerTag = Program.game.currentGamer.Gamertag;
                        dataList.chara[0].Com = false;
                        // The course is taken from the parent screen's GetCourseData, not from
                        // this screen's GetCouse.
                        dataList.course = parent.GetCourseData();

                        //他挌ゲーム開始待機画面伝達
                        Program.game.StopWaitP2PSharingUpdate();

                        // The autosave runs only with a connected storage device and at least one
                        // pending edit index; otherwise the game loads directly.
                        if (Program.game.storageDevice != null && Program.game.storageDevice.IsConnected && Program.game.editCourseDataAllUpdateIndex.Count > 0)
                        {
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null, new EditCourseDataAnyAutoSaveScreen(playerIndex, Program.game.editCourseDataAllUpdateIndex,
                            delegate(object p, PlayerIndexEventArgs x)
                            {
                                // Run mode is set and GameMain is loaded inside the autosave
                                // completion callback, so the game starts only after saving
                                // finishes.
                                Program.game.runData.runMode = RunData.RunMode.Game;
                                LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null, new GameMain(null, dataList, null));
                            }));
                        }
                        else
                        {
                            // Same start sequence as the autosave callback, used when there is
                            // nothing to save.
                            Program.game.runData.runMode = RunData.RunMode.Game;
                            LoadingScreen.Load(ScreenManager, true, Strings.Common_Loading, null, new GameMain(null, dataList, null));
                        }
                    };
                    ScreenManager.AddScreen(fadeoutFilterScreen, null);
                }
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();
            // The selection index is cleared to -1 before this screen is dismissed.
            selectedEntry = -1;

            CourseSelectScreen parent = GetParentScreen();
            if(parent.joinScreen != null)
            {
                //invite
                ExitScreen();
                parent.ExitScreen();
            }
            else
            {
                // Without a joinScreen, cancel replaces the screens with a background and the mode
                // select screen, without a loading message.
                LoadingScreen.Load(ScreenManager, false, null,
                    playerIndex,
                    new BackgroundScreen(),
                    new ModeSelectScreen());
            }
        }
        /// <summary>
        /// This screen exits first, and then the parent moves its selection to the following
        /// course.
        /// </summary>
        public void CourseNext()
        {
            ExitScreen();
            GetParentScreen().CourseNext();
        }
        public void CoursePrev()
        {
            ExitScreen();
            GetParentScreen().CoursePrev();
        }
        /// <summary>
        /// Returns the first CourseSelectScreen in the array from GetScreens, or null when the
        /// stack holds none.
        /// </summary>
        protected CourseSelectScreen GetParentScreen()
        {
            CourseSelectScreen rtn = null;
            GameScreen[] screens = ScreenManager.GetScreens();
            for (int i = 0; i < screens.Length; i++)
            {
                if (screens[i] is CourseSelectScreen)
                {
                    rtn = screens[i] as CourseSelectScreen;
                    break;
                }
            }
            return rtn;
        }
    }
    /// <summary>
    /// Menu for one built-in course, picked by its index in Map.FixedCourseList.
    /// </summary>
    class CourseSelectFixedCourseScreen : CourseSelectManuBaseScreen
    {
        #region Initialization
        /// <summary>
        /// Holds the trial state seen at the last check, so HandleInput can tell when
        /// Guide.IsTrialMode changes.
        /// </summary>
        private bool IsTrialMode
        {
            get;
            set;
        }

        /// <summary>
        /// In trial mode only course indices below this value (0 and 1) are playable; the rest show
        /// "(Lock)" and lead to a marketplace prompt.
        /// </summary>
        const int TrialLockNax = 2;

        int courseIndex;
        string totalSizeText;
        public CourseSelectFixedCourseScreen(int course)
        {
            IsTrialMode = Guide.IsTrialMode;
            courseIndex = course;
            // The length is the sum of Map.FloorSize for each floor's type, rounded up; floors of
            // sizes 1.5 and 2.25 give 3.75, shown as "4".
            float totalSize = 0.0f;
            for (int i = 0; i < Map.FixedCourseList[courseIndex].floorList.Length; i++)
            {
                totalSize += Map.FloorSize[Map.FixedCourseList[courseIndex].floorList[i].floorType];
            }
            totalSizeText = ((int)Math.Ceiling(totalSize)).ToString();

            MenuEntry[] entries;
            // The "(Lock)" suffix is chosen with the same trial check that OnOK uses to block
            // starting the course.
            if (!Guide.IsTrialMode || courseIndex < TrialLockNax)
            {
                entries = new MenuEntry[]
                {
                    new MenuEntry("",GetEditCourseData().name)
                };
            }
            else
            {
                entries = new MenuEntry[]
                {
                    new MenuEntry("",GetEditCourseData().name+"(Lock)")
                };
            }

            entries[0].Selected += OnOK;
            entries[0].SubNumMin = "Dummy";
            entries[0].SubNumMax = "Dummy";

            // Key hints are rebuilt from scratch: A and B always, X only in time attack, and Y
            // only in time attack with p2pShare enabled.
            entries[0].keyInfoData.Clear();
            if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.X, Strings.CourseSelect_LocalRanking));
                if (Program.game.systemData.p2pShare == true)
                {
                    entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.Y, Strings.CourseSelect_OnlineRanking));
                }
            }
            entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.A, Strings.Common_Confirm));
            entries[0].keyInfoData.Add(new MenuEntry.KeyInfoData(MenuEntry.KeyInfoData.Buttom.B, Strings.Common_Back));

            // Handlers are attached under the same conditions as the X and Y hints, so each hint
            // shown has a bound action.
            if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                entries[0].SelectedX += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedX);
                if (Program.game.systemData.p2pShare == true)
                {
                    entries[0].SelectedY += new EventHandler<PlayerIndexEventArgs>(MenuEntrySelectedY);
                }
            }
            foreach (MenuEntry entry in entries)
            {
                this.MenuEntries.Add(entry);
            }
        }
        #endregion

        #region MenuEntry

        public override void HandleInput(AsPad[] input)
        {
            // When the trial state changes while the screen is open, the entry's sub text is reset
            // to the plain course name and the new state is saved.
            if (IsTrialMode != Guide.IsTrialMode)
            {
                MenuEntries[0].TextSub = GetEditCourseData().name;
                IsTrialMode = Guide.IsTrialMode;
            }

            // Only the first pad with a matching bit is handled, and within a pad the checks run
            // in a fixed order: confirm, X, Y, cancel, up, down, previous course, next course.
            foreach (AsPad pad in input)
            {
                PlayerIndex playerIndex = pad.index;
                if ((pad.trig & 32u) != 0)
                {
                    OnSelectEntry(selectedEntry, playerIndex);
                    break;
                }
                else if ((pad.trig & 64u) != 0)
                {
                    OnSelectEntryX(selectedEntry, playerIndex);
                    break;
                }
                else if ((pad.trig & 16u) != 0)
                {
                    OnSelectEntryY(selectedEntry, playerIndex);
                    break;
                }
                else if ((pad.trig & 128u) != 0)
                {
                    OnCancel(playerIndex);
                    break;
                }
                else if ((pad.repeat & 1u) != 0)
                {
                    // The cursor wraps around; with the single entry this screen builds, it stays
                    // at 0.
                    selectedEntry--;
                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;
                    Program.game.SE_PlayCursor();
                    break;
                }
                else if ((pad.repeat & 2u) != 0)
                {
                    selectedEntry++;
                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;
                    Program.game.SE_PlayCursor();
                    break;
                }
                else if ((pad.repeat & 4u) != 0)
                {
                    // Left and right use repeat bits, so holding the stick keeps stepping through
                    // courses.
                    CoursePrev();
                    Program.game.SE_PlayCursor();
                    break;
                }
                else if ((pad.repeat & 8u) != 0)
                {
                    CourseNext();
                    Program.game.SE_PlayCursor();
                    break;
                }

            }
        }

        /// <summary>
        /// Closes this menu and its parent, then opens the local ranking whose courseName equals
        /// this course's name, or an empty one when none matches.
        /// </summary>
        void MenuEntrySelectedX(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();
            CourseSelectScreen parentScreen = GetParentScreen();
            ExitScreen();
            parentScreen.ExitScreen();
            int ix = -1;
            for (int i = 0; i < Program.game.systemData.localRanking.Count; i++)
            {
                if (GetEditCourseData().name == Program.game.systemData.localRanking[i].courseName)
                {
                    ix = i;
                    break;
                }
            }
            ScreenManager.AddScreen(new RankingScreen(String.Format(Strings.Ranking_LocalRankingTitle, GetEditCourseData().name), ix >= 0 ? Program.game.systemData.localRanking[ix].ranking : null, -1), e.PlayerIndex);
        }
        /// <summary>
        /// Online ranking needs a Live sign-in with AllowOnlineSessions; otherwise an error box is
        /// shown and both screens stay open.
        /// </summary>
        void MenuEntrySelectedY(object sender, PlayerIndexEventArgs e)
        {
            if (Program.game.currentGamer.IsSignedInToLive == false || Program.game.currentGamer.Privileges.AllowOnlineSessions == false)
            {
                Program.game.SE_PlayNG();
                MessageBoxOKScreen message = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                ScreenManager.AddScreen(message, ControllingPlayer.Value);
            }
            else
            {
                Program.game.SE_PlayOK();
                CourseSelectScreen parentScreen = GetParentScreen();
                ExitScreen();
                parentScreen.ExitScreen();

                // P2P sharing updates are stopped before the online ranking screen opens.
                Program.game.StopP2PSharingUpdate();

                int ix = -1;
                for (int i = 0; i < Program.game.systemData.onlineRanking.Count; i++)
                {
                    if (GetEditCourseData().name == Program.game.systemData.onlineRanking[i].courseName)
                    {
                        ix = i;
                        break;
                    }
                }
                // selectedIx marks the row holding the current gamer's tag so the ranking screen
                // can highlight it, and stays -1 when the gamer has no entry.
                int selectedIx = -1;
                if (ix >= 0)
                {
                    for(int i=0;i< Program.game.systemData.onlineRanking[ix].ranking.Count;i++)
                    {
                        if (Program.game.systemData.onlineRanking[ix].ranking[i].name == Program.game.currentGamer.Gamertag)
                        {
                            selectedIx = i;
                            break;
                        }
                    }
                }
                ScreenManager.AddScreen(new RankingScreen(String.Format(Strings.Ranking_OnlineRankingTitle, GetEditCourseData().name), ix >= 0 ? Program.game.systemData.onlineRanking[ix].ranking : null, selectedIx), e.PlayerIndex);
            }
        }
        protected override void OnOK(PlayerIndex playerIndex)
        {
            CourseSelectScreen parent = GetParentScreen();
            // Unlocked courses go through the base confirm; locked trial courses play the NG sound
            // and offer the marketplace.
            if (Guide.IsTrialMode == false || courseIndex < TrialLockNax)
            {
                base.OnOK(playerIndex);
            }
            else
            {
                Program.game.SE_PlayNG();
                MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.ConfirmMarketplace,
                delegate(object p, PlayerIndexEventArgs x)
                {
                    // If opening the marketplace throws, the error is shown as a privilege message
                    // instead of propagating out of the callback.
                    try
                    {
                        Guide.ShowMarketplace(playerIndex);
                    }
                    catch
                    {
                        Program.game.SE_PlayNG();
                        MessageBoxOKScreen message = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                        ScreenManager.AddScreen(message, playerIndex);
                    }
                });
                ScreenManager.AddScreen(messageBox, playerIndex);
            }
        }
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            CourseSelectScreen parent = GetParentScreen();
            // Cancel falls back to the base behaviour unless all three hold: trial mode, a locked
            // course and a joinScreen; only then is the marketplace offered.
            if (Guide.IsTrialMode == false || courseIndex < TrialLockNax || parent.joinScreen == null)
            {
                base.OnCancel(playerIndex);
            }
            else
            {
                Program.game.SE_PlayNG();
                MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.ConfirmMarketplace,
                delegate(object p, PlayerIndexEventArgs x)
                {
                    try
                    {
                        Guide.ShowMarketplace(playerIndex);
                    }
                    catch
                    {
                        Program.game.SE_PlayNG();
                        MessageBoxOKScreen message = new MessageBoxOKScreen(Strings.ErrorGamerPrivilege, null);
                        ScreenManager.AddScreen(message, playerIndex);
                    }
                });
                ScreenManager.AddScreen(messageBox, playerIndex);
            }
        }
        #endregion

        #region ゲームデータ
        /// <summary>
        /// Builds a CourseData from the fixed course, tagging it FixedListCreate with dataIndex set
        /// to the list index and uniqueKey set to 0.
        /// </summary>
        public override GameMain.GameDataList.CourseData GetCouse()
        {
            GameMain.GameDataList.CourseData rtn = new GameMain.GameDataList.CourseData();
            EditCourseData editCourseData = GetEditCourseData();
            rtn.name = editCourseData.name;
            rtn.dataIndex = courseIndex;
            rtn.uniqueKey = 0;
            rtn.type = Map.CourseType.FixedListCreate;
            // The floors are copied element by element into a new array, so replacing an entry in
            // the result leaves the fixed course list untouched.
            rtn.floorList = new EditCourseData.Floor[editCourseData.floorList.Length];
            for(int i=0;i< editCourseData.floorList.Length;i++)
            {
                rtn.floorList[i] = editCourseData.floorList[i];
            }
            return rtn;
        }
        #endregion
        #region Draw

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // The length label and value are drawn in their own sprite batch after the base menu
            // has been drawn.
            Program.game.spriteBatch.Begin();

            string text1 = Strings.Property_CourseLength;
            SpriteFont font1 = ScreenManager.FontMenu;
            Vector2 fontOrigin1 = ScreenManager.FontMenu.MeasureString(text1) / 2;
            float scale1 = 1.5f;
            Vector2 position1 = new Vector2(Program.game.viewport.Width / 2, 320);
            Color color1 = Color.White * TransitionAlpha;

            // Four white copies offset by one pixel in each direction form an outline, and the
            // orange-red copy drawn over them fills it.
            Program.game.spriteBatch.DrawString(font1, text1, position1 + new Vector2(-1, 0), color1, 0, fontOrigin1, scale1, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font1, text1, position1 + new Vector2(1, 0), color1, 0, fontOrigin1, scale1, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font1, text1, position1 + new Vector2(0, -1), color1, 0, fontOrigin1, scale1, SpriteEffects.None, 0);
            Program.game.spriteBatch.DrawString(font1, text1, position1 + new Vector2(0, 1), color1, 0, fontOrigin1, scale1, SpriteEffects.None, 0);

            Program.game.spriteBatch.DrawString(font1, text1, position1, Color.OrangeRed * TransitionAlpha, 0, fontOrigin1, scale1, SpriteEffects.None, 0);



            string text2 = totalSizeText;
            SpriteFont font2 = ScreenManager.FontMenu;
            // Centering on half the measured size keeps the number centred on the screen's middle
            // at y = 360, below the label at y = 320.
            Vector2 fontOrigin2 = ScreenManager.FontMenu.MeasureString(text2) / 2;
            float scale2 = 1.0f;
            Vector2 position2 = new Vector2(Program.game.viewport.Width / 2, 360);
            Color color2 = Color.WhiteSmoke * TransitionAlpha;

            Program.game.spriteBatch.DrawString(font2, text2, position2, color2, 0, fontOrigin2, scale2, SpriteEffects.None, 0);


            Program.game.spriteBatch.End();
        }
        #endregion
        /// <summary>
        /// Indexes Map.FixedCourseList with the index passed to the constructor; every name, floor
        /// list and ranking lookup on this screen goes through this method.
        /// </summary>
        public EditCourseData GetEditCourseData()
        {
            return Map.FixedCourseList[courseIndex];
        }
    }
}
