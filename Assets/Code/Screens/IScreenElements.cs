/*
 * Declares init hooks for screen elements bound to a world or to an advanced model.
 */
using Assets.Code.Models;

namespace Assets.Code.Screens {
  public interface IWorldBoundedScreenElement {
    void init(WorldModel world);
  }

  public interface IAdvancedScreenElement {
    void initAdvanced(AdvancedGameModel model);
  }
}
