/*
 * Writes the first color's RGB into the slot's R, G and B, and the second color's RGB into its A,
 * u2 and v2 fields.
 */
using UnityEngine;

namespace Code.Extensions {
  public static class SpineExts {
    public static void Set2Colors(this Spine.Slot slot, Color color1, Color color2) {
      slot.R = color1.r;
      slot.G = color1.g;
      slot.B = color1.b;
      
      slot.A = color2.r;
      slot.u2 = color2.g;
      slot.v2 = color2.b;
    }
  }
}
