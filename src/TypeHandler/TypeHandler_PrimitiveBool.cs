/*
 * Link handler registered for bool without the inherited flag; the flag is stored in a serialized
 * field, initially false, behind PersistentValue.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(bool), false)]
	[Serializable]
	internal sealed class TypeHandler_PrimitiveBool : LinkHandler<bool>
	{
		[SerializeField]
		private bool value		= false;

        protected override bool PersistentValue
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
