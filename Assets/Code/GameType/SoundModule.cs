/*
 * Asset that holds the menu and reward sounds together with a start sound delay. Each getter
 * returns its serialized SoundInfo field through F.opt, so callers get an Option instead of the
 * raw field.
 */
using Assets.Code.Sounds;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Code.GameType {
  [CreateAssetMenu]
  public class SoundModule : ScriptableObject {
    public float startSoundDelay;
    [SerializeField] SoundInfo
      _startScreenSound, _carScreenSound, _levelScreenSound, _levelSelectedSound,
      _boxShownSound, _wonCarSound, _wonCoinsSound, _finishedAllLevels, _watchAdToGetMoreCoins;

    public Option<SoundInfo> startScreenSound => F.opt(_startScreenSound);
    public Option<SoundInfo> carScreenSound => F.opt(_carScreenSound);
    public Option<SoundInfo> levelScreenSound => F.opt(_levelScreenSound);
    public Option<SoundInfo> levelSelectedSound => F.opt(_levelSelectedSound);
    public Option<SoundInfo> boxShownSound => F.opt(_boxShownSound);
    public Option<SoundInfo> wonCarSound => F.opt(_wonCarSound);
    public Option<SoundInfo> wonCoinsSound => F.opt(_wonCoinsSound);
    public Option<SoundInfo> finishedAllLevels => F.opt(_finishedAllLevels);
    public Option<SoundInfo> watchAdToGetMoreCoins => F.opt(_watchAdToGetMoreCoins);
  }
}
