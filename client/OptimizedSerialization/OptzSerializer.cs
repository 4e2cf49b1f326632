using System;
using System.IO;

namespace OptimizedSerialization
{
    /// <summary>
    /// Writes and reads one value of a simple type: bool and int as BinaryWriter writes them, a
    /// string after a flag telling whether it is null.
    /// </summary>
    public static class OptzSerializer<T>
    {
        static readonly Action<BinaryWriter, object> s_Write;
        static readonly Func<BinaryReader, object> s_Read;

        static OptzSerializer()
        {
            if (typeof(T) == typeof(bool))
            {
                s_Write = (aOutput, aValue) => aOutput.Write((bool)aValue);
                s_Read = aInput => aInput.ReadBoolean();
            }
            else if (typeof(T) == typeof(int))
            {
                s_Write = (aOutput, aValue) => aOutput.Write((int)aValue);
                s_Read = aInput => aInput.ReadInt32();
            }
            else if (typeof(T) == typeof(string))
            {
                s_Write = (aOutput, aValue) =>
                {
                    aOutput.Write(aValue != null);
                    if (aValue != null)
                    {
                        aOutput.Write((string)aValue);
                    }
                };
                s_Read = aInput => aInput.ReadBoolean() ? aInput.ReadString() : null;
            }
        }

        public static void Write(BinaryWriter aOutput, T aValue)
        {
            s_Write(aOutput, aValue);
        }

        public static void Read(BinaryReader aInput, out T aValue)
        {
            aValue = (T)s_Read(aInput);
        }
    }

    /// <summary>
    /// Writes and reads an IOptzSerializable: a null flag, then its CurVersion and its own data.
    /// </summary>
    public static class OptzSerializerClass<T> where T : class, IOptzSerializable, new()
    {
        public static void Write(BinaryWriter aOutput, T aValue)
        {
            aOutput.Write(aValue != null);
            if (aValue == null)
            {
                return;
            }
            aOutput.Write(aValue.CurVersion);
            aValue.WriteBinary(aOutput);
        }

        public static void Read(BinaryReader aInput, out T aValue)
        {
            aValue = null;
            if (!aInput.ReadBoolean())
            {
                return;
            }
            int version = aInput.ReadInt32();
            aValue = (T)new T().ReadBinary(aInput, version);
        }
    }
}
