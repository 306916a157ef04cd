using System;
using UnityEngine;

namespace UMod.Shared.Linker {
    /// <summary>
    /// Link record for a mod ScriptableObject, holding its type, owning mod and field data.
    /// </summary>
    [Serializable]
    [ModDontCompile]
    sealed class LinkScriptableObjectV2 : ScriptableObject {
        // NOTE: ScritpableObjects already have their serialized data automatically managed, so we
        // don't need nested scriptable objects.
        [SerializeField]
        TypeReference typeReference;

        [SerializeField]
        ModIdentity modIdentity;

        [SerializeField]
        LinkInstanceV2 instance = null;

        // Warn: Must be internal, otherwise unity will serialize this into the bundle!
        internal ScriptableObject deserializeInstance = null;

        bool isRelinked = false;

        /// <summary>
        /// Restores only in play mode, once; later calls leave the live object alone.
        /// </summary>
        public void Relink() {
            if (isRelinked) return;
            if (Application.isPlaying) {
                deserializeInstance = Deserialize();
                isRelinked = true;
            }
        }

        public void Serialize(ScriptableObject target, ModIdentity id) {
            var type = target.GetType();

            typeReference = new TypeReference(type);
            instance = ModLinkerV2.CreateLinkHandler(null, this, type, true) as LinkInstanceV2;
            modIdentity = id;
            // Throws when the type cannot be linked as a root instance.
            if (instance == null) throw new System.ArgumentException(string.Format("Cannot link the specified scriptable type: '{0}' as it cannot be represented as a root type", type));
            instance.Serialize(type, target);
        }

        public void PreDeserialize() {
            // Reuses any existing instance, so Deserialize then fills it in place instead of
            // creating a new one.
            deserializeInstance = instance.PreDeserialize(null, deserializeInstance, modIdentity) as ScriptableObject;
        }

        public ScriptableObject Deserialize() {
            Type type = typeReference.ReferenceType;
            // Returns null when the stored type cannot be resolved at load time.
            if (type == null) return null;
            if (deserializeInstance == null) {
                deserializeInstance = instance.Deserialize(type) as ScriptableObject;
            }
            else {
                instance.DeserializeInstance(deserializeInstance);
            }
            return deserializeInstance;
        }

        public ModIdentity Identity {
            get {
                return modIdentity;
            }
        }
    }
}
