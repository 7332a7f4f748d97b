/*
 * Runs an age and gender picker: Init shows a scrolling year list with a blank entry, moved by
 * arrow clicks or slide gestures, plus boy and girl toggles. Each change goes through
 * updateDisplay, which wraps the selection and lights OK only when both a year and a gender are
 * chosen. Pressing OK then completes dateAndGenderSelected once with December 31 of the chosen
 * year and the gender; otherwise the missing controls are pulsed as a hint.
 */
using System;
using System.Collections.Generic;
using Assets.Code;
using Assets.Code.Sounds;
using Code.UI;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Code.Init {
  public class AgeGate : MonoBehaviour {
    [SerializeField, NotNull] UIClickForwarder left;
    [SerializeField, NotNull] UIClickForwarder right;
    [SerializeField, NotNull] UIClickForwarder boy;
    [SerializeField, NotNull] UIClickForwarder girl;
    [SerializeField, NotNull] UIClickForwarder ok;
    
    /// <summary>
    /// Pulsed when OK is pressed while the blank year entry is selected.
    /// </summary>
    [SerializeField, NotNull] Transform[] elementsToScale;
    [SerializeField, NotNull] Text text1;
    [SerializeField, NotNull] Text text2;
    [SerializeField, NotNull] Text text3;
    [SerializeField, NotNull] SlideTickerForwarder slideTicker;
    [SerializeField, NotNull] SoundInfo clickSound;

    [SerializeField, NotNull] GameObject okActive;
    [SerializeField, NotNull] GameObject okInactive;
    
    [SerializeField, NotNull] GameObject boyActive;
    [SerializeField, NotNull] GameObject boyInactive;
    
    [SerializeField, NotNull] GameObject girlActive;
    [SerializeField, NotNull] GameObject girlInactive;
    
    public class Init {
      readonly AgeGate binding;
      /// <summary>
      /// The list runs from startYear to splitAfter, then one blank entry, then splitAfter+1 to the
      /// current year.
      /// </summary>
      const int startYear = 1900;
      const int splitAfter = 2000;
      /// <summary>
      /// Can leave the list's range after a step; updateDisplay wraps it back before anything reads
      /// it.
      /// </summary>
      int currentElementIdx;

      public readonly Future<Tpl<DateTime, Gender>> dateAndGenderSelected;
      readonly List<Option<int>> elements = new List<Option<int>>();
      Option<Gender> gender = Option<Gender>.None;

      public Init(AgeGate binding, Option<DateTime> dateOfBirthOpt) {
        this.binding = binding;
        binding.gameObject.SetActive(true);
        var currentYear = DateTime.Now.Year;
        for (int i = startYear; i <= splitAfter; i++) elements.Add(F.some(i));
        elements.Add(F.none<int>());
        // The blank entry sits at index 101 (1900–2000 fill indices 0–100), so without a stored
        // date the picker starts on the blank.
        currentElementIdx = elements.Count - 1;
        for (int i = splitAfter + 1; i <= currentYear; i++) elements.Add(F.some(i));
        foreach (var dateOfBirth in dateOfBirthOpt) {
          // Skips the blank entry for later years: 1990 maps to 90, and 2005 maps to 105 + 1 =
          // 106. Years outside the list are wrapped by updateDisplay.
          currentElementIdx = dateOfBirth.Year - startYear + (dateOfBirth.Year > splitAfter ? 1 : 0);
        }

        updateDisplay();

        // Zero ticks are dropped and the sign flipped, so the slide direction moves the index the
        // opposite way.
        var slideTicks = binding.slideTicker.onSlideTick
        .filter(t => t._1 != 0)
        .map(t => -t._1);

        // Slides and left/right clicks merge into one stream of index steps.
        slideTicks
        .join(binding.left.onClick.map(_ => -1))
        .join(binding.right.onClick.map(_ => 1))
        .subscribe(pages => {
          currentElementIdx += pages;
          updateDisplay();
        });

        // The click sound follows slide ticks only, played via onceEvery at most about every 0.15
        // s of real time.
        slideTicks.onceEvery(0.15f.seconds(), TimeScale.RealTime)
        .subscribe(_ => SoundInfoExts.playIfSet(binding.clickSound));

        Promise<Tpl<DateTime, Gender>> selected;
        dateAndGenderSelected = Future<Tpl<DateTime, Gender>>.async(out selected);

        // Paused with auto-kill off so the same tween can be restarted on each rejected OK; two
        // yoyo loops scale up and back.
        Func<Transform, float, Tweener> buttonScaleUpAnimation =
          (t, scale) => t.DOScale(scale, 0.1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad).SetAutoKill(false).Pause();
        var arrowAnimations = binding.elementsToScale.map(t => buttonScaleUpAnimation(t, 1.5f));
        var boyAnim = buttonScaleUpAnimation(binding.boyInactive.transform, 1.2f);
        var girlAnim = buttonScaleUpAnimation(binding.girlInactive.transform, 1.2f);

        // Choosing a gender shows that button's active object and the other button's inactive one.
        binding.boy.onClick.map(_ => Gender.Male).join(binding.girl.onClick.map(_ => Gender.Female))
        .subscribeWhileAlive(binding.gameObject, g => {
          gender = g.some();
          updateDisplay();
          var isBoy = g == Gender.Male;
          binding.boyActive.gameObject.SetActive(isBoy);
          binding.boyInactive.gameObject.SetActive(!isBoy);
          binding.girlActive.gameObject.SetActive(!isBoy);
          binding.girlInactive.gameObject.SetActive(isBoy);
        });

        binding.ok.onClick.subscribeWhileAlive(binding.gameObject, _ => {
          var selectedYear = elements[currentElementIdx];
          // Some only when both a year and a gender are set.
          var tplOpt = selectedYear.zip(gender);
          tplOpt.voidFold(
            () => {
              // Pulses only the controls that still lack a value.
              if (selectedYear.isNone) {
                foreach (var animation in arrowAnimations) animation.Restart();
              }

              if (gender.isNone) {
                boyAnim.Restart();
                girlAnim.Restart();
              }
            },
            tpl => tpl.ua((year, gender) => selected.tryComplete(F.t(new DateTime(year, 12, 31), gender)))
          );
        });
      }

      /// <summary>
      /// Wraps first so the array reads below and the next input step start from a valid index.
      /// </summary>
      void updateDisplay() {
        currentElementIdx = wrapElement(currentElementIdx);
        // Neighbours wrap too, so the first year shows the last entry above it.
        binding.text1.text = elementDisplayText(currentElementIdx - 1);
        binding.text2.text = elementDisplayText(currentElementIdx);
        binding.text3.text = elementDisplayText(currentElementIdx + 1);
        var isOKActive = elements[currentElementIdx].isSome && gender.isSome;
        binding.okActive.SetActive(isOKActive);
        binding.okInactive.SetActive(!isOKActive);
      }

      string elementDisplayText(int elementIdx) {
        var e = elements[wrapElement(elementIdx)];
        // The blank entry displays as dashes.
        return e.map(a => a.ToString()).getOrElse("----");
      }

      /// <summary>
      /// Example: -1 becomes Count - 1, and Count becomes 0.
      /// </summary>
      int wrapElement(int elementIdx) {
        while (elementIdx < 0) elementIdx += elements.Count;
        while (elementIdx >= elements.Count) elementIdx -= elements.Count;
        return elementIdx;
      }
    }
  }
}
