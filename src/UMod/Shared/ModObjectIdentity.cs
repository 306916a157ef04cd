using UnityEngine;

namespace UMod.Shared {
    /// <summary>
    /// Marks an object as belonging to a mod; links on the object read their mod from it.
    /// </summary>
    [ModDontCompile]
    public sealed class ModObjectIdentity : MonoBehaviour {
        [SerializeField]
        ModIdentity modIdentity;

        public ModIdentity ModIdentity {
            get { return modIdentity; }
            set { modIdentity = value; }
        }
    }
}
