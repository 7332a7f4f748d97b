/*
 * Drives a paged car-selection carousel. The MonoBehaviour holds scene references and builds an
 * Init. Init lays unlocked cars out as pooled buttons inside pooled grids, one grid per page, with
 * an optional car-unlock page appended as the last element. It remembers the last chosen SKU in
 * player prefs, rebuilds every page when the screen becomes active and releases them when it is
 * left. When a new car is unlocked, the screen darkens, input is locked, the carousel moves to the
 * car's page and its button scales in; sorting is restored only after the darkening has faded out.
 * PageInstantiator's button list and Init's cars array are appended in the same order, so one
 * index names the same car in both.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Cars;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Utils;
using Code.Screens.Forwarded;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using DG.Tweening;
using game_general.Utils.Behaviours;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens.Forwarded {
  public class CarSelectScreen : CarSelectScreenBase {
    const string GROUP_DARKEN_BACKGROUND = "Darken Background";

    #region Inspector
    /// <summary>
    /// Each borrowed instance becomes one carousel page holding up to itemsPerPage buttons.
    /// </summary>
    [SerializeField, NotNull, FormerlySerializedAs("grid")]
    GameObject gridPrefab;
    [SerializeField, NotNull, FormerlySerializedAs("button")]
    CarButton buttonPrefab;
    [SerializeField, NotNull]
    UIClickForwarder nextButton;
    [SerializeField, NotNull]
    UIClickForwarder prevButton;
    [SerializeField, NotNull]
    BlockBar pagination;
    [SerializeField, NotNull]
    CarUnlockBinding carUnlockPrefab;
    [SerializeField, NotNull]
    ParticleSystem carGreenTextParticlePrefab;
    [SerializeField, NotNull]
    ParticleSystem carScaleOutParticlePrefab;

    /// <summary>
    /// Full-screen overlay faded to 70% black while an unlock is shown, and deactivated once it has
    /// faded back to transparent.
    /// </summary>
    [SerializeField, NotNull, AdvancedInspector.Group(GROUP_DARKEN_BACKGROUND)]
    Image darkenBackground;
    [SerializeField, AdvancedInspector.Group(GROUP_DARKEN_BACKGROUND)]
    float darkenBackgroundTweenDurationS;
    [SerializeField, AdvancedInspector.Group(GROUP_DARKEN_BACKGROUND)]
    Ease darkenBackgroundEase = default(Ease);
    [SerializeField, AdvancedInspector.Group(GROUP_DARKEN_BACKGROUND)]
    Ease lightenBackgroundEase = default(Ease);
    /// <summary>
    /// Its sorting order switches between 1 and 200, so a newly unlocked car's button can be
    /// revealed on top of the overlay.
    /// </summary>
    [SerializeField, NotNull, AdvancedInspector.Group(GROUP_DARKEN_BACKGROUND)]
    Canvas darkenBackgroundCanvas;
    /// <summary>
    /// The arrows' sorting orders drop to 0 while darkened and go to 2 after the fade-out, so the
    /// overlay covers them only during an unlock.
    /// </summary>
    [SerializeField, NotNull]
    Canvas leftArrow;
    [SerializeField, NotNull]
    Canvas rightArrow;
    #endregion

    /// <summary>
    /// Casts the config to FKRsGameConfig and throws when no unlock controller is given, because
    /// the unlock page is built from it.
    /// </summary>
    public override CarSelectScreenBase.Init createScreen(
      WorldModel world, IGameSpecificConfig config, Future<LORVARELAds> adsF, LORVARELAnalytics analytics,
      Option<CarUnlocksController> carUnlocksControllerOpt, Camera canvasCamera, 
      IRxVal<ScreenPosition> mouse, Option<GreedyGamePromotion.Init> ggPromotion
    ) => new Init(
      this, world, (FKRsGameConfig) config, adsF, analytics, carUnlocksControllerOpt.getOrThrow($"{nameof(carUnlocksControllerOpt)} needs to be some for {nameof(CarSelectScreen)}. Yay shitty design!"), canvasCamera, 
      mouse, ggPromotion
    );

    public class Init : CarSelectScreenBase.Init {
      readonly CarSelectScreen backing;
      readonly WorldModel world;
      readonly FKRsGameConfig config;
      /// <summary>
      /// Buttons per grid, and the divisor indexToPage uses to turn a car index into a page.
      /// </summary>
      readonly int itemsPerPage;
      /// <summary>
      /// SKU of the last unlocked car the player selected, stored per world binding prefix and used
      /// to reopen on that car's page.
      /// </summary>
      readonly PrefVal<string> lastSku;
      readonly PageInstantiator pageInstantiator;
      readonly Observable<Unit> onDarkenFadeOut;
      /// <summary>
      /// Set on leaving when the carousel sat on its last element, so initPages reopens at the end,
      /// which is the unlock page when one is shown.
      /// </summary>
      bool whenLeavingScreenWasOnCarUnlockPage;

      public readonly WorldCarUnlocksController carUnlocksData;
      BlockBar pagination => backing.pagination;
      public override GameObject gameObject => backing.gameObject;
      
      /// <summary>
      /// Unlocked cars in button order: pageInstantiator.buttons[i] shows cars[i], which
      /// buttonClicked relies on.
      /// </summary>
      ImmutableArray<CarsSkinModel> cars = ImmutableArray<CarsSkinModel>.Empty;
      /// <summary>
      /// True while an unlock is being shown; it blocks arrows, swipes, car buttons and back.
      /// </summary>
      readonly IRxRef<bool> turnOffControls = RxRef.a(false);
      /// <summary>
      /// Requests the overlay; it is OR-ed with the unlock controller's own animating flag.
      /// </summary>
      readonly IRxRef<bool> darkenBackgroundActive = RxRef.a(false);

      public Init(
        CarSelectScreen backing, WorldModel world, FKRsGameConfig config, Future<LORVARELAds> adsF,
        LORVARELAnalytics analytics, CarUnlocksController carUnlocksController, Camera canvasCamera, IRxVal<ScreenPosition> mouse, Option<GreedyGamePromotion.Init> ggPromotion
      ) : base(backing, canvasCamera, mouse) {
        this.backing = backing;
        this.world = world;
        this.config = config;

        // Starts hidden and fully transparent so the first darkening fades in from zero.
        backing.darkenBackground.gameObject.SetActive(false);
        backing.darkenBackground.color = backing.darkenBackground.color.withAlpha(0f);

        itemsPerPage = config.carSelectCfg.itemsPerPage.toIntClamped();
        lastSku = PrefVal.player
          .str(key: "lastCarSku|" + world.binding.prefix, defaultValue: "", immediate: true);
        var buttonPool = GameObjectPool.a(new GameObjectPool.Init<CarButton>(
          "Car button pool", () => UnityEngine.Object.Instantiate(backing.buttonPrefab),
          parent: backing.transform
        ));

        var gridPool = GameObjectPool.a(new GameObjectPool.Init<GameObject>(
          "Grid pool", () => UnityEngine.Object.Instantiate(backing.gridPrefab),
          parent: backing.transform
        ));

        // Car picked for unlocking in this world, persisted as an optional string keyed by world
        // name.
        var unlockCarData = 
          PrefVal.player.custom($"carToUnlockForWorld|{world.name}", Option<string>.None, SerializedRW.opt(SerializedRW.str))
            .toRxRef();
        // Parented to the carousel so getAllPagesForCarousel can hand it over as the final page.
        CarUnlockBinding carUnlockBinding = UnityEngine.Object.Instantiate(
          backing.carUnlockPrefab, carousel.transform, false
        );

        // unlockedNewCar is passed in so each newly unlocked car gets appended and animated by
        // this screen.
        carUnlocksData = new WorldCarUnlocksController(
          world.carsSkinModels, unlockCarData, carUnlockBinding, adsF,
          IScreenExts.analyticsScreenName(this), unlockedNewCar, analytics, carUnlocksController, 
          ggPromotion.map(promo => new GreedyGameCarSelectData(promo, backing.transform))
        );
        track(carUnlocksData);

        pageInstantiator = new PageInstantiator(
          itemsPerPage, gridPool, buttonPool, carousel.transform, buttonClicked, carUnlocksData
        );
        
        // Arrow clicks are dropped while controls are off; pagination clicks below are not
        // checked.
        track(backing.prevButton.onClick.subscribe(_ => { if (!turnOffControls.value) carousel.prevPage(); }));
        track(backing.nextButton.onClick.subscribe(_ => { if (!turnOffControls.value) carousel.nextPage(); }));
        // Pagination blocks count from 1 and carousel pages from 0, hence the minus and plus one.
        track(backing.pagination.click.subscribe(number => carousel.setPage(number - 1)));
        track(carousel.page.subscribe(index => backing.pagination.activeActions = index + 1));
        track(carousel.page.subscribe(onPageChange));
        track(turnOffControls.subscribe(animating => carousel.swipesEnabled = !animating));

        var darkenFadeOut = new Subject<Unit>();
        onDarkenFadeOut = darkenFadeOut;
        // Turning on shows the overlay, disables controls at once and fades to 0.7 alpha. Turning
        // off runs only if the overlay is visible: controls come back, the overlay hides and
        // onDarkenFadeOut fires only when the fade completes, so listeners see the screen already
        // usable.
        track(darkenBackgroundActive.zip(carUnlocksData.isUnlockAnimating).map(tpl => tpl._1 || tpl._2).subscribe(
          (active) => {
            if (active) {
              backing.darkenBackground.gameObject.SetActive(true);
              turnOffControls.value = true;
              tracker.track(backing.darkenBackground
                .DOColor(Color.black.withAlpha(0.7f), backing.darkenBackgroundTweenDurationS)
                .SetEase(backing.darkenBackgroundEase).toDisposable());
              
              backing.leftArrow.sortingOrder = backing.rightArrow.sortingOrder = 0;
            }
            else if (backing.darkenBackground.gameObject.activeInHierarchy) {
              tracker.track(backing.darkenBackground
                .DOColor(Color.black.withAlpha(0), backing.darkenBackgroundTweenDurationS)
                .SetEase(backing.lightenBackgroundEase)
                .OnComplete(() => {
                  turnOffControls.value = false;
                  backing.darkenBackground.gameObject.SetActive(false);
                  backing.leftArrow.sortingOrder = backing.rightArrow.sortingOrder = 2;
                  darkenFadeOut.push(F.unit);
                }).toDisposable());
            }
          }));
        
        // Starts behind the other canvases; unlockedNewCar raises it to 200 and the fade-out
        // handler lowers it again.
        darkenBackgroundCanvasChangeSortingOrder(false);
        
        if(pagination) {
          // Arrows need at least two pages; the pagination bar shows only for 2 to 10 pages, so
          // with 11 pages only arrows and swipes remain.
          track(pageCount.subscribe(count => {
            backing.leftArrow.enabled = backing.rightArrow.enabled = count >= 2;
            pagination.maxActions = (uint) count;
            pagination.gameObject.SetActive(count <= 10 && count >= 2);
          })); 
        }
        
      }

      void darkenBackgroundCanvasChangeSortingOrder(bool setToFront) {
        backing.darkenBackgroundCanvas.sortingOrder = setToFront ? 200 : 1;
      }

      void onPageChange(int page) {
        refreshVisibleCars(page);
      }


      /// <summary>
      /// Appends the car to cars and to the last grid, or to a new grid if that one is full,
      /// keeping indices aligned. The button and its green text move to the foreground layer above
      /// the overlay, and their previous layers and orders are saved for restoring. The scale-in
      /// tween is created paused and plays only once the carousel has stopped moving.
      /// </summary>
      void unlockedNewCar(CarsSkinModel newCar) {
        cars = cars.Add(newCar);

        var button = pageInstantiator.addNewCar(newCar);
        button.layerOffsetRef.value = new CarSpritesDisplay.LayerOffset(SRSortingLayers.Foreground, 300);
        var fadeOutParticles =
          UnityEngine.Object.Instantiate(backing.carScaleOutParticlePrefab, button.transform, false);
        
        // We need to juggle sorting a bit.
        button.buttonCanvas.overrideSorting = true;
        var greenTextSortingOrderPrev = button.greenTextCanvas.sortingOrder;
        var buttonSortingOrderPrev = button.buttonCanvas.sortingOrder;
        var greenTextSortingLayerPrev = button.greenTextCanvas.sortingLayerID;
        var buttonSortingLayerPrev = button.buttonCanvas.sortingLayerID;
        button.buttonCanvas.sortingLayerID = (int)SRSortingLayers.Foreground;
        button.greenTextCanvas.sortingLayerID = (int)SRSortingLayers.Foreground;
        button.greenTextCanvas.sortingOrder = 400; 
        button.buttonCanvas.sortingOrder = 202;
        
        var pageCount = commitCarouselPages();
        darkenBackgroundActive.value = true;
        
        // The sinusoid scaling would fight the scale tween, so it stays off until the tween
        // completes.
        var animation =
          F.opt(button.GetComponent<SinusoidScale>()); 
        foreach (var anim in animation) {
          anim.enabled = false;
        }
        button.transform.localScale = Vector3.zero;
        var tween = button.transform
          .DOScale(Vector3.one, 1f).OnComplete(() => {
            foreach (var anim in animation) {
              anim.enabled = true;
            }
            
            darkenBackgroundActive.value = false;
            
            var g = UnityEngine.Object.Instantiate(
              backing.carGreenTextParticlePrefab, button.greenTextBackground.transform, false);
            g.transform.localPosition = Vector3.zero;
            // The particle object destroys itself five seconds after its main duration.
            UnityEngine.Object.Destroy(g.gameObject, g.main.duration + 5);
            
            onDarkenFadeOut.subscribeForOneEvent(_ => {
              darkenBackgroundCanvasChangeSortingOrder(false);
              button.layerOffsetRef.value = new CarSpritesDisplay.LayerOffset(SRSortingLayers.Car, 0);
              button.buttonCanvas.sortingLayerID = buttonSortingLayerPrev;
              button.greenTextCanvas.sortingLayerID = greenTextSortingLayerPrev;
              button.buttonCanvas.sortingOrder = buttonSortingOrderPrev;
              button.greenTextCanvas.sortingOrder = greenTextSortingOrderPrev;
              button.buttonCanvas.overrideSorting = false;
              UnityEngine.Object.Destroy(fadeOutParticles.gameObject);
            });
          }).Pause();
        
        // Starts an animated move to the last page, then jumps without animation to the new car's
        // page. If skuToIndex finds no match, pageCount is used as the index and indexToPage turns
        // it into a page.
        carousel.setPage(pageCount - 1, animated: true);

        var newPosition = indexToPage(skuToIndex(newCar.iapData.uniqueId).getOrElse(pageCount));
        carousel.setPage(newPosition, animated: false);
        darkenBackgroundCanvasChangeSortingOrder(true);
        
        turnOffControls.value = true;
        if (carousel.isMoving) {
          carousel.movementComplete.subscribeForOneEvent(_ => {
            tween.Play();
            fadeOutParticles.Play();
          });
        }
        else {
          tween.Play();
          fadeOutParticles.Play();
        }
      }
      void track(IDisposable sub) => tracker.track(sub);

      /// <summary>
      /// The active page and its two neighbours show car sprites; neighbours wrap through
      /// modPositive, so with 4 pages and page 0 active, pages 1 and 3 also show. Only buttons on
      /// the active page get high priority. pageCount includes the unlock page.
      /// </summary>
      void refreshVisibleCars(int activePage) {
        var nextPage = (activePage + 1).modPositive(pageCount.value);
        var prevPage = (activePage - 1).modPositive(pageCount.value);
        for (var i = 0; i < pageInstantiator.buttons.Count; i++) {
          var buttonPage = indexToPage(i);
          var showCarSprite = buttonPage == activePage || buttonPage == nextPage || buttonPage == prevPage;
          pageInstantiator.buttons[i]._1.highPriority.value = buttonPage == activePage;
          pageInstantiator.buttons[i]._1.showCarSprite.value = showCarSprite;
        }
      }
      
      /// <summary>
      /// Pages are rebuilt each time the screen is shown, so the list reflects the current unlocks.
      /// </summary>
      public override void onBecomeActive() {
        base.onBecomeActive();
        carUnlocksData.carUnlockBinding.nextUnlockableCar.showCarSprite.value = true;
        initPages();
      }

      /// <summary>
      /// Releases all buttons and grids back to the pools. The last-element check runs before
      /// base.onLeaveTo.
      /// </summary>
      public override bool onLeaveTo(IUsableScreen newScreen) {
        pageInstantiator.resetState();
        foreach (var button in pageInstantiator.buttons) {
          button._1.showCarSprite.value = false;
        }

        whenLeavingScreenWasOnCarUnlockPage = carousel.page.value == carousel.elements.Count - 1;
        carUnlocksData.carUnlockBinding.nextUnlockableCar.showCarSprite.value = false;
        return base.onLeaveTo(newScreen);
      }

      /// <summary>
      /// Rebuilds the cars list and all pages, applies carousel spacing and scale from config, then
      /// opens on the remembered car's page or the unlock page.
      /// </summary>
      public void initPages() {
        pageInstantiator.resetState();
        cars = getCarList(lastSku.value);
        
        carousel.SpaceBetweenSelectedAndAdjacentPages = config.carSelectCfg.spaceBetweenSelectedAndAdjacentPages;
        carousel.SpaceBetweenOtherPages = config.carSelectCfg.spaceBetweenOtherPages;
        carousel.SelectedPageItemsScale = config.carSelectCfg.selectedPageItemsScale;
        carousel.OtherPagesItemsScale = config.carSelectCfg.otherPagesItemsScale;
        carousel.AdjacentToSelectedPageItemsScale = config.carSelectCfg.adjacentToSelectedPageItemsScale;
        carousel.disableDistantElements = F.some(1300f);
        carousel.wrapCarouselAround = config.carSelectCfg.wrapCarouselAround;

        var lastSkuIndexOpt = skuToIndex(lastSku.value);
        // When the last SKU is not among the unlocked cars, it falls back to the last car if an
        // unlockable car exists, otherwise to the first.
        var lastSkuIndex = lastSkuIndexOpt.getOrElse(carUnlocksData.currentUnlockableCar.isSome ? cars.Length - 1 : 0);
        var lastSkuPosition = indexToPage(lastSkuIndex);

        foreach (var car in cars) {
          pageInstantiator.addNewCar(car);
        }

        var pageCount = commitCarouselPages();
        
        if (whenLeavingScreenWasOnCarUnlockPage) {
          lastSkuPosition = pageCount;
        }
        // With 3 pages, a position of 3 set above clamps to 2, the last element.
        lastSkuPosition = Mathf.Clamp(lastSkuPosition, 0, pageCount - 1);
        
        carousel.setPage(lastSkuPosition, animated: true);
        // Also called directly, so sprite visibility matches the page the carousel ended on.
        onPageChange(carousel.page.value);
        
        // Check if we need to force unlock
        if (carUnlocksData.shouldForceUnlock()) forceUnlock(carUnlocksData);
      }

      /// <summary>
      /// Gives the grids plus the optional unlock page to the carousel and publishes their count to
      /// pageCount, which drives the arrows and the pagination.
      /// </summary>
      int commitCarouselPages() {
        var elements = pageInstantiator.getAllPagesForCarousel();
        carousel.elements = elements;
        pageCount.value = elements.Count;
        return elements.Count;
      }

      /// <summary>
      /// While controls are off, back is consumed and the screen stays.
      /// </summary>
      public override bool handleBack() => turnOffControls.value || base.handleBack();

      /// <summary>
      /// Darkens the screen and jumps to the last element, the unlock page. A finger hint shows
      /// until the first unlock click hides it. Nothing here clears darkenBackgroundActive.
      /// </summary>
      void forceUnlock(WorldCarUnlocksController worldCarUnlocksData) {
        darkenBackgroundActive.value = true;
        worldCarUnlocksData.carUnlockBinding.fingerAnim.gameObject.SetActive(true);
        backing.darkenBackground.color = Color.black.withAlpha(0);
        carousel.setPage(carousel.elements.Count - 1, animated: false);
        track(worldCarUnlocksData.carUnlockBinding.unlockClicked.subscribeForOneEvent(_ => {
          worldCarUnlocksData.carUnlockBinding.fingerAnim.gameObject.SetActive(false);
        }));
      }

      #region Index <=> SKU translation

      /// <summary>
      /// Keeps only unlocked cars in world sort order. If one matches lastSku, removeAt is applied
      /// with its index and the car before wrapping; otherwise the array is wrapped unchanged.
      /// </summary>
      ImmutableArray<CarsSkinModel> getCarList(string lastSku) {
        var cars = world.getSortedCarsSkinModels().Where(model => model._isUnlocked.value).ToArray();
        return cars
               .indexWhere(car => car.iapData.uniqueId == lastSku)
               .fold(cars.createByMove(), idx => {
          var car = cars[idx];
          cars.removeAt(idx, car);
          return cars.createByMove();
        });
      }

      /// <summary>
      /// Linear scan over cars by the prefab's unique id; none when nothing matches.
      /// </summary>
      Option<int> skuToIndex(string sku) {
        for (var i = 0; i < cars.Length; i++) {
          if (cars[i].prefab.iapData.uniqueId == sku) return i.some();
        }
        return F.none<int>();
      }

      /// <summary>
      /// With itemsPerPage 6, index 13 gives page 2.
      /// </summary>
      int indexToPage(int index) => index / itemsPerPage;

      #endregion

      /// <summary>
      /// Clicking a button on another page only scrolls to that page; clicking one on the current
      /// page selects the car. Ignored while controls are off.
      /// </summary>
      void buttonClicked(int index) {
        
        if (turnOffControls.value) return;
        
        var page = indexToPage(index);
        if (page != carousel.page.value)
          carousel.setPage(page);
        else
          carSelected(cars[index], pageInstantiator.buttons[index]._1);
      }

      /// <summary>
      /// Only unlocked cars become the remembered SKU; the click is published either way.
      /// </summary>
      void carSelected(CarsSkinModel car, CarButton button) {
        button.uiDownScale.pointerUp();
        if (car.isUnlocked.value) saveLastCar(car);
        _carClick.push(car);
      }

      public void saveLastCar(string sku) => lastSku.value = sku;
      public void saveLastCar(CarsSkinModel model) => lastSku.value = model.prefab.iapData.uniqueId;
    }

    /// <summary>
    /// Pairs a promotion with the transform its overlay goes under; the screen's own transform is
    /// used.
    /// </summary>
    public struct GreedyGameCarSelectData {
      public readonly GreedyGamePromotion.Init promotion;
      public readonly Transform promoOverlayParent;

      public GreedyGameCarSelectData(GreedyGamePromotion.Init promotion, Transform promoOverlayParent) {
        this.promotion = promotion;
        this.promoOverlayParent = promoOverlayParent;
      }
    }

    /// <summary>
    /// Builds pages from pooled grids and buttons. It keeps each button with its click subscription
    /// so both are released together.
    /// </summary>
    class PageInstantiator {
      readonly int itemsPerPage;
      readonly GameObjectPool<GameObject> gridPool;
      readonly GameObjectPool<CarButton> buttonPool;
      readonly Transform gridParent;
      readonly Action<int> buttonClicked;
      readonly List<GameObject> grids = new List<GameObject>();
      readonly WorldCarUnlocksController carUnlocksData;

      int currentIndex;
      GameObject currentGrid;
      public readonly List<Tpl<CarButton, IDisposable>> buttons = new List<Tpl<CarButton, IDisposable>>();

      public PageInstantiator(
        int itemsPerPage, GameObjectPool<GameObject> gridPool, GameObjectPool<CarButton> buttonPool,
        Transform gridParent, Action<int> buttonClicked, WorldCarUnlocksController carUnlocksData
      ) {
        this.itemsPerPage = itemsPerPage;
        this.gridPool = gridPool;
        this.buttonPool = buttonPool;
        this.gridParent = gridParent;
        this.buttonClicked = buttonClicked;
        this.carUnlocksData = carUnlocksData;
      }
      /// <summary>
      /// Must run before a rebuild. It disposes the click subscriptions so pooled buttons stop
      /// reporting old indices, and returns everything to the pools.
      /// </summary>
      public void resetState() {
        currentIndex = 0;
        foreach (var b in buttons) {
          b._2.Dispose();
          b._1.showCarSprite.value = false;
          buttonPool.release(b._1);
        }
        foreach (var grid in grids) gridPool.release(grid);
        grids.Clear(); buttons.Clear();
      }

      public CarButton addNewCar(CarsSkinModel car) {
        // With itemsPerPage 6, indices 0, 6 and 12 each borrow a new grid; the others go into
        // currentGrid.
        if (currentIndex % itemsPerPage == 0) {
          currentGrid = gridPool.borrow();
          grids.Add(currentGrid);
          currentGrid.transform.SetParent(gridParent, worldPositionStays: false);
          currentGrid.SetActive(true);
        }
        var button = buttonPool.borrow();
        button.transform.SetParent(currentGrid.transform, worldPositionStays: false);
        // Copied so each subscription reports its own index, not the later value of currentIndex.
        var indexClosure = currentIndex;
        var c = button.gameObject.uiClick().subscribe(_ => buttonClicked(indexClosure));
        button.setCar(car.prefab, 30);
        buttons.Add(F.t(button, (IDisposable) c));
        
        currentIndex++;
        return button;
      }

      public List<GameObject> getAllPagesForCarousel() {
        var c = F.none<GameObject>();
        // The unlock page is enabled only while an unlockable car exists, and then comes after all
        // grids.
        var showCarUnlock = carUnlocksData.currentUnlockableCar.isSome;
        var carUnlockSelectionGameObject = carUnlocksData.carUnlockBinding.backing.gameObject;
        carUnlockSelectionGameObject.SetActive(showCarUnlock);
        if (showCarUnlock) c = carUnlockSelectionGameObject.some();
        return grids.Concat2(c.asEnum()).ToList();
      } 
    }
  }
}
