/*
 * Holds Map's static data: a floor size table filled in the static constructor, four FloorType
 * ranges grouped into RadomCreateParamData, a flag, and forty preset courses listed in
 * FixedCourseList as Course 1 to Course 40. Each course floor sets a floor type number, a Y
 * rotation in radians and a base speed. Rotations are fractions of a turn: Math.PI * 2 / 64 * 7 is
 * 7/64 of a turn, about 0.687 rad. RadomCreateParamData must stay below the four arrays it lists,
 * because static initializers run in text order and an earlier position would store nulls. Course
 * 30 has zero floors.
 */
using System;
using System.Collections.Generic;

using System.IO.IsolatedStorage;
using System.Xml.Serialization;

using BraveFen;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Main.Game01
{
    public partial class Map
    {
        #region constEnum

        /// <summary>
        /// 床の大きさ
        /// </summary>
        static Map()
        {
            // All static field initializers in this class run before this body, so every course
            // array and range list already exists when FloorSize is set. Entries are matched to
            // floor kinds only by position, and the trailing labels name each slot. The table has
            // 26 entries, and the 2f after Pendulum02 has no label. The three bridge entries are
            // written as 4f / 2.0f, which is 2.0. Inserting or removing a value shifts every size
            // after it onto a different floor kind, so any change must keep this order in step
            // with the floor kinds it serves.
            FloorSize = new float[]
                {
                    1f,     //Straight,
                    1f,     //DoorWay,
                    1.1f,     //Cliff,
                    1.6f,     //SlowDown,
                    1f,     //StepUp01,
                    1f,     //StepUp02,
                    1.0f,   //Pilar,
                    1f,     //Travelator01,
                    1.1f,     //Travelator02,
                    1.1f,     //Travelator03,
                    1.5f,     //Travelator04_Fast,
                    1.5f,     //Travelator05_Sleep,
                    2f,     //Elevator01_Up,
                    2f,     //Elevator02_Down,
                    2f,     //Elevator03_Hall,
                    (4f / 2.0f),     //LowBridge,
                    (4f / 2.0f),     //HiBridge,
                    (4f / 2.0f),     //BombBridge,
                    2.2f,     //Chunnel,
                    2f,     //PushDoor,
                    1.15f,     //Yokoyari,
                    1.3f,     //Pendulum01,
                    2f,     //Pendulum02,
                    2f,
                    1f,     //Special01,    //回転床
                    1f,     //Special02,    //寝台車
                };
        }

        /// <summary>
        /// ランダム生成の範囲：固定床生成
        /// </summary>
        public static FloorType[] Random_Fixed = new FloorType[]
            {
                default(FloorType),
                FloorType.Floor00_01, 
                FloorType.Floor00_02, 
                FloorType.Floor00_03, 
                FloorType.Floor00_04, 
                FloorType.Floor00_05, 
                FloorType.Floor00_06, 
                FloorType.Floor00_07, 
                FloorType.Floor00_08, 
            };
        /// <summary>
        /// ランダム生成の範囲：移動床生成
        /// </summary>
        public static FloorType[] Random_Travelator = new FloorType[]
            {
                FloorType.Floor01_00,
                FloorType.Floor01_01,
                FloorType.Floor01_02,
                FloorType.Floor01_03,
                FloorType.Floor01_04,
                FloorType.Floor01_05,
                FloorType.Floor01_06,
                FloorType.Floor01_07,
            };
        /// <summary>
        /// ランダム生成の範囲：昇降床生成
        /// </summary>
        public static FloorType[] Random_Elevator = new FloorType[]
            {
                FloorType.Floor02_00,
                FloorType.Floor02_01,
                FloorType.Floor02_02,
            };
        /// <summary>
        /// ランダム生成の範囲：特殊床生成
        /// </summary>
        public static FloorType[] Random_Special = new FloorType[]
            {
                FloorType.Floor03_00,
                FloorType.Floor03_01,
                FloorType.Floor03_02,
                FloorType.Floor03_03,
            };
        /// <summary>
        /// ランダム生成の範囲
        /// </summary>
        public static List<FloorType[]> RadomCreateParamData = new List<FloorType[]>() 
            { Random_Fixed, Random_Travelator, Random_Elevator, Random_Special };

        /// <summary>
        /// true : 循環描画モデルの射影行列を単位行列で初期化する
        /// </summary>
        public static bool InitFloorModel = false;

        /// <summary>
        /// エディットコース1
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse1 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 1, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = ((float)Math.PI / 4.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 2, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 1, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 6, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = ((float)Math.PI / 4.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース2
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse2 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 6, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 1, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 2, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース3
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse3 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(11.25f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(22.5f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(33.75f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(45.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(56.25f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(67.5f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(78.75f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = MathHelper.ToRadians(90.0f), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース4
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse4 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 10, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 0.9376022f },
                new EditCourseData.Floor() { floorType = 11, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 4.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 13, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 1, editOffsetRotY = 0f, editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース5
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse5 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 18, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 17, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 7), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 16, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 15, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 9), editBaseSpeed = 1f },
            };

        /// <summary>
        /// エディットコース6
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse6 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = 0f, editBaseSpeed = 1.148f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = (float)Math.PI * (0.125f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = (float)Math.PI * (0.250f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = (float)Math.PI * (0.375f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = (float)Math.PI * (0.500f), editBaseSpeed = 0.8986588f },
            };
        /// <summary>
        /// エディットコース7
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse7 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 4.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 18, editOffsetRotY = ((float)Math.PI / 4.0f), editBaseSpeed = 3f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 4.0f), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース8
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse8 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 4.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 13, editOffsetRotY = 0f, editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース9
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse9 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 10, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 17, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 2, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 11, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 18, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = 0f, editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース10
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse10 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 15, editOffsetRotY = 0f, editBaseSpeed = 2f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 16, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
                new EditCourseData.Floor() { floorType = 1, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 18, editOffsetRotY = ((float)Math.PI / 4.0f), editBaseSpeed = 3f },
            };
        /// <summary>
        /// エディットコース11
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse11 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 16.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 16.0f) * 2f, editBaseSpeed = 0.933889f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 16.0f) * 3f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 16.0f) * 4f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 16.0f) * 5f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 16.0f) * 6f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 16.0f) * 7f, editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース12
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse12 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 12, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
                new EditCourseData.Floor() { floorType = 13, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = 0f, editBaseSpeed = 2f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 12, editOffsetRotY = 0f, editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース13
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse13 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = 0f, editBaseSpeed = 0.3f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = 0f, editBaseSpeed = 0.3f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = 0f, editBaseSpeed = 1.7f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = 0f, editBaseSpeed = 1.7f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 12, editOffsetRotY = 0f, editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース14
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse14 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 8, editOffsetRotY = 0f, editBaseSpeed = 2f },
                new EditCourseData.Floor() { floorType = 10, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 11, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 9, editOffsetRotY = 0f, editBaseSpeed = 2f },
                new EditCourseData.Floor() { floorType = 10, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 17, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
                new EditCourseData.Floor() { floorType = 18, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
            };
        /// <summary>
        /// エディットコース15
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse15 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 18, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 17, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 18, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 17, editOffsetRotY = 0f, editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース16
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse16 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 16, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
                new EditCourseData.Floor() { floorType = 15, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = 0f, editBaseSpeed = 3f },
                new EditCourseData.Floor() { floorType = 10, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
                new EditCourseData.Floor() { floorType = 11, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
            };
        /// <summary>
        /// エディットコース17
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse17 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 13, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 12, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 12, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 13, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース18
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse18 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = 0f, editBaseSpeed = 0.1f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = (float)Math.PI * (0.250f/2.0f), editBaseSpeed = 0.1f },
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = 0f, editBaseSpeed = 0.3f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = 0f, editBaseSpeed = 0.3f },
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = 0f, editBaseSpeed = 0.1f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = (float)Math.PI * (0.250f/2.0f), editBaseSpeed = 0.1f },
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = 0f, editBaseSpeed = 0.3f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = 0f, editBaseSpeed = 0.3f },
            };
        /// <summary>
        /// エディットコース19
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse19 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 1, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 2, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 5, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 6, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 8, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 9, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 10, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 11, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 12, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 13, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 15, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 16, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 17, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 18, editOffsetRotY = 0f, editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース20
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse20 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f), editBaseSpeed = 1.2f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 2), editBaseSpeed = 1.4f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 3), editBaseSpeed = 1.6f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 4), editBaseSpeed = 1.8f },
            };
        /// <summary>
        /// エディットコース21
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse21 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 12, editOffsetRotY = ((float)Math.PI * 2.0f / 8.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 13, editOffsetRotY =  0f, editBaseSpeed = 1 },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 8.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY =  0f, editBaseSpeed = 1 },
                new EditCourseData.Floor() { floorType = 13, editOffsetRotY = ((float)Math.PI * 2.0f / 8.0f), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース22
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse22 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
                new EditCourseData.Floor() { floorType = 6, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
            };
        /// <summary>
        /// エディットコース23
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse23 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 17, editOffsetRotY = 0f, editBaseSpeed = 0.5f },
                new EditCourseData.Floor() { floorType = 18, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 3), editBaseSpeed = 0.5f },
            };
        /// <summary>
        /// エディットコース24
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse24 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = ((float)Math.PI * 2.0f / 2.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = ((float)Math.PI * 2.0f / 4.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = ((float)Math.PI * 2.0f / 4.0f * 3.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = ((float)Math.PI * 2.0f / 2.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = ((float)Math.PI * 2.0f / 4.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 0, editOffsetRotY = ((float)Math.PI * 2.0f / 4.0f * 3.0f), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース25
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse25 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 2.0f * 0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 2.0f * 1), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 2.0f * 0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 2.0f * 1), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 2.0f * 0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 2.0f * 1), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 2.0f * 0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 2.0f * 1), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース26
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse26 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 15, editOffsetRotY = 0f, editBaseSpeed = 3f },
                new EditCourseData.Floor() { floorType = 16, editOffsetRotY = 0f, editBaseSpeed = 3f },
            };
        /// <summary>
        /// エディットコース27
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse27 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 1), editBaseSpeed = 1.2f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 2), editBaseSpeed = 1.4f },
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 3), editBaseSpeed = 1.6f },
                new EditCourseData.Floor() { floorType = 14, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 4), editBaseSpeed = 1.8f },
            };
        /// <summary>
        /// エディットコース28
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse28 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 6, editOffsetRotY = 0f, editBaseSpeed = 1.5f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = 0f, editBaseSpeed = 1.5f },
                new EditCourseData.Floor() { floorType = 6, editOffsetRotY = 0f, editBaseSpeed = 1.5f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = 0f, editBaseSpeed = 1.5f },
                new EditCourseData.Floor() { floorType = 6, editOffsetRotY = 0f, editBaseSpeed = 1.5f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = 0f, editBaseSpeed = 1.5f },
                new EditCourseData.Floor() { floorType = 6, editOffsetRotY = 0f, editBaseSpeed = 1.5f },
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = 0f, editBaseSpeed = 1.5f },
            };
        /// <summary>
        /// エディットコース29
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse29 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 3, editOffsetRotY = ((float)Math.PI / 4.0f), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース30
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse30 = new EditCourseData.Floor[0];
        /// <summary>
        /// エディットコース31
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse31 = new EditCourseData.Floor[8 - 6]
            {
                new EditCourseData.Floor() { floorType = 19, editOffsetRotY = MathHelper.ToRadians(0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 19, editOffsetRotY = MathHelper.ToRadians(22.5f*2), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース32
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse32 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 20, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 20, editOffsetRotY = ((float)Math.PI * 2.0f / 16.0f), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 20, editOffsetRotY = 0f, editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 20, editOffsetRotY = ((float)Math.PI * 2.0f / 16.0f), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース33
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse33 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 21, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 63), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 21, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 7), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 21, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 63), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 21, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 3), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース34
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse34 = new EditCourseData.Floor[8 - 6]
            {
                new EditCourseData.Floor() { floorType = 22, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 15), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 22, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 15), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース35
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse35 = new EditCourseData.Floor[8 - 6]
            {
                new EditCourseData.Floor() { floorType = 23, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 11), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 22, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 11), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース36
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse36 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 20, editOffsetRotY = ((float)Math.PI * 2.0f / 8.0f * 0), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 19, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 9), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 21, editOffsetRotY = ((float)Math.PI * 2.0f / 32.0f * 30), editBaseSpeed = 1f },
            };
        /// <summary>
        /// エディットコース37
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse37 = new EditCourseData.Floor[8 - 7]
            {
                new EditCourseData.Floor() { floorType = 4, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 59), editBaseSpeed = 3f },
            };
        /// <summary>
        /// エディットコース38
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse38 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 7, editOffsetRotY = ((float)Math.PI * 2.0f / 8.0f * 0), editBaseSpeed = 3f },
            };
        /// <summary>
        /// エディットコース39
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse39 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 16, editOffsetRotY = 0f, editBaseSpeed = 3f },
            };
        /// <summary>
        /// エディットコース40
        /// </summary>
        public static EditCourseData.Floor[] FixedCourse40 = new EditCourseData.Floor[] 
            {
                new EditCourseData.Floor() { floorType = 22, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 17), editBaseSpeed = 1f },
                new EditCourseData.Floor() { floorType = 23, editOffsetRotY = ((float)Math.PI * 2.0f / 64.0f * 17), editBaseSpeed = 1f },
            };

        /// <summary>
        /// エディットコースリスト
        /// </summary>
        public static EditCourseData[] FixedCourseList = new EditCourseData[]
            {
                new EditCourseData() { name="Course 1", floorList=FixedCourse1 },
                new EditCourseData() { name="Course 2", floorList=FixedCourse2 },
                new EditCourseData() { name="Course 3", floorList=FixedCourse3 },
                new EditCourseData() { name="Course 4", floorList=FixedCourse4 },
                new EditCourseData() { name="Course 5", floorList=FixedCourse5 },
                new EditCourseData() { name="Course 6", floorList=FixedCourse6 },
                new EditCourseData() { name="Course 7", floorList=FixedCourse7 },
                new EditCourseData() { name="Course 8", floorList=FixedCourse8 },
                new EditCourseData() { name="Course 9", floorList=FixedCourse9 },
                new EditCourseData() { name="Course 10", floorList=FixedCourse10 },
                new EditCourseData() { name="Course 11", floorList=FixedCourse11 },
                new EditCourseData() { name="Course 12", floorList=FixedCourse12 },
                new EditCourseData() { name="Course 13", floorList=FixedCourse13 },
                new EditCourseData() { name="Course 14", floorList=FixedCourse14 },
                new EditCourseData() { name="Course 15", floorList=FixedCourse15 },
                new EditCourseData() { name="Course 16", floorList=FixedCourse16 },
                new EditCourseData() { name="Course 17", floorList=FixedCourse17 },
                new EditCourseData() { name="Course 18", floorList=FixedCourse18 },
                new EditCourseData() { name="Course 19", floorList=FixedCourse19 },
                new EditCourseData() { name="Course 20", floorList=FixedCourse20 },
                new EditCourseData() { name="Course 21", floorList=FixedCourse21 },
                new EditCourseData() { name="Course 22", floorList=FixedCourse22 },
                new EditCourseData() { name="Course 23", floorList=FixedCourse23 },
                new EditCourseData() { name="Course 24", floorList=FixedCourse24 },
                new EditCourseData() { name="Course 25", floorList=FixedCourse25 },
                new EditCourseData() { name="Course 26", floorList=FixedCourse26 },
                new EditCourseData() { name="Course 27", floorList=FixedCourse27 },
                new EditCourseData() { name="Course 28", floorList=FixedCourse28 },
                new EditCourseData() { name="Course 29", floorList=FixedCourse29 },
                new EditCourseData() { name="Course 30", floorList=FixedCourse30 },
                new EditCourseData() { name="Course 31", floorList=FixedCourse31 },
                new EditCourseData() { name="Course 32", floorList=FixedCourse32 },
                new EditCourseData() { name="Course 33", floorList=FixedCourse33 },
                new EditCourseData() { name="Course 34", floorList=FixedCourse34 },
                new EditCourseData() { name="Course 35", floorList=FixedCourse35 },
                new EditCourseData() { name="Course 36", floorList=FixedCourse36 },
                new EditCourseData() { name="Course 37", floorList=FixedCourse37 },
                new EditCourseData() { name="Course 38", floorList=FixedCourse38 },
                new EditCourseData() { name="Course 39", floorList=FixedCourse39 },
                new EditCourseData() { name="Course 40", floorList=FixedCourse40 },
            };

        #endregion
    }
}
