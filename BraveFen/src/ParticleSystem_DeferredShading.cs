/*
 * Particle system variant that loads its shader from the deferred-shading folder. After the base
 * effect load it looks up four parameters by name, focal plane, hyperfocal distance, maximum blur
 * and light direction. The handles are kept in public fields so callers can set depth-of-field and
 * lighting values on the particle effect.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    public class ParticleSystem_DeferredShading : ParticleSystem
    {
        public EffectParameter effectFocalPlane;
        public EffectParameter effectHyperFocalDistance;
        public EffectParameter effectMaxBlurFactor;
        public EffectParameter effectLightDirection;

        public ParticleSystem_DeferredShading(String settingsName) : base(settingsName)
        {
        }

        protected override void LoadParticleEffect( String path )
        {
            base.LoadParticleEffect( path );

            // The lookup runs after the base load, on whatever particleEffect holds at that point.
            EffectParameterCollection parameters = particleEffect.Parameters;
            effectFocalPlane = parameters[ "FocalPlane" ];
            effectHyperFocalDistance = parameters[ "HyperFocalDistance" ];
            effectMaxBlurFactor = parameters[ "MaxBlurFactor" ];
            effectLightDirection = parameters[ "LightDirection" ];
        }

        protected override Effect CreateEffect()
        {
            // ContentManager hands out one cached instance per asset, so cloning gives this system
            // its own Effect whose parameter changes leave the cached copy untouched.
            return content.Load<Effect>( "Shader/DeferredShading/DS_ParticleEffect" ).Clone();
        }
    }
}
