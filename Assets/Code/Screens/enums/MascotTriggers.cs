/*
 * Five mascot trigger values: eyes, jump, sad, scale and talk.
 */
namespace Assets.Code.Screens.enums {
  public enum MascotTriggers { eyes, jump, sad, scale, talk }
}
