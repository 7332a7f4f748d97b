// Stand-in for the TypeSafe plug-in: the sorting-layer type its generated SRSortingLayers class holds.
namespace TypeSafe {
  public sealed class SortingLayer {
    public readonly string name;
    public readonly int id;
    public SortingLayer(string name, int id) { this.name = name; this.id = id; }
    public static implicit operator int(SortingLayer layer) => layer.id;
  }
}
