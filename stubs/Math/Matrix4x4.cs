// Stand-in for Unity's Matrix4x4 (not Unity's code): written from what the game calls.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        /// <summary>
        /// There are no m30, m31 or m32 fields; Unity's TRS sets them to zero.
        /// </summary>
        public float m00, m10, m20, m01, m11, m21, m02, m12, m22, m03, m13, m23, m33;

        // Columns: the rotated axes scaled by s, then the translation.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 x = q * new Vector3(s.x, 0, 0), y = q * new Vector3(0, s.y, 0), z = q * new Vector3(0, 0, s.z);
            return new Matrix4x4 { m00 = x.x, m10 = x.y, m20 = x.z, m01 = y.x, m11 = y.y, m21 = y.z, m02 = z.x, m12 = z.y, m22 = z.z, m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1 };
        }
    }
}
