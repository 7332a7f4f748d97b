/*
 * On ChangeShader, swaps the shader of this object's renderer material for the serialized one.
 * ChangeShader relies on the renderer cached in Start.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.MiniScripts.Util
{
    [RequireComponent(typeof(Renderer))]
    class ChangeMaterialShader : MonoBehaviour, IMB_Start
    {

        [SerializeField]
        Shader shader;

        Renderer rend;

        // Use this for initialization
        public void Start()
        {
            rend = gameObject.GetComponent<Renderer>();
        }

        public void ChangeShader()
        {
            // Renderer.material gives this renderer its own material instance, so shared materials
            // on other objects keep their shader.
            rend.material.shader = shader;
        }
    }
}
