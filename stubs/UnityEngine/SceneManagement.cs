// Stand-in for the Unity engine: scenes are plain lists of root objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        internal string name;
        internal bool isLoaded = true;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    /// <summary>
    /// default(Scene) stands for no scene: its name is null, as for a prefab asset.
    /// </summary>
    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data) => this.data = data;

        public string name => data?.name;
        public bool isLoaded => data != null && data.isLoaded;
        public int rootCount => data == null ? 0 : data.roots.Count;

        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.ToArray();
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();

        public static Scene CreateScene(string sceneName)
        {
            var data = new SceneData { name = sceneName };
            loadedScenes.Add(data);
            return new Scene(data);
        }

        /// <summary>
        /// The scene keeps its objects but is no longer loaded.
        /// </summary>
        public static void UnloadScene(Scene scene)
        {
            scene.data.isLoaded = false;
            loadedScenes.Remove(scene.data);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            go.sceneData?.roots.Remove(go);
            go.sceneData = scene.data;
            scene.data.roots.Add(go);
        }
    }
}
