/*
 * At startup outside the editor, points an NGUI reference atlas at either the SD or the HD atlas
 * based on screen width, then unloads the other atlas's texture and material. A coroutine then
 * releases inactive draw calls, waits a frame, unloads unused assets, destroys this whole game
 * object and forces a garbage collection, so the switch runs once per load.
 */
namespace BellaRo.UI
{
    using System.Collections;
    using NGUI = global::UIAtlas;
    using UnityEngine;

    public class UIAtlasSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Widths at or below this pick SD: a width of 1136 picks SD, and 1137 picks HD.
        /// </summary>
        private const int SCREEN_WIDTH_CUTOFF_SD = 1136;

        /// <summary>
        /// Set to "SD" or "HD" once Awake chooses; it stays unset in the editor or when no
        /// reference atlas is assigned.
        /// </summary>
        public string Mode;

        public NGUI ReferenceAtlas;

        public NGUI AtlasHD;

        public NGUI AtlasSD;

        private void Awake()
        {
            // In the editor nothing is switched or unloaded, and the object is not destroyed.
            if (Application.isEditor)
            {
                return;
            }


            if (ReferenceAtlas == null)
            {
                Debug.Log("Cannot find atlas");
                // Only this component is destroyed here, not its game object.
                Destroy(this);
                return;
            }

            if (Screen.width <= SCREEN_WIDTH_CUTOFF_SD)
            {
                ReferenceAtlas.replacement = AtlasSD;
                Debug.Log(string.Format("#### {0} Swith to SD ####", ReferenceAtlas.gameObject.name));
                this.Mode = "SD";

                // The atlas that was not chosen has its texture and material unloaded, and its
                // field is cleared so this component no longer holds it.
                Resources.UnloadAsset(AtlasHD.texture);
                Resources.UnloadAsset(AtlasHD.spriteMaterial);
                AtlasHD = null;
            }
            else
            {
                ReferenceAtlas.replacement = AtlasHD;
                Debug.Log(string.Format("#### {0} Swith to HD ####", ReferenceAtlas.gameObject.name));
                this.Mode = "HD";

                Resources.UnloadAsset(AtlasSD.texture);
                Resources.UnloadAsset(AtlasSD.spriteMaterial);
                AtlasSD = null;
            }

            StartCoroutine(CleanAtlasMemoryReferenceAndDestroySelf());
        }

        private IEnumerator CleanAtlasMemoryReferenceAndDestroySelf()
        { 
            // Inactive draw calls are released, and one frame passes before UnloadUnusedAssets
            // runs.
            UIDrawCall.ReleaseInactive();
            yield return null;
                        
            Resources.UnloadUnusedAssets();

            Destroy(gameObject);
            System.GC.Collect();
        }
    }
}
