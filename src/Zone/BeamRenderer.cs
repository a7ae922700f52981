/*
 * Draws a straight beam between two world points as a flat quad. A four-vertex unit strip is built
 * once and drawn with an effect named "beam". Draw builds a matrix that stretches the strip's unit
 * x axis onto the segment from start to end. It also computes a direction perpendicular to both
 * the beam and the view, takes it into screen space, and passes it to the effect with the width,
 * color and viewport aspect ratio. Dispose releases only the buffer and declaration, since the
 * effect comes from the asset store.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace TelnoVel.Lotus.Zone
{
    public class BeamRenderer : IDisposable
    {
        private VertexBuffer _vertexBuffer = null;
        private VertexDeclaration _vertexDecl = null;
        private Effect _effect = null;
        /// <summary>
        /// Effect parameters are looked up once by name here and only have values set in Draw.
        /// </summary>
        private EffectParameter _worldViewProjParam = null;
        private EffectParameter _aspectRatioParam = null;
        private EffectParameter _beamNormalScreenParam = null;
        private EffectParameter _beamWidthParam = null;
        private EffectParameter _beamColorParam = null;

        public BeamRenderer()
        {
            GraphicsDevice graphics = GameMain.Instance.GraphicsDevice;
            _effect = GameMain.Instance.Assets.GetEffect("beam");
            _worldViewProjParam = _effect.Parameters["worldViewProj"];
            _aspectRatioParam = _effect.Parameters["aspectRatio"];
            _beamNormalScreenParam = _effect.Parameters["beamNormalScreen"];
            _beamWidthParam = _effect.Parameters["beamWidth"];
            _beamColorParam = _effect.Parameters["beamColor"];

            // Vertices 0 and 2 share a position, as do 1 and 3, and differ only in texture v, so
            // the strip has no width as stored; only the effect can spread its two edges apart.
            VertexPositionTexture[] vertices = new VertexPositionTexture[4]; // Triangle strip representing a flat 2D quad
            vertices[0] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 0));
            vertices[1] = new VertexPositionTexture(new Vector3(1, 0, 0), new Vector2(1, 0));
            vertices[2] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 1));
            vertices[3] = new VertexPositionTexture(new Vector3(1, 0, 0), new Vector2(1, 1));
            _vertexBuffer = new VertexBuffer(graphics, typeof(VertexPositionTexture), vertices.Length, BufferUsage.WriteOnly);
            _vertexBuffer.SetData(vertices);
            _vertexDecl = new VertexDeclaration(graphics, VertexPositionTexture.VertexElements);
        }

        public void Dispose()
        {
            // Each field is nulled after disposal, so a second Dispose call does nothing.
            if (_vertexBuffer != null)
            {
                _vertexBuffer.Dispose();
                _vertexBuffer = null;
            }
            if (_vertexDecl != null)
            {
                _vertexDecl.Dispose();
                _vertexDecl = null;
            }
        }

        public void Draw(Vector3 start, Vector3 end, float width, Color color, Camera camera)
        {
            // The matrix below maps unit x onto end - start and translates by start, with zero y
            // and z rows; for start (1,0,0) and end (1,0,5), vertex x=1 lands at (1,0,5) and x=0
            // at (1,0,0).
            GraphicsDevice graphics = GameMain.Instance.GraphicsDevice;

            // Matrix to transform the quad from unit space (0=>1) to point from start to end
            Matrix zOrthoMatrix = new Matrix(
                end.X - start.X, end.Y - start.Y, end.Z - start.Z, 0,
                0, 0, 0, 0,
                0, 0, 0, 0,
                start.X, start.Y, start.Z, 1);

            // The normal to the quad, facing the screen
            Vector3 beamNormal = Vector3.Normalize(end - start);
            // The view direction runs from target to camera; its cross product with the beam
            // direction lies perpendicular to both before being taken into screen space.
            Vector3 viewNormal = Vector3.Normalize(camera.Position - camera.Target);
            Vector3 normalScreenSpace = Vector3.Cross(beamNormal, viewNormal);
            // The normal to the quad, facing the screen in screen space
            Vector3 beamNormalScreen = Vector3.TransformNormal(normalScreenSpace, camera.MatView * camera.MatProj);

            graphics.VertexDeclaration = _vertexDecl;
            // Binds the unit strip with the vertex stride, which the draw call relies on.
            graphics.Vertices[0].SetSource(_vertexBuffer, 0, VertexPositionTexture.SizeInBytes);

            // World, view and projection are multiplied in XNA's row-vector order, so the quad is
            // placed along the beam before the camera transforms apply.
            _worldViewProjParam.SetValue(zOrthoMatrix * camera.MatView * camera.MatProj);
            _aspectRatioParam.SetValue(graphics.Viewport.AspectRatio);
            _beamNormalScreenParam.SetValue(beamNormalScreen);
            _beamWidthParam.SetValue(width);
            _beamColorParam.SetValue(color.ToVector4());

            _effect.Begin();
            _effect.Techniques[0].Passes[0].Begin();
            // Two triangles drawn from the four strip vertices make up the quad.
            graphics.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            _effect.Techniques[0].Passes[0].End();
            _effect.End();
        }
    }
}
