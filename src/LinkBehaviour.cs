using System;
using UnityEngine;

namespace UMod.Shared.Linker {
    /// <summary>
    /// Legacy link component: holds the link record for one script on its object and recreates
    /// that script at runtime.
    /// </summary>
    [Serializable]
    [ModDontCompile]
    public abstract class LinkBehaviour : MonoBehaviour {
        [SerializeField]
        TypeReference typeReference = null;

        [SerializeField]
        LinkInstance instance = null;

        bool isRelinked = false;

        public ModIdentity Identity {
            get { return GetComponent<ModObjectIdentity>().ModIdentity; }
        }

        /// <summary>
        /// Throws ArgumentException when the target type cannot be a root instance link.
        /// </summary>
        public void Serialize(object target) {
            var type = target.GetType();
            typeReference = new TypeReference(type);
            instance = ModLinker.CreateLinkHandler(this, type, true) as LinkInstance;
            if (instance == null) throw new ArgumentException(string.Format("Cannot link the specified mod type: '{0}' as it cannot be represented as a root type", type));
            instance.Serialize(type, target);
        }

        /// <summary>
        /// Creates the runtime script before any fields are filled, so references to it resolve.
        /// </summary>
        public object PreDeserialize() {
            var script = instance.PreDeserialize();
            RegisterRuntimeScript(script);
            return script;
        }

        /// <summary>
        /// Runs once per component; later calls return at once.
        /// </summary>
        public void Relink(bool isSceneLink) {
            if (isRelinked || instance == null) return;
            isRelinked = true;
            RegisterRuntimeScript(instance.Deserialize(typeReference.ReferenceType));
        }

        void RegisterRuntimeScript(object script) {
            if (script is MonoBehaviour)
                LinkBehaviourCache.GetCacheForObject(gameObject).UpdateRuntimeComponentLink(this, script as MonoBehaviour);
        }
    }
}
