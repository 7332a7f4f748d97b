/*
 * Adds no behaviour; its Init passes the backing and parameters on to StandardPlayUI.Init.
 */
namespace Assets.Code.Screens.PlayUI {
  public class FirefighterPlayUI : StandardPlayUI {
    public new class Init : StandardPlayUI.Init {
      public Init(FirefighterPlayUI backing, StandardPlayUIConstructorParams parameters) : base(backing, parameters) { }
    }
  }
}
