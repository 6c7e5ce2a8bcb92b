using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace IxdaRex
{
    internal class MethodContext : Attribute { }

    internal class CommandEditor : Attribute
    {
        public CommandEditor(string link)
        {
            Link = link;
        }

        public string Link { get; private set; }
    }

    public abstract class ProjectLayout : ClientSet
    {
        protected System.Collections.Generic.List<MenuItemSet> locs =
            new System.Collections.Generic.List<MenuItemSet>();

        protected ProjectLayout() { }

        /// <summary>
        /// Sets the option of that name (any case) from its legacy value, and lists it with how it
        /// migrates: an obsolete option is not carried over, one with a default is carried over
        /// with it, the others as they are. An option the section does not have is not carried over.
        /// </summary>
        public void QuoteDrive(string key, object value)
        {
            var property = GetType().GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                locs.Add(new MenuItemSet { Name = key, Level = ConnectionContext.NotSupported });
                return;
            }
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            var text = value as string;
            property.SetValue(this, text == null ? value
                : type.IsEnum ? Enum.Parse(type, text, true)
                : type == typeof(bool) ? text == "1" || bool.TryParse(text, out bool flag) && flag
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
            var obsolete = property.GetCustomAttribute<ObsoleteAttribute>();
            var withDefault = property.GetCustomAttribute<BookmarkTree>();
            locs.Add(new MenuItemSet
            {
                Name = property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? key,
                Level = obsolete != null ? ConnectionContext.NotSupported : withDefault != null ? ConnectionContext.SupportedWithDefault : ConnectionContext.Supported,
                Description = obsolete?.Message ?? withDefault?.Description,
                Link = property.GetCustomAttribute<CommandEditor>()?.Link,
                Ignored = property.GetCustomAttribute<MethodContext>() != null,
            });
        }

        /// <summary>
        /// Hands out the same list object that subclasses fill through locs, not a copy.
        /// </summary>
        public System.Collections.Generic.IList<MenuItemSet> PublishGroup
        {
            get { return locs; }
        }
    }
}
