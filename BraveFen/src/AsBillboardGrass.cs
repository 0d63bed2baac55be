/*
 * Draws many copies of one textured quad as wind-animated grass, using one instanced draw call per
 * effect pass. The constructor builds the quad and gives this object its own copy of the effect.
 * SetSize, SetLight, SetWind and Update write parameters into that copy. UpdateInstance uploads
 * the per-instance data and must run before Draw, because Draw binds instance.vbBindings. Draw
 * renders the grass twice, first as opaque and then blended, and then restores the device states.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace BraveFen {
    public class AsBillboardGrass {
        public float TimeScale { get; set; }
        public ObjectInstanceSimple instance;
        private Effect effect;
        private Texture2D texture;
        private VertexBuffer vertexBuffer;
        private VertexPositionNormalTexture[] vertices;
        private IndexBuffer indexBuffer;
        // コンストラクタ
        public AsBillboardGrass(string assetName, int capacity) {
            instance = new ObjectInstanceSimple(capacity);
            // Update multiplies game time by this value, so at 0.333 a game time of 9 seconds
            // gives a WindTime of about 3.
            TimeScale = 0.333f;
            // 板ポリゴンの頂点バッファを用意
            vertexBuffer = new VertexBuffer(BraveFen.game.GraphicsDevice, typeof(VertexPositionNormalTexture), 4, BufferUsage.None);
            // All four corners sit at the origin and differ only in texture coordinates; the size
            // is passed to the effect separately as BillboardWidth and BillboardHeight.
            vertices = new VertexPositionNormalTexture[] {
                new VertexPositionNormalTexture(Vector3.Zero, Vector3.Up, new Vector2(0, 0)),
                new VertexPositionNormalTexture(Vector3.Zero, Vector3.Up, new Vector2(1, 0)),
                new VertexPositionNormalTexture(Vector3.Zero, Vector3.Up, new Vector2(0, 1)),
                new VertexPositionNormalTexture(Vector3.Zero, Vector3.Up, new Vector2(1, 1))
            };
            vertexBuffer.SetData(vertices);

            // 板ポリゴンのインデックスバッファを用意
            indexBuffer = new IndexBuffer(BraveFen.game.GraphicsDevice, IndexElementSize.SixteenBits, 4, BufferUsage.None);
            // Drawn as a triangle strip, indices 0,1,2,3 form two triangles, (0,1,2) and (1,2,3),
            // which matches the primitive count of 2 in Draw.
            short[] indices = { 0, 1, 2, 3 };
            indexBuffer.SetData(indices);

            texture = BraveFen.game.Content.Load<Texture2D>(assetName);
            // Content loads are cached and shared, so the clone lets this grass set its own
            // texture, size and wind without changing other users of the same effect.
            effect = BraveFen.game.Content.Load<Effect>("Shader/BillboardGrass").Clone();
            effect.Parameters["Texture"].SetValue(texture);
            // Until SetSize is called, the size is the texture's size in pixels.
            effect.Parameters["BillboardWidth"].SetValue(texture.Width);
            effect.Parameters["BillboardHeight"].SetValue(texture.Height);

        }


        /// <summary>
        /// The normal is copied into all four vertices and uploaded again, so every instance is lit
        /// with this one normal.
        /// </summary>
        public void SetSize(float width, float height, Vector3 normal) {
            // 草のサイズを求める
            effect.Parameters["BillboardWidth"].SetValue(width);
            effect.Parameters["BillboardHeight"].SetValue(height);

            // 板ポリゴンの頂点法線を更新
            for (int i = 0; i < vertices.Length; i++)
                vertices[i].Normal = normal;

            vertexBuffer.SetData(vertices);
        }

        // シェーダのライト設定
        public void SetLight(Vector3 LightDirection, Vector3 LightColor, Vector3 AmbientColor) {
            effect.Parameters["LightDirection"].SetValue(LightDirection);
            effect.Parameters["LightColor"].SetValue(LightColor);
            effect.Parameters["AmbientColor"].SetValue(AmbientColor);
        }



        // シェーダの風設定
        public void SetWind(Vector3 WindDirection, float WindWaveSize, float WindRandomness, float WindSpeed, float WindAmount) {
            effect.Parameters["WindDirection"].SetValue(WindDirection);
            effect.Parameters["WindWaveSize"].SetValue(WindWaveSize);
            effect.Parameters["WindRandomness"].SetValue(WindRandomness);
            effect.Parameters["WindSpeed"].SetValue(WindSpeed);
            effect.Parameters["WindAmount"].SetValue(WindAmount);
        }

        /// <summary>
        /// Slot 0 holds the shared quad. Slot 1 holds the instance stream with a step rate of 1, so
        /// each quad drawn reads the next instance element. Call this again whenever the instance
        /// data changes.
        /// </summary>
        public void UpdateInstance() {
            //---GPUへの更新(強制更新)
            int dataNum = instance.SetData();

            // Vertexバッファーを設定
            instance.vbBindings[0] = new VertexBufferBinding(vertexBuffer);

            // Instance用の、バッファを設定
            instance.vbBindings[1] = new VertexBufferBinding(instance.instanceVB.VertexBuffer, dataNum, 1);
        }

        public void Update(GameTime gameTime) {
            float time = (float)gameTime.TotalGameTime.TotalSeconds * TimeScale;
            effect.Parameters["WindTime"].SetValue(time);
        }

        public void Draw(Matrix view, Matrix projection) {
            BraveFen.game.GraphicsDevice.Indices = indexBuffer;
            BraveFen.game.GraphicsDevice.SetVertexBuffers(instance.vbBindings);

            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);


            // The two passes differ in the sign of AlphaTestDirection, in the blend state, and in
            // whether depth is written; culling is off so the quad shows from both sides.
            effect.Parameters["AlphaTestDirection"].SetValue(1.0f);
            BraveFen.game.GraphicsDevice.BlendState = BlendState.Opaque;
            BraveFen.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            BraveFen.game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            BraveFen.game.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;


            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                pass.Apply();
                // Draws 2 triangles for each of instance.ObjectCount instances.
                BraveFen.game.GraphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleStrip, 0, 0, vertexBuffer.VertexCount, 0, 2, instance.ObjectCount);
            }
            effect.Parameters["AlphaTestDirection"].SetValue(-1.0f);
            BraveFen.game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            BraveFen.game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                pass.Apply();
                BraveFen.game.GraphicsDevice.DrawInstancedPrimitives(PrimitiveType.TriangleStrip, 0, 0, vertexBuffer.VertexCount, 0, 2, instance.ObjectCount);
            }
            // Puts back opaque blending, default depth, counter-clockwise culling and wrap
            // sampling for the draws that follow.
            BraveFen.game.GraphicsDevice.BlendState = BlendState.Opaque;
            BraveFen.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            BraveFen.game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            BraveFen.game.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

        }

    }
}
