using UnityEngine;

/// <summary>
/// 有効な間、メインカメラの方を向き続ける（カメラと同じ向きにする）
/// SwirlController が表示中だけ有効にする
/// </summary>
public class CameraBillboard : MonoBehaviour
{
    private void LateUpdate()
    {
        // Copies the camera's rotation after Update, so it stays parallel to the view plane.
        transform.rotation = Camera.main.transform.rotation;
    }
}
