// Replacement for the LZ4 block codec (lz4net's LZ4.LZ4Codec, not served here): hands on to the NuGet package K4os.Compression.LZ4.
using System;
using Lz4 = K4os.Compression.LZ4.LZ4Codec;

namespace LZ4
{
    public static class LZ4Codec
    {
        public static int MaximumOutputLength(int inputLength)
        {
            return Lz4.MaximumOutputSize(inputLength);
        }

        /// <summary>
        /// Compresses into output; returns the compressed length.
        /// </summary>
        public static int Encode32(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            return Lz4.Encode(input, inputOffset, inputLength, output, outputOffset, outputLength);
        }

        /// <summary>
        /// Decompresses a block that must expand to exactly outputLength bytes.
        /// </summary>
        public static byte[] Decode32(byte[] input, int inputOffset, int inputLength, int outputLength)
        {
            var output = new byte[outputLength];
            int length = Lz4.Decode(input, inputOffset, inputLength, output, 0, outputLength);
            if (length != outputLength)
                throw new ArgumentException("LZ4 block is corrupted, or invalid length has been given.");
            return output;
        }
    }
}
