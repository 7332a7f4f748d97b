/*
 * Lists the skateboard animation states, each stored as one byte.
 */
namespace Assets.Code.Cars {
  public enum SkateboardAnimState : byte {
    Idle, Kicking, Riding, Railing, Jumping, Falling, Trick, AfterHitSway, KnockedDown, StandingUp
  }
}
