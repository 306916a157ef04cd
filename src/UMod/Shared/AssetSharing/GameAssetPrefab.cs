/*
 * Links a prefab asset into the scene. Each relink destroys the previous copy, instantiates the
 * asset at the origin, parents it under this object, and keeps the copy in a hidden serialized
 * field.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UMod.Shared.AssetSharing
{
    public sealed class GameAssetPrefab : GameAssetLink {
        [SerializeField, HideInInspector]
        private GameObject gameInstance = null;

        protected override Object OnGameAssetRelink(Object gameAsset) {
            OnGameAssetRemoveSceneReferences();

            gameInstance = Object.Instantiate(gameAsset as GameObject, Vector3.zero, Quaternion.identity);

            // Passing false for worldPositionStays makes the origin position a local offset under
            // this object.
            gameInstance.transform.SetParent(gameObject.transform, false);

            return gameInstance;
        }

        public override void OnGameAssetRemoveSceneReferences() {

            // Destroy all children instances
            if (gameInstance != null) {
                Object.DestroyImmediate(gameInstance);
                gameInstance = null;
            }
        }

    }
}
