/*
 * Builds a Map and its floor data. While InitFloorModel is unset, it loads the floor,
 * instance-object, pillar, guide, stopwatch and result models. It also turns each floor model's
 * material-tagged mesh parts into collision data: vertex positions, triangle planes classified by
 * normal direction, and per-mesh blocks linked to their neighbours. Enemy-spawn and effect markers
 * are read from mesh names at the same time. On every construction, a host or offline game either
 * generates the floor sequence from course random parameters or copies a course list, and a
 * networked host sends it with a fresh random seed while a client waits up to 30 seconds for that
 * packet. FloorListDataRefresh then places the floors, checkpoint states are sized from total
 * floor height, and time-attack or score-attack modes create render targets bound onto the
 * stopwatch or checkpoint-guide model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using BraveFen;

namespace Main.Game01
{
    /// <summary>
    /// Map
    /// </summary>
    public partial class Map
    {
        //--------------------------------------------------
        //
        //  Constructor
        //
        //--------------------------------------------------

        /// <summary>
        /// Map
        /// </summary>
        public Map(GameMain s)
        {
            // Allocated zero-filled, one slot per MaterialType; each collision plane built below
            // copies its materialAlgoPriority from the slot of its material, so the values read
            // there are whatever this array holds at that point.
            MaterialPriority = new int[(int)MaterialType.TypeMax];
            // Seven per-slot friction factors each, acceleration at 1.0 and slowdown at 0.92.
            MaterialAccelerationFriction = new float[] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f };
            MaterialSlowdownFriction = new float[] { 0.92f, 0.92f, 0.92f, 0.92f, 0.92f, 0.92f, 0.92f };

            // The owning GameMain; its networkSession, gameDataList, playerNum and packet
            // reader/writer drive the floor-list creation further down.
            screen = s;

            //床リソースの読み込み。たかだか一回の処理なのでスキップしても問題ない
            if (!InitFloorModel)
            {
                // The flag is raised before any loading, so the whole block below runs only while
                // it was false on entry.
                InitFloorModel = true;

                //------------床マテリアル-----------

                floorMaterial = new MapModel(new AsModel(Program.game.Content.Load<Model>("Game01/FloorMaterial")), null);

                //------------床の見た目モデル-----------

                floorTypeList = new MapModel[(int)FloorType.FloorMax];

                // Each floor model's asset name is the FloorType member name under Game01, so the
                // enum order fixes the index into floorTypeList and floorCollision.
                for (int i = 0; i < (int)FloorType.FloorMax; i++)
                {
                    string path = string.Format("Game01/{0}", (FloorType)i);
                    floorTypeList[i] = new MapModel(new AsModel(Program.game.Content.Load<Model>(path)), floorMaterial);
                }

                //------------床の見た目モデル：インスタンス-----------

                floorInstanceObjectList = new MapModel[(int)InstanceObjectType.Total];

                // Instance objects use the same naming rule with InstanceObjectType and share
                // floorMaterial with the floor models.
                for (int i = 0; i < (int)InstanceObjectType.Total; i++)
                {
                    string path = string.Format("Game01/{0}", (InstanceObjectType)i);
                    floorInstanceObjectList[i] = new MapModel(new AsModel(Program.game.Content.Load<Model>(path)), floorMaterial);
                    // Reserves InstanceObjectMax instance slots before the techniques are switched
                    // below, since the technique comes from the per-mesh effect data of this
                    // MapModel.
                    floorInstanceObjectList[i].CreateInstanceData(InstanceObjectMax);

                    for (int mesh = 0; mesh < floorInstanceObjectList[i].model.model.Meshes.Count; mesh++)
                    {
                        ModelMesh me = floorInstanceObjectList[i].model.model.Meshes[mesh];
                        for (int eff = 0; eff < me.Effects.Count; eff++)
                        {
                            // Every effect of every mesh is switched to the instancing technique
                            // stored at the same mesh and effect index in the MapModel's own mesh
                            // data.
                            me.Effects[eff].CurrentTechnique = floorInstanceObjectList[i].mesh[mesh].effect[eff].instanceQuaternionEffectTechnique;
                        }
                    }
                }

                //------------床の当たり判定------------

                floorCollision = new FloorCollisionList[floorTypeList.Length];

                // For each floor type, the passes run in a fixed order: count the collision
                // vertices and triangles, tag object types, read enemy markers, read effect
                // markers, fill vertices and planes, classify and filter planes, group planes into
                // per-mesh blocks, then size and link the blocks.
                for (int materialIndex = 0; materialIndex < floorTypeList.Length; materialIndex++)
                {
                    FloorCollisionList coll = new FloorCollisionList();

                    // One MaterialType array per mesh is appended in mesh order during the
                    // collision pass, so the list index equals the mesh index.
                    floorTypeList[materialIndex].modelMeshPartsMaterial = new List<MaterialType[]>(floorTypeList[materialIndex].model.model.Meshes.Count);

                    // 当たり判定用の頂点、平面数を取得
                    int vert = 0;
                    int plane = 0;
                    // Sizing pass: only parts whose Tag contains MaterialString count, the same
                    // filter the fill pass uses, so the arrays allocated after it are exactly
                    // filled.
                    for (int meshIndex = 0; meshIndex < floorTypeList[materialIndex].model.model.Meshes.Count; meshIndex++)
                    {
                        AsModel mod = floorTypeList[materialIndex].model;
                        ModelMesh mesh = floorTypeList[materialIndex].model.model.Meshes[meshIndex];
                        for (int partsIndex = 0; partsIndex < mesh.MeshParts.Count; partsIndex++)
                        {
                            ModelMeshPart parts = mesh.MeshParts[partsIndex];

                            string matName = (string)parts.Tag;

                            //プロトタイプなのでプレイヤーに関係ない所はスルー(Box:*系とか)
                            int matIndex = matName.IndexOf(MaterialString);
                            if (matIndex >= 0)
                            {
                                vert += parts.NumVertices;
                                // Adds three per triangle and is divided by three when allocating,
                                // so the plane array holds one entry per triangle.
                                plane += parts.PrimitiveCount * 3;
                            }
                        }
                    }

                    // For example, two tagged parts with 4 and 6 vertices and 2 and 4 triangles
                    // give 10 positions and 6 planes.
                    coll.pos = new Vector3[vert];
                    coll.plane = new FloorCollisionList.Plane[plane / 3];

                    //------------------------------------------------------
                    // オブジェクトの種類の設定
                    //------------------------------------------------------
                    for (int meshIndex = 0; meshIndex < floorTypeList[materialIndex].model.model.Meshes.Count; meshIndex++)
                    {
                        AsModel mod = floorTypeList[materialIndex].model;
                        ModelMesh mesh = floorTypeList[materialIndex].model.model.Meshes[meshIndex];

                        // Stays -1 when no bone name matches an ObjectType member.
                        floorTypeList[materialIndex].mesh[meshIndex].objectType = (ObjectType)(-1); // -1にすることで有効な値では無い物とする。

                        // Starts from the mesh name so that a mesh whose parent bone sits directly
                        // under #Root is matched by its own name.
                        string beforeName = mesh.Name;

                        // 親を辿った場合に#Rootがあるか
                        ModelBone now = mesh.ParentBone.Parent;
                        // Walks up the bone tree; beforeName ends as the name of the ancestor just
                        // below #Root. Every mesh needs a #Root ancestor, as this loop has no
                        // other exit.
                        while (true)
                        {
                            if (now.Name == "#Root")
                            {
                                break;
                            }
                            else
                            {
                                beforeName = now.Name;
                                now = now.Parent;
                            }
                        }

                        // 親の名前がObjectTypeと一致しているか調べる
                        for (int index = 0; index < (int)ObjectType.Total; index++)
                        {
                            // The match is an exact, case-sensitive comparison with the enum
                            // member name; the first match wins.
                            if (beforeName == ((ObjectType)index).ToString())
                            {
                                floorTypeList[materialIndex].mesh[meshIndex].objectType = (ObjectType)(index);
                                break;
                            }
                        }
                    }

                    // エネミー情報配置
                    for (int meshIndex = 0; meshIndex < floorTypeList[materialIndex].model.model.Meshes.Count; meshIndex++)
                    {
                        AsModel mod = floorTypeList[materialIndex].model;
                        ModelMesh mesh = floorTypeList[materialIndex].model.model.Meshes[meshIndex];

                        // A mesh whose name contains EnemyString becomes an enemy spawn marker and
                        // is hidden from drawing.
                        int nameStart = mesh.Name.IndexOf(EnemyString);
                        int enemytype = 0;
                        if (nameStart >= 0)
                        {
                            // エネミーの配置場所を保存しておく
                            MapModel.Mesh.EnemyBirth enemyBirth = new MapModel.Mesh.EnemyBirth();

                            // The text after EnemyString up to the first colon is the enemy type;
                            // for example EnemyString followed by 3:Right yields type 3 and a
                            // right dominant arm.
                            string enemytypestr = mesh.Name.Substring(nameStart + EnemyString.Length);
                            int enemybirthEnd = enemytypestr.IndexOf(":");
                            if (enemybirthEnd >= 0)
                            {
                                enemytypestr = enemytypestr.Remove(enemybirthEnd);
                            }

                            // A marker without a parsable integer stops loading with an exception.
                            if (int.TryParse(enemytypestr, out enemytype) == false)
                            {
                                throw new ArgumentNullException("敵名が無効");
                            }

                            // 敵の種類保存
                            enemyBirth.type = enemytype;

                            // 敵の利き腕保存
                            if (mesh.Name.IndexOf(AsAvatarModel.DominantArm.Right.ToString()) >= 0)
                            {
                                enemyBirth.dominantArm = AsAvatarModel.DominantArm.Right;
                            }
                            else if (mesh.Name.IndexOf(AsAvatarModel.DominantArm.Left.ToString()) >= 0)
                            {
                                enemyBirth.dominantArm = AsAvatarModel.DominantArm.Left;
                            }

                            // 敵の座標保存
                            enemyBirth.position = mesh.BoundingSphere.Center;

                            // Enemy markers are not drawn; only their position, type and arm are
                            // kept.
                            floorTypeList[materialIndex].mesh[meshIndex].dispDisable = true;
                            floorTypeList[materialIndex].mesh[meshIndex].enemyBirth = enemyBirth;
                        }
                    }

                    // エフェクト情報配置
                    for (int meshIndex = 0; meshIndex < floorTypeList[materialIndex].model.model.Meshes.Count; meshIndex++)
                    {
                        AsModel mod = floorTypeList[materialIndex].model;
                        ModelMesh mesh = floorTypeList[materialIndex].model.model.Meshes[meshIndex];

                        // Effect markers are parsed like enemy markers. This pass runs after the
                        // enemy pass, so for a mesh carrying both markers the visibility set here
                        // is the one kept.
                        int nameStart = mesh.Name.IndexOf(EffectString);
                        int effecttype = 0;
                        if (nameStart >= 0)
                        {
                            // エフェクトの配置場所を保存しておく
                            MapModel.Mesh.EffectData effectData = new MapModel.Mesh.EffectData();

                            string effecttypestr = mesh.Name.Substring(nameStart + EffectString.Length);
                            int dataEnd = effecttypestr.IndexOf(":");
                            if (dataEnd >= 0)
                            {
                                effecttypestr = effecttypestr.Remove(dataEnd);
                            }

                            if (int.TryParse(effecttypestr, out effecttype) == false)
                            {
                                throw new ArgumentNullException("エフェクト名が無効");
                            }

                            // エフェクトの種類保存
                            effectData.type = effecttype;

                            // エフェクトの利き腕保存
                            if (mesh.Name.IndexOf(AsAvatarModel.DominantArm.Right.ToString()) >= 0)
                            {
                                effectData.dominantArm = AsAvatarModel.DominantArm.Right;
                            }
                            else if (mesh.Name.IndexOf(AsAvatarModel.DominantArm.Left.ToString()) >= 0)
                            {
                                effectData.dominantArm = AsAvatarModel.DominantArm.Left;
                            }

                            // エフェクト表示するかどうか
                            if (mesh.Name.IndexOf("Disp") >= 0)
                            {
                                // An effect marker stays visible only when its name contains Disp;
                                // otherwise it is hidden like an enemy marker.
                                floorTypeList[materialIndex].mesh[meshIndex].dispDisable = false;
                            }
                            else
                            {
                                floorTypeList[materialIndex].mesh[meshIndex].dispDisable = true;
                            }
                            // エフェクトが出る範囲を示した予測円を保存
                            effectData.boundingSphere = mesh.BoundingSphere;
                            // The marker mesh's bounding sphere is kept as the area the effect
                            // covers.
                            floorTypeList[materialIndex].mesh[meshIndex].effectData = effectData;
                        }
                    }

                    //------------------------------------------------------
                    // 当たり判定の生成
                    //------------------------------------------------------
                    int vIndex = 0;
                    // Running write positions into coll.pos and coll.plane; they advance only for
                    // material-tagged parts, matching the sizing pass.
                    int pIndex = 0;
                    for (int meshIndex = 0; meshIndex < floorTypeList[materialIndex].model.model.Meshes.Count; meshIndex++)
                    {
                        AsModel mod = floorTypeList[materialIndex].model;
                        ModelMesh mesh = floorTypeList[materialIndex].model.model.Meshes[meshIndex];
                        // Shared by all parts of this mesh and regrown only when a larger index
                        // buffer is met.
                        short[] index = null;

                        Vector3[] find = new Vector3[3];

                        // Appended for every mesh, including ones with no tagged parts, so
                        // modelMeshPartsMaterial[meshIndex] always exists.
                        floorTypeList[materialIndex].modelMeshPartsMaterial.Add(new MaterialType[mesh.MeshParts.Count]);

                        for (int partsIndex = 0; partsIndex < mesh.MeshParts.Count; partsIndex++)
                        {
                            // mesh→mesh.partsと順次進んでいく処理を行う

                            ModelMeshPart parts = mesh.MeshParts[partsIndex];

                            string matName = (string)parts.Tag;

                            // プロトタイプなのでプレイヤーに関係ない所はスルー(Box:*系とか)
                            int matIndex = matName.IndexOf(MaterialString);
                            // Untagged parts get material -1 and add no vertices or planes.
                            if (matIndex < 0)
                            {
                                floorTypeList[materialIndex].modelMeshPartsMaterial[meshIndex][partsIndex] = (MaterialType)(-1);
                                // mesh名(Box等)に'Mat'が付いていない場合はチェック文をスキップする
                                continue;
                            }

                            MaterialType matType = (MaterialType)(-1);
                            // Scans every MaterialType from Mat_Normal up to TypeMax for an exact
                            // name match with the tag.
                            for (MaterialType t = MaterialType.Mat_Normal; t < MaterialType.TypeMax; t++)
                            {
                                if (matName == t.ToString())
                                {
                                    matType = t;
                                    break;
                                }
                            }
                            // A tag containing MaterialString that names no MaterialType member
                            // stops loading with an exception.
                            if ((int)matType < 0)
                            {
                                // mesh名に'Mat'があるのに、MaterialTypeに無い場合は例外をスローする
                                throw new ArgumentNullException("マテリアル名が無効");
                            }
                            floorTypeList[materialIndex].modelMeshPartsMaterial[meshIndex][partsIndex] = matType;

                            // The index buffer is read as 16-bit shorts.
                            if (index == null || index.Length < parts.IndexBuffer.IndexCount)
                            {
                                index = new short[parts.IndexBuffer.IndexCount];
                            }
                            // The whole buffer is read; StartIndex below selects this part's
                            // triangles within it.
                            parts.IndexBuffer.GetData(index);
                            Vector3[] vertexPositions = mod.GetVertexPositionList(parts);

                            // 頂点情報取得
                            for (int v = 0; v < parts.NumVertices; v++)
                            {
                                // Copies this part's positions, taken from VertexOffset onward, to
                                // the running vIndex. For example, with VertexOffset 10, four
                                // vertices and vIndex 6, positions 10 to 13 land in pos[6] to
                                // pos[9].
                                coll.pos[vIndex + v] = vertexPositions[parts.VertexOffset + v];
                            }

                            // 面情報取得
                            for (int p = 0; p < parts.PrimitiveCount; p++)
                            {
                                coll.plane[pIndex + p] = new FloorCollisionList.Plane();
                                coll.plane[pIndex + p].meshIndex = meshIndex;
                                coll.plane[pIndex + p].meshPartsIndex = partsIndex;
                                // Index values are relative to the part's first vertex, so adding
                                // vIndex points into coll.pos; with vIndex 6, an index of 2
                                // becomes face 8. face holds shorts, so a floor type's combined
                                // vertex count has to stay within the short range.
                                coll.plane[pIndex + p].face[0] = (short)(vIndex + index[parts.StartIndex + p * 3 + 0]);
                                coll.plane[pIndex + p].face[1] = (short)(vIndex + index[parts.StartIndex + p * 3 + 1]);
                                coll.plane[pIndex + p].face[2] = (short)(vIndex + index[parts.StartIndex + p * 3 + 2]);
                                coll.plane[pIndex + p].material = floorTypeList[materialIndex].modelMeshPartsMaterial[meshIndex][partsIndex];
                                // Each plane records its mesh, part and material so later code can
                                // trace a hit back to the model.
                                coll.plane[pIndex + p].materialAlgoPriority = MaterialPriority[(int)coll.plane[pIndex + p].material];
                            }

                            // A second loop over the same triangles, run after all their faces are
                            // set, computes each normal and a per-triangle sphere and box from its
                            // three corners.
                            for (int p = 0; p < parts.PrimitiveCount; p++)
                            {
                                //平面の法線ベクトル計算
                                AsCollision.PlaneNormal(ref coll.pos[coll.plane[pIndex + p].face[0]], ref coll.pos[coll.plane[pIndex + p].face[1]], ref coll.pos[coll.plane[pIndex + p].face[2]], out coll.plane[pIndex + p].normal);

                                //当たり判定用の球とAABBを生成
                                find[0] = coll.pos[coll.plane[pIndex + p].face[0]];
                                find[1] = coll.pos[coll.plane[pIndex + p].face[1]];
                                find[2] = coll.pos[coll.plane[pIndex + p].face[2]];
                                coll.plane[pIndex + p].boundingSphere = BoundingSphere.CreateFromPoints(find);
                                coll.plane[pIndex + p].boundingBox = BoundingBox.CreateFromPoints(find);
                            }
                            // Advances by the counts the sizing pass summed, so after the last
                            // tagged part both positions reach the array lengths.
                            vIndex += parts.NumVertices;
                            pIndex += parts.PrimitiveCount;
                        }
                    }

                    // 法線を基準にソート
                    Array.Sort(coll.plane, new FloorCollisionList.NormalComparer(Vector3.Up));

                    // 法線の向きで面を分類する
                    List<FloorCollisionList.Plane> planeList = new List<FloorCollisionList.Plane>(coll.plane.Length);
                    // After sorting with a normal comparer built from Vector3.Up, planes are
                    // classified. Some are dropped, the rest are kept in planeList, and the
                    // classification relies on exact zero dot products.
                    for (int planeIndex = 0; planeIndex < coll.plane.Length; planeIndex++)
                    {
                        // An exactly horizontal normal makes this a side wall.
                        if (Vector3.Dot(Vector3.Up, coll.plane[planeIndex].normal) == 0)
                        {
                            // 左右の壁
                            Vector3 normal = coll.pos[coll.plane[planeIndex].face[0]];
                            // The direction from the world origin to the plane's first vertex
                            // serves as the outward radial direction.
                            normal.Normalize();
                            float dot2 = Vector3.Dot(normal, coll.plane[planeIndex].normal);
                            // A wall whose normal points nearly along that radial direction (above
                            // 0.9) is dropped from the collision planes.
                            if (Math.Abs(dot2) > 0.9f)
                            {
                                //法線が上下に向いている可能性があるので飛ばす
                                continue;
                            }
                            Vector3 dot3 = Vector3.Cross(normal, coll.plane[planeIndex].normal);
                            // Side is taken from the cross product's Y. For example, radial
                            // (1,0,0) with normal (0,0,1) gives Y -1, which is Left, while normal
                            // (0,0,-1) gives Y +1, which is Right.
                            if (dot3.Y > 0)
                            {
                                coll.plane[planeIndex].normalType = FloorCollisionList.Plane.NormalType.Right;
                            }
                            else
                            {
                                coll.plane[planeIndex].normalType = FloorCollisionList.Plane.NormalType.Left;
                            }
                        }
                        else if (Vector3.Dot(Vector3.Right, coll.plane[planeIndex].normal) == 0)
                        {
                            // 床、天井
                            float dot2 = Vector3.Dot(Vector3.Up, coll.plane[planeIndex].normal);
                            // A normal with zero X is a floor or ceiling only when its Up
                            // component is at least 0.99 in size; for example, (0,0.6,0.8) is
                            // dropped.
                            if (Math.Abs(dot2) < 0.99f)
                            {
                                //法線が左右に向いている可能性があるので飛ばす
                                continue;
                            }
                            // A positive Up component marks a floor (Up) and a negative one a
                            // ceiling (Down).
                            if (dot2 > 0)
                            {
                                coll.plane[planeIndex].normalType = FloorCollisionList.Plane.NormalType.Up;
                            }
                            else
                            {
                                coll.plane[planeIndex].normalType = FloorCollisionList.Plane.NormalType.Down;
                            }
                        }
                        // Planes whose normal has neither a zero Y nor a zero X, such as
                        // (0.6,0.8,0), are kept with their default normalType.
                        planeList.Add(coll.plane[planeIndex]);
                    }
                    // Dropped planes leave their vertices in coll.pos, and the whole-floor box
                    // built next still spans every position.
                    coll.plane = planeList.ToArray();

                    //当たり判定用のAABBを生成
                    coll.boundingBox = BoundingBox.CreateFromPoints(coll.pos);

                    //------------------------------------------------------
                    // ブロックの生成
                    //------------------------------------------------------
                    List<FloorCollisionList.Block> bList = new List<FloorCollisionList.Block>(floorTypeList[materialIndex].model.model.Meshes.Count);
                    // Groups the kept planes into one Block per mesh name, using the mesh each
                    // plane came from.
                    for (int planeIndex = 0; planeIndex < coll.plane.Length; planeIndex++)
                    {
                        AsModel mod = floorTypeList[materialIndex].model;
                        ModelMesh mesh = floorTypeList[materialIndex].model.model.Meshes[coll.plane[planeIndex].meshIndex];

                        FloorCollisionList.Block temp = null;
                        foreach (FloorCollisionList.Block b in bList)
                        {
                            if (b.name == mesh.Name)
                            {
                                temp = b;
                                break;
                            }
                        }
                        if (temp == null)
                        {
                            // The list capacity counts every triangle of the mesh, including
                            // untagged parts and dropped planes.
                            int primitiveCount = 0;
                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                primitiveCount += part.PrimitiveCount;
                            }
                            temp = new FloorCollisionList.Block(mesh.Name, primitiveCount);
                            bList.Add(temp);
                        }
                        coll.plane[planeIndex].block = temp;
                        // The plane gets its block before it is added to the block's list.
                        temp.plane.Add(coll.plane[planeIndex]);
                    }

                    // Meshes that contributed no kept planes still get an empty block, so block
                    // counts can match mesh counts.
                    if (bList.Count != floorTypeList[materialIndex].model.model.Meshes.Count)
                    {
                        // メッシュ名にFace*～が付いていなくてポリゴンのないメッシュの対応
                        foreach (ModelMesh mesh in floorTypeList[materialIndex].model.model.Meshes)
                        {
                            bool find = false;
                            foreach (FloorCollisionList.Block block in bList)
                            {
                                if (mesh.Name == block.name)
                                {
                                    find = true;
                                    break;
                                }
                            }
                            if (!find)
                            {
                                bList.Add(new FloorCollisionList.Block(mesh.Name, 0));
                            }
                        }
                    }

                    // Reorders blocks to follow mesh order, so coll.block[i] is the block of mesh
                    // i, and stores that position as the block's index.
                    coll.block = new FloorCollisionList.Block[bList.Count];
                    for (int index = 0; index < bList.Count; index++)
                    {
                        foreach (FloorCollisionList.Block b in bList)
                        {
                            if (floorTypeList[materialIndex].model.model.Meshes[index].Name == b.name)
                            {
                                coll.block[index] = b;
                                coll.block[index].index = index;
                                break;
                            }
                        }
                    }

                    //------------------------------------------------------
                    // ブロック内の当たり判定の生成
                    //------------------------------------------------------

                    //当たり判定用の球とAABBを生成
                    foreach (FloorCollisionList.Block b in coll.block)
                    {
                        // Blocks with no planes keep their default sphere and box.
                        if (b.plane.Count > 0)
                        {
                            Vector3 min = new Vector3(float.MaxValue);
                            Vector3 max = new Vector3(float.MinValue);
                            foreach (FloorCollisionList.Plane p in b.plane)
                            {
                                for (int f = 0; f < p.face.Length; f++)
                                {
                                    min.X = Math.Min(min.X, coll.pos[p.face[f]].X);
                                    min.Y = Math.Min(min.Y, coll.pos[p.face[f]].Y);
                                    min.Z = Math.Min(min.Z, coll.pos[p.face[f]].Z);
                                    max.X = Math.Max(max.X, coll.pos[p.face[f]].X);
                                    max.Y = Math.Max(max.Y, coll.pos[p.face[f]].Y);
                                    max.Z = Math.Max(max.Z, coll.pos[p.face[f]].Z);
                                }
                            }
                            // The sphere surrounds the box: for min (0,0,0) and max (2,2,2), the
                            // center is (1,1,1) and the radius is about 1.732.
                            Vector3 radius = (max - min) / 2;
                            b.boundingSphere.Center = min + radius;
                            b.boundingSphere.Radius = radius.Length();
                            b.boundingBox.Min = min;
                            b.boundingBox.Max = max;
                        }
                    }

                    //ブロック同士の関連付け
                    // 左右の繋がりを判定する
                    foreach (FloorCollisionList.Block myBlock in coll.block)
                    {
                        foreach (FloorCollisionList.Block youBlock in coll.block)
                        {
                            // Only blocks whose spheres intersect are linked. Each pair is visited
                            // in both orders, and a later match overwrites an earlier link of the
                            // same kind.
                            if (myBlock == youBlock || (myBlock.boundingSphere.Intersects(youBlock.boundingSphere) == false))
                            {
                                // 比較相手が自分か、まずはセンターから近い距離に所属しているかを検査
                                continue;
                            }

                            // 左右のリンク
                            if (Math.Abs(myBlock.boundingSphere.Center.Y - youBlock.boundingSphere.Center.Y) <= 0.0001f)
                            {
                                // 左右判定
                                Vector3 sub = myBlock.boundingSphere.Center;
                                // Blocks whose centers share a height within 0.0001 are side
                                // neighbours; Cross(Up, direction from origin to the center) gives
                                // the tangent direction around the vertical axis.
                                sub.Normalize();
                                sub = Vector3.Cross(Vector3.Up, sub);
                                Vector3 low = youBlock.boundingSphere.Center - myBlock.boundingSphere.Center;
                                float dot = Vector3.Dot(low, sub);
                                // For example, my center (1,0,0) gives the tangent (0,0,-1); a
                                // neighbour at (1,0,-1) has dot 1 and becomes the right block, and
                                // a dot of exactly 0 also counts as right.
                                if (dot >= 0.0f)
                                {
                                    myBlock.rightBlock = youBlock;
                                }
                                else
                                {
                                    myBlock.leftBlock = youBlock;
                                }
                            }
                            else if (Math.Abs(myBlock.boundingSphere.Center.X - youBlock.boundingSphere.Center.X) <= 0.0001f && Math.Abs(myBlock.boundingSphere.Center.Z - youBlock.boundingSphere.Center.Z) <= 0.0001f)
                            {
                                // 上下のリンク
                                if (myBlock.boundingSphere.Center.Y < youBlock.boundingSphere.Center.Y)
                                {
                                    // Blocks stacked on the same X and Z within 0.0001 link
                                    // vertically: the higher one is the up block and the other the
                                    // down block.
                                    myBlock.upBlock = youBlock;
                                }
                                else
                                {
                                    myBlock.downBlock = youBlock;
                                }
                            }
                        }
                    }

                    //書き終わったら保存
                    floorCollision[materialIndex] = coll;
                }

                // Shared pillar model with room for 50 instances, drawn through the
                // InstanceQuaternion technique looked up by name on each effect.
                pillar = new MapModel(new AsModel(Program.game.Content.Load<Model>("Game01/Pillar")), null);
                pillar.CreateInstanceData(50);
                foreach (ModelMesh mesh in pillar.model.model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques["InstanceQuaternion"];
                    }
                }

                // The start, goal, checkpoint and stopwatch guides follow the same pattern with 1,
                // 1, 6 and 1 instance slots.
                guidStart = new MapModel(new AsModel(Program.game.Content.Load<Model>("Game01/GuidStart")), null);
                guidStart.CreateInstanceData(1);
                foreach (ModelMesh mesh in guidStart.model.model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques["InstanceQuaternion"];
                    }
                }

                guidGoal = new MapModel(new AsModel(Program.game.Content.Load<Model>("Game01/GuidGoal")), null);
                guidGoal.CreateInstanceData(1);
                foreach (ModelMesh mesh in guidGoal.model.model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques["InstanceQuaternion"];
                    }
                }

                guidCheckPoint = new MapModel(new AsModel(Program.game.Content.Load<Model>("Game01/GuidCheckPoint")), null);
                guidCheckPoint.CreateInstanceData(6);
                foreach (ModelMesh mesh in guidCheckPoint.model.model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques["InstanceQuaternion"];
                    }
                }

                stopWatch = new MapModel(new AsModel(Program.game.Content.Load<Model>("Game01/StopWatch")), null);
                stopWatch.CreateInstanceData(1);
                foreach (ModelMesh mesh in stopWatch.model.model.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques["InstanceQuaternion"];
                    }
                }

                // Result-screen models are placed at height 0.
                resultBg = new AsModel(Program.game.Content.Load<Model>("Game01/ResultBg"));
                resultBg.pos.Y = 0.0f;

                resultFloor = new AsModel(Program.game.Content.Load<Model>("Game01/ResultFloor"));
                resultFloor.pos.Y = 0.0f;
            }

            //床情報の初期化
            drawFrontArea = new Map.DrawFloorArea();

            //床の光計算のスライスを作成
            pointLightShader = new AsPointLight();

            //------------床の作成-----------
            if (screen.networkSession == null || screen.networkSession.IsHost)
            {
                // Offline play or the session host builds the floor list; any other session member
                // takes the else branch and receives it.
                if (screen.gameDataList.course.type == CourseType.RandomCreate)
                {
                    // 乱数で生成する場合

                    // スタート台を取得
                    floorList = new List<Floor>();
                    // The list always starts with the start floor and, in both building branches,
                    // ends with the goal floor.
                    floorList.Add(new Floor(FloorType.FloorStart));

                    // 床の生成パラメーターの元となる種類の項目
                    LinkedList<RadomCreateParamType> radomCreateParamTypeList = new LinkedList<RadomCreateParamType>();
                    // Holds every RadomCreateParamType so they can be tried in a fresh random
                    // order for each floor.
                    for (int index = 0; index < (int)RadomCreateParamType.TypeMax; index++)
                    {
                        radomCreateParamTypeList.AddLast((RadomCreateParamType)index);
                    }

                    // 床を取得
                    float totalFloorSize = 0.0f;
                    int floorIndex = floorList.Count;
                    while (true)
                    {
                        // 床の種類を決める
                        FloorType createFloorType = FloorType.Floor00_00;
                        // Ordering by a random double shuffles the parameter types each iteration,
                        // so no type is always tried first.
                        foreach (RadomCreateParamType radomType in radomCreateParamTypeList.OrderBy(randomType => Program.game.random.NextDouble()))
                        {
                            // randomParam acts as a percent chance: a value of 30 passes when
                            // Next(100) returns 0 to 29. The first type that passes and has
                            // candidate floors decides the floor.
                            if (
                                (int)radomType < (int)RadomCreateParamType.TypeMax &&
                                screen.gameDataList.course.randomParam[(int)radomType] > Program.game.random.Next(100)
                                )
                            {
                                FloorType[] list = RadomCreateParamData[(int)radomType];
                                if (list.Length > 0)
                                {
                                    // Picks one of that type's floors uniformly; if no type
                                    // passes, Floor00_00 is used.
                                    createFloorType = list[Program.game.random.Next(list.Length)];
                                    break;
                                }
                            }
                        }

                        float nowSize = FloorSize[(int)createFloorType];

                        // 底が無限に続いているわけじゃない為、落下する時間削減
                        if (totalFloorSize + nowSize > screen.gameDataList.course.floorCapacityLength)
                        {
                            // Stops before the floor that would push the summed size past the
                            // course's floorCapacityLength, so the total stays at or below it.
                            break;
                        }

                        // 床決定、床の横の向きを決定する
                        floorList.Add(new Floor(createFloorType, MathHelper.ToRadians((float)Program.game.random.NextDouble() * 360), screen.gameDataList.course.floorEditBaseSpeedMin + (float)((screen.gameDataList.course.floorEditBaseSpeedMax - screen.gameDataList.course.floorEditBaseSpeedMin) * Program.game.random.NextDouble())));
                        totalFloorSize += nowSize;
                        floorIndex++;
                    }

                    // 後片付け
                    floorCapacityLength = screen.gameDataList.course.floorCapacityLength;
                    floorList.Add(new Floor(FloorType.FloorGoal));
                    // Counts the start and goal floors too.
                    floorListEnd = floorList.Count;
                }
                else if (screen.gameDataList.course.type == CourseType.CourseListCreate || screen.gameDataList.course.type == CourseType.FixedListCreate)
                {
                    //　決められたリスト通りに作成する場合

                    // スタート台を取得
                    floorList = new List<Floor>();
                    floorList.Add(new Floor(FloorType.FloorStart));

                    // 床を取得
                    float totalFloorSize = 0.0f;
                    for (int floorIndex = 0; floorIndex < screen.gameDataList.course.floorList.Length; floorIndex++)
                    {
                        floorList.Add(new Floor((FloorType)screen.gameDataList.course.floorList[floorIndex].floorType, screen.gameDataList.course.floorList[floorIndex].editOffsetRotY, screen.gameDataList.course.floorList[floorIndex].editBaseSpeed));
                        // floorType indexes FloorSize directly; the total is rounded up for
                        // floorCapacityLength, so sizes 10.5 and 20 give 31.
                        totalFloorSize += FloorSize[screen.gameDataList.course.floorList[floorIndex].floorType];
                    }

                    // 後片付け
                    floorCapacityLength = (int)System.Math.Ceiling(totalFloorSize);
                    floorList.Add(new Floor(FloorType.FloorGoal));
                    floorListEnd = floorList.Count;
                }
                else
                {
                    // Any other course type stops construction.
                    throw new SystemException();
                }

                // ホストのみネットワークへ送信処理を行う
                if (screen.networkSession != null)
                {
                    // The host draws a new seed and reseeds both shared random generators, so
                    // after the client applies the same seed they produce the same sequence.
                    int seed = Program.game.random.Next();
                    Program.game.random = new Random(seed);
                    BraveFen.BraveFen.random = Program.game.random;

                    foreach (LocalNetworkGamer gamer in screen.networkSession.LocalGamers)
                    {
                        foreach (NetworkGamer remote in screen.networkSession.RemoteGamers)
                        {
                            if (!remote.IsDisposed)
                            {
                                // Packet layout: a type byte, the seed, the capacity, the floor
                                // count, then for each floor a type byte and two floats (rotation,
                                // speed), 9 bytes per floor.
                                screen.packetWriter.Write((byte)GameMain.PacketType.MapData);
                                screen.packetWriter.Write(seed);

                                screen.packetWriter.Write(floorCapacityLength);

                                screen.packetWriter.Write(floorList.Count);
                                foreach (Floor floor in floorList)
                                {
                                    screen.packetWriter.Write((byte)floor.type);
                                    screen.packetWriter.Write(floor.editOffsetRotY);
                                    screen.packetWriter.Write(floor.editBaseSpeed);
                                }

                                // A copy is sent reliably to each live remote gamer, once per
                                // local gamer.
                                gamer.SendData(screen.packetWriter, SendDataOptions.Reliable, remote);
                            }
                        }
                    }
                }
            }
            else
            {
                // Non-host path: polls the session until map data arrives, the session is
                // disposed, or 30 seconds pass.
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                bool find = false;
                do
                {
                    foreach (LocalNetworkGamer gamer in screen.networkSession.LocalGamers)
                    {
                        // Drains every queued packet; packets from non-hosts or of other types are
                        // read and discarded.
                        while (gamer.IsDataAvailable)
                        {
                            NetworkGamer remote;
                            gamer.ReceiveData(screen.packetReader, out remote);

                            if (remote.IsHost)
                            {
                                GameMain.PacketType type = (GameMain.PacketType)screen.packetReader.ReadByte();

                                if (type == GameMain.PacketType.MapData)
                                {
                                    try
                                    {
                                        // Applies the host's seed to both random generators before
                                        // anything else draws from them.
                                        int seed = screen.packetReader.ReadInt32();
                                        Program.game.random = new Random(seed);
                                        BraveFen.BraveFen.random = Program.game.random;

                                        floorCapacityLength = screen.packetReader.ReadInt32();

                                        int floorCount = screen.packetReader.ReadInt32();
                                        long remainBytes = screen.packetReader.Length - screen.packetReader.Position;
                                        // Rejects counts that could not fit in the remaining bytes
                                        // at 9 bytes per floor; for example, 90 bytes left allow
                                        // at most 10 floors.
                                        if (floorCount < 0 || floorCount > remainBytes / (sizeof(byte) + sizeof(float) * 2))
                                        {
                                            throw new InvalidOperationException();
                                        }

                                        List<Floor> receiveList = new List<Floor>(floorCount);
                                        for (int index = 0; index < floorCount; index++)
                                        {
                                            byte floorType = screen.packetReader.ReadByte();
                                            // An out-of-range floor type throws, and the catch
                                            // below drops the whole packet.
                                            if (floorType >= (int)FloorType.FloorMax)
                                            {
                                                throw new InvalidOperationException();
                                            }
                                            receiveList.Add(new Floor((FloorType)floorType, screen.packetReader.ReadSingle(), screen.packetReader.ReadSingle()));
                                        }
                                        // The received list replaces floorList only after every
                                        // entry has been read; it already includes the host's
                                        // start and goal floors.
                                        floorList = receiveList;

                                        find = true;
                                    }
                                    catch
                                    {
                                        // なんか読みこめないパケットが来た場合スルー
                                    }
                                }
                            }
                        }
                    }
                    // On disposal or timeout, the map continues with an empty floor list.
                    if (screen.networkSession.IsDisposed || sw.Elapsed > TimeSpan.FromSeconds(30))
                    {
                        floorList = new List<Floor>();
                        find = true;
                    }
                    if (!find)
                    {
                        // Waits the millisecond component of one target frame, then updates the
                        // session so new packets can arrive.
                        System.Threading.Thread.Sleep(Program.game.TargetElapsedTime.Milliseconds);
                        screen.networkSession.Update();
                    }
                } while (!find);
            }

            //床の座標決定
            FloorListDataRefresh();

            //チェックポイント情報の初期化
            {
                float floorHeight = 0;
                for (int index = 0; index < floorList.Count; index++)
                {
                    floorHeight += FloorSize[(int)floorList[index].type];
                }
                // One checkpoint per whole FloorCheckPointSepalate of summed floor height, start
                // and goal included; for example, a height of 250 with a spacing of 50 gives 5,
                // and an empty list gives none.
                int checkPoint = (int)(floorHeight / FloorCheckPointSepalate);
                checkPointState = new CheckPointState[checkPoint];
                for (int index = 0; index < checkPoint; index++)
                {
                    checkPointState[index] = new CheckPointState(screen.playerNum);
                }
                // Each checkpoint state and the goal state are sized by the player count.
                goalPointState = new CheckPointState(screen.playerNum);
            }

            // タイムアタックの場合にタイム表示用のRenderTargetを作成、TimeAttackのMaterialの書き換え
            if (Program.game.runData.gameMode == RunData.GameMode.TimeAttack)
            {
                // 256 wide and 128 high; colour and normal targets are drawn together through the
                // bindings.
                timeRT = new RenderTarget2D(Program.game.GraphicsDevice, 256, 128, false, SurfaceFormat.Color, DepthFormat.None);
                time_normRT = new RenderTarget2D(Program.game.GraphicsDevice, 256, 128, false, SurfaceFormat.NormalizedByte4, DepthFormat.None);
                // Both targets are bound together so one pass can write colour and normal data.
                renderTimeBindings = new RenderTargetBinding[2];
                renderTimeBindings[0] = new RenderTargetBinding(timeRT);
                renderTimeBindings[1] = new RenderTargetBinding(time_normRT);

                // Cloned so its parameters are separate from the effect instance that Content.Load
                // caches and shares.
                renderTimeEffect = Program.game.Content.Load<Effect>("Shader/StopWatchTime").Clone();

                timeTexture = new Texture2D[10];
                timeNormTexture = new Texture2D[10];
                // Ten digit textures, 0 to 9, each with a normal map, plus two separator textures
                // loaded below.
                for (int i = 0; i < 10; i++)
                {
                    timeTexture[i] = Program.game.Content.Load<Texture2D>(string.Format("Game01/time/time{0}",i));
                    timeNormTexture[i] = Program.game.Content.Load<Texture2D>(string.Format("Game01/time/time{0}_norm",i));
                }
                timeSepalateTexture = Program.game.Content.Load<Texture2D>("Game01/time/times");
                timeSepalateNormTexture = Program.game.Content.Load<Texture2D>("Game01/time/times_norm");
                timeSepalate2Texture = Program.game.Content.Load<Texture2D>("Game01/time/times2");
                timeSepalate2NormTexture = Program.game.Content.Load<Texture2D>("Game01/time/times2_norm");

                foreach (ModelMesh mesh in stopWatch.model.model.Meshes)
                {
                    for (int index = 0; index < mesh.MeshParts.Count; index++)
                    {
                        ModelMeshPart parts = mesh.MeshParts[index];

                        string matName = (string)parts.Tag;

                        // Only stopwatch parts tagged Time show the render targets as their
                        // texture and normal map.
                        if (matName == "Time")
                        {
                            parts.Effect.Parameters["Texture"].SetValue(timeRT);
                            parts.Effect.Parameters["NormalMap"].SetValue(time_normRT);
                        }
                    }
                }
            }
            else
            {
                // Other modes leave these targets null.
                timeRT = null;
                time_normRT = null;
                renderTimeBindings = null;
            }

            // スコアアタックの場合は残数表示用のRenderTargetを作成、ScoreAttackのMaterialの書き換え
            if (Program.game.runData.gameMode == RunData.GameMode.ScoreAttack)
            {
                // Score attack builds the same pair of targets for the remaining-count display.
                remainingRT = new RenderTarget2D(Program.game.GraphicsDevice, 256, 128, false, SurfaceFormat.Color, DepthFormat.None);
                remaining_normRT = new RenderTarget2D(Program.game.GraphicsDevice, 256, 128, false, SurfaceFormat.NormalizedByte4, DepthFormat.None);
                renderRemainingBindings = new RenderTargetBinding[2];
                renderRemainingBindings[0] = new RenderTargetBinding(remainingRT);
                renderRemainingBindings[1] = new RenderTargetBinding(remaining_normRT);

                // Uses its own clone of the same StopWatchTime shader.
                renderRemainingEffect = Program.game.Content.Load<Effect>("Shader/StopWatchTime").Clone();

                remainingTexture = new Texture2D[10];
                remainingNormTexture = new Texture2D[10];
                for (int i = 0; i < 10; i++)
                {
                    remainingTexture[i] = Program.game.Content.Load<Texture2D>(string.Format("Game01/Remaining/Remaining{0}", i));
                    remainingNormTexture[i] = Program.game.Content.Load<Texture2D>(string.Format("Game01/Remaining/Remaining{0}_norm", i));
                }
                remainingSepalateTexture = Program.game.Content.Load<Texture2D>("Game01/Remaining/RemainingS");
                remainingSepalateNormTexture = Program.game.Content.Load<Texture2D>("Game01/Remaining/RemainingS_norm");

                foreach (ModelMesh mesh in guidCheckPoint.model.model.Meshes)
                {
                    for (int index = 0; index < mesh.MeshParts.Count; index++)
                    {
                        ModelMeshPart parts = mesh.MeshParts[index];

                        string matName = (string)parts.Tag;

                        // Only checkpoint-guide parts tagged Remaining show these targets.
                        if (matName == "Remaining")
                        {
                            parts.Effect.Parameters["Texture"].SetValue(remainingRT);
                            parts.Effect.Parameters["NormalMap"].SetValue(remaining_normRT);
                        }
                    }
                }
            }
            else
            {
                // Outside score attack, the remaining-count targets are null.
                remainingRT = null;
                remaining_normRT = null;
                renderRemainingBindings = null;
            }
        }
    }
}
