/*
 * Lets an object read and write its own state through IDataInput and IDataOutput.
 */
namespace Snowstorm.Serialization.Amf.Amf3
{
    public interface IExternalizable
    {
        void readExternal(IDataInput input);
        void writeExternal(IDataOutput output);
    }
}
