/*
 * Builds the in-game pause menus and the controller-binding screen that both the options menu and
 * the pause menu open. PauseMenuScreen picks its entries from the game mode and from whether there
 * is a network session and this machine hosts it. It pauses background music while it is loaded.
 * Its Button Config entry swaps it for PauseButtonConfigScreen, which reuses
 * OptionsButtonConfigScreen's editing and drawing but rebuilds a pause menu for the same session
 * when cancelled. OptionsButtonConfigScreen writes straight into the controlling player's entry in
 * the shared key configuration, so each change takes effect at once. EditPauseMenu is the stage
 * editor's pause menu and can copy the edited floors into a course record before saving it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using BraveFen;
using DorvaBex.Main.Localization;

namespace Main.Game01
{
    /// <summary>
    /// Pauseメニュー画面
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        /// <summary>
        /// Session the menu was opened for, or null in an offline game; it is passed on so the
        /// button-config screen can rebuild this menu later.
        /// </summary>
        NetworkSession networkSession;

        /// <summary> コンストラクタ </summary>
        public PauseMenuScreen(NetworkSession networkSession) : base(Strings.PauseMenu_Title)
        {
            // ネットワークセッションを取っておく
            this.networkSession = networkSession;

            // エントリーを生成し順に追加する
            MenuEntry entry = new MenuEntry(Strings.PauseMenu_ResumeGame);
            // Entry order sets each item's position: Resume is always first, Retry is second only
            // in time-attack mode, then Button Config, then the session-dependent items.
            entry.Selected += new EventHandler<PlayerIndexEventArgs>(ResumeGameMenuEntrySelected);
            MenuEntries.Add(entry);
            if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                entry = new MenuEntry(Strings.PauseMenu_RetryGame);
                entry.Selected += new EventHandler<PlayerIndexEventArgs>(RetryGameMenuEntrySelected);
                MenuEntries.Add(entry);
            }
            entry = new MenuEntry(Strings.PauseMenu_ButtonConfig);
            entry.Selected += new EventHandler<PlayerIndexEventArgs>(ButtonConfigMenuEntrySelected);
            MenuEntries.Add(entry);
            // With no session the last item quits to the title; a host gets Return to Lobby and
            // End Session, a client only Leave Session, and both session-ending items use the same
            // leave handler.
            if (networkSession == null)
            {
                entry = new MenuEntry(Strings.PauseMenu_QuitGame);
                entry.Selected += new EventHandler<PlayerIndexEventArgs>(QuitGameMenuEntrySelected);
                MenuEntries.Add(entry);
            }
            else
            {
                if (networkSession.IsHost == true)
                {
                    entry = new MenuEntry(Strings.PauseMenu_ReturnToLobby);
                    entry.Selected += new EventHandler<PlayerIndexEventArgs>(ReturnToLobbyMenuEntrySelected);
                    MenuEntries.Add(entry);
                    entry = new MenuEntry(Strings.PauseMenu_EndSession);
                    entry.Selected += new EventHandler<PlayerIndexEventArgs>(LeaveSessionMenuEntrySelected);
                    MenuEntries.Add(entry);
                }
                else
                {
                    entry = new MenuEntry(Strings.PauseMenu_LeaveSession);
                    entry.Selected += new EventHandler<PlayerIndexEventArgs>(LeaveSessionMenuEntrySelected);
                    MenuEntries.Add(entry);
                }
            }
        }

        /// <summary>
        /// Pauses background music while the menu is loaded; UnloadContent resumes it, so the two
        /// calls must stay paired.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            Program.game.BGM_Pause();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();

            Program.game.BGM_Resume();
        }

        /// <summary>
        /// Resuming only plays the confirm sound and closes this screen.
        /// </summary>
        void ResumeGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            ExitScreen();
        }

        /// <summary>
        /// Asks for confirmation first; the retry itself runs only in the callback given to the
        /// yes/no box.
        /// </summary>
        void RetryGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // 確認メッセージを表示する
            MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.PauseMenu_RetryGameQ,
                (attachedObject, e2) =>
                {
                    Program.game.SE_PlayOK();
                    
                    // ポーズ画面を閉じる
                    ExitScreen();

                    // ゲーム画面を探す
                    GameMain gameMain = null;
                    // Takes the first GameMain among the screens the manager holds and asks it to
                    // restart; the pause screen has already been told to exit by this point.
                    foreach (GameScreen screen in ScreenManager.GetScreens())
                    {
                        if (screen is GameMain)
                        {
                            gameMain = screen as GameMain;
                            break;
                        }
                    }

                    // ゲームリトライ
                    gameMain.RetryGame();
                });
            // The box belongs to the player who opened the pause menu, which may differ from
            // e.PlayerIndex, the player who chose the entry.
            ScreenManager.AddScreen(messageBox, ControllingPlayer);
        }
        
        /// <summary>
        /// Replaces this menu with the pause-specific binding screen for the player who chose the
        /// entry, passing the session along so that screen can rebuild a pause menu with the same
        /// entries when cancelled.
        /// </summary>
        void ButtonConfigMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // ボタン設定を開く
            ScreenManager.AddScreen(new PauseButtonConfigScreen(networkSession, e.PlayerIndex), e.PlayerIndex);

            // ポーズ画面を閉じる
            ExitScreen();
        }

        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // 確認メッセージを表示する
            MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.PauseMenu_QuitGameQ,
                (attachedObject, e2) =>
                {
                    // If a storage device is present and connected, system data is saved first and
                    // the title menu is loaded from the save screen's completion callback;
                    // otherwise the title menu is loaded at once.
                    Program.game.SE_PlayOK();

                    // セーブ装置が接続されている場合
                    if (Program.game.storageDevice != null &&
                        Program.game.storageDevice.IsConnected == true)
                    {
                        // セーブ装置へ自動保存
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                            new SystemDataAutoSaveScreen(e.PlayerIndex,
                                (attachedObject2, e3) =>
                                    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen())));
                    }
                    else
                    {
                        // タイトルへ戻る
                        LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
                    }
                });
            ScreenManager.AddScreen(messageBox, ControllingPlayer);
        }

        /// <summary>
        /// The end of the game is requested only while the session state is Playing; in any other
        /// state, confirming just plays the sound.
        /// </summary>
        void ReturnToLobbyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.PauseMenu_ReturnToLobbyQ,
                (attachedObject, e2) =>
                {
                    Program.game.SE_PlayOK();
                    if (networkSession.SessionState == NetworkSessionState.Playing)
                    {
                        networkSession.EndGame();
                    }
                });
            ScreenManager.AddScreen(messageBox, ControllingPlayer);
        }

        /// <summary>
        /// No confirmation here; the leave is handed to NetworkSessionComponent.LeaveSession with
        /// the index of the player who chose the entry.
        /// </summary>
        void LeaveSessionMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            NetworkSessionComponent.LeaveSession(ScreenManager, e.PlayerIndex);
        }

        /// <summary> 描画 </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darkens the screens beneath by two thirds of the transition alpha (0.667 when fully
            // shown, 0.333 halfway through a transition) before drawing the menu on top.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2f / 3);
            base.Draw(gameTime);
        }
    }

    /// <summary>
    /// ボタン設定オプションメニュー
    /// </summary>
    class OptionsButtonConfigScreen : MenuScreen
    {
        /// <summary>
        /// Cycle order for binding changes: right steps A, B, X, Y, LB, RB, LT, RT and wraps. Max
        /// is only the count, 8, used to size the texture array and to detect the wrap.
        /// </summary>
        enum ButtonIndex
        {
            A = 0,
            B,
            X,
            Y,
            LB,
            RB,
            LT,
            RT,
            Max,
        };

        /// <summary>
        /// Button icons indexed by ButtonIndex; LoadContent fills them and Draw reads them.
        /// </summary>
        Texture2D[] buttonTexture;
        
        /// <summary>コンストラクタ</summary>
        public OptionsButtonConfigScreen(PlayerIndex playerIndex) : base(string.Format(Strings.Option_ButtonConfigTitle, playerIndex))
        {
            // エントリーを生成し順に追加する
            MenuEntry[] entries = new MenuEntry[]
            {
                new MenuEntry(Strings.Option_ButtonConfig_Run, "        "),
                new MenuEntry(Strings.Option_ButtonConfig_Jump, "        "),
                new MenuEntry(Strings.Option_ButtonConfig_Attack, "        "),
                new MenuEntry(Strings.Option_ButtonConfig_Vibration, ""),
                new MenuEntry(Strings.Option_ButtonConfig_Default)
            };
            // The first three entries, the Dash, Jump and Attack bindings, show a blank sub text;
            // Draw places their button icon at the entry's PositionXSub offset instead.
            for (int i = 0; i < 3; ++i)
            {
                entries[i].Arrangement = 4;
                entries[i].PositionX = 20 * -5;     //左方向に移動する
                entries[i].PositionXSub = 20 * 6;   //右方向に移動する
                entries[i].SubNumMin = "Dummy";     //移動する方向の整列を揃える為にダミーをセットしておく
                entries[i].SubNumMax = "Dummy";
            }
            // The vibration entry gets the same layout, but its sub text is set to ON or OFF by
            // LoadContent, ChangeVibration and DefaultEntrySelected.
            entries[3].Arrangement = 4;
            entries[3].PositionX = 20 * -5;     //左方向に移動する
            entries[3].PositionXSub = 20 * 6;   //右方向に移動する
            entries[3].SubNumMin = "Dummy";     //移動する方向の整列を揃える為にダミーをセットしておく
            entries[3].SubNumMax = "Dummy";

            // Only the Default entry reacts to Select; the other four change only through
            // left/right input, so their positions 0 to 4 must match the index checks in the
            // left/right handlers.
            entries[4].Selected += new EventHandler<PlayerIndexEventArgs>(DefaultEntrySelected);
            foreach (MenuEntry entry in entries)
            {
                MenuEntries.Add(entry);
            }

            // Left & Right
            LRepeated += new EventHandler<PlayerIndexEventArgs>(EntryLRepeatedPressed);
            RRepeated += new EventHandler<PlayerIndexEventArgs>(EntryRRepeatedPressed);

            //PS3対応
            LLStick += new EventHandler<PlayerIndexEventArgs>(EntryLRepeatedPressed);
            // Left-stick events go to the same handlers as repeated left/right presses, so both
            // inputs change bindings in the same way.
            RLStick += new EventHandler<PlayerIndexEventArgs>(EntryRRepeatedPressed);

            // 操作権はポーズを開いたプレイヤーのみ
            ControllingPlayerOnly = true;
        }

        /// <summary>
        /// Every handler here indexes keyConfig with ControllingPlayer.Value, so the screen must be
        /// added with a controlling player.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            buttonTexture = new Texture2D[(int)ButtonIndex.Max];
            buttonTexture[(int)ButtonIndex.A] = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerButtonA");
            buttonTexture[(int)ButtonIndex.B] = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerButtonB");
            buttonTexture[(int)ButtonIndex.X] = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerButtonX");
            buttonTexture[(int)ButtonIndex.Y] = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerButtonY");
            buttonTexture[(int)ButtonIndex.LB] = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerLeftShoulder");
            buttonTexture[(int)ButtonIndex.RB] = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerRightShoulder");
            buttonTexture[(int)ButtonIndex.LT] = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerLeftTrigger");
            buttonTexture[(int)ButtonIndex.RT] = Program.game.Content.Load<Texture2D>(@"Common/xboxControllerRightTrigger");
            // Entry 3's sub text starts from the stored vibration flag.
            MenuEntries[3].TextSub = Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].vibration ? Strings.Common_ON : Strings.Common_OFF;
        }

        /// <summary>
        /// Left steps a binding backwards; on the vibration entry either direction just toggles,
        /// and entry 4 ignores left and right.
        /// </summary>
        void EntryLRepeatedPressed(object sender, PlayerIndexEventArgs e)
        {
            if (selectedEntry >= 0 && selectedEntry <= 2)
            {
                //通常
                EntryAnyAdd(-1);
            }
            else if (selectedEntry == 3)
            {
                ChangeVibration();
            }
        }

        /// <summary>
        /// Mirror of the left handler, with a step of +1.
        /// </summary>
        void EntryRRepeatedPressed(object sender, PlayerIndexEventArgs e)
        {
            if (selectedEntry >= 0 && selectedEntry <= 2)
            {
                //通常
                EntryAnyAdd(1);
            }
            else if (selectedEntry == 3)
            {
                ChangeVibration();
            }
        }

        /// <summary>
        /// Converts the selected binding's stored code to its ButtonIndex, steps it by add with
        /// wrap-around and writes the new code back. Example: Dash stored as 16 maps to Y (3); add
        /// 1 gives LB (4), stored as 256. A code missing from the table counts as A.
        /// </summary>
        void EntryAnyAdd(int add)
        {
            Program.game.SE_PlayCursor();

            ButtonIndex buttonIndex = ButtonIndex.A;

            uint buttonCode = 0;
            switch (selectedEntry)
            {
                case 0: buttonCode = Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomDash; break;   //走る
                case 1: buttonCode = Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomJump; break;   //ジャンプ
                case 2: buttonCode = Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomAttack; break;  //攻撃
            }
            // This code-to-index table must stay the inverse of the one below, and must match the
            // table in Draw.
            switch (buttonCode)
            {
                case 16: buttonIndex = ButtonIndex.Y; break;
                case 32: buttonIndex = ButtonIndex.A; break; 
                case 64: buttonIndex = ButtonIndex.X; break;
                case 128: buttonIndex = ButtonIndex.B; break;
                case 256: buttonIndex = ButtonIndex.LB; break;
                case 1024: buttonIndex = ButtonIndex.RB; break;
                case 512: buttonIndex = ButtonIndex.LT; break;
                case 2048: buttonIndex = ButtonIndex.RT; break;
            }

            // 番号を移動
            buttonIndex += add;

            // 配列の上下限を超えたならループさせる
            if (buttonIndex < 0) buttonIndex = ButtonIndex.RT;
            // Together with the check above, this wraps both ends: stepping left from A (-1) lands
            // on RT, and stepping right from RT (8, equal to Max) lands on A.
            if (buttonIndex >= ButtonIndex.Max) buttonIndex = ButtonIndex.A;

            // 移動先ボタンIDへ変換する
            buttonCode = 0;
            switch (buttonIndex)
            {
                case ButtonIndex.Y: buttonCode = 16; break;
                case ButtonIndex.A: buttonCode = 32; break;
                case ButtonIndex.X: buttonCode = 64; break;
                case ButtonIndex.B: buttonCode = 128; break;
                case ButtonIndex.LB: buttonCode = 256; break;
                case ButtonIndex.RB: buttonCode = 1024; break;
                case ButtonIndex.LT: buttonCode = 512; break;
                case ButtonIndex.RT: buttonCode = 2048; break;
            }

            // 反映
            switch (selectedEntry)
            {
                case 0: Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomDash = buttonCode; break;  //走る
                case 1: Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomJump = buttonCode; break;  //ジャンプ
                case 2: Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomAttack = buttonCode; break; //攻撃
            }
        }
        /// <summary>
        /// Flips the controlling player's vibration flag in the shared config and refreshes the
        /// ON/OFF text of the selected entry, which is entry 3 whenever the left/right handlers
        /// call this.
        /// </summary>
        void ChangeVibration()
        {
            Program.game.SE_PlayCursor();

            //　反転
            Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].vibration = !Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].vibration;
            MenuEntries[selectedEntry].TextSub = Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].vibration ? Strings.Common_ON : Strings.Common_OFF;
        }

        /// <summary>
        /// Restores the defaults, Dash 16 (Y in the table above), Jump 128 (B), Attack 2048 (RT)
        /// and vibration on, then refreshes the vibration text; the icons change on the next Draw,
        /// since Draw reads the config every frame.
        /// </summary>
        void DefaultEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomDash = 16;
            Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomJump = 128;
            Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomAttack = 2048;
            Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].vibration = true;
            MenuEntries[3].TextSub = Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].vibration ? Strings.Common_ON : Strings.Common_OFF;
        }

        /// <summary> 戻るボタンを押した </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Bindings were already written to the shared config as they changed, so cancelling
            // writes nothing.
            Program.game.SE_PlayCancel();

            //戻る
            selectedEntry = -1;
            // Opens the options menu on cancel and closes this screen.
            ScreenManager.AddScreen(new OptionsMenuScreen(), playerIndex);
            ExitScreen();
        }

        /// <summary> 描画 </summary>
        public override void Draw(GameTime gameTime)
        {
            // The menu text is drawn first, then the three binding icons over it in a separate
            // sprite batch.
            base.Draw(gameTime);

            Program.game.spriteBatch.Begin();

            for (int i = 0; i < 3; ++i)
            {
                ButtonIndex buttonIndex = ButtonIndex.A;

                //ボタンの表示を取得
                uint buttonCode = 0;
                switch (i)
                {
                    case 0: buttonCode = Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomDash; break;   //走る
                    case 1: buttonCode = Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomJump; break;   //ジャンプ
                    case 2: buttonCode = Program.game.systemData.keyConfig[(int)ControllingPlayer.Value].buttomAttack; break;  //攻撃
                }
                switch (buttonCode)
                {
                    case 16: buttonIndex = ButtonIndex.Y; break;
                    case 32: buttonIndex = ButtonIndex.A; break;
                    case 64: buttonIndex = ButtonIndex.X; break;
                    case 128: buttonIndex = ButtonIndex.B; break;
                    case 256: buttonIndex = ButtonIndex.LB; break;
                    case 1024: buttonIndex = ButtonIndex.RB; break;
                    case 512: buttonIndex = ButtonIndex.LT; break;
                    case 2048: buttonIndex = ButtonIndex.RT; break;
                }
                //設定タイプを取得
                MenuEntry subEntry = menuEntries[i];

                //ボタンの描画
                int width = (int)(46f * ((float)buttonTexture[(int)buttonIndex].Width / buttonTexture[(int)buttonIndex].Height));
                // Icons are scaled to a height of 46 with the width following the texture's aspect
                // ratio, centred on Position.X + PositionXSub and 4 pixels above the entry's Y.
                // Example: a 64×32 texture gives width 92, so the rectangle starts 46 pixels left
                // of that centre.
                Rectangle imageRect = new Rectangle((int)(subEntry.Position.X + subEntry.PositionXSub - width / 2), (int)(subEntry.Position.Y - 4f),
                    width, 46);

                // 描画
                Program.game.spriteBatch.Draw(buttonTexture[(int)buttonIndex], imageRect, Color.White * TransitionAlpha);
            }

            Program.game.spriteBatch.End();
        }
    }

    /// <summary>
    /// ポーズメニュー上のボタン設定オプションメニュー
    /// </summary>
    class PauseButtonConfigScreen : OptionsButtonConfigScreen
    {
        /// <summary>
        /// Kept only to rebuild the pause menu on cancel.
        /// </summary>
        NetworkSession networkSession;

        /// <summary> コンストラクタ </summary>
        public PauseButtonConfigScreen(NetworkSession networkSession, PlayerIndex playerIndex) : base(playerIndex)
        {
            // ネットワークセッションを取っておく
            this.networkSession = networkSession;
        }

        /// <summary> 戻るボタンを押した </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();

            //戻る
            selectedEntry = -1;
            // Cancelling goes back to a new pause menu for the same session instead of the options
            // menu, so the pause entries are built again from the session's current host state.
            ScreenManager.AddScreen(new PauseMenuScreen(networkSession), playerIndex);
            ExitScreen();
        }

        /// <summary> 描画 </summary>
        public override void Draw(GameTime gameTime)
        {
            // Adds the same dimming the pause menu uses, since this screen takes its place over
            // the game.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2f / 3);
            base.Draw(gameTime);
        }
    }


    /// <summary>
    /// ステージエディターのポーズ画面
    /// </summary>
    class EditPauseMenu : MenuScreen
    {
        /// <summary>
        /// Game screen being edited; the save path reads its map and course data.
        /// </summary>
        GameMain screen;

        /// <summary> コンストラクタ </summary>
        public EditPauseMenu(GameMain screen) : base(Strings.PauseMenu_Title)
        {
            // ゲームメイン画面
            this.screen = screen;

            // エントリーを生成し順に追加する
            MenuEntry[] entries = new MenuEntry[]
            {   
                new MenuEntry(Strings.PauseMenu_ResumeEdit),
                new MenuEntry(Strings.PauseMenu_QuitEditWithoutSaving),
                new MenuEntry(Strings.PauseMenu_SaveAndQuitEdit),
            };
            // Handlers are attached by position, so the array order Resume, Quit without saving,
            // Save and quit must match these three lines.
            int i = 0;
            entries[i++].Selected += new EventHandler<PlayerIndexEventArgs>(ResumeEditMenuEntrySelected);
            entries[i++].Selected += new EventHandler<PlayerIndexEventArgs>(QuitEditMenuEntrySelected);
            entries[i++].Selected += new EventHandler<PlayerIndexEventArgs>(SaveAndQuitEditMenuEntrySelected);
            foreach (MenuEntry entry in entries)
            {
                MenuEntries.Add(entry);
            }
        }

        /// <summary>
        /// Same background music pause and resume pairing as PauseMenuScreen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            Program.game.BGM_Pause();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();

            Program.game.BGM_Resume();
        }

        /// <summary> 描画 </summary>
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2f / 3);
            base.Draw(gameTime);
        }

        void ResumeEditMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // ポーズ画面を閉じる
            ExitScreen();
        }

        /// <summary>
        /// After confirmation this loads the title menu; nothing from the editor is saved on this
        /// path.
        /// </summary>
        void QuitEditMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // 確認メッセージを表示する
            MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.PauseMenu_QuitEditQ,
                (attachedObject, e2) =>
                {
                    Program.game.SE_PlayOK();

                    // タイトルへ戻る
                    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
                });
            ScreenManager.AddScreen(messageBox, ControllingPlayer);
        }

        /// <summary>
        /// Uses the same confirmation text as quitting without saving; only the callback differs.
        /// </summary>
        void SaveAndQuitEditMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            Program.game.SE_PlayOK();

            // 確認メッセージを表示する
            MessageBoxYesNoScreen messageBox = new MessageBoxYesNoScreen(Strings.PauseMenu_QuitEditQ,
                (attachedObject, e2) =>
                {
                    // With course data present, the record is refreshed before saving: its floors
                    // are replaced from the map, it gets a new random key from 0 up to just below
                    // long.MaxValue, and its evaluations and its local and online rankings become
                    // empty lists. Without course data it goes straight to the title menu.
                    Program.game.SE_PlayOK();

                    // コースデータがあるなら
                    if (screen.editCourseData != null)
                    {
                        // 床数をコピー
                        EditCourseData editCourseData = screen.editCourseData.Value;
                        // The array holds only the floors strictly between floorListBegin and
                        // floorListEnd: with begin 0 and end 5 it gets 4 slots, filled from floors
                        // 1 to 4.
                        editCourseData.floorList = new EditCourseData.Floor[screen.map.floorListEnd - 1 - screen.map.floorListBegin];
                        for (var i = screen.map.floorListBegin + 1; i < screen.map.floorListEnd; ++i)
                        {
                            // Each slot keeps the floor type as an int, the edit Y-rotation offset
                            // and the edit base speed.
                            editCourseData.floorList[i - (screen.map.floorListBegin + 1)].floorType = (int)screen.map.floorList[i].type;
                            editCourseData.floorList[i - (screen.map.floorListBegin + 1)].editOffsetRotY = screen.map.floorList[i].editOffsetRotY;
                            editCourseData.floorList[i - (screen.map.floorListBegin + 1)].editBaseSpeed = screen.map.floorList[i].editBaseSpeed;
                        }
                        // 固有キーを更新する
                        editCourseData.uniqueKey = (long)(long.MaxValue * Program.game.random.NextDouble());
                        // ハイスコア情報を初期化する
                        editCourseData.evaluation = new List<EditCourseData.Evaluation>();
                        // ローカルランキング情報を初期化する
                        editCourseData.localRanking = new List<SystemData.RankingList.Ranking>();
                        // オンラインランキング情報を初期化する
                        editCourseData.onlineRanking = new List<SystemData.RankingList.Ranking>();

                        // セーブ装置へ自動保存
                        LoadingScreen.Load(ScreenManager, true, Strings.Common_Saving, null,
                            new EditCourseDataAutoSaveScreen(e.PlayerIndex, editCourseData,
                                (attachedObject2, e3) =>
                                    LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen())));
                    }
                    else
                    {
                        // タイトルへ戻る
                        LoadingScreen.Load(ScreenManager, false, null, null, new BackgroundScreen(), new MainMenuScreen());
                    }
                });
            ScreenManager.AddScreen(messageBox, ControllingPlayer);
        }
    }
}
