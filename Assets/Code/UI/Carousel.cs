/*
 * Lays out elements in a horizontal row around a selected page, scaling each by its distance from
 * that page. setPage stores the wrapped or clamped index and starts movement. nextPage, prevPage
 * and swipes also go through setPage. Update then eases every element toward its target each
 * frame. Once all elements are within 1 unit, it snaps them, stops and pushes movementComplete.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI {
  public class Carousel : MonoBehaviour, IMB_Update, IDragHandler, IEndDragHandler {
    public float SpaceBetweenSelectedAndAdjacentPages = 500, SpaceBetweenOtherPages = 400;
    public float SelectedPageItemsScale = 1, AdjacentToSelectedPageItemsScale = 0.7f, OtherPagesItemsScale = 0.7f;
    public bool wrapCarouselAround;
    [SerializeField] float moveSpeed = 10, swipeDistance = 50;

    public List<GameObject> elements = new List<GameObject>();
    /// <summary>
    /// When set, an element is active only if its target x is within this distance of the centre.
    /// </summary>
    public Option<float> disableDistantElements = Option<float>.None;
    public bool swipesEnabled = true;
    public bool isMoving { get; private set; }

    readonly IRxRef<int> _page = RxRef.a(0);
    public IRxVal<int> page => _page;
    readonly Subject<Unit> _movementComplete = new Subject<Unit>();
    public IObservable<Unit> movementComplete => _movementComplete;
    float dragged;

    public void nextPage() => setPage(_page.value + 1);
    public void prevPage() => setPage(_page.value - 1);

    public void setPage(int index, bool animated = true) {
      var count = elements.Count;
      if (count == 0) return;
      // Example with 5 elements: index -1 wraps to (-1 % 5 + 5) % 5 = 4, or clamps to 0 without
      // wrapping; index 7 gives 2 or 4.
      _page.value = wrapCarouselAround ? (index % count + count) % count : Mathf.Clamp(index, 0, count - 1);
      isMoving = true;
      // t = 1 lerps straight to the targets, so a non-animated change arrives and fires
      // movementComplete within this call.
      if (!animated) move(1);
    }

    public void Update() {
      // With moveSpeed 10 and a 0.016 s frame, t is 0.16, so each frame covers 16% of the
      // remaining distance; a long frame caps t at 1.
      if (isMoving) move(Mathf.Min(1, Time.deltaTime * moveSpeed));
    }

    void move(float t) {
      var arrived = true;
      for (var i = 0; i < elements.Count; i++) {
        var d = distance(i);
        // Distance 0 sits at x = 0; distance ±1 at 500; distance ±3 at 500 + 2 × 400 = 1300 with
        // the default spacing.
        var x = d == 0 ? 0 : SpaceBetweenSelectedAndAdjacentPages + (Mathf.Abs(d) - 1) * SpaceBetweenOtherPages;
        var target = new Vector3(d < 0 ? -x : x, 0);
        var scale = Vector3.one * (d == 0 ? SelectedPageItemsScale : Mathf.Abs(d) == 1 ? AdjacentToSelectedPageItemsScale : OtherPagesItemsScale);
        var tr = elements[i].transform;
        tr.localPosition = Vector3.Lerp(tr.localPosition, target, t);
        tr.localScale = Vector3.Lerp(tr.localScale, scale, t);
        if ((tr.localPosition - target).magnitude > 1) arrived = false;
        else tr.localPosition = target;
        foreach (var max in disableDistantElements) elements[i].SetActive(Mathf.Abs(target.x) <= max);
      }
      if (!arrived) return;
      isMoving = false;
      _movementComplete.push(F.unit);
    }

    int distance(int index) {
      var count = elements.Count;
      var d = index - _page.value;
      // Wrapping takes the shorter way round: with 5 elements and page 0, index 4 gives d = 4 > 2,
      // so d becomes -1. With 4 elements, d = 2 is left as is.
      if (wrapCarouselAround && Mathf.Abs(d) > count / 2) d += d < 0 ? count : -count;
      return d;
    }

    public void OnDrag(PointerEventData eventData) => dragged += eventData.delta.x;

    public void OnEndDrag(PointerEventData eventData) {
      if (swipesEnabled && Mathf.Abs(dragged) >= swipeDistance) {
        // A leftward drag of at least swipeDistance goes to the next page, and a rightward one to
        // the previous page.
        if (dragged < 0) nextPage(); else prevPage();
      }
      dragged = 0;
    }
  }
}
