/*
 * Holds the view and projection matrices and a frustum built from them. One Update overload frames
 * a bounding sphere from directly above along +Y, standing off just far enough for the sphere to
 * fit the field of view; its aspect ratio defaults to the viewport's. The other overload takes an
 * explicit position, target, up vector and aspect ratio, with fixed clip planes at 10 and 10000.
 * Every overload rebuilds the frustum from view × projection.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class Camera
    {
        public float AspectRatio { get { return _aspectRatio; } }
        public float FieldOfView { get { return _fieldOfView; } }
        public Vector3 Target { get { return _target; } }
        public Vector3 Position { get { return _position; } }
        public Matrix MatView { get { return _matView; } }
        public Matrix MatProj { get { return _matProj; } }
        public BoundingFrustum Frustum { get { return _frustum; } }

        // ---

        private float _aspectRatio = 4.0f / 3.0f;
        private float _fieldOfView = MathHelper.ToRadians(45);
        /// <summary>
        /// Margin added on each side of the camera distance to place the near and far clip planes.
        /// </summary>
        private float _depthOfView = 2500f;

        private Vector3 _target = Vector3.Zero;
        private Vector3 _position = Vector3.Zero;
        /// <summary>
        /// The sphere-framing view looks along -Y, so its up vector cannot be Y and -Z is used
        /// instead.
        /// </summary>
        private Vector3 _up = new Vector3(0, 0, -1);

        private Matrix _matView = Matrix.Identity;
        private Matrix _matProj = Matrix.Identity;
        private BoundingFrustum _frustum = new BoundingFrustum(Matrix.Identity);

        public void Update(BoundingSphere viewArea)
        {
            var gd = GameMain.Instance.GraphicsDevice;
            Update(viewArea, (float)gd.Viewport.Width / (float)gd.Viewport.Height);
        }
        public void Update(BoundingSphere viewArea, float aspectRatio)
        {
            _aspectRatio = aspectRatio;

            // Radius 100 with a 45° field of view gives 100 / sin 22.5° ≈ 261.
            var dist = viewArea.Radius / (float)System.Math.Sin(_fieldOfView / 2);
            _target = viewArea.Center;
            _position = _target + new Vector3(0, dist, 0);
            // The near plane never drops below 1; at distance 261 it is 1, and the far plane is
            // 2761.
            var nearPlane = System.Math.Max(1, dist - _depthOfView);
            var farPlane = dist + _depthOfView;

            _matView = Matrix.CreateLookAt(_position, _target, _up);
            _matProj = Matrix.CreatePerspectiveFieldOfView(_fieldOfView, _aspectRatio, nearPlane, farPlane);

            _frustum.Matrix = (_matView * _matProj);
        }
        public void Update(Vector3 position, Vector3 target, Vector3 up, float aspectRatio)
        {
            _position = position;
            _target = target;
            _up = up;
            _aspectRatio = aspectRatio;

            _matView = Matrix.CreateLookAt(_position, _target, _up);
            _matProj = Matrix.CreatePerspectiveFieldOfView(_fieldOfView, _aspectRatio, 10.0f, 10000.0f);

            _frustum.Matrix = (_matView * _matProj);
        }
    }
}
