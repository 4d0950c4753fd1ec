/*
 * Turns off the attached camera after a delay. Each DisableCamera call cancels any pending one, so
 * the delay always counts from the latest call. A delay of zero or less turns the camera off
 * during the call itself.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// タイトルでエルフを映すプレイヤーカメラを制御するクラス
/// カメラを有効にするのは TitlePhaseController
/// </summary>
[RequireComponent(typeof(Camera))]
public class PlayerCameraController : MonoBehaviour
{
    private Camera _camera;
    private Coroutine _disableCoroutine;

    private void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    /// <summary>
    /// 指定された待機秒数の後、カメラを無効にする
    /// </summary>
    public void DisableCamera(float delaySeconds)
    {
        if (_disableCoroutine != null)
        {
            StopCoroutine(_disableCoroutine);
        }
        _disableCoroutine = StartCoroutine(DisableCameraCoroutine(delaySeconds));
    }

    private IEnumerator DisableCameraCoroutine(float delaySeconds)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        _camera.enabled = false;
        _disableCoroutine = null;
    }
}
