/*
 * Turns vertical drag into whole ticks. Each drag event adds its y delta. Once the total reaches
 * pixelsPerTick in either direction, the whole tick count is pushed together with the leftover
 * pixels. The pushed ticks are removed from the total. Ending a drag discards the leftover.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Code.UI {
  /// <summary>Turns a vertical swipe into ticks: _1 is how many pages were swiped since the last tick.</summary>
  public class SlideTickerForwarder : MonoBehaviour, IDragHandler, IEndDragHandler {
    [SerializeField] float pixelsPerTick = 60;

    readonly Subject<Tpl<int, float>> _onSlideTick = new Subject<Tpl<int, float>>();
    public com.beltelor.LORVARELLib.Reactive.IObservable<Tpl<int, float>> onSlideTick => _onSlideTick;
    float dragged;

    public void OnDrag(PointerEventData eventData) {
      dragged += eventData.delta.y;
      // The cast truncates toward zero: with 60 px per tick, 150 px gives 2 ticks and 30 left
      // over, while -70 px gives -1 tick and -10 left over.
      var pages = (int) (dragged / pixelsPerTick);
      if (pages == 0) return;
      dragged -= pages * pixelsPerTick;
      _onSlideTick.push(F.t(pages, dragged));
    }

    public void OnEndDrag(PointerEventData eventData) => dragged = 0;
  }
}
