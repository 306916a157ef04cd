using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	/// <summary>
	/// Handles every enum through the inherited flag. The value is kept as an int, so 0 (the first
	/// member) restores as null; other values come back as the enum value itself.
	/// </summary>
	[LinkTypeHandler(typeof(Enum), true)]
	[Serializable]
	internal sealed class TypeHandler_PrimitiveEnum : LinkHandler<int>
	{
		[SerializeField]
		private int enumValue		= 0;

        protected override int PersistentValue
        {
            get
            {
                return enumValue;
            }

            set
            {
                enumValue = value;
            }
        }

        // Convert directly to avoid handling errors
        public override object Deserialize(Type type)
		{
			object value;

			// Get default value to avoid unnecessary value resolving
			// We still need default type conversion for some types
			if (IsDefaultValue(PersistentValue))
			{
                return null;
			}
			
			// Resolve value
			value = PersistentValue;

			if (value == null)
				return null;

			// Convert value
			try
			{
				value = ConvertFromHandledType(value, type);

				// Check value is of the correct type
                Type enumType = Enum.GetUnderlyingType(type);
				// Narrows the stored int to the enum's underlying type, for example a byte-backed
				// enum gets Convert.ToByte(3).
				if (value != null && value.GetType() != enumType)
				{
					switch (Type.GetTypeCode(enumType))
					{
						case System.TypeCode.Byte:
							value = Convert.ToByte(value); 
							break;
						case System.TypeCode.SByte:
							value = Convert.ToSByte(value);

							break;
						case System.TypeCode.Int16:
							value = Convert.ToInt16(value);
							break;
						case System.TypeCode.UInt16:
							value = Convert.ToUInt16(value);
							break;
						case System.TypeCode.Int32:
							value = Convert.ToInt32(value);
							break;
						case System.TypeCode.UInt32:
							value = Convert.ToUInt32(value);
							break;
                        // 64-bit enums only log a warning, and the int value is returned
                        // as the enum without narrowing.
                        case System.TypeCode.Int64:
                        case System.TypeCode.UInt64:
                            Log.Warning(this, "64-bit enum values are no supported");
                            break;
                        default:
                            break;
					}
				}

				return Enum.ToObject(type, value);
			}
			catch (Exception e)
			{
				Log.Warning(this, "Failed restore value: " + e);
			}
			
			// Nope, couldn't resolve it
			return null;
        }
    }
}
