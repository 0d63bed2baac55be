using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BraveFen
{
    /// <summary>
    /// The look of one particle system, loaded as a content asset. Each new particle takes random
    /// values between the Min and Max pairs.
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName;
        public int MaxParticles;
        // Lifetime in seconds; DurationRandomness shortens it by up to that fraction per particle.
        public float Duration;
        public float DurationRandomness;
        // Share of the velocity passed to AddParticle that the particle keeps.
        public float EmitterVelocitySensitivity;
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;
        public Vector3 Gravity;
        // Velocity at the end of the lifetime, as a fraction of the start velocity.
        public float EndVelocity;
        public Color MinColor;
        public Color MaxColor;
        // Radians per second.
        public float MinRotateSpeed;
        public float MaxRotateSpeed;
        public float MinStartSize;
        public float MaxStartSize;
        public float MinEndSize;
        public float MaxEndSize;
        // true: added to what is behind; false: alpha blended.
        public bool Additive;
    }

    /// <summary>
    /// Reads ParticleSettings from an .xnb, field by field in declaration order.
    /// </summary>
    public class ParticleSettingsReader : ContentTypeReader<ParticleSettings>
    {
        protected override ParticleSettings Read(ContentReader input, ParticleSettings existingInstance)
        {
            ParticleSettings settings = new ParticleSettings();
            settings.TextureName = input.ReadString();
            settings.MaxParticles = input.ReadInt32();
            settings.Duration = input.ReadSingle();
            settings.DurationRandomness = input.ReadSingle();
            settings.EmitterVelocitySensitivity = input.ReadSingle();
            settings.MinHorizontalVelocity = input.ReadSingle();
            settings.MaxHorizontalVelocity = input.ReadSingle();
            settings.MinVerticalVelocity = input.ReadSingle();
            settings.MaxVerticalVelocity = input.ReadSingle();
            settings.Gravity = input.ReadVector3();
            settings.EndVelocity = input.ReadSingle();
            settings.MinColor = input.ReadColor();
            settings.MaxColor = input.ReadColor();
            settings.MinRotateSpeed = input.ReadSingle();
            settings.MaxRotateSpeed = input.ReadSingle();
            settings.MinStartSize = input.ReadSingle();
            settings.MaxStartSize = input.ReadSingle();
            settings.MinEndSize = input.ReadSingle();
            settings.MaxEndSize = input.ReadSingle();
            settings.Additive = input.ReadBoolean();
            return settings;
        }
    }
}
