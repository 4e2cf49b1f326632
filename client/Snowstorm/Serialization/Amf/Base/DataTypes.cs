using System;

namespace Snowstorm.Serialization.Amf.Base
{
    /// <summary>
    /// Internal type tags that IInput.readDataType hands to Deserializer. They are not the wire
    /// markers Output writes: a string goes out as 0x06, while its tag CORE_STRING is 0x04.
    /// </summary>
    public class DataTypes
    {
        /*
        * Reserved for future use.
        */

        public const byte CORE_SKIP = 0x00;

        /*
        * The type is a Null value
        */

        public const byte CORE_NULL = 0x01;

        /*
        * The type is a Boolean value
        */

        public const byte CORE_BOOLEAN = 0x02;

        /*
        * The type is a Number
        */

        public const byte CORE_NUMBER = 0x03;

        /*
        * The type is a String
        */

        public const byte CORE_STRING = 0x04;

        /*
        * The type is a Date
        */

        public const byte CORE_DATE = 0x05;

        /*
        * The type is an Array
        */

        public const byte CORE_ARRAY = 0x06;

        /*
        * The type is a List (or Key-Value list)
        */

        public const byte CORE_MAP = 0x07;

        /*
        * The type is an XML object
        */

        public const byte CORE_XML = 0x08;

        /*
        * The type is a regular Object
        */

        public const byte CORE_OBJECT = 0x09;

        /*
        * The type is a ByteArray
        */

		public const byte CORE_BYTEARRAY = 0x10;

        /// <summary>
        /// The vector tags 0x3D–0x3F fall inside the CUSTOM_AMF_MASK range, and 0x40 and 0x41 fall
        /// inside CUSTOM_RTMP_MASK. Named cases in toStringValue come before the range checks.
        /// </summary>
        public const byte CORE_VECTOR_INT = 0x3D;

        public const byte CORE_VECTOR_UINT = 0x3E;

        public const byte CORE_VECTOR_NUMBER = 0x3F;

        public const byte CORE_VECTOR_OBJECT = 0x40;

        /*
        * The type is a Dictionary
        */

        public const byte CORE_DICTIONARY = 0x41;

        /*
        * Custom type: Reference to an serialized Object
        * This references the serialized object to avoid
        * duplicate instances in the retrieved graphs.
        */

        public const byte OPT_REFERENCE = 17;

        /*
        * Bit mask to tell the deserializer to use a special kind of
        * parsing mode - some sort of Mock-ups.
        */

        public const byte CUSTOM_MOCK_MASK = 0x20;

        /*
        * Mask to tell the serializer that we need AMF3 encoding.
        */

        public const byte CUSTOM_AMF_MASK = 0x30;

        /*
        * Mask IF we have RTMP style or AMF0 data
        */

        public const byte CUSTOM_RTMP_MASK = 0x40;

        /*
        * Mask IF we are Json
        */

        public const byte CUSTOM_JSON_MASK = 0x50;

        /*
        * Mask IF we are Xml
        */

        public const byte CUSTOM_XML_MASK = 0x60;

        /*
        * The type is an Integer
        */

        public const byte CORE_INTEGER = 0x70;

        /// <summary>
        /// Named tags are matched first. Any other tag is shown as its mask range plus an offset.
        /// Examples: 0x32 gives "AMF[2]", 0x25 gives "MOCK[5]", and anything at or above 0x60 gives
        /// "XML[n]".
        /// </summary>
        public static string toStringValue(byte dataType)
        {
            switch (dataType)
            {
                case (CORE_SKIP):
                    return "skip";
                case (CORE_NULL):
                    return "null";
                case (CORE_BOOLEAN):
                    return "Boolean";
                case (CORE_NUMBER):
                    return "Number";
                case (CORE_STRING):
                    return "String";
                case (CORE_DATE):
                    return "Date";
                case (CORE_ARRAY):
                    return "Array";
                case (CORE_MAP):
                    return "List";
                case (CORE_XML):
                    return "XML";
                case (CORE_OBJECT):
                    return "Object";
                case (CORE_BYTEARRAY):
                    return "ByteArray";
                case (CORE_VECTOR_INT):
                    return "Vector<int>";
				case (CORE_VECTOR_UINT):
					return "Vector<uint>";
				case (CORE_VECTOR_NUMBER):
					return "Vector<Number>";
				case (CORE_VECTOR_OBJECT):
					return "Vector<Object>";
                case (CORE_DICTIONARY):
                    return "Dictionary";
                case (CORE_INTEGER):
                    return "Integer";
                    
                case (OPT_REFERENCE):
                    return "Reference";

                default:
                    break;
            }
            if (dataType >= CUSTOM_MOCK_MASK && dataType < CUSTOM_AMF_MASK)
            {
                return "MOCK[" + (dataType - CUSTOM_MOCK_MASK) + ']';
            }
            else if (dataType >= CUSTOM_AMF_MASK && dataType < CUSTOM_RTMP_MASK)
            {
                return "AMF[" + (dataType - CUSTOM_AMF_MASK) + ']';
            }
            else if (dataType >= CUSTOM_RTMP_MASK && dataType < CUSTOM_JSON_MASK)
            {
                return "RTMP[" + (dataType - CUSTOM_RTMP_MASK) + ']';
            }
            else if (dataType >= CUSTOM_JSON_MASK && dataType < CUSTOM_XML_MASK)
            {
                return "JSON[" + (dataType - CUSTOM_JSON_MASK) + ']';
            }
            else
            {
                return "XML[" + (dataType - CUSTOM_XML_MASK) + ']';
            }
        }

        /**
         * 
         * @param type
         * @return <code>true</code> if it is basic type, <code>false</code>
         *         otherwise.
         */
        public static Boolean isBasicType(byte type)
        {
            // Covers tags 0x00–0x05, which includes CORE_SKIP.
            return (type <= CORE_DATE); // Null, Boolean, Number, String, Date
        }

        /**
         * 
         * @param type
         * @return <code>true</code> if it is complex type, <code>false</code>
         *         otherwise.
         */
        public static Boolean isComplexType(byte type)
        {
            return (type >= CORE_ARRAY) && !(type > CORE_OBJECT);
        }

        public static Boolean isCustomType(byte type)
        {
            // True for every tag at or above 0x30, including the vector tags, CORE_DICTIONARY and
            // CORE_INTEGER.
            return (type >= CUSTOM_AMF_MASK);
        }
    }
}
