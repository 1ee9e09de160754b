using System;
using System.Linq;
using System.Reflection;

namespace Framework.Activation
{
    /// <summary>
    /// Finds types by the names kept in the database (assembly-qualified names of content sources,
    /// bare entity class names) and creates instances of them.
    /// </summary>
    public static class TypeResolver
    {
        /// <summary>
        /// Creates an instance of the type named by typeName (assembly-qualified, or a full or bare
        /// class name of a loaded assembly) through its parameterless constructor, public or not.
        /// Returns null when the name is empty, names no type, or names a type that is not a T.
        /// </summary>
        public static T CreateInstance<T>(string typeName) where T : class
        {
            Type type = GetType(typeName);
            if (type == null || !typeof(T).IsAssignableFrom(type))
            {
                return null;
            }
            return (T)Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// The type whose class name or full name is partialName, looked up in the loaded
        /// assemblies; null when none is found, unless throwOnError is set.
        /// </summary>
        public static Type GetTypeWithPartialName(string partialName, bool throwOnError)
        {
            Type type = GetType(partialName);
            if (type == null && throwOnError)
            {
                throw new TypeLoadException("No type named '" + partialName + "' is loaded.");
            }
            return type;
        }

        private static Type GetType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return null;
            }
            Type type = Type.GetType(typeName.Trim(), false);
            if (type != null)
            {
                return type;
            }
            // Without its assembly the name is looked for in every loaded assembly: the full
            // name first, then the bare class name.
            string name = typeName.Split(',')[0].Trim();
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            return assemblies.Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null)
                ?? assemblies.Where(a => !a.IsDynamic)
                    .SelectMany(LoadableTypes)
                    .FirstOrDefault(t => t.Name == name);
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
