/*
 * Identifies a chosen item by name and color index, and converts to and from the text form
 * "name:colorId"; equality and hashing compare both fields.
 */
using System;
using Assets.Code.Screens;

namespace Assets.Code.Pony {
  public struct PonyItemData {
    public string name;
    public int colorId;

    public PonyItemData(string name, int colorId) {
      this.name = name;
      this.colorId = colorId;
    }

    /// <summary>
    /// For example "mane:3" gives name "mane" and colorId 3, matching what serialize produces;
    /// input without a colon or with a non-numeric id throws.
    /// </summary>
    public PonyItemData(string serialized) {
      var components = serialized.Split(':');
      name = components[0];
      colorId = Int32.Parse(components[1]);
    }

    public PonyItemData(PonyCustomizeScreen.ItemWithColor item) {
      name = item.item.name;
      colorId = item.colorData.index;
    }

    public string serialize() {
      return name + ":" + colorId;
    }

    public bool Equals(PonyItemData other) {
      return string.Equals(name, other.name) && colorId == other.colorId;
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      return obj is PonyItemData && Equals((PonyItemData) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // A null name hashes as 0, so the hash becomes colorId alone.
        return ((name != null ? name.GetHashCode() : 0)*397) ^ colorId;
      }
    }
  }
}
