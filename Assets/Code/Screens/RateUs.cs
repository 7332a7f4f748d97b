/*
 * Runs a "rate this game" prompt. A mascot slides in with two speech bubbles, then a chain of
 * modal dialogs asks whether the player likes the game and leads either to the store link or to a
 * feedback form. Play time builds up across sessions in a player pref: the total saved at init
 * plus Time.time, written back every 60 seconds. The prompt can only be shown once init(Future,
 * config, pool) has received a non-empty rate link and onCfgLoad has run. After that, show needs
 * the play time to reach the configured delay and no earlier answer to have set the completed
 * flag, unless it is forced. Every dialog's close action leads to hide.
 */
using System;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.enums;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.ObroVia;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using DG.Tweening;
using Assets.Code.Configuration;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Configuration;


namespace Assets.Code.Screens
{
    public class RateUs : MonoBehaviour
    {
        [SerializeField] GameObject mascot;
        [SerializeField] Animator mascotAnimator;
        [SerializeField] Transform mascotPosSmall;
        [SerializeField] Transform mascotPosBig;
        [SerializeField] RectTransform dialogPosSmall;
        FloatingWindow mascotInfoWindow;
        FloatingWindow mascotInfoWindow2;

        /// <summary>
        /// Seconds to wait in animateIn between the "Hello" bubble and the second bubble.
        /// </summary>
        const float DELAY_BETWEEN_MASCOT_INFOS = 0.7f;
        string rateUrl;
        bool isActive;
        bool inited;
        bool cfgLoaded;
        /// <summary>
        /// Last trigger set through runMascotAnimation. moveCarToBig fires it again when the mascot
        /// arrives at the big position.
        /// </summary>
        string lastTrigger = "";

        GameConfigCommon gameConfig;

        /// <summary>
        /// Pref keys for the stored play time and the answered flag. A different key reads a
        /// different pref, so the stored value falls back to its default.
        /// </summary>
        const string TOTAL_TIME = "total-time-v2";
        const string RATE_US_COMPLETED = "rate-us-completed";

        const string MASCOT_ANIM_TALK = "talk";
        const string MASCOT_ANIM_JUMP = "jump";
        const string MASCOT_ANIM_SCALE = "scale";
        const string MASCOT_ANIM_EYES = "eyes";
        const string MASCOT_ANIM_SAD = "sad";

        GameObjectPool<DialogBinding> pool;

        PrefVal<Duration> totalTime;
        Duration beginTime;
        Duration rateUsDelay;
        PrefVal<bool> completed;

        ModalDialog.ButtonAction closeAction;

        /// <summary>
        /// init is idempotent, so calling it here is harmless if show, hide or the configured init
        /// already ran.
        /// </summary>
        public void Start()
        {
            init();
            ASync
                .EveryXSeconds(60, delegate
                {
                    var total = getTotalPlayTime();
                    totalTime.value = total;
                    return true;
                });
        }

        /// <summary>
        /// Example: a saved total of 3600 s with Time.time at 120 s gives 3720 s. Time.time counts
        /// from app start, so beginTime must be read only once per run, which the guard in init
        /// ensures.
        /// </summary>
        Duration getTotalPlayTime() => (
            beginTime + Duration.fromSeconds(Time.time)
        );

        public void init()
        {
            // Makes init idempotent, so show and hide can call it before Start without reading
            // beginTime again or registering a second eyes timer.
            if (inited) return;
            inited = true;
            closeAction = new ModalDialog.BA_Code(hide);
            totalTime = PrefVal.player.duration(TOTAL_TIME, new Duration(0));
            completed = PrefVal.player.boolean(RATE_US_COMPLETED, false);

            beginTime = totalTime.value;
            // The object is switched on while the repeating eyes timer tied to gameObject is
            // registered, then switched off so the prompt starts hidden.
            gameObject.SetActive(true);
            ASync.EveryXSeconds(8, gameObject,
                delegate
                {
                    mascotAnimator.SetTrigger(MascotTriggers.eyes.ToString());
                    return true;
                }
            );
            gameObject.SetActive(false);

            // The mascot is put on the UI layer with its children.
            mascot.setLayerRecursively((int)SRLayers.UI);
            mascot.SetActive(false);
        }

        /// <summary>
        /// pool must be set before onCfgLoad runs, because the bubble windows are built from it. If
        /// the rate link is null or empty, cfgLoaded stays false and show always returns early.
        /// </summary>
        public void init(Future<LORVARELConfig> lorvarelConfig, GameConfigCommon gameConfig, GameObjectPool<DialogBinding> pool)
        {
            this.pool = pool;
            init();
            // Wait for config to load before doing any config loading.
            lorvarelConfig.onComplete(lorvarelCfg =>
            {
                // Skip rate us init if links are not provided.
                if (String.IsNullOrEmpty(lorvarelCfg.links.rate)) return;
                rateUrl = lorvarelCfg.links.rate;
                this.gameConfig = gameConfig;
                // An exception from onCfgLoad is logged here instead of escaping the completion
                // callback.
                F.doTry(onCfgLoad).exception.voreach(e =>
                {
                    if (Log.isError) Log.error(e);
                });
            });

        }

