/*
 * Handles both float and double members, keeping either value in one serialized double field. The
 * base link handler reads and writes that field through PersistentValue.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(float), false)]
    [LinkTypeHandlerV2(typeof(double), false)]
    [Serializable]
    internal sealed class TypeHandler_PrimitiveDecimalV2 : LinkHandlerV2<double> {
        [SerializeField]
        private double value;

        protected override double PersistentValue {
            get => value;
            set => this.value = value;
        }
    }
}
