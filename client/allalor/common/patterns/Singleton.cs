namespace allalor.common.patterns
{
    /// <summary>
    /// One lazily created instance of T per process.
    /// </summary>
    public class Singleton<T> where T : new()
    {
        private static readonly object Lock = new object();
        private static T instance;

        public static T Instance
        {
            get
            {
                lock (Lock)
                {
                    if (instance == null) instance = new T();
                    return instance;
                }
            }
        }
    }
}
