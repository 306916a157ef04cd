/*
 * Base for leaf links that store one value of type T in a serialized property and give it back on
 * restore; it has no child members. Storing converts a primitive value to T first, and restoring
 * turns a value equal to default(T) into null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker {
    [Serializable]
    abstract class LinkHandler<T> : LinkMember {
        bool arrayInitialized = false;

        protected abstract T PersistentValue { get; set; }

        public override IEnumerable<LinkMember> Members {
            get {
                yield break;
            }
        }

        public override void Serialize(Type type, object instance) {
            try {
                // For a primitive T, Convert.ChangeType converts the value, e.g. a long 5 stored
                // in an int handler becomes int 5; any other type is passed through and must
                // already cast to T, else the warning is logged and PersistentValue keeps its old
                // value.
                instance = ConvertToHandledType(instance, typeof(T));
                PersistentValue = (T)instance;
            }
            catch (InvalidCastException ex) {
                Log.Warning(this, "Failed store value: " + ex);
            }
        }

        public override object Deserialize(Type type) {
            // A stored default such as 0, false or null comes back as null, so the caller sees no
            // value at all.
            if (IsDefaultValue(PersistentValue)) return null;
            var value = (object)PersistentValue;
            if (value == null) return null;
            try {
                value = ConvertFromHandledType(value, type);
                return value;
            }
            catch (Exception ex) {
                Log.Warning(this, "Failed restore value: " + ex);
            }
            return null;
        }

        public override string ToString() {
            return string.Format("{0}({1})", GetType().Name, PersistentValue);
        }

        protected object ConvertToHandledType(object value, Type convertType) {
            if (!convertType.IsClass && convertType.IsPrimitive) {
                value = Convert.ChangeType(value, convertType);
            }
            return value;
        }

        protected object ConvertFromHandledType(object value, Type convertType) {
            if (!convertType.IsClass && convertType.IsPrimitive) {
                value = Convert.ChangeType(value, convertType);
            }
            return value;
        }

        protected bool IsDefaultValue(T value) {
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }
    }
}
