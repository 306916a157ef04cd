/*
 * Holds a bool in a serialized field that the base link handler reads and writes through
 * PersistentValue. The field defaults to false.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(bool), false)]
    [Serializable]
    internal sealed class TypeHandler_PrimitiveBoolV2 : LinkHandlerV2<bool> {
        [SerializeField]
        private bool value;

        protected override bool PersistentValue {
            get => value;
            set => this.value = value;
        }
    }
}
