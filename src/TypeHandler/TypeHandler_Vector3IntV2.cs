/*
 * Holds a Vector3Int in a serialized field that the base link handler reads and writes through
 * PersistentValue. The field defaults to zero.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(Vector3Int),false)]
    internal sealed class TypeHandler_Vector3IntV2 : LinkHandlerV2<Vector3Int> {
        [SerializeField]
        private Vector3Int vec3 = default;

        protected override Vector3Int PersistentValue {
            get => vec3;
            set => vec3 = value;
        }
    }
}
