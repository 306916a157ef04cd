/*
 * Link handler for string without the inherited flag; the text is held in a serialized field that
 * starts as an empty string rather than null.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(string), false)]
	[Serializable]
	internal sealed class TypeHandler_PrimitiveString : LinkHandler<string>
	{
		[SerializeField]
		private string value		= string.Empty;

        protected override string PersistentValue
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
