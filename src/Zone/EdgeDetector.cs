/*
 * Renders a model once into an offscreen normal and depth image seen from directly above, then
 * runs an edge detection effect over that image into a second render target, which is returned and
 * owned by the caller. A depth buffer sized to the target is swapped in for the duration and the
 * previous one restored, and the intermediate target is disposed before returning.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Zone
{
public class EdgeDetector
{
	public static RenderTarget2D GenerateEdgeTexture(Model model, BoundingSphere bounds, int width, int height)
	{
		GraphicsDevice device = GameMain.Instance.GraphicsDevice;
		
		device.RenderState.AlphaBlendEnable = false;
		device.RenderState.AlphaTestEnable = false;
		device.RenderState.DepthBufferEnable = true;
		device.RenderState.DepthBufferWriteEnable = true;
		
		DepthStencilBuffer newDepthBuffer = new DepthStencilBuffer(device, width, height, device.DepthStencilBuffer.Format);
		DepthStencilBuffer oldDepthBuffer = device.DepthStencilBuffer;
		device.DepthStencilBuffer = newDepthBuffer;

	    // The 2.5% margin keeps the model inside the square view: radius 10 gives ext 10.25, a
	    // 20.5 unit square, and a depth range of -10.25 to 10.25 around the centred model.
	    float ext = bounds.Radius * 1.025f;
		Matrix meshCenterMatrix	    = Matrix.CreateTranslation(-bounds.Center);
		// The camera sits at +Y looking at the origin with +X as up, and each mesh is first
		// translated by -bounds.Center so the sphere centre lands at the origin.
		Matrix worldViewMatrix	    = Matrix.CreateLookAt(Vector3.UnitY, Vector3.Zero, Vector3.UnitX);
		Matrix projectionMatrix	    = Matrix.CreateOrthographic(ext * 2, ext * 2, -ext, ext);

		Effect normalDepthEffect = GameMain.Instance.Assets.GetEffect("normaldepth");
		
		RenderTarget2D normalDepthTarget = new RenderTarget2D(device, width, height, 1, SurfaceFormat.Color);
		device.SetRenderTarget(0, normalDepthTarget);
		device.Clear(Color.TransparentBlack);
		
	    Matrix[] boneTransforms = new Matrix[model.Bones.Count];
	    model.CopyAbsoluteBoneTransformsTo(boneTransforms);
	    
        foreach (ModelMesh mesh in model.Meshes)
        {
            // Meshes named with a leading underscore are skipped, so they add nothing to the
            // normal image and produce no edges.
            if (mesh.Name.StartsWith("_"))
                continue;
            
        	Matrix world = boneTransforms[mesh.ParentBone.Index] * meshCenterMatrix;

            normalDepthEffect.Parameters["WorldViewProj"].SetValue(world * worldViewMatrix * projectionMatrix);
            normalDepthEffect.Parameters["World"].SetValue(world);
        
            normalDepthEffect.Begin();
            normalDepthEffect.Techniques[0].Passes[0].Begin();
        
            foreach (ModelMeshPart part in mesh.MeshParts)
            {
                device.VertexDeclaration = part.VertexDeclaration;
                device.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                device.Indices = mesh.IndexBuffer;
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
            }
        
            normalDepthEffect.Techniques[0].Passes[0].End();
            normalDepthEffect.End();
	    }
		
		Effect edgeTextureEffect = GameMain.Instance.Assets.GetEffect("edge");
		
		RenderTarget2D edgeTextureTarget = new RenderTarget2D(device, width, height, 1, SurfaceFormat.Color);
		// Switching targets resolves normalDepthTarget, which is why its GetTexture can be read in
		// the pass below.
		device.SetRenderTarget(0, edgeTextureTarget);
		device.Clear(Color.TransparentBlack);
		
		SpriteBatch spriteBatch = GameMain.Instance.SpriteBatch;
		// Immediate sort mode sends each Draw to the device at once, so the edge effect begun
		// after Begin is the one applied to the sprite.
		spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
		
		edgeTextureEffect.Parameters["ScreenResolution"].SetValue(new Vector2(width, height));
		edgeTextureEffect.Begin();
		edgeTextureEffect.CurrentTechnique.Passes[0].Begin();
		
		spriteBatch.Draw(normalDepthTarget.GetTexture(), Vector2.Zero, Color.White);
			
		edgeTextureEffect.CurrentTechnique.Passes[0].End();
		edgeTextureEffect.End();
		
		spriteBatch.End();
		
		device.SetRenderTarget(0, null);
		normalDepthTarget.Dispose();
		
		
		device.DepthStencilBuffer = oldDepthBuffer;
		newDepthBuffer.Dispose();
		
		return edgeTextureTarget;
	}
}

}
