/*
 * Holds two inspector-assigned event lists, one for outside the play screen and one for on it,
 * exposed read-only to other code.
 */
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Code.Screens.Bindings {
  public class BackgroundBinding : MonoBehaviour {
    [SerializeField, AdvancedInspector.CreateDerived] CodeEvent[] _outOfPlayScreen;
    [SerializeField, AdvancedInspector.CreateDerived] CodeEvent[] _onPlayScreen;

    public CodeEvent[] outOfPlayScreen => _outOfPlayScreen;
    public CodeEvent[] onPlayScreen => _onPlayScreen;
  }
}
