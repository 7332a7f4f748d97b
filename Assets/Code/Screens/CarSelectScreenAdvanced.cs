/*
 * Builds a car selection carousel in which every skin model in the world must carry an
 * AdvancedCarBinding prefab. One display button is cloned per car into the base class's carousel.
 * The carousel's page index then drives which car's lock state, star requirement and four stat
 * sliders are shown. The play and center buttons report the selected skin through the base click
 * stream only when that car is unlocked, while the prev and next buttons page the carousel.
 * createScreen passes only the world, camera and mouse stream on and ignores the other arguments.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Cars;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.Forwarded;
using Code.Screens.Forwarded;
using com.beltelor.ObroVia.Analytics;
using JetBrains.Annotations;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Data.typeclasses.Str;

namespace Assets.Code.Screens {
  public class CarSelectScreenAdvanced : CarSelectScreenBase {
    [SerializeField] CarSpritesDisplay button; 
    [SerializeField] UIClickForwarder nextButton, prevButton, centerButton;
    [SerializeField] GameObject playButton, locked;
    [SerializeField] Text requiredStars;
    [SerializeField] Slider stat1, stat2, stat3, stat4;
    
    public override CarSelectScreenBase.Init createScreen(
      WorldModel world, IGameSpecificConfig config, Future<LORVARELAds> adsF, LORVARELAnalytics analytics, 
      Option<CarUnlocksController> carUnlocksControllerOpt,
      Camera canvasCamera, IRxVal<ScreenPosition> mouse,
      Option<Ads.GreedyGame.GreedyGamePromotion.Init> ggPromotion
    ) => new Init(this, world, canvasCamera, mouse);

    public class Init : CarSelectScreenBase.Init {
      private readonly CarSelectScreenAdvanced backing;
      private readonly WorldModel world;
      public override GameObject gameObject => backing.gameObject;
      
      /// <summary>
      /// Each entry pairs a skin model with its binding, in world order. The carousel page index is
      /// used directly as an index into this array.
      /// </summary>
      private readonly ImmutableArray<Tpl<CarsSkinModel, AdvancedCarBinding>> cars; 
      private int itemCount => cars.Length;

      public Init(
        CarSelectScreenAdvanced backing, WorldModel world, 
        Camera canvasCamera, IRxVal<ScreenPosition> mouse
      ) : base(backing, canvasCamera, mouse) {
        this.backing = backing;
        this.world = world;

        cars = world.carsSkinModels
                    .map(model => {
                      // A prefab of any other binding type aborts construction with an exception
                      // naming the prefab.
                      if (!(model.prefab is AdvancedCarBinding advancedCar)) {
                        throw new Exception(
                          $"Car {model.prefab.name} should be {typeof(AdvancedCarBinding).Name}"
                        );
                      }

                      return F.t(model, advancedCar);
                    });

        foreach (var t in cars) {
          var button = Instantiate(backing.button);
          button.transform.SetParent(carousel.transform, false);
          // Each clone is moved to the first sibling position, so later cars come before earlier
          // ones in the hierarchy, while carousel.elements still receives them in array order.
          button.transform.SetAsFirstSibling();
          button.setCar(t._2, 30f);
          button.showCarSprite.value = true;
          button.GetComponent<Image>().sprite = t._2.stats.buttonImage;
          carousel.elements.Add(button.gameObject);
        }
        
        // The template button is hidden after cloning so only the clones are visible.
        backing.button.gameObject.SetActive(false);
        backing.playButton.uiClick().subscribe(_ => carSelected());
        backing.centerButton.onClick.subscribe(_ => carSelected());
        backing.prevButton.onClick.subscribe(_ => carousel.prevPage());
        backing.nextButton.onClick.subscribe(_ => carousel.nextPage());
        carousel.page.subscribe(refresh);
        // One page per car.
        pageCount.value = itemCount;
      }

      void carSelected() {
        var t = cars[carousel.page.value];
        // A click on a locked car is ignored and nothing is pushed.
        if (world.isCarUnlocked(t._2)) {
          _carClick.push(t._1);
        }
      }

      void refresh(int selectedIndex) {
        // Keeps the index within 0 to itemCount-1; for example, with 5 cars a page value of 7
        // becomes 4.
        selectedIndex = Mathf.Clamp(selectedIndex, 0, itemCount - 1);

        // Prev hides on the first car and next on the last, so with a single car both are hidden.
        backing.prevButton.gameObject.SetActive(selectedIndex > 0);
        backing.nextButton.gameObject.SetActive(selectedIndex < itemCount - 1);

        var t = cars[selectedIndex];
        var currentCar = t._2;

        var isCarUnlocked = world.isCarUnlocked(currentCar);
        backing.playButton.SetActive(isCarUnlocked);
        backing.locked.SetActive(!isCarUnlocked);
        
        backing.requiredStars.gameObject.SetActive(!isCarUnlocked);
        // Shows total stars over the car's unlock requirement, such as 12/30. The text is set even
        // when the label is hidden.
        backing.requiredStars.text = $"{world.totalStars.value.s()}/{currentCar.unlockStars.s()}";

        setSlider(backing.stat1, currentCar, st => st.acceleration);
        setSlider(backing.stat2, currentCar, st => st.maxSpeed);
        setSlider(backing.stat3, currentCar, st => st.tilt);
        setSlider(backing.stat4, currentCar, st => st.wheelsFriction);
      }

      private void setSlider(Slider slider, AdvancedCarBinding currentCar,
        Func<CarAdvancedStats, float> getParameter) {
        // Minimum and maximum are recomputed across all cars on every call, so the slider shows a
        // car's position relative to the others rather than an absolute value.
        var allStats = cars.Select(tpl => tpl._2.stats).ToList();
        var maxValueF = allStats.Max(getParameter);
        var minValueF = allStats.Min(getParameter);

        var carParamF = getParameter(currentCar.stats);

        // InverseLerp maps the value to 0..1 between min and max, and Lerp lifts that into 0.1..1,
        // so the weakest car still shows a tenth of a bar. For example, min 10, max 30 and value
        // 20 give 0.5, which becomes 0.55. If every car has the same value, InverseLerp returns 0
        // and the slider sits at 0.1.
        slider.value = Mathf.Lerp(0.1f, 1, Mathf.InverseLerp(minValueF, maxValueF, carParamF));
      }
    }
  }
}
