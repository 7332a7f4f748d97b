/*
 * Asset holding the ordered clips that ChainBackgroundPlayer plays back to back, wrapping around.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.Code.Sounds {
  [AdvancedInspector(true)]
  public class ChainBackgroundAudio : ScriptableObject {
    [Expandable(true)]
    public AudioClip[] chain;
  }
}
