/*
 * Tests the link anchors, which bring stored mod scripts back when the anchor wakes. Each test
 * builds mod objects with the HostTest helpers and stores and destroys their scripts with Link. It
 * then calls Awake, and once OnDestroy, and checks the restored scripts, their values and
 * references, the objects' active state and the game-asset request and release hooks. The
 * constructor points both asset hooks at per-test lists, which HostTest.Dispose sets back to null.
 */
using System.Collections.Generic;
using UMod.Shared;
using UMod.Shared.AssetSharing;
using UMod.Shared.Linker;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Linker.Tests
{
    public class Leader : MonoBehaviour
    {
        public Other wingman;
    }

    public class AnchorTests : HostTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own freshly created
        /// scene.
        /// </summary>
        readonly Scene scene = SceneManager.CreateScene("ModScene");
        readonly List<string> requested = new List<string>();
        readonly List<string> released = new List<string>();

        public AnchorTests()
        {
            // Records the GUID and returns null, so no asset is ever placed; the tests only count
            // requests.
            GameAssetReference.onAssetRequest = guid => { requested.Add(guid); return null; };
            GameAssetReference.onAssetRelease = released.Add;
        }

        /// <summary>
        /// A node as the mod build leaves it: its script linked and the object inactive.
        /// </summary>
        internal GameObject AddNode(LinkAnchorV2 anchor, string name, bool initialEnabledState)
        {
            var go = ModObject(name);
            SceneManager.MoveGameObjectToScene(go, scene);
            anchor.RegisterNode(new LinkAnchorNodeV2 { gameObject = go, initialEnabledState = initialEnabledState });
            // Deactivated after registering, so the object is active again only if the anchor
            // applies initialEnabledState.
            go.SetActive(false);
            return go;
        }

        internal LinkAnchorV2 NewAnchor() => new GameObject("Anchor").AddComponent<LinkAnchorV2>();

        internal static GameAssetLink AssetLink(GameObject holder, string guid)
        {
            // Returned as its GameAssetLink base type; GameAssetTests reuses this helper.
            var link = holder.AddComponent<GameAssetPrefab>();
            link.Reference = new GameAssetReference(guid);
            return link;
        }

        [Fact]
        public void SceneAnchorRelinksAndActivatesItsNodes()
        {
            var anchor = NewAnchor();
            var first = AddNode(anchor, "First", true);
            var second = AddNode(anchor, "Second", true);
            var leader = first.AddComponent<Leader>();
            leader.wingman = second.AddComponent<Other>();
            leader.wingman.value = 2;
            // Both scripts are destroyed here, so after Awake the wingman field must point to the
            // new Other on Second, not the old one.
            Link(leader, leader.wingman);

            anchor.Awake();

            var wingman = second.GetComponent<Other>();
            Assert.Equal(2, wingman.value);
            Assert.Same(wingman, first.GetComponent<Leader>().wingman);
            Assert.True(first.activeSelf && second.activeSelf);
        }

        [Fact]
        public void PrefabAnchorRelinksOnlyInASceneAndKeepsTheActiveState()
        {
            // Runs once with the prefab active and once inactive, to show Awake leaves either
            // state as it was.
            foreach (var active in new[] { true, false })
            {
                var prefab = ModObject("Prefab");
                var child = ModObject("Child");
                child.transform.SetParent(prefab.transform, false);
                child.AddComponent<Other>().value = 6;
                Link(child.GetComponent<Other>());
                var anchor = prefab.AddComponent<PrefabLinkAnchorV2>();
                prefab.SetActive(active);

                // Before the prefab is moved into a scene, Awake restores nothing and the child
                // has no Other.
                anchor.Awake();
                Assert.Null(child.GetComponent<Other>());

                SceneManager.MoveGameObjectToScene(prefab, scene);
                anchor.Awake();
                Assert.Equal(6, child.GetComponent<Other>().value);
                Assert.Equal(active, prefab.activeSelf);
            }
        }

        [Fact]
        public void NodeStaysInactiveAndGameAssetsAreRequestedAndReleasedOnce()
        {
            var anchor = NewAnchor();
            var node = AddNode(anchor, "Hidden", false);
            anchor.RegisterGameAsset(AssetLink(new GameObject("Holder"), "guid-a"));

            // Awake requests the asset and OnDestroy releases it; each hook must fire exactly once
            // for guid-a.
            anchor.Awake();
            anchor.OnDestroy();

            Assert.False(node.activeSelf);
            Assert.Equal(new[] { "guid-a" }, requested);
            Assert.Equal(new[] { "guid-a" }, released);
        }

        [Fact]
        public void DevOptionsSuppressScriptAndGameAssetLinking()
        {
            // Dev mode and both suppression flags are static; Dispose turns all three off again
            // for later tests.
            UModDev.IsDevMode = true;
            UModDevOptions.Active.suppressModScriptLinking = true;
            UModDevOptions.Active.suppressGameAssetLinking = true;
            var anchor = NewAnchor();
            var node = AddNode(anchor, "Dev", true);
            Link(node.AddComponent<Other>());
            anchor.RegisterGameAsset(AssetLink(node, "guid-b"));

            anchor.Awake();

            // Script linking is skipped, yet the node is still activated, and no asset is
            // requested.
            Assert.Null(node.GetComponent<Other>());
            Assert.True(node.activeSelf);
            Assert.Empty(requested);
        }
    }
}
