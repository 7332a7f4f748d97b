/*
 * Writes the chosen banner network's enum name into a text field, or an empty string when there is
 * none.
 */
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.AdNetworks;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI {
  public class AdNetworkIdentifierFields : MonoBehaviour {
    [SerializeField, NotNull] Text bannerNetwork;

    public void setFieldsToAdNet(Option<AdNetwork> adNetwork) =>
      bannerNetwork.text = adNetwork.fold("", network => network.ToString());
  }
}
