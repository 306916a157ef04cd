/*
 * Tests the game-asset helpers that place a copy of a shared asset under a target object, find the
 * links in a scene, destroy the copies and place them again. The constructor gives the request
 * hook one asset, "Tree" with a single child "Leaf", for the GUID "tree" only. It moves the target
 * "Spot" into a fresh scene, while the asset itself stays out of it. Static link events are
 * subscribed inside try blocks and removed in finally, so a failing test leaves no handler behind
 * for the next one.
 */
using System;
using System.Collections.Generic;
using UMod.Shared.AssetSharing;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Linker.Tests
{
    public class GameAssetTests : HostTest
    {
        readonly Scene scene = SceneManager.CreateScene("AssetScene");
        readonly GameObject asset = new GameObject("Tree");
        readonly GameObject target = new GameObject("Spot");
        readonly List<string> events = new List<string>();
        readonly List<string> released = new List<string>();

        public GameAssetTests()
        {
            new GameObject("Leaf").transform.SetParent(asset.transform, false);
            // Any other GUID gets null, which the failure test uses to make relinking fail.
            GameAssetReference.onAssetRequest = guid => guid == "tree" ? asset : null;
            GameAssetReference.onAssetRelease = released.Add;
            SceneManager.MoveGameObjectToScene(target, scene);
        }

        /// <summary>
        /// Gives entries such as "Spot loaded Tree": the link's object, the event, then the loaded
        /// object's name.
        /// </summary>
        void Record(GameAssetLink link, Object loaded) => events.Add(link.gameObject.name + " loaded " + loaded.name);

        void RecordRelinked(GameAssetLink link, Object copy) => events.Add(link.gameObject.name + " relinked " + copy.name);

        [Fact]
        public void GameAssetIsPlacedFoundRemovedAndBroughtBack()
        {
            GameAssetLink.OnGameAssetLinkLoaded += Record;
            GameAssetLink.OnGameAssetLinkRelinked += RecordRelinked;
            GameAssetLink link;
            try
            {
                link = GameAssetUtility.CreateGameAssetInScene(target, asset, "tree");
            }
            finally
            {
                GameAssetLink.OnGameAssetLinkLoaded -= Record;
                GameAssetLink.OnGameAssetLinkRelinked -= RecordRelinked;
            }
            // The copy is a clone named "Tree(Clone)" under Spot; its one child shows that Leaf
            // was copied with it.
            var copy = Assert.Single(target.GetComponentsInChildren<Transform>(), t => t.gameObject.name == "Tree(Clone)").gameObject;
            Assert.NotSame(asset, copy);
            Assert.Equal(1, copy.transform.childCount);
            // Loaded fires first with the original asset, then relinked with the clone.
            Assert.Equal(new[] { "Spot loaded Tree", "Spot relinked Tree(Clone)" }, events);
            Assert.Equal(new[] { link }, GameAssetUtility.GetAllSceneGameAssetLinksWithGUID(scene, "tree"));
            Assert.Empty(GameAssetUtility.GetAllSceneGameAssetLinksWithGUID(scene, "rock"));

            GameAssetUtility.DestroyAllGameAssetInstancesInScene(scene);
            Assert.Equal(0, target.transform.childCount);

            // The static events are already removed, so only these per-link handlers add to the
            // list from here on.
            link.OnGameAssetLoaded += loaded => events.Add("loaded " + loaded.name);
            link.OnGameAssetRelinked += relinked => events.Add("relinked " + relinked.name);
            GameAssetUtility.RequestRelinkAllGameAssetInstancesInScene(scene);
            Assert.Equal(1, target.transform.childCount);
            // Entries 2 and 3, since the two from creation are still at the front.
            Assert.Equal(new[] { "loaded Tree", "relinked Tree(Clone)" }, events.GetRange(2, 2));
        }

        [Fact]
        public void CreationChecksItsArgumentsAndSurvivesFailures()
        {
            Assert.Throws<ArgumentNullException>(() => GameAssetUtility.CreateGameAssetInScene(null, asset, "tree"));
            // A ScriptableObject is not a GameObject: creation returns null and adds no link to
            // Spot.
            Assert.Null(GameAssetUtility.CreateGameAssetInScene(target, ScriptableObject.CreateInstance<Settings>(), "tree"));
            Assert.Null(target.GetComponent<GameAssetLink>());

            Action<GameAssetLink, Object> broken = (link, loaded) => throw new InvalidOperationException("listener broke");
            GameAssetLink.OnGameAssetLinkLoaded += Record;
            try
            {
                // Spot ends with one child after both creation calls, so this failed attempt
                // leaves no copy behind.
                GameAssetUtility.CreateGameAssetInScene(target, asset, "unknown");
                Assert.Contains("Failed to relink game asset reference: unknown", Logged);
                Assert.Empty(events);

                GameAssetLink.OnGameAssetLinkLoaded -= Record;
                GameAssetLink.OnGameAssetLinkLoaded += broken;
                GameAssetUtility.CreateGameAssetInScene(target, asset, "tree");
            }
            finally
            {
                GameAssetLink.OnGameAssetLinkLoaded -= Record;
                GameAssetLink.OnGameAssetLinkLoaded -= broken;
            }
            // The listener's exception goes to the log instead of the test, and the copy is still
            // placed.
            Assert.Contains("listener broke", Logged);
            Assert.Equal(1, target.transform.childCount);
        }

        [Fact]
        public void InactiveLinksAreFoundOnlyOnRequestAndUnloadedScenesAreSkipped()
        {
            var link = GameAssetUtility.CreateGameAssetInScene(target, asset, "tree");
            target.SetActive(false);
            // Inactive links are skipped unless the second argument is true.
            Assert.Empty(GameAssetUtility.GetAllSceneGameAssetLinks(scene));
            Assert.Equal(new[] { link }, GameAssetUtility.GetAllSceneGameAssetLinks(scene, true));

            SceneManager.UnloadScene(scene);
            // The scene is no longer loaded, so the destroy call leaves the copy in place.
            GameAssetUtility.DestroyAllGameAssetInstancesInScene(scene);
            Assert.Equal(1, target.transform.childCount);
            link.OnGameAssetRemoveSceneReferences();
            GameAssetUtility.RequestRelinkAllGameAssetInstancesInScene(scene);
            // The link's own removal still clears the copy, and relinking the unloaded scene adds
            // nothing back.
            Assert.Equal(0, target.transform.childCount);
        }

        [Fact]
        public void StartRelinksWhereNoSceneAnchorDoesAndReleaseGoesToTheHost()
        {
            var link = AnchorTests.AssetLink(target, "tree");
            var anchor = new GameObject("LinkAnchor");
            // A bare object named LinkAnchor, active in the scene, is enough for Start to leave
            // placement alone while playing.
            SceneManager.MoveGameObjectToScene(anchor, scene);
            try
            {
                link.Start();
                Assert.Equal(0, target.transform.childCount);

                Application.isPlaying = false;
                // Outside play mode Start places the copy despite the anchor object.
                link.Start();
                Assert.Equal(1, target.transform.childCount);

                Application.isPlaying = true;
                anchor.SetActive(false);
                link.OnGameAssetRemoveSceneReferences();
                // With the anchor inactive, Start places the copy again after the removal.
                link.Start();
                Assert.Equal(1, target.transform.childCount);
            }
            finally
            {
                Object.Destroy(anchor);
            }

            // Release passes the link's GUID to the host hook.
            link.ReleaseAssetRequest();
            Assert.Equal(new[] { "tree" }, released);
        }
    }
}
