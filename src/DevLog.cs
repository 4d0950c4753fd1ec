/*
 * Static wrappers for Unity's log and debug-draw calls, each marked Conditional on one symbol.
 * Unless that symbol is defined where the caller is compiled, call sites compile away entirely,
 * including evaluation of their arguments.
 */
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Derives from MonoBehaviour, but all its members are static and need no instance.
/// </summary>
public class DevLog : MonoBehaviour
{
    /// <summary>
    /// NEVER_DEFINED_SYMBOLをDefineしない限りUnityEngine.Debug.Logが呼ばれない
    /// </summary>
    [Conditional("NEVER_DEFINED_SYMBOL")]
    public static void Log(string msg)
    {
        UnityEngine.Debug.Log(msg);
    }

    /// <summary>
    /// NEVER_DEFINED_SYMBOLをDefineしない限りUnityEngine.Debug.LogWarningが呼ばれない
    /// </summary>
    [Conditional("NEVER_DEFINED_SYMBOL")]
    public static void LogWarning(string msg)
    {
        UnityEngine.Debug.LogWarning(msg);
    }

    /// <summary>
    /// NEVER_DEFINED_SYMBOLをDefineしない限りUnityEngine.Debug.LogErrorが呼ばれない
    /// </summary>
    [Conditional("NEVER_DEFINED_SYMBOL")]
    public static void LogError(string msg)
    {
        UnityEngine.Debug.LogError(msg);
    }
    
    /// <summary>
    /// NEVER_DEFINED_SYMBOLをDefineしない限りUnityEngine.DrawLineが呼ばれない
    /// </summary>
    [Conditional("NEVER_DEFINED_SYMBOL")]
    public static void DrawLine(Vector3 start, Vector3 end, Color? color = null, float duration = 10f, bool depthTest = true)
    {
        // A null colour falls back to white, and the line stays for ten seconds by default.
        UnityEngine.Debug.DrawLine(start, end, color ?? Color.white, duration, depthTest);
    }

    /// <summary>
    /// NEVER_DEFINED_SYMBOLをDefineしない限りUnityEngine.DrawRayが呼ばれない
    /// </summary>
    [Conditional("NEVER_DEFINED_SYMBOL")]
    public static void DrawRay(Vector3 start, Vector3 dir, Color? color = null, float duration = 10f, bool depthTest = true)
    {
        // Draws from start to start plus dir, using dir's length as given; a null colour means
        // white.
        UnityEngine.Debug.DrawRay(start, dir, color ?? Color.white, duration, depthTest);
    }
}
