using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    /// <summary>
    /// Support for system enums.
    /// </summary>
    [LinkTypeHandlerV2(typeof(Enum), true)]
    [Serializable]
    internal sealed class TypeHandler_PrimitiveEnumV2 : LinkHandlerV2<int> {
        /// <summary>
        /// Enum values persist as int, so every enum type is stored through this one field.
        /// </summary>
        [SerializeField]
        private int enumValue = default;

        protected override int PersistentValue {
            get => enumValue;
            set => enumValue = value;
        }

        /// <summary>
        /// A stored zero restores as null rather than as the enum's zero member. Other values are
        /// coerced to the enum's underlying integral type, then returned as the enum value itself,
        /// which an array or list of the enum also takes.
        /// </summary>
        public override object Deserialize(Type type) {
            if (!IsDefaultValue(PersistentValue))
            {
                object value = PersistentValue;

                if (value != null)
                {
                    try
                    {
                        value = ConvertFromHandledType(value, type);

                        Type underlyingType = Enum.GetUnderlyingType(type);

                        // Convert throws OverflowException when the value does not fit, for
                        // example 300 into a byte-backed enum. That lands in the catch below and
                        // returns null.
                        if (value != null && value.GetType() != underlyingType)
                        {
                            // Verify we have the correct underlying type in case of getting this wrong
                            switch (Type.GetTypeCode(underlyingType))
                            {
                                case TypeCode.Byte:
                                    {
                                        value = Convert.ToByte(value);
                                        break;
                                    }
                                case TypeCode.SByte:
                                    {
                                        value = Convert.ToSByte(value);
                                        break;
                                    }
                                case TypeCode.Int16:
                                    {
                                        value = Convert.ToInt16(value);
                                        break;
                                    }
                                case TypeCode.UInt16:
                                    {
                                        value = Convert.ToUInt16(value);
                                        break;
                                    }
                                case TypeCode.Int32:
                                    {
                                        value = Convert.ToInt32(value);
                                        break;
                                    }
                                case TypeCode.UInt32:
                                    {
                                        value = Convert.ToUInt32(value);
                                        break;
                                    }
                                // For 64-bit underlying types only a warning is logged, and the
                                // stored int is returned as the enum without narrowing.
                                case TypeCode.Int64:
                                case TypeCode.UInt64:
                                    {
                                        Log.Warning(this, "64-bit enum values are no supported");
                                        break;
                                    }
                            }
                        }

                        return Enum.ToObject(type, value);
                    }
                    catch (Exception e)
                    {
                        // Any conversion failure is logged and falls through to the null result.
                        Log.Warning(this, $"Failed restore value: {e}");
                    }
                }
            }

            return default;
        }
    }
}
