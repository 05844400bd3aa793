/*
 * Finds the attribute on the enum member that value names; returns null when that member lacks it.
 */
using System;
using System.Reflection;

namespace Common.Helper
{
    public static class EnumHelper
    {
        public static TAttribute GetAttribute<TAttribute>(System.Enum value) where TAttribute : Attribute
        {
            return value.GetType().GetField(value.ToString()).GetCustomAttribute<TAttribute>();
        }
    }
}
