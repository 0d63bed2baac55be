/*
 * Simulates one character on a course of stacked floors, held, outside knockdown states, on a
 * circle of radius 290 about the Y axis with local X velocity turned along it. UpdateBefore
 * commits the state requested through ChangeState, Update reads ground contact, picks the next
 * state and moves, and UpdateEnd carries the character with a moving floor. CollisionMap pushes
 * the body boxes out of floor triangles and sets ground flags that Update clears after reading, so
 * it must run between Updates for contact to count. Online, the owning machine decides transitions
 * and sends packets that the Read methods replay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BraveFen;
using SkinnedModel;

namespace Main.Game01
{
    /// <summary>
    /// プレイアブルキャラクターの基底クラスです
    /// </summary>
    public abstract class CharacterBase
    {
        #region 定数
        /// <summary>状態の列挙型です</summary>
        public enum STATE
        {
            /// <summary>
            /// The order of these values matters. STATE_SEPALETE groups them by contiguous integer
            /// ranges, and animClip is indexed by the integer value. CreateModel fetches each clip
            /// by the value's ToString() name, so every name here must also exist as an animation
            /// clip in the skeleton asset. Inserting a value shifts every later group boundary
            /// unless STATE_SEPALETE is changed to match.
            /// </summary>
            Stand,
            Crouch,
            Walk,
            Run,
            Slip,
            Landing,
            TerminalFront,
            TerminalBack,
            Jump,
            Gliding,
            TriangleJump,
            Caught,
            Clamber,
            Descend,
            AttackFront,
            JumpUpBreak,
            JumpAttackFront,
            DownFront,
            DownBack,
            DownLoopFront,
            DownLoopBack,
            DownNowFront,
            DownNowBack,
            DownUpFront,
            DownUpBack,
            Repair,
            /// <summary>
            /// Total is not a real state. It equals the number of states (26), sizes animClip,
            /// bounds the clip-loading loop in CreateModel and closes the Repair range.
            /// </summary>
            Total
        }
        /// <summary>STATE列挙型のサブグループ分けです</summary>
        public enum STATE_SEPALETE
        {
            /// <summary>
            /// Each group is the half-open range from Begin up to but not including End, and every
            /// End equals the next Begin. Traced against STATE: Ground holds Stand through
            /// TerminalBack (0–7); Jump holds Jump, Gliding and TriangleJump (8–10); Caught holds
            /// Caught, Clamber and Descend (11–13); Attack holds only AttackFront (14); JumpAttack
            /// holds JumpUpBreak and JumpAttackFront (15–16).
            /// </summary>
            GroundBegin = STATE.Stand,
            GroundEnd = STATE.Jump,
            JumpBegin = STATE.Jump,
            JumpEnd = STATE.Caught,
            CaughtBegin = STATE.Caught,
            CaughtEnd = STATE.AttackFront,
            AttackBegin = STATE.AttackFront,
            AttackEnd = STATE.JumpUpBreak,
            JumpAttackBegin = STATE.JumpUpBreak,
            JumpAttackEnd = STATE.DownFront,
            /// <summary>
            /// The knockdown groups split as Down = DownFront, DownBack, DownLoopFront,
            /// DownLoopBack (17–20), DownNow = DownNowFront, DownNowBack (21–22) and DownUp =
            /// DownUpFront, DownUpBack (23–24). IsStateDownAll spans 17 up to 25, so all three
            /// groups count for it, and Repair is 25 alone.
            /// </summary>
            DownBegin = STATE.DownFront,
            DownEnd = STATE.DownNowFront,
            DownNowBegin = STATE.DownNowFront,
            DownNowEnd = STATE.DownUpFront,
            DownUpBegin = STATE.DownUpFront,
            DownUpEnd = STATE.Repair,
            RepairBegin = STATE.Repair,
            RepairEnd = STATE.Total,
        }
        /// <summary>DrawSpriteのパス番号です</summary>
        public static class DrawType { public const int OpaqueEffect = 0, ShadowEffect = 1; }

        /// <summary>アバターの高さ</summary>
        protected const float MetreSize = 30.0f;
        /// <summary>高さ方向に掛かる重力値</summary>
        protected const float Gravity = -0.08172209f;
        /// <summary>コースアウト・評議１</summary>
        protected const float CourseOutLevel1Y = -85.0f;
        /// <summary>コースアウト・評議２</summary>
        protected const float CourseOutLevel2Y = -300.0f;
        /// <summary>コースアウト・復帰するY座標</summary>
        protected const float CourseReturnY = 300.0f - 150.0f;
        /// <summary>掴まった時掴まり場所からの高さ</summary>
        protected const float CaughtHeight = 44.0f;
        /// <summary>ぶら下がり時で冒頭からの頭までの高さ</summary>
        protected const float CaughtHeadHeight = 6.0f;
        /// <summary>掴まった時の左右のオフセット値</summary>
        protected const float CaughtLengthSepalate = 16.0f;
        /// <summary>歩行速度</summary>
        protected const float WalkSpeed = 0.3f;
        /// <summary>走行速度</summary>
        protected const float RunSpeed = 0.6f;
        /// <summary>最大歩行速度</summary>
        protected const float WalkMaxSpeed = 0.8f;
        /// <summary>最大走行速度</summary>
        protected const float RunMaxSpeed = 1.6f;
        /// <summary>地上移動で速度が変化する率</summary>
        protected const float GroundSpeedChangeRate = 0.4f;
        /// <summary>空中移動で速度が変化する率</summary>
        protected const float JumpSpeedChangeRate = 0.5f;
        /// <summary>スリップで分裂するスピード</summary>
        protected const float SlipSeparateSpeed = 0.7f;
        /// <summary>ジャンプ走行時に建物から飛び出る速度差分</summary>
        protected const float JumpAddRunSpeed = 0.2f;
        /// <summary>ジャンプしゃがみ時に建物から飛び出る速度差分</summary>
        protected const float JumpAddCrouchSpeed = 0.13f;
        /// <summary>歩き時にジャンプ方向に移動する速度</summary>
        protected const float JumpWalkSpeed = 0.04f;
        /// <summary>走り時にジャンプ方向に移動する速度</summary>
        protected const float JumpRunSpeed = 0.08f;
        /// <summary>ジャンプ時の平行移動速度</summary>
        protected const float TriangleJumpXSpeed = 2.0f;
        /// <summary>ジャンプ時の垂直移動速度</summary>
        protected const float TriangleJumpYSpeed = 2.0f;
        /// <summary>スリップ時の減速率</summary>
        protected const float SlipSlowDownSpeed = 0.96f;
        /// <summary>ブースト移動時の速度倍率</summary>
        protected const float BoostRateSpeed = 2.0f;
        /// <summary>ブースト移動時の速度倍率跳越時</summary>
        protected const float BoostJumpRateSpeed = 1.25f;
        /// <summary>衝突・壁ずりで速度低下する速度</summary>
        protected const float CollisionLossSpeed = 0.1f;
        /// <summary>コースアウト・画面下方向移動スピード</summary>
        protected const float CourseOutDownY = 2.0f;
        /// <summary>コースアウト・画面奥方向移動スピード</summary>
        protected const float CourseOutDownZ = 2.0f;
        /// <summary>アッパーブレイク下方ベクトル</summary>
        protected const float UpBreakMirrorPower = -1.5f;

        /// <summary>何フレームのチェックを地面に接していないとみなすか</summary>
        protected const int UnGroundCountNum = 6;

        /// <summary>衝突の足元X半径</summary>
        protected const float CollisionXRadius = 5.0f;
        /// <summary>衝突の足元Y半径</summary>
        protected const float CollisionZRadius = 5.0f;
        /// <summary>衝突のY方向オフセット・下限</summary>
        protected const float CollisionYRadiusDown = -11.0f;
        /// <summary>衝突のY方向オフセット・通常</summary>
        protected const float CollisionYRadiusNormal = 22.0f;
        /// <summary>衝突のY方向オフセット・対しゃがみ</summary>
        protected const float CollisionYRadiusShort = 13.0f;
        /// <summary>ジャンプすることにより視点Y座標が変化する量</summary>
        protected const float CollisionYPosJump = 25.0f;

        /// <summary>得点の列挙型(コースアウト時)</summary>
        public const int PointCourseOut = -100;
        /// <summary>得点の列挙型(敵攻撃ヒット時)</summary>
        public const int PointAttack = 100;
        /// <summary>得点の列挙型(ブロック破壊時)</summary>
        public const int PointBlockBreak = 10;
        /// <summary>得点の列挙型(ダウン時)</summary>
        public const int PointDown = -100;

        /// <summary>パケット受信時のクロック同調スパンのInt値です</summary>
        protected const int PacketClockDeltaNum = 100;

        /// <summary>パケット受信用のレンダーターゲットのY軸方向の大きさです</summary>
        protected const int RenderTextureSize = 256;
        /// <summary>パケット受信用のレンダーターゲットを表示するスプライトのY軸方向の大きさです</summary>
        protected const int RenderSpriteSize = 256;

        /// <summary>アルゴリズム用の当たり判定に使う光線の数です</summary>
        protected const int AlgoCollisionRayCalcNum = 7;

        /// <summary>ジャンプの速度テーブル</summary>
        protected float[] JumpSpeed = new float[] { 2.0f, 2.0f, 2.04f, 2.08f, 2.12f, 2.16f, 2.2f, 2.24f, 2.28f, 2.32f, 2.36f, 2.36f, 2.4f, 2.4f };
        /// <summary>チェックポイント到着順位ごとの得点</summary>
        public readonly int[] PointCheckPointRank = new int[] { 400, 200, 100, 50 };
        /// <summary>ゴール到着順位ごとの得点</summary>
        public readonly int[] PointGoalRank = new int[] { 2000, 1000, 500, 250 };
        #endregion
        #region アルゴリズム系の列挙型
        /// <summary>COMのAI更新間隔の列挙型です</summary>
        public enum AlgoType
        {
            /// <summary>
            /// CollisionMap branches on this value. Enemy characters get a downward foot probe on
            /// every call. Com characters get the upper-floor and current-floor ring rays on every
            /// second call. Player characters get neither. IsNetSelf also treats Player specially
            /// on a client machine.
            /// </summary>
            Player,
            Com,
            Enemy
        }
        /// <summary>上階リング検索の列挙型です</summary>
        protected enum AlgoUpFloorSearchType
        {
            /// <summary>
            /// Each value indexes one ray of the upper-floor search built in CollisionMap. Up,
            /// UpRight and UpLeft cast straight up from the position and from copies turned ±5.625°
            /// about the Y axis. Right and Left start near head height and slant sideways and down.
            /// Total sizes the ray and result arrays.
            /// </summary>
            Up,
            UpRight,
            UpLeft,
            Right,
            Left,
            Total
        }
        /// <summary>現階リング検索の列挙型です</summary>
        protected enum AlgoNowFloorSearchType
        {
            /// <summary>
            /// Indexes the three downward rays of the current-floor search: one from the position
            /// and two from copies turned ±5.625° about the Y axis. Total sizes the arrays.
            /// </summary>
            Down,
            DownRight,
            DownLeft,
            Total
        }
        /// <summary>当たり判定の種類の列挙型です</summary>
        protected enum MapCollisionType
        {
            /// <summary>
            /// Left and Right pick which half-width side box a collision pass uses. CollisionMap
            /// keeps Total as the value before any hit, and its switch treats Total as contact on
            /// both sides.
            /// </summary>
            Left,
            Right,
            Total
        }
        /// <summary>アルゴリズム用の当たり判定結果の構造体です</summary>
        protected struct AlgoCollisionResult
        {
            /// <summary>リング検索の上下の情報</summary>
            public int floorIndex;
            /// <summary>リング検索の前後の情報</summary>
            public int blockIndex;
            /// <summary>リングまでの距離</summary>
            public float length;
            /// <summary>初期化処理を行います</summary>
            public void Init()
            {
                // A default struct would read as floor 0, block 0 at distance 0, which IsEnable
                // accepts, so every result is reset here before a search. The -1 indices mean no
                // ring, and float.MaxValue lets the first hit of any length replace it.
                floorIndex = -1;
                blockIndex = -1;
                length = float.MaxValue;
            }
            /// <summary>リングが有効かチェックします</summary>
            public bool IsEnable() { return ((floorIndex >= 0) && (blockIndex >= 0) && (length < Map.FloorSapalateHeightSize * 1.2f)); }
        }
        /// <summary>地形の当たり判定の計算予約情報のクラスです</summary>
        public class MapCollisionCalcData
        {
            /// <summary>床ごとの計算予約フラグ</summary>
            public bool[] floorCalcEnableFlag;
            /// <summary>ブロックごとの計算予約フラグ</summary>
            public List<bool[]> blockCalcEnableFlag;
            /// <summary>計算用の三角形の頂点</summary>
            public Vector3[] triV;
            /// <summary>コンストラクタです</summary>
            /// <param name="map">対象のマップ</param>
            public MapCollisionCalcData(Map map)
            {
                // Flags are indexed [floor][block], with sizes copied from the map when this
                // object is built. The object must therefore be rebuilt through
                // FloorListDataRefresh whenever the map's floor list or a floor's block count
                // changes, or CollisionMap will index past an array end.
                floorCalcEnableFlag = new bool[map.floorList.Count];
                blockCalcEnableFlag = new List<bool[]>(map.floorList.Count);
                for (int i = 0; i < map.floorList.Count; i++)
                {
                    // One flag array per floor, with one entry per block of that floor. They are
                    // added in floor order, so a list position equals its floor index.
                    blockCalcEnableFlag.Add(new bool[map.floorList[i].block.Length]);
                }
                // Scratch storage for the three world-space vertices of the triangle being tested.
                // It is reused for every plane, so the narrow phase allocates nothing.
                triV = new Vector3[3];
            }
        }
        #endregion

        #region オブジェクト総合変数
        /// <summary>所属する画面のオブジェクト</summary>
        public GameMain screen;
        /// <summary>キャラクター配列のインデックス</summary>
        public int index;
        /// <summary>操作権を持たない場合はtrue</summary>
        public bool com;
        /// <summary>アルゴリズムの種類</summary>
        public AlgoType algoType;

        /// <summary>メインモデル</summary>
        public AsAvatarModel model;
        /// <summary>通常時の環境光</summary>
        public Vector3 AvatarAmbientLightColor;
        /// <summary>オブジェクト位置</summary>
        public Vector3 pos;
        /// <summary>オブジェクト角度</summary>
        public Vector3 rot;
        /// <summary>オブジェクト移動量</summary>
        public Vector3 vec;
        /// <summary>死亡前ワールド位置</summary>
        public Vector3 posbef;

        /// <summary>描画用座標指定係数</summary>
        public float currentSmoothing;
        /// <summary>描画用座標</summary>
        public Vector3 smoothingPos;
        /// <summary>計算用座標</summary>
        public Vector3 smoothingPosPrev;

        /// <summary>オブジェクトへの追加分の移動量</summary>
        public Vector3? posAddNext;
        /// <summary>オブジェクトへの移動量(計算終了後に強制上書き)</summary>
        public Vector3? vecNext;

        /// <summary>前回位置・回転行列</summary>
        public Matrix worldPrev;

        /// <summary>ゴール到着フラグです</summary>
        public bool goalDone;
        #endregion

        #region 地面情報の変数
        /// <summary>真下光線の判定が成立ならtrue</summary>
        protected bool groundEnable;
        /// <summary>左光線の判定が成立ならtrue</summary>
        protected bool groundLeftEnable;
        /// <summary>右光線の判定が成立ならtrue</summary>
        protected bool groundRightEnable;
        /// <summary>光線の衝突が成立ならtrue</summary>
        protected bool collisionEnable;
        /// <summary>地面の三角形プリミティブ</summary>
        protected Vector3[] mapCollsionPrimitive;
        /// <summary>地面の法線</summary>
        protected Vector3 mapCollsionNormal;
        /// <summary>地面の索敵ポリゴンのインデックス</summary>
        protected int mapCollsionFloorIndex = -1;
        /// <summary>地面のポリゴンの物質特性</summary>
        protected Map.MaterialType mapCollsionMaterial;
        /// <summary>地面の平面ポインタ</summary>
        protected Map.FloorCollisionList.Plane mapCollsionPlane;
        /// <summary>キャラクターの地形データ</summary>
        protected CharacterBase mapCollsionCharBase;

        /// <summary>ぶら下がり情報用の三角形プリミティブ</summary>
        protected Vector3[] mapCaughtPrimitive;
        /// <summary>ぶら下がり情報用の平面ポインタ</summary>
        protected Map.FloorCollisionList.Plane mapCaughtPlane;
        /// <summary>ぶら下がり情報用の法線</summary>
        protected Vector3 mapCaughtNormal;
        /// <summary>ぶら下がり情報用の判定対象のポリゴンのある階層</summary>
        protected int mapCaughtFloorIndex = -1;

        /// <summary>キャラクター周囲で判定対象になる索敵敵ポリゴンの階層</summary>
        public int mapCharAreaFloorIndex;
        #endregion

        #region 操作系情報の変数
        /// <summary>ジャンプのボタン連続押しのカウンタ</summary>
        protected int jumpPressCount;
        /// <summary>ジャンプのしゃがみ方向移動継続フラグ</summary>
        protected bool jumpCrouchAdd;
        /// <summary>掴まった時の移動完了フラグ</summary>
        protected bool caughtDone;
        /// <summary>ジャンプ攻撃完了フラグ</summary>
        protected bool jumpAttackDone;

        /// <summary>掴まった時の階層ポリゴンのある階層アドレス</summary>
        public int caughtFloorIndex;
        /// <summary>掴まった時のブロックポリゴンのあるブロックアドレス</summary>
        public int caughtBlockIndex;
        /// <summary>掴まっている情報として確定する階層アドレス</summary>
        protected int caughtDoneFloorIndex;
        /// <summary>掴まっている情報として確定するブロックアドレス</summary>
        protected int caughtDoneBlockIndex;

        /// <summary>掴んでいる地形の描画位置</summary>
        protected Vector3 caughtPrimitivePos;
        /// <summary>掴んでいる地形を基準にした描画位置(修正前)</summary>
        protected Vector3 caughtPos;

        /// <summary>リペア中の場所の情報の階層アドレス</summary>
        public int repairFloorIndex;
        /// <summary>リペア中の場所の情報のブロックアドレス</summary>
        public int repairBlockIndex;
        #endregion

        #region 当たり判定の変数
        /// <summary>足元が地面に接していない場合のフレーム数</summary>
        protected int ungroundCount;
        /// <summary>左足元が地面に接していない場合のフレーム数</summary>
        protected int ungroundLeftCount;
        /// <summary>右足元が地面に接していない場合のフレーム数</summary>
        protected int ungroundRightCount;

        /// <summary>左腕の球コリジョン</summary>
        public AsCollision.Sphere attackCollsionLeft;
        /// <summary>右腕の球コリジョン</summary>
        public AsCollision.Sphere attackCollsionRight;
        /// <summary>左腕ジャンプの球コリジョン</summary>
        public AsCollision.Sphere jumpAttackCollsionLeft;
        /// <summary>右腕ジャンプの球コリジョン</summary>
        public AsCollision.Sphere jumpAttackCollsionRight;
        /// <summary>被弾のカプセルコリジョン</summary>
        public AsCollision.Capsule hitCollsion;
        /// <summary>キャラクター同士の箱コリジョン</summary>
        public AsCollision.OBB charCollsion;
        /// <summary>地面の箱コリジョン・上下情報込み</summary>
        public AsCollision.OBB mapCollsionTotal;
        /// <summary>[左壁衝突用]左地形の箱コリジョン</summary>
        public AsCollision.OBB_EX mapCollsionLeft;
        /// <summary>[右壁衝突用]右地形の箱コリジョン</summary>
        public AsCollision.OBB_EX mapCollsionRight;
        /// <summary>衝突する順番の情報</summary>
        protected bool mapCollsionCalcMove;
        /// <summary>利用する地形データ</summary>
        public MapCollisionCalcData mapCollsionCalcData;

        /// <summary>計算用の攻撃の球コリジョン</summary>
        public AsCollision.Sphere attackCollsionCalc = new AsCollision.Sphere();
        /// <summary>計算用の被弾のカプセルコリジョン</summary>
        public AsCollision.Capsule hitCollsionCalc = new AsCollision.Capsule();
        /// <summary>計算用のキャラクター同士の箱コリジョン</summary>
        public AsCollision.OBB charCollsionCalc = new AsCollision.OBB();
        /// <summary>計算用の敵の箱コリジョン</summary>
        public AsCollision.OBB enemyCollsionCalc = new AsCollision.OBB();
        /// <summary>計算用の地面の箱コリジョン</summary>
        public AsCollision.OBB mapCollsionTotalCalc = new AsCollision.OBB();
        /// <summary>計算用の左地形の箱コリジョン</summary>
        public AsCollision.OBB_EX mapCollsionLeftCalc = new AsCollision.OBB_EX();
        /// <summary>計算用の右地形の箱コリジョン</summary>
        public AsCollision.OBB_EX mapCollsionRightCalc = new AsCollision.OBB_EX();

        /// <summary>復活位置探索の光線(基準)</summary>
        protected Ray[] mapCollisionRebirthRayBaseCalc = new Ray[AlgoCollisionRayCalcNum];
        /// <summary>復活位置探索の光線(床ローカル)</summary>
        protected Ray[] mapCollisionRebirthRayFloorLocalCalc = new Ray[AlgoCollisionRayCalcNum];
        /// <summary>復活位置探索の光線(ブロックローカル)</summary>
        protected Ray[] mapCollisionRebirthRayBlockLocalCalc = new Ray[AlgoCollisionRayCalcNum];
        /// <summary>上階リング探索の光線(基準)</summary>
        protected Ray[] mapCollisionAlgoUpRayBaseCalc = new Ray[(int)AlgoUpFloorSearchType.Total];
        /// <summary>上階リング探索の光線(床ローカル)</summary>
        protected Ray[] mapCollisionAlgoUpRayFloorLocalCalc = new Ray[(int)AlgoUpFloorSearchType.Total];
        /// <summary>上階リング探索の光線(ブロックローカル)</summary>
        protected Ray[] mapCollisionAlgoUpRayBlockLocalCalc = new Ray[(int)AlgoUpFloorSearchType.Total];
        /// <summary>現階リング探索の光線(基準)</summary>
        protected Ray[] mapCollisionAlgoNowRayBaseCalc = new Ray[(int)AlgoNowFloorSearchType.Total];
        /// <summary>現階リング探索の光線(床ローカル)</summary>
        protected Ray[] mapCollisionAlgoNowRayFloorLocalCalc = new Ray[(int)AlgoNowFloorSearchType.Total];
        /// <summary>現階リング探索の光線(ブロックローカル)</summary>
        protected Ray[] mapCollisionAlgoNowRayBlockLocalCalc = new Ray[(int)AlgoNowFloorSearchType.Total];

        /// <summary>利用中の地形リストの地形番号</summary>
        protected int checkPointIndex;

        /// <summary>影の再ロードポジション</summary>
        public Vector3 shadowPos;
        /// <summary>影の再ロードポジションのプレビュー</summary>
        public Vector3 shadowPosNext;

        /// <summary>アニメ付きのワールド行列</summary>
        public Matrix avatarRootMatrix;
        #endregion

        #region アルゴリズム用の変数
        /// <summary>アバターに対する地形判定のカウント数</summary>
        public int algoCollsionCount;
        /// <summary>足元のリング情報</summary>
        protected AlgoCollisionResult algoCollsionFoot;
        /// <summary>上方の判定リングの数です</summary>
        protected AlgoCollisionResult[] algoCollsionUpFloor;
        /// <summary>現階の判定リングの数です</summary>
        protected AlgoCollisionResult[] algoCollsionNowFloor;
        /// <summary>アルゴリズム計算に使用する利き腕判定</summary>
        protected AsAvatarModel.DominantArm algoCollsionDominantArm;

        /// <summary>他のキャラに近い場合はTrue</summary>
        protected bool algoCollsionCharNear;
        /// <summary>上方にリングを見つけることができた場合はTrue</summary>
        protected bool algoCollsionCharUpFloor;
        /// <summary>リングを上方に見つけたのでエフェクトを表示する場合はtrue</summary>
        protected bool algoCollsionEffectUp;
        /// <summary>リングを下方に見つけたのでエフェクトを表示する場合はtrue</summary>
        protected bool algoCollsionEffectDown;
        #endregion

        #region 描画用の変数
        /// <summary>顔表示用のターゲットです</summary>
        public RenderTarget2D render1RT;
        /// <summary>顔表示用のカメラです</summary>
        protected AsCamera renderCamera;
        /// <summary>顔表示用のVertexItem構造体の４つの頂点を持った頂点バッファです</summary>
        protected VertexBuffer renderVertexBuffer;
        /// <summary>顔表示用のVertexItem構造体の４つの頂点配列です</summary>
        protected VertexPositionColorTexture[] renderVertices;
        /// <summary>顔表示用のレンダリングターゲットの表示用のシェーダです</summary>
        protected Effect charPrimitiveEffect;
        #endregion

        #region 点滅状態の変数
        /// <summary>やられて復活待機中フラグです</summary>
        public bool rebirthWaitEnable;
        /// <summary>復活待機中の取り出し位置フラグです</summary>
        public Vector3? rebirthPos;
        /// <summary>無敵時間中のフラグです</summary>
        public bool flashingEnable;
        /// <summary>無敵時間中のカウンタです</summary>
        protected TimeSpan flashingTimer;
        /// <summary>無敵時間にかかるトータルの秒です</summary>
        protected float flashingTotalTimeSec;
        #endregion

        #region モーション用の変数
        /// <summary>状態インデックス</summary>
        public STATE state;
        /// <summary>次回フレームの描画用状態インデックス</summary>
        public STATE stateNext;
        /// <summary>状態インデックスに対応する情報のInt配列</summary>
        public AsAvatarModel.DominantArm dominantArm;
        /// <summary>次回フレームの描画用情報のInt配列</summary>
        public AsAvatarModel.DominantArm dominantArmNext;
        /// <summary>状態の経過時間</summary>
        public TimeSpan stateTime;
        /// <summary>全ての状態に対応したをアニメーション情報の配列</summary>
        public AnimationClip[] animClip;

        /// <summary>煙エフェクトの再生フレーム用のInt値</summary>
        protected int smokeParticleCount;
        #endregion

        #region ネットワークパケット用の変数
        /// <summary>前回パケットの処理時間です</summary>
        public float packetSendTime;
        /// <summary>前回パケットとの通信遅延時間です</summary>
        public TimeSpan latency;
        /// <summary>パケット受信時の平均時間を計算するクラスです</summary>
        public RollingAverage clockDelta;
        /// <summary>パケット送信用のデータ構造体です</summary>
        public CharacterState sendState;

        /// <summary>パケット送信用のデータの構造体です</summary>
        public struct CharacterState
        {
            /// <summary>週期パケット送信の座標です</summary>
            public Vector3 pos;
            /// <summary>週期パケット送信の移動量です</summary>
            public Vector3 vec;
            /// <summary>週期パケット送信の状態です</summary>
            public byte state;
            /// <summary>週期パケット送信の利き腕です</summary>
            public byte dominantArm;
            /// <summary>週期パケット送信の走行ボタンフラグです</summary>
            public bool padRun;
            /// <summary>週期パケット送信のアナログスティックです</summary>
            public Vector2 padLs;
        }
        #endregion

        #region 派生クラスで実装する処理
        /// <summary>コースアウトの判定を行う場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        protected abstract void CourseOutCheck(GameTime gameTime);
        /// <summary>入力を処理する場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        protected abstract void HandleInput(GameTime gameTime);
        /// <summary>入力を更新する場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        protected abstract void InputUpdate(GameTime gameTime);
        /// <summary>地面の物質特性による更新を行う場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        protected abstract void CollisionMaterialUpdate(GameTime gameTime);
        /// <summary>攻撃の当たり判定を行う場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        public abstract void CollisionAttack(GameTime gameTime);
        /// <summary>キャラクター同士の衝突演出を行う場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        public abstract void CollisionCharEffect(GameTime gameTime);
        /// <summary>通信遅延分の更新を行う場合に実行されます</summary>
        /// <param name="netLateUpdateCount">遅延したフレーム数</param>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        protected abstract void NetLateUpdate(int netLateUpdateCount, GameTime gameTime);
        /// <summary>コースアウトの情報を受信する場合に実行されます</summary>
        /// <param name="type">受信したパケットの分類</param>
        /// <param name="packetReader">受信したパケット</param>
        /// <param name="gameTime">受信した時間情報</param>
        /// <param name="sender">受信した対象</param>
        public abstract void ReadCourseOutPacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender);
        #endregion

        /// <summary>コンストラクタです</summary>
        /// <param name="s">親</param>
        /// <param name="ix">キャラクターリストのインデックス</param>
        public CharacterBase(GameMain s, int ix)
        {
            //親設定
            screen = s;
            // The index is also packed into the upper four bits of every packet type byte through
            // (byte)(index << 4), so only indices 0 to 15 round-trip. For example, index 3 gives
            // 0x30 OR the packet type.
            index = ix;
            //座標系初期化
            pos = Vector3.Zero;
            rot = Vector3.Zero;
            vec = Vector3.Zero;

            // Starting both smoothing positions equal to pos leaves the first SetStateModel lerp
            // no gap to close. SetPos keeps the same invariant after a teleport.
            smoothingPos = pos;
            smoothingPosPrev = pos;

            //当たり判定初期化
            groundEnable = false;
            groundLeftEnable = false;
            groundRightEnable = false;
            collisionEnable = false;

            // The current ground contact is kept as a triangle, its normal and its floor and plane
            // references. CollisionMap fills them, UpdateMapCollisionPlane moves them with
            // transformed blocks, and StateChangeCheck reads the normal. Starting the normal at Up
            // keeps the ceiling tests (dot with Down above 0.90 or 0.95) false until a real
            // contact exists.
            mapCollsionPrimitive = new Vector3[3];
            mapCollsionNormal = Vector3.Up;
            mapCollsionMaterial = Map.MaterialType.Mat_Normal;

            // Top-edge candidate for hanging. CollisionMap copies in a side-facing triangle whose
            // block has nothing enabled above it, and UpdateCaughtData takes the triangle's
            // highest vertex as the ledge height.
            mapCaughtPrimitive = new Vector3[3];

            //接地カウンタ初期化
            ungroundCount = 0;
            ungroundLeftCount = 0;
            ungroundRightCount = 0;
            
            //攻撃コリジョン
            attackCollsionLeft = new AsCollision.Sphere(new Vector3(-CaughtLengthSepalate + 4.0f, 4.0f, 0), 8.0f);
            // The attack spheres sit at ±12 on local X (CaughtLengthSepalate 16 minus 4) and 4 up,
            // with radius 8. The jump attack spheres sit at ±16 with the same radius. All of them
            // are stored in local, unrotated coordinates.
            attackCollsionRight = new AsCollision.Sphere(new Vector3(CaughtLengthSepalate - 4.0f, 4.0f, 0), 8.0f);
            jumpAttackCollsionLeft = new AsCollision.Sphere(new Vector3(-CaughtLengthSepalate, 0, 0), 8.0f);
            jumpAttackCollsionRight = new AsCollision.Sphere(new Vector3(CaughtLengthSepalate, 0, 0), 8.0f);

            //被弾コリジョン
            hitCollsion = new AsCollision.Capsule();
            // The hit capsule runs from -18 to +18 on local Y (three times CaughtHeadHeight 6),
            // with radius 6.
            hitCollsion.posA = new Vector3(0, -CaughtHeadHeight * 3, 0);
            hitCollsion.posB = new Vector3(0, CaughtHeadHeight * 3, 0);
            hitCollsion.radius = CaughtHeadHeight * 1;

            //キャラクター同士のコリジョン
            charCollsion = new AsCollision.OBB();
            // Centre Y equals the Y extent, so with length holding half-sizes the box spans 0 to
            // 44 above the feet. UpdateMapCollisionCalc rewrites both values on each call and
            // shrinks them to 13 (0 to 26) for crouch, knockdown and repair.
            charCollsion.pos.Y = CollisionYRadiusNormal;
            charCollsion.length[0] = CollisionXRadius;
            charCollsion.length[1] = CollisionYRadiusNormal;
            charCollsion.length[2] = CollisionZRadius;
            charCollsion.Update();

            //地形コリジョン・左
            mapCollsionLeft = new AsCollision.OBB_EX();
            // The left and right boxes are each half as wide as the total box (2.5 against 5) and
            // centred at ∓2.5. Together they cover the same footprint and let CollisionMap tell
            // which side of the body touched ground.
            mapCollsionLeft.pos.X = -CollisionXRadius / 2f;
            mapCollsionLeft.pos.Y = CollisionYRadiusNormal;
            mapCollsionLeft.length[0] = CollisionXRadius / 2;
            mapCollsionLeft.length[1] = CollisionYRadiusNormal;
            mapCollsionLeft.length[2] = CollisionZRadius;
            mapCollsionLeft.xLeftTopOffset = CollisionYRadiusDown;
            mapCollsionLeft.Update();
            //地形コリジョン・右
            mapCollsionRight = new AsCollision.OBB_EX();
            mapCollsionRight.pos.X = +CollisionXRadius / 2f;
            mapCollsionRight.pos.Y = CollisionYRadiusNormal;
            mapCollsionRight.length[0] = CollisionXRadius / 2;
            mapCollsionRight.length[1] = CollisionYRadiusNormal;
            mapCollsionRight.length[2] = CollisionZRadius;
            mapCollsionRight.xRightTopOffset = CollisionYRadiusDown;
            mapCollsionRight.Update();
            //地形コリジョン・左右
            mapCollsionTotal = new AsCollision.OBB();
            // The total box's bounds drive the floor and block broad phase in CollisionMap. The
            // side boxes do the per-triangle tests.
            mapCollsionTotal.pos.Y = CollisionYRadiusNormal;
            mapCollsionTotal.length[0] = CollisionXRadius;
            mapCollsionTotal.length[1] = CollisionYRadiusNormal;
            mapCollsionTotal.length[2] = CollisionZRadius;
            mapCollsionTotal.Update();

            //地形情報を初期化
            FloorListDataRefresh();

            //アルゴリズム情報を初期化
            algoCollsionFoot = new AlgoCollisionResult();
            // Init matters here: the default struct would look like a valid ring at floor 0, block
            // 0 and distance 0.
            algoCollsionFoot.Init();

            algoCollsionUpFloor = new AlgoCollisionResult[(int)AlgoUpFloorSearchType.Total];
            // Calling Init through the array element changes the stored struct in place. Copying
            // the element to a local first would leave the array unchanged.
            for (int i = 0; i < algoCollsionUpFloor.Length; i++)
            {
                algoCollsionUpFloor[i].Init();
            }
            algoCollsionNowFloor = new AlgoCollisionResult[(int)AlgoNowFloorSearchType.Total];
            for (int i = 0; i < algoCollsionNowFloor.Length; i++)
            {
                algoCollsionNowFloor[i].Init();
            }

            //レンダーテクスチャ初期化
            render1RT = new RenderTarget2D(
                Program.game.GraphicsDevice,
                RenderTextureSize,
                RenderTextureSize,
                false,
                SurfaceFormat.Color,
                DepthFormat.Depth24,
                Program.game.presentationParameters.MultiSampleCount,
                RenderTargetUsage.DiscardContents);
            // A separate camera used only by DrawRenderTexture, which overwrites it from the main
            // camera on every call.
            renderCamera = new AsCamera();

            // A four-vertex buffer that DrawSprite draws as a two-triangle strip and
            // ChangeSpriteColor rewrites.
            renderVertexBuffer = new VertexBuffer(
                Program.game.GraphicsDevice,
                typeof(VertexPositionColorTexture), 4, BufferUsage.None);
            // CPU copy of the four vertices. ChangeSpriteColor edits this array and re-uploads all
            // of it, so the array is the source for the buffer's contents.
            renderVertices = new VertexPositionColorTexture[4];
            //頂点初期化
            renderVertices[0] = new VertexPositionColorTexture(
                Vector3.Zero,
                Color.White,
                new Vector2(0, 0));
            // All four positions are zero; only the texture coordinates (0,0), (1,0), (0,1), (1,1)
            // tell the corners apart, so the effect has to place the quad on screen. In this order
            // the vertices form a strip of two triangles covering the quad.
            renderVertices[1] = new VertexPositionColorTexture(
                Vector3.Zero,
                Color.White, 
                new Vector2(1, 0));
            renderVertices[2] = new VertexPositionColorTexture(
                Vector3.Zero,
                Color.White,
                new Vector2(0, 1));
            renderVertices[3] = new VertexPositionColorTexture(
                Vector3.Zero,
                Color.White,
                new Vector2(1, 1));
            // SetData copies the array into the buffer, so later edits to renderVertices appear
            // only after another SetData.
            renderVertexBuffer.SetData<VertexPositionColorTexture>(renderVertices);
            //シェーダ初期化
            charPrimitiveEffect = Program.game.Content.Load<Effect>("Shader/DeferredShading/CharPrimitive").Clone();
            // Binds this character's render target as the billboard texture; DrawRenderTexture
            // fills it with the avatar. The width and height match the 256-pixel target.
            charPrimitiveEffect.Parameters["Texture1"].SetValue(render1RT);
            charPrimitiveEffect.Parameters["BillboardWidth"].SetValue(RenderTextureSize);
            charPrimitiveEffect.Parameters["BillboardHeight"].SetValue(RenderTextureSize);
            charPrimitiveEffect.CurrentTechnique = charPrimitiveEffect.Techniques["CharPrimitive"];

            // clockDelta exists only when a session was present at construction.
            // ReadCharacterPacket calls clockDelta.AddValue, so that method depends on this branch
            // having run.
            if (screen.networkSession != null)
            {
                //転送データクロック待機時間
                clockDelta = new RollingAverage(PacketClockDeltaNum);
                //座標の経過スピード調整
                currentSmoothing = 0.5f;
            }
            //送信パケット情報
            sendState.pos = pos;
            sendState.vec = vec;
        }
        /// <summary>モデルを生成します</summary>
        /// <param name="AvatarDescription">アバターのデータです</param>
        protected void CreateModel(byte[] AvatarDescription)
        {
            //データの読み込み
            model = new AsAvatarModel(AvatarDescription);
            // Loads the skeleton asset whose animation clips are looked up by STATE name below.
            model.SetMotionModel("Game01/AvatarBone");

            // The lights are set once here: ambient 0.5 grey and key light 0.9 grey.
            model.Renderer.AmbientLightColor = new Vector3(0.5f, 0.5f, 0.5f);
            model.Renderer.LightColor = new Vector3(0.9f, 0.9f, 0.9f);
            // Copies the starting ambient color (0.5, 0.5, 0.5) into a public field that is
            // separate from the renderer's own value.
            AvatarAmbientLightColor = model.Renderer.AmbientLightColor;
            // Downward light for the main view. DrawRenderTexture replaces this direction and does
            // not put it back.
            model.Renderer.LightDirection = Vector3.Down;

            //モデル倍率
            model.scale = new Vector3(1f, 1f, 1f) * (1.0f / 3.5f);
            model.motionModel.scale = new Vector3(1f, 1f, 1f) * (1.0f / 3.5f);
            //モデル情報
            model.StartClip("Stand");
            
            //アニメ初期化
            this.animClip = new AnimationClip[(int)STATE.Total];
            // Loads one clip per STATE by its enum name, so a state without a same-named clip in
            // the skeleton fails here. From then on the array is indexed by (int)state.
            for (int i = 0; i < (int)STATE.Total; i++)
            {
                animClip[i] = model.motionModel.skinningData.AnimationClips[((STATE)i).ToString()];
            }
            //初期状態
            state = STATE.Stand;
            // Starting the Stand clip here matches state = Stand. stateNext also defaults to Stand
            // (value 0), so UpdateBefore does not restart the clip on the first frame.
            model.StartClip(animClip[(int)state]);

            //WMP(ATV)のような顔データ
            model.CreateDefaultMotionExpressionData();

            //グライダー
            model.SetMotionExpressionData("Gliding", new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.LookDown,
                    LeftEyebrow = AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Shocked,
                    RightEye = AvatarEye.LookDown,
                    RightEyebrow = AvatarEyebrow.Raised
                }
            )});
            //接地
            model.SetMotionExpressionData("Landing", new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Angry,
                    Mouth = AvatarMouth.Angry,
                    RightEye = AvatarEye.Angry,
                    RightEyebrow = AvatarEyebrow.Angry
                }
            )});
            //スリップ
            model.SetMotionExpressionData("Slip", new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Angry,
                    Mouth = AvatarMouth.Angry,
                    RightEye = AvatarEye.Angry,
                    RightEyebrow = AvatarEyebrow.Angry
                }
            )});
            //ジャンプ
            model.SetMotionExpressionData("TriangleJump",
                new AsAvatarModel.ExpressionData[]{
                //jump
                    new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                        new AvatarExpression
                        {
                            LeftEye = AvatarEye.LookLeft,
                            LeftEyebrow = AvatarEyebrow.Angry,
                            Mouth = AvatarMouth.Angry,
                            RightEye =  AvatarEye.LookLeft,
                            RightEyebrow =  AvatarEyebrow.Angry
                        }
                    ),
            //airial
                    new AsAvatarModel.ExpressionData(TimeSpan.FromMilliseconds(1000.0 / 6), 
                        new AvatarExpression
                        {
                            LeftEye = AvatarEye.Neutral,
                            LeftEyebrow = AvatarEyebrow.Raised,
                            Mouth = AvatarMouth.Shocked,
                            RightEye =  AvatarEye.Neutral,
                            RightEyebrow =  AvatarEyebrow.Raised
                        }
                    )
                }
            );
            //特大ジャンプ
            model.SetMotionExpressionData("TerminalFront",
                new AsAvatarModel.ExpressionData[]{
                    new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                        new AvatarExpression
                        {
                            LeftEye = AvatarEye.LookLeft,
                            LeftEyebrow = AvatarEyebrow.Confused,
                            Mouth = AvatarMouth.Shocked,
                            RightEye =  AvatarEye.LookLeft,
                            RightEyebrow =  AvatarEyebrow.Confused
                        }
                    ),
                    new AsAvatarModel.ExpressionData(TimeSpan.FromMilliseconds(1000.0 * 4 / 15), 
                        new AvatarExpression
                        {
                            LeftEye = AvatarEye.LookRight,
                            LeftEyebrow = AvatarEyebrow.Confused,
                            Mouth = AvatarMouth.Happy,
                            RightEye =  AvatarEye.LookRight,
                            RightEyebrow =  AvatarEyebrow.Confused
                        }
                    )
                }
            );

            //特大ジャンプ
            model.SetMotionExpressionData("TerminalBack",
                new AsAvatarModel.ExpressionData[]{
                    new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                        new AvatarExpression
                        {
                        }
                    ),
                    new AsAvatarModel.ExpressionData(TimeSpan.FromMilliseconds(1000.0 / 15), 
                        new AvatarExpression
                        {
                            LeftEye = AvatarEye.LookUp,
                            LeftEyebrow = AvatarEyebrow.Confused,
                            Mouth = AvatarMouth.Shocked,
                            RightEye =  AvatarEye.LookUp,
                            RightEyebrow =  AvatarEyebrow.Confused
                        }
                    ),
                    new AsAvatarModel.ExpressionData(TimeSpan.FromMilliseconds(200), 
                        new AvatarExpression
                        {
                        }
                    )
                }
            );


            //掴む
            model.SetMotionExpressionData("Caught", new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.LookUp,
                    LeftEyebrow =  AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Angry,
                    RightEye = AvatarEye.LookUp,
                    RightEyebrow =  AvatarEyebrow.Raised
                }
            )});
            //よじ登る
            model.SetMotionExpressionData("Clamber", new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.Angry,
                    LeftEyebrow = AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Angry,
                    RightEye = AvatarEye.Angry,
                    RightEyebrow =  AvatarEyebrow.Raised
                }
            )});
            //下る
            model.SetMotionExpressionData("Descend", new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.LookDown,
                    LeftEyebrow =  AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Angry,
                    RightEye = AvatarEye.LookDown,
                    RightEyebrow = AvatarEyebrow.Raised
                }
            )});

            //攻撃
            model.SetMotionExpressionData("AttackFront", new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.Angry,
                    LeftEyebrow =  AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Angry,
                    RightEye = AvatarEye.Angry,
                    RightEyebrow = AvatarEyebrow.Raised
                }
            )});
            //ジャンプ攻撃上方向ブレイク
            model.SetMotionExpressionData("JumpUpBreak", new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.LookUp,
                    LeftEyebrow =  AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Angry,
                    RightEye = AvatarEye.LookUp,
                    RightEyebrow = AvatarEyebrow.Raised
                }
            )});
            //ジャンプ攻撃
            model.SetMotionExpressionData("JumpAttackFront", new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.Angry,
                    LeftEyebrow =  AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Angry,
                    RightEye = AvatarEye.Angry,
                    RightEyebrow = AvatarEyebrow.Raised
                }
            )});
            //ダウン
            AsAvatarModel.ExpressionData[] downExpression = new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.Shocked,
                    LeftEyebrow =  AvatarEyebrow.Raised,
                    Mouth = AvatarMouth.Shocked,
                    RightEye = AvatarEye.Shocked,
                    RightEyebrow = AvatarEyebrow.Raised
                }
            )};
            // One array instance is registered for all six knockdown states, so a later change to
            // its entries would show in each of them.
            model.SetMotionExpressionData("DownFront", downExpression);
            model.SetMotionExpressionData("DownBack", downExpression);
            model.SetMotionExpressionData("DownNowFront", downExpression);
            model.SetMotionExpressionData("DownNowBack", downExpression);
            model.SetMotionExpressionData("DownLoopFront", downExpression);
            model.SetMotionExpressionData("DownLoopBack", downExpression);
            //ダウンから起き上がり
            AsAvatarModel.ExpressionData[] downUpExpression = new AsAvatarModel.ExpressionData[]{
            new AsAvatarModel.ExpressionData(TimeSpan.Zero, 
                new AvatarExpression
                {
                    LeftEye = AvatarEye.Confused,
                    LeftEyebrow =  AvatarEyebrow.Confused,
                    Mouth = AvatarMouth.Confused,
                    RightEye = AvatarEye.Confused,
                    RightEyebrow = AvatarEyebrow.Confused
                }
            )};
            // Both get-up states share a single array in the same way.
            model.SetMotionExpressionData("DownUpFront", downUpExpression);
            model.SetMotionExpressionData("DownUpBack", downUpExpression);
        }
        /// <summary>読み込み終了時に実行されます</summary>
        public virtual void UnloadContent()
        {
            // Only the render target is released here. DrawRenderTexture and DrawSprite use it, so
            // neither may run afterwards.
            render1RT.Dispose();
        }

        /// <summary>アニメ前に通常実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        public virtual void UpdateBefore(GameTime gameTime)
        {
            // All per-frame work is skipped outside active play, from the Result state onward
            // (this relies on GameMain.STATE ordering), and once goalDone is set. A finished
            // character therefore stays frozen with its last state and position.
            if (screen.IsActiveGame && screen.state < GameMain.STATE.Result
                && !goalDone)
            {
                // posAddNext and vecNext are one-shot corrections. They are applied at the start
                // of the frame, before the collision plane refresh and before posbef is captured,
                // and then cleared so they act only once.
                if (posAddNext != null)
                {
                    pos += (Vector3)posAddNext;
                    posAddNext = null;
                }
                if (vecNext != null)
                {
                    // vecNext replaces the velocity outright instead of adding to it.
                    vec = (Vector3)vecNext;
                    vecNext = null;
                }


                #region 地形上から移動した場合に階層ポインタを消す
                // Refreshes the stored ground and ledge triangles from their blocks' current
                // transforms. The state logic later in this frame then sees where a moving block
                // is now, not where CollisionMap found it.
                UpdateMapCollisionPlane();
                #endregion

                //衝突直前のキャラクターの位置
                posbef = pos;

                //アニメタイム経過
                stateTime += gameTime.ElapsedGameTime;

                #region アニメーションの更新
                //アニメ・次状態とアニメーション状態が違う場合はアニメ更新
                if (stateNext != state)
                {
                    //アニメ状態保存
                    state = stateNext;
                    //アニメ状態経過時間をリセット
                    stateTime = TimeSpan.Zero;
                    //アニメ状態に合わせたアニメ再生
                    switch (state)
                    {
                        // Looping clips blend in over 0.2 s. The model.EndMotion waits in
                        // StateChangeCheck belong mainly to the non-looping groups below.
                        case STATE.Stand:
                        case STATE.Walk:
                        case STATE.Run:
                        case STATE.TerminalFront:
                        case STATE.TerminalBack:
                        case STATE.Jump:
                        case STATE.DownLoopFront:
                        case STATE.DownLoopBack:
                            //ループ設定
                            model.LoopEnable = true;
                            //アニメ再生
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(1f / 5.0f));
                            break;
                        // Slip, Gliding and Caught also loop, but they blend in over 0.05 s, so
                        // the switch is nearly immediate.
                        case STATE.Slip:
                        case STATE.Gliding:
                        case STATE.Caught:
                            //ループ設定
                            model.LoopEnable = true;
                            //アニメ再生
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(1f / 20.0f));
                            break;
                        // Short one-shot clips. They do not loop, so model.EndMotion can end them,
                        // and they blend in over 0.05 s.
                        case STATE.Crouch:
                        case STATE.Landing:
                        case STATE.TriangleJump:
                        case STATE.AttackFront:
                        case STATE.JumpUpBreak:
                        case STATE.JumpAttackFront:
                            //ループ設定
                            model.LoopEnable = false;
                            //アニメ再生
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(1f / 20.0f));
                            break;
                        // Everything else plays once with a 0.2 s blend: Clamber, Descend,
                        // DownFront, DownBack, both DownNow states, both DownUp states and Repair.
                        // UpdateCaughtPos times the Clamber and Descend movement from these clips'
                        // EndMotionRate.
                        default:
                            //ループ設定
                            model.LoopEnable = false;
                            //アニメ再生
                            model.StartClip(animClip[(int)state], TimeSpan.FromSeconds(1f / 5.0f));
                            break;
                    }

                    #region パケット送信(アニメ切り替え)
                    // The packet is sent only at the point where a state is committed, so each
                    // real change goes out once. Only the owning machine sends, and
                    // SendChangeStatePacket itself filters which states are broadcast.
                    if ((screen.networkSession != null) && (!screen.networkSession.IsDisposed) && IsNetSelf)
                    {
                        SendChangeStatePacket(stateNext);
                    }
                    #endregion

                }
                else if (dominantArm != dominantArmNext)
                {
                    //利き腕
                    dominantArm = dominantArmNext;
                    // The arm change is applied only on frames without a state change. When both
                    // change together, the arm follows one frame later and blends over 0.2 s.
                    model.SetDominantArm(dominantArm, TimeSpan.FromSeconds(0.2));
                }
                #endregion

                #region 表現更新
                // shadowPosNext comes from the last CollisionMap, so the drawn shadow uses the
                // ground found on the previous collision pass.
                shadowPos = shadowPosNext;
                //ルートボーンの位置を取得
                model.BoneWorldMatrix(AvatarBone.Root, ref avatarRootMatrix);
                #endregion

            }
        }
        /// <summary>アニメ中に通常実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        public virtual void Update(GameTime gameTime)
        {
            // The step order below matters. UngroundCheck turns the flags from the last
            // CollisionMap into counters that StateChangeCheck and MoveUpdate read through
            // IsGround. The state is chosen before input and movement. SetStateModel runs after
            // every position change, so the model shows the final pos.
            if (screen.IsActiveGame && screen.state < GameMain.STATE.Result
                && !goalDone)
            {
                //接地検索
                UngroundCheck();
                //アニメーション切り替え
                StateChangeCheck(gameTime);
                //アルゴリズム
                UpdateComAlgorithm();
                //入力ハンドル
                InputUpdate(gameTime);
                //移動
                MoveUpdate(gameTime);

                #region 座標計算
                // Moving-floor knockdown check. It runs after MoveUpdate and before the derived
                // collision-material, course-out and checkpoint hooks.
                GroundMoveUpdate(gameTime);
                //マテリアル衝突
                CollisionMaterialUpdate(gameTime);
                //範囲外衝突
                CourseOutCheck(gameTime);
                //チェックポイント
                CheckPointCheck(gameTime);
                #endregion

                // Advances the invulnerability blinking before the attack checks, so a flash that
                // expires this frame no longer counts in IsInvincible.
                FlashingUpdate(gameTime);

                //地形フラグ初期化
                groundEnable = false;
                // The contact flags are cleared after every reader in this frame has used them.
                // Only the next CollisionMap sets them again; if it does not run, the next
                // UngroundCheck counts a frame without ground.
                groundLeftEnable = false;
                groundRightEnable = false;
                collisionEnable = false;
                //武器衝突判定
                CollisionAttack(gameTime);
                //モデルに座標位置を設定
                SetStateModel(gameTime);
                //キャラクター位置から周囲の地形の階層を設定
                MapCharAreaFloorUpdate();
            }
        }

        /// <summary>アニメ後に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        public virtual void UpdateEnd(GameTime gameTime)
        {
            // Same gate as UpdateBefore and Update.
            if (screen.IsActiveGame && screen.state < GameMain.STATE.Result
                && !goalDone)
            {
                //足元移動更新
                GroundOffsetUpdate();
                // Smoke is emitted only while running or slipping, and at most once per three
                // frames because of AddSmokeParticle's counter.
                if (
                    (state == STATE.Run)
                    || (state == STATE.Slip)
                    )
                {
                    AddSmokeParticle();
                }
            }
        }
        /// <summary>描画する場合に実行されます(描画目的・最終パス)</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        public virtual void Draw(GameTime gameTime)
        {
            // Draws the full 3D avatar with the main camera. DrawSprite is the separate billboard
            // path that shows the picture made by DrawRenderTexture.
            model.Draw(screen.camera.ViewMatrix(), screen.camera.ProjectionMatrix());
        }
        /// <summary>対応する描画バッファを作成する場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        public virtual void DrawRenderTexture(GameTime gameTime)
        {
            // Renders the avatar alone into render1RT. The camera looks along the main camera's
            // viewing direction from 360 units away, aimed at a point 25 above the origin, and the
            // model is drawn at the origin, so the framing never depends on where the character
            // is.
            Program.game.GraphicsDevice.SetRenderTarget(render1RT);
            // The transparent clear leaves only the avatar's pixels opaque in the billboard
            // texture.
            Program.game.GraphicsDevice.Clear(Color.Transparent);

            renderCamera.Copy(screen.camera);
            Vector3 renderCameraNormal = renderCamera.target - renderCamera.position;
            // Normalized view direction of the main camera. Only its direction survives, since
            // target and position are overwritten below.
            renderCameraNormal.Normalize();
            // The target is 256 by 256, so an aspect ratio of 1 avoids stretching.
            renderCamera.aspectRatio = 1.0f;
            renderCamera.target.X = 0;
            renderCamera.target.Y = CollisionYPosJump;
            renderCamera.target.Z = 0;
            // The camera sits 360 units back along the view direction from the origin and is
            // raised by the same 25 as the target, so its line of sight keeps the main camera's
            // pitch.
            renderCamera.position = -renderCameraNormal * 360;
            renderCamera.position.Y += CollisionYPosJump;
            renderCamera.nearPlaneDistance = 1;
            renderCamera.farPlaneDistance = 1000;
            //仮想コードで擬似的に光を追加
            Vector3 directionalLightVector = (renderCamera.target - renderCamera.position);
            directionalLightVector.Normalize();
            // The light direction is the halfway blend of the view direction and straight down;
            // for example, a horizontal view (0, 0, -1) gives (0, -0.5, -0.5). The renderer keeps
            // this direction after the method returns.
            model.Renderer.LightDirection = Vector3.Lerp(directionalLightVector, Vector3.Down, 0.5f);
            //バッファ描画
            Vector3 modelPos = model.pos;
            // model.pos is zeroed for this draw and restored right after. Without the restore, the
            // model would stay at the origin until the next SetStateModel.
            model.pos = Vector3.Zero;
            model.Draw(renderCamera.ViewMatrix(), renderCamera.ProjectionMatrix());
            model.pos = modelPos;
        }
        /// <summary>描画する場合に実行されます(メインキャラクター描画)</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        /// <param name="pass">パス番号</param>
        public virtual void DrawSprite(GameTime gameTime, int pass)
        {
            // Only pass 0 (OpaqueEffect) sets matrices, focus and light. Pass 1 (ShadowEffect)
            // reuses whatever the last pass-0 call left in the effect, so the opaque pass has to
            // run first in a frame for the shadow to match the current position.
            if (pass == DrawType.OpaqueEffect)
            {
                Matrix world = model.WorldMatrix();
                // The billboard centre is lifted 26 units above the model's root position.
                world.Translation =
                    new Vector3(world.Translation.X,
                        world.Translation.Y + 26.0f,
                        world.Translation.Z);
                Matrix view = screen.camera.ViewMatrix();
                Matrix projection = screen.camera.ProjectionMatrix();

                charPrimitiveEffect.Parameters["World"].SetValue(world);
                charPrimitiveEffect.Parameters["View"].SetValue(view);
                Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(
                    model.rot.Y,
                    model.rot.X,
                    model.rot.Z);
                // ViewInvert is the inverse of the model's yaw-pitch-roll rotation combined with
                // the view matrix.
                charPrimitiveEffect.Parameters["ViewInvert"].SetValue(Matrix.Invert(rotationMatrix * view));
                charPrimitiveEffect.Parameters["Projection"].SetValue(projection);

                //被写界深度パラメタ
                charPrimitiveEffect.Parameters["FocalPlane"].SetValue(screen.bloom.FocalPlane);
                charPrimitiveEffect.Parameters["HyperFocalDistance"].SetValue(screen.bloom.HyperFocalDistance);

                //ライト
                charPrimitiveEffect.Parameters["LightDirection"].SetValue(screen.directionalLightVector);
            }
            // Binds the four-vertex buffer and draws two strip triangles with the chosen pass.
            // CurrentTechnique was set to CharPrimitive in the constructor.
            Program.game.GraphicsDevice.SetVertexBuffer(renderVertexBuffer);
            charPrimitiveEffect.CurrentTechnique.Passes[pass].Apply();
            Program.game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }
        /// <summary>表示スプライトの点滅を変更した場合に実行されます</summary>
        /// <param name="color">色</param>
        protected void ChangeSpriteColor(Color color)
        {
            // Every vertex gets the same color, and the whole array is re-uploaded. FlashingUpdate
            // calls this on every frame while blinking.
            for (int i = 0; i < renderVertices.Length; i++)
            {
                renderVertices[i].Color = color;
            }
            renderVertexBuffer.SetData<VertexPositionColorTexture>(renderVertices);
        }
        /// <summary>煙エフェクトを追加します</summary>
        protected void AddSmokeParticle()
        {
            // The pre-increment makes the count go 1, 2, 3. On 3 a particle spawns 4 units above
            // the model and the count resets, so there is one smoke puff per three calls.
            if (++smokeParticleCount > 2)
            {
                smokeParticleCount = 0;
                screen.smokeParticle.AddParticle(
                    new Vector3(model.pos.X, model.pos.Y + 4.0f, model.pos.Z),
                    Vector3.Zero);
            }
        }
        /// <summary>足元の衝突の有無で設定値を設定します</summary>
        protected void UngroundCheck()
        {
            // Turns the contact flags from the last CollisionMap into frame counters. A grounded
            // frame also resets the per-airtime bookkeeping: the jump press counter to -1, the
            // crouch boost, the caught and jump-attack flags and the confirmed ledge indices. It
            // also flips mapCollsionCalcMove, which swaps the side-box order in
            // GetMapCollisionType.
            if (!groundEnable)
            {
                // IsGround stays true until this count reaches UnGroundCountNum (6). Up to five
                // frames in a row without contact are tolerated, and the sixth makes the character
                // airborne.
                ungroundCount++;
            }
            else
            {
                ungroundCount = 0;
                jumpPressCount = -1;
                jumpCrouchAdd = false;
                caughtDone = false;
                jumpAttackDone = false;
                caughtDoneFloorIndex = -1;
                caughtDoneBlockIndex = -1;
                mapCollsionCalcMove = !mapCollsionCalcMove;
            }
            // The left and right counters follow the same rule. They drive the edge-balance choice
            // between TerminalFront and TerminalBack.
            if (!groundLeftEnable)
            {
                ungroundLeftCount++;
            }
            else
            {
                ungroundLeftCount = 0;
            }
            if (!groundRightEnable)
            {
                ungroundRightCount++;
            }
            else
            {
                ungroundRightCount = 0;
            }
        }
        /// <summary>アニメーション状態を切り替える場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        protected void StateChangeCheck(GameTime gameTime)
        {
            // Only the machine that owns the character chooses its transitions. Other copies get
            // states from packets through ReadCharacterPacket and ReadChangeStatePacket.
            if (!IsNetSelf)
            {
                return;
            }
            //足場あり処理
            if (IsGround)
            {
                //地上攻撃
                if (IsStateAttack)
                {
                    // A ground attack returns to Stand when its non-looping clip ends.
                    if (model.EndMotion)
                    {
                        ChangeState(STATE.Stand);
                    }
                }
                //地上ダウン
                else if (IsStateDown)
                {
                    // Grounded knockdown. DownFront and DownBack wait for their clip to end. The
                    // DownLoop states, which are the fall after a hit, land at once with dust and
                    // a sound.
                    switch (state)
                    {
                        //ダウン中
                        case STATE.DownBack:
                            if (model.EndMotion)
                            {
                                ChangeState(STATE.DownNowBack);
                            }
                            break;
                        //ダウン中
                        case STATE.DownFront:
                            if (model.EndMotion)
                            {
                                ChangeState(STATE.DownNowFront);
                            }
                            break;
                        //ダウン中
                        case STATE.DownLoopBack:
                            // Ten dust particles, 4 units above the smoothed position, pushed
                            // upward.
                            screen.landingParticle.AddParticle(
                                new Vector3(Pos().X, Pos().Y + 4.0f, Pos().Z),
                                Vector3.Up, 10);
                            Program.game.SE_Play("se_down");
                            ChangeState(STATE.DownNowBack);
                            break;
                        //ダウン中
                        case STATE.DownLoopFront:
                            screen.landingParticle.AddParticle(
                                new Vector3(Pos().X, Pos().Y + 4.0f, Pos().Z),
                                Vector3.Up, 10);
                            Program.game.SE_Play("se_down");
                            ChangeState(STATE.DownNowFront);
                            break;
                    }
                }
                else if (IsStateDownNow)
                {
                    // When the lying-down clip ends, the character gets up on the matching side
                    // and gets 2 s of flashing, during which IsInvincible is true.
                    if (model.EndMotion)
                    {
                        switch (state)
                        {
                            case STATE.DownLoopFront:
                            case STATE.DownNowFront:
                                ChangeState(STATE.DownUpFront);
                                break;
                            case STATE.DownLoopBack:
                            case STATE.DownNowBack:
                                ChangeState(STATE.DownUpBack);
                                break;
                        }
                        SetFlashingEnable(true, 2.0f);
                    }
                }
                else if (IsStateDownUp)
                {
                    if (model.EndMotion)
                    {
                        ChangeState(STATE.Stand);
                    }
                }
                //ジャンプ着地
                else if (IsStateJump || IsStateJumpAttack)
                {
                    //埃を表示
                    screen.landingParticle.AddParticle(
                        new Vector3(model.pos.X, model.pos.Y + 4.0f, model.pos.Z),
                        Vector3.Up, 10);
                    // Landing from any airborne jump or jump-attack state plays dust and a sound,
                    // then requests Landing, whose one-shot clip leads back to Stand.
                    Program.game.SE_Play("se_landing");
                    //接地モードに変更
                    ChangeState(STATE.Landing);
                }
                //スリップ解除
                else if (state == STATE.Slip)
                {
                    // Slip ends once the sideways speed falls below WalkSpeed (0.3). MoveUpdate's
                    // extra 0.96 damping drives it down to that.
                    if (Math.Abs(vec.X) < WalkSpeed)
                    {
                        ChangeState(STATE.Stand);
                    }
                }
                //接地モードまち
                else if (state == STATE.Landing)
                {
                    if (model.EndMotion)
                    {
                        ChangeState(STATE.Stand);
                    }
                }
                //掴まる
                else if (IsStateCaught)
                {
                    // A caught state with ground under it still runs UpdateCaughtPos, which drives
                    // the Clamber and Descend positions from the clip.
                    UpdateCaughtPos();
                }
                else if (IsStateRepair)
                {
                    // Repair finishes when its clip ends. The host re-enables the block, plays the
                    // effect and notifies every remote machine, while a client only clears its
                    // indices. Either way the character returns to Stand.
                    if (model.EndMotion)
                    {
                        //リストア処理
                        if (repairFloorIndex >= 0 && repairBlockIndex >= 0)
                        {
                            //ホストなら送信
                            if (IsNetHost)
                            {
                                // Checking enable again keeps a block that was already restored by
                                // another path from replaying the effect or sending a second
                                // packet.
                                if (!screen.map.floorList[repairFloorIndex].block[repairBlockIndex].enable)
                                {
                                    screen.map.floorList[repairFloorIndex].block[repairBlockIndex].enable = true;
                                    //エフェクト再生
                                    BlockRepairAction(gameTime, repairFloorIndex, repairBlockIndex);
                                    //リストアされるブロックに掴まっているユーザーに状態を指示
                                    #region パケット送信(ブロック復帰)
                                    if ((screen.networkSession != null) && (!screen.networkSession.IsDisposed))
                                    {
                                        //ネットワークパケット送信
                                        foreach (LocalNetworkGamer item in screen.networkSession.LocalGamers)
                                        {
                                            // One packet is sent per local gamer per remote gamer.
                                            // The shared packetWriter is filled inside the
                                            // innermost loop because SendData empties the writer
                                            // after sending, so the bytes must be written again
                                            // for each recipient.
                                            foreach (NetworkGamer remoteGamer in screen.networkSession.RemoteGamers)
                                            {
                                                if (!remoteGamer.IsDisposed)
                                                {
                                                    //復帰
                                                    byte type = (byte)GameMain.PacketType.BlockEnableData;
                                                    // Header byte: the packet type in the low bits and
                                                    // the character index shifted into the high four
                                                    // bits; for example, index 2 gives 0x20 OR the type
                                                    // value. ReadBlockEnablePacket expects floor and
                                                    // block as Int16, then 1 to restore.
                                                    type |= (byte)(index << 4);
                                                    screen.packetWriter.Write(type);
                                                    screen.packetWriter.Write((short)repairFloorIndex);
                                                    screen.packetWriter.Write((short)repairBlockIndex);
                                                    screen.packetWriter.Write((byte)1);
                                                    item.SendData(screen.packetWriter, SendDataOptions.ReliableInOrder, remoteGamer);
                                                }
                                            }
                                        }
                                    }
                                    #endregion
                                }
                            }
                            // The indices are cleared on every machine, so a later Repair without
                            // new indices does nothing to the map.
                            repairFloorIndex = -1;
                            repairBlockIndex = -1;
                        }
                        //リペアが終わったら次のキャラクター状態に遷移
                        ChangeState(STATE.Stand);
                    }
                }
                //速さのないとき
                else if (Math.Abs(vec.X) < CollisionLossSpeed)
                {
                    // Almost stopped (|vec.X| below 0.1). If exactly one side box has ground, the
                    // character stands at an edge and balances, choosing TerminalFront or
                    // TerminalBack from that side and the dominant arm. Example: left grounded,
                    // right not, right arm dominant gives TerminalBack. Otherwise it stands.
                    if (IsGroundLeft && !IsGroundRight)
                    {
                        if (dominantArm == AsAvatarModel.DominantArm.Right)
                        {
                            ChangeState(STATE.TerminalBack);
                        }
                        else
                        {
                            ChangeState(STATE.TerminalFront);
                        }
                    }
                    else if (!IsGroundLeft && IsGroundRight)
                    {
                        if (dominantArm == AsAvatarModel.DominantArm.Right)
                        {
                            ChangeState(STATE.TerminalFront);
                        }
                        else
                        {
                            ChangeState(STATE.TerminalBack);
                        }
                    }
                    else
                    {
                        ChangeState(STATE.Stand);
                    }
                }
            }
            else
            {
                //入力でジャンプ
                //中間でグライダー
                if (IsStateJump)
                {
                    //ジャンプ回転終了
                    if (state == STATE.Jump)
                    {
                        // The jump pose turns into Gliding once vertical speed drops below 0.1,
                        // around the top of the arc.
                        if (vec.Y < CollisionLossSpeed)
                        {
                            ChangeState(STATE.Gliding);
                        }
                    }

                    //ジャンプ中の衝突フラグ設定
                    if ((Vector3.Dot(mapCollsionNormal, Vector3.Down)) > 0.90f && !jumpAttackDone)
                    {
                        // A ceiling contact (last normal within about 25.8° of straight down, dot
                        // above 0.90) while still rising or only barely falling triggers the
                        // up-break once per airtime. Velocity is set to -1.5 downward, and
                        // jumpAttackDone blocks a repeat until UngroundCheck sees ground again.
                        if (vec.Y > -0.1f)
                        {
                            vec.Y = UpBreakMirrorPower;// -Powerはアニメ速度と調整済み
                            jumpPressCount = -1;
                            jumpCrouchAdd = false;
                            ChangeState(STATE.JumpUpBreak);
                            jumpAttackDone = true;

                            //アッパー攻撃実行
                            if (IsNetSelf)
                            {
                                // Only Mat_Normal blocks can be broken: the breaker scores 10, the
                                // map removes the block and every remote machine receives the
                                // floor and block. Any other material plays the fail sound and
                                // sends -1, -1, which ReadUpBreakPacket's range check turns into
                                // the same fail sound.
                                if (mapCollsionMaterial == Map.MaterialType.Mat_Normal)
                                {
                                    PointAdd(PointBlockBreak);
                                    // BlockBreak receives the plane, while the effect and the
                                    // packet use the plane's block index, so all machines break
                                    // the same block.
                                    screen.map.BlockBreak(this, mapCollsionFloorIndex, mapCollsionPlane, screen.screenTimeTotal);

                                    //ブロック破壊演出
                                    BlockBreakAction(gameTime,
                                        mapCollsionFloorIndex,
                                        mapCollsionPlane.block.index);

                                    #region パケット送信(アッパー発動)
                                    if ((screen.networkSession != null) && (!screen.networkSession.IsDisposed))
                                    {
                                        //ブロック消滅とスコア情報を送信
                                        foreach (LocalNetworkGamer item in screen.networkSession.LocalGamers)
                                        {
                                            foreach (NetworkGamer remoteGamer in screen.networkSession.RemoteGamers)
                                            {
                                                if (!remoteGamer.IsDisposed)
                                                {
                                                    //アッパー攻撃用消滅情報送信
                                                    byte type = (byte)GameMain.PacketType.UpBreakData;
                                                    type |= (byte)(index << 4);
                                                    screen.packetWriter.Write(type);
                                                    screen.packetWriter.Write((short)mapCollsionFloorIndex);
                                                    screen.packetWriter.Write((short)mapCollsionPlane.block.index);
                                                    item.SendData(screen.packetWriter, SendDataOptions.ReliableInOrder, remoteGamer);
                                                }
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                //アッパー攻撃できない場合
                                else
                                {
                                    Program.game.SE_Play("se_blockng");

                                    #region パケット送信(アッパー失敗時)
                                    if ((screen.networkSession != null) && (!screen.networkSession.IsDisposed))
                                    {
                                        foreach (LocalNetworkGamer item in screen.networkSession.LocalGamers)
                                        {
                                            foreach (NetworkGamer remoteGamer in screen.networkSession.RemoteGamers)
                                            {
                                                if (!remoteGamer.IsDisposed)
                                                {
                                                    //アッパー攻撃用消滅情報送信
                                                    byte type = (byte)GameMain.PacketType.UpBreakData;
                                                    type |= (byte)(index << 4);
                                                    screen.packetWriter.Write(type);
                                                    // -1 for both floor and block marks a failed
                                                    // up-break.
                                                    screen.packetWriter.Write((short)-1);
                                                    screen.packetWriter.Write((short)-1);
                                                    item.SendData(screen.packetWriter, SendDataOptions.ReliableInOrder, remoteGamer);
                                                }
                                            }
                                        }
                                    }
                                    #endregion

                                }
                            }
                        }
                        else
                        {
                            // Falling while touching a ceiling only zeroes vertical speed, so
                            // gravity starts again from rest.
                            vec.Y = 0;
                            jumpPressCount = -1;
                            jumpCrouchAdd = false;
                        }
                    }
                }
                //掴まり中
                else if (IsStateCaught)
                {
                    //掴まれなくなった場合
                    if (!groundEnable)
                    {
                        // No ground while hanging. If both the latest contact and the stored ledge
                        // are set and lie on different floors or blocks, the held block is no
                        // longer the touched one and the character lets go into Gliding.
                        // Otherwise, including when either reference is unset, the hang continues.
                        if (mapCollsionFloorIndex >= 0 && mapCollsionPlane != null
                            && mapCaughtFloorIndex >= 0 && mapCaughtPlane != null)
                        {
                            if (mapCollsionFloorIndex != mapCaughtFloorIndex
                                || mapCollsionPlane.block != mapCaughtPlane.block)
                            {
                                SetUngroundState();
                            }
                            else
                            {
                                UpdateCaughtPos();
                            }
                        }
                        else
                        {
                            UpdateCaughtPos();
                        }
                    }
                    //地面に接した場合
                    else
                    {
                        // Ground under a hanging character cancels the hang. SetGroundState forces
                        // the grounded flags and requests Stand.
                        SetGroundState();
                    }
                }
                //滞空
                else if (IsStateJumpAttack)
                {
                    // Air attack clips end in Gliding.
                    if (model.EndMotion)
                    {
                        ChangeState(STATE.Gliding);
                    }
                }
                //空中ダウン
                else if (IsStateDown)
                {
                    // An airborne knockdown clip moves into its looping fall (DownLoopBack or
                    // DownLoopFront), which the grounded branch ends on landing.
                    if (model.EndMotion)
                    {
                        if (state == STATE.DownBack)
                        {
                            ChangeState(STATE.DownLoopBack);
                        }
                        else if (state == STATE.DownFront)
                        {
                            ChangeState(STATE.DownLoopFront);
                        }
                    }
                    //天井に当たったら上昇を止める
                    if ((Vector3.Dot(mapCollsionNormal, Vector3.Down)) > 0.95f
                        && vec.Y > 0)
                    {
                        // A stricter ceiling test than in the jump case (dot above 0.95, about
                        // 18.2°) stops upward knockback. The return ends the method, since nothing
                        // else in this branch runs afterwards.
                        vec.Y = 0;
                        return;
                    }
                }
                //空中ダウン
                else if (IsStateDownNow)
                {
                    // A lying-down state that loses ground, for example after being knocked off a
                    // floor, goes back to the looping fall.
                    switch (state)
                    {
                        case STATE.DownNowBack:
                            //ダウン中
                            ChangeState(STATE.DownLoopBack);
                            break;
                        case STATE.DownNowFront:
                            //ダウン中
                            ChangeState(STATE.DownLoopFront);
                            break;
                    }
                }
                //滑空中
                else
                {
                    // Every other airborne state, such as walking off an edge, becomes Gliding.
                    // With the six-frame IsGround tolerance, this happens on the sixth frame
                    // without contact.
                    ChangeState(STATE.Gliding);
                }
            }
        }

        /// <summary>チェックポイント更新処理を行う場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        protected virtual void CheckPointCheck(GameTime gameTime)
        {
        }

        /// <summary>コンピュータ思考を行う場合に実行されます</summary>
        protected virtual void UpdateComAlgorithm()
        {
        }

        /// <summary>座標更新を行う場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        protected void MoveUpdate(GameTime gameTime)
        {
            //地上
            if (IsGround)
            {
                // Ground friction multiplies X and Y by the material's factor each frame, and Slip
                // multiplies by a further 0.96. A ground attack skips friction and keeps its
                // speed. Example: a factor of 0.9 keeps 0.9 of the speed per frame, or 0.864 while
                // slipping. Z is not damped here.
                if (!IsStateAttack)
                {
                    //減速処理
                    if (state == STATE.Slip)
                    {
                        vec.X *= screen.map.MaterialSlowdownFriction[(int)mapCollsionMaterial] * SlipSlowDownSpeed;
                        vec.Y *= screen.map.MaterialSlowdownFriction[(int)mapCollsionMaterial] * SlipSlowDownSpeed;
                    }
                    else
                    {
                        vec.X *= screen.map.MaterialSlowdownFriction[(int)mapCollsionMaterial];
                        vec.Y *= screen.map.MaterialSlowdownFriction[(int)mapCollsionMaterial];
                    }
                }
                //スピード制限
                if (state == STATE.Run || state == STATE.AttackFront || state == STATE.Crouch)
                {
                    // Speed over the limit is eased down rather than clamped: SmoothStep(a, b,
                    // 0.4) = a + (b − a) × 0.352. Running at 2.0 against RunMaxSpeed 1.6 becomes
                    // 2.0 − 0.4 × 0.352 ≈ 1.859, so about 35% of the excess goes per frame. Run,
                    // AttackFront and Crouch use 1.6; other ground states use 0.8.
                    if (Math.Abs(vec.X) > RunMaxSpeed)
                    {
                        if (vec.X > 0)
                        {
                            vec.X = MathHelper.SmoothStep(Math.Abs(vec.X), RunMaxSpeed, GroundSpeedChangeRate);
                        }
                        else
                        {
                            vec.X = -MathHelper.SmoothStep(Math.Abs(vec.X), RunMaxSpeed, GroundSpeedChangeRate);
                        }
                    }
                }
                else
                {
                    if (Math.Abs(vec.X) > WalkMaxSpeed)
                    {
                        if (vec.X > 0)
                        {
                            vec.X = MathHelper.SmoothStep(Math.Abs(vec.X), WalkMaxSpeed, GroundSpeedChangeRate);
                        }
                        else
                        {
                            vec.X = -MathHelper.SmoothStep(Math.Abs(vec.X), WalkMaxSpeed, GroundSpeedChangeRate);
                        }
                    }
                }
            }
            //空中
            else
            {
                // In the air the limit is 1.6 with rate 0.5, where SmoothStep's weight is exactly
                // 0.5, so each frame halves the excess: 2.0 becomes 1.8.
                if (Math.Abs(vec.X) > RunMaxSpeed)
                {
                    if (vec.X > 0)
                    {
                        vec.X = MathHelper.SmoothStep(Math.Abs(vec.X), RunMaxSpeed, JumpSpeedChangeRate);
                    }
                    else
                    {
                        vec.X = -MathHelper.SmoothStep(Math.Abs(vec.X), RunMaxSpeed, JumpSpeedChangeRate);
                    }
                }
            }

            //掴まり中は移動値もクリア
            if (IsStateCaught)
            {
                // Hanging cancels all velocity; UpdateCaughtPos sets the position directly.
                vec = Vector3.Zero;
            }
            else
            {
                //重力
                if (!groundEnable)
                {
                    // Gravity is scaled by the frame length against the target frame time. With a
                    // 16.67 ms target, a 33.3 ms frame adds 2 × -0.0817 ≈ -0.163. It applies
                    // whenever the last CollisionMap found no ground, even while IsGround still
                    // tolerates the gap.
                    vec.Y += Gravity * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / Program.game.TargetElapsedTime.TotalMilliseconds);
                }

            }
            //移動量を座標に設定
            pos.X += RealVec().X;
            // Velocity is local: X runs along the circle, Y up and Z along the radius. RealVec
            // turns it by the current position's yaw, and each component here comes from its own
            // RealVec call, made after the previous line has already moved pos.
            pos.Y += RealVec().Y;
            pos.Z += RealVec().Z;

            #region 画面内に収まっているかチェック
            //コースアウト時以外
            if (!IsStateDownAll)
            {
                // Outside knockdown, the position is snapped back to radius 290 in XZ, keeping the
                // character on the course surface. Knockdown is exempt, so the vec.Z launch from a
                // moving floor can push the character off. Example: (300, y, 0) becomes (290, y,
                // 0). A length of 0 is skipped because it cannot be normalized.
                Vector2 posXZ = new Vector2(pos.X, pos.Z);
                float posXZLength = posXZ.Length();
                if (posXZLength > 0 && posXZLength != 290.0f)
                {
                    posXZ.Normalize();
                    pos.X = posXZ.X * 290.0f;
                    pos.Z = posXZ.Y * 290.0f;
                }
            }
            #endregion

            #region 向きを計算
            // Facing is the angle of the position around the Y axis: asin(x) when z ≥ 0 and π −
            // asin(x) when z < 0, which covers the full circle. Example: (290, y, 0) gives π/2 and
            // (0, y, -290) gives π. GetPos2RotY uses the same formula, so rot.Y matches RotateVec.
            Vector2 setVec = new Vector2(pos.X, pos.Z);
            if (setVec.LengthSquared() > 0)
            {
                setVec.Normalize();
                if (pos.Z >= 0)
                {
                    rot.Y = (float)Math.Asin(setVec.X);
                }
                else
                {
                    rot.Y = (float)(Math.PI - Math.Asin(setVec.X));
                }
            }
            else
            {
                // At the axis itself there is no angle, so facing resets to 0.
                rot.Y = 0;
            }
            #endregion
        }
        /// <summary>座標補正更新を行う場合に実行されます</summary>
        protected void GroundOffsetUpdate()
        {
            // Carries a grounded character with what it stands on, using the map's per-frame
            // matrix for a moving plane or another character's model movement since that
            // character's last SetStateModel. The ledge points move too, so a later hang stays
            // aligned. The boolean result tells whether anything moved.
            if (IsGround)
            {
                #region 足場が動いている場合の補正
                Matrix rotInv = Matrix.Identity;
                bool offsetEnable = false;
                if (mapCollsionFloorIndex >= 0 && mapCollsionPlane != null)
                {
                    offsetEnable = screen.map.GetPlaneOffsetMatrixOne(mapCollsionFloorIndex, mapCollsionPlane, out rotInv);
                }
                else if (mapCollsionCharBase != null)
                {
                    //他キャラクターの足場の移動量
                    offsetEnable = mapCollsionCharBase.GetOffsetMatrixOne(out rotInv);
                }
                if (offsetEnable)
                {
                    Vector3.Transform(ref pos, ref rotInv, out pos);
                    Vector3.Transform(ref caughtPos, ref rotInv, out caughtPos);
                    Vector3.Transform(ref caughtPrimitivePos, ref rotInv, out caughtPrimitivePos);
                }
                #endregion
            }
            else if (IsStateCaught)
            {
                Matrix rotInv;
                // While hanging, the held block's own per-frame matrix moves the body and both
                // ledge points.
                if (screen.map.GetBlockOffsetMatrixOne(caughtFloorIndex, caughtBlockIndex, out rotInv))
                {
                    Vector3.Transform(ref pos, ref rotInv, out pos);
                    Vector3.Transform(ref caughtPos, ref rotInv, out caughtPos);
                    Vector3.Transform(ref caughtPrimitivePos, ref rotInv, out caughtPrimitivePos);
                }
            }
        }
        /// <summary>自分の索敵階層を取得する場合に実行されます</summary>
        protected void MapCharAreaFloorUpdate()
        {
            // Finds the floor the character is in. It walks the floors drawn in front from
            // floorBegin to floorEnd, adding each floor's height (FloorSapalateHeightSize ×
            // FloorSize of its type), and keeps the last floor whose base is at or below pos.Y.
            // With bases at 0, 100 and 200, pos.Y = 150 picks the second; below the first base the
            // result stays floorBegin.
            mapCharAreaFloorIndex = screen.map.drawFrontArea.floorBegin;
            Vector3 posFloorBegin = screen.map.drawFrontArea.offsetBegin;
            float sizeFloorBegin = screen.map.drawFrontArea.sizeBegin;

            for (int i = screen.map.drawFrontArea.floorBegin; i <= screen.map.drawFrontArea.floorEnd; i++)
            {
                int floorIndex = (int)screen.map.floorList[i].type;

                if (pos.Y >= posFloorBegin.Y) mapCharAreaFloorIndex = i;

                posFloorBegin.Y += Map.FloorSapalateHeightSize * Map.FloorSize[floorIndex];
                sizeFloorBegin += Map.FloorSize[floorIndex];
            }
        }
        /// <summary>対象キャラクターの地面入力の当たり判定を更新する場合に実行されます</summary>
        /// <param name="gameTime">前フレーム更新から呼ばれた渡された時間</param>
        protected virtual void GroundMoveUpdate(GameTime gameTime)
        {
            // Only grounded characters can be launched by a floor.
            if (!IsGround)
            {
                //地面ないならチェック不要
                return;
            }
            // Copies owned by another machine return here unless the character is an Enemy, so
            // Enemy instances run the check on every machine.
            if (!IsNetSelf && !(this is Enemy))
            {
                //エネミーはホスト以外実行可能
                return;
            }

            #region 地上移動判定フラグ
            // A knockdown from a moving floor applies only in ground or repair states and never
            // while invincible.
            if (IsStateGround || IsStateRepair)
            {
                //地上の衝突判定
                if (!IsInvincible)
                {
                    if (mapCollsionFloorIndex >= 0 && mapCollsionPlane != null)
                    {
                        //移動床の当たり判定処理
                        Map.FloorCollisionList.Plane floor = mapCollsionPlane;
                        Map.Floor.Block block = screen.map.floorList[mapCollsionFloorIndex].block[floor.block.index];
                        // A block that a character started moving (moveChara set) launches anyone
                        // on its top (normal dot Up above 0.9) during the first 0.1 s of its
                        // movement. The launch sets vertical and Z speed to 2 and requests
                        // DownBack. The mover scores PointAttack (100) and the victim gets
                        // PointCourseOut (-100).
                        if (block.moveEnable && block.moveChara != null)
                        {
                            TimeSpan time = screen.screenTimeTotal - block.moveStartTime;
                            float dot = Vector3.Dot(mapCollsionNormal, Vector3.Up);
                            if (dot > 0.9f && time.TotalSeconds < 100f / 1000f)
                            {
                                vec.Y = 2;
                                vec.Z = 2;
                                ChangeState(STATE.DownBack);

                                #region パケット送信(移動床入力衝突)
                                // In a session, a launched Enemy is reported to remote machines as
                                // EnemyAttackData. The packet is addressed with the mover's index
                                // in the high four bits and carries the victim index, the
                                // requested state and the velocity, and ReadEnemyAttackPacket
                                // plays the hit there. In all other cases the hit effect and
                                // vibration play here.
                                if ((screen.networkSession != null) && (!screen.networkSession.IsDisposed) && this is Enemy)
                                {
                                    //ネットワークパケット送信
                                    foreach (LocalNetworkGamer item in screen.networkSession.LocalGamers)
                                    {
                                        foreach (NetworkGamer remoteGamer in screen.networkSession.RemoteGamers)
                                        {
                                            if (!remoteGamer.IsDisposed)
                                            {
                                                //衝突情報を送信
                                                byte type = (byte)GameMain.PacketType.EnemyAttackData;
                                                type |= (byte)(block.moveChara.index << 4);
                                                screen.packetWriter.Write(type);
                                                screen.packetWriter.Write((byte)index);
                                                // stateNext holds DownBack from the ChangeState call
                                                // just above. It is written as Int16 to match
                                                // ReadEnemyAttackPacket.
                                                screen.packetWriter.Write((short)stateNext);
                                                screen.packetWriter.Write(vec);
                                                item.SendData(screen.packetWriter, SendDataOptions.ReliableInOrder, remoteGamer);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    HitAction(gameTime);
                                    // SetVibration is a virtual hook that does nothing in this
                                    // class.
                                    SetVibration(1.0f, -0.05f, 1.0f, -0.05f);
                                }
                                #endregion

                                // Scores are applied on both branches.
                                block.moveChara.PointAdd(CharacterBase.PointAttack);
                                PointAdd(CharacterBase.PointCourseOut);
                            }
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>点滅状態を切り替える場合に実行されます</summary>
        /// <param name="enable">点滅させる場合はtrue</param>
        /// <param name="timeSec">点滅させる秒数</param>
        public void SetFlashingEnable(bool enable, float timeSec)
        {
            // Every call restarts the timer and resets the sprite to opaque white, so turning
            // flashing off also clears a half-faded color.
            flashingEnable = enable;
            flashingTimer = TimeSpan.Zero;
            flashingTotalTimeSec = timeSec;
            ChangeSpriteColor(Color.White);
        }
        /// <summary>点滅状態の更新を行う場合に実行されます</summary>
        /// <param name="gameTime"></param>
        protected virtual void FlashingUpdate(GameTime gameTime)
        {
            if (flashingEnable)
            {
                // Alpha is |cos(π·t/0.1)|, so the sprite is opaque at 0, 0.1 and 0.2 s and
                // invisible at 0.05 and 0.15 s; a 2 s flash gives 20 pulses. When t reaches the
                // total, flashing turns off through SetFlashingEnable.
                flashingTimer += gameTime.ElapsedGameTime;
                if (flashingTimer.TotalSeconds >= flashingTotalTimeSec)
                {
                    SetFlashingEnable(false, 0);
                }
                else
                {
                    float rate = (float)(flashingTimer.TotalSeconds / 0.1f);
                    float colorRate = Math.Abs((float)Math.Cos(rate * Math.PI));
                    ChangeSpriteColor(new Color(1, 1, 1, colorRate));
                }
            }
        }
        /// <summary>地面の衝突判定回数を取得します</summary>
        protected virtual int GetMapCollisionTypeNum()
        {
            // Number of side-box passes per floor in CollisionMap; 2 tests both the left and right
            // boxes. Returning 1 also makes UpdateMapCollisionCalc skip rebuilding the side boxes.
            return 2;
        }
        /// <summary>現在の計算種類と要求する地形の光線情報を取得します</summary>
        /// <param name="index">当たり判定の回数です</param>
        /// <param name="mapCollsionCalc">計算済みの地形の当たり判定の情報です</param>
        /// <returns>描画モデルの方向の左右どちらかを判別します</returns>
        protected virtual MapCollisionType GetMapCollisionType(int index, out AsCollision.OBB mapCollsionCalc)
        {
            // Passes 0 and 1 map to Left and Right, swapped whenever mapCollsionCalcMove is set.
            // UngroundCheck flips that flag on each grounded frame, so which side is tested first
            // alternates. CollisionMap keeps an earlier contact when a later one is not strictly
            // smaller, so this order decides which side wins a tie.
            MapCollisionType mapCollisionType = MapCollisionType.Left;
            if (!mapCollsionCalcMove)
            {
                switch (index)
                {
                    case 0: mapCollisionType = MapCollisionType.Left; break;
                    case 1: mapCollisionType = MapCollisionType.Right; break;
                    // Only indices 0 and 1 are valid; any other index throws.
                    default: throw new SystemException();
                }
            }
            else
            {
                switch (index)
                {
                    case 0: mapCollisionType = MapCollisionType.Right; break;
                    case 1: mapCollisionType = MapCollisionType.Left; break;
                    default: throw new SystemException();
                }
            }
            switch (mapCollisionType)
            {
                // Returns the world-space side box built by the last UpdateMapCollisionCalc.
                case MapCollisionType.Left:
                    mapCollsionCalc = mapCollsionLeftCalc;
                    break;
                case MapCollisionType.Right:
                    mapCollsionCalc = mapCollsionRightCalc;
                    break;
                default:
                    mapCollsionCalc = null;
                    break;
            }
            return mapCollisionType;
        }
        /// <summary>当たり判定を取る場合に実行されます</summary>
        public virtual void CollisionMap()
        {
            #region FloorList 左右判定
            // The ray origins use a copy of pos projected onto radius 290 in XZ, the same circle
            // MoveUpdate keeps characters on, so the probes start on the course even during
            // knockdown.
            Vector3 postemp = pos;
            Vector2 posXZ = new Vector2(postemp.X, postemp.Z);
            if (posXZ.Length() != 290.0f)
            {
                posXZ.Normalize();
                postemp.X = posXZ.X * 290.0f;
                postemp.Z = posXZ.Y * 290.0f;
            }

            // The search range for the shadow, foot and respawn rays is the current floor and the
            // one below, since Math.Min(i, i − 1) is i − 1. On computer search frames, floorEnd
            // grows to include the floor above. Example: current floor 5 gives 4–5, or 4–6.
            int floorBegin = mapCharAreaFloorIndex;
            int floorEnd = mapCharAreaFloorIndex;

            floorBegin = Math.Min(mapCharAreaFloorIndex, mapCharAreaFloorIndex - 1);

            //影の位置を探す光線
            Vector3 shadowPosTemp = Vector3.Zero;
            float shadowLength = float.MaxValue;
            // The shadow ray starts from the smoothed displayed position, shifted sideways to the
            // animated root bone so the shadow follows the body. It is then lifted 200, so floors
            // up to head height are found; hits above pos.Y plus the body box's Y half-size are
            // rejected later.
            Ray shadowRay = new Ray(this.Pos(), Vector3.Down);

            #region アバターの伸長に合わせて足の長さに修正する
            Vector3 shadowRayPosberance = avatarRootMatrix.Translation - this.Pos();
            shadowRayPosberance.Y = 0;
            shadowRay.Position += shadowRayPosberance;
            shadowRay.Position.Y += 200.0f;
            #endregion

            //掴まり地形更新
            algoCollsionDominantArm = dominantArmNext;

            //足場リング情報
            //アバター足元の接触判定リング情報初期化
            Ray algoCollsionFootRay = new Ray();
            //アバターの足位置
            Vector3 algoFootPos;
            //エネミーのみ
            if (algoType == AlgoType.Enemy)
            {
                //アバター足元の接触判定リング情報初期化
                algoCollsionFoot.Init();
                // Enemy foot probe. It starts at the body box's half-height (22 normally) above
                // the projected position and 15 units to the side, on local +X for a left dominant
                // arm and -X otherwise, and points straight down. The nearest triangle it hits
                // fills algoCollsionFoot.
                algoCollsionFootRay.Position = postemp;
                algoFootPos = new Vector3(0, mapCollsionTotal.length[1], 0);
                if (dominantArmNext == AsAvatarModel.DominantArm.Left)
                { algoFootPos.X += CollisionXRadius * 3; }
                else
                { algoFootPos.X -= CollisionXRadius * 3; }
                algoCollsionFootRay.Position += RotateVec(algoFootPos);
                algoCollsionFootRay.Direction = Vector3.Down;
            }

            //上方リング探索
            if (algoCollsionCount % 2 == 0 && algoType == AlgoType.Com)
            {
                // The computer ring search runs only on even algoCollsionCount values, which is
                // every second CollisionMap call, and only for Com characters. Results stay in the
                // arrays in between.
                floorEnd = Math.Max(mapCharAreaFloorIndex, mapCharAreaFloorIndex + 1);

                // Turning 5.625° about the Y axis moves a probe along the circle. At radius 290
                // that is about 290 × 0.0982 ≈ 28.5 units to each side.
                float algoStepUpRotY = MathHelper.ToRadians(5.625f);
                for (int i = 0; i < (int)AlgoUpFloorSearchType.Total; i++)
                {
                    //アルゴリズム用の情報を初期化
                    algoCollsionUpFloor[i].Init();
                    //計算用のポジション情報
                    switch ((AlgoUpFloorSearchType)i)
                    {
                        case AlgoUpFloorSearchType.Up:
                            {
                                //真上
                                mapCollisionAlgoUpRayBaseCalc[i].Position = postemp;
                                mapCollisionAlgoUpRayBaseCalc[i].Direction = Vector3.Up;
                                break;
                            }
                        case AlgoUpFloorSearchType.UpRight:
                            {
                                //右上
                                mapCollisionAlgoUpRayBaseCalc[i].Position =
                                    Vector3.Transform(postemp, Matrix.CreateRotationY(algoStepUpRotY));
                                mapCollisionAlgoUpRayBaseCalc[i].Direction = Vector3.Up;
                                break;
                            }
                        case AlgoUpFloorSearchType.UpLeft:
                            {
                                //左上
                                mapCollisionAlgoUpRayBaseCalc[i].Position =
                                    Vector3.Transform(postemp, Matrix.CreateRotationY(-algoStepUpRotY));
                                mapCollisionAlgoUpRayBaseCalc[i].Direction = Vector3.Up;
                                break;
                            }
                        case AlgoUpFloorSearchType.Right:
                            {
                                //頭上から右斜め下
                                mapCollisionAlgoUpRayBaseCalc[i].Position = postemp;
                                // Side probes start 3 below the top of the body box (22 × 2 − 3 =
                                // 41 normally). They slant outward and down along (±1, −0.5, 0),
                                // normalized to about (±0.894, −0.447, 0) after rotation.
                                mapCollisionAlgoUpRayBaseCalc[i].Position.Y += (mapCollsionTotal.length[1] * 2 - 3);
                                mapCollisionAlgoUpRayBaseCalc[i].Direction =
                                    RotateVec(new Vector3(1, -0.5f, 0));
                                mapCollisionAlgoUpRayBaseCalc[i].Direction.Normalize();
                                break;
                            }
                        case AlgoUpFloorSearchType.Left:
                            {
                                //頭上から左斜め下
                                mapCollisionAlgoUpRayBaseCalc[i].Position = postemp;
                                mapCollisionAlgoUpRayBaseCalc[i].Position.Y += (mapCollsionTotal.length[1] * 2 - 3);
                                mapCollisionAlgoUpRayBaseCalc[i].Direction =
                                    RotateVec(new Vector3(-1, -0.5f, 0));
                                mapCollisionAlgoUpRayBaseCalc[i].Direction.Normalize();
                                break;
                            }
                    }
                }
                //現階探索
                for (int i = 0; i < (int)AlgoNowFloorSearchType.Total; i++)
                {
                    //アルゴリズム用の情報を初期化
                    algoCollsionNowFloor[i].Init();
                    //計算用のポジション情報
                    switch ((AlgoNowFloorSearchType)i)
                    {
                        case AlgoNowFloorSearchType.Down:
                            {
                                //真下
                                mapCollisionAlgoNowRayBaseCalc[i].Position = postemp;
                                mapCollisionAlgoNowRayBaseCalc[i].Direction = Vector3.Down;
                                break;
                            }
                        case AlgoNowFloorSearchType.DownRight:
                            {
                                //右下
                                mapCollisionAlgoNowRayBaseCalc[i].Position =
                                    Vector3.Transform(postemp, Matrix.CreateRotationY(algoStepUpRotY));
                                mapCollisionAlgoNowRayBaseCalc[i].Direction = Vector3.Down;
                                break;
                            }
                        case AlgoNowFloorSearchType.DownLeft:
                            {
                                //左下
                                mapCollisionAlgoNowRayBaseCalc[i].Position =
                                    Vector3.Transform(postemp, Matrix.CreateRotationY(-algoStepUpRotY));
                                mapCollisionAlgoNowRayBaseCalc[i].Direction = Vector3.Down;
                                break;
                            }
                    }
                    // Current-floor probes start 200 above the body, so blocks at foot level are
                    // hit from above. The 200 is later subtracted from the stored distance, making
                    // it relative to the original height.
                    mapCollisionAlgoNowRayBaseCalc[i].Position.Y += 200;
                }
            }

            //ステージアバター足元から終焉地点
            floorBegin = Math.Min(mapCharAreaFloorIndex, mapCharAreaFloorIndex - 1);
            Vector3 rebirthPosTemp = Vector3.Zero;
            bool rebirthHit = false;
            // The respawn search starts with int.MaxValue as the best distance, so the first hit
            // always wins.
            float rebirthLength = int.MaxValue;
            //復活位置算出
            if (rebirthWaitEnable)
            {
                // Respawn probes: ray 0 points straight down from the projected position. Rays 1–6
                // start from copies turned +5.625°, −5.625°, +11.25°, −11.25°, +16.875° and
                // −16.875° about the Y axis, alternating sides. The closest upward-facing hit
                // among all seven becomes rebirthPos.
                mapCollisionRebirthRayBaseCalc[0].Position = postemp;
                mapCollisionRebirthRayBaseCalc[0].Direction = Vector3.Down;
                for (int i = 1; i < mapCollisionRebirthRayBaseCalc.Length; i++)
                {
                    float posYPos = 0;
                    if ((i - 1) % 2 == 0)
                    {
                        posYPos = (((i - 1) / 2) + 1) * 5.625f;
                    }
                    else
                    {
                        posYPos = -((((i - 1) / 2) + 1) * 5.625f);
                    }
                    Vector3 piv = Vector3.Transform(postemp, Matrix.CreateRotationY(MathHelper.ToRadians(posYPos)));
                    mapCollisionRebirthRayBaseCalc[i].Position = piv;
                    mapCollisionRebirthRayBaseCalc[i].Direction = Vector3.Down;
                }
            }

            // This flag is shared by both passes. The first side-face candidate in this call
            // always replaces the stored ledge, and later ones replace it only if their top vertex
            // is higher, so a ledge kept from an earlier call never outranks a fresh one.
            bool roopNext = true;
            // Two resolution passes. Pass 0 runs the ray searches, the broad-phase flags and a
            // push-out, and records the contact data. Pass 1 rebuilds the boxes from the pushed
            // position and resolves one more contact, such as a wall after a floor. A pass with no
            // hit ends the loop.
            for (int calcIndex = 0; calcIndex < 2; calcIndex++)
            {
                //地面の判定用の箱を更新
                UpdateMapCollisionCalc(GetMapCollisionTypeNum() == 1);

                bool Hit = false;
                float length = float.MaxValue;
                Vector3 normal = Vector3.Up;
                Vector3 polyginV1 = Vector3.Zero;
                Vector3 polyginV2 = Vector3.Zero;
                Vector3 polyginV3 = Vector3.Zero;
                int mapCollisionFloorIndexNext = 0;
                Map.FloorCollisionList.Plane mapCollisionPlaneNext = null;
                Map.MaterialType mapCollisionMaterialTemp = Map.MaterialType.Mat_Normal;
                MapCollisionType colType = MapCollisionType.Total;
                Vector3 temp = Vector3.Zero;
                Vector3 floorIndexDeltaPosition;
                float floorIndexSize;

                #region Floorの衝突判定
                // Each floor is tested in its own local frame. temp.Y is the floor's base height
                // (accumulated FloorSize × FloorSapalateHeightSize); it is subtracted from rays
                // and boxes and added back to triangle vertices.
                floorIndexDeltaPosition = screen.map.drawFrontArea.offsetBegin;
                floorIndexSize = screen.map.drawFrontArea.sizeBegin;
                for (int floorIndex = screen.map.drawFrontArea.floorBegin; floorIndex <= screen.map.drawFrontArea.floorEnd; floorIndex++)
                {
                    int floorBlock = (int)screen.map.floorList[floorIndex].type;
                    // Collision geometry is shared per floor type through Map.floorCollision,
                    // while the enable and move state lives per placed floor in floorList.
                    Map.FloorCollisionList floortemp = Map.floorCollision[floorBlock];
                    temp.Y = floorIndexSize * Map.FloorSapalateHeightSize;

                    Ray shadowRayFloorLocal = new Ray();
                    Ray algoCollsionFootRayFloorLocal = new Ray();
                    Ray shadowRayBlockLocal = shadowRayFloorLocal;
                    Ray algoCollsionFootRayBlockLocal = algoCollsionFootRayFloorLocal;

                    //レイを床Indexの原点に移動させておく
                    if (calcIndex == 0)
                    {
                        // All ray work in this loop sits inside pass-0 branches. The shadow and
                        // respawn rays are moved into local space only for the current floor and
                        // the one below, and the enemy foot ray only for the current floor.
                        if (floorIndex >= mapCharAreaFloorIndex - 1 &&
                            floorIndex <= mapCharAreaFloorIndex)
                        {
                            shadowRayFloorLocal = shadowRay;
                            shadowRayFloorLocal.Position -= temp;
                        }
                        if (algoType == AlgoType.Enemy && floorIndex == mapCharAreaFloorIndex)
                        {
                            algoCollsionFootRayFloorLocal = algoCollsionFootRay;
                            algoCollsionFootRayFloorLocal.Position -= temp;
                        }
                        if (algoCollsionCount % 2 == 0 && algoType == AlgoType.Com)
                        {
                            if (floorIndex == mapCharAreaFloorIndex + 1)
                            {
                                for (int i = 0; i < mapCollisionAlgoUpRayFloorLocalCalc.Length; i++)
                                {
                                    mapCollisionAlgoUpRayFloorLocalCalc[i] =
                                        mapCollisionAlgoUpRayBaseCalc[i];
                                    mapCollisionAlgoUpRayFloorLocalCalc[i].Position -= temp;
                                }
                            }
                            if (floorIndex == mapCharAreaFloorIndex)
                            {
                                for (int i = 0; i < mapCollisionAlgoNowRayFloorLocalCalc.Length; i++)
                                {
                                    mapCollisionAlgoNowRayFloorLocalCalc[i] =
                                        mapCollisionAlgoNowRayBaseCalc[i];
                                    mapCollisionAlgoNowRayFloorLocalCalc[i].Position -= temp;
                                }
                            }
                        }
                        if (rebirthWaitEnable &&
                            floorIndex >= mapCharAreaFloorIndex - 1 &&
                            floorIndex <= mapCharAreaFloorIndex)
                        {
                            for (int i = 0; i < mapCollisionRebirthRayFloorLocalCalc.Length; i++)
                            {
                                mapCollisionRebirthRayFloorLocalCalc[i] =
                                    mapCollisionRebirthRayBaseCalc[i];
                                mapCollisionRebirthRayFloorLocalCalc[i].Position -= temp;
                            }
                        }
                    }

                    // 衝突判定用Boxを床の原点に移動させておく
                    BoundingBox acbLocal = mapCollsionTotalCalc.boundingBox;
                    // The body's world AABB is shifted into floor-local space; only the Y of temp
                    // is nonzero.
                    Vector3.Subtract(ref acbLocal.Min, ref temp, out acbLocal.Min);
                    Vector3.Subtract(ref acbLocal.Max, ref temp, out acbLocal.Max);

                    if (calcIndex == 0)
                    {
                        // Floor broad phase. Pass 0 marks the floor for narrow-phase testing when
                        // its bounds touch the body box. While the character waits to respawn,
                        // terrain collision is switched off for every floor.
                        if (!rebirthWaitEnable)
                        {
                            mapCollsionCalcData.floorCalcEnableFlag[floorIndex] =
                                screen.map.floorList[floorIndex].boundingBox.Intersects(acbLocal);
                        }
                        else
                        {
                            mapCollsionCalcData.floorCalcEnableFlag[floorIndex] = false;
                        }
                        // Blocks are visited if the floor needs collision or lies in the ray
                        // search range.
                        if (mapCollsionCalcData.floorCalcEnableFlag[floorIndex] ||
                            (
                             floorIndex >= floorBegin &&
                             floorIndex <= floorEnd))
                        {
                            foreach (Map.FloorCollisionList.Block fl in floortemp.block)
                            {
                                Matrix fRotMtrl;
                                Matrix fUnRotMtrl;
                                // True when the block currently has a transform (it is moving or
                                // rotating). In that case the inverse matrix brings rays into
                                // block space, and the quaternions turn directions and normals
                                // without translation. Without a transform, both are identity.
                                bool fFlag = screen.map.GetBlockOffsetMatrix(floorIndex, fl.index, out fRotMtrl);
                                Quaternion bRot;
                                Quaternion bUnRot;
                                if (fFlag)
                                {
                                    //逆変換行列
                                    Matrix.Invert(ref fRotMtrl, out fUnRotMtrl);
                                    Quaternion.CreateFromRotationMatrix(ref fRotMtrl, out bRot);
                                    bRot.Normalize();
                                    Quaternion.CreateFromRotationMatrix(ref fUnRotMtrl, out bUnRot);
                                    bUnRot.Normalize();
                                }
                                else
                                {
                                    fUnRotMtrl = Matrix.Identity;
                                    bRot = Quaternion.Identity;
                                    bUnRot = Quaternion.Identity;
                                }

                                //code:地面床
                                if (mapCollsionCalcData.floorCalcEnableFlag[floorIndex])
                                {
                                    //ブロック単位で計算予約フラグを設定
                                    if (fFlag)
                                    {
                                        // Transformed block: its bounding sphere centre is moved
                                        // by the block matrix and tested against the body box. It
                                        // is then re-checked on height, because a sphere around a
                                        // tall block can reach a body far above or below it.
                                        BoundingSphere temporaryBounds = fl.boundingSphere;
                                        Vector3.Transform(ref temporaryBounds.Center, ref fRotMtrl, out temporaryBounds.Center);

                                        mapCollsionCalcData.blockCalcEnableFlag[floorIndex][fl.index] =
                                            temporaryBounds.Intersects(acbLocal);

                                        //急なスロープの場合に計算予約フラグを高さで再判定
                                        if (mapCollsionCalcData.blockCalcEnableFlag[floorIndex][fl.index])
                                        {
                                            // The vertical gap between the block centre (floor
                                            // base + local centre) and the body sphere centre must
                                            // not exceed half the block height plus half the body
                                            // height. Example: halves of 10 and 22 with centres 40
                                            // apart give 40 > 32, so the block is skipped.
                                            float yMinus = Math.Abs(
                                               temp.Y + temporaryBounds.Center.Y
                                                - mapCollsionTotalCalc.boundingSphere.Center.Y);
                                            float hitBlockMetre = (fl.boundingBox.Max.Y - fl.boundingBox.Min.Y) / 2;
                                            float hitPlayerMetre = (acbLocal.Max.Y - acbLocal.Min.Y) / 2;
                                            mapCollsionCalcData.blockCalcEnableFlag[floorIndex][fl.index] =
                                             yMinus <= hitBlockMetre + hitPlayerMetre;
                                        }
                                    }
                                    else
                                    {
                                        // A block without a transform uses its fixed AABB.
                                        mapCollsionCalcData.blockCalcEnableFlag[floorIndex][fl.index] =
                                            fl.boundingBox.Intersects(acbLocal);
                                    }
                                }

                                #region 床列挙
                                //code:Block床
                                if (
                                    (floorIndex >= floorBegin &&
                                     floorIndex <= floorEnd))
                                {
                                    //足場の書かれた床のみ
                                    Map.Floor.Block block = screen.map.floorList[floorIndex].block[fl.index];

                                    BoundingBox boundingBoxTmp = fl.boundingBox;
                                    //上下移動判定
                                    float yOffsetP = 0f;
                                    // Blocks moving up or down shift their AABB by the current
                                    // offset before any ray pre-test.
                                    if (screen.map.GetBlockUpDownOffsetMatrix(floorIndex, fl.index, out yOffsetP))
                                    {
                                        boundingBoxTmp.Min.Y += yOffsetP;
                                        boundingBoxTmp.Max.Y += yOffsetP;
                                    }

                                    //足場にすべて光線をセット
                                    if (floorIndex >= mapCharAreaFloorIndex - 1 &&
                                         floorIndex <= mapCharAreaFloorIndex)
                                    {
                                        shadowRayBlockLocal = shadowRayFloorLocal;
                                    }
                                    if (algoType == AlgoType.Enemy && floorIndex == mapCharAreaFloorIndex)
                                    {
                                        algoCollsionFootRayBlockLocal = algoCollsionFootRayFloorLocal;
                                    }
                                    if (algoType == AlgoType.Com)
                                    {
                                        if (floorIndex == mapCharAreaFloorIndex + 1)
                                        {
                                            for (int i = 0; i < mapCollisionAlgoUpRayBlockLocalCalc.Length; i++)
                                            {
                                                mapCollisionAlgoUpRayBlockLocalCalc[i] =
                                                    mapCollisionAlgoUpRayFloorLocalCalc[i];
                                            }
                                        }
                                        if (floorIndex == mapCharAreaFloorIndex)
                                        {
                                            for (int i = 0; i < mapCollisionAlgoNowRayBlockLocalCalc.Length; i++)
                                            {
                                                mapCollisionAlgoNowRayBlockLocalCalc[i] =
                                                    mapCollisionAlgoNowRayFloorLocalCalc[i];
                                            }
                                        }
                                    }
                                    if (rebirthWaitEnable &&
                                         floorIndex >= mapCharAreaFloorIndex - 1 &&
                                         floorIndex <= mapCharAreaFloorIndex)
                                    {
                                        for (int i = 0; i < mapCollisionRebirthRayBlockLocalCalc.Length; i++)
                                        {
                                            mapCollisionRebirthRayBlockLocalCalc[i] =
                                                mapCollisionRebirthRayFloorLocalCalc[i];
                                        }
                                    }
                                    if (fFlag)
                                    {
                                        //光線をブロックの回転に合わせて逆変換
                                        if (floorIndex >= mapCharAreaFloorIndex - 1 &&
                                             floorIndex <= mapCharAreaFloorIndex)
                                        {
                                            // Rays go into block-local space because the triangles
                                            // in floortemp.pos are stored untransformed.
                                            Vector3.Transform(ref shadowRayBlockLocal.Position, ref fUnRotMtrl, out shadowRayBlockLocal.Position);
                                            Vector3.Transform(ref shadowRayBlockLocal.Direction, ref bUnRot, out shadowRayBlockLocal.Direction);
                                        }
                                        if (algoType == AlgoType.Enemy && floorIndex == mapCharAreaFloorIndex)
                                        {
                                            Vector3.Transform(ref algoCollsionFootRayBlockLocal.Position, ref fUnRotMtrl, out algoCollsionFootRayBlockLocal.Position);
                                            Vector3.Transform(ref algoCollsionFootRayBlockLocal.Direction, ref bUnRot, out algoCollsionFootRayBlockLocal.Direction);
                                        }
                                        if (algoType == AlgoType.Com)
                                        {
                                            if (floorIndex == mapCharAreaFloorIndex + 1)
                                            {
                                                for (int i = 0; i < mapCollisionAlgoUpRayBlockLocalCalc.Length; i++)
                                                {
                                                    Vector3.Transform(ref mapCollisionAlgoUpRayBlockLocalCalc[i].Position, ref fUnRotMtrl, out mapCollisionAlgoUpRayBlockLocalCalc[i].Position);
                                                    Vector3.Transform(ref mapCollisionAlgoUpRayBlockLocalCalc[i].Direction, ref bUnRot, out mapCollisionAlgoUpRayBlockLocalCalc[i].Direction);
                                                }
                                            }
                                            if (floorIndex == mapCharAreaFloorIndex)
                                            {
                                                for (int i = 0; i < mapCollisionAlgoNowRayBlockLocalCalc.Length; i++)
                                                {
                                                    Vector3.Transform(ref mapCollisionAlgoNowRayBlockLocalCalc[i].Position, ref fUnRotMtrl, out mapCollisionAlgoNowRayBlockLocalCalc[i].Position);
                                                    Vector3.Transform(ref mapCollisionAlgoNowRayBlockLocalCalc[i].Direction, ref bUnRot, out mapCollisionAlgoNowRayBlockLocalCalc[i].Direction);
                                                }
                                            }
                                        }
                                        if (rebirthWaitEnable)
                                        {
                                            for (int i = 0; i < mapCollisionRebirthRayBlockLocalCalc.Length; i++)
                                            {
                                                Vector3.Transform(ref mapCollisionRebirthRayBlockLocalCalc[i].Position, ref fUnRotMtrl, out mapCollisionRebirthRayBlockLocalCalc[i].Position);
                                                Vector3.Transform(ref mapCollisionRebirthRayBlockLocalCalc[i].Direction, ref bUnRot, out mapCollisionRebirthRayBlockLocalCalc[i].Direction);
                                            }
                                        }
                                    }

                                    //影の位置を探す
                                    if (floorIndex >= mapCharAreaFloorIndex - 1 &&
                                         floorIndex <= mapCharAreaFloorIndex &&
                                         block.enable &&
                                         !rebirthWaitEnable)
                                    {
                                        //線分でさがす
                                        float? bBlockRay = boundingBoxTmp.Intersects(shadowRayBlockLocal);
                                        // Shadow search: an AABB pre-test, then each upward-facing
                                        // triangle (normal rotated for transformed blocks). The
                                        // nearest hit at or below pos.Y plus the body's Y
                                        // half-size wins and is lowered by 0.001. Disabled blocks
                                        // and a pending respawn skip this search.
                                        if (bBlockRay != null)
                                        {

                                            foreach (Map.FloorCollisionList.Plane fl2 in floortemp.block[fl.index].plane)
                                            {
                                                float linelengthTemp = 0;
                                                float linelengthTemp1 = 0;
                                                float linelengthTemp2 = 0;
                                                if (fFlag)
                                                {
                                                    Vector3 tempFl;
                                                    Vector3.Transform(ref fl2.normal, ref bRot, out tempFl);
                                                    if (!(Vector3.Dot(tempFl, Vector3.Up) > 0)) continue;
                                                }
                                                else
                                                {
                                                    if (!(Vector3.Dot(fl2.normal, Vector3.Up) > 0)) continue;
                                                }

                                                if (AsCollision.Line_Triangle(
                                                     ref shadowRayBlockLocal.Position,
                                                     ref shadowRayBlockLocal.Direction,
                                                     ref floortemp.pos[fl2.face[0]],
                                                     ref floortemp.pos[fl2.face[1]],
                                                     ref floortemp.pos[fl2.face[2]],
                                                     ref linelengthTemp,
                                                     ref linelengthTemp1,
                                                     ref linelengthTemp2) && linelengthTemp < shadowLength)
                                                {
                                                    // The hit distance is applied to the world-space
                                                    // shadow ray to get the world point.
                                                    Vector3 rayPOS = shadowRay.Position + (shadowRay.Direction * linelengthTemp);
                                                    if (
                                                         rayPOS.Y <=
                                                            pos.Y + charCollsion.length[1])
                                                    {
                                                        shadowPosTemp = rayPOS;
                                                        shadowPosTemp.Y -= 0.001f;
                                                        shadowLength = linelengthTemp;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    //足元のブロックにあたり判定をとる
                                    if (floorIndex == mapCharAreaFloorIndex && algoType == AlgoType.Enemy && !rebirthWaitEnable)
                                    {
                                        float? bBlockRay = boundingBoxTmp.Intersects(algoCollsionFootRayBlockLocal);
                                        // The foot probe tests every face of blocks whose AABB is
                                        // nearer than the best hit so far, keeping the closest
                                        // hit's floor, block and distance.
                                        if (bBlockRay != null && algoCollsionFoot.length > bBlockRay)
                                        {
                                            foreach (Map.FloorCollisionList.Plane fl2 in floortemp.block[fl.index].plane)
                                            {
                                                float linelengthTemp = 0;
                                                float linelengthTemp1 = 0;
                                                float linelengthTemp2 = 0;
                                                if (AsCollision.Line_Triangle(
                                                    ref algoCollsionFootRayBlockLocal.Position,
                                                    ref algoCollsionFootRayBlockLocal.Direction,
                                                    ref floortemp.pos[fl2.face[0]],
                                                    ref floortemp.pos[fl2.face[1]],
                                                    ref floortemp.pos[fl2.face[2]],
                                                    ref linelengthTemp,
                                                    ref linelengthTemp1,
                                                    ref linelengthTemp2) && algoCollsionFoot.length > linelengthTemp)
                                                {
                                                    algoCollsionFoot.floorIndex = floorIndex;
                                                    algoCollsionFoot.blockIndex = fl.index;
                                                    algoCollsionFoot.length = linelengthTemp;
                                                }
                                            }
                                        }
                                    }
                                    //上方・現階リングにあたり判定をとる
                                    if (algoCollsionCount % 2 == 0 && algoType == AlgoType.Com && !rebirthWaitEnable)
                                    {
                                        //上方リングに当たり判定をとる
                                        if (floorIndex == mapCharAreaFloorIndex + 1 && block.enable)
                                        {
                                            for (int i = 0; i < mapCollisionAlgoUpRayBlockLocalCalc.Length; i++)
                                            {
                                                float? lineLengthB = boundingBoxTmp.Intersects(mapCollisionAlgoUpRayBlockLocalCalc[i]);
                                                // Each upper-floor ray keeps its own nearest hit on
                                                // enabled blocks of the floor above. The AABB
                                                // distance prunes blocks that cannot beat it.
                                                if (lineLengthB != null && algoCollsionUpFloor[i].length > lineLengthB)
                                                {
                                                    foreach (Map.FloorCollisionList.Plane fl2 in floortemp.block[fl.index].plane)
                                                    {
                                                        float linelengthTemp = 0;
                                                        float linelengthTemp1 = 0;
                                                        float linelengthTemp2 = 0;
                                                        if (AsCollision.Line_Triangle(
                                                            ref mapCollisionAlgoUpRayBlockLocalCalc[i].Position,
                                                            ref mapCollisionAlgoUpRayBlockLocalCalc[i].Direction,
                                                            ref floortemp.pos[fl2.face[0]],
                                                            ref floortemp.pos[fl2.face[1]],
                                                            ref floortemp.pos[fl2.face[2]],
                                                            ref linelengthTemp,
                                                            ref linelengthTemp1,
                                                            ref linelengthTemp2) && algoCollsionUpFloor[i].length > linelengthTemp)
                                                        {
                                                            algoCollsionUpFloor[i].floorIndex = floorIndex;
                                                            algoCollsionUpFloor[i].blockIndex = fl.index;
                                                            algoCollsionUpFloor[i].length = linelengthTemp;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        //現階リングにあたり判定をとる
                                        if (floorIndex == mapCharAreaFloorIndex && block.enable)
                                        {
                                            for (int i = 0; i < mapCollisionAlgoNowRayBlockLocalCalc.Length; i++)
                                            {
                                                float? lineLengthB = boundingBoxTmp.Intersects(mapCollisionAlgoNowRayBlockLocalCalc[i]);
                                                if (lineLengthB != null && algoCollsionNowFloor[i].length > lineLengthB)
                                                {
                                                    foreach (Map.FloorCollisionList.Plane fl2 in floortemp.block[fl.index].plane)
                                                    {
                                                        float linelengthTemp = 0;
                                                        float linelengthTemp1 = 0;
                                                        float linelengthTemp2 = 0;
                                                        if (AsCollision.Line_Triangle(
                                                            ref mapCollisionAlgoNowRayBlockLocalCalc[i].Position,
                                                            ref mapCollisionAlgoNowRayBlockLocalCalc[i].Direction,
                                                            ref floortemp.pos[fl2.face[0]],
                                                            ref floortemp.pos[fl2.face[1]],
                                                            ref floortemp.pos[fl2.face[2]],
                                                            ref linelengthTemp,
                                                            ref linelengthTemp1,
                                                            ref linelengthTemp2) && algoCollsionNowFloor[i].length > linelengthTemp)
                                                        {
                                                            algoCollsionNowFloor[i].floorIndex = floorIndex;
                                                            algoCollsionNowFloor[i].blockIndex = fl.index;
                                                            // The 200-unit starting lift is taken off, so the
                                                            // distance counts from the body height. IsEnable
                                                            // accepts a ring only under 1.2 floor heights.
                                                            algoCollsionNowFloor[i].length = linelengthTemp - 200.0f;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    //code:FloorList 復活地形探索
                                    if (floorIndex >= mapCharAreaFloorIndex - 1 &&
                                         floorIndex <= mapCharAreaFloorIndex &&
                                         block.enable &&
                                         rebirthWaitEnable)
                                    {
                                        // Respawn search on enabled blocks of the current and
                                        // lower floor. rebirthLength is shared by all seven rays,
                                        // so the overall nearest upward-facing hit wins, and its
                                        // point is taken on the world-space base ray.
                                        for (int i = 0; i < mapCollisionRebirthRayBlockLocalCalc.Length; i++)
                                        {
                                            float? lineLengthB = boundingBoxTmp.Intersects(mapCollisionRebirthRayBlockLocalCalc[i]);
                                            if (lineLengthB != null && rebirthLength > lineLengthB)
                                            {
                                                foreach (Map.FloorCollisionList.Plane fl2 in floortemp.block[fl.index].plane)
                                                {
                                                    Vector3 tempFl;
                                                    if (fFlag)
                                                    {
                                                        Vector3.Transform(ref fl2.normal, ref bRot, out tempFl);
                                                        if (!(Vector3.Dot(tempFl, Vector3.Up) > 0)) continue;
                                                    }
                                                    else
                                                    {
                                                        if (!(Vector3.Dot(fl2.normal, Vector3.Up) > 0)) continue;
                                                    }

                                                    float linelengthTemp = 0, linelengthTemp1 = 0, linelengthTemp2 = 0;
                                                    if (AsCollision.Line_Triangle(
                                                        ref mapCollisionRebirthRayBlockLocalCalc[i].Position,
                                                        ref mapCollisionRebirthRayBlockLocalCalc[i].Direction,
                                                        ref floortemp.pos[fl2.face[0]],
                                                        ref floortemp.pos[fl2.face[1]],
                                                        ref floortemp.pos[fl2.face[2]],
                                                        ref linelengthTemp,
                                                        ref linelengthTemp1,
                                                        ref linelengthTemp2) && rebirthLength > linelengthTemp)
                                                    {
                                                        rebirthPosTemp = mapCollisionRebirthRayBaseCalc[i].Position +
                                                            (mapCollisionRebirthRayBaseCalc[i].Direction * linelengthTemp);
                                                        rebirthLength = linelengthTemp;
                                                        rebirthHit = true;
                                                    }

                                                }
                                            }
                                        }

                                    }
                                }
                                #endregion
                            }
                            //計算予約のあるブロックがなければ床の計算を行わない
                            mapCollsionCalcData.floorCalcEnableFlag[floorIndex] = false;
                            // The floor stays in the narrow phase only if at least one of its
                            // blocks kept a calculation flag.
                            foreach (bool blockCalcEnable in mapCollsionCalcData.blockCalcEnableFlag[floorIndex])
                            {
                                if (blockCalcEnable)
                                {
                                    mapCollsionCalcData.floorCalcEnableFlag[floorIndex] = true;
                                    break;
                                }
                            }
                        }
                    }
                    //code:GroundState 衝突判定 キャラクターAABB
                    //基本床処理
                    if (mapCollsionCalcData.floorCalcEnableFlag[floorIndex])
                    {
                        #region 地面衝突時の事前計算
                        // Narrow phase, run once per side box: every flagged, enabled block of the
                        // floor, every plane of that block, box against triangle.
                        for (int calcType = 0; calcType < GetMapCollisionTypeNum(); calcType++)
                        {
                            //計算する方向・計算する四角
                            AsCollision.OBB mapCollsionCalc = null;
                            MapCollisionType mct = GetMapCollisionType(calcType, out mapCollsionCalc);

                            //計算予約確認
                            foreach (Map.FloorCollisionList.Block block in floortemp.block)
                            {
                                if (!mapCollsionCalcData.blockCalcEnableFlag[floorIndex][block.index]) continue;
                                //ブロック情報
                                Map.Floor.Block blckc = screen.map.floorList[floorIndex].block[block.index];
                                if (blckc.enable)
                                {
                                    #region 必要な転回情報追加
                                    //ブロック行列
                                    Matrix rotMtrl;
                                    bool rotation = screen.map.GetBlockOffsetMatrix(floorIndex, block.index, out rotMtrl);
                                    #endregion
                                    // A side-facing plane is skipped when the neighbour block on
                                    // that side exists, is enabled and does not move, so faces
                                    // between two solid blocks never catch the body. Moving blocks
                                    // test all of their faces.
                                    foreach (Map.FloorCollisionList.Plane floor in floortemp.block[block.index].plane)
                                    {
                                        //CODE:衝突のため計算するかを決定する部分
                                        //移動床の場合は、左右の情報を無視して計算を行う
                                        //隣の床を取得
                                        if (
                                                (blckc.moveEnable) ||
                                                (floor.normalType != Map.FloorCollisionList.Plane.NormalType.Right ||
                                                 floor.block.rightBlock == null ||
                                                 !screen.map.floorList[floorIndex].block[floor.block.rightBlock.index].enable ||
                                                 screen.map.floorList[floorIndex].block[floor.block.rightBlock.index].moveEnable) &&

                                                 (floor.normalType != Map.FloorCollisionList.Plane.NormalType.Left ||
                                                 floor.block.leftBlock == null ||
                                                 !screen.map.floorList[floorIndex].block[floor.block.leftBlock.index].enable ||
                                                 screen.map.floorList[floorIndex].block[floor.block.leftBlock.index].moveEnable)
                                                )
                                        {
                                            // Transformed blocks repeat the sphere and height
                                            // pre-tests for each plane, then rotate the normal
                                            // without translation and carry the three vertices to
                                            // world space.
                                            Vector3 normal2;
                                            //回転行列があったら分離軸計算で使うデータを回転させる
                                            if (rotation)
                                            {
                                                //ブロック回転座標
                                                BoundingSphere temporaryBounds = floor.boundingSphere;
                                                Vector3.Transform(ref temporaryBounds.Center, ref rotMtrl, out temporaryBounds.Center);
                                                if (!temporaryBounds.Intersects(acbLocal))
                                                {
                                                    continue;
                                                }
                                                //床ブロックの上下移動判定取得
                                                float yMinus = Math.Abs(
                                                    temp.Y + temporaryBounds.Center.Y
                                                    - mapCollsionTotalCalc.boundingSphere.Center.Y);
                                                //底上げ処理した大きさ
                                                float hitBlockMetre = (floor.boundingBox.Max.Y - floor.boundingBox.Min.Y) / 2;
                                                float hitPlayerMetre = (acbLocal.Max.Y - acbLocal.Min.Y) / 2;
                                                //離れていたら判定しない
                                                if (yMinus > hitBlockMetre + hitPlayerMetre)
                                                {
                                                    continue;
                                                }

                                                Matrix rotMtrlLimit = rotMtrl;
                                                rotMtrlLimit.Translation = Vector3.Zero;
                                                Vector3.Transform(ref floor.normal, ref rotMtrlLimit, out normal2);
                                                Vector3.Transform(ref floortemp.pos[floor.face[0]], ref rotMtrl, out mapCollsionCalcData.triV[0]);
                                                Vector3.Add(ref temp, ref mapCollsionCalcData.triV[0], out mapCollsionCalcData.triV[0]);
                                                Vector3.Transform(ref floortemp.pos[floor.face[1]], ref rotMtrl, out mapCollsionCalcData.triV[1]);
                                                Vector3.Add(ref temp, ref mapCollsionCalcData.triV[1], out mapCollsionCalcData.triV[1]);
                                                Vector3.Transform(ref floortemp.pos[floor.face[2]], ref rotMtrl, out mapCollsionCalcData.triV[2]);
                                                Vector3.Add(ref temp, ref mapCollsionCalcData.triV[2], out mapCollsionCalcData.triV[2]);
                                            }
                                            else
                                            {
                                                // Static plane: an AABB pre-test, the fixed normal,
                                                // and vertices offset by the floor base only.
                                                if (!floor.boundingBox.Intersects(acbLocal))
                                                {
                                                    continue;
                                                }
                                                normal2 = floor.normal;
                                                Vector3.Add(ref temp, ref floortemp.pos[floor.face[0]], out mapCollsionCalcData.triV[0]);
                                                Vector3.Add(ref temp, ref floortemp.pos[floor.face[1]], out mapCollsionCalcData.triV[1]);
                                                Vector3.Add(ref temp, ref floortemp.pos[floor.face[2]], out mapCollsionCalcData.triV[2]);
                                            }

                                            Vector3 obbTriV1 = Vector3.Zero;
                                            Vector3 obbTriV2 = Vector3.Zero;
                                            Vector3 obbTriV3 = Vector3.Zero;
                                            // The box is tested as 12 triangles, two per face. The
                                            // first one that crosses the plane's triangle stops
                                            // the loop, so each plane counts once per box.
                                            for (int i = 0; i < 12; i++)
                                            {
                                                mapCollsionCalc.GetTriangle(i, ref obbTriV1, ref obbTriV2, ref obbTriV3);
                                                if (AsCollision.Triangle_Triangle(
                                                   ref obbTriV1,
                                                   ref obbTriV2,
                                                   ref obbTriV3,
                                                   ref mapCollsionCalcData.triV[0],
                                                   ref mapCollsionCalcData.triV[1],
                                                   ref mapCollsionCalcData.triV[2]))
                                                {
                                                    float fj = 0;
                                                    // fj receives a depth value from OBB_Plane for the
                                                    // box against the plane through the first vertex.
                                                    // The smallest fj among the counted contacts is used
                                                    // for the push-out.
                                                    AsCollision.OBB_Plane(ref mapCollsionCalc, ref mapCollsionCalcData.triV[0], ref normal2, ref fj);
                                                    // Top and bottom faces covered by an enabled,
                                                    // non-moving block above or below are hidden and do
                                                    // not push the body, though they still feed the
                                                    // ledge and material checks that follow.
                                                    if (
                                                        (blckc.moveEnable) ||
                                                        (floor.normalType != Map.FloorCollisionList.Plane.NormalType.Up ||
                                                         floor.block.upBlock == null ||
                                                         !screen.map.floorList[floorIndex].block[floor.block.upBlock.index].enable ||
                                                         screen.map.floorList[floorIndex].block[floor.block.upBlock.index].moveEnable) &&

                                                         (floor.normalType != Map.FloorCollisionList.Plane.NormalType.Down ||
                                                         floor.block.downBlock == null ||
                                                         !screen.map.floorList[floorIndex].block[floor.block.downBlock.index].enable ||
                                                         screen.map.floorList[floorIndex].block[floor.block.downBlock.index].moveEnable)
                                                        )
                                                    {
                                                        if (!Hit || fj < length)
                                                        {
                                                            Hit = true;

                                                            length = fj;
                                                            normal = normal2;
                                                            polyginV1 = mapCollsionCalcData.triV[0];
                                                            polyginV2 = mapCollsionCalcData.triV[1];
                                                            polyginV3 = mapCollsionCalcData.triV[2];
                                                            mapCollisionFloorIndexNext = floorIndex;
                                                            mapCollisionPlaneNext = floor;
                                                            colType = mct;
                                                        }
                                                    }

                                                    //掴まり地形の更新
                                                    if (floor.normalType == Map.FloorCollisionList.Plane.NormalType.Right ||
                                                        floor.normalType == Map.FloorCollisionList.Plane.NormalType.Left)
                                                    {
                                                        //上にブロックがない場合のみ
                                                        if (floor.block.upBlock == null ||
                                                            !screen.map.floorList[floorIndex].block[floor.block.upBlock.index].enable)
                                                        {
                                                            // Ledge candidate: a side-facing plane whose block
                                                            // has nothing enabled above it, compared against the
                                                            // stored ledge by the highest vertex Y.
                                                            float poly1 = mapCaughtPrimitive[0].Y;
                                                            poly1 = Math.Max(poly1, mapCaughtPrimitive[1].Y);
                                                            poly1 = Math.Max(poly1, mapCaughtPrimitive[2].Y);
                                                            float poly2 = mapCollsionCalcData.triV[0].Y;
                                                            poly2 = Math.Max(poly2, mapCollsionCalcData.triV[1].Y);
                                                            poly2 = Math.Max(poly2, mapCollsionCalcData.triV[2].Y);

                                                            if (roopNext || (poly2 > poly1))
                                                            {
                                                                roopNext = false;
                                                                // The triangle is copied by value, so the ledge
                                                                // keeps its world-space vertices after triV is
                                                                // reused for the next plane.
                                                                mapCaughtPrimitive[0] = mapCollsionCalcData.triV[0];
                                                                mapCaughtPrimitive[1] = mapCollsionCalcData.triV[1];
                                                                mapCaughtPrimitive[2] = mapCollsionCalcData.triV[2];
                                                                mapCaughtFloorIndex = floorIndex;
                                                                mapCaughtPlane = floor;
                                                                mapCaughtNormal = normal2;
                                                            }
                                                        }
                                                    }
                                                    // The highest MaterialType value among the touched
                                                    // triangles wins, starting from Mat_Normal.
                                                    if ((int)mapCollisionMaterialTemp < (int)floor.material)
                                                    {
                                                        mapCollisionMaterialTemp = floor.material;
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    floorIndexDeltaPosition.Y += Map.FloorSapalateHeightSize * Map.FloorSize[floorBlock];
                    floorIndexSize += Map.FloorSize[floorBlock];
                }
                #endregion

                #region 優先度での足場設定
                // No contact ends the passes, and the flags stay as Update cleared them.
                if (!(Hit)) break;
                float dot = Vector3.Dot(Vector3.Up, normal);
                // Any contact sets collisionEnable. Only a normal with an upward component counts
                // as ground, and it marks the side whose box produced the chosen contact.
                collisionEnable = true;
                if (dot > 0)
                {
                    groundEnable = true;
                    switch (colType)
                    {
                        case MapCollisionType.Left:
                            groundLeftEnable = true;
                            break;
                        case MapCollisionType.Right:
                            groundRightEnable = true;
                            break;
                        case MapCollisionType.Total:
                            groundLeftEnable = groundRightEnable = true;
                            break;
                    }
                }
                // Push-out along the normal by the contact value plus 0.001. For example, 0.5
                // against an upward normal raises pos.Y by 0.501.
                pos += normal * (length + 0.001f);
                if (calcIndex == 0)
                {
                    // Only pass 0 slows X and Z, in proportion to 1 − normal.Y: a flat floor costs
                    // nothing, and a vertical wall takes 10% (1.0 becomes 0.9). It also stores the
                    // contact triangle, normal, material, floor and plane that the state, movement
                    // and carry code read, and forgets any character being stood on.
                    vec.X -= vec.X * CollisionLossSpeed * (1 - normal.Y);
                    vec.Z -= vec.Z * CollisionLossSpeed * (1 - normal.Y);
                    mapCollsionPrimitive[0] = polyginV1;
                    mapCollsionPrimitive[1] = polyginV2;
                    mapCollsionPrimitive[2] = polyginV3;
                    mapCollsionNormal = normal;
                    mapCollsionMaterial = mapCollisionMaterialTemp;
                    mapCollsionFloorIndex = mapCollisionFloorIndexNext;
                    mapCollsionPlane = mapCollisionPlaneNext;
                    mapCollsionCharBase = null;
                }
                #endregion
            }
            #endregion
            // On the first contact while the counters still say airborne, both side flags are set,
            // so a one-sided touchdown does not count as standing on an edge.
            if ((!IsGround) && groundEnable)
            {
                groundLeftEnable = true;
                groundRightEnable = true;
            }
            //天井に設置しないように(あたり判定が行われないように)する
            if (groundEnable)
            {
                // Moving upward never counts as ground, so touching a floor on the way up, in a
                // jump's first frames or during a launch, does not cancel the rise.
                if (vec.Y > 0)
                {
                    groundEnable = false;
                    groundLeftEnable = false;
                    groundRightEnable = false;
                }
            }
            shadowPosNext = shadowPosTemp;
            // rebirthPos keeps its previous value when this call found no respawn point.
            // algoCollsionCount then advances, which changes which calls run the computer search.
            if (rebirthHit)
            {
                rebirthPos = rebirthPosTemp;
            }

            //足場情報更新
            algoCollsionCount++;
        }
        /// <summary>計算したモデルの位置を取得する場合に実行されます</summary>
        public virtual void ModelUpdate(GameTime gameTime)
        {
            //キャラモデル更新
            model.Update(gameTime);
        }
        /// <summary>地面の更新座標での地面の判定情報を設定する場合に実行されます</summary>
        /// <param name="totalOnly">left, rightを計算しない場合はtrue</param>
        protected void UpdateMapCollisionCalc(bool totalOnly)
        {
            // Crouch, all knockdown states and repair use a Y extent of 13 instead of 22. The
            // centre equals the extent, so the box bottom stays at the feet.
            float collisionYRadius = CollisionYRadiusNormal;
            float cy = CollisionYRadiusNormal;
            if (state == STATE.Crouch || IsStateDownAll || IsStateRepair)
            {
                collisionYRadius = CollisionYRadiusShort;
                cy = CollisionYRadiusShort;
            }
            // charCollsion follows the same height change, so character-against-character boxes
            // shrink with the body.
            charCollsion.pos.Y = collisionYRadius;
            charCollsion.length[1] = cy;
            if (!totalOnly)
            {
                mapCollsionLeft.pos.Y = cy;
                mapCollsionLeft.length[1] = cy;
                mapCollsionRight.pos.Y = cy;
                mapCollsionRight.length[1] = cy;
            }
            mapCollsionTotal.pos.Y = cy;
            mapCollsionTotal.length[1] = cy;

            Quaternion r;
            // The box rotation comes from rot, whose yaw MoveUpdate derives from the position with
            // the same formula RotateVec uses, so the rotated offset and the box orientation
            // agree.
            Quaternion.CreateFromYawPitchRoll(rot.Y, rot.X, rot.Z, out r);

            // Each Calc box is a copy of its local template: the offset is rotated by the
            // position's yaw and added to pos, then Update refreshes the box's derived data.
            mapCollsionTotalCalc.Copy(ref mapCollsionTotal);
            mapCollsionTotalCalc.pos = RotateVec(mapCollsionTotalCalc.pos);
            Vector3.Add(ref mapCollsionTotalCalc.pos, ref pos, out mapCollsionTotalCalc.pos);
            mapCollsionTotalCalc.rot = r;
            mapCollsionTotalCalc.Update();

            if (!totalOnly)
            {
                mapCollsionLeftCalc.Copy(ref mapCollsionLeft);
                mapCollsionLeftCalc.pos = RotateVec(mapCollsionLeftCalc.pos);
                Vector3.Add(ref mapCollsionLeftCalc.pos, ref pos, out mapCollsionLeftCalc.pos);
                mapCollsionLeftCalc.rot = r;
                mapCollsionLeftCalc.Update();
                mapCollsionRightCalc.Copy(ref mapCollsionRight);
                mapCollsionRightCalc.pos = RotateVec(mapCollsionRightCalc.pos);
                Vector3.Add(ref mapCollsionRightCalc.pos, ref pos, out mapCollsionRightCalc.pos);
                mapCollsionRightCalc.rot = r;
                mapCollsionRightCalc.Update();
            }
        }
        /// <summary>足場の回転情報を設定する場合に実行されます</summary>
        protected void UpdateMapCollisionPlane()
        {
            //FloorList足場の最新情報を取り出す
            if (mapCollsionFloorIndex >= 0 && mapCollsionPlane != null)
            {
                // The floor base is recomputed by summing floor heights from
                // drawFrontArea.floorBegin up to the contact floor. A floor index below floorBegin
                // leaves it at offsetBegin.
                Vector3 floorIndexDeltaPosition = screen.map.drawFrontArea.offsetBegin;
                for (int floorIndex = screen.map.drawFrontArea.floorBegin; floorIndex < mapCollsionFloorIndex; floorIndex++)
                {
                    floorIndexDeltaPosition.Y += Map.FloorSapalateHeightSize * Map.FloorSize[(int)screen.map.floorList[floorIndex].type];
                }
                Vector3 temp = floorIndexDeltaPosition;
                int floorBlock = (int)screen.map.floorList[mapCollsionFloorIndex].type;
                Map.FloorCollisionList floortemp = Map.floorCollision[floorBlock];
                Matrix rotMtrl;
                bool rotation = screen.map.GetPlaneOffsetMatrix(mapCollsionFloorIndex, mapCollsionPlane, out rotMtrl);
                // The triangle and normal are refreshed only while the plane has a transform;
                // otherwise the values from CollisionMap stand.
                if (rotation)
                {
                    //法線は移動成分を除いて回転させる
                    Matrix rotMtrlLimit = rotMtrl;
                    // The translation is removed, so the normal is only rotated.
                    rotMtrlLimit.Translation = Vector3.Zero;
                    Vector3.Transform(ref mapCollsionPlane.normal, ref rotMtrlLimit, out mapCollsionNormal);

                    Vector3.Transform(ref floortemp.pos[mapCollsionPlane.face[0]], ref rotMtrl, out mapCollsionPrimitive[0]);
                    Vector3.Add(ref temp, ref mapCollsionPrimitive[0], out mapCollsionPrimitive[0]);
                    Vector3.Transform(ref floortemp.pos[mapCollsionPlane.face[1]], ref rotMtrl, out mapCollsionPrimitive[1]);
                    Vector3.Add(ref temp, ref mapCollsionPrimitive[1], out mapCollsionPrimitive[1]);
                    Vector3.Transform(ref floortemp.pos[mapCollsionPlane.face[2]], ref rotMtrl, out mapCollsionPrimitive[2]);
                    Vector3.Add(ref temp, ref mapCollsionPrimitive[2], out mapCollsionPrimitive[2]);
                }
            }

            if (mapCaughtFloorIndex >= 0 && mapCaughtPlane != null)
            {
                Vector3 floorIndexDeltaPosition = screen.map.drawFrontArea.offsetBegin;
                for (int floorIndex = screen.map.drawFrontArea.floorBegin; floorIndex < mapCaughtFloorIndex; floorIndex++)
                {
                    floorIndexDeltaPosition.Y += Map.FloorSapalateHeightSize * Map.FloorSize[(int)screen.map.floorList[floorIndex].type];
                }
                Vector3 temp = floorIndexDeltaPosition;
                int floorBlock = (int)screen.map.floorList[mapCaughtFloorIndex].type;
                Map.FloorCollisionList floortemp = Map.floorCollision[floorBlock];
                Matrix rotMtrl;
                bool rotation = screen.map.GetPlaneOffsetMatrix(mapCaughtFloorIndex, mapCaughtPlane, out rotMtrl);
                // The ledge triangle is refreshed the same way; mapCaughtNormal is not updated
                // here.
                if (rotation)
                {
                    Vector3.Transform(ref floortemp.pos[mapCaughtPlane.face[0]], ref rotMtrl, out mapCaughtPrimitive[0]);
                    Vector3.Add(ref temp, ref mapCaughtPrimitive[0], out mapCaughtPrimitive[0]);
                    Vector3.Transform(ref floortemp.pos[mapCaughtPlane.face[1]], ref rotMtrl, out mapCaughtPrimitive[1]);
                    Vector3.Add(ref temp, ref mapCaughtPrimitive[1], out mapCaughtPrimitive[1]);
                    Vector3.Transform(ref floortemp.pos[mapCaughtPlane.face[2]], ref rotMtrl, out mapCaughtPrimitive[2]);
                    Vector3.Add(ref temp, ref mapCaughtPrimitive[2], out mapCaughtPrimitive[2]);
                }
            }
        }

        /// <summary>前フレームからの移動量を取得する場合に実行されます</summary>
        /// <returns>移動している場合はTrue</returns>
        protected bool GetOffsetMatrixOne(out Matrix result)
        {
            // Returns a translation-only matrix for how far this character's model moved since
            // SetStateModel captured worldPrev; a character standing on this one adds it to its
            // own position. Zero movement gives Identity and false. Example: a move of 1 along X
            // gives translation (1, 0, 0) and true.
            bool r = true;
            result = Matrix.Identity;
            Matrix world = model.WorldMatrix();
            result.Translation = world.Translation - worldPrev.Translation;
            if (result == Matrix.Identity)
            {
                r = false;
            }
            return r;
        }
        /// <summary>地上に接地させた場合に実行されます</summary>
        public void SetGroundState()
        {
            // Forces grounded status at once. The flags are set and the counters zeroed, so
            // IsGround is true without waiting for CollisionMap. The contact references are
            // cleared, so GroundOffsetUpdate carries nothing until a new contact is found. Stand
            // is then requested.
            groundEnable = true;
            groundLeftEnable = true;
            groundRightEnable = true;
            collisionEnable = true;

            mapCollsionNormal = Vector3.Up;
            mapCollsionFloorIndex = -1;
            mapCollsionPlane = null;
            mapCaughtFloorIndex = -1;
            mapCaughtPlane = null;
            mapCollsionCharBase = null;
            caughtDone = false;
            jumpAttackDone = false;
            ungroundCount = 0;
            ungroundLeftCount = 0;
            ungroundRightCount = 0;

            ChangeState(STATE.Stand);
        }
        /// <summary>地上から離す場合に実行されます</summary>
        public void SetUngroundState()
        {
            // The reverse of SetGroundState: the counters jump to UnGroundCountNum, so IsGround
            // turns false immediately instead of after six frames, and Gliding is requested.
            // ReadChangeStatePacket requests Jump right after calling this, which replaces the
            // Gliding request.
            groundEnable = false;
            groundLeftEnable = false;
            groundRightEnable = false;
            collisionEnable = false;

            mapCollsionNormal = Vector3.Up;
            mapCollsionFloorIndex = -1;
            mapCollsionPlane = null;
            mapCaughtFloorIndex = -1;
            mapCaughtPlane = null;
            mapCollsionCharBase = null;
            caughtDone = false;
            jumpAttackDone = false;
            ungroundCount = UnGroundCountNum;
            ungroundLeftCount = UnGroundCountNum;
            ungroundRightCount = UnGroundCountNum;

            ChangeState(STATE.Gliding);
        }
        /// <summary>捕まっている地面の設定を更新します</summary>
        protected void UpdateCaughtData()
        {
            //高さからのオフセット数値を取得
            float jumpposSepalete = CollisionYPosJump * (model.Description.Height - 1.4f);
            Vector3 privotPos = pos;

            //高さ情報更新(掴まり地点の中の一番高い場所を採用)
            float offsetHeight = mapCaughtPrimitive[0].Y;
            for (int i = 1; i < mapCaughtPrimitive.Length; i++)
            {
                offsetHeight = Math.Max(offsetHeight, mapCaughtPrimitive[i].Y);
            }

            //掴まる方向を計算
            Vector3 foundPos;
            // foundPos is the local direction toward the held wall: local +X for a left dominant
            // arm and −X otherwise, rotated by the position's yaw.
            if (dominantArmNext == AsAvatarModel.DominantArm.Left)
            {
                foundPos = RotateVec(Vector3.Right);
            }
            else
            {
                foundPos = RotateVec(Vector3.Left);
            }

            //平行方向情報更新(掴まり地点の中の一番近い地点を採用)
            float lengthOffsetMin = float.MaxValue;
            for (int i = 0; i < mapCaughtPrimitive.Length; i++)
            {
                // Takes the smallest AsCollision.Dot_Plane value over the three vertices, with
                // foundPos as the direction, and moves the pivot that far along foundPos. It then
                // moves the pivot back by the full side-box width (2 × 2.5 = 5).
                lengthOffsetMin = Math.Min(lengthOffsetMin,
                    AsCollision.Dot_Plane(
                    ref mapCaughtPrimitive[i],
                    ref pos,
                    ref foundPos));
            }
            privotPos += foundPos * lengthOffsetMin;

            //横幅情報更新
            if (dominantArmNext == AsAvatarModel.DominantArm.Left)
            {
                // The step back uses the side box opposite foundPos (the right box for a left
                // arm). Both side boxes are 2.5 wide, so the step is 5 either way.
                lengthOffsetMin = mapCollsionRight.length[0] * 2;
            }
            else
            {
                lengthOffsetMin = mapCollsionLeft.length[0] * 2;
            }
            privotPos += -foundPos * lengthOffsetMin;

            // Hang point: the ledge top minus CaughtHeight (44) and the height offset, plus 0.001.
            // Example: a ledge at 100 with an offset of 5 gives Y 51.001.
            caughtPos = new Vector3(privotPos.X,
                    offsetHeight - (CaughtHeight + jumpposSepalete) + 0.001f,
                    privotPos.Z);

            // caughtPrimitivePos has the same XZ at ledge height and is then nudged 0.001 up and
            // 0.001 along −foundPos.
            caughtPrimitivePos = new Vector3(caughtPos.X,
                    offsetHeight,
                    caughtPos.Z);

            Vector3 localTempPrimitivePos = Vector3.Zero;
            localTempPrimitivePos.Y = 0.001f;
            if (dominantArmNext == AsAvatarModel.DominantArm.Left)
            {
                localTempPrimitivePos.X = -0.001f;
            }
            else
            {
                localTempPrimitivePos.X = 0.001f;
            }
            caughtPrimitivePos += RotateVec(localTempPrimitivePos);
        }
        /// <summary>捕まっている作用状態を変更する場合に実行されます</summary>
        protected void UpdateCaughtPos()
        {
            #region 掴まり入力モード
            // Once the clip has ended: Caught holds at caughtPos. A finished Clamber places the
            // body at the ledge point offset by half a side box and forces ground and Stand. A
            // finished Descend returns to hanging.
            if (model.EndMotion)
            {
                switch (this.state)
                {
                    case STATE.Caught:
                        {
                            pos = caughtPos;
                            vec = Vector3.Zero;
                            break;
                        }
                    case STATE.Clamber:
                        {
                            Vector3 temp = Vector3.Zero;
                            if (dominantArm == AsAvatarModel.DominantArm.Left)
                            {
                                // The offset is half a side-box width: +2.5 on local X for a left
                                // arm, −2.5 otherwise.
                                temp.X += mapCollsionRight.length[0];
                            }
                            else
                            {
                                temp.X += -mapCollsionLeft.length[0];
                            }
                            pos = caughtPrimitivePos + RotateVec(temp);
                            vec = Vector3.Zero;
                            // SetGroundState requests Stand, which ends the hang.
                            this.SetGroundState();
                        }
                        break;
                    case STATE.Descend:
                        {
                            pos = caughtPos;
                            vec = Vector3.Zero;
                            ChangeState(STATE.Caught);
                        }
                        break;
                }
            }
            else
            {
                // During the clip, movement follows EndMotionRate t. Clamber eases toward the
                // ledge point with weight t / 0.666 for the first two thirds, then toward the
                // final standing point with (t − 0.666) / 0.334. Each lerp starts from the current
                // pos, so the path is an ease rather than a straight line. Example: t = 0.333
                // gives weight 0.5.
                switch (this.state)
                {
                    case STATE.Caught:
                        {
                            pos = caughtPos;
                            vec = Vector3.Zero;
                            break;
                        }
                    case STATE.Clamber:
                        {
                            if ((float)model.motionModel.EndMotionRate < 0.666f)
                            {
                                pos = Vector3.Lerp(pos, caughtPrimitivePos, (float)model.motionModel.EndMotionRate / 0.666f);
                            }
                            else
                            {
                                Vector3 privot = caughtPrimitivePos;
                                Vector3 privot2 = Vector3.Zero;
                                if (dominantArm == AsAvatarModel.DominantArm.Left)
                                {
                                    privot2.X += mapCollsionRight.length[0];
                                }
                                else
                                {
                                    privot2.X += -mapCollsionLeft.length[0];
                                }
                                privot += RotateVec(privot2);
                                pos = Vector3.Lerp(pos, privot,
                                    ((float)model.motionModel.EndMotionRate - 0.666f) / (1f - 0.666f));
                            }
                        }
                        break;
                    case STATE.Descend:
                        {
                            // Descend eases toward the ledge point in the first third, then
                            // interpolates directly from the ledge point to the hang point. t =
                            // 0.666 gives about half of that second stretch.
                            if ((float)model.motionModel.EndMotionRate < 0.333f)
                            {
                                pos = Vector3.Lerp(pos, caughtPrimitivePos,
                                    (float)model.motionModel.EndMotionRate / 0.333f);
                            }
                            else
                            {
                                pos = Vector3.Lerp(caughtPrimitivePos, caughtPos,
                                    ((float)model.motionModel.EndMotionRate - 0.333f) / (1f - 0.333f));
                            }
                        }
                        break;
                }
            }
            #endregion
        }

        /// <summary>地形に接している場合はtrue</summary>
        public bool IsGround { get { return ungroundCount < UnGroundCountNum; } }
        /// <summary>地形の左側が接している場合はtrue</summary>
        protected bool IsGroundLeft { get { return ungroundLeftCount < UnGroundCountNum; } }
        /// <summary>地形の右側が接している場合はtrue</summary>
        protected bool IsGroundRight { get { return ungroundRightCount < UnGroundCountNum; } }
        /// <summary>無敵判定の場合はtrue</summary>
        public bool IsInvincible
        {
            get
            {
                // Invulnerable while knocked down, flashing, waiting to respawn or finished.
                // GroundMoveUpdate checks this before a moving-floor launch.
                return IsStateDownAll || flashingEnable || rebirthWaitEnable || goalDone;
            }
        }
        /// <summary>地上状態の場合はtrue</summary>
        public bool IsStateGround { get { return ((int)STATE_SEPALETE.GroundBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.GroundEnd); } }
        /// <summary>空中状態の場合はtrue</summary>
        public bool IsStateJump { get { return ((int)STATE_SEPALETE.JumpBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.JumpEnd); } }
        /// <summary>掴まっている状態の場合はtrue</summary>
        public bool IsStateCaught { get { return ((int)STATE_SEPALETE.CaughtBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.CaughtEnd); } }
        /// <summary>地上攻撃状態の場合はtrue</summary>
        public bool IsStateAttack { get { return ((int)STATE_SEPALETE.AttackBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.AttackEnd); } }
        /// <summary>空中攻撃状態の場合はtrue</summary>
        public bool IsStateJumpAttack { get { return ((int)STATE_SEPALETE.JumpAttackBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.JumpAttackEnd); } }
        /// <summary>ダウン演出中の場合はtrue</summary>
        public bool IsStateDown { get { return (((int)STATE_SEPALETE.DownBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.DownEnd)); } }
        /// <summary>ダウン演出中の場合はtrue</summary>
        public bool IsStateDownNow { get { return (((int)STATE_SEPALETE.DownNowBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.DownNowEnd)); } }
        /// <summary>ダウン演出中の場合はtrue</summary>
        public bool IsStateDownUp { get { return (((int)STATE_SEPALETE.DownUpBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.DownUpEnd)); } }
        /// <summary>ダウン演出中の場合はtrue</summary>
        public bool IsStateDownAll { get { return (((int)STATE_SEPALETE.DownBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.DownUpEnd)); } }
        /// <summary>修復状態の場合はtrue</summary>
        public bool IsStateRepair { get { return ((int)STATE_SEPALETE.RepairBegin <= (int)state) && ((int)state < (int)STATE_SEPALETE.RepairEnd); } }

        /// <summary>現在の座標を取得します</summary>
        /// <returns>現在の座標</returns>
        public Vector3 Pos()
        {
            // The smoothed position is returned during play and the raw one from the Result state
            // on. The state code and the effect methods use it to place particles and lights.
            if (screen.state < GameMain.STATE.Result)
            {
                return smoothingPos;
            }
            else
            {
                return pos;
            }
        }
        /// <summary>現在の座標を設定します</summary>
        /// <param name="p">設定する座標</param>
        public void SetPos(Vector3 p)
        {
            // Sets all four positions together, so a teleport neither slides through smoothing nor
            // leaves posbef behind.
            smoothingPos = p;
            smoothingPosPrev = p;
            pos = p;
            posbef = p;
        }
        /// <summary>現在の座標を回転計算し、実際の向きで移動量処理を行います</summary>
        /// <returns>現在の座標</returns>
        public Vector3 RealVec()
        {
            // The local velocity turned by the yaw of the current position.
            return RotateVec(vec);
        }
        /// <summary>回転を行います</summary>
        /// <param name="src">回転前</param>
        /// <returns>回転後</returns>
        public Vector3 RotateVec(Vector3 src)
        {
            // Rotation about Y by the position's angle, so local X becomes the tangent and local Z
            // the radius. Example: at (290, y, 0) the yaw is π/2 and local (1, 0, 0) becomes (0,
            // 0, −1). The result depends on pos at the moment of the call.
            Matrix mtrl = Matrix.CreateRotationY(GetPos2RotY(pos));
            Vector3 result = Vector3.Transform(src, mtrl);
            return result;
        }
        /// <summary>回転を行います(逆回転)</summary>
        /// <param name="src">回転前</param>
        /// <returns>回転後</returns>
        public Vector3 RotateInvVec(Vector3 src)
        {
            // The inverse of RotateVec, turning world vectors back into local ones for the same
            // position.
            Matrix rot = Matrix.CreateRotationY(GetPos2RotY(pos));
            Matrix inv = Matrix.Invert(rot);
            Vector3 result = Vector3.Transform(src, inv);
            return result;
        }
        /// <summary>一時的な内部回転計算を行います</summary>
        /// <param name="src">回転前</param>
        /// <returns>回転計算量(角度)</returns>
        public float GetPos2RotY(Vector3 src)
        {
            // The same angle as MoveUpdate's facing: the asin of the normalized x, mirrored to π −
            // asin(x) for negative z, and 0 at the axis itself.
            Vector2 xz = new Vector2(src.X, src.Z);
            if (xz.LengthSquared() > 0)
            {
                xz.Normalize();
                if (src.Z >= 0)
                {
                    return (float)Math.Asin(xz.X);
                }
                else
                {
                    return (float)(Math.PI - Math.Asin(xz.X));
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>アニメーション状態を変更する場合に実行されます</summary>
        /// <param name="s">変更したいアニメーション状態</param>
        public void ChangeState(STATE s)
        {
            // Only records the request; UpdateBefore commits it on its next run, restarting the
            // clip, resetting stateTime and possibly sending a packet. If several calls happen in
            // one frame, the last one wins. Until then state is unchanged, so the IsState checks
            // still see the old state.
            if (stateNext == s) { return; }
            //アニメ次状態を変更する
            stateNext = s;
        }
        /// <summary>主に動く腕を変更する場合に実行されます</summary>
        /// <param name="s">変更したい腕の動き</param>
        public void ChangeDominantArm(AsAvatarModel.DominantArm s)
        {
            //左右変更腕設定
            if (dominantArmNext == s) { return; }
            //左右変更腕を変更する
            dominantArmNext = s;
        }
        /// <summary>現在の順位を返すときに実行されます</summary>
        protected int GetRank()
        {
            // Rank is the number of characters strictly higher on Y, so 0 is the top, tied
            // characters share a rank and the character never counts itself.
            int result = 0;
            for (int i = 0; i < screen.character.Length; i++)
            {
                if (screen.character[i].pos.Y > this.pos.Y) result++;
            }
            return result;
        }
        /// <summary>一番トップの位置にいるキャラクターIndexを求める</summary>
        protected int GetTopCharacter()
        {
            // Index of the highest character by Y, with ties going to the lowest index. At least
            // one character must exist.
            int result = 0;
            float f = screen.character[0].pos.Y;
            for (int i = 1; i < screen.character.Length; i++)
            {
                if (screen.character[i].pos.Y > f)
                {
                    result = i;
                    f = screen.character[i].pos.Y;
                }
            }
            return result;
        }

        /// <summary>足元の判定計算後のベクトルを設定します</summary>
        public void SetStateModel(GameTime gameTime)
        {
            // Shown position: smoothingPos = pos + (previous − pos) × currentSmoothing, so the
            // remaining gap is currentSmoothing times last frame's gap. With 0.5 a 10-unit gap
            // becomes 5; with 0 (offline) the model shows pos.
            smoothingPosPrev = smoothingPos;
            if (this.currentSmoothing > 0)
            {
                Vector3.Lerp(ref this.pos, ref smoothingPosPrev, this.currentSmoothing, out this.smoothingPos);
            }
            else
            {
                this.smoothingPos = this.pos;
            }
            // worldPrev is taken before the model moves, so GetOffsetMatrixOne later compares this
            // frame's world matrix with last frame's.
            worldPrev = model.WorldMatrix();

            // Model positions are relative to the camera scroll. The motion model copies position,
            // rotation and scale so that the animation and the mesh agree.
            model.pos = this.Pos() - screen.camera.scrollPos;
            model.rot = this.rot;
            model.motionModel.pos = model.pos;
            model.motionModel.rot = model.rot;
            model.motionModel.scale = model.scale;
        }
        /// <summary>触覚フィードバック機能を利用している場合に実行されます</summary>
        /// <param name="left">左モータの強さ</param>
        /// <param name="leftAdd">左モータの時間経過</param>
        /// <param name="right">右モータの強さ</param>
        /// <param name="rightAdd">右モータの時間経過</param>
        protected virtual void SetVibration(float left, float leftAdd, float right, float rightAdd)
        {
        }
        /// <summary>得点処理を行います</summary>
        /// <param name="add">追加する得点</param>
        public virtual void PointAdd(int add)
        { }
        /// <summary>追加得点の表示を行います</summary>
        /// <param name="add">追加する得点</param>
        public virtual void PointAddAction(int add)
        { }
        /// <summary>得点の表示処理を行います</summary>
        /// <param name="disp">表示材料となる数値</param>
        public virtual void PointDisp(int disp) { }
        /// <summary>殺された場合に実行されます(未使用)</summary>
        /// <param name="gameTime">更新周期間隔を示す時間情報</param>
        public void KillAction(GameTime gameTime)
        {
        }
        /// <summary>敵から攻撃を受けた場合に実行されます</summary>
        /// <param name="gameTime">更新周期間隔を示す時間情報</param>
        public void HitAction(GameTime gameTime)
        {
            // Effects are placed 20 above the displayed position, relative to the camera scroll: a
            // point light of range 60 (twice MetreSize), the hit sound and 30 particles.
            Vector3 depos = Pos() - screen.camera.scrollPos;
            depos.Y += 20.0f;
            //ライトエフェクト
            screen.AddPointLightEffect(gameTime, 1.0f, depos, //抽選確率・発光位置
                MetreSize * 2, new Vector3(1, 0.5f, 0.5f), //レンジ・色
                WalkMaxSpeed, 0);//動き・揺れ
            //SE登録
            Program.game.SE_Play("se_attack");
            //エフェクト
            screen.hitParticle.AddParticle(depos, Vector3.Zero, 30);
        }
        /// <summary>コースアウトした場合に実行されます</summary>
        /// <param name="gameTime">更新周期間隔を示す時間情報</param>
        public void CourseOutAction(GameTime gameTime)
        {
            // The same effect as HitAction, with the course-out sound instead.
            Vector3 depos = Pos() - screen.camera.scrollPos;
            depos.Y += 20.0f;
            //ライトエフェクト
            screen.AddPointLightEffect(gameTime, 1.0f, depos, //抽選確率・発光位置
                MetreSize * 2, new Vector3(1, 0.5f, 0.5f), //レンジ・色
                WalkMaxSpeed, 0);//動き・揺れ
            //SE登録
            Program.game.SE_Play("se_courseout");
            //エフェクト
            screen.hitParticle.AddParticle(depos, Vector3.Zero, 30);
        }
        /// <summary>ブロックを破壊した場合に実行されます</summary>
        /// <param name="gameTime">更新周期間隔を示す時間情報</param>
        /// <param name="floorIndex">ブロックの床板Index</param>
        /// <param name="blockIndex">ブロックのIndex</param>
        public void BlockBreakAction(GameTime gameTime, int floorIndex, int blockIndex)
        {
            //ライトエフェクト
            Vector3 lightPos = screen.map.GetBlockWorldPosition(floorIndex, blockIndex) - screen.camera.scrollPos;
            // Light, sound and 30 particles at the block's world position relative to the scroll.
            // This only plays effects; the map itself is not changed here.
            screen.AddPointLightEffect(gameTime, 1.0f, lightPos, //抽選確率・発光位置
                CharacterBase.MetreSize * 2, new Vector3(1, 1, 1), //レンジ・色
                CharacterBase.WalkMaxSpeed, CharacterBase.MetreSize);//動き・揺れ
            //SE登録
            Program.game.SE_Play("se_blockbreak");
            //エフェクト
            screen.hitParticle.AddParticle(lightPos, Vector3.Zero, 30);
        }
        /// <summary>ブロックを演出する場合に実行されます</summary>
        /// <param name="gameTime">更新周期間隔を示す時間情報</param>
        /// <param name="floorIndex">ブロックの床板Index</param>
        /// <param name="blockIndex">ブロックのIndex</param>
        public void BlockRepairAction(GameTime gameTime, int floorIndex, int blockIndex)
        {
            //ライトエフェクト
            Vector3 lightPos = screen.map.GetBlockWorldPosition(floorIndex, blockIndex) - screen.camera.scrollPos;
            // The same effect with the repair sound; the caller enables the block itself.
            screen.AddPointLightEffect(gameTime, 1.0f, lightPos, //抽選確率・発光位置
                CharacterBase.MetreSize * 2, new Vector3(1, 1, 1), //レンジ・色
                CharacterBase.WalkMaxSpeed, CharacterBase.MetreSize);//動き・揺れ
            //SE登録
            Program.game.SE_Play("se_blockrepair");
            //エフェクト
            screen.hitParticle.AddParticle(lightPos, Vector3.Zero, 30);

            //修復されたブロックの隣に掴まっていたら浮遊モード
            int checkInt;
            // A character hanging on a block horizontally next to the repaired one, on the same
            // floor, drops into Gliding. Neighbours are compared through the shared collision
            // layout of the floor's type.
            foreach (CharacterBase childChara in screen.characterList)
            {
                //浮遊モード
                if (!childChara.IsStateCaught) continue;
                if (floorIndex != childChara.caughtFloorIndex) continue;
                checkInt = childChara.caughtBlockIndex;
                Map.FloorCollisionList.Block chaBlock =
                    Map.floorCollision[(int)screen.map.floorList[floorIndex].type].block[checkInt];
                Map.FloorCollisionList.Block repairBlock =
                    Map.floorCollision[(int)screen.map.floorList[floorIndex].type].block[blockIndex];
                if ((repairBlock.leftBlock != null && repairBlock.leftBlock == chaBlock) ||
                    (repairBlock.rightBlock != null && repairBlock.rightBlock == chaBlock))
                {
                    childChara.ChangeState(STATE.Gliding);
                }

            }
        }
        /// <summary>ステージを更新する場合に実行されます</summary>
        public void FloorListDataRefresh()
        {
            // Rebuilds the calculation flags from the current map. It is needed whenever
            // screen.map's floors change.
            mapCollsionCalcData = new MapCollisionCalcData(screen.map);
        }
        /// <summary>パケットを更新する場合に実行されます(CP送信)</summary>
        /// <param name="packetWriter">書き込み対象のパケットデータ</param>
        /// <param name="gameTime">更新時間情報</param>
        public virtual void WriteCharacterPacket(PacketWriter packetWriter, GameTime gameTime)
        {
            // CharacterData layout: a header byte (the type with index << 4), the send time in
            // seconds as a float, pos, vec, a state byte and an arm byte. ReadCharacterPacket
            // reads the fields after the header in this order.
            byte type = (byte)GameMain.PacketType.CharacterData;
            type |= (byte)(index << 4);
            packetWriter.Write(type);

            packetWriter.Write((float)gameTime.TotalGameTime.TotalSeconds);

            packetWriter.Write(pos);

            packetWriter.Write(vec);

            packetWriter.Write((byte)state);
            packetWriter.Write((byte)dominantArm);
        }
        /// <summary>パケットを受信する場合に実行されます(CP)</summary>
        /// <param name="packetReader">受信したパケット</param>
        /// <param name="gameTime">受信した時間情報</param>
        /// <param name="sender">受信した対象</param>
        public virtual void ReadCharacterPacket(PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
        {
            // Estimated one-way delay: the simulated latency plus half of the sender's round trip.
            packetSendTime = packetReader.ReadSingle();
            latency = screen.networkSession.SimulatedLatency + TimeSpan.FromTicks(sender.RoundtripTime.Ticks / 2);

            sendState.pos = packetReader.ReadVector3();
            sendState.vec = packetReader.ReadVector3();

            sendState.state = packetReader.ReadByte();
            sendState.dominantArm = packetReader.ReadByte();

            sendState.padRun = false;
            sendState.padLs = Vector2.Zero;

            {
                //clockDeltaの更新
                TimeSpan localNow = gameTime.TotalGameTime;
                // This packet's clock offset is local time minus sender time, averaged over 100
                // packets, and the sample's deviation from the average is added to latency.
                // Example: an average of 5.00 s and a sample of 5.03 s add 30 ms.
                float localClock = (float)localNow.TotalSeconds;
                float ParentClock = localClock - packetSendTime;
                clockDelta.AddValue(ParentClock);
                float deltaClockSecond = ParentClock - clockDelta.AverageValue;
                latency += TimeSpan.FromSeconds(deltaClockSecond);

                // The latency in frames sets a smoothing target of 0.2 + 0.7 × frames / 8, clamped
                // to 0.2–0.9, so 4 frames give 0.55. currentSmoothing moves 20% of the way toward
                // it per packet, for example 0.5 → 0.51.
                float deltaNow = (float)(latency.TotalMilliseconds / Program.game.TargetElapsedTime.TotalMilliseconds);
                float appendSpeed = 0.2f + 0.7f * (deltaNow / 8.0f);
                appendSpeed = MathHelper.Clamp(appendSpeed, 0.2f, 0.9f);
                //速度を加速させて遅延負荷を下げる
                currentSmoothing = MathHelper.Lerp(currentSmoothing, appendSpeed, 0.2f);

                //大きく離れている場合は瞬間移動させる
                if ((Pos() - sendState.pos).Length() > 500.0f)
                {
                    // When the positions are more than 500 units apart, the shown position jumps
                    // to the received one instead of smoothing.
                    this.smoothingPos = sendState.pos;
                }

                // pos is replaced directly, and SetStateModel's smoothing hides the jump on
                // screen.
                pos = sendState.pos;
                vec = sendState.vec;

                // In the Down group (DownFront, DownBack and both DownLoop states), the received
                // state and arm are ignored, so a knockdown in progress here is not interrupted.
                if (!IsStateDown)
                {
                    ChangeState((STATE)sendState.state);

                    ChangeDominantArm((AsAvatarModel.DominantArm)sendState.dominantArm);
                }

                // Frames of delay, truncated and clamped to 0–20 (3.7 → 3), passed to the derived
                // class's catch-up update.
                int netLateUpdateCount = (int)MathHelper.Clamp(deltaNow, 0, 20);
                NetLateUpdate(netLateUpdateCount, gameTime);
            }
        }
        /// <summary>状態を更新する場合に実行されます</summary>
        /// <param name="type">受信したパケットの分類</param>
        /// <param name="packetReader">受信したパケット</param>
        /// <param name="gameTime">受信した時間情報</param>
        /// <param name="sender">受信した対象</param>
        public virtual void ReadChangeStatePacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
        {
            // The payload after the state byte exists only for Caught and must match
            // SendChangeStatePacket: floor and block as Int16, then the ledge point and the hang
            // point. Out-of-range indices return before ChangeState but after the payload is read,
            // so the state is dropped while the reader stays aligned.
            STATE updateState = (STATE)packetReader.ReadByte();
            switch (updateState)
            {
                case STATE.Caught:
                    {
                        int receivedFloorIndex = packetReader.ReadInt16();
                        int receivedBlockIndex = packetReader.ReadInt16();
                        Vector3 receivedPrimitivePos = packetReader.ReadVector3();
                        Vector3 receivedPos = packetReader.ReadVector3();
                        if (!IsBlockIndexInRange(receivedFloorIndex, receivedBlockIndex)) return;
                        caughtFloorIndex = receivedFloorIndex;
                        caughtBlockIndex = receivedBlockIndex;
                        caughtDoneFloorIndex = caughtFloorIndex;
                        caughtDoneBlockIndex = caughtBlockIndex;
                        caughtPrimitivePos = receivedPrimitivePos;
                        caughtPos = receivedPos;
                        Program.game.SE_Play("se_landing");
                    }
                    break;
                case STATE.DownFront:
                case STATE.DownBack:
                    // A knockdown start plays the hit effect; the other cases replay the sound or
                    // particles that the owner played locally.
                    HitAction(gameTime);
                    break;
                case STATE.DownNowFront:
                case STATE.DownNowBack:
                    screen.landingParticle.AddParticle(
                                new Vector3(Pos().X, Pos().Y + 4.0f, Pos().Z),
                                Vector3.Up, 10);
                    Program.game.SE_Play("se_down");
                    break;
                case STATE.DownUpFront:
                case STATE.DownUpBack:
                    SetFlashingEnable(true, 2.0f);
                    break;
                case STATE.Clamber:
                case STATE.Descend:
                    Program.game.SE_Play("se_clamber");
                    break;
                case STATE.Jump:
                    // Jump forces the airborne counters first. The ChangeState at the end then
                    // replaces the Gliding that SetUngroundState requested.
                    SetUngroundState();
                    Program.game.SE_Play("se_jump");
                    break;
                case STATE.Landing:
                    screen.landingParticle.AddParticle(
                                new Vector3(Pos().X, Pos().Y + 4.0f, Pos().Z),
                                Vector3.Up, 10);
                    Program.game.SE_Play("se_landing");
                    break;
            }
            // Every state is requested as received and committed on the next UpdateBefore.
            ChangeState(updateState);

        }
        /// <summary>アッパー攻撃で上位ブロックを崩壊させた場合に実行されます</summary>
        /// <param name="type">受信したパケットの分類</param>
        /// <param name="packetReader">受信したパケット</param>
        /// <param name="gameTime">受信した時間情報</param>
        /// <param name="sender">受信した対象</param>
        public virtual void ReadUpBreakPacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
        {
            // Out-of-range indices, including the -1, -1 failure marker, play the fail sound
            // instead of breaking a block.
            int packetReceiveFloorIndex = packetReader.ReadInt16();
            int packetReceiveBlockIndex = packetReader.ReadInt16();
            //成功
            if (IsBlockIndexInRange(packetReceiveFloorIndex, packetReceiveBlockIndex))
            {
                screen.map.BlockBreak(this, packetReceiveFloorIndex, packetReceiveBlockIndex, screen.screenTimeTotal);
                BlockBreakAction(gameTime,
                    packetReceiveFloorIndex,
                    packetReceiveBlockIndex);
            }
            //失敗
            else
            {
                Program.game.SE_Play("se_blockng");
            }
        }
        /// <summary>ブロックが復帰する、または消滅する情報をその他キャラクターへ通知する場合に実行されます</summary>
        /// <param name="type">受信したパケットの分類</param>
        /// <param name="packetReader">受信したパケット</param>
        /// <param name="gameTime">受信した時間情報</param>
        /// <param name="sender">受信した対象</param>
        public virtual void ReadBlockEnablePacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
        {
            // Flag 0 disables the block, and characters hanging on exactly that block start
            // Gliding. Any other value enables the block and plays the repair effect. The enable
            // checks make repeated packets do nothing.
            short floorIndex = packetReader.ReadInt16();
            short blockIndex = packetReader.ReadInt16();
            byte fromServer = packetReader.ReadByte();
            if (!IsBlockIndexInRange(floorIndex, blockIndex)) return;
            //Server指示で消滅
            if (fromServer == 0)
            {
                if (!(screen.map.floorList[floorIndex].block[blockIndex].enable)) return;
                screen.map.floorList[floorIndex].block[blockIndex].enable = false;
                //掴まったまま、ブロックが消滅したら浮遊モード
                int checkInt;
                foreach (CharacterBase childChara in screen.characterList)
                {
                    if (childChara.IsStateCaught)
                    {
                        //浮遊モード
                        if (floorIndex == childChara.caughtFloorIndex)
                        {
                            checkInt = childChara.caughtBlockIndex;
                            if (checkInt == blockIndex)
                            {
                                childChara.ChangeState(STATE.Gliding);
                            }
                        }
                    }

                }
            }
            //Server指示で復活
            else
            {
                if ((screen.map.floorList[floorIndex].block[blockIndex].enable)) return;
                screen.map.floorList[floorIndex].block[blockIndex].enable = true;
                BlockRepairAction(gameTime, floorIndex, blockIndex);
            }
        }
        /// <summary>敵が攻撃を行った場合の更新情報を受信する場合に実行されます</summary>
        /// <param name="type">受信したパケットの分類</param>
        /// <param name="packetReader">受信したパケット</param>
        /// <param name="gameTime">受信した時間情報</param>
        /// <param name="sender">受信した対象</param>
        public virtual void ReadEnemyAttackPacket(GameMain.PacketType type, PacketReader packetReader, GameTime gameTime, NetworkGamer sender)
        {
            // This local index is the victim from the payload, not the receiving character's
            // field. A character that is not an Enemy is ignored.
            int index = packetReader.ReadByte();
            STATE s = (STATE)packetReader.ReadInt16();
            Vector3 receivedVec = packetReader.ReadVector3();
            Enemy enemy = screen.characterList[index] as Enemy;
            #region CSアタック
            if (enemy != null)
            {
                enemy.vec = receivedVec;
                enemy.ChangeState(s);
                enemy.HitAction(gameTime);
            }
            #endregion
        }
        /// <summary>床とブロックのインデックスがマップの範囲内か判定します</summary>
        /// <param name="floorIndex">床のIndex</param>
        /// <param name="blockIndex">ブロックのIndex</param>
        /// <returns>範囲内の場合はtrue</returns>
        private bool IsBlockIndexInRange(int floorIndex, int blockIndex)
        {
            // Guards every received floor and block pair before it is used to index the map.
            return floorIndex >= 0 && floorIndex < screen.map.floorList.Count
                && blockIndex >= 0 && blockIndex < screen.map.floorList[floorIndex].block.Length;
        }
        /// <summary>状態を変更する場合に実行されます</summary>
        /// <param name="updateState">更新する状態の情報</param>
        protected void SendChangeStatePacket(STATE updateState)
        {
            // Only these states are broadcast; the others, such as Stand, Walk, Run, Slip and
            // Gliding, reach remote machines through the periodic CharacterData packet. Each
            // packet is written again for every recipient because SendData empties the writer.
            switch (updateState)
            {
                case STATE.Landing:
                case STATE.Jump:
                case STATE.Caught:
                case STATE.Clamber:
                case STATE.Descend:
                case STATE.AttackFront:
                case STATE.JumpUpBreak:
                case STATE.JumpAttackFront:
                case STATE.DownFront:
                case STATE.DownBack:
                case STATE.DownNowFront:
                case STATE.DownNowBack:
                case STATE.DownUpFront:
                case STATE.DownUpBack:
                    foreach (LocalNetworkGamer item in screen.networkSession.LocalGamers)
                    {
                        foreach (NetworkGamer remoteGamer in screen.networkSession.RemoteGamers)
                        {
                            if (!remoteGamer.IsDisposed)
                            {
                                byte type = (byte)GameMain.PacketType.ChangeStateData;
                                type |= (byte)(index << 4);
                                screen.packetWriter.Write(type);
                                screen.packetWriter.Write((byte)updateState);
                                switch (updateState)
                                {
                                    // Caught carries the floor and block as Int16 plus both ledge
                                    // positions, so the receiver hangs at the same point.
                                    case STATE.Caught:
                                        screen.packetWriter.Write((short)caughtFloorIndex);
                                        screen.packetWriter.Write((short)caughtBlockIndex);

                                        screen.packetWriter.Write(caughtPrimitivePos);
                                        screen.packetWriter.Write(caughtPos);
                                        break;
                                }
                                item.SendData(
                                     screen.packetWriter,
                                     SendDataOptions.ReliableInOrder, remoteGamer);
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>リモートのゲーマーが操作するキャラクターの場合はtrue</summary>
        protected virtual bool IsNet
        {
            get
            {
                // A character counts as remote when some remote gamer's Tag, unboxed as an int,
                // equals its index, so every remote Tag must hold an int. Offline, nothing is
                // remote.
                if (screen.networkSession == null) return false;
                foreach (NetworkGamer gamer in screen.networkSession.RemoteGamers)
                {
                    if (((int)gamer.Tag) == index)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>このマシンで処理するキャラクターの場合はtrue</summary>
        protected virtual bool IsNetSelf
        {
            get
            {
                // Offline, or after the session is disposed, every character is local. The host
                // owns every character that no remote gamer controls, including computer and enemy
                // characters, while a client owns only its non-remote Player characters.
                if (screen.networkSession == null || (screen.networkSession != null && screen.networkSession.IsDisposed))
                {
                    return true;
                }
                else
                {
                    return ((screen.networkSession.IsHost && !IsNet)
                        || (!screen.networkSession.IsHost && !IsNet && this.algoType == CharacterBase.AlgoType.Player));
                }
            }
        }
        /// <summary>ホストまたはオフラインの場合はtrue</summary>
        protected virtual bool IsNetHost
        {
            get
            {
                // True offline or on the host. StateChangeCheck uses it so that only this machine
                // restores repaired blocks.
                return (screen.networkSession == null || screen.networkSession.IsHost);
            }
        }
    }
}
