// Stand-in for UnityEngine.Resources: there are no asset files, so the player registers the assets under their paths.
using System.Collections.Generic;

namespace UnityEngine {
  public class ResourceRequest : AsyncOperation {
    public Object asset { get; internal set; }
    public int priority { get; set; }
  }

  public static class Resources {
    static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    public static void register(string path, Object asset) => assets[path] = asset;

    public static T Load<T>(string path) where T : Object {
      Object o;
      if (!assets.TryGetValue(path, out o) || o == null) return null;
      var go = o as GameObject;
      return go != null && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent<T>() : o as T;
    }

    public static ResourceRequest LoadAsync<T>(string path) where T : Object {
      var request = new ResourceRequest();
      request.onDone = () => request.asset = Load<T>(path);
      System.Action next = null;
      // Completes once, at the next EngineLoop.beforeFrame; Unity loads in the background and may
      // take several frames.
      next = () => { EngineLoop.beforeFrame -= next; request.finish(); };
      EngineLoop.beforeFrame += next;
      return request;
    }
  }
}
