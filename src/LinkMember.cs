/*
 * Common base for every saved link node. Each node stores a value or object for its behaviour,
 * restores it for a requested type, and can list its child links; being a ScriptableObject lets
 * Unity serialize the tree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker {
    [Serializable]
    abstract class LinkMember : ScriptableObject {
        [HideInInspector]
        [SerializeField]
        protected LinkBehaviour behaviour = null;

        public LinkBehaviour Behaviour {
            get {
                return behaviour;
            }
            internal set {
                behaviour = value;
            }
        }

        public abstract IEnumerable<LinkMember> Members {
            get;
        }

        public abstract void Serialize(Type type, object instance);

        public abstract object Deserialize(Type type);

        public abstract override String ToString();
    }
}
