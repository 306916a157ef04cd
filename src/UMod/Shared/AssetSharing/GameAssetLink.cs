/*
 * Base component that ties a scene object to a shared asset identified by a GameAssetReference.
 * RelinkAssetRequest asks the reference to resolve the asset and passes the result to
 * OnRelinkAssetResponse. That method fires the loaded events, lets the subclass build its instance
 * through OnGameAssetRelink, and then fires the relinked events with that instance. Start triggers
 * this automatically outside play mode, or in play mode when no object named LinkAnchor exists. A
 * subclass owns the instance it creates and removes it in OnGameAssetRemoveSceneReferences.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UMod.Shared.AssetSharing
{
    [ModDontCompile]
    [ExecuteInEditMode]
    public abstract class GameAssetLink : MonoBehaviour {
        [SerializeField]
        private GameAssetReference gameAssetReference;
        public GameAssetReference Reference {
            get => gameAssetReference;
            set => gameAssetReference = value;
        }

        private Transform[] childTransforms = null;
        private Transform[] ChildTransforms {
            get {
                if (childTransforms == null)
                    childTransforms = GetComponentsInChildren<Transform>();
                return childTransforms;
            }
        }

        ////////////////////////////// UNITY CALLBACKS //////////////////////////////
        public void Start() {
            // Execute relink whenever we are not instantiating in-game
            // or in the main linking scene
            if (!Application.isPlaying || GameObject.Find("LinkAnchor") == null) {
                RelinkAssetRequest();
            }
        }

        ////////////////////////////// PUBLIC METHODS //////////////////////////////
        public void RelinkAssetRequest() {
            // A null or unassigned reference makes this a no-op, so OnRelinkAssetResponse is never
            // reached.
            if (gameAssetReference != null && gameAssetReference.IsReferenceAssigned) {
                gameAssetReference.ResolveReference(OnRelinkAssetResponse);
            }
        }

        /// <summary>
        /// Uses the same guard as RelinkAssetRequest. It only releases the reference and leaves any
        /// scene instance in place.
        /// </summary>
        public void ReleaseAssetRequest() {
            if (gameAssetReference != null && gameAssetReference.IsReferenceAssigned) {
                gameAssetReference.ReleaseReference();
            }
        }

        /// <summary>
        /// Receives the resolved asset and returns the instance built from it. A null return skips
        /// both relinked events.
        /// </summary>
        protected abstract Object OnGameAssetRelink(Object gameAsset);

        public abstract void OnGameAssetRemoveSceneReferences();

        ////////////////////////////// EVENTS //////////////////////////////

        /// <summary>
        /// Invoked when an asset is loaded from this instance.
        /// </summary>
        public event Action<Object> OnGameAssetLoaded;

        /// <summary>
        /// Invoked when an asset is relinked with this instance.
        /// </summary>
        public event Action<Object> OnGameAssetRelinked;

        /// <summary>
        /// Invoked when an asset is loaded from any instance.
        /// </summary>
        public static event Action<GameAssetLink, Object> OnGameAssetLinkLoaded;

        /// <summary>
        /// Invoked when an asset is relinked with instance.
        /// </summary>
        public static event Action<GameAssetLink, Object> OnGameAssetLinkRelinked;

        ////////////////////////////// PRIVATE METHODS //////////////////////////////

        // Loads gameobject from the shared asset cache
        private void OnRelinkAssetResponse(Object gameAsset) {
            // Relink failure
            if (gameAsset == null) {
                // A null asset ends the response here, so no event fires and the subclass is not
                // called.
                Log.Warning(this, "Failed to relink game asset reference: ", gameAssetReference.AssetGUID);
                return;
            }

            // The gameObject access is a probe: if it throws MissingReferenceException, the
            // component is treated as destroyed and nothing else runs.
            try
            {
                if (gameObject == null)
                {
                }
            }
            catch (MissingReferenceException)
            {
                // Already destoyed
                return;
            }

            // Invoke events
            if (OnGameAssetLoaded != null) {
                // Each event is raised inside its own try block, so a throwing handler is logged
                // while the later events and the relink still run.
                try {
                    ModEvent.Invoke(OnGameAssetLoaded, gameAsset);
                }
                catch (Exception e) {
                    Log.Exception(e);
                }
            }

            if (OnGameAssetLinkLoaded != null) {
                try {
                    ModEvent.Invoke(OnGameAssetLinkLoaded, this, gameAsset);
                }
                catch (Exception e) {
                    Log.Exception(e);
                }
            }

            // Relink instance - Depend on derivative
            Object gameAssetInstance = OnGameAssetRelink(gameAsset);

            // The relinked events carry the subclass's instance rather than the asset, and fire
            // only when that instance is non-null.
            if (gameAssetInstance != null && OnGameAssetRelinked != null) {
                try {
                    ModEvent.Invoke(OnGameAssetRelinked, gameAssetInstance);
                }
                catch (Exception e) {
                    Log.Exception(e);
                }
            }

            if (gameAssetInstance != null && OnGameAssetLinkRelinked != null) {
                try {
                    ModEvent.Invoke(OnGameAssetLinkRelinked, this, gameAssetInstance);
                }
                catch (Exception e) {
                    Log.Exception(e);
                }
            }
        }
    }
}
