/*
 * Holds a Vector2Int in a serialized field that the base link handler reads and writes through
 * PersistentValue. The field defaults to zero.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(Vector2Int),false)]
    internal sealed class TypeHandler_Vector2IntV2 : LinkHandlerV2<Vector2Int> {
        [SerializeField]
        private Vector2Int vec2 = default;

        protected override Vector2Int PersistentValue {
            get => vec2;
            set => vec2 = value;
        }
    }
}
