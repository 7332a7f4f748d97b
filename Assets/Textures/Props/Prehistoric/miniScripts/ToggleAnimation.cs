/*
 * On Start, mirrors the object by rotating it 180 degrees about its local Y axis (FlipX) or local
 * X axis (FlipY), with the chance of this set by percentage. ToggleX and ToggleY can also be
 * called directly, and calling either one twice restores the original orientation.
 */
using UnityEngine;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.Textures.Props.Prehistoric.miniScripts
{
    public class ToggleAnimation : MonoBehaviour, IMB_Start
    {
        [SerializeField, Help(HelpType.Info, "Percentage of random Flip\n0 - 0%. 1 - 100%")]
        float percentage = 0.5f;

        [SerializeField]
        FlipType randomFlipType;

        public enum FlipType
        {
            None,
            FlipX,
            FlipY
        }

        public void ToggleX()
        {
            gameObject.transform.Rotate(0, 180, 0, Space.Self);
        }

        public void ToggleY()
        {
            gameObject.transform.Rotate(180, 0, 0, Space.Self);
        }

        public void Start()
        {
            // Random.value lies in [0, 1], so percentage 1 always flips, 0.5 flips about half the
            // time, and 0 flips only when the roll is exactly 0.
            if (Random.value > percentage)
                return;

            if (randomFlipType == FlipType.FlipX)
                ToggleX();

            if (randomFlipType == FlipType.FlipY)
                ToggleY();
        }
    }
}
