/*
 * Base for V2 link handlers that each hold one value of type T in a PersistentValue property
 * supplied by a subclass. Serialize runs Unity's before-serialize callback on the instance,
 * converts primitives to T and stores the result. Deserialize returns null when the stored value
 * equals default(T); otherwise it converts the value to the requested type and runs the
 * after-deserialize callback. Members yields nothing, so these handlers have no child members.
 * Cast and conversion failures caught here are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker
{
	[Serializable]
	internal abstract class LinkHandlerV2<T> : LinkMemberV2
	{ 
		protected abstract T PersistentValue { get; set; }

		private bool arrayInitialized = false;

		public override IEnumerable<LinkMemberV2> Members
		{
			get
			{
				yield break;
			}
		}
		
		public override void Serialize(Type type, object instance)
		{
            // Invoke OnBeforeSerialize
            if (instance is ISerializationCallbackReceiver)
            {
                try { (instance as ISerializationCallbackReceiver).OnBeforeSerialize(); }
                catch (Exception e) { Log.Exception(e); }
            }

            try
			{
                // The stored value must unbox as exactly T, so primitives are converted first:
                // with T = long and an int 5, ChangeType yields 5L and the cast succeeds, while
                // (long)(object)5 would throw InvalidCastException.
                instance = ConvertToHandledType(instance, typeof(T));
                PersistentValue = (T) instance;
			}
			catch (InvalidCastException e)
			{
				Log.Warning(this, "Failed store value: " + e);
			}
		}
		
		public override object Deserialize(Type type)
		{
			object instance;

			// Get default value to avoid unnecessary value resolving
			// We still need default type conversion for some types
			if (IsDefaultValue(PersistentValue))
			{
				return null;
			}

            // Resolve value
            instance = PersistentValue;
            if (instance == null) 
                return null;

			// Convert value
			try
            {
                // The requested type is used here, not T, so a stored double 1.5 read for a float
                // field becomes 1.5f.
                instance = ConvertFromHandledType(instance, type);

                // Invoke OnAfterDeserialize
                if (instance is ISerializationCallbackReceiver)
                {
                    try { (instance as ISerializationCallbackReceiver).OnAfterDeserialize(); }
                    catch (Exception e) { Log.Exception(e); }
                }

                return instance;
			}
			catch (Exception e)
			{
				Log.Warning(this, "Failed restore value: " + e);
			}
			
			// Nope, couldn't resolve it
			return null;
		}

		public override string ToString()
		{
			return string.Format("{0}({1})", GetType().Name, PersistentValue);
		}

		protected object ConvertToHandledType(object value, Type convertType)
		{
			// Only primitive types (bool, char and the numeric types) go through
			// Convert.ChangeType; structs and reference types pass through unchanged.
			if (!convertType.IsClass && convertType.IsPrimitive)
			{
				value = Convert.ChangeType(value, convertType);
			}

			return value;
		}

		protected object ConvertFromHandledType(object value, Type convertType)
		{
			if (!convertType.IsClass && convertType.IsPrimitive)
			{
                value = Convert.ChangeType(value, convertType);
            }

			return value;
		}

		/// <summary>
		/// EqualityComparer&lt;T&gt;.Default uses IEquatable&lt;T&gt; when T implements it and
		/// Equals otherwise, so struct values are compared by content.
		/// </summary>
		protected bool IsDefaultValue(T value)
		{
			return EqualityComparer<T>.Default.Equals(value, default(T));
		}
	}
}
