using System;
using UnityEngine;

namespace UMod.Shared {
    /// <summary>
    /// Names the mod that a linked script or asset belongs to.
    /// </summary>
    [Serializable]
    public sealed class ModIdentity {
        [SerializeField]
        string modName;

        public ModIdentity(string modName) {
            this.modName = modName;
        }

        public override string ToString() {
            return modName;
        }
    }
}
