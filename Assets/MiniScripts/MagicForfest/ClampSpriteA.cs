/*
 * Snaps the SpriteRenderer's alpha to fully transparent or fully opaque when ClampAlpha is called,
 * keeping its RGB values.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.MiniScripts.MagicForfest
{
  [RequireComponent(typeof (SpriteRenderer))]
  internal class ClampSpriteA : MonoBehaviour, IMB_Awake
  {
    private SpriteRenderer _sr;

    public void Awake() => this._sr = this.gameObject.GetComponent<SpriteRenderer>();

    public void ClampAlpha()
    {
      // 0.5 itself rounds down: alpha 0.5 becomes 0 and 0.51 becomes 1.
      if (this._sr.color.a <= 0.5)
      {
        // The Vector4 is converted to a Color, with the components mapped in order to r, g, b, a.
        this._sr.color = new Vector4(this._sr.color.r, this._sr.color.g, this._sr.color.b, 0.0f);
      }
      else {
            this._sr.color = new Vector4(this._sr.color.r, this._sr.color.g, this._sr.color.b, 1f);
      }
    }
  }
}
