/*
 * Builds a sphere mesh once into GPU vertex and index buffers and draws it with a BasicEffect
 * using the default lights. Vertices lie on a latitude-by-longitude grid and two triangles fill
 * each grid cell. Draw sets the matrices and colour on the shared effect for each call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Primitives3D
{
    /// <summary>
    /// A tessellated sphere drawn with a lit BasicEffect.
    /// </summary>
    public class SpherePrimitive
    {
        private readonly VertexBuffer vertexBuffer;
        private readonly IndexBuffer indexBuffer;
        private readonly BasicEffect effect;

        public SpherePrimitive(GraphicsDevice graphicsDevice, float diameter, int tessellation)
        {
            List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
            List<short> indices = new List<short>();
            // Latitude bands number tessellation and longitude segments twice that; 16-bit indices
            // limit the vertex count to 32767, which tessellation 127 stays within (128 × 255 =
            // 32640).
            int verticalSegments = tessellation, horizontalSegments = tessellation * 2;
            float radius = diameter / 2;

            for (int i = 0; i <= verticalSegments; i++)
            {
                // Runs from −π/2 at i = 0 to π/2 at the last row; tessellation 2 gives −90°, 0°
                // and 90°.
                float latitude = i * MathHelper.Pi / verticalSegments - MathHelper.PiOver2;
                // The j = horizontalSegments column repeats j = 0 to close the seam, so there are
                // (v + 1)(h + 1) vertices: 9 × 17 = 153 for tessellation 8.
                for (int j = 0; j <= horizontalSegments; j++)
                {
                    float longitude = j * MathHelper.TwoPi / horizontalSegments;
                    Vector3 normal = new Vector3((float)(Math.Cos(latitude) * Math.Cos(longitude)), (float)Math.Sin(latitude), (float)(Math.Cos(latitude) * Math.Sin(longitude)));
                    // On a sphere centred at the origin, the unit normal scaled by the radius is
                    // the position. Texture coordinates are all zero.
                    vertices.Add(new VertexPositionNormalTexture(normal * radius, normal, Vector2.Zero));
                }
            }
            int stride = horizontalSegments + 1;
            for (int i = 0; i < verticalSegments; i++)
            {
                for (int j = 0; j < horizontalSegments; j++)
                {
                    // Each cell between rows i and i + 1 gets two triangles; the cells touching a
                    // pole collapse, as all vertices of a pole row coincide.
                    indices.Add((short)(i * stride + j));
                    indices.Add((short)(i * stride + j + 1));
                    indices.Add((short)((i + 1) * stride + j));
                    indices.Add((short)(i * stride + j + 1));
                    indices.Add((short)((i + 1) * stride + j + 1));
                    indices.Add((short)((i + 1) * stride + j));
                }
            }

            vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture), vertices.Count, BufferUsage.None);
            vertexBuffer.SetData(vertices.ToArray());
            indexBuffer = new IndexBuffer(graphicsDevice, typeof(short), indices.Count, BufferUsage.None);
            indexBuffer.SetData(indices.ToArray());
            effect = new BasicEffect(graphicsDevice);
            effect.EnableDefaultLighting();
        }

        public void Draw(Matrix world, Matrix view, Matrix projection, Color color)
        {
            GraphicsDevice device = effect.GraphicsDevice;
            effect.World = world;
            effect.View = view;
            effect.Projection = projection;
            effect.DiffuseColor = color.ToVector3();
            // Alpha is taken from the colour, but this method sets no blend state.
            effect.Alpha = color.A / 255f;
            device.SetVertexBuffer(vertexBuffer);
            device.Indices = indexBuffer;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Six indices per cell give two triangles: 8 × 16 × 2 = 256 for tessellation 8.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer.IndexCount / 3);
            }
        }
    }
}
