/*
 * Holds the style asset for the loading bar, created from the editor's asset menu.
 */
using AdvancedInspector;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace Assets.Code.Init {
    [CreateAssetMenu(menuName = "Loader Style"), AdvancedInspector(true)]
    public class LoaderStyle : ScriptableObject {
        public GraphicStyle loadingBarStyle;
    }
}
