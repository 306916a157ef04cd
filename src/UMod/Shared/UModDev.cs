using UnityEngine;

namespace UMod.Shared {
    /// <summary>
    /// Development state, set by the host when mods run from their sources.
    /// </summary>
    static class UModDev {
        public static bool IsDevMode { get; set; }
    }

    /// <summary>
    /// Development options that switch parts of the linking off.
    /// </summary>
    sealed class UModDevOptions : ModScriptableAsset<UModDevOptions> {
        public bool suppressModScriptLinking = false;
        public bool suppressGameAssetLinking = false;
    }

    /// <summary>
    /// A settings asset of which there is one, created on first use.
    /// </summary>
    abstract class ModScriptableAsset<T> : ScriptableObject where T : ModScriptableAsset<T> {
        static T active;

        public static T Active {
            get {
                if (active == null) active = CreateInstance<T>();
                return active;
            }
        }
    }
}
