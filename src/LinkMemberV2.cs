/*
 * Base type for every node of a link tree. It holds the owning LinkBehaviourV2 or
 * LinkScriptableObjectV2, from which Identity is resolved. Each subclass lists its child links
 * through Members and implements Serialize and Deserialize against a target Type.
 */
namespace UMod.Shared.Linker
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    [Serializable]
    internal abstract class LinkMemberV2
    {
        public LinkBehaviourV2 Behaviour { get { return behaviour; } internal set { behaviour = value; } }
        public LinkScriptableObjectV2 Scriptable { get { return scriptable; } internal set { scriptable = value; } }
        /// <summary>
        /// The behaviour is checked before the scriptable. When neither is set, this throws, which
        /// fails any identity-based instance request.
        /// </summary>
        public ModIdentity Identity
        {
            get
            {
                if (behaviour != null) return behaviour.Identity;
                else if (scriptable != null) return scriptable.Identity;
                else throw new InvalidOperationException("Serialized instance has not been associated with a mod!");
            }
        }

        public abstract IEnumerable<LinkMemberV2> Members { get; }

        /// <summary>
        /// Reassigned through Behaviour when a scene link updates the owners in its tree.
        /// </summary>
        [HideInInspector, SerializeField] protected LinkBehaviourV2 behaviour = null;
        [HideInInspector, SerializeField] protected LinkScriptableObjectV2 scriptable = null;

        public abstract void Serialize(Type type, object instance);
        public abstract object Deserialize(Type type);

        public abstract override string ToString();
    }
}
