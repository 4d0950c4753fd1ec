using System.Reflection;
using UnityEngine;

// Test helpers: a fresh stand-in world, and setting a serialized field the way the scene file would.
static class TestWorld
{
    public static void Fresh()
    {
        EngineLoop.ResetAll();
        EngineLoop.Errors.Clear();
        Random.InitState(0);
        // A new file per call keeps saved prefs from leaking between tests.
        PlayerPrefs.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "na-tests-" + System.Guid.NewGuid() + ".json");
    }

    public static void Set(object target, string field, object value)
    {
        // Walk base types, because GetField never returns private fields declared on a base class.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new System.MissingFieldException(target.GetType().Name, field);
    }
}
