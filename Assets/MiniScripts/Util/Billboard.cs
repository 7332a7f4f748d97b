using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.MiniScripts.Util
{
    /// <summary>
    /// Changes rotation to look at the main camera
    /// </summary>
    class Billboard : MonoBehaviour, IMB_Update, IMB_Start
    {

        [SerializeField]
        private Vector3 lockRotation;

        [SerializeField] private bool lockX, lockY, lockZ;

        Camera mainCamera;

        // Use this for initialization
        public void Start()
        {
            // The camera is fetched only after the play screen reports it is initialized. Until
            // then Update returns early.
            Code.Screens.PlayScreen.onPlayScreenInitialized(_ =>
            {
                mainCamera = Camera.main;
            });

        }

        // Update is called once per frame
        public void Update()
        {
            if (!mainCamera) return;
            transform.LookAt(mainCamera.transform.position, Vector3.up);

            // Each locked axis replaces the Euler angle produced by LookAt with the fixed value
            // from lockRotation. Unlocked axes keep the looked-at angle.
            transform.localRotation = Quaternion.Euler((lockX ? lockRotation.x : transform.localRotation.eulerAngles.x), (lockY ? lockRotation.y : transform.localRotation.eulerAngles.y), (lockZ ? lockRotation.z : transform.localRotation.eulerAngles.z));
        }
    }
}
