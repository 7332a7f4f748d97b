using TypeSafe;

/// <summary>The project's sorting layers, as the TypeSafe generator writes them.</summary>
public static class SRSortingLayers {
  /// <summary>
  /// Each pairs a sorting layer's name with its id, as the generator wrote them.
  /// </summary>
  public static readonly SortingLayer Car = new SortingLayer("Car", 1), Foreground = new SortingLayer("Foreground", 2);
}
