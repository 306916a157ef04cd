/*
 * When the scene object wakes, it restores every registered mod node and then requests its game
 * asset links. It releases those asset references again when it is destroyed. Nodes are restored
 * in two passes, a pre-relink over all nodes and then the full relink, so that nodes can refer to
 * one another. Either step can be switched off by a developer option while dev mode is on.
 */
using System.Collections.Generic;
using UnityEngine;

using UMod.Shared.AssetSharing;

namespace UMod.Shared.Linker {
    sealed class LinkAnchorV2 : MonoBehaviour {
        [SerializeField]
        List<LinkAnchorNodeV2> linkNodes = new List<LinkAnchorNodeV2>();

        [SerializeField]
        List<GameAssetLink> gameAssetLinks = new List<GameAssetLink>();

        /// <summary>
        /// Not serialized; filled only in Awake with each link's Reference, so OnDestroy releases
        /// exactly the references that were requested.
        /// </summary>
        List<GameAssetReference> gameAssetReferencesInScene = new List<GameAssetReference>();

        public void Awake() {
            // We use two iteration loops because its possible to link calls
            // between mod linked objects in the scene

            bool linkMods = true;
            if (UModDev.IsDevMode && ModScriptableAsset<UModDevOptions>.Active.suppressModScriptLinking)
                linkMods = false;

            if (linkMods) {
                foreach (var node in linkNodes) {
                    ModLinkerV2.PreRelinkModObject(node.gameObject, true);
                }

                foreach (var node in linkNodes) {
                    ModLinkerV2.RelinkModObject(node.gameObject, true, true);
                }
            }

            foreach (var node in linkNodes) {
                // Only nodes recorded as initially enabled are touched; the others keep whatever
                // active state they already have.
                if (node.initialEnabledState) {
                    node.gameObject.SetActive(node.initialEnabledState);
                }
            }

            bool linkGameAssets = true;
            if (UModDev.IsDevMode && ModScriptableAsset<UModDevOptions>.Active.suppressGameAssetLinking)
                linkGameAssets = false;

            if (linkGameAssets) {
                foreach (var s in gameAssetLinks) {
                    s.RelinkAssetRequest();
                    gameAssetReferencesInScene.Add(s.Reference);
                }
            }
        }

        public void OnDestroy() {
            foreach (var reference in gameAssetReferencesInScene) {
                reference.ReleaseReference();
            }
        }

        public void RegisterNode(LinkAnchorNodeV2 node) {
            linkNodes.Add(node);
        }

        public void RegisterGameAsset(GameAssetLink link) {
            gameAssetLinks.Add(link);
        }
    }
}
