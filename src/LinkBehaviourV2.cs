/*
 * Attaches a serialized snapshot of a mod script to a GameObject and restores it at runtime.
 * Serialize records the script's type and builds a root LinkInstanceV2 tree from its fields.
 * PreDeserialize creates or reuses the runtime object. Deserialize fills that object and records
 * it as deserializeInstance, registering it in the object's LinkBehaviourCacheV2 when it is a
 * MonoBehaviour. Relink runs this restore once per component during play: for scene links it first
 * removes extra ModObjectIdentity components and reassigns every member's owner, and afterwards it
 * raises OnLinkCreated and OnLinkInstance.
 */
namespace UMod.Shared.Linker
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    [Serializable, ModDontCompile]
    public class LinkBehaviourV2 : MonoBehaviour
    {
        public static event Action<LinkBehaviourV2> OnLinkCreated;
        public static event Action<ModIdentity, MonoBehaviour> OnLinkInstance;

        /// <summary>
        /// Uses the first ModObjectIdentity on this GameObject. Identity throws a
        /// NullReferenceException when there is none.
        /// </summary>
        internal ModObjectIdentity ObjectIdentity
        {
            get
            {
                return GetComponent<ModObjectIdentity>();
            }
        }

        public ModIdentity Identity
        {
            get
            {
                return ObjectIdentity.ModIdentity;
            }
        }

        internal TypeReference TypeReference
        {
            get
            {
                return typeReference;
            }
            set
            {
                typeReference = value;
            }
        }

        internal LinkInstanceV2 Instance
        {
            get
            {
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Returns a new one-element array holding the root instance link on each call.
        /// </summary>
        internal LinkMemberV2[] Members
        {
            get
            {
                return new LinkMemberV2[] { instance };
            }
        }
        
        [SerializeField] private TypeReference typeReference = null;
        [SerializeField] private LinkInstanceV2 instance = null;
        
        /// <summary>
        /// The runtime component built from this link. PreDeserialize and Deserialize set it, and
        /// Deserialize passes it to the root instance so that the same object is filled in rather
        /// than a second one being created.
        /// </summary>
        [SerializeField] private MonoBehaviour deserializeInstance = null;

        private LinkTypeV2 linkType = LinkTypeV2.GameScriptLink;

        private bool isRelinked = false;
        
        private void Awake()
        {
            
        }

        /// <summary>
        /// isRelinked is set only when there is an instance to restore, so a call made while
        /// instance is null does nothing and leaves a later call free to try again.
        /// </summary>
        public void Relink(bool isSceneLink)
        {
            if (isRelinked)
                return;

            if (Application.isPlaying)
            {
                if (instance != null)
                {
                    isRelinked = true;

                    if (isSceneLink)
                    {
                        // Outside dev mode, every ModObjectIdentity other than the one
                        // ObjectIdentity returns is removed before the owner update.
                        if(!UModDev.IsDevMode) DestroyInstanceIdentity();
                        // Members of a scene link get this component as their owner, so their
                        // Identity lookups go through this object.
                        DeepUpdateLinkBehaviourOwner(this);
                    }

                    ModEvent.Invoke(OnLinkCreated, this);
                    Deserialize();

                    // OnLinkInstance fires only when a component was restored and its scene has a
                    // name.
                    if (deserializeInstance != null && OnLinkInstance != null && deserializeInstance.gameObject.scene.name != null)
                        OnLinkInstance(Identity, deserializeInstance);
                }

                if (!UModDev.IsDevMode)
                {
                    hideFlags = HideFlags.HideInInspector;
                }
            }
            else
                Log.Warning(this, "Re-linking can only be done at runtime");
        }

        /// <summary>
        /// Keeps the identity that ObjectIdentity returns, which is the first one on the object,
        /// and destroys all the others.
        /// </summary>
        public void DestroyInstanceIdentity()
        {
            var instances = GetComponents<ModObjectIdentity>();
            foreach(var instance in instances)
            {
                if (instance != ObjectIdentity)
                {
                    Destroy(instance);
                }
            }
        }

        /// <summary>
        /// Scene links use deferred Destroy. Other links use DestroyImmediate with asset
        /// destruction allowed.
        /// </summary>
        public void DestroyLink(bool isSceneLink)
        {
            if (isSceneLink)
            {
                Destroy(this);
            }
            else
            {
                DestroyImmediate(this, true);
            }
        }

        public void MarkAsCompileTimeLinked()
        {
            linkType = LinkTypeV2.CompileTimeLink;
        }
        
        /// <summary>
        /// The root handler must be a LinkInstanceV2. Any other handler type makes this throw an
        /// ArgumentException before any fields are serialized.
        /// </summary>
        public void Serialize(object target)
        {
            Type targetType = target.GetType();
            
            typeReference = new TypeReference(targetType);
            instance = ModLinkerV2.CreateLinkHandler(this, null, targetType, true) as LinkInstanceV2;

            if (instance == null)
                throw new ArgumentException(string.Format("Cannot link the specified mod type: '{0}' as it cannot be represented as a root type", targetType));

            instance.Serialize(targetType, target);
        }

        /// <summary>
        /// Passes the stored deserializeInstance on, so a component that already exists is reused
        /// instead of being requested again.
        /// </summary>
        public object PreDeserialize()
        {
            object preDeserializeInstance = instance.PreDeserialize(gameObject, deserializeInstance);

            if (preDeserializeInstance is MonoBehaviour)
            {
                LinkBehaviourCacheV2 cache = LinkBehaviourCacheV2.GetCacheForObject(gameObject);
                cache.UpdateRuntimeComponentLink(this, preDeserializeInstance as MonoBehaviour);

                deserializeInstance = preDeserializeInstance as MonoBehaviour;
            }

            return preDeserializeInstance;
        }

        public object Deserialize()
        {
            // If the recorded type can no longer be resolved, nothing is restored and the result
            // is null.
            Type targetType = typeReference.ReferenceType;

            if (targetType == null)
                return null;

            instance.runtimePreDeserializeInstance = deserializeInstance;
            object instanceRuntime = instance.Deserialize(targetType);

            if (instanceRuntime is MonoBehaviour)
            {
                LinkBehaviourCacheV2 cache = LinkBehaviourCacheV2.GetCacheForObject(gameObject);
                cache.UpdateRuntimeComponentLink(this, instanceRuntime as MonoBehaviour);

                deserializeInstance = instanceRuntime as MonoBehaviour;
            }
            
            return instanceRuntime;
        }

        /// <summary>
        /// Walks the member tree depth-first with an explicit stack, so deep nesting uses no
        /// recursion. Null members are skipped.
        /// </summary>
        private void DeepUpdateLinkBehaviourOwner(LinkBehaviourV2 newOwner)
        {
            Stack<LinkMemberV2> members = new Stack<LinkMemberV2>();
            members.Push(instance);

            while(members.Count > 0)
            {
                var member = members.Pop();

                if (member == null)
                    continue;

                member.Behaviour = newOwner;

                foreach (var subMember in member.Members)
                    members.Push(subMember);
            }
        }

        private static string[] skipAssemblies = new string[] { "Unity" };

        /// <summary>
        /// Matches a link to a script by comparing the script's full type name with each link's
        /// recorded script name, and returns the first match.
        /// </summary>
        public static LinkBehaviourV2 FindBehaviourForScript(MonoBehaviour script)
        {
            Type scriptType = script.GetType();
            var scriptName = scriptType.FullName;

            LinkBehaviourV2[] scriptLinks = script.gameObject.GetComponents<LinkBehaviourV2>();

            foreach(LinkBehaviourV2 scriptLink in scriptLinks)
            {
                if (scriptLink.typeReference.ScriptName == scriptName)
                    return scriptLink;
            }

            return null;
        }

        /// <summary>
        /// Only adds an empty link component. The caller must call Serialize to fill it.
        /// </summary>
        public static LinkBehaviourV2 CreateLink(MonoBehaviour substitute, bool sceneLink)
        {
            var container = substitute.gameObject.AddComponent<LinkBehaviourV2>();
            return container;
        }
    }
}
