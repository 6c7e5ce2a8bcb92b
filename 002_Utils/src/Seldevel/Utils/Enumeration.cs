using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seldevel.Utils
{
    public abstract class Enumeration : IComparable
    {
        private readonly int _value;

        /// <summary>
        /// Friendly name for the value of this enumeration
        /// </summary>
        private readonly string _displayName;

        protected Enumeration() { }

        protected Enumeration(int value, string displayName)
        {
            _value = value;
            _displayName = displayName;
        }

        public int Value => _value;

        public string DisplayName => _displayName;

        public override string ToString() => DisplayName;

        /// <summary>
        /// Obtains all defined enumeration values from type {T}
        /// </summary>
        public static IEnumerable<T> GetAll<T>() where T : Enumeration
        {
            var fields = typeof(T).GetTypeInfo().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);

            return fields.Select(f => f.GetValue(null)).Cast<T>();
        }

        public static IEnumerable<Enumeration> GetAll(Type type)
        {
            foreach (var item in type.GetTypeInfo().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                var instance = Activator.CreateInstance(type);
                yield return (Enumeration)item.GetValue(instance);
            }
        }

        public override bool Equals(object obj)
        {
            var otherValue = obj as Enumeration;

            if (otherValue == null)
                return false;

            var typeMatches = GetType().Equals(obj.GetType());
            var valueMatches = _value.Equals(otherValue.Value);

            return typeMatches && valueMatches;
        }

        public override int GetHashCode() => _value.GetHashCode();

        public static int AbsoluteDifference(Enumeration firstValue, Enumeration secondValue)
        {
            var absoluteDifference = Math.Abs(firstValue.Value - secondValue.Value);
            return absoluteDifference;
        }

        public static T FromValue<T>(int value) where T : Enumeration
        {
            var matchingItem = parse<T, int>(value, "value", item => item.Value == value);
            return matchingItem;
        }

        public static T FromDisplayName<T>(string displayName) where T : Enumeration
        {
            var matchingItem = parse<T, string>(displayName, "display name", item => item.DisplayName == displayName);
            return matchingItem;
        }

        private static T parse<T, K>(K value, string description, Func<T, bool> predicate) where T : Enumeration
        {
            var matchingItem = GetAll<T>().FirstOrDefault(predicate);

            if (matchingItem == null)
                throw new Exception($"'{value}' is not a valid {description} in {typeof(T)}");

            return matchingItem;
        }

        private static T parseWithDefault<T, K>(K value, string description, Func<T, bool> predicate) where T : Enumeration
        {
            var matchingItem = GetAll<T>().FirstOrDefault(predicate);
            if (matchingItem == null) matchingItem = GetAll<T>().First();

            return matchingItem;
        }

        public virtual int CompareTo(object other) => Value.CompareTo(((Enumeration)other).Value);

        public static T FromValueOrFirst<T>(int value) where T : Enumeration
        {
            var matchingItem = parseWithDefault<T, int>(value, "value", item => item.Value == value);
            return matchingItem;
        }

        public static T FromDisplayNameOrFirst<T>(string displayName) where T : Enumeration
        {
            var matchingItem = parseWithDefault<T, string>(displayName, "display name", item => item.DisplayName == displayName);
            return matchingItem;
        }
    }
}
