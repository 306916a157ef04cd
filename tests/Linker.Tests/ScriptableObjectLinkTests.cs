/*
 * Checks the V2 scriptable-object path. LinkAsset fills a Settings asset and serializes it into a
 * LinkScriptableObjectV2 under an identity. PreRelinkModObject then creates the instance in
 * deserializeInstance, and RelinkModScriptable writes the saved fields back. The tests cover
 * restored values, the identity handed to onLinkRequest, a null identity, play-mode gating and a
 * failing link request.
 */
using System;
using UMod.Shared;
using UMod.Shared.Linker;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Linker.Tests
{
    public class Settings : ScriptableObject
    {
        public int level;
        public string title;
        public Nested nested;
        public GameObject prefab;
        public UnityEvent onReady = new UnityEvent();
    }

    public class ScriptableObjectLinkTests : HostTest
    {
        /// <summary>
        /// One prefab per test instance. The asset's prefab field and its onReady target are both
        /// this object, so both can be checked against it.
        /// </summary>
        readonly GameObject prefab = new GameObject("Prefab");

        internal LinkScriptableObjectV2 LinkAsset()
        {
            var asset = ScriptableObject.CreateInstance<Settings>();
            asset.level = 3;
            asset.title = "hard";
            asset.nested = new Nested { count = 5, label = "n" };
            asset.prefab = prefab;
            // Stores false as the argument, so invoking onReady after relink should deactivate
            // prefab.
            asset.onReady.AddPersistentCall(prefab, "SetActive", false);
            var link = ScriptableObject.CreateInstance<LinkScriptableObjectV2>();
            link.Serialize(asset, new ModIdentity("AssetMod"));
            return link;
        }

        [Fact]
        public void AssetIsRecreatedWithItsFields()
        {
            var link = LinkAsset();
            ModIdentity requestedFor = null;
            // ??= keeps only the first identity passed in, and that identity must be the link's
            // own Identity.
            TypeReference.onLinkRequest = (identity, reference) => CreateInstance(requestedFor ??= identity, reference);

            ModLinkerV2.PreRelinkModObject(link);
            ModLinkerV2.RelinkModScriptable(link);

            var restored = Assert.IsType<Settings>(link.deserializeInstance);
            Assert.Same(link.Identity, requestedFor);
            Assert.Equal((3, "hard", 5, "n"), (restored.level, restored.title, restored.nested.count, restored.nested.label));
            Assert.Same(prefab, restored.prefab);
            restored.onReady.Invoke();
            Assert.False(prefab.activeSelf);
        }

        [Fact]
        public void AssetWithoutIdentityIsPreparedForRelink()
        {
            var link = ScriptableObject.CreateInstance<LinkScriptableObjectV2>();
            link.Serialize(ScriptableObject.CreateInstance<Settings>(), null);

            ModLinkerV2.PreRelinkModObject(link);

            Assert.IsType<Settings>(link.deserializeInstance);
        }

        [Fact]
        public void RelinkRestoresOnceAndOnlyInPlayMode()
        {
            var link = LinkAsset();
            ModLinkerV2.PreRelinkModObject(link);
            // With isPlaying false the relink leaves the fresh instance untouched, so level stays
            // at its default 0 rather than 3.
            Application.isPlaying = false;
            ModLinkerV2.RelinkModScriptable(link);
            var restored = (Settings)link.deserializeInstance;
            Assert.Equal(0, restored.level);

            Application.isPlaying = true;
            ModLinkerV2.RelinkModScriptable(link);
            restored.level = 10;
            // A second relink in play mode must not write the saved 3 back over the 10 set by
            // hand.
            ModLinkerV2.RelinkModScriptable(link);

            Assert.Equal(10, restored.level);
        }

        [Fact]
        public void FailureIsLoggedInsteadOfThrown()
        {
            var link = LinkAsset();
            TypeReference.onLinkRequest = (identity, reference) => throw new InvalidOperationException("no host");

            // PreRelinkModObject is not called here. The throwing link request must end in a log
            // entry, and the test would fail if the exception escaped.
            ModLinkerV2.RelinkModScriptable(link);

            Assert.Contains("Failed to relink mod scriptable object", Logged);
        }
    }
}
