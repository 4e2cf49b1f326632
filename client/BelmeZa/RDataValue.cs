using System;
using System.IO;
using OptimizedSerialization;

namespace BelmeZa
{
    public enum RDataValueType
    {
        Resources,
    }

    public enum RDataAddResult
    {
        None,
        Added,
        Modified,
        UnknowError,
    }

    /// <summary>
    /// What an RData points to: the Resources folder, the asset name, the asset type (assembly
    /// qualified name) and the kind of data. Values are compared by content, since the dictionary
    /// finds a GUID by its value.
    /// </summary>
    [Serializable]
    public class RDataValue : IEquatable<RDataValue>, IOptzSerializable
    {
        public string path;
        public string name;
        public string type;
        public RDataValueType dataType;

        public RDataValue() : this(string.Empty, string.Empty, string.Empty, default(RDataValueType))
        {
        }

        public RDataValue(string aPath, string aName, string aType, RDataValueType aDataType)
        {
            path = aPath;
            name = aName;
            type = aType;
            dataType = aDataType;
        }

        /// <summary>A value without a name points to nothing.</summary>
        public static bool IsNullOrEmpty(RDataValue aValue)
        {
            return aValue == null || string.IsNullOrEmpty(aValue.name);
        }

        /// <summary>The type name without its assembly part, or aFallback when no type is set.</summary>
        public string GetCompactTypeName(string aFallback)
        {
            if (string.IsNullOrEmpty(type))
                return aFallback;
            int depth = 0;
            for (int i = 0; i < type.Length; i++)
            {
                if (type[i] == '[')
                    depth++;
                else if (type[i] == ']')
                    depth--;
                else if (type[i] == ',' && depth == 0)
                    return type.Substring(0, i);
            }
            return type;
        }

        public bool Equals(RDataValue aOther)
        {
            return aOther != null && path == aOther.path && name == aOther.name && type == aOther.type && dataType == aOther.dataType;
        }

        public override bool Equals(object aObject)
        {
            return Equals(aObject as RDataValue);
        }

        /// <summary>
        /// The same in every run (string hash codes are not), since AddValue makes GUIDs from it.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = (int)dataType;
                foreach (var part in new[] { path, name, type })
                {
                    foreach (char c in part ?? string.Empty)
                        hash = hash * 31 + c;
                    hash = hash * 31 + 1;
                }
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format("[RDataValue: path={0}, name={1}, type={2}, dataType={3}]", path, name, type, dataType);
        }

        IOptzSerializable IOptzSerializable.ReadBinary(BinaryReader aInput, int aVersion)
        {
            OptzSerializer<string>.Read(aInput, out path);
            OptzSerializer<string>.Read(aInput, out name);
            OptzSerializer<string>.Read(aInput, out type);
            int lDataType;
            OptzSerializer<int>.Read(aInput, out lDataType);
            dataType = (RDataValueType)lDataType;
            return this;
        }

        void IOptzSerializable.WriteBinary(BinaryWriter aOutput)
        {
            OptzSerializer<string>.Write(aOutput, path);
            OptzSerializer<string>.Write(aOutput, name);
            OptzSerializer<string>.Write(aOutput, type);
            OptzSerializer<int>.Write(aOutput, (int)dataType);
        }

        public int CurVersion { get { return 0; } }
    }
}
