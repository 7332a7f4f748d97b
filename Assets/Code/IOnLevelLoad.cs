/*
 * Declares a single parameterless run action.
 */
namespace Assets.Code {
  public interface IOnLevelLoad {
    void run();
  }
}
