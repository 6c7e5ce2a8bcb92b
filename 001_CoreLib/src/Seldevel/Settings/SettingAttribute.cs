/*
 * Declares a property's default setting value, optionally tied to one ProductOS, and whether
 * CopyFrom may copy it; one property can carry several. SettingsBase reads these marks to set
 * defaults and to leave unchanged values out of its JSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Seldevel.Common;

namespace Seldevel.Settings {

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class SettingAttribute : Attribute {

        public object DefaultValue;
        public ProductOS Platform;
        public bool CanCopy = true;

        public SettingAttribute(object defaultValue, ProductOS platform = ProductOS.NotSpecified, bool canCopy = true) {
            DefaultValue = defaultValue;
            Platform = platform;
            CanCopy = canCopy;
        }

        /// <summary>
        /// Builds defaults that attribute arguments can't hold as constants, e.g.
        /// typeof(List&lt;string&gt;) with "a,b" gives ["a", "b"]; any other type keeps the string.
        /// </summary>
        public SettingAttribute(Type type, string defaultValue) {
            if (type == typeof(TimeSpan))
                DefaultValue = TimeSpan.ParseExact(defaultValue, Strings.ConfigDateTimeFormat, CultureInfo.InvariantCulture);

            else if (type == typeof(DateTime))
                DefaultValue = DateTime.ParseExact(defaultValue, Strings.ConfigDateTimeFormat, CultureInfo.InvariantCulture);

            else if (type == typeof(List<string>))
                DefaultValue = new List<string>(defaultValue.Split(','));

            else
                DefaultValue = defaultValue;
        }

        public SettingAttribute() {
        }
    }
}
