/*
 * Runs the game shell: it sets up graphics, fonts, pads, sound and shared render targets,
 * publishes them to the static fields of BraveFen.BraveFen, and leaves per-frame work to the
 * screen manager component. Alongside the game loop, two kinds of background threads run. One
 * keeps the audio engine ticking. The other shares data with peers: it first joins another
 * player's waiting session to swap rankings and edited courses, then hosts its own two-player
 * session until told to stop. Received packets are merged into systemData.onlineRanking and
 * editCourseDataAll through AddRanking and AddEvaluation. Threads stop through exit flags that the
 * UI thread sets and then joins on.
 */
#region Using Statements
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Main
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class GameStateManagementGame : Game
    {
        #region バージョン情報
        /// <summary>
        /// Version numbers are exposed as static read-only properties, so this build reports 1.0.
        /// </summary>
        public static short majorVersion { get { return 1; } }
        public static short minorVersion { get { return 0; } }
        #endregion

        #region メンバ変数
        // ゲーム固定フレームレート
        public const int FPS = 60;
        // サインイン認証用キー
        private const uint PacketP2PSharingBlankKey = 2389610058;
        /// <summary>
        /// Each shared packet starts with one of these three uint keys. PacketGetP2PSharing reads
        /// it first to choose how to parse the rest, and it drops packets carrying any other value.
        /// </summary>
        private const uint PacketP2PSharingRankingKey = 4172800165;
        private const uint PacketP2PSharingCourseKey = 1598704524;
        // ゲーム用オブジェクト類
        public GraphicsDeviceManager graphics;
        /// <summary>
        /// Viewport is a struct copied once in Initialize, so later changes to the device viewport
        /// are not seen through this field.
        /// </summary>
        public Viewport viewport;
        public PresentationParameters presentationParameters;
        public BraveFen.ScreenManager screenManager;
        public BraveFen.MessageDisplayComponent messageDisplay;
        public SpriteBatch spriteBatch;
        public BasicEffect basicEffect;
        public SpriteFont menuFont;
        public SpriteFont overlayFont;
        public SpriteFont pointFont;
        public SpriteFont wideFont;
        public SpriteFont wideFontSmall;
        /// <summary>
        /// Filled for players One to Four in Initialize and polled each frame in Update before
        /// screens run.
        /// </summary>
        public BraveFen.AsPad[] pad;
        public Random random;
        public RenderTarget2D renderTarget1;
        public RenderTarget2D renderTarget2;
        // サウンド関連
        public AudioEngine audioEngine;
        public SoundBank soundBank;
        public WaveBank waveBank;
        public WaveBank streamBank;
        /// <summary>
        /// Cue of the music that is playing now, or null when none is playing; BGM_Play compares
        /// its Name to avoid restarting the same track.
        /// </summary>
        public Cue bgmCue;
        /// <summary>
        /// Created in Initialize, started in LoadContent, and stopped in UnloadContent by setting
        /// soundThreadExit and joining.
        /// </summary>
        private Thread soundThread;
        /// <summary>
        /// Polled by SoundWorkerThread on each loop pass; setting it true ends the loop after at
        /// most one sleep of about one frame.
        /// </summary>
        private bool soundThreadExit;
        // P2Pアクセス関連
        private Thread p2pSharingStartThread;
        private Thread p2pSharingThread;
        /// <summary>
        /// Shared between the UI thread and the worker: the stop methods set it, and the worker
        /// checks it between every network step and packet.
        /// </summary>
        private bool p2pSharingThreadExit;
        /// <summary>
        /// Pending asynchronous find, join and create operations are kept in fields so
        /// StopWaitP2PSharingUpdate can end them and dispose any session they produced after the
        /// worker has gone.
        /// </summary>
        private IAsyncResult p2pSharingFindResult;
        private IAsyncResult p2pSharingJoinResult;
        private IAsyncResult p2pSharingCreateResult;
        // ゲーム内で保持するゲーマー
        public SignedInGamer currentGamer;
        /// <summary>
        /// Entries are removed here when those gamers sign out.
        /// </summary>
        public List<SignedInGamer> subGamer;
        // ゲーム内で保持するドライブ
        public StorageDevice storageDevice;
        // ゲーム進行上のデータ
        public RunData runData;
        // システム情報データ
        public SystemData systemData;
        // 編集コースのセーブデータ
        public List<EditCourseData> editCourseDataAll;
        // 最後の保存後に変更のあったコースのインデックスリスト
        public List<int> editCourseDataAllUpdateIndex;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Constructor.
        /// </summary>
        public GameStateManagementGame()
        {
            // The GraphicsDeviceManager must be created in the constructor so its preferences, a
            // 1280x720 back buffer, apply when the device is built.
            graphics = new GraphicsDeviceManager(this);
            this.graphics.PreferredBackBufferWidth = 1280;
            this.graphics.PreferredBackBufferHeight = 720;
            // ゲーム全体的にマルチサンプリング（簡易的な画面内アンチエイリアス）を有効にする
            this.graphics.PreferMultiSampling = true;
            // MonoGame asks the display for 32 samples, which no OpenGL visual offers: take the Xbox 360's 4
            graphics.PreparingDeviceSettings += (sender, e) => e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;
            // Content.Load calls in Initialize resolve asset names such as "Font/MenuFont" under
            // this folder.
            this.Content.RootDirectory = "Content";

            // GamerServicesコンポーネントをゲームに追加します。
            // これは、ライブの処理とサインインのガイドインターフェイスを提供します。
            Components.Add(new GamerServicesComponent(this));

            // ゲームを初期化する
            screenManager = new BraveFen.ScreenManager(this);
            // The screen manager and message display are game components, so base.Update and
            // base.Draw drive them each frame.
            Components.Add(screenManager);
            messageDisplay = new BraveFen.MessageDisplayComponent(this);
            Components.Add(messageDisplay);

            // InvideAcceptedイベント呼び出す設定
            // 招待を受けてゲームに入る時のイベント・ゲーム開始後に呼ばれるので最初にセットして良い
            NetworkSession.InviteAccepted += (sender, e) =>
            {
                // The handler is registered here, before any session exists, and forwards to
                // InviteAccepted with the screen manager field.
                InviteAccepted(screenManager, e);
            };
        }
        #endregion

        // 初期化
        protected override void Initialize()
        {
            // ロケール地域を現在のカルチャにする
            DorvaBex.Main.Localization.Strings.Culture = System.Globalization.CultureInfo.CurrentCulture;

            // ビューポートなどGraphicsDeviceから取れるものを先に代入しておく
            // （グローバル変数と見なしてアクセスできるようにするため）
            viewport = graphics.GraphicsDevice.Viewport;
            // These are captured after the device exists; Initialize runs after the device is
            // created, so GraphicsDevice is valid here.
            presentationParameters = graphics.GraphicsDevice.PresentationParameters;

            // ゲーム進行上のデータ類を初期化
            runData = new RunData();
            systemData = new SystemData();
            // SetDefault fills system settings such as p2pShare, which StartP2PSharingUpdate
            // checks.
            systemData.SetDefault();

            // アプリケーションが必要とするようなときにレンダリング状態を設定する情報のコレクションである、SpriteBatchオブジェクトを作成します。
            spriteBatch = new SpriteBatch(GraphicsDevice);
            basicEffect = new BasicEffect(GraphicsDevice);

            // フォントを読み込む
            menuFont = Program.game.Content.Load<SpriteFont>("Font/MenuFont");
            overlayFont = Program.game.Content.Load<SpriteFont>("Font/OverlayFont");
            pointFont = Program.game.Content.Load<SpriteFont>("Font/PointFont");
            wideFont = Program.game.Content.Load<SpriteFont>("Font/WideFont");
            wideFontSmall = Program.game.Content.Load<SpriteFont>("Font/WideFontSmall");

            // コントローラ類を初期化
            pad = new BraveFen.AsPad[BraveFen.BraveFen.MaxLocalGamersNumber];
            // One pad wrapper per controller index; Update walks the array up to
            // MaxLocalGamersNumber.
            pad[0] = new BraveFen.AsPad(PlayerIndex.One);
            pad[1] = new BraveFen.AsPad(PlayerIndex.Two);
            pad[2] = new BraveFen.AsPad(PlayerIndex.Three);
            pad[3] = new BraveFen.AsPad(PlayerIndex.Four);

            // 乱数発生を初期化
            random = new Random();

            // 縮小サイズのレンダーターゲットを作成
            renderTarget1 = new RenderTarget2D(GraphicsDevice, Program.game.presentationParameters.BackBufferWidth / 2, Program.game.presentationParameters.BackBufferHeight / 2, false, presentationParameters.BackBufferFormat, DepthFormat.None, presentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            // With the 1280x720 back buffer each target is 640x360; both use the back buffer
            // format and multisample count with no depth buffer, and DiscardContents means a
            // target's pixels are not kept once another target is set.
            renderTarget2 = new RenderTarget2D(GraphicsDevice, Program.game.presentationParameters.BackBufferWidth / 2, Program.game.presentationParameters.BackBufferHeight / 2, false, presentationParameters.BackBufferFormat, DepthFormat.None, presentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // サウンド類を初期化
            audioEngine = new AudioEngine("Content/Sound/Sound.xgs");
            soundBank = new SoundBank(audioEngine, "Content/Sound/Sound Bank.xsb");
            waveBank = new WaveBank(audioEngine, "Content/Sound/Wave Bank.xwb");
            // The stream bank is built with offset 0 and packet size 16, so its waves are streamed
            // rather than loaded into memory the way waveBank's are.
            streamBank = new WaveBank(audioEngine, "Content/Sound/Stream Bank.xwb", 0, 16);
            // One engine update is run right after the banks are created, before any cue is
            // played.
            audioEngine.Update();
            // 非同期処理でサウンド再生を繰り返す
            soundThread = new Thread(SoundWorkerThread);
            soundThreadExit = false;

            // ゲーム共通のパラメータを初期化
            BraveFen.BraveFen.game = this;
            // These statics let code outside this class reach the shared objects; they are set
            // before the first screens are added below.
            BraveFen.BraveFen.graphics = graphics;
            BraveFen.BraveFen.viewport = viewport;
            BraveFen.BraveFen.presentationParameters = presentationParameters;
            BraveFen.BraveFen.screenManager = screenManager;
            BraveFen.BraveFen.messageDisplay = messageDisplay;
            BraveFen.BraveFen.spriteBatch = spriteBatch;
            BraveFen.BraveFen.basicEffect = basicEffect;
            BraveFen.BraveFen.pad = pad;
            BraveFen.BraveFen.random = random;
            BraveFen.BraveFen.renderTarget1 = renderTarget1;
            BraveFen.BraveFen.renderTarget2 = renderTarget2;
            BraveFen.BraveFen.audioEngine = audioEngine;
            BraveFen.BraveFen.soundBank = soundBank;
            BraveFen.BraveFen.waveBank = waveBank;
            BraveFen.BraveFen.bgColor = new Microsoft.Xna.Framework.Color(0.0f, 0.0f, 0.0f, 1.0f);

            // カレントゲーマーをサインアウトした時のイベントを設定
            SignedInGamer.SignedOut += new EventHandler<Microsoft.Xna.Framework.GamerServices.SignedOutEventArgs>(SignedInGamer_SignedOut);

            // ブルームを有効化
            screenManager.SetBloomEnable(true);

            // 最初のスクリーンをセット
            screenManager.AddScreen(new Main.Game01.BackgroundScreen(), null);
            // The background screen is added first so the press-start screen sits above it in the
            // screen stack.
            screenManager.AddScreen(new Main.Game01.PressStartScreen(), null);

            // base.Initialize initializes the added components and calls LoadContent, which starts
            // the sound thread.
            base.Initialize();
        }


        /// <summary>
        /// Starts the sound thread that Initialize created; starting it a second time would throw,
        /// so this must run only once.
        /// </summary>
        protected override void LoadContent()
        {
            // ゲーム起動時にサウンドスレッドを開始する（主にXbox360用の対策）
            soundThread.Start();

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // ゲーム終了時に非同期で実行しているサウンドスレッドを終了する（主にXbox360用の対策）
            if (soundThread.IsAlive)
            {
                // The flag is set before the join; without it the worker loop would never end and
                // Join would block shutdown.
                soundThreadExit = true;
                soundThread.Join();
            }

            // ゲーム終了時に非同期で実行しているP2P通信スレッドを終わらせる
            if (p2pSharingStartThread != null && p2pSharingStartThread.IsAlive)
            {
                // The starter is joined first because it may still create p2pSharingThread; once
                // it is done, the worker check below sees the final thread.
                p2pSharingStartThread.Join();
            }
            if (p2pSharingThread != null && p2pSharingThread.IsAlive)
            {
                // The worker checks this flag between network steps and its 100 ms or one-frame
                // sleeps, so the join returns after its current step ends.
                p2pSharingThreadExit = true;
                p2pSharingThread.Join();
            }

            // ゲーム固有のリソースをアンロード
            renderTarget1.Dispose();
            // The render targets were created by this class, so it disposes them before base
            // unloading.
            renderTarget2.Dispose();


            base.UnloadContent();
        }


        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // コントローラの状態を更新する
            for (int n = 0; n < BraveFen.BraveFen.MaxLocalGamersNumber; n++)
            {
                // Pads are polled before base.Update so every screen sees this frame's input.
                pad[n].Update();
            }

            // スクリーンマネージャの更新に任せる
            base.Update(gameTime);

            // サウンドエンジンを更新する
            audioEngine.Update();
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Render states are reset every frame because screens and effects may leave other
            // states set; NonPremultiplied blending expects straight-alpha colours.
            GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            // All 16 sampler slots get linear filtering with clamped addressing, so textures do
            // not wrap at their edges.
            for (int n = 0; n < 16; n++) GraphicsDevice.SamplerStates[n] = SamplerState.LinearClamp;
            // The clear colour comes from the shared BraveFen.BraveFen.bgColor that Initialize set
            // to opaque black.
            GraphicsDevice.Clear(BraveFen.BraveFen.bgColor);

            // スクリーンマネージャの描画に任せる
            base.Draw(gameTime);
        }


        // ゲームの文脈で使えるSE再生メソッド
        public void SE_PlayOK()
        {
            // Each helper plays a named cue through SE_Play, so callers do not repeat cue names.
            SE_Play("se_ok");
        }
        public void SE_PlayCancel()
        {
            SE_Play("se_cancel");
        }
        public void SE_PlayNG()
        {
            SE_Play("se_ng");
        }
        public void SE_PlayCursor()
        {
            SE_Play("se_cursor");
        }
        public void SE_Play(string name)
        {
            // PlayCue starts a cue without keeping a reference, so these effects cannot be stopped
            // one by one, only by category through SE_StopAll.
            soundBank.PlayCue(name);
        }
        public void SE_StopAll(AudioStopOptions option)
        {
            // Stops every cue in the "Default" category with the given stop option.
            Program.game.audioEngine.GetCategory("Default").Stop(option);
        }

        // ゲームの文脈で使えるBGMに関するメソッド
        public void BGM_Play(string name)
        {
            // 既に同じファイル名で再生中だったら何もしないでリターン
            if (bgmCue != null)
            {
                // If the same track is already held, it keeps playing without a restart.
                if (bgmCue.Name == name)
                {
                    return;
                }

                // 再生中の他のBGMがあれば停止させる
                bgmCue.Stop(AudioStopOptions.AsAuthored);
            }

            // BGMを再生
            bgmCue = soundBank.GetCue(name);
            // GetCue returns a new cue each call, and it is kept in bgmCue so Stop, Pause and
            // Resume can act on it later.
            bgmCue.Play();
        }
        public void BGM_Stop()
        {
            if (bgmCue == null) return;
            bgmCue.Stop(AudioStopOptions.AsAuthored);
            // Cleared so the next BGM_Play starts fresh even if it asks for the same name.
            bgmCue = null;
        }
        public void BGM_Pause()
        {
            if (bgmCue == null) return;
            // Pause and Resume do nothing when no music cue is held.
            bgmCue.Pause();
        }
        public void BGM_Resume()
        {
            if (bgmCue == null) return;
            bgmCue.Resume();
        }
        public void BGM_StopAll(AudioStopOptions option)
        {
            // Stops everything in the "Music" category and forgets bgmCue, so a later BGM_Play of
            // the same name starts again.
            Program.game.audioEngine.GetCategory("Music").Stop(option);
            bgmCue = null;
        }

        // ゲーマーがサインアウトした時のイベント
        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // サインアウトしたのがカレントゲーマーならタイトルに戻す
            if (Program.game.currentGamer != null
                && Program.game.currentGamer == e.Gamer)
            {
                // P2P sharing is stopped and waited on before the title screen returns, so no
                // session outlives the signed-out gamer.
                Program.game.StopWaitP2PSharingUpdate();
                string message = DorvaBex.Main.Localization.Strings.ChangeGamer_Message;
                MessageBoxOKScreen ms = new MessageBoxOKScreen(message,
                    delegate(object a, PlayerIndexEventArgs b)
                    {
                        Program.game.SE_PlayOK();
                        // On OK the game reloads the same two screens Initialize starts with.
                        LoadingScreen.Load(screenManager, false, null, null,
                            new Main.Game01.BackgroundScreen(),
                            new Main.Game01.PressStartScreen());
                    }
                );
                // The message box is owned by the controller of the gamer who signed out.
                screenManager.AddScreen(ms, e.Gamer.PlayerIndex);
            }

            // 保持しているゲーマーだったら参照を削除する
            if (Program.game.subGamer.Contains(e.Gamer))
            {
                // Runs for any signed-out gamer, whether or not it was currentGamer.
                Program.game.subGamer.Remove(e.Gamer);
            }
        }

        // InvideAcceptedから呼ばれるメソッド
        private void InviteAccepted(BraveFen.ScreenManager screenManager, InviteAcceptedEventArgs e)
        {
            // Sharing sessions are closed and waited on before the invited session is joined.
            Program.game.StopWaitP2PSharingUpdate();
            NetworkSessionComponent.InviteAccepted(screenManager, e);
        }


        // ランキングリストを更新する（ローカル用）
        public void AddRanking(List<SystemData.RankingList> ranking, string courseName, string name, long timeTick, bool sameNameEnable, int max)
        {
            // Linear search for the list whose courseName matches; -1 means none was found.
            int courseIndex = -1;
            for (int n = 0; n < ranking.Count; n++)
            {
                if (ranking[n].courseName == courseName)
                {
                    courseIndex = n;
                    break;
                }
            }
            if (courseIndex < 0)
            {
                // A course seen for the first time gets an empty list with capacity max, appended
                // to the end of ranking.
                SystemData.RankingList newRankingList = new SystemData.RankingList();
                newRankingList.courseName = courseName;
                newRankingList.ranking = new List<SystemData.RankingList.Ranking>(max);
                ranking.Add(newRankingList);
                courseIndex = ranking.Count - 1;
            }

            // The new entry is merged into that course's list by the overload below.
            AddRanking(ranking[courseIndex].ranking, name, timeTick, sameNameEnable, max);
        }
        // ランキングリストを更新する（オンライン用）
        public void AddRanking(List<SystemData.RankingList.Ranking> ranking, string name, long timeTick, bool sameNameEnable, int max)
        {
            // 同名のランキングをチェックしておく
            int sameNameIndex = -1;
            // When sameNameEnable is false, each name keeps only one entry; the first match found
            // is the one compared.
            if (sameNameEnable == false)
            {
                for (int n = 0; n < ranking.Count; n++)
                {
                    if (ranking[n].name == name)
                    {
                        sameNameIndex = n;
                        break;
                    }
                }
            }

            // 新規エントリー
            if (sameNameIndex < 0)
            {
                SystemData.RankingList.Ranking newRanking = new SystemData.RankingList.Ranking();
                newRanking.name = name;
                newRanking.timeTick = timeTick;
                // A new entry is appended and then positioned by the sort below.
                ranking.Add(newRanking);
            }
            else
            {
                // タイムを比較して値をセット
                if (timeTick < ranking[sameNameIndex].timeTick)
                {
                    SystemData.RankingList.Ranking newRanking = new SystemData.RankingList.Ranking();
                    newRanking.name = name;
                    newRanking.timeTick = timeTick;

                    ranking[sameNameIndex] = newRanking;
                }
            }

            // 時間順にソート
            ranking.Sort(new SystemData.RankingList.RankingComparer());

            // 最大数を超えていたらリスト数を切り詰める
            if (ranking.Count > max)
            {
                // After sorting with RankingComparer, entries past index max-1 are dropped; for
                // example 4 entries with max 3 keep the first 3.
                ranking.RemoveRange(max, ranking.Count - max);
            }
        }

        // 評価リストを更新する
        public void AddEvaluation(List<EditCourseData.Evaluation> evaluation, string name, int evaluationNum, int max)
        {
            // 同名の評価をチェックしておく
            int sameNameIndex = -1;
            // Evaluations are keyed by name; the first matching entry is the one updated.
            for (int n = 0; n < evaluation.Count; n++)
            {
                if (evaluation[n].name == name)
                {
                    sameNameIndex = n;
                    break;
                }
            }

            // 新規エントリー
            if (sameNameIndex < 0)
            {
                EditCourseData.Evaluation newEvaluation = new EditCourseData.Evaluation();
                newEvaluation.name = name;
                newEvaluation.evaluation = evaluationNum;
                // New names are inserted at the front, so the oldest-inserted ones reach the tail
                // and are cut first; for example with max 2, [B, A] plus C becomes [C, B].
                evaluation.Insert(0, newEvaluation);
            }
            else
            {
                // 評価が変わっていたら入れ替える
                if (evaluationNum != evaluation[sameNameIndex].evaluation)
                {
                    EditCourseData.Evaluation newEvaluation = new EditCourseData.Evaluation();
                    newEvaluation.name = name;
                    newEvaluation.evaluation = evaluationNum;

                    // An existing name keeps its position and only its value changes.
                    evaluation[sameNameIndex] = newEvaluation;
                }
            }

            // 最大数を超えていたらリスト数を切り詰める
            if(evaluation.Count > max)
            {
                // Truncation keeps indices 0 to max-1.
                evaluation.RemoveRange(max, evaluation.Count - max);
            }
        }


        // サウンドエンジンの更新（別スレッド用）
        private void SoundWorkerThread()
        {
            // プロセッサ指定（Xbox360用）
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

            // audioEngine.Update is also called from Update on the game thread, so the engine is
            // updated from both threads.
            while (soundThreadExit == false)
            {
                audioEngine.Update();
                // 1000/60 gives a sleep of about 16.7 ms, so the loop runs roughly once per frame
                // at the fixed 60 FPS.
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000.0 / FPS));
            }
        }

        // P2Pアクセスの更新開始
        public void StartP2PSharingUpdate()
        {
            // Does nothing when sharing is switched off in systemData.
            if (Program.game.systemData.p2pShare == false) return;

            // トライアルモードやオンライン参加不可であれば無効化する
            if (Guide.IsTrialMode ||
                currentGamer == null ||
                currentGamer.IsSignedInToLive == false ||
                currentGamer.Privileges.AllowOnlineSessions == false ||
                currentGamer.Privileges.AllowTradeContent == false)
            {
                // If any requirement fails, the p2pShare setting itself is turned off, so later
                // calls return early until something sets it true again.
                Program.game.systemData.p2pShare = false;
                return;
            }

            // 未起動か終了シーケンス中だったらスレッドの実行を行う
            if (p2pSharingThread == null || p2pSharingThreadExit)
            {
                // Only one starter thread may run at a time; the starter itself stops and joins
                // any old worker.
                if (p2pSharingStartThread == null || p2pSharingStartThread.IsAlive == false)
                {
                    p2pSharingStartThread = new Thread(P2PSharingStarterThread);
                    p2pSharingStartThread.Start();
                }
            }
        }

        // P2Pアクセスの更新終了
        public void StopP2PSharingUpdate()
        {
            // 起動していなかったらここでおしまい
            if (p2pSharingThread == null) return;

            // スレッドに終了のフラグを立てる
            p2pSharingThreadExit = true;
        }
        public void StopWaitP2PSharingUpdate()
        {
            // 起動していなかったらここでおしまい
            if (p2pSharingThread == null) return;

            // スレッドに終了のフラグを立てて待機
            p2pSharingThreadExit = true;
            // Joining before the field is cleared ensures the worker no longer touches the async
            // result fields handled below.
            p2pSharingThread.Join();
            p2pSharingThread = null;

            // 各種P2P通信のIAsyncResultが残っていたら終了させる
            if (p2pSharingFindResult != null)
            {
                // Each pending operation is polled every 100 ms until it completes, then ended so
                // it does not stay open.
                while (p2pSharingFindResult != null && p2pSharingFindResult.IsCompleted == false)
                {
                    System.Threading.Thread.Sleep(100);
                }
                if (p2pSharingFindResult != null)
                {
                    try
                    {
                        // The result of the find is not needed; errors from ending it are
                        // swallowed.
                        NetworkSession.EndFind(p2pSharingFindResult);
                    }
                    catch
                    {

                    }
                    p2pSharingFindResult = null;
                }
            }
            if (p2pSharingJoinResult != null)
            {
                while (p2pSharingJoinResult != null && p2pSharingJoinResult.IsCompleted == false)
                {
                    System.Threading.Thread.Sleep(100);
                }
                if (p2pSharingJoinResult != null)
                {
                    try
                    {
                        NetworkSession networkSession = NetworkSession.EndJoin(p2pSharingJoinResult);
                        // A session from a join that finished after the worker stopped is disposed
                        // here.
                        networkSession.Dispose();
                    }
                    catch
                    {

                    }
                    p2pSharingJoinResult = null;
                }
            }
            if (p2pSharingCreateResult != null)
            {
                while (p2pSharingCreateResult != null && p2pSharingCreateResult.IsCompleted == false)
                {
                    System.Threading.Thread.Sleep(100);
                }
                if (p2pSharingCreateResult != null)
                {
                    try
                    {
                        NetworkSession networkSession = NetworkSession.EndCreate(p2pSharingCreateResult);
                        // Same for a session created by a BeginCreate that finished after the
                        // worker stopped.
                        networkSession.Dispose();
                    }
                    catch
                    {

                    }
                    p2pSharingCreateResult = null;
                }
            }
        }

        // P2Pアクセススレッドのスターター
        private void P2PSharingStarterThread()
        {
            // プロセッサ指定
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });

            // もし実行中だったら停止させる
            StopWaitP2PSharingUpdate();

            // スレッド実行
            p2pSharingThread = new Thread(P2PSharingWorkerThread);
            // The flag is reset before Start so the new worker does not see the true value left by
            // the stop above.
            p2pSharingThreadExit = false;
            p2pSharingThread.Start();
        }

        // P2Pアクセススレッド実行中
        private void P2PSharingWorkerThread()
        {
            // プロセッサ指定
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });
            // The worker keeps its own Random for picking which session to join.
            System.Random random = new System.Random();
            try
            {
                // 参加するゲーマーのチョイスは自分が使用しているコントローラから拾う
                IEnumerable<SignedInGamer> localGamers = NetworkSessionComponent.ChooseGamers(NetworkSessionType.PlayerMatch, Program.game.currentGamer.PlayerIndex);
                NetworkSessionProperties networkSessionProperties = new NetworkSessionProperties();
                // Both the search and the session this worker creates set property 0 to 1, so only
                // sessions created by this routine are found.
                networkSessionProperties[0] = 1;

                // ゲーム起動中のセッション検索
                try
                {
                    // A BeginFind that throws leaves the result null.
                    p2pSharingFindResult = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, localGamers, networkSessionProperties, null, null);
                }
                catch
                {
                    p2pSharingFindResult = null;
                }
                if (p2pSharingFindResult != null)
                {
                    // Polls every 100 ms, ending early if a stop is requested.
                    while (p2pSharingFindResult.IsCompleted == false && p2pSharingThreadExit == false)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                if (p2pSharingThreadExit == false)
                {
                    AvailableNetworkSessionCollection availableSessions;
                    try
                    {
                        // The finally clears the field even if EndFind throws, so
                        // StopWaitP2PSharingUpdate will not end the same result again.
                        availableSessions = NetworkSession.EndFind(p2pSharingFindResult);
                    }
                    finally
                    {
                        p2pSharingFindResult = null;
                    }

                    // 未接続のゲームを抽出
                    List<AvailableNetworkSession> notplayingNetworkSessions = availableSessions.ToList();
                    for (int n = 0; n < notplayingNetworkSessions.Count; n++)
                    {
                        // Sessions created below allow 2 gamers, so exactly one open public slot
                        // means a host is waiting alone; full or other sessions are removed, and
                        // n-- keeps the index on the next element after a removal.
                        if (notplayingNetworkSessions[n].OpenPublicGamerSlots != 1)
                        {
                            notplayingNetworkSessions.RemoveAt(n);
                            n--;
                        }
                    }

                    // ゲームが存在したらランダムに接続してデータを受け取る
                    if (notplayingNetworkSessions.Count > 0)
                    {
                        try
                        {
                            // One waiting host is chosen at random among those found.
                            AvailableNetworkSession availableNetworkSession = notplayingNetworkSessions[random.Next(notplayingNetworkSessions.Count)];

                            try
                            {
                                p2pSharingJoinResult = NetworkSession.BeginJoin(availableNetworkSession, null, null);
                            }
                            catch
                            {
                                p2pSharingJoinResult = null;
                            }
                            if (p2pSharingJoinResult != null)
                            {
                                while (p2pSharingJoinResult.IsCompleted == false && p2pSharingThreadExit == false)
                                {
                                    System.Threading.Thread.Sleep(100);
                                }
                            }
                            if (p2pSharingThreadExit == false)
                            {
                                NetworkSession networkSession;
                                try
                                {
                                    // As with the find, the field is cleared in finally whatever
                                    // EndJoin does.
                                    networkSession = NetworkSession.EndJoin(p2pSharingJoinResult);
                                }
                                finally
                                {
                                    p2pSharingJoinResult = null;
                                }
                                try
                                {

                                // こちらのデータを送信する
                                if (p2pSharingThreadExit == false)
                                {
                                    // The joiner sends first; a host that receives any known key
                                    // replies with its own data.
                                    PacketSendP2PSharing(networkSession);
                                }

                                // データが届くまで最大3秒間パケットを受信する
                                if (p2pSharingThreadExit == false)
                                {
                                    // Replies are read with returnSend false, so the joiner does
                                    // not send again.
                                    foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers)
                                    {
                                        System.TimeSpan exitWaitTime = System.TimeSpan.Zero;
                                        while (p2pSharingThreadExit == false
                                            && localGamer.IsDataAvailable == false)
                                        {
                                            networkSession.Update();
                                            PacketGetP2PSharing(networkSession, false);
                                            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000.0 / FPS));
                                            if (localGamer.IsDataAvailable == true)
                                            {
                                                exitWaitTime = System.TimeSpan.Zero;
                                            }
                                            else
                                            {
                                                // Each pass without data adds about one frame of
                                                // time; once the total passes 3 seconds, roughly 180
                                                // passes, waiting stops for that local gamer.
                                                exitWaitTime += System.TimeSpan.FromMilliseconds(1000.0 / FPS);
                                            }
                                            if (exitWaitTime > System.TimeSpan.FromSeconds(3.0)) break;
                                        }
                                    }
                                }

                                }
                                finally
                                {
                                    // The joined session is always disposed, so the worker can
                                    // host its own session next.
                                    networkSession.Dispose();
                                }
                            }
                        }
                        catch
                        {
                        }
                    } // if(notplayingNetworkSessions.Count > 0)
                }

                try
                {
                    // 自分でゲームを立てる
                    if (p2pSharingThreadExit == false)
                    {
                        try
                        {
                            // The session allows 2 gamers with 0 private slots: this host plus one
                            // joiner, which matches the one-open-slot filter used when searching.
                            p2pSharingCreateResult = NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, localGamers, 2, 0, networkSessionProperties, null, null);
                        }
                        catch
                        {
                            p2pSharingCreateResult = null;
                        }
                        if (p2pSharingCreateResult != null)
                        {
                            while (p2pSharingCreateResult.IsCompleted == false && p2pSharingThreadExit == false)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                        if (p2pSharingThreadExit == false)
                        {
                            NetworkSession networkSession;
                            try
                            {
                                networkSession = NetworkSession.EndCreate(p2pSharingCreateResult);
                            }
                            finally
                            {
                                p2pSharingCreateResult = null;
                            }
                            try
                            {

                            // 終了のフラグまでデータ受信
                            while (p2pSharingThreadExit == false)
                            {
                                // As host, the worker replies to each sender once per receive call
                                // and merges what it receives until a stop is requested.
                                PacketGetP2PSharing(networkSession, true);

                                networkSession.Update();
                                // Received data is handled before networkSession.Update each pass;
                                // the loop ends only when the exit flag is set.
                                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000.0 / FPS));
                            }

                            }
                            finally
                            {
                                networkSession.Dispose();
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {

            }
        }

        // データの送信
        private void PacketSendP2PSharing(NetworkSession networkSession)
        {
            // 空データだけ送る
            foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers)
            {
                if (p2pSharingThreadExit) break;
                foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
                {
                    if (p2pSharingThreadExit) break;
                    // ブランクキーで送信
                    PacketWriter packetWriter = new PacketWriter();
                    // Every local gamer first sends a packet carrying only the blank key to every
                    // remote gamer, so the peer gets a known key even when there is nothing else
                    // to share.
                    packetWriter.Write(PacketP2PSharingBlankKey);
                    localGamer.SendData(packetWriter, SendDataOptions.Reliable, remoteGamer);
                }
            }

            // データ配布順を変えてデータを送信する
            if (random.Next(2) % 2 == 0)
            {
                PacketSendP2PSharingRanking(networkSession);
                PacketSendP2PSharingCourse(networkSession);
            }
            else
            {
                PacketSendP2PSharingCourse(networkSession);
                PacketSendP2PSharingRanking(networkSession);
            }
        }
        // ランキングデータの送信
        private void PacketSendP2PSharingRanking(NetworkSession networkSession)
        {
            // One writer is reused; each SendData sends what has been written since the previous
            // send, so each packet carries one course's rankings.
            PacketWriter packetWriter = new PacketWriter();
            foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers)
            {
                if (p2pSharingThreadExit) break;
                foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
                {
                    if (p2pSharingThreadExit) break;
                    for (int n = 0; n < Program.game.systemData.onlineRanking.Count; n++)
                    {
                        if (p2pSharingThreadExit) break;

                        // キーを記録
                        packetWriter.Write(PacketP2PSharingRankingKey);

                        // ランキングのコース名を記録
                        packetWriter.Write(Program.game.systemData.onlineRanking[n].courseName);

                        // コースのランキングを記録
                        packetWriter.Write(Program.game.systemData.onlineRanking[n].ranking.Count);
                        for (int m = 0; m < Program.game.systemData.onlineRanking[n].ranking.Count; m++)
                        {
                            packetWriter.Write(Program.game.systemData.onlineRanking[n].ranking[m].name);
                            packetWriter.Write(Program.game.systemData.onlineRanking[n].ranking[m].timeTick);
                        }

                        localGamer.SendData(packetWriter, SendDataOptions.Reliable, remoteGamer);
                    }
                }
            }
        }

        // コースデータの送信
        private void PacketSendP2PSharingCourse(NetworkSession networkSession)
        {
            // With no course list loaded, no course data is sent.
            if (Program.game.editCourseDataAll == null) return;

            PacketWriter packetWriter = new PacketWriter();
            // 編集データだけ送信
            foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers)
            {
                if (p2pSharingThreadExit) break;
                foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
                {
                    if (p2pSharingThreadExit) break;
                    for (int n = 0; n < Program.game.editCourseDataAll.Count; n++)
                    {
                        if (p2pSharingThreadExit) break;
                        EditCourseData d = Program.game.editCourseDataAll[n];
                        // 有効な編集データの時だけ送信する
                        if (d.IsMyData() && Program.game.editCourseDataAll[n].courseSharingEnable)
                        {
                            // キーを記録
                            packetWriter.Write(PacketP2PSharingCourseKey);

                            // ユニークキー
                            packetWriter.Write(Program.game.editCourseDataAll[n].uniqueKey);

                            // 作者名
                            packetWriter.Write(Program.game.editCourseDataAll[n].creatorName);

                            // コース名
                            packetWriter.Write(Program.game.editCourseDataAll[n].name);

                            // コース配置の実体
                            packetWriter.Write(Program.game.editCourseDataAll[n].floorList.Length);
                            for (int m = 0; m < Program.game.editCourseDataAll[n].floorList.Length; m++)
                            {
                                packetWriter.Write(Program.game.editCourseDataAll[n].floorList[m].floorType);
                                packetWriter.Write(Program.game.editCourseDataAll[n].floorList[m].editOffsetRotY);
                                packetWriter.Write(Program.game.editCourseDataAll[n].floorList[m].editBaseSpeed);
                            }

                            // ランキングリスト
                            packetWriter.Write(Program.game.editCourseDataAll[n].onlineRanking.Count);
                            for (int m = 0; m < Program.game.editCourseDataAll[n].onlineRanking.Count; m++)
                            {
                                packetWriter.Write(Program.game.editCourseDataAll[n].onlineRanking[m].name);
                                packetWriter.Write(Program.game.editCourseDataAll[n].onlineRanking[m].timeTick);
                            }

                            // 評価リスト
                            packetWriter.Write(Program.game.editCourseDataAll[n].evaluation.Count);
                            for (int m = 0; m < Program.game.editCourseDataAll[n].evaluation.Count; m++)
                            {
                                packetWriter.Write(Program.game.editCourseDataAll[n].evaluation[m].name);
                                packetWriter.Write(Program.game.editCourseDataAll[n].evaluation[m].evaluation);
                            }

                            localGamer.SendData(packetWriter, SendDataOptions.Reliable, remoteGamer);
                        }
                    }
                }
            }

            // ここから編集データ以外の通信処理
            if (!p2pSharingThreadExit)
            {
                // 評価の高い降順で送信順を決める
                Dictionary<int, int> priortyTable = new Dictionary<int, int>(Program.game.editCourseDataAll.Count);
                // The second pass forwards courses made by others, scored by the sum of their
                // evaluations.
                for (int n = 0; n < Program.game.editCourseDataAll.Count; n++)
                {
                    // 自分の編集データだったら送信対象から外す
                    if (Program.game.editCourseDataAll[n].IsMyData()) continue;

                    // 評価の総合得点だけ求める
                    int totalScore = 0;
                    foreach (EditCourseData.Evaluation evaluation in Program.game.editCourseDataAll[n].evaluation)
                    {
                        totalScore += evaluation.evaluation;
                    }
                    // Key is the course index and value its total; for example evaluations 3, -1
                    // and 2 give 4.
                    priortyTable.Add(n, totalScore);

                }

                // 降順に並べる
                var packetIndexList = from x in priortyTable orderby x.Value descending select x;

                // 送信処理
                foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers)
                {
                    if (p2pSharingThreadExit) break;
                    foreach (NetworkGamer remoteGamer in networkSession.RemoteGamers)
                    {
                        if (p2pSharingThreadExit) break;

                        foreach (KeyValuePair<int, int> data in packetIndexList)
                        {
                            if (p2pSharingThreadExit) break;
                            int n = data.Key;
                            int totalScore = data.Value;

                            // 評価が-10以下は送信しない
                            if (totalScore >= -9)
                            {
                                // キーを記録
                                packetWriter.Write(PacketP2PSharingCourseKey);

                                // ユニークキー
                                packetWriter.Write(Program.game.editCourseDataAll[n].uniqueKey);

                                // 作者名
                                packetWriter.Write(Program.game.editCourseDataAll[n].creatorName);

                                // コース名
                                packetWriter.Write(Program.game.editCourseDataAll[n].name);

                                // コース配置の実体
                                packetWriter.Write(Program.game.editCourseDataAll[n].floorList.Length);
                                for (int m = 0; m < Program.game.editCourseDataAll[n].floorList.Length; m++)
                                {
                                    packetWriter.Write(Program.game.editCourseDataAll[n].floorList[m].floorType);
                                    packetWriter.Write(Program.game.editCourseDataAll[n].floorList[m].editOffsetRotY);
                                    packetWriter.Write(Program.game.editCourseDataAll[n].floorList[m].editBaseSpeed);
                                }

                                // ランキングリスト
                                packetWriter.Write(Program.game.editCourseDataAll[n].onlineRanking.Count);
                                for (int m = 0; m < Program.game.editCourseDataAll[n].onlineRanking.Count; m++)
                                {
                                    packetWriter.Write(Program.game.editCourseDataAll[n].onlineRanking[m].name);
                                    packetWriter.Write(Program.game.editCourseDataAll[n].onlineRanking[m].timeTick);
                                }

                                // 評価リスト
                                packetWriter.Write(Program.game.editCourseDataAll[n].evaluation.Count);
                                for (int m = 0; m < Program.game.editCourseDataAll[n].evaluation.Count; m++)
                                {
                                    packetWriter.Write(Program.game.editCourseDataAll[n].evaluation[m].name);
                                    packetWriter.Write(Program.game.editCourseDataAll[n].evaluation[m].evaluation);
                                }

                                // Only courses that passed the score check are written and sent.
                                localGamer.SendData(packetWriter, SendDataOptions.Reliable, remoteGamer);
                            }
                        }
                    }
                }
            }
        }

        // データの受信
        private void PacketGetP2PSharing(NetworkSession networkSession, bool returnSend)
        {
            // Lists senders already replied to during this call, so a burst of packets from one
            // peer triggers only one full reply.
            List<NetworkGamer> alreadyReceivedGamer = new List<NetworkGamer>();

            PacketReader packetReader = new PacketReader();
            foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers)
            {
                // 受信可能なデータがあったら復元
                while (p2pSharingThreadExit == false
                    && localGamer.IsDataAvailable)
                {
                    NetworkGamer sender;
                    // Each ReceiveData loads one packet into the reader and reports who sent it.
                    localGamer.ReceiveData(packetReader, out sender);

                    // キーでデータの種類を判別する
                    uint key = packetReader.ReadUInt32();
                    // Unknown keys are dropped without reading the rest; the next ReceiveData
                    // overwrites the reader.
                    if (key == PacketP2PSharingBlankKey
                        || key == PacketP2PSharingRankingKey
                        || key == PacketP2PSharingCourseKey)
                    {
                        // 送信要求が入っていたら送り返す
                        if (p2pSharingThreadExit == false)
                        {
                            // Only the host passes returnSend true; its reply sends all of this
                            // side's data to every remote gamer.
                            if (returnSend && alreadyReceivedGamer.Contains(sender) == false)
                            {
                                PacketSendP2PSharing(networkSession);
                                alreadyReceivedGamer.Add(sender);
                            }
                        }

                        // 受信処理
                        if (p2pSharingThreadExit == false)
                        {
                            // A blank-key packet ends here, having only triggered the reply above.
                            if (key == PacketP2PSharingRankingKey)
                            {
                                PacketGetP2PSharingRanking(networkSession, sender, packetReader);
                            }
                            else if (key == PacketP2PSharingCourseKey)
                            {
                                PacketGetP2PSharingCourse(networkSession, sender, packetReader);
                            }
                        }
                    }
                }
            }
        }

        // ランキングデータの受信
        private void PacketGetP2PSharingRanking(NetworkSession networkSession, NetworkGamer sender, PacketReader packetReader)
        {
            // ランキングの識別名を取得
            string courseName = packetReader.ReadString();

            // ランキング数を取得
            int rankingNum = packetReader.ReadInt32();
            // Arguments are evaluated left to right, so each entry's name is read before its
            // timeTick, matching the send order.
            for (int n = 0; n < rankingNum; n++)
            {
                // ランキングを更新する
                AddRanking(systemData.onlineRanking, courseName, packetReader.ReadString(), packetReader.ReadInt64(), false, SystemData.FixedOnlineRankingMax);
            }
        }

        // 受信した要素数がパケットの残りバイト数に収まるか確認する
        private static bool IsPacketCountReadable(PacketReader packetReader, int count, int minEntrySize)
        {
            // Rejects negative counts and counts that cannot fit in the bytes left; for example
            // 120 bytes left with 12-byte floors allows at most 10.
            return count >= 0 && count <= (packetReader.Length - packetReader.Position) / minEntrySize;
        }

        // コースデータの受信
        private void PacketGetP2PSharingCourse(NetworkSession networkSession, NetworkGamer sender, PacketReader packetReader)
        {
            EditCourseData editCourseData = new EditCourseData();
            // Fields not carried in the packet keep the values SetDefault gives them.
            editCourseData.SetDefault();

            // ユニークキーを取得
            editCourseData.uniqueKey = packetReader.ReadInt64();

            // 作者名を取得
            editCourseData.creatorName = packetReader.ReadString();

            // コース名を取得
            editCourseData.name = packetReader.ReadString();

            // コース配置の実体を取得
            int floorNum = packetReader.ReadInt32();
            // A floor is at least an int and two floats, 12 bytes; a course whose counts do not
            // fit is dropped before anything is stored.
            if (!IsPacketCountReadable(packetReader, floorNum, sizeof(int) + sizeof(float) + sizeof(float))) return;
            editCourseData.floorList = new EditCourseData.Floor[floorNum];
            for (int n = 0; n < floorNum; n++)
            {
                editCourseData.floorList[n].floorType = packetReader.ReadInt32();
                editCourseData.floorList[n].editOffsetRotY = packetReader.ReadSingle();
                editCourseData.floorList[n].editBaseSpeed = packetReader.ReadSingle();
            }

            // ランキングリストを取得
            int rankingNum = packetReader.ReadInt32();
            // Each ranking entry is at least a 1-byte string length plus an 8-byte long.
            if (!IsPacketCountReadable(packetReader, rankingNum, 1 + sizeof(long))) return;
            editCourseData.onlineRanking = new List<SystemData.RankingList.Ranking>(rankingNum);
            for (int n = 0; n < rankingNum; n++)
            {
                SystemData.RankingList.Ranking ranking = new SystemData.RankingList.Ranking();
                ranking.name = packetReader.ReadString();
                ranking.timeTick = packetReader.ReadInt64();
                editCourseData.onlineRanking.Add(ranking);
            }

            // 評価リストを取得
            int evaluationNum = packetReader.ReadInt32();
            // Each evaluation is at least a 1-byte string length plus a 4-byte int.
            if (!IsPacketCountReadable(packetReader, evaluationNum, 1 + sizeof(int))) return;
            editCourseData.evaluation = new List<EditCourseData.Evaluation>(evaluationNum);
            for (int n = 0; n < evaluationNum; n++)
            {
                EditCourseData.Evaluation evaluation = new EditCourseData.Evaluation();
                evaluation.name = packetReader.ReadString();
                evaluation.evaluation = packetReader.ReadInt32();
                editCourseData.evaluation.Add(evaluation);
            }

            // コースの情報から重複チェックを行う
            bool newCourseFlag = true;
            int coursesCount = Program.game.editCourseDataAll.Count;
            int floorsCount = editCourseData.floorList.Length;
            int courseExistsIndex = -1;
            bool allFloorCheckOK;
            for (int n = 0; n < coursesCount; n++)
            {
                // A stored course matches only if name, creator, uniqueKey and floor count are all
                // equal; any difference skips it without comparing floors.
                if (
                    Program.game.editCourseDataAll[n].name != editCourseData.name ||
                    Program.game.editCourseDataAll[n].creatorName != editCourseData.creatorName ||
                    Program.game.editCourseDataAll[n].uniqueKey != editCourseData.uniqueKey ||
                    Program.game.editCourseDataAll[n].floorList.Length != floorsCount)
                    continue;

                allFloorCheckOK = true;
                for (int m = 0; m < floorsCount; m++)
                {

                    // Floors are compared one by one with the Floor type's != operator; the first
                    // difference rejects this candidate.
                    if (Program.game.editCourseDataAll[n].floorList[m] != editCourseData.floorList[m])
                    {
                        allFloorCheckOK = false;
                        break;
                    }
                }

                if (!allFloorCheckOK)
                    continue;
                
                newCourseFlag = false;
                courseExistsIndex = n;
                break;
            }

            // 新規コースだったらそのまま追加
            if (newCourseFlag)
            {
                // A course not stored yet is marked new, tagged with the sending peer's gamertag,
                // appended, and its index queued for saving.
                editCourseData.newFlag = true;
                editCourseData.courseSharingName = sender.Gamertag;
                Program.game.editCourseDataAll.Add(editCourseData);
                Program.game.editCourseDataAllUpdateIndex.Add(Program.game.editCourseDataAll.Count - 1);
            }
            // 既存データだったらランキングと評価のみ更新
            else
            {
                // NEWの有無は一度入手しているか保存した時のみ入れる
                editCourseData.newFlag = Program.game.editCourseDataAll[courseExistsIndex].newFlag;

                // 他人の作ったコースだったら入手者名を通知する
                if (!Program.game.editCourseDataAll[courseExistsIndex].IsMyData())
                {
                    // For the player's own course, courseSharingName stays at the value SetDefault
                    // gave it.
                    editCourseData.courseSharingName = sender.Gamertag;
                }

                // ローカルと保持しているデータだったら公開設定、
                // dataIndex（内部管理用）、localRanking（ローカルランキング）の値を記録
                editCourseData.courseSharingEnable = Program.game.editCourseDataAll[courseExistsIndex].courseSharingEnable;
                editCourseData.dataIndex = Program.game.editCourseDataAll[courseExistsIndex].dataIndex;
                editCourseData.localRanking = Program.game.editCourseDataAll[courseExistsIndex].localRanking;

                // ランキングリストを更新する
                for (int n = 0; n < editCourseData.onlineRanking.Count; n++)
                {
                    // Received rankings merge into the stored list with one entry per name, each
                    // name keeping its faster time, capped at EditOnlineRankingMax.
                    AddRanking(Program.game.editCourseDataAll[courseExistsIndex].onlineRanking, editCourseData.onlineRanking[n].name, editCourseData.onlineRanking[n].timeTick, false, EditCourseData.EditOnlineRankingMax);
                }
                // The new object takes the merged list itself, not a copy.
                editCourseData.onlineRanking = Program.game.editCourseDataAll[courseExistsIndex].onlineRanking;

                // 評価リストを更新する
                for (int n = 0; n < editCourseData.evaluation.Count; n++)
                {
                    // Received evaluations overwrite values for known names and put unknown names
                    // at the front, capped at EditEvaluationMax.
                    AddEvaluation(Program.game.editCourseDataAll[courseExistsIndex].evaluation, editCourseData.evaluation[n].name, editCourseData.evaluation[n].evaluation, EditCourseData.EditEvaluationMax);
                }
                editCourseData.evaluation = Program.game.editCourseDataAll[courseExistsIndex].evaluation;

                // 更新したデータをグローバル変数に代入
                Program.game.editCourseDataAll[courseExistsIndex] = editCourseData;
                // The stored course object is replaced and its index queued for saving, even if
                // nothing changed.
                Program.game.editCourseDataAllUpdateIndex.Add(courseExistsIndex);
            }
        }
    }
}
