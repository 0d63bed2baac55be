/*
 * Hosts a carousel of game preview screens opened as a popup. The base screen stops background
 * music when it loads and, on its first input pass, adds the screen for the current index. Next
 * and Prev step that index with wrap-around and add the new screen. MoreGamesMenuScreen fills the
 * list in its LoadContent, and HandleInput, Next and Prev all depend on that list. Cancelling
 * loads the title menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using DorvaBex.Main.Localization;
using Microsoft.Xna.Framework.Input;
using BraveFen;
namespace Main
{
    /// <summary>
    /// ゲーム一覧
    /// </summary>
    class MoreGamesMenuBaseScreen : MenuScreen
    {
        /// <summary>ゲーム初期化作業が完了したか</summary>
        private bool initGame;

        // 現在表示しているゲームのインデックス
        private int gameIndex;

        // ゲーム一覧
        protected List<MenuScreen> gameList;

        /// <summary> コンストラクタ </summary>
        public MoreGamesMenuBaseScreen() : base(Strings.MoreGames_Title)
        {
            // ポップアップ状態に
            IsPopup = true;

            // トランジション時間
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // プレゼンスモード設定（全ゲーム共通）
            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
            {
                // Sets the same presence mode for every signed-in gamer when the screen is
                // created.
                gamer.Presence.PresenceMode = (GamerPresenceMode)46;
            }
        }

        public override void LoadContent()
        {
            // 基本処理
            base.LoadContent();

            // BGM止める
            Program.game.BGM_StopAll(AudioStopOptions.AsAuthored);
        }

        /// <summary>
        /// 入力を処理する
        /// </summary>
        /// <param name="input">入力情報</param>
        public override void HandleInput(AsPad[] input)
        {
            // 初期化済みでないなら今のゲームを追加する、まとめて処理すると重いので分けて処理する
            if (initGame == false)
            {
                // Adds only the current preview, once, on the first input pass rather than while
                // loading; later previews are added by Next and Prev.
                ScreenManager.AddScreen(gameList[gameIndex], ControllingPlayer);
                initGame = true;
            }
        }

        /// <summary> Cancelボタンを押した をオーバーライドしてタイトルへ戻る</summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Program.game.SE_PlayCancel();

            // タイトルへ戻る
            selectedEntry = -1;
            // Cancel leaves for the title menu through the loading screen rather than closing just
            // this popup.
            LoadingScreen.Load(ScreenManager, false, null, null, new Game01.BackgroundScreen(), new Game01.MainMenuScreen());
        }


        /// <summary>
        /// 画面の更新
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        /// <param name="otherScreenHasFocus">表示画面（Trueの場合は非表示）</param>
        /// <param name="coveredByOtherScreen">他の画面により隠れているか(未使用)</param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // 基本処理
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // 更新する
            for (int i = 0; i < menuEntries.Count; ++i)
            {
                // 選択されているなら
                bool isSelected = IsActive && i == selectedEntry;

                // メニューを更新する
                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        public void Next()
        {
            // Example with three games: Next from index 2 wraps to 0 and Prev from 0 wraps to 2.
            // Each call adds the instance kept in the list, so a revisited game reuses the same
            // screen object.
            if (++gameIndex >= gameList.Count) gameIndex = 0;

            ScreenManager.AddScreen(gameList[gameIndex], ControllingPlayer);
        }
        public void Prev()
        {
            if (--gameIndex < 0) gameIndex = gameList.Count - 1;

            ScreenManager.AddScreen(gameList[gameIndex], ControllingPlayer);
        }
    }

    /// <summary>
    /// ゲーム一覧
    /// </summary>
    class MoreGamesMenuScreen : MoreGamesMenuBaseScreen
    {
        /// <summary> コンストラクタ </summary>
        public MoreGamesMenuScreen() : base()
        {
        }

        /// <summary>
        /// The list is created after base.LoadContent and holds one entry, so Next and Prev always
        /// add that same screen again.
        /// </summary>
        public override void LoadContent()
        {
            // 基本処理
            base.LoadContent();

            // ゲームリストを作成する
            gameList = new List<MenuScreen>();

            // 空を駆ける収穫祭
            gameList.Add(new MoreGamesAvatarRunningScreen());      //Avatar Climbing
        }
    }
}
