/*
 * Describes a 36-byte particle vertex and its GPU layout: a two-short corner at offset 0, the
 * position at 4, the velocity at 16 tagged as a normal, a color at 28 and a time value at 32. The
 * shader must read Corner as POSITION0 and Position as POSITION1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using System;
using System.Linq;

namespace BraveFen
{
    public struct ParticleVertex
    {
        public Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        public const int SizeInBytes = 36;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0,  VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4,  VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(4 * 4,  VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(7 * 4,  VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(8 * 4,  VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
        );
    }
}
