/*
 * Concrete, otherwise empty component form of the LinkBehaviour base.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker {
    [Serializable]
    [ModDontCompile]
    public class ModBehaviourLink : LinkBehaviour {
    }
}
