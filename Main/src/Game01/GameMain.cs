/*
 * Declares the shared state of the partial GameMain screen: tuning constants, XNA render targets
 * and effects, game objects, lights, particle systems, network packet objects, static
 * collision-thread handles, and edit-mode and how-to-play fields. The constructor only stores the
 * network session, game data list and optional course data, and creates a new packet writer and
 * reader. Every other field starts at its C# default (null, zero or false) unless it has an
 * initializer here, so other parts of the class must assign it before use.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using BraveFen;

namespace Main.Game01
{
    public partial class GameMain : GameScreen
    {
        #region define
        
        /// <summary>
        /// Public const values are copied into any assembly that references them when it is
        /// compiled, so changing one here means those callers must be rebuilt to see the new value.
        /// </summary>
        public const float StartPosX = -150;
        public const float StartPosX_HowToPlay = 628;

        public const int HowToPlayReplaseFloor= 12;
        public const float HowToPlayMessageBoxPosY= 280;

        public const int FramesBetweenPackets = 3;

        public const int PointLightMax = 64;

        public const int ScoreAttackEnemyMax = 6;
        public const int TimeAttackEnemyMax = 10;

        #endregion

        /// <summary>
        /// The network session is stored as given with no null check; editCourseData is a nullable
        /// struct, so passing null is allowed and is kept as null.
        /// </summary>
        public GameMain(NetworkSession network, GameDataList gameDataList, EditCourseData? editCourseData)
        {
            this.networkSession = network;
            // Each GameMain gets its own writer and reader, so packet buffers are not shared
            // between screen instances.
            this.packetWriter = new PacketWriter();
            this.packetReader = new PacketReader();

            this.gameDataList = gameDataList;
            this.editCourseData = editCourseData;
        }

        #region Graphics
        RenderTarget2D colorRT;
        RenderTarget2D dofRT;
        RenderTarget2D normalRT;
        RenderTarget2D depthRT;
        RenderTarget2D lightRT;
        RenderTarget2D specularRT;
        /// <summary>
        /// These binding arrays let several render targets be bound together as multiple render
        /// targets in one call; like the targets above, they stay null until assigned elsewhere in
        /// the class.
        /// </summary>
        RenderTargetBinding[] renderGBufferBindings;
        RenderTargetBinding[] renderLightBufferBindings;

        Effect clearBufferEffect;
        Effect directionalLightEffect;
        Effect pointLightEffect;
        Effect finalCombineEffect;

        public BloomComponent_DS_DepthOfField bloom;

        TextureCube bgSkyboxTexture;
        Effect bgSkySphereEffect;
        EffectParameter bgSkySphereEffectParametersViewMatrix;
        EffectParameter bgSkySphereEffectParametersProjectionMatrix;
        Model bgSkySphere;
        AsCamera bgSkySphereCamera;

        AsModel plateShadow;

        #endregion

        #region GameDatas

        public GameDataList gameDataList;

        public int playerNum;

        public Camera camera;
        public Map map;
        public Character[] character;
        public List<Character> characterSort;//ゲームオーバー用のソートリスト
        public Enemy[] enemy;
        public CharacterBase[] characterList;

        public TimeSpan screenTimeTotal;
        public TimeSpan gameTimeTotal;

        #region Light

        public Vector3 directionalLightVector;
        public Color directionalLightColor;

        AsModel sphereModel;
        public List<PointLight> pointLightList;

        ObjectInstance_DS_PointLight instancePointLightCullClockwise;
        ObjectInstance_DS_PointLight instancePointLightCullCounterClockwise;

        #endregion

        #region Effects

        public ParticleSystem_DeferredShading smokeParticle;
        public ParticleSystem_DeferredShading landingParticle;
        public ParticleSystem_DeferredShading hitParticle;
        public ParticleSystem_DeferredShading starParticle;
        public ParticleSystem_DeferredShading effect00_00;
        public ParticleSystem_DeferredShading effect00_01;

        public Effect motionBlurEffect;

        #endregion

        #region Network

        public NetworkSession networkSession;
        public PacketWriter packetWriter;
        public PacketReader packetReader;
        public uint updateCount;
        public bool networkResultFlag;
        public int framesSinceLastSend = 0;

        #endregion

        #region Thread

        /// <summary>
        /// These fields are static, so every GameMain instance shares them and they outlive any
        /// single screen. Each numbered group (3, 4, 5) pairs a character list and GameTime with a
        /// thread and two AutoResetEvents; each Set on an AutoResetEvent releases a single waiting
        /// thread and then resets by itself.
        /// </summary>
        public static List<CharacterBase> threadCharacter4;
        public static GameTime threadGameTime4;
        public static System.Threading.Thread collisionMapThread4;//衝突判定専用スレッド
        public static System.Threading.AutoResetEvent collisionMapThreadStart4;
        public static System.Threading.AutoResetEvent collisionMapThreadEnd4;

        public static List<CharacterBase> threadCharacter5;
        public static GameTime threadGameTime5;
        public static System.Threading.Thread collisionMapThread5;//衝突判定専用スレッド
        public static System.Threading.AutoResetEvent collisionMapThreadStart5;
        public static System.Threading.AutoResetEvent collisionMapThreadEnd5;

        public static List<CharacterBase> threadCharacter3;
        public static GameTime threadGameTime3;
        public static System.Threading.Thread collisionMapThread3;//衝突判定専用スレッド
        public static System.Threading.AutoResetEvent collisionMapThreadStart3;
        public static System.Threading.AutoResetEvent collisionMapThreadEnd3;

        #endregion

        #endregion

        #region StateUpdate

        public STATE state;
        public TimeSpan stateTime;

        #region Edit Parameter

        #region local

        private int editFloorListCursor;
        private int editFloorCursorScrollMove;
        private float editFloorCursorScrollPower;
        private TimeSpan editFloorCursorScrollTime;
        private int editFloorScrollPressCount;

        #endregion

        #region public
        
        public float editFloorCursorActiveTime;
        public int editFloorInsertCursor;
        public int editFloorEditStartCursor;
        public int editFloorEditEndCursor;

        /// <summary>
        /// This copy list starts as null and must be created before any floor is added to it.
        /// </summary>
        public List<EditCourseData.Floor> editFloorEditCopyList;

        /// <summary>
        /// This is the only edit field with an initializer, so it starts out true while the other
        /// edit values start at zero or null.
        /// </summary>
        public bool editEditInfoDisp = true;
        public EditCourseData? editCourseData;

        public EditMode editMode;
        public EditRun editRun;
        /// <summary>
        /// These two backups are private, so only code inside GameMain can read or restore them.
        /// </summary>
        private float editOffsetRotYBackup;
        private float editBaseSpeedBackup;

        #endregion

        #endregion

        #region HowToPlay Parameter

        /// <summary>
        /// Four private float settings share one declaration with starting values; as instance
        /// fields, each new GameMain begins from these values rather than from anything a previous
        /// screen left behind.
        /// </summary>
        private float blur=3, focal =1780,focaldistance=0.003f, reduceColor = 0.4f;

        Texture2D windowTexture;
        Texture2D buttonATexture;
        Texture2D buttonBTexture;
        Texture2D buttonXTexture;
        Texture2D buttonYTexture;
        Texture2D buttonLBTexture;
        Texture2D buttonRBTexture;
        Texture2D buttonLTTexture;
        Texture2D buttonRTTexture;
        Texture2D buttonBackTexture;
        Texture2D dPad_udTexture;
        Texture2D leftThumbstick_udTexture;
        Texture2D rightThumbstickTexture;
        Texture2D rightThumbstick_lrTexture;

        public HowToPlayState howToPlayState;
        public uint howToPlayPress;
        public Vector2 howToPlayLStick;

        HowToPlayDefault howToPlayMessageBox;

        #endregion

		#endregion
    }
}
