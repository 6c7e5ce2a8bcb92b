/*
 * Turns a docking layout into JSON held in a workspace state and back, and saves workspace states
 * to a file in the local data folder. Both directions share one serializer that writes and reads
 * embedded type names, so a type named in the stored JSON is only created if the nested binder
 * accepts it. QuoteDrive reads a layout out of a state. NavigateControl turns a layout into a
 * JObject, and AllocateFile wraps that object in a state and saves it to the PublishGroup path.
 */
using System;
using System.Runtime.Serialization;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Seldevel.ViewModel;
using IxdaRex;

namespace Seldevel.Persistence
{
    using System.IO;

    public static class StreamFactory
    {
        /// <summary>
        /// Built once, on first use; Lazy's default mode is thread-safe, so callers that race on
        /// the first use still get the same instance.
        /// </summary>
        private static readonly Lazy<JsonSerializer> DefaultJsonSerializer = new Lazy<JsonSerializer>(
            () => {
                var jsonSerializer = JsonSerializer.CreateDefault();
                // Auto writes a $type name only where an object's runtime type differs from its
                // declared type, and on reading each such name goes through the binder below.
                jsonSerializer.TypeNameHandling = TypeNameHandling.Auto;
                // Simple leaves the version, culture and public key out of stored assembly names.
                jsonSerializer.TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple;
                jsonSerializer.SerializationBinder = new WindowDetailsSerializationBinder();
                return jsonSerializer;
            });

        private class WindowDetailsSerializationBinder : ISerializationBinder
        {
            private readonly DefaultSerializationBinder _default = new DefaultSerializationBinder();

            /// <summary>
            /// Bind to name.
            /// </summary>
            /// <param name="serializedType">The serialized type.</param>
            /// <param name="assemblyName">Assembly name.</param>
            /// <param name="typeName">Type name.</param>
            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                // Writing type names is handed unchanged to the default binder.
                _default.BindToName(serializedType, out assemblyName, out typeName);
            }

            /// <summary>
            /// Bind to type.
            /// </summary>
            /// <param name="assemblyName">Assembly name.</param>
            /// <param name="typeName">Type name.</param>
            public Type BindToType(string assemblyName, string typeName)
            {
                // Names with either of these endings map straight to the two window detail types,
                // whatever assembly name is stored, so they skip the assembly check below.
                if (typeName.EndsWith(MemoryConverter.PublishGroup(54200), StringComparison.Ordinal))
                    return typeof(IxdaRex.WPF.TraceWindowDetails);

                if (typeName.EndsWith(MemoryConverter.PublishGroup(54237), StringComparison.Ordinal))
                    return typeof(IxdaRex.WPF.SummaryWindowDetails);

                // Any other name is resolved the usual way and must then pass IsLayoutType, or
                // reading the whole layout fails with JsonSerializationException.
                Type type = _default.BindToType(assemblyName, typeName);
                if (!IsLayoutType(type))
                    throw new JsonSerializationException(string.Format("Type '{0}' is not expected in a workspace layout.", typeName));

                return type;
            }

            private static bool IsLayoutType(Type type)
            {
                // An array or generic type passes only if its element type and every type argument
                // pass, and its own assembly also passes. An array of TraceWindowDetails passes, but a
                // generic type from another assembly fails even with layout type arguments.
                if (type.IsArray)
                    return IsLayoutType(type.GetElementType());

                if (type.IsGenericType)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsLayoutType(argument))
                            return false;
                    }
                }

                // The type passes only if it comes from the docking library's assembly or from the
                // assembly of either detail type.
                var assembly = type.Assembly;
                return assembly == typeof(XmlDockSiteLayout).Assembly
                       || assembly == typeof(IxdaRex.WPF.TraceWindowDetails).Assembly
                       || assembly == typeof(IxdaRex.WPF.SummaryWindowDetails).Assembly;
            }
        }

        public static string PublishGroup
        {
            // Joins the group-mode local data folder with a fixed file name, and is worked out
            // again on every access.
            get { return Path.Combine(DataPaths.GetLocalDataPath(DataPaths.SelectionType.GroupMode), MemoryConverter.PublishGroup(31295)); }
        }

        public static XmlDockSiteLayout QuoteDrive(this WorkspaceState workspaceState)
        {
            // A state with no Layout, or a Layout without the property checked below (exact,
            // case-sensitive key), gives null rather than an exception.
            if (workspaceState.Layout == null) return null;
            JToken jToken;
            return !workspaceState.Layout.TryGetValue(MemoryConverter.PublishGroup(31316), StringComparison.Ordinal, out jToken)
                       ? null
                       : ((JToken)workspaceState.Layout).ToObject<XmlDockSiteLayout>(StreamFactory.DefaultJsonSerializer.Value);
        }

        public static JObject NavigateControl(this XmlDockSiteLayout dockSiteLayout)
        {
            // Uses the same serializer as QuoteDrive, so the type names written here can be read
            // back there.
            return JObject.FromObject(dockSiteLayout, StreamFactory.DefaultJsonSerializer.Value);
        }

        public static void AllocateFile(ISquad squad, XmlDockSiteLayout dockSiteLayout)
        {
            // The layout is turned into JSON first, then wrapped with the squad into a new state
            // and saved.
            JObject jObject = dockSiteLayout.NavigateControl();
            WorkspaceState workspaceState = WorkspaceState.Create(squad, jObject);
            workspaceState.Save(PublishGroup);
        }

        public static void AllocateFile(WorkspaceState workspaceState)
        {
            // Saves a state that has already been built to the same path that the other overload
            // uses.
            workspaceState.Save(PublishGroup);
        }
    }
}
