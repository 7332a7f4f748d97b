/*
 * Closes the generic UnityOption over the promotion type so Unity can serialize it.
 */
using System;
using com.beltelor.ObroVia.unity_serialization;

namespace Assets.Code.Ads.GreedyGame {
  [Serializable] public class UnityOptionGGPromotion : UnityOption<GreedyGamePromotion> { }
}
