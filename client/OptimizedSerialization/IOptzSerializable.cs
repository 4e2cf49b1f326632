using System.IO;

namespace OptimizedSerialization
{
    /// <summary>
    /// A class that writes itself to a binary stream and reads itself back; the version it is
    /// written at (CurVersion) is handed to ReadBinary.
    /// </summary>
    public interface IOptzSerializable
    {
        IOptzSerializable ReadBinary(BinaryReader aInput, int aVersion);

        void WriteBinary(BinaryWriter aOutput);

        int CurVersion { get; }
    }
}
