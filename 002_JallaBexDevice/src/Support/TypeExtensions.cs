using System;
using System.Reflection;

namespace JallaBex.Support
{
    /// <summary>
    /// Reflection helpers.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// The nested type, searched through nested types of nested types, whose attribute matches;
        /// null when none does.
        /// </summary>
        public static Type GetNestedTypeWithAttributeRecursive<TAttribute>(this Type type, Func<TAttribute, bool> match, bool inherit) where TAttribute : Attribute
        {
            foreach (var nestedType in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = nestedType.GetCustomAttribute<TAttribute>(inherit);
                if (attribute != null && match(attribute))
                    return nestedType;

                var found = nestedType.GetNestedTypeWithAttributeRecursive(match, inherit);
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
