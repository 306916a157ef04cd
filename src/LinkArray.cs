/*
 * Stores an array or generic list element by element: Serialize records the length and one handler
 * link per element, and Deserialize builds a new array of the declared element type from those
 * links. When the declared type is a generic list, Deserialize turns that array back into a List.
 * Type tests and array–list conversion go through LinkArrayV2's helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker {
    /// <summary>
    /// Stores an array or a List&lt;T&gt; as one link per element.
    /// </summary>
    [Serializable]
    sealed class LinkArray : LinkMember {
        /// <summary>
        /// -1 until Serialize runs, and Deserialize passes it to Array.CreateInstance, so a link
        /// must be serialized before it is read back.
        /// </summary>
        [SerializeField]
        int arrayLength = -1;

        [SerializeField]
        LinkMember[] elementLinks = new LinkMember[0];

        public override IEnumerable<LinkMember> Members {
            get {
                foreach (var link in elementLinks)
                    if (link != null) yield return link;
            }
        }

        /// <summary>
        /// Null elements get no link; the handler is picked from the declared element type.
        /// </summary>
        public override void Serialize(Type type, object instance) {
            var elementType = LinkArrayV2.GetArrayElementOrGenericType(type);
            // A List is copied into an array first so both kinds are walked by index; instance
            // must not be null, since array.Length is read next.
            var array = IsGenericList(type) ? LinkArrayV2.GenericListToArray(instance, elementType) : instance as Array;
            arrayLength = array.Length;
            elementLinks = new LinkMember[arrayLength];
            for (int i = 0; i < arrayLength; i++) {
                var value = array.GetValue(i);
                if (value == null) continue;
                elementLinks[i] = ModLinker.CreateLinkHandler(behaviour, elementType);
                elementLinks[i].Serialize(elementType, value);
            }
        }

        public override object Deserialize(Type type) {
            var elementType = LinkArrayV2.GetArrayElementOrGenericType(type);
            // Example: a string array of a, null, c stored length 3 and links at 0 and 2, so this
            // array gets a and c and slot 1 stays null.
            var array = Array.CreateInstance(elementType, arrayLength);
            for (int i = 0; i < arrayLength; i++) {
                if (elementLinks[i] == null) continue;
                var value = elementLinks[i].Deserialize(elementType);
                // Values the runtime null check rejects are left out, so the slot keeps the
                // element type's default.
                if (LinkerUtilityV2.RuntimeNullCheck(value)) continue;
                array.SetValue(value, i);
            }
            if (IsGenericList(type)) return LinkArrayV2.ArrayToGenericList(array, elementType);
            return array;
        }

        public override string ToString() {
            return string.Format("{0}({1})", GetType().Name, arrayLength);
        }

        public static bool IsGenericList(Type type) {
            return LinkArrayV2.IsGenericList(type);
        }
    }
}
