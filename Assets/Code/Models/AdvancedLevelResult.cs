/*
 * Holds the per-star outcome and record flag of a finished level; calcStarState folds whether a
 * star was earned before and now into one StarState.
 */
namespace Assets.Code.Models {
  public class AdvancedLevelResult {
    public enum StarState { GOT_NOW, GOT_BEFORE, NEVER_GOT }

    public readonly StarState star1;
    public readonly StarState star2;
    public readonly StarState star3;
    public readonly StarState specialStar;
    public readonly bool newRecord;

    public AdvancedLevelResult(
      StarState star1, StarState star2, StarState star3, StarState specialStar, bool newRecord
    ) {
      this.star1 = star1;
      this.star2 = star2;
      this.star3 = star3;
      this.specialStar = specialStar;
      this.newRecord = newRecord;
    }

    public static StarState calcStarState(bool completedBefore, bool completedNow) {
      // Earning now wins over earning before, so a star earned both times reports GOT_NOW; neither
      // gives NEVER_GOT.
      if (completedNow) return StarState.GOT_NOW;
      else if (completedBefore) return StarState.GOT_BEFORE;
      return StarState.NEVER_GOT;
    }
  }
}
