using UnityEngine;

namespace Assets.Code.Advanced {
  /// <summary>Marks a level's pickup as an achievement star: collecting it counts a star.</summary>
  public class AchievementStar : MonoBehaviour {}
}
