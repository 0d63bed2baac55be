/*
 * Keeps a fixed pool of particle quads on the GPU. The constructor loads the settings, builds the
 * corners and indices once and gives the effect its constant parameters. AddParticle fills the
 * slot at firstFree. Update advances currentTime and retires old slots from firstActive. Draw
 * uploads the whole array only after a change, sets the per-frame parameters and draws the ring.
 * The same currentTime is stamped into vertices and sent to the effect, so ages agree, and Draw
 * uses whatever matrices SetCamera last stored.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace BraveFen
{
    /// <summary>
    /// GPU particles. Each particle is four ParticleVertex corners written once when it is added;
    /// the effect moves, turns, sizes and fades it by its age (CurrentTime - Time). The live
    /// particles are the ring of slots from firstActive up to firstFree; they retire after
    /// Duration seconds, and AddParticle drops new ones while the ring is full.
    /// </summary>
    public abstract class ParticleSystem
    {
        /// <summary>
        /// One static generator is shared by every particle system.
        /// </summary>
        static Random random = new Random();

        ParticleSettings settings;
        protected ContentManager content;
        protected Effect particleEffect;
        EffectParameter effectViewParameter;
        EffectParameter effectProjectionParameter;
        EffectParameter effectViewportScaleParameter;
        EffectParameter effectTimeParameter;

        ParticleVertex[] particles;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        int firstActive;
        int firstFree;
        bool particlesChanged;
        // Seconds of unpaused Update since the system was made.
        float currentTime;
        Matrix view;
        Matrix projection;

        // While true, Update does not advance time, so particles hold still.
        public bool Pause;

        /// <summary>
        /// Added to every particle when drawn. A particle is stored relative to the offset at the
        /// time it was added, so changing the offset moves all live particles with it.
        /// </summary>
        public Vector3 PositionOffset { get; set; }

        protected ParticleSystem(string settingsName)
        {
            content = BraveFen.game.Content;
            settings = content.Load<ParticleSettings>(settingsName);

            // Slot i owns vertices 4i to 4i+3; only their corners are set here, and AddParticle
            // fills the rest.
            particles = new ParticleVertex[settings.MaxParticles * 4];
            int[] indices = new int[settings.MaxParticles * 6];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                particles[i * 4 + 0].Corner = new Short2(-1, -1);
                particles[i * 4 + 1].Corner = new Short2(1, -1);
                particles[i * 4 + 2].Corner = new Short2(1, 1);
                particles[i * 4 + 3].Corner = new Short2(-1, 1);

                // Two triangles, (0,1,2) and (0,2,3), share a diagonal; slot i's indices start at
                // 6i, which Draw uses as its start index.
                indices[i * 6 + 0] = i * 4 + 0;
                indices[i * 6 + 1] = i * 4 + 1;
                indices[i * 6 + 2] = i * 4 + 2;
                indices[i * 6 + 3] = i * 4 + 0;
                indices[i * 6 + 4] = i * 4 + 2;
                indices[i * 6 + 5] = i * 4 + 3;
            }

            GraphicsDevice device = BraveFen.game.GraphicsDevice;
            vertexBuffer = new DynamicVertexBuffer(device, ParticleVertex.VertexDeclaration, particles.Length, BufferUsage.WriteOnly);
            // 32-bit indices allow vertex numbers above 65535, which happens once MaxParticles
            // passes 16384.
            indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            // This virtual call runs from the base constructor, so an override or CreateEffect
            // runs before the derived constructor's body.
            LoadParticleEffect(settings.TextureName);
        }

        /// <summary>
        /// Makes the effect through CreateEffect and gives it the settings and the texture at path.
        /// </summary>
        protected virtual void LoadParticleEffect(String path)
        {
            particleEffect = CreateEffect();

            EffectParameterCollection parameters = particleEffect.Parameters;
            // These four handles are kept because Draw sets them every frame; the rest are set
            // once, since the settings do not change.
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            parameters["Duration"].SetValue(settings.Duration);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["Gravity"].SetValue(settings.Gravity);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
            // Each min/max pair is packed as X = min, Y = max.
            parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
            parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
            parameters["Texture"].SetValue(content.Load<Texture2D>(path));
        }

        protected abstract Effect CreateEffect();

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // One slot always stays empty, so a full ring differs from an empty one. With
            // MaxParticles 100, firstFree 99 gives nextFree 0; if firstActive is 0, the particle
            // is dropped, so at most 99 are live.
            int nextFree = (firstFree + 1) % settings.MaxParticles;
            if (nextFree == firstActive)
            {
                return;
            }

            // 発生元の速度に、ランダムな水平・垂直の速度を加える
            velocity *= settings.EmitterVelocitySensitivity;
            // Speed and angle are uniform, and the angle turns around the Y axis, so this part
            // lies in the XZ plane.
            float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            // Four random bytes the effect uses per particle (lifetime, rotation, size, colour).
            Color randomValues = new Color((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));

            for (int i = 0; i < 4; i++)
            {
                // The offset is removed here because Draw adds the current offset back through the
                // view matrix.
                particles[firstFree * 4 + i].Position = position - PositionOffset;
                particles[firstFree * 4 + i].Velocity = velocity;
                particles[firstFree * 4 + i].Random = randomValues;
                // Age is later currentTime minus this stamp.
                particles[firstFree * 4 + i].Time = currentTime;
            }

            firstFree = nextFree;
            // Makes the next Draw upload the whole array again.
            particlesChanged = true;
        }

        /// <summary>
        /// Once the ring is full, the remaining calls are each dropped.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity, int count)
        {
            for (int i = 0; i < count; i++)
            {
                AddParticle(position, velocity);
            }
        }

        public void ClearParticle()
        {
            // Vertex data is left in place; with both indexes equal, Update and Draw treat the
            // ring as empty.
            firstActive = firstFree = 0;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        public void Update(GameTime gameTime)
        {
            if (!Pause)
            {
                // While paused, ages stop growing, so nothing is retired either.
                currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // 寿命を過ぎたものから外す
            while (firstActive != firstFree && currentTime - particles[firstActive * 4].Time > settings.Duration)
            {
                // Slots were filled in time order, so the loop stops at the first young one. With
                // Duration 2 and currentTime 5.5, a stamp of 3.4 gives age 2.1, which is retired.
                firstActive = (firstActive + 1) % settings.MaxParticles;
            }
        }

        public void Draw(GameTime gameTime)
        {
            if (firstActive == firstFree)
            {
                return;
            }

            GraphicsDevice device = BraveFen.game.GraphicsDevice;
            if (particlesChanged)
            {
                // Discard lets the whole array, inactive slots included, go into a fresh buffer
                // without waiting on earlier draws.
                vertexBuffer.SetData(particles, 0, particles.Length, SetDataOptions.Discard);
                particlesChanged = false;
            }

            effectViewParameter.SetValue(Matrix.CreateTranslation(PositionOffset) * view);
            effectProjectionParameter.SetValue(projection);
            // X is scaled by the aspect ratio: 16:9 gives 0.5 / 1.778 ≈ 0.281.
            effectViewportScaleParameter.SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
            effectTimeParameter.SetValue(currentTime);

            device.BlendState = settings.Additive ? BlendState.Additive : BlendState.NonPremultiplied;
            // Particles are tested against depth but do not write it.
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.SetVertexBuffer(vertexBuffer);
            device.Indices = indexBuffer;

            foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // The ring may wrap past the end of the buffer; then it is drawn in two pieces.
                if (firstActive < firstFree)
                {
                    // Indices are absolute vertex numbers, so the base vertex is 0. With
                    // firstActive 3 and firstFree 7, drawing starts at index 18 with 8 triangles.
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActive * 6, (firstFree - firstActive) * 2);
                }
                else
                {
                    // With MaxParticles 10, firstActive 8 and firstFree 3, this draws slots 8 and
                    // 9 (4 triangles from index 48), then slots 0 to 2 below.
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActive * 6, (settings.MaxParticles - firstActive) * 2);
                    // A firstFree of 0 means the ring ends exactly at the end of the buffer, so
                    // there is no second piece.
                    if (firstFree > 0)
                    {
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, firstFree * 2);
                    }
                }
            }

            // The blend and depth states set above are put back to Opaque and Default for later
            // drawing.
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
        }
    }
}
