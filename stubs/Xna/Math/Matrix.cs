// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Matrix (row vectors, right-handed; the work is done by System.Numerics.Matrix4x4).
using System.Runtime.CompilerServices;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Carries only some of XNA's members: there are no Translation, Forward or Up properties, no
    /// CreateScale, CreateRotationX or CreateRotationZ, and no Transpose.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        internal N.Matrix4x4 Num => Unsafe.BitCast<Matrix, N.Matrix4x4>(this);
        internal static Matrix From(N.Matrix4x4 m) => Unsafe.BitCast<N.Matrix4x4, Matrix>(m);

        public static Matrix Identity => From(N.Matrix4x4.Identity);

        public static Matrix CreateFromQuaternion(Quaternion quaternion) => From(N.Matrix4x4.CreateFromQuaternion(quaternion.Num));
        public static Matrix CreateRotationY(float radians) => From(N.Matrix4x4.CreateRotationY(radians));
        public static Matrix CreateTranslation(Vector3 position) => From(N.Matrix4x4.CreateTranslation(position.Num));
        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition) => From(N.Matrix4x4.CreateTranslation(xPosition, yPosition, zPosition));

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return From(N.Matrix4x4.CreateLookAt(cameraPosition.Num, cameraTarget.Num, cameraUpVector.Num));
        }

        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            return From(N.Matrix4x4.CreateOrthographic(width, height, zNearPlane, zFarPlane));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return From(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix Invert(Matrix matrix)
        {
            N.Matrix4x4.Invert(matrix.Num, out N.Matrix4x4 result);
            return From(result);
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2) => From(matrix1.Num * matrix2.Num);
        public static bool operator ==(Matrix matrix1, Matrix matrix2) => matrix1.Num == matrix2.Num;
        public static bool operator !=(Matrix matrix1, Matrix matrix2) => matrix1.Num != matrix2.Num;
    }
}
