// Stand-in for Unity's scene manager (UnityEngine.SceneManagement): scenes are build actions registered with EngineHost.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// Holds only a name here; Unity's Scene also exposes buildIndex, path, isLoaded and root
        /// objects.
        /// </summary>
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene active;

        public static event Action<Scene, Scene> activeSceneChanged;

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!EngineHost.scenes.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been registered");
                return null;
            }
            var operation = new AsyncOperation();
            EngineHost.loads.Add((sceneName, operation));
            return operation;
        }

        internal static void Load(string name, AsyncOperation operation)
        {
            foreach (var o in EngineHost.objects.ToArray())
                if (o.transform.parent is null && !o.keep)
                    o.Kill();
            var old = active;
            active = new Scene { name = name };
            try
            {
                EngineHost.scenes[name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            operation.isDone = true;
            activeSceneChanged?.Invoke(old, active);
        }

        internal static void Reset()
        {
            active = default;
            activeSceneChanged = null;
        }
    }
}
