using System.Text;

namespace Snowstorm.Serialization.Amf.Amf3
{
    public static class AMF3
    {
        /// <summary>
        /// Strings travel as UTF-8, without a byte order mark.
        /// </summary>
        public static readonly Encoding CHARSET = new UTF8Encoding(false);
    }
}
