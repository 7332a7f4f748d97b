/*
 * Exposes the coin-purchase dialog's close button and its purchase buttons as an immutable list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using UnityEngine.Serialization;
using F = com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.Currency {
  public class BuyCoinsDialogBinding : MonoBehaviour {
    public UIClickForwarder closeButton;

    /// <summary>
    /// This list is filled in the inspector, and FormerlySerializedAs keeps data saved under the
    /// old field name.
    /// </summary>
    [SerializeField, FormerlySerializedAs("buyCoinsButtons")]
    private List<BuyCoinsButton> _buyCoinsButtons;

    private readonly LazyVal<ImmutableList<BuyCoinsButton>> buyCoinsButtonsL;
    public ImmutableList<BuyCoinsButton> buyCoinsButtons => buyCoinsButtonsL.get;

    /// <summary>
    /// The immutable copy is built lazily on the first read of buyCoinsButtons, so the serialized
    /// list is only read then.
    /// </summary>
    private BuyCoinsDialogBinding() {
      buyCoinsButtonsL = F.lazy(() => ImmutableList.CreateRange(_buyCoinsButtons));
    }
  }
}