        void onCfgLoad()
        {
            cfgLoaded = true;
            rateUsDelay = gameConfig.rateUs.delayTime;
            mascotInfoWindow = makeMascotInfoWindow("Hello");
            mascotInfoWindow2 = makeMascotInfoWindow("Do you like this game?");
            mascotPosSmall.gameObject.EnsureComponent<UIEventsHack>();
            dialogPosSmall.gameObject.EnsureComponent<UIEventsHack>();
            // Clicks on the small mascot or the bubble are merged into one stream. They only act
            // while the bubble is visible, and moveCarToBig hides it, so later clicks don't open
            // the dialog again.
            mascotPosSmall.gameObject.uiClick()
                .join(dialogPosSmall.gameObject.uiClick())
                .subscribe(_ =>
                {
                    if (dialogPosSmall.gameObject.activeSelf)
                    {
                        moveCarToBig();
                        askDoYouLike();
                    }
                });
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Anchors of 0..1 with a zero sizeDelta stretch the window to fill dialogPosSmall. It
        /// starts hidden until show or animateIn turns it on.
        /// </summary>
        FloatingWindow makeMascotInfoWindow(string text)
        {
            var win = FloatingWindow.a(text, pool, Vector2.zero);
            var winGo = win.gameObject;
            var winRt = winGo.GetComponent<RectTransform>();
            winRt.SetParent(dialogPosSmall, false);
            winRt.anchorMin = Vector2.zero;
            winRt.anchorMax = Vector2.one;
            winRt.anchoredPosition = Vector2.zero;
            winRt.sizeDelta = Vector2.zero;
            winGo.SetActive(false);
            return win;
        }

        /// <summary>
        /// The mascot slides to local x -400, is reparented with its local coordinates kept, then
        /// slides to 0 under mascotPosBig. Once it arrives, the trigger set while it was moving is
        /// fired again. Nothing moves if it is already there.
        /// </summary>
        void moveCarToBig()
        {
            dialogPosSmall.gameObject.SetActive(false);
            if (mascot.transform.parent != mascotPosBig)
            {
                DOTween.Sequence()
                    .Append(mascot.transform.DOLocalMoveX(-400, 0.5f))
                    .AppendCallback(() => mascot.transform.SetParent(mascotPosBig, false))
                    .Append(mascot.transform.DOLocalMoveX(0, 0.5f))
                    .AppendCallback(() => mascotAnimator.SetTrigger(lastTrigger));
            }
        }

        void runMascotAnimation(string animation)
        {
            lastTrigger = animation;
            mascotAnimator.SetTrigger(animation);
        }

        /// <summary>
        /// "No" leads to the feedback form and "Yes" to the store question. Closing the dialog
        /// calls hide.
        /// </summary>
        void askDoYouLike()
        {
            runMascotAnimation(MASCOT_ANIM_TALK);
            ModalDialog.run(
                "Do you like this game?",
                F.these(
                    new ModalDialog.ButtonData("No", ModalDialog.ButtonColor.ORANGE, new ModalDialog.BA_Code(showForm)),
                    new ModalDialog.ButtonData("Yes", ModalDialog.ButtonColor.GREEN, new ModalDialog.BA_Code(askWannaRate))
                ), pool, closeAction
			);
        }

        void askWannaRate()
        {
            // Any answer past the first question marks the prompt completed, so a show without
            // forceShow never opens it again.
            dialogCompleted();
            runMascotAnimation(MASCOT_ANIM_JUMP);

             ModalDialog.run(
                "Do you want to rate this game?",
                F.these(
                    new ModalDialog.ButtonData("No", ModalDialog.ButtonColor.ORANGE, closeAction),
                    new ModalDialog.ButtonData("Yes", ModalDialog.ButtonColor.GREEN, new ModalDialog.BA_Code(showStore))
                ), pool, closeAction
             );

        }

        /// <summary>
        /// The Submit button builds its action from the typed text, so sendForm receives what the
        /// player entered.
        /// </summary>
        void showForm()
        {
            dialogCompleted();
            runMascotAnimation(MASCOT_ANIM_SAD);

            ModalInputDialog.runInput(
                 "Where can we improve?",
                "Write all your thoughts here...",
                F.these(
                   new ModalInputDialog.ButtonData(
                   new ModalDialog.ButtonCommonData("Close", ModalDialog.ButtonColor.ORANGE),
                    _ => closeAction
		        ), new ModalInputDialog.ButtonData(
                     new ModalDialog.ButtonCommonData("Submit", ModalDialog.ButtonColor.GREEN),
                        formText => new ModalDialog.BA_Code(() => sendForm(formText))
                )), pool, closeAction
           );

        }

        /// <summary>
        /// Opens the rate link, then one second later marks the prompt completed and shows the
        /// thanks dialog.
        /// </summary>
        void showStore()
        {
            Application.OpenURL(rateUrl);
            ASync.WithDelay(1, showSentRating);
        }

        void createThanksDialog()
        {
            runMascotAnimation(MASCOT_ANIM_SCALE);

            ModalDialog.run(
                "Thank you!",
                new ModalDialog.ButtonData("Close", ModalDialog.ButtonColor.GREEN, closeAction)
                .thiz().t(), pool, closeAction, false
            );

        }

        /// <summary>
        /// Text that is empty or only whitespace after Trim is not sent, but the thanks dialog
        /// still appears. The message is prefixed with the app name in brackets, and the request's
        /// response is not read here.
        /// </summary>
        void sendForm(string text)
        {
            moveCarToBig();
            dialogCompleted();

            text = text.Trim();
            if (text.Length > 0)
            {
                var form = new WWWForm();
                form.AddField("auth_key", "<FEEDBACK_AUTH_KEY>");
                form.AddField("client_id", ObroViaAnalytics.clientId.value);
                form.AddField("data", $"[{LORVARELSettings.appName}] {text}");
                new WWW(LORVARELSettings.feedbackUrl, form)
                    .forSideEffects();
            }
            createThanksDialog();
        }

        void showSentRating()
        {
            dialogCompleted();

            createThanksDialog();
        }



        void dialogCompleted() => completed.value = true;

        /// <summary>
        /// Checks run in order: config loaded, not already active, then, unless forceShow, enough
        /// play time and not completed. Any exception while showing is logged and the prompt is
        /// hidden.
        /// </summary>
        public void show(bool forceShow = false)
        {
            try
            {
                init();
                if (!cfgLoaded)
                {
                    if (Log.isDebug) Log.rdebug($"{nameof(RateUs)}#{nameof(show)}({nameof(forceShow)}={forceShow}) returning because config is not loaded yet.");
                    return;
                }

                if (isActive)
                {
                    if (Log.isDebug) Log.rdebug($"{nameof(RateUs)}#{nameof(show)}({nameof(forceShow)}={forceShow}) returning because it is already active.");
                    return;
                }

                if (!forceShow)
                {
                    if (getTotalPlayTime() < rateUsDelay) return;
                    if (completed.value) return;
                }

                isActive = true;
                gameObject.SetActive(true);
                // SetParent with worldPositionStays false keeps local values, so zeroing first
                // puts the mascot at the small anchor's origin.
                mascot.transform.localPosition = Vector3.zero;
                mascot.transform.SetParent(mascotPosSmall, false);
                mascot.SetActive(true);
                dialogPosSmall.gameObject.SetActive(true);
                mascotInfoWindow.gameObject.SetActive(true);
                mascotInfoWindow2.gameObject.SetActive(false);
                animateIn();
            }
            catch (Exception e)
            {
                Log.error(e);
                hide();
            }
        }

        /// <summary>
        /// From() makes the mascot slide in from local x -300 to its current spot. The first bubble
        /// bounces in, and after the delay it is swapped for the second bubble, which bounces in
        /// from zero scale.
        /// </summary>
        void animateIn()
        {
            dialogPosSmall.transform.localScale = Vector3.zero;
            DOTween.Sequence()
                .Append(mascot.transform.DOLocalMoveX(-300, 0.3f)
                .From())
                .Append(dialogPosSmall.transform.DOScale(Vector3.one, 0.5f)
                    .SetEase(Ease.OutBounce))
                .AppendInterval(DELAY_BETWEEN_MASCOT_INFOS)
                .AppendCallback(() =>
                {
                    mascotInfoWindow.gameObject.SetActive(false);
                    mascotInfoWindow2.gameObject.SetActive(true);
                    dialogPosSmall.transform.localScale = Vector3.zero;
                })
                .Append(DOTween.To(() => Vector3.zero, v => dialogPosSmall.transform.localScale = v, Vector3.one, 0.5f)
                    .SetEase(Ease.OutBounce));
        }

        /// <summary>
        /// If the mascot sits at the big position, it first slides to -400 and hideNow runs when
        /// that finishes. Otherwise it hides at once. It does nothing when the prompt is not
        /// active.
        /// </summary>
        public void hide()
        {
            try
            {
                init();
                if (!isActive) return;

                if (mascot.transform.parent == mascotPosBig)
                {
                    mascot.transform.DOLocalMoveX(-400, 0.5f)
                        .OnComplete(hideNow);
                }
                else
                {
                    hideNow();
                }
            }
            catch (Exception e)
            {
                Log.error(e);
            }
        }

        /// <summary>
        /// Clearing isActive lets a later show open the prompt again.
        /// </summary>
        void hideNow()
        {
            isActive = false;
            mascot.SetActive(false);
            mascotInfoWindow.gameObject.SetActive(false);
            mascotInfoWindow2.gameObject.SetActive(false);
            dialogPosSmall.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }
}
