#region
using System;
using System.Collections.Generic;
using System.Resources;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

using BraveFen;
#endregion

namespace Main.Game01
{
    /// <summary>
    /// マップクラス
    /// </summary>
    public partial class Map
    {
        /// <summary>
        /// Allowed range for the floor capacity. Any value read in or edited should be kept between
        /// this minimum and FloorCapacityMax.
        /// </summary>
        public const int FloorCapacityMin = 10;
        public const int FloorCapacityMax = 300;
        /// <summary>
        /// Allowed range for a floor's base speed, from 0.01f up to 3.00f.
        /// </summary>
        public const float FloorBaseSpeedMin = 0.01f;
        public const float FloorBaseSpeedMax = 3.00f;
        public const int FloorBeginSepalate = 10;
        public const int FloorEndSepalate = 30;
        public const float FloorSapalateSize = 20.0f;
        public const float FloorSapalateHeightSize = 58.0f;
        /// <summary>
        /// Vertical display window relative to the reference point: 320 above and 160 below, a span
        /// of 320 - (-160) = 480 units.
        /// </summary>
        public const float FloorDispUp = 320.0f;
        public const float FloorDispBottom = -160.0f;
        public const int FloorGrassNum = 128;
        public const float FloorCheckPointSepalate = 10.0f;
        public const float ResultBgDispY = 0;

        public const float MapRadius = 290;
        public const int InstanceObjectMax = 1024;

        /// <summary>
        /// Written as a product so the 4 x 4 x 4 grid stays visible: 64 blocks in all.
        /// </summary>
        public const int BasicMapBlockNum = 4*4*4;
        /// <summary>
        /// A breaking block moves 5.0 units in Y over 0.2 seconds, which is 25 units per second.
        /// </summary>
        public const float BlockBreakMoveY = 5.0f;
        public const float BlockBreakMoveTimeSec = 0.2f;
        public const string MaterialString = "Mat_";
        public const string EnemyString = "Enemy";
        public const string EffectString = "Effect";
        // Effect<N> の N：往復する移動ブロック
        public const int RoundTripRightBlock = 0;

        public CourseEditData[] courseEditData;
        
        /// <summary>
        /// A const of enum type, fixed at compile time. Changing the order of the FloorType members
        /// changes which value this bound refers to.
        /// </summary>
        public const FloorType FloorEditMax = FloorType.FloorStart;
        public static float [] FloorSize;

        
        public MapModel editFloorCursorModel;
        public MapModel editFloorSelectModel;
        public float editFloorCursorModelTime;
        Vector3 editModelPos;
        Vector3 editStartModelPos;
        Vector3 editEndModelPos;

        Effect normalMappingEffect;
         
#if false // repeated in full in Map.FixedCourses.cs
        /// <summary>
        /// Floor type pools grouped by category. They are static and shared by every Map instance.
        /// </summary>
        public static FloorType[] Random_Fixed;
        public static FloorType[] Random_Travelator;
        public static FloorType[] Random_Elevator;
        public static FloorType[] Random_Special;

        
        /// <summary>
        /// Holds several FloorType arrays in one list, so its order and contents are shared by
        /// every Map instance.
        /// </summary>
        public static List<FloorType[]> RadomCreateParamData;

        /// <summary>
        /// Static, so the floor models are set up once per process and not once per Map. Every
        /// field marked static below is shared across maps in the same way.
        /// </summary>
        static bool InitFloorModel = false;
#endif
        static MapModel floorMaterial;
        public static MapModel [] floorTypeList;
        static MapModel[] floorInstanceObjectList;
        public static FloorCollisionList [] floorCollision;

        static AsModel resultBg, resultFloor;

        static MapModel pillar;
        static MapModel guidStart, guidGoal, guidCheckPoint;
        static MapModel stopWatch;

