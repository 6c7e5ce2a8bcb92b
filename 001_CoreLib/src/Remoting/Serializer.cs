using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Remoting
{
    /// <summary>
    /// Turns call arguments, results and event arguments into JSON and back. Objects keep their
    /// type through "$type", limited to the types <see cref="ContractHelper"/> allows; a class with
    /// <see cref="HasSurrogateTypeAttribute"/> travels as its surrogate; a deserialized
    /// <see cref="Remotable"/> is bound to the transport it came over.
    /// </summary>
    public static class Serializer
    {
        static readonly ConcurrentDictionary<Type, (Func<object, byte[]> serialize, Func<Type, byte[], object> deserialize)> customSerializers
            = new ConcurrentDictionary<Type, (Func<object, byte[]>, Func<Type, byte[], object>)>();

        public static void RegisterCustomSerializer<T>(Func<object, byte[]> serialize, Func<Type, byte[], object> deserialize)
        {
            customSerializers[typeof(T)] = (serialize, deserialize);
        }

        public static JsonSerializer Create(IClientTransport transport = null)
        {
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                SerializationBinder = ContractHelper.Binder,
                Context = new StreamingContext(StreamingContextStates.Remoting, transport),
                Converters = { new CustomConverter(), new SurrogateConverter() },
                ContractResolver = CallbackResolver.Instance,
            };
            return JsonSerializer.Create(settings);
        }

        public static JToken ToToken(object value, JsonSerializer serializer)
        {
            if (value == null)
                return JValue.CreateNull();
            var writer = new JTokenWriter();
            serializer.Serialize(writer, value, typeof(object));
            return writer.Token;
        }

        public static object FromToken(JToken token, Type type, JsonSerializer serializer)
        {
            if (token == null || token.Type == JTokenType.Null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            return token.ToObject(type, serializer);
        }

        static (Func<object, byte[]> serialize, Func<Type, byte[], object> deserialize)? FindCustom(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (customSerializers.TryGetValue(t, out var pair))
                    return pair;
            return null;
        }

        /// <summary>
        /// Runs the methods marked [BeforeSerialize] and [AfterDeserialize] (on the class or on an
        /// interface it implements) around serialization.
        /// </summary>
        class CallbackResolver : DefaultContractResolver
        {
            public static readonly CallbackResolver Instance = new CallbackResolver();

            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                var methods = objectType.GetInterfaces().SelectMany(i => i.GetMethods()).Concat(objectType.GetMethods());
                foreach (var method in methods.Where(m => m.GetParameters().Length == 0))
                {
                    if (method.IsDefined(typeof(BeforeSerializeAttribute), true))
                        contract.OnSerializingCallbacks.Add((o, context) => method.Invoke(o, null));
                    if (method.IsDefined(typeof(AfterDeserializeAttribute), true))
                        contract.OnDeserializedCallbacks.Add((o, context) => method.Invoke(o, null));
                }
                return contract;
            }
        }

        class CustomConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => FindCustom(objectType) != null;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(Convert.ToBase64String(FindCustom(value.GetType()).Value.serialize(value)));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                return FindCustom(objectType).Value.deserialize(objectType, Convert.FromBase64String((string)reader.Value));
            }
        }

        class SurrogateConverter : JsonConverter
        {
            static readonly ConcurrentDictionary<Type, MethodInfo> conversions = new ConcurrentDictionary<Type, MethodInfo>();

            public override bool CanRead => false;

            public override bool CanConvert(Type objectType) => Conversion(objectType) != null;

            static MethodInfo Conversion(Type type)
            {
                return conversions.GetOrAdd(type, t =>
                {
                    var surrogate = t.GetCustomAttribute<HasSurrogateTypeAttribute>()?.SurrogateType;
                    if (surrogate == null)
                        return null;
                    return surrogate.GetMethods(BindingFlags.Public | BindingFlags.Static)
                        .Concat(t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                        .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == surrogate
                            && m.GetParameters()[0].ParameterType.IsAssignableFrom(t));
                });
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var surrogate = Conversion(value.GetType()).Invoke(null, new[] { value });
                serializer.Serialize(writer, surrogate, typeof(object));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Registers the classes the other side may build and limits deserialization to them, to the
    /// surrogates and proxies, and to plain framework values and collections.
    /// </summary>
    public static class ContractHelper
    {
        static readonly ConcurrentDictionary<Type, bool> registered = new ConcurrentDictionary<Type, bool>();
        static volatile bool initialized;

        internal static readonly ISerializationBinder Binder = new ContractBinder();

        public static void Init(ConstructType type, IEnumerable<Assembly> assemblies)
        {
            foreach (var assembly in assemblies.Append(typeof(ContractHelper).Assembly).Distinct())
            {
                foreach (var t in assembly.GetTypes())
                {
                    var attribute = t.GetCustomAttribute<ConstructClassAttribute>(false);
                    if ((attribute != null && (attribute.Type & type) != 0) || typeof(Remotable).IsAssignableFrom(t))
                        registered[t] = true;
                }
            }
            initialized = true;
        }

        static readonly HashSet<string> frameworkNamespaces = new HashSet<string>
        {
            "System", "System.Collections.Generic", "System.Collections.ObjectModel", "System.Collections.Concurrent",
        };

        internal static bool IsAllowed(Type type)
        {
            if (!initialized)
                Init(ConstructType.All, Array.Empty<Assembly>());
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            if (registered.ContainsKey(type) || type.IsEnum || type.IsPrimitive)
                return true;
            return type.Assembly == typeof(object).Assembly && frameworkNamespaces.Contains(type.Namespace)
                && (type.IsValueType || type == typeof(string) || typeof(System.Collections.IEnumerable).IsAssignableFrom(type));
        }

        class ContractBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                    throw new JsonSerializationException("Type not allowed over remoting: " + typeName);
                return type;
            }
        }
    }
}
