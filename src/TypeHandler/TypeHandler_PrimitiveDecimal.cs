/*
 * One handler is registered for both float and double, and both are kept in a single serialized
 * double field, so one storage path covers both widths.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(float), false)]
	[LinkTypeHandler(typeof(double), false)]
	[Serializable]
	internal sealed class TypeHandler_PrimitiveDecimal : LinkHandler<double>
	{
		[SerializeField]
		private double value		= 0.0;

        protected override double PersistentValue
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
            }
        }
    }
}
