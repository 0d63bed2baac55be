#define HOWTOPLAY
#define DEBUG_CAMERA_DRAW
#define USE_CHARACTER_AI_ATK
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using BraveFen;
using Microsoft.Xna.Framework.Net;
using System.Threading;

namespace Main
{
    namespace Game01
    {
        public partial class GameMain : GameScreen
        {
            public class GameDataList
            {
                public class CharacterData
                {
                    public byte[] AvatarDescription = null;
                    public byte[] AvatarRandomDescription = null;
                    public Gamer Gamer = null;
                    public GamerProfile GamerProfile = null;
                    public Texture2D GamerIcon = null;
                    public string GamerTag = null;
                    public bool Com;
                }

                public class CourseData
                {
                    public string name;
                    public int dataIndex;
                    public long uniqueKey;
                    public Map.CourseType type;
                    public int[] randomParam = null;
                    public int floorCapacityLength;
                    public float floorEditBaseSpeedMin;
                    public float floorEditBaseSpeedMax;
                    public EditCourseData.Floor[] floorList = null;
                }

                public CharacterData[] chara = null;
                public CourseData course = null;
            }
#if false // repeated in Game01/GameMain.cs, the copy that is built
            public GameDataList gameDataList;
            /// <summary>
            /// マップ
            /// </summary>
            public Map map;
            public Character[] character;
#endif
            public enum STATE
            {
                Init, Begin, Ready, Run, Goal, End, Result, ResultBoxtusyuto, ResultBoxtusyutoEnd, ResultWinner, ResultEnd, Exit
            }
            public enum HowToPlayState
            {
                Init,
                Walk,
                Run,
                Crouch,
                Jump,
                Attack,
                Caught,
                UpBreak,
                Hint,
                End
            }
            public enum EditMode
            {
                Floor,
                Edit,
                AddEdit
            }
            public enum EditRun
            {
                None,
                Insert,
                Edit,
                Remove,
                Cut,
                Copy,
                Paste,
                Delete
            }

            public class PointLight
            {
                public bool enable;
                public Vector3 Position;
                public float Radius;
                public Vector3 Color;
                public float Intensity;
                public TimeSpan timer;
                public float totalTimeSec;
                public float moveLength;
            }
#if false // repeated in Game01/GameMain.cs, the copy that is built
            public List<PointLight> pointLightList;
#endif
            /// <summary>
            /// Reuses a disabled slot first; if every slot is busy, it overwrites the light
            /// furthest through its lifetime (highest timer/totalTimeSec), so the list never grows.
            /// It needs at least one entry, because pointLightList[0] is read without a check.
            /// </summary>
            public void AddPointLightEffect(GameTime gameTime, float totalTimerSec,
                Vector3 position, float radius, Vector3 color, float intensity, float moveLength)
            {
                int index = -1;
                for (int i = 0; i < pointLightList.Count; i++)
                {
                    if (pointLightList[i].enable == false)
                    {
                        index = i;
                        break;
                    }
                }
                if (index < 0)
                {
                    index = 0;
                    // The ratio is elapsed over total lifetime. A light 0.3 s into a 0.5 s effect
                    // gives 0.6 and is replaced before one 0.2 s into a 1.0 s effect (0.2). A
                    // totalTimeSec of zero gives infinity or NaN here.
                    float per = (float)(pointLightList[0].timer.TotalSeconds / pointLightList[0].totalTimeSec);
                    for (int i = 1; i < pointLightList.Count; i++)
                    {
                        float newPer = (float)(pointLightList[i].timer.TotalSeconds / pointLightList[i].totalTimeSec);
                        // The strict comparison keeps the earliest index on ties.
                        if (per < newPer)
                        {
                            index = i;
                            per = newPer;
                        }
                    }
                }

                pointLightList[index].enable = true;
                pointLightList[index].Position = position;
                pointLightList[index].Radius = radius;
                pointLightList[index].Color = color;
                pointLightList[index].Intensity = intensity;
                // The timer restarts at zero so the reused slot plays its full totalTimerSec from
                // the start.
                pointLightList[index].timer = new TimeSpan();
                pointLightList[index].totalTimeSec = totalTimerSec;
                pointLightList[index].moveLength = moveLength;
            }

            //マルチプレイ
            public enum PacketType
            {
                MapData,
                GlobalData,
                CharacterData,
                GameReadyData,
                GameStartData,
                ChangeStateData,
                CourseOutData,
                PointData,
                CheckPointData,
                GoalData,
                UpBreakData,
                BlockEnableData,
                EnemyAttackData,
                GameResultData,
                ResultWinnerData,
            };

#if false // repeated in Game01/GameMain.cs, the copy that is built
            public NetworkSession networkSession;
#endif

