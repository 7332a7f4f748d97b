/*
 * Drives a pony customization screen. The Unity component holds serialized tab, item and color
 * data and the UI prefabs, and its nested Init class builds the runtime UI from them. Init expands
 * each tab's items into one entry per matching color, creates a fixed panel of six item buttons
 * that pages through the active tab's entries, and builds a tab bar whose reactive ref holds the
 * active tab. Clicking an item equips or removes it when it is unlocked; otherwise it unlocks it
 * directly in the editor or Windows player, or goes through a rewarded ad. The static ponySkin is
 * read from prefs, saved after each change and applied to the Spine animation. refreshSelection
 * repaints the buttons after paging, tab switches, unlocks and ad-availability updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Pony;
using Assets.Code.Screens.enums;
using Assets.Code.Utils;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Extensions.UIExts;
using static com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.Screens {
public class PonyCustomizeScreen : ScreenBehaviour {
  // Main State
  public SkeletonAnimation ponyAnimation;
  public AtlasAsset atlasAsset;

  public UIClickForwarder play, random, prevButton, nextButton;

  /// <summary>
  /// Does all wiring in its constructor and exposes play, buyAll and onLockedItemClick so other
  /// code can react to them.
  /// </summary>
  public class Init : DefaultScreen, IUsableScreen {
    private readonly PonyCustomizeScreen backing;
    private readonly LORVARELAnalytics analytics;
    private readonly IRxVal<Option<LORVARELAds>> adsRx;
    private readonly Action refreshSelection;
    public readonly com.beltelor.LORVARELLib.Reactive.IObservable<Unit> onLockedItemClick;
    public override bool useBackground => false;
    private const int ITEMS_PER_PANEL = 6;

    public Init(
      PonyCustomizeScreen backing, IRxVal<bool> unlockedAll, Future<LORVARELAds> adsF, ITLPIAB iab, LORVARELAnalytics analytics
    ) : base(ScreensEnum.PonyCustomize) {
      {
        this.backing = backing;
        this.analytics = analytics;
        // buyAll starts hidden. It is shown only after billing support resolves to a value, and
        // then only while unlockedAll is false.
        backing.buyAll.gameObject.SetActive(false);
        iab.billingSupported.onComplete(supported => {
          if (supported.isNone) return;
          unlockedAll.subscribe(unlocked => backing.buyAll.gameObject.SetActive(!unlocked));
        });
      }

      // Inits
      for (var i = 0; i < backing.colorTabData.Count; i++) {
        // Each color's list position becomes its index, and that index is used as the colorId when
        // items are set and compared. It is NonSerialized, so it exists only after this loop runs.
        backing.colorTabData[i].index = i;
      }

      var unlockables = new PonyUnlockables("pony-unlockables");
      // The skin is static, so each new Init replaces the one any earlier instance used.
      PonyCustomizeScreen.ponySkin = new PonySkin(backing.colorTabData);
      PonyCustomizeScreen.ponySkin.readPrefs();
      PonyCustomizeScreen.ponySkin.apply(backing.ponyAnimation);

      var itemClick = new Subject<PonyItemButton>();
      var buttons = new List<PonyItemButton>();
      for (var i = 0; i < ITEMS_PER_PANEL; i++) {
        var button = GameObject.Instantiate(backing.itemButtonPrefab);
        button.transform.SetParent(backing.itemsPanel, false);
        // A click on an empty slot, one past the end of the tab's list, is ignored because its
        // item is null.
        button.gameObject.uiClick().subscribe(_ => {
          if (button.item != null) {
            itemClick.push(button);
          }
        });
        buttons.Add(button);
      }

      // Must run before refreshSelection is first called, since refreshSelection reads
      // rxTab.value.
      var rxTab = initTabs(unlockables);
      var selectedIndex = 0;
      // Fills button i with entry selectedIndex + i. For example, with 14 entries and
      // selectedIndex 12, buttons 0–1 show entries 12–13 and buttons 2–5 are cleared.
      refreshSelection = () => {
        var items = rxTab.value._3;
        if (items.Count == 0) {
          return;
        }
        if (selectedIndex < 0) selectedIndex = 0;
        // An index past the end is clamped to the last entry, so a page may start on that entry
        // alone.
        if (!(selectedIndex < items.Count)) selectedIndex = items.Count - 1;
        for (var i = 0; i < ITEMS_PER_PANEL; i++) {
          var realI = selectedIndex + i;
          var button = buttons[i];
          if (!(realI < items.Count)) {
            button.item = null;
            button.setEquipped(false);
          } else {
            var item = items[realI];
            button.item = item;
            // An entry counts as equipped when an active skin item has the same name and color
            // index.
            var isEquipped =
                PonyCustomizeScreen.ponySkin.activeItems.Values.Any(pid => 
                  pid.name == item.item.name && pid.colorId == item.colorData.index
                );
            button.setEquipped(isEquipped);
            var lockType = PonyItemButton.LockType.UNLOCKED;
            // An entry shows as locked only when not everything is unlocked, it isn't equipped and
            // it isn't individually unlocked. hasIncentivized stays false until the subscription
            // in onBecomeActive reports otherwise.
            if (!unlockedAll.value && !isEquipped && !unlockables.isUnlocked(new PonyItemData(item))) {
              lockType = hasIncentivized ? PonyItemButton.LockType.GET_FREE : PonyItemButton.LockType.GET_PREMIUM;
            }
            button.setLockType(lockType);
          }
        }
        backing.prevButton.gameObject.SetActive(selectedIndex > 0);
        // Next is shown while entries exist beyond the current page. With 12 entries, it is shown
        // at index 0 (0 < 6) and hidden at index 6.
        backing.nextButton.gameObject.SetActive(selectedIndex < items.Count - ITEMS_PER_PANEL);
      };

      adsRx = adsF.toRxVal();
      // A tab switch always returns to the first page.
      rxTab.subscribe(_ => {
        selectedIndex = 0;
        refreshSelection();
      });
      backing.prevButton.onClick.subscribe(_ => {
        selectedIndex -= ITEMS_PER_PANEL;
        refreshSelection();
      });
      backing.nextButton.onClick.subscribe(_ => {
        selectedIndex += ITEMS_PER_PANEL;
        refreshSelection();
      });
      unlockedAll.subscribe(_ => refreshSelection());
      refreshSelection();

      var onLockedItemClick = new Subject<Unit>();
      // This local subject also backs the public field. It is pushed when a locked item is clicked
      // and no ads value is present.
      this.onLockedItemClick = onLockedItemClick;
      itemClick.subscribe(button => {
        var item = button.item;
        if (unlockables.isUnlocked(new PonyItemData(item)) || unlockedAll.value) {
          addOrRemoveItem(item);
          refreshSelection();
          button.sparkle();
        }
        // Level editor or unity editor shortcut
        else if (
          Application.isEditor
          || Application.platform == RuntimePlatform.WindowsPlayer
        ) {
          // This path only unlocks the item; equipping it takes a second click.
          unlockables.unlock(new PonyItemData(item));
          refreshSelection();
        }
        else {
          var adsO = adsF.value;
          adsO.voidFold(
            () => onLockedItemClick.push(F.unit),
            ads => {
              // Unlocks only when the video was watched to completion, but refreshes either way.
              foreach (var showRes in ads.showRewarded(this.analyticsScreenName())) {
                showRes.videoWatched.onComplete(complete => {
                  if (complete) unlockables.unlock(new PonyItemData(item));
                  refreshSelection();
                });
              }
            }
          );
        }
      });
      // Resets the skin, then passes each item yielded by random() from a tab's unlocked entries
      // through addOrRemoveItem, so the category rules below still apply.
      backing.random.onClick.subscribe(_ => {
        PonyCustomizeScreen.ponySkin.resetToDefault();
        foreach (var allTabItem in allTabItems) {
          var items = allTabItem
                     .Where(item => unlockables.isUnlocked(new PonyItemData(item)))
                     .ToArray();
          foreach (var item in items.random()) addOrRemoveItem(item);
        }
        refreshSelection();
      });
    }

    /// <summary>
    /// Holds one entry list per tab, in tabsData order. initTabs fills it and the random button
    /// reads it.
    /// </summary>
    private readonly List<List<ItemWithColor>> allTabItems = new List<List<ItemWithColor>>();

    private ISubscription incentivizedAdSubscription = Subscription.empty;
    public override void onBecomeActive() {
      base.onBecomeActive();
      // The subscription is replaced on each activation and released in disable. hasIncentivized
      // is forced to true when TestingShortcuts is enabled.
      incentivizedAdSubscription = IncentivizedScreenHelper.hasIncentivized(adsRx).subscribe(hasInc => {
        analytics.report(new AE_LORVARELAds_IncentivizedButtonRender(hasInc, this.analyticsScreenName()));
        hasIncentivized = hasInc || TestingShortcuts.enabled;
        refreshSelection();
      });
    }
    public override void disable() {
      base.disable();
      incentivizedAdSubscription.unsubscribe();
    }

    private bool hasIncentivized;

    public override GameObject gameObject => backing.gameObject;
    public UIClickForwarder play => backing.play;
    public UIClickForwarder buyAll => backing.buyAll;

    /// <summary>
    /// Category rules: in exactly-one categories the category is cleared and the item is always
    /// set, so it can't be removed. In at-most-one categories the category is cleared first, then
    /// the item is set, or left removed if it was already present. Other items toggle
    /// independently. Additional names follow the main item.
    /// </summary>
    void addOrRemoveItem(ItemWithColor item) {
      var itemName = item.item.name;
      var itemColorIndex = item.colorData.index;

      // Main shit
      var itemCategory = PonySkin.getItemCategory(itemName);
      var needsExactlyOne = PonySkin.mustContainExactlyOne.Contains(itemCategory);
      var needsAtMostOne = needsExactlyOne || PonySkin.canContainOneOrZero.Contains(itemCategory);
      var itemExistsInSkin = PonyCustomizeScreen.ponySkin.containsItem(itemName, itemColorIndex);
      // Set or remove the category back to default
      if (needsAtMostOne) {
        PonyCustomizeScreen.ponySkin.removeWithPrefix(itemCategory);
      }
      // Remove the item or set the new item
      if (itemExistsInSkin && !needsExactlyOne) {
        PonyCustomizeScreen.ponySkin.removeItem(itemName);
        foreach (var name in item.item.additionalNames) {
          PonyCustomizeScreen.ponySkin.removeItem(name);
        }
      } else {
        PonyCustomizeScreen.ponySkin.setItem(itemName, itemColorIndex);
        foreach (var name in item.item.additionalNames) {
          PonyCustomizeScreen.ponySkin.setItem(name, itemColorIndex);
        }
      }

      // Horns and legs
      if (itemName.StartsWithFast("galva", false)) {
        PonyCustomizeScreen.ponySkin.setItem("kunas", itemColorIndex);
      }

      // The skin is saved before it is applied, so prefs match what is shown.
      PonyCustomizeScreen.ponySkin.savePrefs();
      PonyCustomizeScreen.ponySkin.apply(backing.ponyAnimation);
    }

    private IRxRef<Tpl<PonyTabButton, TabData, List<ItemWithColor>>>
    initTabs(PonyUnlockables unlockables
    ) {
      IRxRef<Tpl<PonyTabButton, TabData, List<ItemWithColor>>> activeTab = null;

      foreach (var tabData in backing.tabsData) {
        // Compute stuff

        var items = new List<ItemWithColor>();
        // col counts item-color pairs, wrapping to a new row after six. Pairs at rows 1–2, columns
        // 1–3 are unlocked for free. That means list positions 1–3 and 7–9 are free, and 4–6 and
        // 10 onward are not.
        var row = 1;
        var col = 0;
        foreach (var item in tabData.items) {
          foreach (var color in backing.colorTabData) {
            // An item pairs only with colors whose category equals its own.
            if (item.category != color.category) continue;

            col += 1;
            if (col > ITEMS_PER_PANEL) {
              col = 1; row += 1;
            }

            var customisedItem = new ItemWithColor(item, color);
            items.Add(customisedItem);
            if (row <= 2 && col <= ITEMS_PER_PANEL / 2) {
              unlockables.unlock(new PonyItemData(customisedItem));
            }
          }
        }
        allTabItems.Add(items);

        // Init the tab button
        var button = GameObject.Instantiate(backing.tabButtonPrefab);
        button.transform.SetParent(backing.tabBar, false);
        button.setIcon(tabData.tabIcon);

        if (activeTab == null) {
          // The first tab in tabsData becomes the initially active tab.
          activeTab = RxRef.a(t(button, tabData, items));
        }
        // The click captures this iteration's button, tabData and items.
        button.gameObject.uiClick().subscribe(_ => activeTab.value = t(button, tabData, items));
      }
      // On each change the previous tab button is deactivated, and the subscription below
      // activates the new one.
      activeTab.changes().subscribe(t => 
        t.ua((prev, next) => prev._1.setActive(false))
      );

      activeTab.subscribe(next => {
        next._1.setActive(true);
      });
      return activeTab;
    }
  }

  // Helper classes in order to be serializable by unity
  [Serializable]
  public class ColorTabData {
    /// <summary>
    /// Matched against ItemData.category to decide which colors an item is offered in.
    /// </summary>
    public int category = 0;
    public Color colorLight = Color.white;
    public Color colorDark = Color.white;
    public Material material;
    [NonSerialized] public int index;
  }

  [Serializable]
  public class TabData {
    public Sprite tabIcon;
    public List<ItemData> items;
  }

  [Serializable]
  public class ItemData {
    [SpineSlot] public string name;
    [SpineSlot] public string[] additionalNames;
    [SpineAtlasRegion] public string atlasRegion;
    public int category;
    public float iconScale = 1;
  }

  /// <summary>
  /// One selectable entry: an item paired with one color. Unlock checks wrap it in PonyItemData.
  /// </summary>
  public class ItemWithColor {
    public ItemData item;
    public ColorTabData colorData;

    public ItemWithColor(ItemData item, ColorTabData colorData) {
      this.item = item;
      this.colorData = colorData;
    }
  }
  
  // Item Tabs
  public List<TabData> tabsData;
  public PonyTabButton tabButtonPrefab;
  public RectTransform tabBar;

  // Item Buttons
  public PonyItemButton itemButtonPrefab;
  public RectTransform itemsPanel;
  public List<ColorTabData> colorTabData;
  // Color Buttons
  public Image colorButtonPrefab;
  public RectTransform colorBar;
  public UIClickForwarder buyAll;
  /// <summary>
  /// Shared static skin state, assigned by Init and read by every handler above.
  /// </summary>
  [NonSerialized] public static PonySkin ponySkin;
}
}
