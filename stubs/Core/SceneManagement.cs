// Stand-in for Unity's SceneManager and AsyncOperation (not Unity's code): loading a scene asks the host to rebuild it.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene s_active = new Scene { name = "Main" };
        internal static (string name, AsyncOperation op)? s_pending;

        // Raised at the end of the frame in which LoadSceneAsync was called; the host rebuilds the scene in it.
        public static event Action<string> SceneLoadRequested;

        public static Scene GetActiveScene() => s_active;

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            s_pending = (sceneName, op);
            return op;
        }

        internal static void RunPendingLoad()
        {
            if (s_pending == null) return;
            var (name, op) = s_pending.Value;
            s_pending = null;
            s_active.name = name;
            SceneLoadRequested?.Invoke(name);
            // Progress jumps from 0 straight to 1 here; Unity reports intermediate progress while
            // loading.
            op.progress = 1f;
            op.isDone = true;
        }
    }
}
