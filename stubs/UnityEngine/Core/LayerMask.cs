// Stand-in for UnityEngine.LayerMask: a bit set of layers.
namespace UnityEngine {
  public struct LayerMask {
    public int value { get; set; }
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
  }
}
