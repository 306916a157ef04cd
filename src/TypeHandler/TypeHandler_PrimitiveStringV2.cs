/*
 * Holds a string in a serialized field that the base link handler reads and writes through
 * PersistentValue. The field starts as an empty string rather than null.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(string), false)]
    [Serializable]
    internal sealed class TypeHandler_PrimitiveStringV2 : LinkHandlerV2<string> {
        [SerializeField]
        private string value = string.Empty;

        protected override string PersistentValue {
            get => value;
            set => this.value = value;
        }
    }
}
