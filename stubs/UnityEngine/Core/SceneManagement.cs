// Stand-in for UnityEngine.SceneManagement: a scene is made by a function registered under its name
// (the player registers the project's scenes; there are no scene files here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
  public enum LoadSceneMode { Single, Additive }

  public struct Scene {
    internal Scene(string name) { this.name = name; }
    public string name { get; }
    public bool isLoaded => name != null && SceneManager.loaded.Contains(name);
    public GameObject[] GetRootGameObjects() {
      var scene = name;
      return EngineLoop.gameObjects.Where(go => go.alive && go.sceneName == scene && go.transform.parent == null).ToArray();
    }
  }

  public static class SceneManager {
    internal const string dontDestroyOnLoadName = "DontDestroyOnLoad";
    static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
    internal static readonly List<string> loaded = new List<string>();
    static string activeScene;
    static string building;

    internal static string sceneForNewObjects => building ?? activeScene;

    /// <summary>Registers the function that makes the objects of the scene called <paramref name="name"/>.</summary>
    public static void register(string name, Action build) => builders[name] = build;

    internal static void reset() { loaded.Clear(); activeScene = building = null; }

    public static int sceneCount => loaded.Count;
    public static Scene GetActiveScene() => new Scene(activeScene);
    public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
    public static Scene GetSceneByName(string name) => new Scene(loaded.Contains(name) ? name : null);
    /// <summary>
    /// Treats the path as a scene name; Unity matches the scene's asset path instead.
    /// </summary>
    public static Scene GetSceneByPath(string scenePath) => GetSceneByName(scenePath);

    /// <summary>The scenes in build order, for loading by index.</summary>
    public static readonly List<string> buildScenes = new List<string>();

    public static void LoadScene(int sceneBuildIndex) => LoadScene(buildScenes[sceneBuildIndex]);
    public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
    /// <summary>
    /// Builds the scene before returning, so its objects exist at once; Unity finishes LoadScene on
    /// the next frame.
    /// </summary>
    public static void LoadScene(string sceneName, LoadSceneMode mode) {
      Action build;
      if (!builders.TryGetValue(sceneName, out build)) throw new ArgumentException($"Scene '{sceneName}' is not registered");
      if (mode == LoadSceneMode.Single)
        foreach (var name in loaded.ToArray()) unload(name);
      loaded.Add(sceneName);
      if (activeScene == null || mode == LoadSceneMode.Single) activeScene = sceneName;
      var outer = building;
      building = sceneName;
      try { build(); }
      finally { building = outer; }
    }

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
      var op = new AsyncOperation { onDone = () => LoadScene(sceneName, mode) };
      Action next = null;
      next = () => { EngineLoop.beforeFrame -= next; op.finish(); };
      EngineLoop.beforeFrame += next;
      return op;
    }

    /// <summary>
    /// Unloads at once and reports done, even for the last loaded scene, which Unity refuses to
    /// unload.
    /// </summary>
    public static AsyncOperation UnloadSceneAsync(string sceneName) {
      unload(sceneName);
      var op = new AsyncOperation();
      op.finish();
      return op;
    }
    public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);

    static void unload(string name) {
      foreach (var go in new Scene(name).GetRootGameObjects()) Object.Destroy(go);
      loaded.Remove(name);
      if (activeScene == name) activeScene = loaded.FirstOrDefault();
    }
  }
}