        GameMain screen;
        /// <summary>
        /// Floor list state for this map only, unlike the static model tables above.
        /// </summary>
        public List<Floor> floorList;
        public int floorListBegin;
        public int floorListEnd;
        public float floorListTotalSize;
        public int floorCapacityLength;
        public DrawFloorArea drawFrontArea;
        public CheckPointState[] checkPointState;
        public CheckPointState goalPointState;

        AsPointLight pointLightShader;

        /// <summary>
        /// The time display has a colour target and a matching "_norm" target. The two are kept as
        /// a pair, and each has its own texture set.
        /// </summary>
        public RenderTarget2D timeRT;
        public RenderTarget2D time_normRT;
        RenderTargetBinding[] renderTimeBindings;
        Effect renderTimeEffect;
        Texture2D[] timeTexture;
        Texture2D[] timeNormTexture;
        Texture2D timeSepalateTexture;
        Texture2D timeSepalateNormTexture;
        Texture2D timeSepalate2Texture;
        Texture2D timeSepalate2NormTexture;

        /// <summary>
        /// Per-map state for the remaining-count display. remainingRT and remaining_normRT are
        /// paired the same way as the time targets.
        /// </summary>
        public bool remainingUpdate;
        int remainingNum;
        int remainingTotal;
        public RenderTarget2D remainingRT;
        public RenderTarget2D remaining_normRT;
        RenderTargetBinding[] renderRemainingBindings;
        Effect renderRemainingEffect;
        Texture2D[] remainingTexture;
        Texture2D[] remainingNormTexture;
        Texture2D remainingSepalateTexture;
        Texture2D remainingSepalateNormTexture;

