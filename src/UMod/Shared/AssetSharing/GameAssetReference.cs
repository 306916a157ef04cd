using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UMod.Shared.AssetSharing
{
    /// <summary>
    /// Refers to a shared game asset by its GUID. Loading the asset is the host's part.
    /// </summary>
    [Serializable]
    public sealed class GameAssetReference {
        /// <summary>
        /// Hooks set by the host: one loads the asset for a GUID, the other is told that a
        /// reference to a GUID was released.
        /// </summary>
        public static Func<string, Object> onAssetRequest;
        public static Action<string> onAssetRelease;

        [SerializeField]
        private string assetGUID;

        public GameAssetReference(string assetGUID) {
            this.assetGUID = assetGUID;
        }

        public string AssetGUID => assetGUID;

        public bool IsReferenceAssigned => !string.IsNullOrEmpty(assetGUID);

        /// <summary>
        /// The callback gets the loaded asset, or null when no host loads it.
        /// </summary>
        public void ResolveReference(Action<Object> onResolved) {
            onResolved(ModEvent.Invoke<Object, string>(onAssetRequest, assetGUID));
        }

        public void ReleaseReference() {
            ModEvent.Invoke(onAssetRelease, assetGUID);
        }
    }
}
