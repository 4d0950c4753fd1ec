/*
 * Caps the frame rate at 60 without vsync, confines the cursor and disables multi-touch.
 */
using UnityEngine;

public class SystemSettings : MonoBehaviour
{
    private void Awake()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
    }

    private void Start()
    {
        Cursor.lockState = CursorLockMode.Confined;
        Input.multiTouchEnabled = false;
    }
}
