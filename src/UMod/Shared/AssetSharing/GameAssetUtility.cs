/*
 * Scene-wide helpers for GameAssetLink components. Each helper walks a scene's root game objects
 * and collects the links beneath them with GetComponentsInChildren. The links are then returned,
 * optionally filtered by asset GUID, or each one is asked to relink or to remove its scene
 * instance. CreateGameAssetInScene adds a link to a given object and starts its first relink.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UMod.Shared.AssetSharing {
    public static class GameAssetUtility {

        public static GameAssetLink[] GetAllSceneGameAssetLinks(Scene targetScene, bool includeInactive = false) {
            return GetAllSceneGameAssetLinks<GameAssetLink>(targetScene, includeInactive);
        }

        public static T[] GetAllSceneGameAssetLinks<T>(Scene targetScene, bool includeInactive = false) where T : GameAssetLink {
            // Get all gameasset instances in this scene
            List<T> references = new List<T>();

            GameObject[] rootGOS = targetScene.GetRootGameObjects();
            for (int i = 0; i < rootGOS.Length; i++) {
                // GetComponentsInChildren includes the root itself, so links on root objects are
                // found as well. Inactive objects are skipped unless includeInactive is true.
                references.AddRange(rootGOS[i].GetComponentsInChildren<T>(includeInactive));
            }

            return references.ToArray();
        }

        public static GameAssetLink[] GetAllSceneGameAssetLinksWithGUID(Scene targetScene, string assetGUID, bool includeInactive = false) {
            return GetAllSceneGameAssetLinksWithGUID<GameAssetLink>(targetScene, assetGUID, includeInactive);
        }

        public static T[] GetAllSceneGameAssetLinksWithGUID<T>(Scene targetScene, string assetGUID, bool includeInactive = false) where T : GameAssetLink
        {
            // Get all gameasset instances in this scene
            List<T> references = new List<T>();

            GameObject[] rootGOS = targetScene.GetRootGameObjects();
            for (int i = 0; i < rootGOS.Length; i++) {

                T[] links = rootGOS[i].GetComponentsInChildren<T>(includeInactive);
                // Matching uses plain string equality on AssetGUID, so GUIDs that differ only in
                // case count as different assets.
                for (int j = 0; j < links.Length; j++)
                {
                    // Keep links with a matching asset guid
                    if (links[j].Reference.AssetGUID == assetGUID)
                        references.Add(links[j]);
                }
            }

            return references.ToArray();
        }

        /// <summary>
        /// Only GameObject assets get a link, which is a GameAssetPrefab. For any other asset
        /// nothing is added and null is returned. A null target throws ArgumentNullException.
        /// </summary>
        public static GameAssetLink CreateGameAssetInScene(GameObject targetObject, UnityEngine.Object gameAsset, string assetGUID) {
            if (targetObject == null)
                throw new System.ArgumentNullException(nameof(targetObject));

            GameAssetLink gameAssetLink = null;

            if (gameAsset is GameObject) {
                gameAssetLink = targetObject.AddComponent<GameAssetPrefab>();
            }

            if (gameAssetLink != null) {
                // Assign reference
                gameAssetLink.Reference = new GameAssetReference(assetGUID);

                // Load in asset -- If not in play mode this will only run once
                gameAssetLink.RelinkAssetRequest();
            }

            return gameAssetLink;
        }

        /// <summary>
        /// Removes all game asset instances from the provided scene.
        /// </summary>
        public static void DestroyAllGameAssetInstancesInScene(Scene targetScene) {
            // Cleanup instances in this scene before editing asset
            if (!targetScene.isLoaded || targetScene.rootCount == 0) {
                // Unloaded scenes and scenes with no roots have nothing to walk, so the method
                // returns early.
                return;
            }

            GameObject[] rootGOS = targetScene.GetRootGameObjects();
            for (int i = 0; i < rootGOS.Length; i++) {
                // Passing true includes inactive objects, so hidden links also drop their
                // instances. The query helpers, by contrast, default to active objects only.
                GameAssetLink[] links = rootGOS[i].GetComponentsInChildren<GameAssetLink>(true);
                for (int j = 0; j < links.Length; j++) {
                    links[j].OnGameAssetRemoveSceneReferences();
                }
            }
        }

        public static void RequestRelinkAllGameAssetInstancesInScene(Scene targetScene) {
            // Skip unloaded or empty scenes
            if (!targetScene.isLoaded || targetScene.rootCount == 0) {
                return;
            }

            GameObject[] rootGOS = targetScene.GetRootGameObjects();
            for (int i = 0; i < rootGOS.Length; i++) {
                // Each link resolves its own reference, and links with no assigned reference do
                // nothing.
                GameAssetLink[] links = rootGOS[i].GetComponentsInChildren<GameAssetLink>(true);
                for (int j = 0; j < links.Length; j++) {
                    links[j].RelinkAssetRequest();
                }
            }
        }

    }
}
