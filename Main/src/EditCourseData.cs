/*
 * Holds one player-built course as a struct value: version stamp, identity, creator and sharing
 * details, the floor sequence, two ranking lists and a list of score entries. The file name comes
 * either from FILE_NAME used as a format string or from joining FILE_NAME_L, a number and
 * FILE_NAME_R; index 3 gives "editcourse3.bin" both ways. A default-constructed value has null
 * arrays and lists until SetDefault fills them. The ranking lists reuse the Ranking element
 * defined in SystemData.
 */
using System;
using System.Collections.Generic;

using DorvaBex.Main.Localization;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;

namespace Main
{
    /// <summary>
    /// 編集したコースのデータ
    /// </summary>
    public struct EditCourseData
    {
        /// <summary>
        /// ゲーム表示名
        /// </summary>
        public static string DISPLAY_NAME { get { return "Avatar Climbing"; } }
        /// <summary>
        /// ファイル名
        /// </summary>
        public static string FILE_NAME { get { return "editcourse{0}.bin"; } }
        /// <summary>
        /// ファイル名の最初
        /// </summary>
        public static string FILE_NAME_L { get { return "editcourse"; } }
        /// <summary>
        /// ファイル名の最後
        /// </summary>
        public static string FILE_NAME_R { get { return ".bin"; } }

        /// <summary>
        /// ローカルランキング最大数
        /// </summary>
        public const int EditLocalRankingMax = 10;
        /// <summary>
        /// オンラインランキング最大数
        /// </summary>
        public const int EditOnlineRankingMax = 100;
        /// <summary>
        /// 評価最大数
        /// </summary>
        public const int EditEvaluationMax = 100;
        
        /// <summary>
        /// ゲームバージョン(メジャー)
        /// </summary>
        public short majorVersion;
        /// <summary>
        /// ゲームバージョン(マイナー)
        /// </summary>
        public short minorVersion;

        /// <summary>
        /// ユニークキー
        /// </summary>
        public long uniqueKey;
        /// <summary>
        /// 新規データか
        /// </summary>
        public bool newFlag;
        /// <summary>
        /// データ番号
        /// </summary>
        public int dataIndex;

        /// <summary>
        /// 作成者
        /// </summary>
        public string creatorName;
        /// <summary>
        /// 共有名
        /// </summary>
        public string courseSharingName;
        /// <summary>
        /// 共有しているかどうか
        /// </summary>
        public bool courseSharingEnable;
        /// <summary>
        /// 名前
        /// </summary>
        public string name;
        
        /// <summary>
        /// 床リスト
        /// </summary>
        public Floor[] floorList;
        /// <summary>
        /// ローカルランキングのリスト
        /// </summary>
        public List<SystemData.RankingList.Ranking> localRanking;
        /// <summary>
        /// オンラインランキングのリスト
        /// </summary>
        public List<SystemData.RankingList.Ranking> onlineRanking;
        /// <summary>
        /// 評価
        /// </summary>
        public List<Evaluation> evaluation;
        /// <summary>
        /// Resets the fields a new course needs; newFlag, name, courseSharingName and
        /// courseSharingEnable are not assigned here, so they keep whatever value the struct
        /// already held.
        /// </summary>
        public void SetDefault()
        {
            majorVersion = GameStateManagementGame.majorVersion;
            minorVersion = GameStateManagementGame.minorVersion;

            // NextDouble lies in [0,1), so the key falls in [0, Int64.MaxValue); a draw of 0.5
            // gives roughly 4.6e18. Uniqueness rests only on the random draw.
            uniqueKey = (long)(Int64.MaxValue * Program.game.random.NextDouble());
            // Starts at -1, outside any zero-based index.
            dataIndex = -1;
            // Needs a signed-in current gamer; unlike IsMyData, this path does not check
            // currentGamer for null.
            creatorName = Program.game.currentGamer.Gamertag;

            // Empty array and lists rather than null, so callers can read Length and Count at
            // once.
            floorList = new Floor[0];
            localRanking = new List<SystemData.RankingList.Ranking>();
            onlineRanking = new List<SystemData.RankingList.Ranking>();
            evaluation = new List<Evaluation>();
        }

        /// <summary>
        /// 評価点数の合計取得
        /// </summary>
        /// <returns></returns>
        public int GetEvaluationTotal()
        {
            int total = 0;
            // A struct that never went through SetDefault has a null list; this guard gives 0
            // then, the same as for an empty list.
            if (evaluation != null)
            {
                for (int i = 0; i < evaluation.Count; i++)
                    total += evaluation[i].evaluation;
            }
            return total;
        }
        /// <summary>
        /// 評価点数の合計の文字列取得
        /// </summary>
        /// <returns></returns>
        public string GetEvaluationTotalString()
        {
            int total = GetEvaluationTotal();
            // Only positive totals get an explicit plus sign: 5 gives "+5", 0 gives "0", and -2
            // gives "-2" from ToString's own minus.
            if (total > 0)
                return "+" + total;
            else
                return total.ToString();
        }

        /// <summary>
        /// 自身のデータか
        /// </summary>
        /// <returns></returns>
        public bool IsMyData()
        {
            if (Program.game.currentGamer == null)
                return false;
            // Both must hold: the gamertag matches the creator and no sharing name is set. A
            // course carrying a sharing name therefore counts as someone else's even when the
            // gamertag matches.
            return creatorName == Program.game.currentGamer.Gamertag && string.IsNullOrEmpty(courseSharingName);
        }

        /// <summary>
        /// 床
        /// </summary>
        public struct Floor
        {
            public int floorType;
            public float editOffsetRotY;
            public float editBaseSpeed;
            public override int GetHashCode()
            {
                // XOR of the three field hashes; Floors equal under operator == have equal fields
                // and so equal hash codes.
                return floorType.GetHashCode() ^ editOffsetRotY.GetHashCode() ^ editBaseSpeed.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                if (!(obj is Floor)) return false;
                Floor data = (Floor)obj;
                // After the type check, delegates to operator ==, so both equality paths compare
                // the same three fields.
                return this == data;
            }
            public static bool operator ==(Floor c1, Floor c2)
            {
                return c1.floorType == c2.floorType &&
                       c1.editOffsetRotY == c2.editOffsetRotY &&
                       c1.editBaseSpeed == c2.editBaseSpeed;
            }
            public static bool operator !=(Floor c1, Floor c2)
            {
                // The exact negation of operator ==: any one differing field makes the two
                // unequal.
                return c1.floorType != c2.floorType ||
                       c1.editOffsetRotY != c2.editOffsetRotY ||
                       c1.editBaseSpeed != c2.editBaseSpeed;
            }
        }

        /// <summary>
        /// 評価
        /// </summary>
        public struct Evaluation
        {
            public string name;
            public int evaluation;
        }
    }
}
