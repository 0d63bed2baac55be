/*
 * Holds game-wide settings and records as one struct: version stamp, progress flags, per-slot
 * button and vibration settings, volumes, computer-opponent settings, play tuning values,
 * floor-editing limits and two lists of per-course rankings. SetDefault fills the fields a fresh
 * save needs; until it runs, the arrays and lists are null. RankingList pairs a course name with
 * its Ranking entries, and RankingComparer orders those entries by time for sorting. The ranking
 * caps here are 10 local and 1000 online.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Main
{
    /// <summary>
    /// 基本データ
    /// </summary>
    public struct SystemData
    {
        /// <summary>
        /// ゲーム表示名
        /// </summary>
        public static string DISPLAY_NAME { get { return "Avatar Climbing"; } }
        /// <summary>
        /// ファイル名
        /// </summary>
        public static string FILE_NAME { get { return "system.bin"; } }
        
        /// <summary>
        /// ローカルランキング最大数
        /// </summary>
        public const int FixedLocalRankingMax = 10;
        /// <summary>
        /// オンラインランキング最大数
        /// </summary>
        public const int FixedOnlineRankingMax = 1000;

        /// <summary>
        /// ゲームバージョン(メジャー)
        /// </summary>
        public short majorVersion;
        /// <summary>
        /// ゲームバージョン(マイナー)
        /// </summary>
        public short minorVersion;
        /// <summary>
        /// プレイ完了したか
        /// </summary>
        public bool playGameDone;
        /// <summary>
        /// ネットワークからみんなのコースを取得完了したか
        /// </summary>
        public bool sharedCourseDone;

        /// <summary>
        /// キー配置
        /// </summary>
        public KeyConfig[] keyConfig;
        /// <summary>
        /// BGM音量
        /// </summary>
        public int bgmVolume;
        /// <summary>
        /// SE音量
        /// </summary>
        public int seVolume;

        /// <summary>
        /// COMの強さが自動か
        /// </summary>
        public bool comAlgorithmAuto;
        /// <summary>
        /// COM強さ設定
        /// </summary>
        public int comAlgorithm;
        /// <summary>
        /// 自身のプロフィールをP2P共有するか
        /// </summary>
        public bool p2pShare;

        /// <summary>
        /// プレイでのランダムパラメータ
        /// </summary>
        public int[] randomParam;
        /// <summary>
        /// 床の作れる上限床数
        /// </summary>
        public int floorCapacityLength;
        /// <summary>
        /// 床編集ベース速度下限
        /// </summary>
        public float floorEditBaseSpeedMin;
        /// <summary>
        /// 床編集ベース速度上限
        /// </summary>
        public float floorEditBaseSpeedMax;
        /// <summary>
        /// ローカルランキングのリスト
        /// </summary>
        public List<RankingList> localRanking;
        /// <summary>
        /// オンラインランキングのリスト
        /// </summary>
        public List<RankingList> onlineRanking;
        /// <summary>
        /// playGameDone and sharedCourseDone are not assigned, so they keep their current values;
        /// the arrays and lists are rebuilt, dropping any earlier contents.
        /// </summary>
        public void SetDefault()
        {
            majorVersion = GameStateManagementGame.majorVersion;
            minorVersion = GameStateManagementGame.minorVersion;
            
            // Four entries, all given the same button values with vibration on; KeyConfig is a
            // struct, so writing keyConfig[i].field changes the array element in place.
            keyConfig = new KeyConfig[4];
            for (int i = 0; i < keyConfig.Length; i++)
            {
                keyConfig[i].buttomDash = 16u;
                keyConfig[i].buttomJump = 128u;
                keyConfig[i].buttomAttack = 2048u;
                keyConfig[i].vibration = true;
            }
            bgmVolume = 80;
            seVolume = 80;

            comAlgorithmAuto = true;
            comAlgorithm = 0;
            p2pShare = false;

            // Four values set by position, so code reading randomParam relies on this order and
            // length.
            randomParam = new int[4];
            randomParam[0] = 50;
            randomParam[1] = 30;
            randomParam[2] = 30;
            randomParam[3] = 10;
            floorCapacityLength = 50;
            floorEditBaseSpeedMin = 0.5f;
            floorEditBaseSpeedMax = 1.5f;
            // Empty lists rather than null, so rankings can be added at once.
            localRanking = new List<RankingList>();
            onlineRanking = new List<RankingList>();
        }

        /// <summary>
        /// ランキングリスト
        /// </summary>
        public struct RankingList
        {
            /// <summary>
            /// コース名
            /// </summary>
            public string courseName;

            /// <summary>
            /// ランキングリスト
            /// </summary>
            public List<Ranking> ranking;

            /// <summary>
            /// ソートするためのクラス
            /// </summary>
            public class RankingComparer : IComparer<Ranking>
            {
                /// <summary>
                /// Orders by timeTick ascending: comparing 900 with 1200 returns -1, so List.Sort
                /// puts the shorter time first. Equal times return 0, and since List.Sort is not
                /// stable, their relative order may change.
                /// </summary>
                public int Compare(Ranking x, Ranking y)
                {
                    if (x.timeTick > y.timeTick)
                        return 1;
                    if (x.timeTick < y.timeTick)
                        return -1;
                    return 0;
                }
            }

            /// <summary>
            /// ランキング要素
            /// </summary>
            public struct Ranking
            {
                /// <summary>
                /// 名前
                /// </summary>
                public string name;

                /// <summary>
                /// タイム経過時間
                /// </summary>
                public long timeTick;
            }
        }

        /// <summary>
        /// キーコンフィグ
        /// </summary>
        public struct KeyConfig
        {
            /// <summary>
            /// SetDefault gives every slot the same values for these three fields.
            /// </summary>
            public uint buttomDash;
            public uint buttomJump;
            public uint buttomAttack;
            public bool vibration;
        }
    }
}
