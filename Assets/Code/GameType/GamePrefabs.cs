/*
 * Component holding references to shared UI prefabs: back button, dialog, pause panel.
 */
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using UnityEngine;

namespace Assets.Code.GameType {
  public class GamePrefabs : MonoBehaviour {
    public RectTransform backButton;
    public DialogBinding dialogPrefab;
    public PausePanelBinding pausePrefab;
  }
}
