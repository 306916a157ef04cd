/*
 * Concrete, otherwise empty component form of the LinkBehaviourV2 base.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker {
    [Serializable]
    [ModDontCompile]
    public class ModBehaviourLinkV2 : LinkBehaviourV2 {
    }
}
