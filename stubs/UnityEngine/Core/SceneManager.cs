// Stands in for Unity's UnityEngine.SceneManagement: the one scene, holding the root objects.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get { return "GameScene"; } }

        public GameObject[] GetRootGameObjects() { return EngineLoop.sceneRoots.ToArray(); }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(); }
    }
}
