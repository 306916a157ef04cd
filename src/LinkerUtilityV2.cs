/*
 * Treats both a null reference and a destroyed Unity object, which only compares equal to null, as
 * null.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker {
    class LinkerUtilityV2 {
        public static bool RuntimeNullCheck(object instance) {
            if (instance == null) return true;
            if (instance is UnityEngine.Object) {
                var unityObject = instance as UnityEngine.Object;
                if (unityObject.Equals(null)) return true;
            }
            return false;
        }
    }
}
