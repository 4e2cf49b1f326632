/*
 * RegisterAssembly scans an assembly once, and RegisterType records each type under its computed
 * class name, which GetRegisteredClassName caches per type in NamesByType. GetTypeFromClassName
 * succeeds only for names registered this way, while names are computed and cached for any type
 * asked about. One lock guards all three collections.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace allalor.common.typeregistry
{
    /// <summary>
    /// Maps class names to types both ways. A type's class name is its RemoteClass alias, else its
    /// full name; only registered names resolve back to a type.
    /// </summary>
    public static class TypeRegistry
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<string, Type> TypesByName = new Dictionary<string, Type>();
        private static readonly Dictionary<Type, string> NamesByType = new Dictionary<Type, string>();
        private static readonly HashSet<Assembly> Assemblies = new HashSet<Assembly>();

        public static void RegisterAssembly(Assembly assembly)
        {
            lock (Lock)
            {
                // A repeated assembly returns here. The lock is released before scanning, and
                // RegisterType takes it again for each type.
                if (!Assemblies.Add(assembly)) return;
            }

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // A partly loadable assembly still registers the types that loaded; the failed
                // entries are null and are skipped below.
                types = e.Types;
            }

            foreach (var type in types)
            {
                if (type != null) RegisterType(type);
            }
        }

        public static void RegisterType(Type type)
        {
            var name = GetRegisteredClassName(type);
            lock (Lock)
            {
                // When two types share an alias, the one registered later stays mapped to it.
                TypesByName[name] = type;
            }
        }

        public static string GetRegisteredClassName(Type type)
        {
            lock (Lock)
            {
                string name;
                if (NamesByType.TryGetValue(type, out name)) return name;

                var remoteClass = (RemoteClassAttribute)Attribute.GetCustomAttribute(type, typeof(RemoteClassAttribute), false);
                // An empty alias falls back to the full name, which for a nested type contains
                // '+'.
                name = remoteClass != null && !string.IsNullOrEmpty(remoteClass.alias) ? remoteClass.alias : type.FullName;
                NamesByType[type] = name;
                return name;
            }
        }

        public static Type GetTypeFromClassName(string className)
        {
            if (className == null) return null;
            lock (Lock)
            {
                Type type;
                return TypesByName.TryGetValue(className, out type) ? type : null;
            }
        }
    }
}
