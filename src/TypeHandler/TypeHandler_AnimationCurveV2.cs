/*
 * Holds an AnimationCurve in a serialized field that the base link handler reads and writes
 * through PersistentValue. The field starts as an empty curve.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(AnimationCurve), false)]
    internal sealed class TypeHandler_AnimationCurveV2 : LinkHandlerV2<AnimationCurve> {
        [SerializeField]
        private AnimationCurve curve = new AnimationCurve();

        protected override AnimationCurve PersistentValue {
            get => curve;
            set => curve = value;
        }
    }
}
