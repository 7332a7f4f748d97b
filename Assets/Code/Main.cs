using Assets.Code.Init;
using Assets.Code.Performance;
using Assets.Code.Screens;
using Assets.Code.UI;
using Assets.Code.Utils;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Utilities;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code {
  /// <summary>
  /// Holds scene references that other code reads from this component, and sets up testing tools in
  /// Awake. Testing shortcuts are initialised first. In the editor a performance-test object is
  /// created. A screenshot tool is instantiated when shortcuts are enabled on the editor or a
  /// desktop player.
  /// </summary>
  public class Main : MonoBehaviour, IMB_Awake {
    public const bool useInterpolation = true;

    [NotNull] public Transform gyroBackgroundParent;
    [NotNull] public GameType.DataForGameType gameData;
    [NotNull] public ScreensBinding screens;
    [NotNull] public RateUs rateUs;
    [NotNull] public RectTransform additionalButtonsPanel;
    [NotNull] public Canvas canvas;
    [NotNull] public Camera canvasCamera;
    [NotNull] public SpriteRenderer background;
    [SerializeField, NotNull] private OfferwallButtonPositions _offerwallButtonPositions;
    public OfferwallButtonPositions offerwallButtonPositions => _offerwallButtonPositions;
    [NotNull] public Ferr2DT_PathTerrain menuTerrain;
    [NotNull] public AudioSource backgroundAudio;
    [NotNull] public AudioBinding audioBinding;
    [NotNull] public GameObject splashGo;
    [NotNull] public GameObject smokeGo;
    [NotNull] public RectTransform canvasForeground;
    [NotNull] public AdNetworkIdentifierFields adNetIdentifierFields;

    public void Awake() {
      // Called before TestingShortcuts.enabled is read by the check below.
      TestingShortcuts.init();

      if (Application.isEditor) {
        // The performance test gets its own new GameObject named Performance, created only when
        // running in the editor.
        var go = new GameObject("Performance");
        go.AddComponent<PerformanceTest>();
      }
      
      // The screenshot tool needs enabled shortcuts and either the editor or a Windows, Linux or
      // macOS player; every other platform skips it.
      if (
        TestingShortcuts.enabled && (
          Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer ||
          Application.platform == RuntimePlatform.LinuxPlayer ||
          Application.platform == RuntimePlatform.OSXPlayer
        )
      )
        Instantiate(takeScreenshotPrefab);
    }

    /// <summary>
    /// Prefab that Awake instantiates when the screenshot condition holds.
    /// </summary>
    [SerializeField, NotNull] private TakeScreenshot takeScreenshotPrefab;
    public Audio coinCollectSound;
  }
}
