/*
 * Reads one value from an IInput. It reads a type code, skipping any CORE_SKIP codes, then calls
 * the IInput read method for that code. It passes itself to the container readers so they can
 * recurse for nested values.
 */
using System;
using System.Reflection;

namespace Snowstorm.Serialization.Amf.Base
{
    public class Deserializer
    {

        public Deserializer()
        {
        }

        public object deserialize(IInput input, Type target)
        {
            byte dataType = input.readDataType();
            // Any number of CORE_SKIP codes may come before a value.
            while (dataType == DataTypes.CORE_SKIP)
            {
                dataType = input.readDataType();
            }

            object parsedObject = null;
            // Codes are compared with the DataTypes constants, as returned by input.readDataType.
            switch (dataType)
            {
                case DataTypes.CORE_NULL:
                    parsedObject = input.readNull(target);
                    break;
                case DataTypes.CORE_BOOLEAN:
                    parsedObject = input.readBoolean(target);
                    break;
                case DataTypes.CORE_INTEGER:
                    parsedObject = input.readInteger(target);
                    break;
                case DataTypes.CORE_NUMBER:
                    parsedObject = input.readNumber(target);
                    break;
                case DataTypes.CORE_STRING:
                    // When the target is an enum type, the string is looked up as a member name on
                    // that type. If no member matches, the raw string is returned.
                    if (target != null && target.IsEnum)
                    {
                        var value = input.readString(target);
                        // Member names must match exactly, since GetField without IgnoreCase is
                        // case-sensitive. This pairs with Serializer writing enums through
                        // ToString.
                        var fieldInfo = target.GetField(value, BindingFlags.Public | BindingFlags.Static);
                        if (fieldInfo != null)
                        {
                            // GetValue(null) on a static enum field returns the boxed enum value.
                            parsedObject = fieldInfo.GetValue(null);
                        }
                        else
                        {
                            parsedObject = value;
                        }
                    }
                    else
                    {
                        parsedObject = input.readString(target);
                    }
                    break;

                case DataTypes.CORE_DATE:
                    parsedObject = input.readDate(target);
                    break;
                case DataTypes.CORE_ARRAY:
                    parsedObject = input.readArray(this, target);
                    break;
                case DataTypes.CORE_MAP:
                    parsedObject = input.readMap(this, target);
                    break;
                case DataTypes.CORE_OBJECT:
                    parsedObject = input.readObject(this, target);
                    break;
                case DataTypes.CORE_BYTEARRAY:
                    parsedObject = input.readByteArray(target);
                    break;
				// The vector readers get no target type or Deserializer, so the caller's requested
				// type has no effect on them.
				case DataTypes.CORE_VECTOR_INT:
					parsedObject = input.readVectorInt();
					break;
				case DataTypes.CORE_VECTOR_UINT:
					parsedObject = input.readVectorUInt();
					break;
				case DataTypes.CORE_VECTOR_NUMBER:
					parsedObject = input.readVectorNumber();
					break;
				case DataTypes.CORE_VECTOR_OBJECT:
					parsedObject = input.readVectorObject();
					break;
                case DataTypes.CORE_DICTIONARY:
                    parsedObject = input.readDictionary(this, target);
                    break;
                // Unrecognised codes, such as OPT_REFERENCE or the custom mask ranges, give null.
                default:
                    parsedObject = null;
                    break;
            }
            return parsedObject;
        }
    }
}
