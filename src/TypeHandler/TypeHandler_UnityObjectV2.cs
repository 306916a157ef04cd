/*
 * Stores a Unity object reference as a link kind plus a stored object, and rebuilds it whenever
 * PersistentValue is read. Game objects and non-behaviour components are kept as they are. A
 * MonoBehaviour is kept as its parent game object plus a short ID from that object's
 * LinkBehaviourCacheV2, and reading resolves the ID through the same cache. Every read first hands
 * the stored value, cast to GameObject, to ModLinkerV2 for relinking.
 */
using System;
using UnityEngine;
using UMod.Shared.TypeHandler;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(UnityEngine.Object), true)]
    [Serializable]
    internal sealed class TypeHandler_UnityObjectV2 : LinkHandlerV2<UnityEngine.Object> {
        /// <summary>
        /// Selects the branch in DeserializeObject that rebuilds the value. Unsupported makes every
        /// read return null.
        /// </summary>
        [SerializeField]
        private UnityObjectLinkTypeV2 linkType = UnityObjectLinkTypeV2.Unsupported;
        [SerializeField]
        private UnityEngine.Object value = default;
        /// <summary>
        /// Used only by BehaviourComponent links, where value holds the parent game object. It
        /// stays -1 until a behaviour is serialized.
        /// </summary>
        [SerializeField]
        private short behaviourID = -1;

        /// <summary>
        /// Each get runs DeserializeObject and each set runs SerializeObject, so reads are not
        /// plain field reads.
        /// </summary>
        protected override UnityEngine.Object PersistentValue {
            get => DeserializeObject();
            set => SerializeObject(value);
        }

        private void SerializeObject(UnityEngine.Object obj) {
            if (obj is GameObject) {
                // Simple game object reference
                linkType = UnityObjectLinkTypeV2.GameObject;
                value = obj;
            } else if(obj is Component || obj is MonoBehaviour) {
                bool isUnityComponent = obj is Component;
                bool isBehaviour = obj is MonoBehaviour;

                // Component support is only valid for mod behaviours
                if (!isUnityComponent) {
                    return;
                }

                if (isUnityComponent) {
                    // Built-in unity component
                    if(!isBehaviour)
                    {
                        linkType = UnityObjectLinkTypeV2.NonBehaviourComponent;
                        value = obj;
                    } else {
                        // Register with linker for jump look-ups
                        GameObject parentGO = (obj as MonoBehaviour).gameObject;
                        // The behaviour itself is not stored. Its game object is stored, and the
                        // cache ID picks the component back out on read.
                        linkType = UnityObjectLinkTypeV2.BehaviourComponent;
                        value = parentGO;

                        var lbcache = LinkBehaviourCacheV2.GetCacheForObject(parentGO);
                        behaviourID = lbcache.ResolveComponentLinkID(obj as Component);
                    }
                }
            } else {
                // Generic unity object support
                if (linkType == UnityObjectLinkTypeV2.Unsupported)
                {
                    linkType = UnityObjectLinkTypeV2.GenericUnityObject;
                    value = obj;
                }
            }
        }

        /// <summary>
        /// The relink runs before the switch on every read. For values that are not game objects,
        /// the as cast passes null.
        /// </summary>
        private UnityEngine.Object DeserializeObject() {
            // Resolve any child prefabs before returning game object
            ModLinkerV2.RelinkModObjectInternal(value as GameObject, false, true);

            switch (linkType) {
                case UnityObjectLinkTypeV2.Unsupported:
                    {
                        // Invalid value
                        break;
                    }
                case UnityObjectLinkTypeV2.GenericUnityObject:
                    {
                        return value;
                    }
                case UnityObjectLinkTypeV2.GameObject:
                    {
                        return value;
                    }
                case UnityObjectLinkTypeV2.NonBehaviourComponent:
                    {
                        return value;
                    }
                case UnityObjectLinkTypeV2.BehaviourComponent:
                    {
                        // A missing or destroyed parent game object returns null without a cache
                        // lookup.
                        GameObject parentGO = value as GameObject;
                        if (parentGO == null)
                            return null;

                        var lbcache = LinkBehaviourCacheV2.GetCacheForObject(parentGO);
                        return lbcache.ResolveComponentReference(behaviourID);
                    }
            }

            return default;
        }

    }
}
