using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Xml;
using System.Xml.Serialization;

namespace MetaUI {
    /// <summary>
    /// A node in a setting descriptor tree, serialisable as JSON or XML. Parent and Tree are not
    /// serialised and must be set again after loading.
    /// </summary>
    public class Trait {
        public Trait() { }

        // Instance Members
        [JsonProperty(PropertyName = "Setting")]
        [XmlAttribute("Setting")]
        public string SettingPath;

        [DefaultValue(null)]
        [XmlAttribute("Label")]
        public string Label;

        private ExpandoObject _extras;

        [DefaultValue(null),XmlAttribute("Hint")]
        public string Hint;

        [XmlAttribute("Type")]
        public string Type;

        [XmlAttribute("Validation")]
        public string Validation;

        [DefaultValue(null)]
        [XmlIgnore]
        public ExpandoObject Attributes;

        [JsonProperty(PropertyName = "Trait")]
        [XmlElement("Trait")]
        public List<Trait> Children { get; set; }

        [DefaultValue(null), XmlAttribute("Name")]
        public string Name { get; set; }

        // Extra Params that get embeded with the Pretrait into the script
        [XmlIgnore]
        public ExpandoObject Extras
        {
            get { return _extras; }
            set { _extras = value; }
        }

        public string Content { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        string _settingName;

        [JsonIgnore]
        [XmlIgnore]
        public Trait Parent;

        [JsonIgnore]
        [XmlIgnore]
        public TraitTree Tree;

        [XmlIgnore]
        [JsonIgnore]
        public JObject JAttributes;

        [JsonIgnore]
        [XmlIgnore]
        public MetaSetting Setting;

        [JsonIgnore]
        [XmlIgnore]
        Dictionary<string, object> _attrMap = new Dictionary<string, object>();

        /// <summary>
        /// Gets the name of the setting.
        /// </summary>
        /// <value>The name of the setting.</value>
        [JsonIgnore]
        [XmlIgnore]
        public string SettingName {
            // Cached on first read; a later change to SettingPath does not refresh the name.
            get {
                if(_settingName == null) {
                    if(string.IsNullOrEmpty(SettingPath)) {
                        _settingName = string.Empty;
                    } else {
                        // Example: "a.b.c" gives "c"; a path with no dot is used whole.
                        int iLast = SettingPath.LastIndexOf('.');

                        if (iLast >= 0) {
                            // Return the last part of the settings path
                            _settingName = SettingPath.Substring(iLast + 1);
                        }
                        else {
                            // We are at the end of the path?
                            _settingName = SettingPath;
                        }
                    }
                }

                return _settingName;
            }
        }

        /// <summary>
        /// Finds the first Trait that has the given Setting.
        /// </summary>
        /// <param name="setting"></param>
        /// <returns>The trait with the given setting or name.</returns>
        /// <exception cref="MissingSettingException"></exception>
        public Trait this[string setting] {
            get {
                // The setting path is tried over the whole tree before any name match, so a path
                // match deep in the tree wins over a name match at the root.
                Trait trait = GetBySetting(setting); //first try to get by setting path not setting name
                if (trait == null)
                {
                    trait = GetByName(setting);
                }
                // couldn't find setting in tree
                if(trait == null) {
                    throw new MissingSettingException($"the setting {setting} is not present in this metatrait tree");
                }
                return trait;
            }
        }

        /// <summary>
        /// Gets the first Trait or child Trait with a given setting.
        /// </summary>
        /// <param name="path">The path to search for.</param>
        /// <returns>The trait with the given setting or null if no setting found.</returns>
        public Trait GetBySetting(string path)
        {
            if(SettingPath != null){

                // The suffix match only matches whole segments: "b.c" matches "a.b.c".
                if (SettingPath == path || SettingName == path || SettingPath.EndsWith("." + path)) {
                    return this;
                }
            }

            if(Children != null) {
                foreach(Trait child in Children) {
                    Trait trait = child.GetBySetting(path);
                    if(trait != null) {
                        return trait;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the first Trait or child Trait with a given name.
        /// </summary>
        /// <param name="name">The name to look for.</param>
        /// <returns>The trait with the given name or null if no name matches.</returns>
        public Trait GetByName(string name) {
            // Depth-first and pre-order; the first match wins, and a null name matches the first
            // trait with no name.
            if(Name == name) {
                return this;
            }

            if(Children != null) {
                foreach(Trait child in Children) {
                    Trait trait = child.GetByName(name);
                    if(trait != null) {
                        return trait;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a child to the list of children.
        /// </summary>
        /// <param name="child">The child.</param>
        public void AddChild(Trait child) {
            if(Children == null) {
                Children = new List<Trait>();
            }

            //don't add if already in children
            if(!Children.Contains(child)) {
                Children.Add(child);
            }
            // Parent is set even if the child was already in the list.
            child.Parent = this;
        }

        /// <summary>
        /// Gets the name of the display.
        /// </summary>
        /// <returns></returns>
        public virtual string GetDisplayName() {
            // With both set, the result starts with a space, e.g. ` "n" <L>`; with neither, it is
            // empty.
            string name = "";
            if(!string.IsNullOrEmpty(Name)) {
                name = name + " \"" + Name + "\"";
            }

            if(!string.IsNullOrEmpty(Label)) {
                name = name + " <" + Label + ">";
            }

            return name;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName {
            get {
                return GetDisplayName();
            }
        }

        /// <summary>
        /// Sets the given attribute.
        /// </summary>
        public virtual void SetAttribute(string name, object value) {
            // The name is stored upper-cased, matching the lookup in GetAttribute.
            _attrMap[name.ToUpper()] = value;
        }

        public virtual object GetAttribute(string name) {
            return GetAttribute<object>(name);
        }

        /// <summary>
        /// Gets the given attributes as the given type.
        /// </summary>
        public T GetAttribute<T>(string name) {
            // Lookups use upper case, so the JSON attributes must have upper-case keys to match.
            name = name.ToUpper();

            object oValue = null;

            if(!_attrMap.TryGetValue(name, out oValue)) {
                if(JAttributes != null) {
                    // Value<T> converts while reading, so a mismatched JSON token may throw here
                    // before the string parsing below can run.
                    oValue = JAttributes.Value<T>(name);
                }
            }

            if(oValue == null) {
                return default(T);
            }

            // Only string values are parsed, and only into float, int, bool, DateTime or TimeSpan.
            // Parsed results are cached under the upper-case name.
            if(typeof(T) != oValue.GetType()) {
                Type type = typeof(T);

                if(oValue is string) {
                    if(type == typeof(float)) {
                        float fVal;

                        if(float.TryParse(oValue.ToString(), out fVal)) {
                            oValue = fVal;
                            SetAttribute(name, fVal);
                        }
                    } else if(type == typeof(int)) {
                        int iVal;

                        if(int.TryParse(oValue.ToString(), out iVal)) {
                            oValue = iVal;
                            SetAttribute(name, iVal);
                        }
                    }
                    else if(type == typeof(bool)) {
                        bool bVal;

                        if (bool.TryParse(oValue.ToString(), out bVal)) {
                            oValue = bVal;
                            SetAttribute(name, bVal);
                        }
                    } else if (type == typeof(DateTime)) {
                        DateTime dTime;

                        if(DateTime.TryParse(oValue.ToString(), out dTime)) {
                            oValue = dTime;
                            SetAttribute(name, dTime);
                        }
                    } else if (type == typeof(TimeSpan)) {
                        TimeSpan tsSpan;

                        if (TimeSpan.TryParse(oValue.ToString(), out tsSpan)) {
                            oValue = tsSpan;
                            SetAttribute(name, tsSpan);
                        }
                    }
                }
            }

            // Throws InvalidCastException if the value is still a different type, for example when
            // parsing failed.
            return (T)oValue;
        }
    }
}
