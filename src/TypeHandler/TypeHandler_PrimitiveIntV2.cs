/*
 * Handles every integral type plus char through one handler that keeps the value in a single
 * serialized long field. The base link handler reads and writes that field through
 * PersistentValue, so all nine registered types share this storage.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(byte), false)]
    [LinkTypeHandlerV2(typeof(short), false)]
    [LinkTypeHandlerV2(typeof(int), false)]
    [LinkTypeHandlerV2(typeof(long), false)]
    [LinkTypeHandlerV2(typeof(sbyte), false)]
    [LinkTypeHandlerV2(typeof(ushort), false)]
    [LinkTypeHandlerV2(typeof(uint), false)]
    [LinkTypeHandlerV2(typeof(ulong), false)]
    [LinkTypeHandlerV2(typeof(char), false)]
    [Serializable]
    internal sealed class TypeHandler_PrimitiveIntV2 : LinkHandlerV2<long> {
        [SerializeField]
        private long value;

        protected override long PersistentValue {
            get => value;
            set => this.value = value;
        }
    }
}
