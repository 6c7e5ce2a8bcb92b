/*
 * Gives settings classes default values and compact JSON output, driven by SettingAttribute on
 * their properties. The constructor and the serializer both ask GetPropertyDefault for each
 * property's default, which UpdatePropDefault can override process-wide. LoadJObject then writes
 * only properties whose value differs from that default, recursing into lists and nested objects
 * and calling OnSerializing and OnSerialized around each SettingsBase. The Deserialize helpers let
 * Json.NET build the object and then call Initialize, and CopyFrom copies copyable properties
 * between two instances of the same type.
 */
using System;
using Seldevel.Common;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Seldevel.Settings {

    public abstract partial class SettingsBase {

        /// <summary>
        /// Applies every SettingAttribute default through GetPropertyDefault, including
        /// UpdatePropDefault overrides; when Json.NET builds an object with this constructor,
        /// values read from JSON then overwrite these defaults.
        /// </summary>
        public SettingsBase() {
            foreach (var prop in GetType().GetProperties().Where(prop => prop.IsDefined(typeof(SettingAttribute)))) {
                var defaultVal = GetPropertyDefault(prop);

                if (defaultVal != null) {
                    // Attribute literals often differ from the property type, e.g. an int default
                    // for a double property; ChangeType converts it (to the underlying type of a
                    // nullable one), and throws if no conversion exists.
                    if (defaultVal.GetType() != prop.PropertyType) {
                        defaultVal = Convert.ChangeType(defaultVal, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                    }
                }

                prop.SetValue(this, defaultVal);
            }
        }

        /// <summary>
        /// An UpdatePropDefault value wins; otherwise the first attribute for the current ProductOS
        /// is used, else the last platform-neutral one, else null. Example: neutral 5 plus a
        /// current-OS 7 gives 7; on any other OS it gives 5.
        /// </summary>
        object GetPropertyDefault(PropertyInfo property) {
            if (updatedDefaults.TryGetValue(property, out var updated))
                return updated;
            object retVal = null;
            var  attrs = property.GetCustomAttributes(typeof(SettingAttribute), false);

            for (var i = 0; i < attrs.Length; i++) {
                var
                  attr = (SettingAttribute)attrs[i];

                // If we found a default value with no particular OS setting, save it off
                // and keep going
                if (attr.Platform == ProductOS.NotSpecified)
                    retVal = attr.DefaultValue;

                // If we found a default value that was for this OS, we can quit
                else if (attr.Platform == CoreLib.FileInvoker.ProductInfo.ProductOS) {
                    retVal = attr.DefaultValue;
                    break;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Reflection gives a new attribute instance on each lookup, so the changed default is
        /// kept here per property, in place of the attribute's defaults for every later lookup.
        /// </summary>
        protected void UpdatePropDefault(string propName, object defaultValue) {
            // An unknown propName makes GetProperty return null, and the dictionary rejects a null
            // key with ArgumentNullException.
            updatedDefaults[GetType().GetProperty(propName)] = defaultValue;
        }

        /// <summary>
        /// Static and keyed by PropertyInfo, so an update applies to every instance constructed or
        /// serialized afterwards, on any thread.
        /// </summary>
        static readonly ConcurrentDictionary<PropertyInfo, object> updatedDefaults = new ConcurrentDictionary<PropertyInfo, object>();

        /// <summary>
        /// Called by every Deserialize overload and by SettingStorage for fresh defaults, but not
        /// by DeserializeInto.
        /// </summary>
        public virtual void Initialize() { }

        /// <summary>
        /// Called around LoadJObject's pass over this object, for nested SettingsBase values too.
        /// </summary>
        public virtual void OnSerializing() { }

        public virtual void OnSerialized() { }


        public string Serialize() => JsonConvert.SerializeObject(SerializeAsJObject(), Formatting.Indented);

        public JObject SerializeAsJObject() {
            var retVal = new JObject();
            LoadJObject(GetType(), this, retVal);
            return retVal;
        }

        bool IsList(Type type, object value) => value is IList || typeof(IList).IsAssignableFrom(type);

        /// <summary>
        /// Types here are written as a single JValue; enums fall here too, so the enum branch below
        /// serves only declared types such as object that hold an enum.
        /// </summary>
        bool IsPrimitive(Type type) => (type.GetTypeInfo().IsPrimitive || type == typeof(string) || type == typeof(IntPtr) || type == typeof(TimeSpan) || type == typeof(DateTime) || type.GetTypeInfo().IsEnum);


        /// <summary>
        /// The runtime type is used when value isn't null, so subclass properties are included.
        /// </summary>
        void LoadJObject(Type type, object value, JObject parent) {
            if (value != null)
                type = value.GetType();

            var settingsBase = value as SettingsBase;
            if (settingsBase != null)
                settingsBase.OnSerializing();

            foreach (var prop in type.GetProperties().Where(prop => prop.IsDefined(typeof(SettingAttribute)))) {
                var defaultVal = GetPropertyDefault(prop);
                var propVal = prop.GetValue(value);

                // Make sure our current value is different from the default value
                // before we add it to our JSON.
                if (Equals(defaultVal, propVal) == false) {
                    if (IsPrimitive(prop.PropertyType)) {
                        parent.Add(prop.Name, new JValue(propVal));
                    }
                    else if (propVal is JToken token) {
                        parent.Add(prop.Name, token.DeepClone());
                    }
                    else if (IsList(prop.PropertyType, propVal)) {
                        var arr = new JArray();
                        // Each element becomes a JObject built from its own SettingAttribute
                        // properties, not a bare value.
                        foreach (var elem in ((IEnumerable)propVal)) {
                            var elemJson = new JObject();
                            LoadJObject(elem.GetType(), elem, elemJson);
                            arr.Add(elemJson);
                        }
                        parent.Add(prop.Name, arr);
                    }
                    else if (propVal is Enum) {
                        parent.Add(prop.Name, ((Enum)propVal).ToString());
                    }
                    else if (propVal is IDictionary || propVal is IDictionary<string, object>) {
                        // Dictionaries are serialized by Json.NET directly, so every entry is
                        // written regardless of attributes.
                        var dictJson = JObject.FromObject(propVal);
                        parent.Add(prop.Name, dictJson);
                    }
                    else {
                        var propJson = new JObject();
                        LoadJObject(prop.PropertyType, propVal, propJson);
                        parent.Add(prop.Name, propJson);
                    }
                }
            }

            if (settingsBase != null)
                settingsBase.OnSerialized();
        }

        /// <summary>
        /// Requires the exact same runtime type. Only the first SettingAttribute's CanCopy is
        /// checked, and values are assigned as-is, so reference-type values end up shared between
        /// both objects.
        /// </summary>
        public virtual void CopyFrom(SettingsBase copyFrom) {
            if (copyFrom.GetType() != GetType())
                throw new Exception("Unsafe conversion of settings from " + copyFrom.GetType().Name + " to " +  this.GetType().Name);

            foreach (var prop in GetType().GetProperties().Where(prop => prop.IsDefined(typeof(SettingAttribute)))) {
                if (prop.GetCustomAttributes(typeof(SettingAttribute), false).FirstOrDefault() is SettingAttribute attr) {
                    if (attr.CanCopy) {
                        prop.SetValue(this, prop.GetValue(copyFrom));
                    }
                }
            }
        }

        public static T Deserialize<T>(string json) where T : SettingsBase {
            var settings = JsonConvert.DeserializeObject<T>(json);
            settings.Initialize();
            return settings;
        }

        public static T Deserialize<T>(JObject json) where T : SettingsBase {
            var settings = json.ToObject<T>();
            settings.Initialize();
            return settings;
        }

        /// <summary>
        /// The cast throws InvalidCastException when type isn't a SettingsBase.
        /// </summary>
        public static object Deserialize(JObject json, Type type) {
            var settings = json.ToObject(type);
            ((SettingsBase)settings).Initialize();
            return settings;
        }

        public static object Deserialize(string json, Type type) {
            var settings = JsonConvert.DeserializeObject(json, type);
            ((SettingsBase)settings).Initialize();
            return settings;
        }

        /// <summary>
        /// Fills an existing object from JSON without calling Initialize, unlike the Deserialize
        /// overloads.
        /// </summary>
        public static void DeserializeInto(string json, object intoObject) => JsonConvert.PopulateObject(json, intoObject);

    }

    class SettingsNotFoundException : Exception {

        public SettingsNotFoundException() { }
        public SettingsNotFoundException(string message) : base(message) { }
        public SettingsNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
