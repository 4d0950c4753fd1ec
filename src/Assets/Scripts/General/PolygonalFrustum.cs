/*
 * Tests whether a world point lies inside a solid built from scene Transforms. It is a frustum
 * when there are as many top vertices as sides, and otherwise a pyramid whose apex is the first
 * top vertex. Awake reads the vertex positions once and turns each side and each cap into a plane.
 * Contains rejects a point that lies more than 0.0001 in front of any plane, so points on the
 * surface count as inside. Vertices moved after Awake are not reflected.
 */
using System.Collections.Generic;
using UnityEngine;

public class PolygonalFrustum : MonoBehaviour
{
    [SerializeField][Min(3)] private int _sideCount = 4;
    [SerializeField] private Transform[] _bottomVertices;
    [SerializeField] private Transform[] _topVertices;

    private PlaneWithVertices[] _faces;

    private void Awake()
    {
        BuildPlanes();
    }

    private void BuildPlanes()
    {
        int count = _sideCount;
        bool isFrustum = IsFrustum();

        List<PlaneWithVertices> planes = new List<PlaneWithVertices>();

        // 側面
        for (int i = 0; i < count; i++)
        {
            // A side whose vertices are missing is logged and skipped, which removes that plane
            // from the test. The next index wraps; for example, with four sides, i = 3 pairs with
            // bottom vertex 0.
            if (_bottomVertices == null || _topVertices == null ||
                _bottomVertices.Length <= i || _bottomVertices.Length <= (i + 1) % count ||
                (!isFrustum && _topVertices.Length == 0) || (isFrustum && _topVertices.Length <= i))
            {
                Debug.LogWarning("[PolygonalFrustum] 頂点の定義が不正です");
                continue;
            }

            Vector3 a = _bottomVertices[i].position;
            Vector3 b = _bottomVertices[(i + 1) % count].position;
            Vector3 c = isFrustum ? _topVertices[i].position : _topVertices[0].position;

            planes.Add(new PlaneWithVertices(a, c, b)); // 法線外向きを確保
        }

        // 底
        if (_bottomVertices.Length >= 3 && _bottomVertices[0] != null && _bottomVertices[1] != null && _bottomVertices[2] != null)
        {
            planes.Add(new PlaneWithVertices(_bottomVertices[0].position, _bottomVertices[1].position, _bottomVertices[2].position));
        }

        // 上面
        if (isFrustum && _topVertices.Length >= 3 && _topVertices[0] != null && _topVertices[1] != null && _topVertices[2] != null)
        {
            // The reversed order gives the top cap the opposite winding to the bottom cap.
            planes.Add(new PlaneWithVertices(_topVertices[2].position, _topVertices[1].position, _topVertices[0].position));
        }

        _faces = planes.ToArray();
    }

    private bool IsFrustum() => _topVertices != null && _topVertices.Length == _sideCount;

    public bool Contains(Vector3 point)
    {
        if (_faces == null) return false;

        foreach (var face in _faces)
        {
            Plane plane = face.plane;
            if (plane.GetDistanceToPoint(point) > 0.0001f)
                return false;
        }

        return true;
    }

    private struct PlaneWithVertices
    {
        public Plane plane;
        public Vector3 v0, v1, v2;

        public PlaneWithVertices(Vector3 a, Vector3 b, Vector3 c)
        {
            v0 = a;
            v1 = b;
            v2 = c;
            plane = new Plane(a, b, c);
        }
    }
}
