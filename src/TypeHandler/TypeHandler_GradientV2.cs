/*
 * Holds a Gradient in a serialized field that the base link handler reads and writes through
 * PersistentValue. The field starts as a new gradient.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(Gradient), false)]
    internal sealed class TypeHandler_GradientV2 : LinkHandlerV2<Gradient> {
        [SerializeField]
        private Gradient gradient = new Gradient();

        protected override Gradient PersistentValue {
            get => gradient;
            set => gradient = value;
        }
    }
}
