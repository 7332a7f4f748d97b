/*
 * Project layer indices with their bit masks. mask shifts 1 by the index: Wheel, index 9, gives
 * 512. A Layer converts implicitly to its index, so it can be passed where an int layer is
 * expected.
 */
using UnityEngine;

/// <summary>The project's layers, as the TypeSafe generator writes them.</summary>
public static class SRLayers {
  public struct Layer {
    public readonly int index;
    public Layer(int index) { this.index = index; }
    public int mask => 1 << index;
    public static implicit operator int(Layer layer) => layer.index;
  }

  public static readonly Layer
    Default = new Layer(0), UI = new Layer(5), Body = new Layer(8), Wheel = new Layer(9), Terrain = new Layer(10),
    Menu = new Layer(11), Enemy = new Layer(12), Enemy_Wheel = new Layer(13), Biker_Cage = new Layer(14);
}
