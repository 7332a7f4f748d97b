// Stand-in for com.beltelor.LORVARELLib.Data: ranges, serializable dictionary base and runtime scene references.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  [Serializable]
  public struct Range {
    public int from, to;
    public Range(int from, int to) { this.from = from; this.to = to; }
    public int this[Percentage p] => from + (int) Math.Round((to - from) * p.value);
    public override string ToString() => $"Range({from}..{to})";
  }

  [Serializable]
  public struct FRange {
    public float from, to;
    public FRange(float from, float to) { this.from = from; this.to = to; }
    public override string ToString() => $"FRange({from}..{to})";
  }

  [Serializable]
  public class RuntimeSceneRef {
    [SerializeField] string _scenePath;
    public RuntimeSceneRef(string scenePath) { _scenePath = scenePath; }
    public string scenePath => _scenePath ?? "";
    public string sceneName => Path.GetFileNameWithoutExtension(scenePath);
    public override string ToString() => $"RuntimeSceneRef({scenePath})";
  }
}
