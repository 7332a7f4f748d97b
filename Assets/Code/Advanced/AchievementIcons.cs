/*
 * Maps achievement types to their sprites, held in an asset made from the editor menu.
 */
using System;
using UnityEngine;

namespace Assets.Code.Advanced {
  [CreateAssetMenu]
  public class AchievementIcons : ScriptableObject {
    public Sprite levelFinished, perfect, time, star, backflips, frontflips;

    /// <summary>
    /// Only TIME, STAR, BACKFLIPS and FRONTFLIPS map to a sprite; any other type throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public Sprite iconByType(WorldBinding.AchievementType type) {
      switch (type) {
        case WorldBinding.AchievementType.TIME: return time;
        case WorldBinding.AchievementType.STAR: return star;
        case WorldBinding.AchievementType.BACKFLIPS: return backflips;
        case WorldBinding.AchievementType.FRONTFLIPS: return frontflips;
        default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
      }
    }
  }
}
