using System;
using UnityEngine;

namespace UMod.Shared.Linker {
    /// <summary>
    /// An object of a mod scene that LinkAnchorV2 relinks, and whether it is switched on after.
    /// </summary>
    [Serializable]
    sealed class LinkAnchorNodeV2 {
        public GameObject gameObject;
        public bool initialEnabledState;
    }
}
