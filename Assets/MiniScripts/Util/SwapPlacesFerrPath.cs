/*
 * Reverses the order of the attached Ferr2D path's vertices each time SwapCordinates is invoked
 * through the inspector.
 */
using System.Collections.Generic;
using AdvancedInspector;
using UnityEngine;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(Ferr2D_Path))]
  class SwapPlacesFerrPath : MonoBehaviour {

    private Ferr2D_Path _fPath;
    private List<Vector2> _savedPath;

    [Inspect] public void SwapCordinates() {
      _fPath = gameObject.GetComponent<Ferr2D_Path>();
      _savedPath = new List<Vector2>();

      // A copy is taken first because writing in place would overwrite vertices before they are
      // read; [A, B, C] becomes [C, B, A].
      foreach (Vector2 vec in _fPath.pathVerts) {
        _savedPath.Add(vec);
      }

      var count = _fPath.pathVerts.Count;
      foreach (Vector2 p in _savedPath) {
        --count;
        _fPath.pathVerts[count] = p;
      }
    }
    
  }
}
