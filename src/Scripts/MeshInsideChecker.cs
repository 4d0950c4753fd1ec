/*
 * Reports whether the main camera lies within this object's collider, relying on ClosestPoint
 * returning the query point itself when the point is inside. Vector3 equality in Unity allows a
 * tiny tolerance.
 */
using UnityEngine;

/// <summary>
/// 山のオブジェクトに付け、メインカメラが山のメッシュ（のコライダー）の内側にあるかを判定するクラス
/// 内側にあるとき、ArrowController が森を表示する
/// </summary>
public class MeshInsideChecker : MonoBehaviour
{
    private Collider _meshCollider;

    private void Awake()
    {
        _meshCollider = GetComponent<Collider>();
    }

    /// <summary>
    /// メインカメラが山の内側にあるか（内側の点は ClosestPoint がその点自身を返す）
    /// </summary>
    public bool IsInside()
    {
        Vector3 cameraPos = Camera.main.transform.position;
        return _meshCollider.ClosestPoint(cameraPos) == cameraPos;
    }
}
