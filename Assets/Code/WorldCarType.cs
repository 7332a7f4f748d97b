/*
 * The only world car type is Default.
 */
namespace Assets.Code {
  public enum WorldCarType { Default }
}
