using System;
using System.Linq;

namespace Weldeza.Shared.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Also true when both types are the same.
        /// </summary>
        public static bool ImplementsOrDerivesFrom(this Type type, Type baseType)
            => baseType.IsAssignableFrom(type);

        /// <summary>
        /// The type name with its type arguments spelled out: "GetByIdQuery&lt;Project&gt;".
        /// </summary>
        public static string GetExpandedGenericTypeName(this object value)
            => expand(value.GetType());

        /// <summary>
        /// Drops the arity suffix ("List`1" becomes "List") and expands arguments recursively:
        /// "Dictionary&lt;String, List&lt;Int32&gt;&gt;". Names are CLR names, so "Int32" rather
        /// than "int".
        /// </summary>
        private static string expand(Type type)
            => type.IsGenericType
                ? $"{type.Name[..type.Name.IndexOf('`')]}<{string.Join(", ", type.GetGenericArguments().Select(expand))}>"
                : type.Name;
    }
}