            /// <summary>
            /// Sort comparer: the higher point total comes first. On equal points, the lower index
            /// in map.goalPointState.index comes first.
            /// </summary>
            static int CompareCharacterPoint(Character a, Character b)
            {
                //得点が多い方が上
                if (a.point < b.point)
                {
                    return 1;
                }
                else if (a.point > b.point)
                {
                    return -1;
                }
                //得点が同じならばスタート位置の順
                else if (a != b)
                {
                    // A character missing from goalPointState.index keeps -1 and so sorts ahead of
                    // any character that is present.
                    int aStartPointIndex = -1, bStartPointIndex = -1;
                    for (int i = 0; i < a.screen.map.goalPointState.index.Length; i++)
                    {
                        if (a.screen.map.goalPointState.index[i] == a)
                        {
                            aStartPointIndex = i;
                        }
                        if (a.screen.map.goalPointState.index[i] == b)
                        {
                            bStartPointIndex = i;
                        }
                    }
                    // The index in goalPointState.index acts as the starting position for breaking
                    // ties.
                    if (aStartPointIndex > bStartPointIndex)
                    {
                        return 1;
                    }
                    else if (aStartPointIndex < bStartPointIndex)
                    {
                        return -1;
                    }
                    return 0;
                }
                //同じインスタンスだったら
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Hands the signed-out local player's slot to the computer. The slot is taken from
            /// PlayerIndex, so chara and character must be indexed by controller.
            /// </summary>
            private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
            {
                int index = (int)e.Gamer.PlayerIndex;

                // The random avatar replaces the signed-out gamer's avatar so the slot still has a
                // description to draw.
                gameDataList.chara[index].AvatarDescription = gameDataList.chara[index].AvatarRandomDescription;
                gameDataList.chara[index].Gamer = null;
                gameDataList.chara[index].GamerProfile = null;
                gameDataList.chara[index].GamerIcon = null;
                // The computer player is named from its one-based slot. Slot 0 becomes "COM1".
                gameDataList.chara[index].GamerTag = string.Format("COM{0}", index + 1);
                gameDataList.chara[index].Com = true;

                // The data entry is switched before the character, so the character's change sees
                // the computer data.
                character[index].ChangeComPlayer();
            }

            /// <summary>
            /// Does the same handover for a remote gamer who leaves the session. The slot comes
            /// from the Gamer's Tag, which must hold a boxed int slot index or the cast throws.
            /// </summary>
            private void NetworkSession_GamerLeft(object sender, GamerLeftEventArgs e)
            {
                // GamerLeft can still be raised while the session is being disposed; in that case
                // the slot is left untouched.
                if (networkSession.IsDisposed)
                {
                    return;
                }
                int index = (int)((Gamer)e.Gamer).Tag;

                gameDataList.chara[index].AvatarDescription = gameDataList.chara[index].AvatarRandomDescription;
                gameDataList.chara[index].Gamer = null;
                gameDataList.chara[index].GamerProfile = null;
                gameDataList.chara[index].GamerIcon = null;
                gameDataList.chara[index].GamerTag = string.Format("COM{0}", index + 1);
                gameDataList.chara[index].Com = true;

                character[index].ChangeComPlayer();
            }
        }

        /// <summary>
        /// Worker pinned to hardware thread 4. Until UnloadContent clears threadCharacter4, it does
        /// one batch of threadCharacter4 for each signal on collisionMapThreadStart4, then reports
        /// completion on collisionMapThreadEnd4.
        /// </summary>
        public class CharacterCollisionMapThread4
        {
            public static void Run()
            {
                // SetProcessorAffinity must be called from the thread itself, so it runs first
                // inside Run.
                System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });
                while (true)
                {
                    // Blocks until the main thread has filled threadCharacter4 and threadGameTime4
                    // for this frame.
                    GameMain.collisionMapThreadStart4.WaitOne();
                    List<CharacterBase> list = GameMain.threadCharacter4;
                    if (list == null) break;

                    foreach (var c in list)
                    {
                        c.CollisionCharEffect(GameMain.threadGameTime4);
                        c.CollisionMap();
                        c.ModelUpdate(GameMain.threadGameTime4);
                    }

                    // Signals the main thread that the batch is done. The main thread must not
                    // change the shared list or game time before this.
                    GameMain.collisionMapThreadEnd4.Set();
                }
            }
        }
        /// <summary>
        /// Same worker as thread 4, pinned to hardware thread 5 and using its own list, time and
        /// events.
        /// </summary>
        public class CharacterCollisionMapThread5
        {
            public static void Run()
            {
                System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
                while (true)
                {
                    GameMain.collisionMapThreadStart5.WaitOne();
                    List<CharacterBase> list = GameMain.threadCharacter5;
                    if (list == null) break;

                    foreach (var c in list)
                    {
                        c.CollisionCharEffect(GameMain.threadGameTime5);
                        c.CollisionMap();
                        c.ModelUpdate(GameMain.threadGameTime5);
                    }

                    GameMain.collisionMapThreadEnd5.Set();
                }
            }
        }
        /// <summary>
        /// Same worker as thread 4, pinned to hardware thread 3 and using its own list, time and
        /// events.
        /// </summary>
        public class CharacterCollisionMapThread3
        {
            public static void Run()
            {
                System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
                while (true)
                {
                    GameMain.collisionMapThreadStart3.WaitOne();
                    List<CharacterBase> list = GameMain.threadCharacter3;
                    if (list == null) break;

                    foreach (var c in list)
                    {
                        c.CollisionCharEffect(GameMain.threadGameTime3);
                        c.CollisionMap();
                        c.ModelUpdate(GameMain.threadGameTime3);
                    }

                    GameMain.collisionMapThreadEnd3.Set();
                }
            }
        }
    }
}