        #region 固定マップ
#if false // repeated in full in Map.FixedCourses.cs
        /// <summary>
        /// Each fixed course is a separate array instance. Courses whose contents match (for
        /// example 11 to 24) can still be edited one at a time without changing the others.
        /// </summary>
        static EditCourseData.Floor[] FixedCourse1 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(1, 10, 0.01f), // [0]
            new EditCourseData.Floor(1, 12, 0.02f), // [1] 
            new EditCourseData.Floor(1, 6, 0.02f), // [2]
        };
        static EditCourseData.Floor[] FixedCourse2 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 10, 0.02f), // [1]
        };

        static EditCourseData.Floor[] FixedCourse3 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 8, 0.02f), // [0]
            new EditCourseData.Floor(0, 20, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.02f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse4 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 10, 0.02f), // [1]
            new EditCourseData.Floor(0, 10, 0.02f), // [2]
            new EditCourseData.Floor(0, 10, 0.02f), // [3]
            new EditCourseData.Floor(0, 10, 0.02f), // [4]
        };

        static EditCourseData.Floor[] FixedCourse5 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 8, 0.03f), // [0]
        };

        static EditCourseData.Floor[] FixedCourse6 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 20, 0.04f), // [1]
        };

        static EditCourseData.Floor[] FixedCourse7 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.01f), // [1]
            new EditCourseData.Floor(0, 6, 0.05f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse8 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.01f), // [0]
            new EditCourseData.Floor(0, 12, 0.03f), // [1]
        };

        static EditCourseData.Floor[] FixedCourse9 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.01f), // [0]
            new EditCourseData.Floor(0, 16, 0.04f), // [1]
        };

        static EditCourseData.Floor[] FixedCourse10 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.005f), // [0]
            new EditCourseData.Floor(0, 20, 0.04f), // [1]
            new EditCourseData.Floor(0, 20, 0.04f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse11 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse12 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse13 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse14 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse15 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse16 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse17 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse18 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse19 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse20 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse21 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse22 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse23 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse24 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        /// <summary>
        /// Longer variant with five entries. Entries [2] to [4] repeat the same values.
        /// </summary>
        static EditCourseData.Floor[] FixedCourse25 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
            new EditCourseData.Floor(0, 20, 0.06f), // [3]
            new EditCourseData.Floor(0, 20, 0.06f), // [4]
        };

        static EditCourseData.Floor[] FixedCourse26 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse27 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
            new EditCourseData.Floor(0, 20, 0.06f), // [3]
            new EditCourseData.Floor(0, 20, 0.06f), // [4]

        };

        static EditCourseData.Floor[] FixedCourse28 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
            new EditCourseData.Floor(0, 20, 0.06f), // [3]
            new EditCourseData.Floor(0, 20, 0.06f), // [4]
        };

        static EditCourseData.Floor[] FixedCourse29 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        /// <summary>
        /// Entry [3] repeats the values of entry [0].
        /// </summary>
        static EditCourseData.Floor[] FixedCourse30 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
            new EditCourseData.Floor(0, 10, 0.02f), // [3]
        };

        static EditCourseData.Floor[] FixedCourse31 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse32 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
            new EditCourseData.Floor(0, 10, 0.02f), // [3]
        };

        static EditCourseData.Floor[] FixedCourse33 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        /// <summary>
        /// Entry [3] repeats the values of entry [1].
        /// </summary>
        static EditCourseData.Floor[] FixedCourse34 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
            new EditCourseData.Floor(0, 8, 0.02f), // [3]
        };

        static EditCourseData.Floor[] FixedCourse35 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse36 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse37 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse38 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse39 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        static EditCourseData.Floor[] FixedCourse40 = new EditCourseData.Floor[]
        {
            new EditCourseData.Floor(0, 10, 0.02f), // [0]
            new EditCourseData.Floor(0, 8, 0.02f), // [1]
            new EditCourseData.Floor(0, 20, 0.06f), // [2]
        };

        /// <summary>
        /// Static field initializers run in the order they appear in the text. All the FixedCourseN
        /// arrays must therefore stay declared above this list; an array declared below it would
        /// still be null when passed in here. A course's position in this list is its index, so
        /// inserting or reordering entries shifts every course after that point.
        /// </summary>
        public static EditCourseData[] FixedCourseList = new EditCourseData[]{
           new EditCourseData(FixedCourse1, 1),
           new EditCourseData(FixedCourse2, 1),
           new EditCourseData(FixedCourse3, 1),
           new EditCourseData(FixedCourse4, 1),
           new EditCourseData(FixedCourse5, 1),
           new EditCourseData(FixedCourse6, 1),
           new EditCourseData(FixedCourse7, 1),
           new EditCourseData(FixedCourse8, 1),
           new EditCourseData(FixedCourse9, 1),
           new EditCourseData(FixedCourse10, 1),
           new EditCourseData(FixedCourse11, 1),
           new EditCourseData(FixedCourse12, 1),
           new EditCourseData(FixedCourse13, 1),
           new EditCourseData(FixedCourse14, 1),
           new EditCourseData(FixedCourse15, 1),
           new EditCourseData(FixedCourse16, 1),
           new EditCourseData(FixedCourse17, 1),
           new EditCourseData(FixedCourse18, 1),
           new EditCourseData(FixedCourse19, 1),
           new EditCourseData(FixedCourse20, 1),
           new EditCourseData(FixedCourse21, 1),
           new EditCourseData(FixedCourse22, 1),
           new EditCourseData(FixedCourse23, 1),
           new EditCourseData(FixedCourse24, 1),
           new EditCourseData(FixedCourse25, 1),
           new EditCourseData(FixedCourse26, 1),
           new EditCourseData(FixedCourse27, 1),
           new EditCourseData(FixedCourse28, 1),
           new EditCourseData(FixedCourse29, 1),
           new EditCourseData(FixedCourse30, 1),
           new EditCourseData(FixedCourse31, 1),
           new EditCourseData(FixedCourse32, 1),
           new EditCourseData(FixedCourse33, 1),
           new EditCourseData(FixedCourse34, 1),
           new EditCourseData(FixedCourse35, 1),
           new EditCourseData(FixedCourse36, 1),
           new EditCourseData(FixedCourse37, 1),
           new EditCourseData(FixedCourse38, 1),
           new EditCourseData(FixedCourse39, 1),
           new EditCourseData(FixedCourse40, 1),
        };


#endif
        #endregion
    }
}
