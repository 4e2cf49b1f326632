namespace BelmeZa.CommonInterface.RData
{
    /// <summary>
    /// A reference to content: its GUID in the RData dictionary and the asset name.
    /// </summary>
    public interface IRData
    {
        string GUID { get; }

        string name { get; }
    }
}
