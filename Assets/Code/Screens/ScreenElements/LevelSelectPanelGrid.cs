/*
 * Lays level buttons out on carousel pages cloned from a grid template, levelsPerScreen to a page,
 * and wires the optional previous/next buttons and pagination bar to the carousel.
 */
using JetBrains.Annotations;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using Assets.Code.UI;
using game_general.Utils.Behaviours;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.ScreenElements {
  public class LevelSelectPanelGrid : LevelSelectPanelBase, IWorldBoundedScreenElement {
    [SerializeField] GameObject grid;
    [SerializeField] LevelButton button;
    [SerializeField, Group("Optional")] GameObject prevPage, nextPage;
    [SerializeField, Group("Optional")] BlockBar pagination;
    int totalPages => carousel.elements.Count;
    [SerializeField] Carousel carousel;
    [SerializeField] int levelsPerScreen = 12;

    [SerializeField] int carouselOffset;
    [SerializeField] int carouselMinDistance;

    protected override void OnRectTransformDimensionsChange() {
      var rectTransform = (RectTransform) transform;
      // Both page gaps become half the panel width plus carouselOffset, but never less than
      // carouselMinDistance: width 800, offset 100 and minimum 300 give 500.
      carousel.SpaceBetweenSelectedAndAdjacentPages = carousel.SpaceBetweenOtherPages = Mathf.Max(
        carouselMinDistance, rectTransform.rect.width / 2 + carouselOffset);
    }

    protected override void createButtons(int levels) {
      for (var i = 0; i < levels; i++) {
        // A new page starts at every multiple of levelsPerScreen; with 30 levels and 12 per page,
        // pages start at 0, 12 and 24, and level 25 lands on page 25 / 12 = 2.
        if (i % levelsPerScreen == 0) {
          var page = grid.clone(parent: carousel.transform);
          page.SetActive(true);
          carousel.elements.Add(page);
        }
        addButton(button.clone(parent: carousel.elements[i / levelsPerScreen].transform));
      }
      // The templates are hidden only after all clones exist; the clones themselves were set
      // active.
      grid.SetActive(false);
      button.gameObject.SetActive(false);
      foreach (var go in F.opt(prevPage)) go.uiClick().subscribe(goToPrevPage);
      foreach (var go in F.opt(nextPage)) go.uiClick().subscribe(goToNextPage);
      foreach (var bar in F.opt(pagination)) {
        bar.maxActions = (uint) totalPages;
        bar.click.subscribe(gotoPage);
        carousel.page.subscribe(clickedPage);
      }
      carousel.setPage(0, animated: false);
    }

    void goToPrevPage(Unit a) => carousel.prevPage();
    void goToNextPage(Unit a) => carousel.nextPage();

    /// <summary>
    /// The pagination bar counts from 1 while the carousel counts from 0, hence the shift here and
    /// the opposite one in clickedPage.
    /// </summary>
    void gotoPage(int number) => carousel.setPage(number - 1);

    void clickedPage(int index) {
      pagination.activeActions = index + 1;
    }
  }
}
