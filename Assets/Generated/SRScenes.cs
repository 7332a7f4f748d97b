/// <summary>The project's scenes in build order, as the TypeSafe generator writes them.</summary>
public static class SRScenes {
  public struct Scene {
    public readonly string name;
    public readonly int index;
    public Scene(string name, int index) { this.name = name; this.index = index; }
    /// <summary>
    /// The cast gives the build index, which follows the scene order in the build settings.
    /// </summary>
    public static explicit operator int(Scene scene) => scene.index;
  }

  public static readonly Scene Loader = new Scene("Loader", 0), Main = new Scene("Main", 1), Empty = new Scene("Empty", 2);
}
