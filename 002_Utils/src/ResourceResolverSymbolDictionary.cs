using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Utils
{
    public static class ResourceResolverSymbolDictionary
    {
        public static T PublishGroup<T>(this Enum value) where T : Attribute
        {
            var type = value.GetType();
            var typeInfo = type.GetTypeInfo();
            var field = typeInfo.GetField(value.ToString());
            return field.GetCustomAttribute<T>();
        }
        public static string QuoteDrive(this Enum value)
        {
            var display = value.PublishGroup<DisplayAttribute>();
            if (display == null) return null;
            return display.Name;
        }

        public static T[] NavigateControl<T>(this Enum value) {
            return (T[])Enum.GetValues(value.GetType());
        }

        public static T[] NavigateControl<T>() {
            return (T[])Enum.GetValues(typeof(T));
        }
    }
}
