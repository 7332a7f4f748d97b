/*
 * Copies a SpriteRenderer's colour into a Ferr2D path terrain's vertex colour and rebuilds the
 * terrain. Awake caches the terrain and its original colour, and OnEnable applies the sprite
 * colour once. The update mode then reapplies the colour every frame, every physics step, or
 * never. RestoreColor puts back the colour saved in Awake.
 */
using UnityEngine;
using com.beltelor.LORVARELLib.Components.Interfaces;

namespace Assets.MiniScripts.Util
{
    [RequireComponent(typeof(Ferr2DT_PathTerrain))]
    class FerTerrainColorFromSprite : MonoBehaviour, IMB_Awake, IMB_OnEnable, IMB_Update, IMB_FixedUpdate
    {
        public enum UpdateType
        {
            None, FixedUpdate, Update
        }
        
        [SerializeField]
        private UpdateType update;

        [SerializeField]
        private SpriteRenderer colorFromSprite;

        Ferr2DT_PathTerrain fer;
        
        Color startColor;

        public void Awake()
        {
            fer = gameObject.GetComponent<Ferr2DT_PathTerrain>();
            // Awake runs before OnEnable, so the saved colour is the terrain's own rather than the
            // sprite colour.
            startColor = fer.vertexColor;
        }

        public void OnEnable()
        {
            ChangeColor(colorFromSprite.color);
        }

        public void RestoreColor()
        {
            ChangeColor(startColor);
        }

        void ChangeColor(Color col)
        {
            fer.vertexColor = col;
            // Every call rebuilds the terrain, so the Update and FixedUpdate modes rebuild
            // repeatedly even when the colour has not changed.
            fer.Build(true);
        }

        string GetRecursiveNameOfGameObject(GameObject go) => go.name + (go.transform.parent ? " <- " + GetRecursiveNameOfGameObject(go.transform.parent.gameObject) : "");

        public void Update()
        {
            if(update == UpdateType.Update)
                ChangeColor(colorFromSprite.color);
        }

        public void FixedUpdate()
        {
            if (update == UpdateType.FixedUpdate)
                ChangeColor(colorFromSprite.color);
        }
    }
}
