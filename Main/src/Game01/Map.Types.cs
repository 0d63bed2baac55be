/*
 * Declares the types nested in the partial Map class: kind enums, model and mesh wrappers, floor
 * and block records, collision lists with comparers, a floor draw window and checkpoint state.
 * MapModel builds one Mesh per model mesh. Each Mesh can first swap its parts' effects for those
 * of another model matched by part tag, then caches effect parameter and technique handles. A Mesh
 * whose name holds an InstanceObjectType name also gets a placement: the centre of its vertex
 * bounds and a Y rotation toward it from the origin, snapped to 5.625-degree steps. DrawFloorArea
 * lets its begin and end only grow until Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BraveFen;

namespace Main.Game01
{
    /// <summary>
    /// 処理マップクラス
    /// </summary>
    public partial class Map
    {
        /// <summary>
        /// コースタイプ
        /// </summary>
        public enum CourseType
        {
            /// <summary>
            /// The numeric values are stored in CourseSelectScreen's static state, where -1 stands
            /// for no course kind.
            /// </summary>
            FixedListCreate = 0,
            RandomCreate,
            CourseListCreate,
        }

        /// <summary>
        /// Drawのパス番号
        /// </summary>
        public static class DrawType { public const int OpaqueEffect = 0, Stadium = 1; }

        /// <summary>
        /// 床タイプ
        /// </summary>
        public enum FloorType
        {
            /// <summary>
            /// Floor00_04 to Floor00_08 come after Floor03_03, so name order and numeric order
            /// differ; FloorMax equals 26, the count of the members before it.
            /// </summary>
            Floor00_00 = 0,
            Floor00_01,
            Floor00_02,
            Floor00_03,
            Floor01_00,
            Floor01_01,
            Floor01_02,
            Floor01_03,
            Floor01_04,
            Floor01_05,
            Floor01_06,
            Floor01_07,
            Floor02_00,
            Floor02_01,
            Floor02_02,
            Floor03_00,
            Floor03_01,
            Floor03_02,
            Floor03_03,
            Floor00_04,
            Floor00_05,
            Floor00_06,
            Floor00_07,
            Floor00_08,
            
            FloorStart,
            FloorGoal,

            FloorMax,
        }

        /// <summary>
        /// 物体のタイプ
        /// </summary>
        public enum ObjectType
        {
            /// <summary>
            /// Total equals 9, the count of object kinds before it.
            /// </summary>
            Frame = 0,
            RotateRightFloor,
            RotateLeftFloor,
            RoundTripRightFloor,
            RoundTripLeftFloor,
            RoundTripUpFloor,
            RoundTripDownFloor,
            InfinityRightFloor,
            InfinityLeftFloor,
            Total,
        }

        /// <summary>
        /// 物体のインスタンスタイプ
        /// </summary>
        public enum InstanceObjectType
        {
            /// <summary>
            /// Mesh looks for these names as text inside mesh names, trying them in declaration
            /// order; Total, equal to 15, ends that loop.
            /// </summary>
            InstanceObjectType00 = 0,
            InstanceObjectType01,
            InstanceObjectType10,
            InstanceObjectType11,
            InstanceObjectType20,
            InstanceObjectType21,
            InstanceObjectType30,
            InstanceObjectType31,
            InstanceObjectType40,
            InstanceObjectType41,
            InstanceObjectType50,
            InstanceObjectType51,
            InstanceObjectType60,
            InstanceObjectType61,

            InstanceObjectTypeFireBall,

            Total,
        }

        /// <summary>
        /// マテリアルタイプ
        /// </summary>
        public enum MaterialType
        {
            /// <summary>
            /// TypeMax equals 7, the count of materials before it.
            /// </summary>
            Mat_Normal = 0,
            Mat_Iron = 1,
            Mat_Down = 2,
            Mat_Start = 3,
            Mat_CheckPoint = 4,
            Mat_Goal = 5,
            Mat_Char = 6,
            TypeMax = 7,
        }

        /// <summary>
        /// ランダムコース生成のパラメータタイプ
        /// </summary>
        public enum RadomCreateParamType
        {
            /// <summary>
            /// TypeMax equals 4, the count of parameter kinds before it.
            /// </summary>
            Fixed = 0,
            Travelator,
            Elevator,
            Special,
            TypeMax,
        }

        /// <summary>
        /// 編集コースデータ
        /// </summary>
        public class CourseEditData
        {
            // 床のレンダーターゲット
            public RenderTarget2D floorRenderTexture;
        }

        /// <summary>
        /// モデルクラス
        /// </summary>
        public class MapModel
        {
            // アセットクラス
            public AsModel model;

            // マテリアル定義
            public List<MaterialType[]> modelMeshPartsMaterial;


            /// <summary>
            /// One Mesh per model mesh, in the same order as model.model.Meshes.
            /// </summary>
            public Mesh[] mesh;
            // 汎用オブジェクトインスタンス
            public ObjectInstanceQuaternion instance;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public MapModel(AsModel m, MapModel originalEffectModel)
            {
                // originalEffectModel may be null; when set, each mesh takes its part effects from
                // it, and a part with no matching tag throws.
                model = m;
                mesh = new Mesh[model.model.Meshes.Count];
                for (int i = 0; i < model.model.Meshes.Count; i++)
                {                   
                    mesh[i] = new Mesh(model, model.model.Meshes[i], originalEffectModel);
                }
            }
            /// <summary>
            /// 汎用オブジェクトインスタンスデータ作成
            /// </summary>
            public void CreateInstanceData(int max)
            {
                // Replaces instance with a new one built from max; instance stays null until this
                // is called.
                instance = new ObjectInstanceQuaternion(max);
            }

            /// <summary>
            /// メッシュクラス
            /// </summary>
            public class Mesh
            {
                /// <summary>
                /// エフェクトパラメータクラス
                /// </summary>
                public class EffectParam
                {
                    /// <summary>
                    /// Handles are looked up by name once per effect, so later code can set them
                    /// without searching the collections again.
                    /// </summary>
                    public EffectParameter World;
                    public EffectParameter View;
                    public EffectParameter Projection;
                    public EffectParameter ViewProjectionLast;
                    public EffectParameter WorldViewProjectionLast;
                    public EffectParameter FocalPlane;
                    public EffectParameter HyperFocalDistance;

                    public EffectTechnique defaultEffectTechnique;
                    public EffectTechnique instanceQuaternionEffectTechnique;

                    public EffectParam(Effect effect)
                    {
                        World = effect.Parameters["World"];
                        View = effect.Parameters["View"];
                        Projection = effect.Parameters["Projection"];
                        ViewProjectionLast = effect.Parameters["ViewProjectionLast"];
                        WorldViewProjectionLast = effect.Parameters["WorldViewProjectionLast"];
                        FocalPlane = effect.Parameters["FocalPlane"];
                        HyperFocalDistance = effect.Parameters["HyperFocalDistance"];

                        defaultEffectTechnique = effect.Techniques["Default"];
                        instanceQuaternionEffectTechnique = effect.Techniques["InstanceQuaternion"];
                    }
                }

                /// <summary>
                /// 大砲クラス
                /// </summary>
                public class EnemyBirth
                {
                    /// <summary>
                    /// Records a kind, a position and a dominant arm for one birth point.
                    /// </summary>
                    public int type;
                    public Vector3 position;
                    public AsAvatarModel.DominantArm dominantArm;
                }

                /// <summary>
                /// エフェクトデータクラス
                /// </summary>
                public class EffectData
                {
                    public int type;
                    public BoundingSphere boundingSphere;
                    public AsAvatarModel.DominantArm dominantArm;
                }

                // エフェクトパラメータ
                public EffectParam[] effect;

                // 汎用オブジェクトインスタンスタイプ
                public InstanceObjectType instanceObjectType;
                // 汎用オブジェクトインスタンス位置情報
                public Vector3 instanceTrans;
                /// <summary>
                /// Rotation about Y in radians for the instanced placement; it keeps its default
                /// for meshes with no instance type.
                /// </summary>
                public float instanceRotY;

                // オブジェクトタイプ
                public ObjectType objectType;

                // 掃いてはいけないオブジェクト
                public bool dispDisable;

                // 敵の発生場所
                public EnemyBirth enemyBirth;

                // コリジョンだけを持つオブジェクト
                public EffectData effectData;

                /// <summary>
                /// コンストラクタ
                /// </summary>
                public Mesh(AsModel model, ModelMesh mesh, MapModel originalEffectModel)
                {
                    // エフェクトを上書きする
                    if(originalEffectModel != null)
                    {
                        // For each part, searches every part of every mesh in originalEffectModel
                        // for an equal Tag compared as strings; the first match supplies the
                        // effect and stops both loops, and a part with no match throws
                        // ArgumentNullException.
                        for (int i = 0; i < mesh.MeshParts.Count; i++)
                        {
                            bool findFlag = false;
                            for (int oi = 0; oi < originalEffectModel.model.model.Meshes.Count; oi++)
                            {
                                for (int oii = 0; oii < originalEffectModel.model.model.Meshes[oi].MeshParts.Count; oii++)
                                {
                                    if ((string)mesh.MeshParts[i].Tag == (string)originalEffectModel.model.model.Meshes[oi].MeshParts[oii].Tag)
                                    {
                                        mesh.MeshParts[i].Effect = originalEffectModel.model.model.Meshes[oi].MeshParts[oii].Effect;
                                        findFlag = true;
                                        break;
                                    }
                                }

                                if (findFlag)
                                    break;
                            }
                            if(findFlag == false)
                            {
                                throw new ArgumentNullException("エフェクトが見つかりませんでした");
                            }
                        }
                    }
                    // エフェクトを取得する
                    effect = new EffectParam[mesh.Effects.Count];
                    // Runs after the swap step, so the handles are read from mesh.Effects as it
                    // stands once any swap is done.
                    for (int mi = 0; mi < mesh.Effects.Count; mi++)
                    {
                        effect[mi] = new EffectParam(mesh.Effects[mi]);
                    }

                    // 汎用オブジェクトインスタンスタイプ判定
                    instanceObjectType = (InstanceObjectType)(-1);
                    // -1 stands for no type; each type name is tested as a substring of mesh.Name
                    // and the first hit in declaration order wins, so the placement block below
                    // runs only for meshes named after an instance type.
                    for (InstanceObjectType type = InstanceObjectType.InstanceObjectType00; type < InstanceObjectType.Total; type++)
                    {
                        int index_type = mesh.Name.IndexOf(type.ToString());
                        if (index_type >= 0)
                        {
                            instanceObjectType = type;
                            break;
                        }
                    }
                    // 汎用オブジェクトインスタンス位置取得
                    if (instanceObjectType >= 0)
                    {
                        // Both outputs are reset before the placement is derived, so nothing from
                        // an earlier value survives.
                        instanceTrans = Vector3.Zero;
                        instanceRotY = 0.0f;
                        // Min starts at float.MaxValue and max at float.MinValue, so the first
                        // vertex sets both.
                        Vector3 pos_min = new Vector3(float.MaxValue);
                        Vector3 pos_max = new Vector3(float.MinValue);
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            // Index data is read as 16-bit values; triangle i uses the indices at
                            // StartIndex + 3i to 3i + 2, each offset by VertexOffset into the
                            // part's vertex positions, so triangle 2 uses StartIndex + 6, + 7 and
                            // + 8.
                            short[] index_buffer = new short[part.IndexBuffer.IndexCount];
                            part.IndexBuffer.GetData<short>(index_buffer);
                            Vector3[] pos_list = model.GetVertexPositionList(part);
                            for (int i = 0; i < part.PrimitiveCount; i++)
                            {
                                for (int ii = 0; ii < 3; ii++)
                                {
                                    Vector3 baseCenter = pos_list[part.VertexOffset + index_buffer[part.StartIndex + (i * 3) + ii]];
                                    if (pos_min.X > baseCenter.X)
                                        pos_min.X = baseCenter.X;
                                    if (pos_min.Y > baseCenter.Y)
                                        pos_min.Y = baseCenter.Y;
                                    if (pos_min.Z > baseCenter.Z)
                                        pos_min.Z = baseCenter.Z;
                                    if (pos_max.X < baseCenter.X)
                                        pos_max.X = baseCenter.X;
                                    if (pos_max.Y < baseCenter.Y)
                                        pos_max.Y = baseCenter.Y;
                                    if (pos_max.Z < baseCenter.Z)
                                        pos_max.Z = baseCenter.Z;
                                }
                            }
                        }
                        // This is the half extent. pos_min + size is the box centre. For example,
                        // bounds from (0,0,0) to (4,2,6) give half extent (2,1,3), centre (2,1,3)
                        // and radius sqrt(14).
                        Vector3 size = (pos_max - pos_min) / 2.0f;
                        // The radius is the half-diagonal of the box, so the sphere encloses every
                        // vertex found.
                        BoundingSphere boundingSphere = new BoundingSphere((pos_min + size), size.Length());
                        // Only X and Z count toward the rotation: the heading is the ground-plane
                        // direction from the origin to the centre.
                        Vector2 pos_2 = new Vector2(boundingSphere.Center.X, boundingSphere.Center.Z);
                        // A centre on the Y axis has no heading and normalising it would divide by
                        // zero, so the rotation stays 0 and instanceTrans keeps Vector3.Zero.
                        if (pos_2.LengthSquared() > 0.0f)
                        {
                            pos_2.Normalize();
                            instanceTrans = boundingSphere.Center;
                            // Asin of the unit X gives -90 to 90 degrees, which covers centres
                            // with Z >= 0; for Z < 0 the angle is mirrored to PI minus it, so
                            // centre (1, 0, -1) gives asin(0.707) = 45 degrees and a heading of
                            // 135.
                            if (boundingSphere.Center.Z >= 0.0f)
                            {
                                instanceRotY = (float)Math.Asin(pos_2.X);
                            }
                            else
                            {
                                instanceRotY = (float)(Math.PI - Math.Asin(pos_2.X));
                            }
                        }
                        else
                        {
                            instanceRotY = 0.0f;
                        }

                        // 誤差分を修復
                        for (int a = 0; a < 64; a++)
                        {
                            // Each candidate is a multiple of 5.625 degrees, tried up to 64 steps.
                            float ang_a = 5.625f * a;
                            // Headings range from -90 to 270 degrees, so negative ones get 360
                            // added to compare with candidates 0 to 354.375; -44.7 becomes 315.3,
                            // which is within 1 of 5.625 * 56 = 315, so the rotation snaps to 315
                            // degrees.
                            float ang_b = MathHelper.ToDegrees(instanceRotY);
                            if(ang_b < 0.0f)
                            {
                                ang_b += 360.0f;
                            }
                            // When no candidate lies within 1 degree, the loop ends with the
                            // rotation unchanged.
                            if(Math.Abs(ang_b - ang_a) < 1.0f)
                            {
                                instanceRotY = MathHelper.ToRadians(ang_a);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 床クラス
        /// </summary>
        public class Floor
        {
            /// <summary>
            /// 床ブロッククラス
            /// </summary>
            public class Block
            {
                /// <summary>
                /// フレーム
                /// </summary>
                public class MoveEx
                {
                    // 現在のモード
                    public int mode;
                    public int modeSub;
                    // このフレームで開始位置にいるかどうか
                    public int startBlock;
                    // このフレームで位置管理しているブロック番号
                    public int block;
                    // 位置管理しているブロック起動タイミング
                    public float rate;
                    // 開始ブロックの高さ
                    public float startLengthY;
                }

                // 表示可
                public bool enable = true;
                // インデックス
                public int index;
                // 汎用オブジェクトインスタンスのインデックス
                public int instanceIndex = -1;

                // 移動オブジェクトを操作しているキャラ
                public bool moveEnable;
                /// <summary>
                /// Together with moveEnable, these record which character drives the moving object
                /// and its start and previous times.
                /// </summary>
                public CharacterBase moveChara;
                public TimeSpan moveStartTime;
                public TimeSpan movePrevTime;

                // オブジェクトの動きに応じた行列
                public Matrix moveOffsetMatrix;
                /// <summary>
                /// Previous value of moveOffsetMatrix, kept beside it so both frames are available.
                /// </summary>
                public Matrix moveOffsetMatrixPrev;

                // 特殊な移動をしているブロックの情報
                public MoveEx moveEx;
            }

            // 床の出現順
            public uint count;

            // 床の種類
            public FloorType type;

            // エディットデータの開始X
            public float editOffsetRotY;

            // エディットデータの開始Speed
            public float editBaseSpeed;

            // 汎用オブジェクトインスタンスの情報
            public Nullable<Matrix>[] objectTypeOffsetMatrix;
            /// <summary>
            /// Paired with objectTypeOffsetMatrix; both arrays are null until assigned, and a null
            /// entry holds no matrix.
            /// </summary>
            public Nullable<Matrix>[] objectTypeOffsetMatrixPrev;

            // 床ブロック
            public Block[] block;

            // 床のサイズ情報
            public BoundingBox boundingBox;

            /// <summary>
            /// Defaults the edit offset rotation to 0 and the base speed to 1.
            /// </summary>
            public Floor(FloorType t)
            {
                type = t;
                editOffsetRotY = 0.0f;
                editBaseSpeed = 1.0f;
            }

            /// <summary>
            /// Takes the edit offset rotation and base speed as given, with no range check.
            /// </summary>
            public Floor(FloorType t, float rotY, float speed)
            {
                type = t;
                editOffsetRotY = rotY;
                editBaseSpeed = speed;
            }
        }

        /// <summary>
        /// 移動が衝突判定用情報クラス
        /// </summary>
        public class FloorCollisionList
        {
            /// <summary>
            /// ブロッククラス
            /// </summary>
            public class Block
            {
                // ブロック番号（識別名の最後一文字）
                public int index;
                // 識別名
                public string name;
                // 面のリスト
                public List<Plane> plane;
                // ブロックを囲む球
                public BoundingSphere boundingSphere;
                // ブロックを囲む箱
                public BoundingBox boundingBox;
                // 隣り合うブロック
                public Block leftBlock;
                /// <summary>
                /// Neighbour links to adjacent blocks; each is null until assigned.
                /// </summary>
                public Block rightBlock;
                public Block upBlock;
                public Block downBlock;

                /// <summary>
                /// planeMax only sets the list's starting capacity; the list begins empty.
                /// </summary>
                public Block(string name, int planeMax)
                {
                    this.name = name;
                    plane = new List<Plane>(planeMax);
                }
            }

            /// <summary>
            /// 面クラス
            /// </summary>
            public class Plane
            {
                /// <summary>
                /// 普通の標準法線バージョンの面の種類
                /// 零：判定不明
                /// 零以外：判定済み
                /// </summary>
                public enum NormalType
                {
                    /// <summary>
                    /// Unknown is 0, the default value, so a new Plane starts unclassified until
                    /// another type is assigned.
                    /// </summary>
                    Unknown = 0,

                    Left,
                    Right,
                    Up,
                    Down,
                }

                // メッシュ
                public int meshIndex;
                // メッシュパーツ
                public int meshPartsIndex;

                // インデックス値配列
                public short[] face = new short[3];

                // 法線ベクトル
                public Vector3 normal;

                // 普通の標準法線バージョンの面の種類
                public NormalType normalType;

                // マテリアル
                public MaterialType material;
                // 表示アルゴリズム処理優先度
                // 0:遠背景 1:近背景 2:エフェクト 3:プレイヤーと特殊な面（表示が被ると不都合がある） 4:HUD 5:パーティクル
                public int materialAlgoPriority;

                // 面を囲む球
                public BoundingSphere boundingSphere;
                // 面を囲む箱
                public BoundingBox boundingBox;

                // 親ブロックのポインタ
                public Block block;
            }

            /// <summary>
            /// 法線降順比較クラス
            /// </summary>
            public class NormalComparer : IComparer
            {
                /// <summary>
                /// Orders planes by the dot product of their normal with vec, largest first; with
                /// vec (0, 1, 0), a normal (0, 1, 0) scoring 1 sorts ahead of (1, 0, 0) scoring 0.
                /// </summary>
                public NormalComparer(Vector3 vec)
                {
                    this.vec = vec;
                }

                private Vector3 vec;

                int IComparer.Compare(Object x, Object y)
                {
                    // Both arguments are cast to Plane, so this comparer suits collections holding
                    // only Plane objects.
                    Plane p_this = (Plane)x;
                    Plane p_that = (Plane)y;

                    // 降順
                    float this_dot;
                    Vector3.Dot(ref vec, ref p_this.normal, out this_dot);
                    float that_dot;
                    Vector3.Dot(ref vec, ref p_that.normal, out that_dot);
                    // A smaller dot returns 1 to put x after y, giving descending order; equal
                    // dots return 0.
                    if (this_dot < that_dot)
                    {
                        return 1;
                    }
                    else if (this_dot > that_dot)
                    {
                        return -1;
                    }
                    return 0;;
                }
            }

            /// <summary>
            /// ブロック比較クラス
            /// </summary>
            public static int BlockComparer(Block a, Block b)
            {
                // Fits Comparison<Block> for List.Sort; string.Compare with no options compares by
                // the current culture.
                return string.Compare(a.name, b.name);
            }

            public Vector3[] pos;                   // 座標リスト
            public Plane[] plane;                   // 面のリスト
            public Block[] block;                   // ブロックのリスト
            public BoundingBox boundingBox;         // 囲む箱

            /// <summary>
            /// Assigns nothing, so pos, plane, block and boundingBox keep their default values
            /// until filled elsewhere.
            /// </summary>
            public FloorCollisionList() { }
        }

        /// <summary>
        /// 床描画エリアの定義
        /// </summary>
        public class DrawFloorArea
        {
            /// <summary>
            /// Private, so they change only through ChangeBegin, ChangeEnd and Reset; both start at
            /// 0.
            /// </summary>
            private int floorBeginM;
            private int floorEndM;
            public Vector3 offsetBegin;
            public Vector3 offsetEnd;
            public float sizeBegin;
            public float sizeEnd;

            /// <summary>
            /// Reset is the only way to move begin or end back, returning every field to zero.
            /// </summary>
            public void Reset()
            {
                floorBeginM = 0;
                floorEndM = 0;
                offsetBegin = Vector3.Zero;
                offsetEnd = Vector3.Zero;
                sizeBegin = 0.0f;
                sizeEnd = 0.0f;
            }

	        // 一番先頭の床の出現順を指定する
            public bool ChangeBegin(int begin)
            {
                // この変更で問題ないかチェック
                if (floorBeginM >= begin)
                    return false;

                // Only a strictly larger value is accepted: with floorBegin at 3, ChangeBegin(3)
                // or ChangeBegin(2) returns false and changes nothing, while ChangeBegin(5) stores
                // 5 and returns true.
                floorBeginM = begin;
                return true;
            }

            // 一番後尾の床の出現順を指定する
            public bool ChangeEnd(int end)
            {
                // この変更で問題ないかチェック
                if (floorEndM >= end)
                    return false;

                // Same forward-only rule for the end; begin and end are never checked against each
                // other.
                floorEndM = end;
                return true;
            }

            /// <summary>
            /// 一番先頭の床の出現順
            /// </summary>
            public int floorBegin
            {
                get { return floorBeginM; }
            }

            /// <summary>
            /// 一番後尾の床の出現順
            /// </summary>
            public int floorEnd
            {
                get { return floorEndM; }
            }
        }

        /// <summary>
        /// チェックポイント通過状況
        /// </summary>
        public class CheckPointState
        {
            // 通過しているかどうか
            public Character[] index;

            public CheckPointState(int num)
            {
                // One slot per checkpoint; every slot starts null until a Character is stored in
                // it.
                index = new Character[num];
            }
        }
    }
}
