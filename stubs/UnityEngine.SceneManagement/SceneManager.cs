// Stand-in for UnityEngine.SceneManagement: scenes registered in code by host/, loaded by name or build index.
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        private readonly bool loaded;

        internal Scene(int handle, string name, int buildIndex, bool loaded = true)
        {
            this.handle = handle;
            this.name = name;
            this.buildIndex = buildIndex;
            this.loaded = loaded;
        }

        internal int handle { get; }
        public string name { get; }
        public int buildIndex { get; }
        public bool isLoaded => handle != 0 && loaded;
        public bool IsValid() => handle != 0;
    }

    public static class SceneManager
    {
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => Engine.ActiveScene;

        public static void LoadScene(string sceneName) => Engine.RequestScene(Engine.SceneIndex(sceneName));

        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);

        /// <summary>
        /// The mode passed is always Single, whereas Unity passes the mode the scene was loaded
        /// with.
        /// </summary>
        internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}
