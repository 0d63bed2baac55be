/*
 * Spawns particles at a steady rate along the path of a moving point. Each Update spreads
 * particles evenly over the time since the last call. Positions are interpolated between the old
 * and new point, and all particles in one call get the same velocity. Leftover time carries
 * between calls so the spacing stays constant across frames.
 */
using System;
using Microsoft.Xna.Framework;

namespace BraveFen
{
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;
        float timeBetweenParticles;
        Vector3 previousPosition;
        float timeLeftOver;

        /// <summary>
        /// Constructs a new particle emitter object.
        /// </summary>
        public ParticleEmitter(ParticleSystem particleSystem,
                               float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            // A rate of zero makes the interval infinite, so no particle is ever emitted.
            this.timeBetweenParticles = 1 / particlesPerSecond;
            this.previousPosition = initialPosition;
        }

        /// <summary>
        /// Updates the emitter, creating the appropriate number of particles,
        /// in the appropriate positions, given how much time has passed since
        /// the last update.
        /// </summary>
        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
                throw new ArgumentNullException("gameTime");

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A zero-length frame is skipped to avoid dividing by dt, but the position is still
            // recorded.
            if (dt > 0)
            {
                Vector3 velocity = (newPosition - previousPosition) / dt;

                float timeToSpend = timeLeftOver + dt;
                // Starting at minus the leftover time places the first particle where the previous
                // frame's spacing left off. For example, at 0.1 s spacing with 0.08 s carried over
                // and dt 0.05, the first particle lands at 0.02 s, mu 0.4, and 0.03 s carries on.
                float currentTime = -timeLeftOver;

                // The strict comparison means time exactly equal to one interval waits for the
                // next call.
                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    float mu = currentTime / dt;

                    Vector3 position = Vector3.Lerp(previousPosition, newPosition, mu);

                    particleSystem.AddParticle(position, velocity);
                }

                timeLeftOver = timeToSpend;
            }

            previousPosition = newPosition;
        }
    }
}
