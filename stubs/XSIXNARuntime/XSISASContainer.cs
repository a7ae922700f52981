// Stand-in for the XSI model runtime's SAS container (XSIXNARuntime): holds the lights, camera and
// matrices that EntityRenderer pushes into the model effects, and binds them to effect parameters.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XSIXNARuntime
{
    public class XSISASDirectionalLight
    {
        public Vector4 Direction;
        public Vector4 Color;
    }

    public class XSISASAmbientLight
    {
        public Vector4 Color;
    }

    public class XSISASCamera
    {
        public Vector4 Position;
    }

    public class XSISASContainer
    {
        public List<XSISASDirectionalLight> DirectionalLights = new List<XSISASDirectionalLight>();
        public List<XSISASAmbientLight> AmbientLights = new List<XSISASAmbientLight>();
        public XSISASCamera Camera = new XSISASCamera();
        public Matrix Projection = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Model = Matrix.Identity;

        // An effect without the parameter passes null: nothing to bind then.
        public void BindAmbientLightColor(EffectParameter parameter, int index)
        {
            if (parameter != null && index < AmbientLights.Count)
                parameter.SetValue(AmbientLights[index].Color);
        }

        public void BindDirectionalLightDirection(EffectParameter parameter, int index)
        {
            if (parameter != null && index < DirectionalLights.Count)
                parameter.SetValue(DirectionalLights[index].Direction);
        }

        public void BindDirectionalLightColor(EffectParameter parameter, int index)
        {
            if (parameter != null && index < DirectionalLights.Count)
                parameter.SetValue(DirectionalLights[index].Color);
        }

        public void BindCameraPosition(EffectParameter parameter)
        {
            if (parameter != null)
                parameter.SetValue(Camera.Position);
        }
    }
}
