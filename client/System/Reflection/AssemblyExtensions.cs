namespace System.Reflection
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly's name, or a bare name holding its full name where the runtime refuses it.
        /// </summary>
        public static AssemblyName GetNameSafe(this Assembly assembly)
        {
            try
            {
                return assembly.GetName();
            }
            catch (Exception)
            {
                return new AssemblyName(assembly.FullName);
            }
        }
    }
}
