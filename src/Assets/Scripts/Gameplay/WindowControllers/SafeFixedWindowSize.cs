/*
 * Sets a 900 by 1200 window on Awake, scaled down with the same aspect ratio when the display is
 * smaller.
 */
using UnityEngine;

public class SafeFixedWindowSize : MonoBehaviour
{
    void Awake()
    {
        if (Display.main == null)
        {
            Debug.LogWarning("Display.main is not initialized yet. Skipping resolution setup.");
            return;
        }

        int width = 900;
        int height = 1200;
        int screenWidth = Display.main.systemWidth;
        int screenHeight = Display.main.systemHeight;

        // 画面に収まらない場合は縦横比を保ったまま縮小
        if (width > screenWidth || height > screenHeight)
        {
            // Example: on 1920 by 1080 the scale is min(2.13, 0.9) = 0.9, giving 810 by 1080.
            float scale = Mathf.Min((float)screenWidth / width, (float)screenHeight / height);
            width = Mathf.RoundToInt(width * scale);
            height = Mathf.RoundToInt(height * scale);
        }

        Screen.SetResolution(width, height, false);
    }
}
