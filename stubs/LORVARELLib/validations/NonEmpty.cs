// Stand-in for com.beltelor.LORVARELLib.validations: the inspector validation attributes (the editor checks them, not the game).
using System;

namespace com.beltelor.LORVARELLib.validations {
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class NonEmptyAttribute : Attribute { }
}
