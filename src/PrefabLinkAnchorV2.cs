using UnityEngine;

namespace UMod.Shared.Linker {
    /// <summary>
    /// Relinks a prefab instance when it wakes in a scene; prefab assets have no scene name.
    /// </summary>
    [ModDontCompile]
    sealed class PrefabLinkAnchorV2 : MonoBehaviour {
        bool activeOnStartup = true;

        public void Awake() {
            // Deactivating first lets the relink run before the children's Awake; only reactivated
            // if it started active.
            if (gameObject.scene.name != null) {
                activeOnStartup = gameObject.activeSelf;
                // Awake must be called while object is active so we disable first
                gameObject.SetActive(false);

                ModLinkerV2.PreRelinkModObject(gameObject, false);
                // Dependencies are relinked but not pre-relinked.
                ModLinkerV2.RelinkModObject(gameObject, false, true);

                if (activeOnStartup) gameObject.SetActive(true);
            }
        }
    }
}
