/*
 * Empty abstract base for screen components, derived from UIBehaviour.
 */
using UnityEngine.EventSystems;

namespace Assets.Code.Screens
{
    public abstract class ScreenBehaviour : UIBehaviour
    {
    }
}
