/*
 * Shows a consent screen with the game's name, opens the privacy policy or terms of use page when
 * their buttons are pressed, and exposes the continue button's clicks to the caller.
 */
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Code.Init {
  public class ConsentGate : MonoBehaviour {
    public static readonly string PRIVACY_POLICY_LINK =
      "http://studio.example/KidsPrivacyPolicy.html";

    public static readonly string TERMS_OF_USE_LINK = 
      "http://studio.example/KidsTermOfUse.html";

    [SerializeField, NotNull] UIClickForwarder privacyPolicy;
    [SerializeField, NotNull] UIClickForwarder termsOfService;
    [SerializeField, NotNull] UIClickForwarder _continue;
    [SerializeField, NotNull] Text gameName;

    public class Init {
      /// <summary>
      /// The continue button's own click stream, handed out unchanged; this class does not react to
      /// it.
      /// </summary>
      public readonly IObservable<Unit> continueClicked;

      public Init(ConsentGate binding) {
        binding.gameObject.SetActive(true);
        // Product name from the generated build information.
        binding.gameName.text = GeneratedBuildInfo.productName;
        
        continueClicked = binding._continue.onClick;
        
        // Each click opens the page again through Application.OpenURL; the subscriptions are not
        // tied to any lifetime here.
        binding.privacyPolicy.onClick.subscribe(_ => Application.OpenURL(PRIVACY_POLICY_LINK));
        binding.termsOfService.onClick.subscribe(_ => Application.OpenURL(TERMS_OF_USE_LINK));
      }
    }
  }
}
