/*
 * Stores a Unity object reference according to its kind. GameObjects, components that are not
 * MonoBehaviours and other Unity objects are kept as direct references. A MonoBehaviour is stored
 * as its GameObject plus a short id from LinkBehaviourCache and is resolved back through that
 * cache on read. Each read first relinks the referenced GameObject, so its scripts are restored
 * before the reference is resolved.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(UnityEngine.Object), true)]
	[Serializable]
	internal sealed class TypeHandler_UnityObject : LinkHandler<UnityEngine.Object>
	{
		[SerializeField]
		private UnityObjectLinkType linkType	    = UnityObjectLinkType.Unsupported;

		[SerializeField]
		private UnityEngine.Object value			= null;

		/// <summary>
		/// Meaningful only for BehaviourComponent; it stays -1 for every other kind.
		/// </summary>
		[SerializeField]
		private short behaviourID					= -1;


        protected override UnityEngine.Object PersistentValue
        {
            get
            {
                return DeserializeObject();
            }

            set
            {
                SerializeObject(value);
            }
        }

        private void SerializeObject(UnityEngine.Object obj)
        {
            if (obj is GameObject)
            {
                linkType = UnityObjectLinkType.GameObject;
                value = obj;
            }
            else if (obj is Component || obj is MonoBehaviour)
            {
                bool isComponent = obj is Component;
                bool isMonoBehaviour = obj is MonoBehaviour;

                if (!isComponent)
                    return;

                if (isComponent && !isMonoBehaviour)
                {
                    linkType = UnityObjectLinkType.NonBehaviourComponent;
                    value = obj;
                }
                else if (isMonoBehaviour)
                {
                    // The GameObject is stored instead of the script, and the cache id picks out
                    // which of its behaviours is meant.
                    var go = (obj as MonoBehaviour).gameObject;

                    linkType = UnityObjectLinkType.BehaviourComponent;
                    value = go;

                    var lbc = LinkBehaviourCache.GetCacheForObject(go);
                    behaviourID = lbc.ResolveComponentLinkID(obj as Component);
                }
            }
            else
            {
                // This branch sets a value only while the kind is still Unsupported. A null obj
                // also lands here and is stored as a generic null reference, which reads back as
                // null.
                if (linkType == UnityObjectLinkType.Unsupported)
                {
                    linkType = UnityObjectLinkType.GenericUnityObject;
                    value = obj;
                }
            }
        }

        private UnityEngine.Object DeserializeObject()
        {
            // The relink runs on every read, before the switch, and is done with isSceneLink false
            // and dependencies included.
            ModLinker.RelinkModObjectInternal(value as GameObject, false, true);

            switch (linkType)
            {
                case UnityObjectLinkType.GenericUnityObject:
                case UnityObjectLinkType.GameObject:
                case UnityObjectLinkType.NonBehaviourComponent:
                    return value;

                case UnityObjectLinkType.BehaviourComponent:
                    var go = value as GameObject;
                    if (go == null)
                        return null;

                    var lbc = LinkBehaviourCache.GetCacheForObject(go);
                    // The id recorded at store time is mapped back to a component on the current
                    // GameObject through its cache.
                    return lbc.ResolveComponentReference(behaviourID);
            }
            // Reached only for Unsupported, meaning nothing has been stored.
            return null;
        }
    }
}
