/*
 * Maps an exact lowercase trigger name to its MascotTriggers value with ordinal string comparison;
 * any other string, including a different case or null, gives none.
 */
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Screens.enums {
  public class MascotTriggersParser {
    public static Option<MascotTriggers> getEnumFromString(string name) {
      if (name == "eyes") return F.some(MascotTriggers.eyes);
      if (name == "jump") return F.some(MascotTriggers.jump);
      if (name == "sad") return F.some(MascotTriggers.sad);
      if (name == "scale") return F.some(MascotTriggers.scale);
      if (name == "talk") return F.some(MascotTriggers.talk);
      else return F.none<MascotTriggers>();
    }
  }
}
