/*
 * Car button display that adds inspector-assigned references to a downscale effect, a green text
 * canvas with its background and a button canvas, each exposed through a read-only property.
 */
using Assets.Code.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code {
    public class CarButton : CarSpritesDisplay {
        [SerializeField, NotNull] private UIDownScale _uiDownScale;
        public UIDownScale uiDownScale => _uiDownScale;
        [SerializeField, NotNull] private Canvas _greenTextCanvas;
        public Canvas greenTextCanvas => _greenTextCanvas;
        [SerializeField, NotNull] private Canvas _buttonCanvas;
        public Canvas buttonCanvas => _buttonCanvas;
        [SerializeField, NotNull] private RectTransform _greenTextBackground;
        public RectTransform greenTextBackground => _greenTextBackground;
    }
}
