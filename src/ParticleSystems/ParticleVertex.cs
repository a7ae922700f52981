/*
 * Defines the per-particle vertex sent to the GPU: position, velocity, a colour holding random
 * values, and a time, packed into 32 bytes, plus the element table that tells the vertex
 * declaration where each field sits.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.ParticleSystems
{
    /// <summary>
    /// Custom vertex structure for drawing particles.
    /// </summary>
    internal struct ParticleVertex
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        /// <summary>
        /// Gets the number of bytes used by the vertex structure.
        /// </summary>
        public const int SizeInBytes = 32;

        /// <summary>
        /// The offsets follow the field order: two 12-byte Vector3s at 0 and 12, a 4-byte Color at
        /// 24 and a 4-byte float at 28, ending at 32 to match SizeInBytes. Velocity travels in the
        /// Normal slot and Time in a TextureCoordinate slot, so the fields and this table must
        /// change together.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 28, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }
}
