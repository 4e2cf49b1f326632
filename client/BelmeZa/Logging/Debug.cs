namespace BelmeZa.Logging
{
    /// <summary>
    /// Untagged messages for code that has no logger of its own.
    /// </summary>
    public static class Debug
    {
        public static void LogWarning(object aMessage)
        {
            UnityEngine.Debug.LogWarning(aMessage);
        }
    }
}
