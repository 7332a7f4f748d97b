// Stand-in for com.beltelor.LORVARELLib.Utilities: timing of init stages (nothing times them here).
namespace com.beltelor.LORVARELLib.Utilities {
  public interface ITiming { }
}
