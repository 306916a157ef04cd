/*
 * One handler is registered for all eight integer types and char, and every value is kept in a
 * single serialized long field. That field can hold every value of the 8-, 16- and 32-bit types
 * and char, while ulong values above long.MaxValue do not fit its range.
 */
using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(byte), false)]
	[LinkTypeHandler(typeof(short), false)]
	[LinkTypeHandler(typeof(int), false)]
	[LinkTypeHandler(typeof(long), false)]
	[LinkTypeHandler(typeof(sbyte), false)]
	[LinkTypeHandler(typeof(ushort), false)]
	[LinkTypeHandler(typeof(uint), false)]
	[LinkTypeHandler(typeof(ulong), false)]
	[LinkTypeHandler(typeof(char), false)]
	[Serializable]
	internal sealed class TypeHandler_PrimitiveInt : LinkHandler<long>
	{
		[SerializeField]
		private long value		= 0;

        protected override long PersistentValue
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
