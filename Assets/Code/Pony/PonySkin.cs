/*
 * Keeps the pony's chosen items as a dictionary from item name to PonyItemData, saved to and read
 * from player prefs as '|'-joined serialized items. apply pushes that state onto a Spine skeleton.
 * It rebuilds the skeleton from its data, hides every item slot whose name is not an active item,
 * and colours active items from colorList and body slots from the body item. Eye slots it hides
 * are remembered and cleared again after each skeleton update. Changes made through setItem and
 * removeItem stay in memory until savePrefs runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Init;
using Assets.Code.Screens;
using Assets.Code.Spine;
using Code.Extensions;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using Spine;
using Spine.Unity;
using UnityEngine;
using static Assets.Code.Screens.PonyCustomizeScreen;
using static Code.Extensions.SpineExts;

namespace Assets.Code.Pony {
  public class PonySkin {
    /// <summary>
    /// Slot names starting with one of these prefixes count as item slots; getItemCategory returns
    /// the first matching prefix, or "none".
    /// </summary>
    public static string[] allItemCategories = { PonySkin.CATEGORY_ACCESSORY, PonySkin.CATEGORY_EYE, PonySkin.CATEGORY_HAIR,
      PonySkin.CATEGORY_TAIL, PonySkin.CATEGORY_HEAD, PonySkin.CATEGORY_WING, PonySkin.CATEGORY_STICKER };

    public static string[] mustContainExactlyOne = { PonySkin.CATEGORY_EYE, PonySkin.CATEGORY_HAIR,
      PonySkin.CATEGORY_TAIL, PonySkin.CATEGORY_HEAD };

    public static string[] canContainOneOrZero = { PonySkin.CATEGORY_STICKER };

    /// <summary>
    /// Items in these categories get both colours passed through lightenColor in fixSlots.
    /// </summary>
    public static string[] lighterColor = { PonySkin.CATEGORY_WING };

    private const string PREFS_NAME = "pony-skin";

    /// <summary>
    /// Used when nothing is saved or saved data fails to parse; each entry is an item name and a
    /// number after ':', in the same '|'-joined form savePrefs writes.
    /// </summary>
    private const string DEFAULT_CONFIG =
      CATEGORY_EYE  + "_1" + ":1" + 
      "|" + CATEGORY_HAIR + "_1" + ":1" + 
      "|" + CATEGORY_TAIL + "_1" + ":1" + 
      "|" + CATEGORY_HEAD + "_1" + ":1" + 
      "|" + NAME_BODY + ":0";

    public const string CATEGORY_ACCESSORY = "accessory";
    public const string CATEGORY_EYE = "akis";
    public const string CATEGORY_HAIR = "plaukai";
    public const string CATEGORY_TAIL = "uodega";
    public const string CATEGORY_WING = "sparnas";
    public const string CATEGORY_HEAD = "galva";
    public const string CATEGORY_STICKER = "lipdukas";

    public const string NAME_BODY = "kunas";

    public Dictionary<string, PonyItemData> activeItems = new Dictionary<string, PonyItemData>();

    private readonly List<global::Spine.Slot> inactiveEyes = new List<global::Spine.Slot>();

    private readonly List<ColorTabData> colorList;


    public PonySkin(List<ColorTabData> colorList) {
      this.colorList = colorList;
    }

    public void savePrefs() {
      var prefs = string.Join(
        "|",
        activeItems.Values
          .Select(it => it.serialize())
          .ToArray()
      );
      PlayerPrefs.SetString(PREFS_NAME, prefs);
      PlayerPrefs.Save();
    }

    public void readPrefs() {
      var prefs = PlayerPrefs.GetString(PREFS_NAME, DEFAULT_CONFIG);
      try {
        // A malformed entry, or two entries with the same name (which make ToDictionary throw),
        // drops all saved items in favour of the default set.
        activeItems = parseData(prefs);
      }
      catch (Exception) {
        // resetting preferences to default;
        activeItems = parseData(DEFAULT_CONFIG);
      }
    }

    Dictionary<string, PonyItemData> parseData(string data) {
      return data
              .Split('|')
              .Select(item => new PonyItemData(item))
              .ToDictionary(item => item.name, item => item);
    }

    public void setItem(string name, int color) {
      // Removing first means a name holds only one colour at a time.
      removeItem(name);
      activeItems.Add(name, new PonyItemData(name, color));
    }

    public void removeItem(string name) {
      if (!activeItems.ContainsKey(name)) return;
      activeItems.Remove(name);
    }

    public bool containsItem(string name, int color) {
      if (!activeItems.ContainsKey(name)) return false;
      return activeItems[name].colorId == color;
    }

    public static string getItemCategory(string name) {
      foreach (var possibleCategory in allItemCategories) {
        if (name.StartsWithFast(possibleCategory)) return possibleCategory;
      }
      return "none";
    }

    public void removeWithPrefix(string prefix) {
      // Keys are copied to an array first because removing from the dictionary while enumerating
      // its key collection would throw.
      var keys = activeItems.Keys.Where(k => k.StartsWithFast(prefix)).ToArray();
      foreach (var key in keys) {
        removeItem(key);
      }
    }

    public void apply(SkeletonAnimation ponyAnimation) {
      var animHelper = ponyAnimation.gameObject.EnsureComponent<PonySkinHelper>();
      animHelper.setAnimation(ponyAnimation);       

      // Slots of the skeleton about to be replaced are dropped from the list; slots of other
      // skeletons stay.
      inactiveEyes.RemoveAll(slot => ponyAnimation.skeleton.Slots.Contains(slot));
      // A fresh skeleton from the same data brings back every attachment and default colour, so
      // hiding done by an earlier apply does not carry over.
      resetSlots(ponyAnimation);

      var allSlots = ponyAnimation.Skeleton.Slots;
      var bodySlots = new List<Slot>();
      var nonBodySlots = new List<Slot>();

      foreach (var slot in allSlots) {
        var slotCategory = PonySkin.slotCategory(slot);
        if (allItemCategories.Contains(slotCategory)) {
          nonBodySlots.Add(slot);
        }
        else {
          bodySlots.Add(slot);
        }

        // Head slots also match an item category, so they land in both lists: fixSlots decides
        // whether they are shown, and fixBodySlots colours them.
        if (isHead(slot.Data.Name)) {
          bodySlots.Add(slot);
        }
      }

      // on update, inactive eyes must be detached again ( stupid spine system )
      ponyAnimation.UpdateComplete -= skeletonUpdate;  // prevent multiple binds (we dont unbind)
      ponyAnimation.UpdateComplete += skeletonUpdate;

      fixSlots(nonBodySlots);
      fixBodySlots(bodySlots);
    }

    /// <summary>
    /// This is the text before the first '_' of the slot name, e.g. CATEGORY_EYE for a slot named
    /// CATEGORY_EYE + "_1".
    /// </summary>
    private static string slotCategory(Slot slot) => slot.data.Name.Split('_')[0];

    static void resetSlots(SkeletonAnimation ponyAnimation) {
      ponyAnimation.skeleton = new Skeleton(ponyAnimation.skeleton.data);
    }

    void skeletonUpdate(ISkeletonAnimation renderer) {
      for (var i = 0; i < inactiveEyes.Count; i++) {
        inactiveEyes[i].Attachment = null;
      }
    }

    static bool isEye(string name)  => name.StartsWithFast(CATEGORY_EYE);
    static bool isHead(string name) => name.StartsWithFast(CATEGORY_HEAD);
    static bool isWing(string name) => name.StartsWithFast(CATEGORY_WING);

    void fixSlots(List<Slot> slots) {
      for (var i = 0; i < slots.Count; i++) {
        var slot = slots[i];

        var isInactive = true;

        foreach (var itemData in activeItems.Values) {
          // A slot is shown only when an active item has exactly its name; heads are shown but
          // left uncoloured here.
          if (itemData.name == slot.data.Name) {
            isInactive = false;
            if (!isHead(itemData.name)) {

              try {
                var color = itemColor(itemData);
                var c1 = color.colorDark;
                var c2 = color.colorLight;
                if (lighterColor.Contains(slotCategory(slot))) {

                  c1 = lightenColor(c1);
                  c2 = lightenColor(c2);
                }

                slot.Set2Colors(c1, c2);
                SpineAttachmentMaterial.attachmentUpdateMaterial(slot.attachment, color.material);
              }
              catch (Exception) {
                // Any failure here, such as a colour id outside colorList, leaves the slot white
                // in both colours.
                slot.Set2Colors(Color.white, Color.white);
              }
            }
            break;
          }
        }

        if (!isInactive) continue;
        slot.Attachment = null;
        // Hidden eye slots are tracked because skeletonUpdate must null their attachments again
        // after each update.
        if (isEye(slot.data.Name)) inactiveEyes.Add(slot);
      }
    }

    ColorTabData itemColor(PonyItemData data) =>
      colorList[data.colorId];

    void fixBodySlots(List<Slot> slots) {
      // Without a body item, the defaults white and mid grey are used.
      Color c1 = Color.white;
      Color c2 = new Color(0.5f,0.5f,0.5f);

      foreach (var item in activeItems.get(NAME_BODY)) {
        c1 = lightenColor(itemColor(item).colorLight);
        c2 = lightenColor(itemColor(item).colorDark);
      }

      for (var i = 0; i < slots.Count; i++) {
        var slot = slots[i];

        // As in fixSlots, the dark colour is passed first, which is why c2 comes before c1.
        slot.Set2Colors(c2, c1);
      }
    }

    public Color lightenColor(Color color)
      => color.RGBToHSV().mult(h: 1f, s: 0.8f).HSVToRGB();

    public void resetToDefault() {
      // This changes only the in-memory items; savePrefs must run to persist them.
      activeItems = parseData(DEFAULT_CONFIG);
    }

  }

}
